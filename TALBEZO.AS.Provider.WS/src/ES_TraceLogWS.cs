using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// This class is Output log methods
    /// </summary>
    public class TraceLogWS {
        private static TraceLogWS log = new TraceLogWS();
        private static TraceLog traceLog;
        public static readonly string DEFAULT_LOG_OUTPUT_PATH = SoftWareInfomation.FILE_PATH + @"\log\TalbezoProviderWs.log";
        public static readonly int DEFAULT_LOG_LEVEL = 3;
        public static readonly uint DEFAULT_LOG_SIZE = 512000;
        public static readonly int DEFAULT_GENERATION = 2;
        public const uint LEVEL_Error = 1;
        public const uint LEVEL_Warning = 2;
        public const uint LEVEL_Normal = 4;
        public const uint LEVEL_Development = 5;
        private static string filePath;
        private static uint logSize;
        private static int logLevel;
        private static int logGeneration;

        /// <summary>
        /// Settings are read from the registry once at type load; later registry changes need a
        /// restart to take effect.
        /// </summary>
        static TraceLogWS() {
            filePath = ObtainLogFilePath();
            logSize = ObtainLogSize();
            logLevel = ObtainLogLevel();
            logGeneration = ObtainLogGeneration();
            traceLog = new TraceLog(filePath, logLevel, logSize, logGeneration);
            FileInfo fileInfo = new FileInfo(filePath);
            // The start line is written only when the log file does not exist yet, so on a restart
            // with an existing file nothing is logged.
            if (!fileInfo.Exists) {
                traceLog.OutputLog(TraceLog.Information, SoftWareInfomation.NAME + " is started.");
            }
        }

        protected TraceLogWS()
        {

        }


        /// <summary>
        /// Method of getting class instance.
        /// </summary>
        /// <returns>Class instance.</returns>
        public static TraceLogWS GetInstance()
        {
            return log;
        }

        /// <summary>
        /// Method of writing log
        /// </summary>
        /// <param name = "errorLevel"> Error level </ param>
        /// <param name = "message"> Log Message </ param>
        /// <param name = "logLimit"> LimitStruct </ param>
        public void OutputLog(uint errorLevel, string message, ref LogLimit logLimit)
        {

            // LastUpdate starts at DateTime.MinValue, so the first call always logs at its own
            // level. With a one hour limit and the last log at 10:00, a repeat at 10:20 is moved
            // to level 5 and the window is not reset.
            DateTime nextLogTime = logLimit.LastUpdate + logLimit.NextUpdateCount;
            DateTime myDateTime = DateTime.Now;
            if (DateTime.Compare(myDateTime, nextLogTime) >= 0) {
                // The window restarts only when a message passes, so repeats do not push the next
                // allowed time further out.
                logLimit.LastUpdate = myDateTime;
            } else {
                errorLevel = LEVEL_Development;
            }

            OutputLog(errorLevel, message);

        }

        /// <summary>
        /// Method of writing Log
        /// </summary>
        /// <param name = "errorLevel"> Error level </ param>
        /// <param name = "message"> Log Message </ param>
        public void OutputLog(uint errorLevel, string message) {
            traceLog.OutputLog((int)errorLevel, new[] { message });

        }

        /// <summary>
        /// Method of acquiring Log file path
        /// </summary>
        /// <returns> Log file path </ returns>
        private static string ObtainLogFilePath() {
            RegistryKey registryKey = null;
            try {
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\TALBEZOAgent\Log\WS", false);
                if (registryKey == null) {
                    return DEFAULT_LOG_OUTPUT_PATH;
                }
                //Extract file path
                string filePath = registryKey.GetValue("FilePath").ToString();
                if (filePath == null) {
                    return DEFAULT_LOG_OUTPUT_PATH;
                }
                return filePath;
            }
            catch (Exception) {
                return DEFAULT_LOG_OUTPUT_PATH;
            }
            finally {
                if (registryKey != null) {
                    registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Method of acquiring Log file size
        /// </summary>
        /// <returns> Log file size </ returns>
        private static uint ObtainLogSize() {

            RegistryKey registryKey = null;

            try {
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\TALBEZOAgent\Log\WS", false);
                if (registryKey == null) {
                    return DEFAULT_LOG_SIZE;
                }
                // A REG_DWORD reads as int; a size stored with the top bit set keeps its bit
                // pattern as a large uint instead of going negative.
                return ConvertIntToUint((int)registryKey.GetValue("MaxLogSize"));

            }
            catch (Exception) {
                return DEFAULT_LOG_SIZE;
            }
            finally {
                if (registryKey != null) {
                    registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Method of obtaining log file output level
        /// </summary>
        /// <returns> output level </ returns>
        private static int ObtainLogLevel() {

            RegistryKey registryKey = null;
            try {
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\TALBEZOAgent\Log\WS", false);
                if (registryKey == null) {
                    return DEFAULT_LOG_LEVEL;
                }
                // A value that is not a REG_DWORD makes the cast throw, and the default level is
                // used.
                return (int)registryKey.GetValue("LogLevel");
            }
            catch (Exception) {
                return DEFAULT_LOG_LEVEL;
            }
            finally {
                if (registryKey != null) {
                    registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Method of obtaining log backup count
        /// </summary>
        /// <returns> Backup count </ returns>
		private static int ObtainLogGeneration() {

            RegistryKey registryKey = null;
            try {
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\TALBEZOAgent\Log\WS", false);
                if (registryKey == null) {
                    return DEFAULT_GENERATION;
                }
                return (int)registryKey.GetValue("Generation");
            }
            catch (Exception) {
                return DEFAULT_GENERATION;
            }
            finally {
                if (registryKey != null) {
                    registryKey.Dispose();
                }
            }

        }

        /// <summary>
        /// int type Converting from Uint type
        /// </summary>
        private static uint ConvertIntToUint(int convertNumber)
        {
            try
            {
                //Converting type
                return Convert.ToUInt32(Convert.ToString(convertNumber, 16), 16);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

    /// <summary>
    /// Structure of limit time
    /// </summary>
    public struct LogLimit {
        public System.DateTime LastUpdate;
        public TimeSpan NextUpdateCount;

        public LogLimit(TimeSpan nextUpdateCount) {
            NextUpdateCount = nextUpdateCount;
            LastUpdate = System.DateTime.MinValue;
        }
    }
}
