using System;

namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// Software infomation object
    /// </summary>
    public static class SoftWareInfomation {

        private const string NAME_JP = "TELTELOR/ServerAgentService for Workstation";
        private const string NAME_EN = "CALTETIX TELTELOR AgentService for Workstation";

        /// <summary>
        /// Locale Information
        /// </summary>
        public enum LocaleID {
            /// <summary>
            /// The unchecked cast lets the top-bit value fit in int; it matches no real LCID, so it
            /// never collides with en or ja.
            /// </summary>
            Unknown = unchecked((int)0x80000000),
            en = 0x409,
            ja = 0x411,
        }

        /// <summary>
        /// Log levels, the same as TALBEZO_SensorConfig.LogLevel
        /// </summary>
        public enum LogLevel : uint {
            ERROR = 1,
            WARN = 2,
            INFO = 3,
            DEBUG = 4,
            TRACE = 5
        }

        /// <summary>
        /// Software Version
        /// </summary>
        public readonly static string VERSION = GetVersionInfo();

        /// <summary>
        /// Locale ID
        /// </summary>
        private readonly static int localeID = System.Globalization.CultureInfo.CurrentCulture.LCID;
        public static LocaleID LocalID {
            get {
                // Only Japanese gets the Japanese name; every other culture, including the Unknown
                // value, falls back to English.
                if (localeID == ((int)LocaleID.ja)) {
                    return LocaleID.ja;
                }
                else {
                    return LocaleID.en;
                }
            }
        }

        //ローカライズしたソフトウェア名を取得する
        /// <summary>
        /// Get Localized software name
        /// </summary>
        public static string NAME {
            get {
                if (LocalID == LocaleID.ja) {
                    return NAME_JP;
                }
                else {
                    return NAME_EN;
                }
            }
        }

        /// <summary>
        /// Method of getting version information
        /// </summary>
        /// <returns>version</returns>
        private static string GetVersionInfo() {
            try {
                // Reads the product version of the running assembly file; any failure while
                // reading it gives "Unknown" instead of failing type initialization.
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
            }
            catch (Exception) {
                return "Unknown";
            }
        }

        /// <summary>
        /// Reduction time of writing logs for a unique error that occurs after the temperature acquisition process
        /// </summary>
        public readonly static TimeSpan LOG_LIMIT_UPDATE_INSTANCE = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Reduction time of writing logs for unique errors occurring after registry reading process
        /// </summary>
        public readonly static TimeSpan LOG_LIMIT_UPDATE_THRESHOLD = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Reduction time of log writing for unique errors that occur after the sending process of alert
        /// </summary>
        public readonly static TimeSpan LOG_LIMIT_SEND_ALERT = new TimeSpan(0, 30, 0);

        /// <summary>
        /// Reduction time of writing logs for unique errors that occur after the update process
        /// </summary>
        public readonly static TimeSpan LOG_LIMIT_UPDATE = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Installed folder
        /// </summary>
        public readonly static string FILE_PATH = Environment.ExpandEnvironmentVariables(@"%TalbezoDir%");

        /// <summary>
        /// Path to the alert file
        /// </summary>
        public readonly static string ALERT_FILE_JA = FILE_PATH + @"\bin\WS\AlertFiles\ja\AlertTable.csv";
        public readonly static string ALERT_FILE_EN = FILE_PATH + @"\bin\WS\AlertFiles\en\AlertTable.csv";

        /// <summary>
        /// Name space of TALBEZO for Class creation
        /// </summary>
        public const string TALBEZO_NAME_SPACE = @"root/TELTELOR/AS";
        private const string ENVIRONMENTAL_VARIABLES_NAME = "%TalbezoDir%";
    }
}
