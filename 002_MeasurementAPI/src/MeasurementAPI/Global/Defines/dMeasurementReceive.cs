/*
 * Callback signature that hands a receiver an answer code and a list of untyped parameters.
 */
using System.Collections.Generic;
using SupportLibrary.AsyncCall;

namespace MeasurementAPI.Global.Defines
{
    public delegate void dMeasurementReceive(eMeasurementAnswerResult result, List<object> parameters);
}
