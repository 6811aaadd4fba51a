/*
 * Device kinds with UNKNOWN at 0, so an unset value reads as UNKNOWN; named instruments come
 * first, then RS232, BGLIB and TMCL.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eHardwareDeviceType
    {
        UNKNOWN,

        FLUKE_8808A,
        FLUKE_8846A,
        EXTECH_SDL400,
        TEKTRONIX_TDS2014,
        KORAD_KA3005P,

        RS232,
        BGLIB,
        TMCL
    }
}
