/*
 * Provides one shared trace logger for the monitor provider. The logger is created on first use of
 * Logger and reused afterwards. Its settings come from the trace-log configuration under the
 * "Monitor" key when that configuration is valid. Otherwise it uses the fallback log path with its
 * environment variable expanded, level 3, a 512000 max size and 2 generations.
 */
using System;

namespace TALBEZO.AS.Provider.Monitor
{
    internal static class LogUtil
    {
        private const string keyName = "Monitor";
        private const string defaultFilePath = @"%TalbezoDir%\log\Monitor.log";
        private const int defaultLogLevel = 3;
        private const int defaultGeneration = 2;
        private const int defaultMaxSize = 512000;

        private static Common.TraceLog.TraceLog logger;
        internal static Common.TraceLog.TraceLog Logger
        {
            get
            {
                // Only the first read builds the logger; every later read returns that same
                // instance.
                if (logger == null)
                {
                    Common.TalbezoUtil.TraceLogConfig config = new Common.TalbezoUtil.TraceLogConfig(keyName);
                    if (config.IsValid)
                    {
                        logger = new Common.TraceLog.TraceLog(
                            config.FilePath,
                            config.LogLevel,
                            config.MaxLogSize,
                            config.Generation);
                    }
                    else
                    {
                        logger = new Common.TraceLog.TraceLog(
                            System.Environment.ExpandEnvironmentVariables(defaultFilePath),
                            defaultLogLevel,
                            defaultMaxSize,
                            defaultGeneration);
                    }
                }
                return logger;
            }
        }
    }
}
