/*
 * Scope measurement kinds, numbered 0 to 5 in the order listed.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eScopeMeasureType
    {
        POS_WIDTH,
        NEG_WIDTH,
        RISE_TIME,
        FALL_TIME,
        MEAN,
        FREQUENCY
    }
}
