/*
 * Range choice, automatic or fixed; AUTO holds 0 and is the default.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eMultimeterRange
    {
        AUTO,
        FIXED
    }
}
