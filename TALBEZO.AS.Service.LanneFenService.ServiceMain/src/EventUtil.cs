/*
 * Writes an event-log entry for a numeric event id with optional insertion strings, tracing the
 * inputs first. Every entry uses the fixed source name and the current local time.
 */
using TALBEZO.AS.Common.Alert;
using TALBEZO.AS.Common.TraceLog;
using System;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    internal static class EventUtil
    {
        private const string commonEventSource = "LanneFenService";

        internal static void PutEventLog(uint eventId, string[] values = null)
        {
            LogUtil.Logger.OutputLog(TraceLog.Trace, "start PutEventLog.", Array.Empty<object>());
            LogUtil.Logger.OutputLog(TraceLog.Debug, "eventId is {0}.", eventId);
            if (values != null)
            {
                LogUtil.Logger.OutputLog(TraceLog.Debug, "values is {0}.", string.Join(",", values));
            }

            // A false result from ReportEvent is only logged and nothing is thrown, so callers
            // carry on whether or not the entry was written.
            if (!new Alert(null, eventId, commonEventSource, null, null, DateTime.Now, null, null, null, values).ReportEvent(false, false, true))
            {
                LogUtil.Logger.OutputLog(TraceLog.Error, "ReportEvent returns false! id:{0}", eventId);
            }
            LogUtil.Logger.OutputLog(TraceLog.Trace, $"end PutEventLog.", Array.Empty<object>());
        }
    }
}
