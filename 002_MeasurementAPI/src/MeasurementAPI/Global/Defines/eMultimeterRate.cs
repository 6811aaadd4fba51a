/*
 * Reading rate from SLOW to FAST; SLOW holds 0 and is the default.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eMultimeterRate
    {
        SLOW,
        MEDIUM,
        FAST
    }
}
