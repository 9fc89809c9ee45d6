/*
 * Receives EWS trace output and writes each message at debug level to an NLog logger named for
 * this class; the trace type is ignored.
 */
using Microsoft.Exchange.WebServices.Data;
namespace ExchangeCloudConnector.Helpers
{
    class TraceListener: ITraceListener
    {
        public void Trace(string traceType, string traceMessage)
        {
            WriteToDebugLog(traceType, traceMessage);
        }
        private void WriteToDebugLog(string traceType, string traceContent)
        {
            var logger = NLog.LogManager.GetCurrentClassLogger();
            logger.Debug(traceContent);
        }
        
    }
}
