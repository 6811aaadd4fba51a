/*
 * Vertical coupling options, numbered 0 to 2; AC is the default.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eScopeVerticalCoupling
    {
        AC,
        DC,
        GROUND
    }
}
