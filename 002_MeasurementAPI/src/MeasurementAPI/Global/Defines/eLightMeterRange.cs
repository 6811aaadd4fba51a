/*
 * Light meter range choices; AUTO is the only member and so the default.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eLightMeterRange
    {
        AUTO
    }
}
