/*
 * Declares a callback type that accepts one string and returns nothing.
 */
namespace Bootloader
{
    public delegate void dUpdate(string str);
}
