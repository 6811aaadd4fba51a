/*
 * Trigger edge choices; FALLING_EDGE holds 0 and is the default.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eScopeTriggerType
    {
        FALLING_EDGE,
        RISING_EDGE,
        FALLING_AND_RISING_EDGE
    }
}
