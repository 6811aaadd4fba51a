/*
 * Trigger mode, NORMAL at 0 and the default, or AUTO at 1.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eScopeTriggerMode
    {
        NORMAL,
        AUTO
    }
}
