/*
 * Measurement outcome codes with Description text; OK holds 0, so default(eMeasurementResult) is
 * OK rather than UNKNOWN.
 */
using System.ComponentModel;

namespace MeasurementAPI.Global.Defines
{
    public enum eMeasurementResult
    {
        [Description("Measure result not defined")]
        UNKNOWN = -1,

        [Description("Command executed successfully")]
        OK = 0,

        [Description("Execution error")] 
        EXECUTION_ERROR = 1
    }
}
