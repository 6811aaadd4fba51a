using System.Collections.Generic;
using SupportLibrary.AsyncCall;
using SupportLibrary.Exceptions;
using SupportLibrary.SystemHelp;

namespace MeasurementAPI.Global.Defines
{
    public delegate void dMeasurementReceive(eMeasurementAnswerResult result, List<object> parameters);
}
