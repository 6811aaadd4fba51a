/*
 * Three acquisition modes, numbered from 0, so SINGLE_SEQUENCE is the default value.
 */
namespace MeasurementAPI.Global.Defines
{
    public enum eAcquisitionMode
    {
        SINGLE_SEQUENCE,
        RUN,
        STOP
    }
}
