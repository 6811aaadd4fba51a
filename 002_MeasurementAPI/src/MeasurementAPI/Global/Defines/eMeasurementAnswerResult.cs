/*
 * Answer codes for a measurement exchange, each with Description text: negative values report
 * receive or connection failures, OK is 0 and EXECUTION_ERROR is 1. Because OK holds 0, an
 * uninitialised value reads as OK rather than UNKNOWN.
 */
using System.ComponentModel;

namespace MeasurementAPI.Global.Defines
{
    public enum eMeasurementAnswerResult
    {
        //-1 ... -1000 - transceiver error diagnosys codes
        [Description("Answer code not defined")]
        UNKNOWN = -1,

        [Description("Timeout on receive stream")]
        TIMEOUT = -2,

        [Description("Connection lost")]
        CONNECTION_LOST = -3,

        [Description("Command executed successfully")]
        OK = 0,

        [Description("Execution error")]
        EXECUTION_ERROR = 1
    }
}
