/*
 * Trigger coupling choices, numbered 0 to 4; AC is the default.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eScopeTriggerCoupling
    {
        AC,
        DC,
        NOISE_REJECT,
        HF_REJECT,
        LF_REJECT
    }
}
