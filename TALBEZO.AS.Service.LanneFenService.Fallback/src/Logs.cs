using System;
using TALBEZO.AS.Common.TalbezoUtil;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    /// <summary>
    /// Class that gets an instance of the log
    /// </summary>
    internal static class Logs
    {
        /// <summary>
        /// bject for trace logs
        /// </summary>
        private static TraceLog logObj;

        /// <summary>
        /// Trace log registy
        /// </summary>
        private const string TRAGE_LOG_REGISTRY_PATH = "FallbackMonitor";

        /// <summary>
        /// The path for the trace log file.
        /// </summary>
        private const string TRAGE_LOG_FILE_PATH =  @"%TalbezoDir%\log\FallbackMonitor.log";

        /// <summary>
        /// Initial level of the trace log level.
        /// </summary>
        private const int TRAGE_LOG_LOGLEVEL = 3;

        /// <summary>
        /// The number of generations of the trace log file.
        /// </summary>
        private const int TRAGE_LOG_GENERATION = 2;

        /// <summary>
        /// Maximum size (in bytes) of the trace log file.
        /// </summary>
        private const uint TRAGE_LOG_MAXLOGSIZE = 500 * 1024; //500 KByte

        /// <summary>
        /// Gets an instance of the log
        /// </summary>
        internal static TraceLog LogInstance
        {
            get
            {
                // Created on first use and then reused for every later log call.
                if (null == logObj)
                {
                    TraceLogConfig traceLogConfigObj = new TraceLogConfig(TRAGE_LOG_REGISTRY_PATH);

                    // Settings read from the "FallbackMonitor" configuration take priority over
                    // the built-in defaults.
                    if (traceLogConfigObj.IsValid)
                    {
                        logObj = new TraceLog(traceLogConfigObj.FilePath, traceLogConfigObj.LogLevel, traceLogConfigObj.MaxLogSize, traceLogConfigObj.Generation);
                    }
                    else
                    {
                        // The defaults are level 3, 500 * 1024 = 512000 bytes per file, and 2
                        // generations.
                        logObj = new TraceLog(
                                Environment.ExpandEnvironmentVariables(TRAGE_LOG_FILE_PATH),
                                TRAGE_LOG_LOGLEVEL,
                                TRAGE_LOG_MAXLOGSIZE,
                                TRAGE_LOG_GENERATION);
                    }
                }
                return logObj;
            }
        }
    }
}
