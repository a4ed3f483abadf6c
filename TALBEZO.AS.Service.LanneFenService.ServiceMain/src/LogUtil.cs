/*
 * Lazily builds one shared TraceLog on first use. It is configured from the LanneFen trace-log
 * settings when they are valid and from the fixed defaults otherwise; later calls return the same
 * instance.
 */
using TALBEZO.AS.Common.TalbezoUtil;
using TALBEZO.AS.Common.TraceLog;
using System;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    internal static class LogUtil
    {
        internal static TraceLog Logger 
        {
            get
            {
                if (logger == null)
                {
                    var config = new TraceLogConfig(keyName);
                    if (config.IsValid)
                    {
                        // Path, level, size and generation count all come from the config when it
                        // is valid; none of them is mixed with the defaults.
                        logger = new TraceLog(config.FilePath, config.LogLevel, config.MaxLogSize, config.Generation);
                    }
                    else
                    {
                        // If the config is invalid, defaults are used: level 3, 500 KB files
                        // (512000 bytes) and 2 generations, under the directory that the TalbezoDir
                        // environment variable points to.
                        logger = new TraceLog(Environment.ExpandEnvironmentVariables(defaultFilePath), defaultLogLevel, defaultMaxSize, defaultGeneration);
                    }
                }
                return logger;
            }
        }
        private const string keyName = "LanneFen";
        /// <summary>
        /// Expanded with the process environment when the logger is built; if TalbezoDir is not
        /// set, the %TalbezoDir% text is left in the path as is.
        /// </summary>
        private const string defaultFilePath = @"%TalbezoDir%\log\LanneFen.log";
        private const int defaultLogLevel = 3;
        private const int defaultGeneration = 2;
        private const int defaultMaxSize = 512000;

        private static TraceLog logger = null;
    }
}
