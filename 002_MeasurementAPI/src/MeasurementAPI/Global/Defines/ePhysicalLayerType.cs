/*
 * Link types with Description text; UNKNOWN is -1, so an uninitialised value is COMPORT, which
 * holds 0.
 */
using System.ComponentModel;

namespace MeasurementAPI.Global.Defines
{
    public enum ePhysicalLayerType
    {
        [Description("Undefined")]
        UNKNOWN = -1,

        [Description("Async. connection over RS232")]
        COMPORT = 0,

        [Description("Async. connection over Bluetooth via RS232 emulation")]
        BLUETOOTH = 1
    }
}
