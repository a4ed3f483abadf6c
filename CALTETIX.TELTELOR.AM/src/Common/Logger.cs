using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace CALTETIX.TELTELOR.AM.Common
{
    /// <summary>
    /// AMプロセスのログ出力クラスClass for outputting log of AMProvider process
    /// </summary>
    /// <remarks></remarks>
    internal class Logger
    {
        /// <summary>
        /// A message is written only when its level is less than or equal to the configured level.
        /// </summary>
        public enum LogLevel
        {
            REPORT_LEVEL_ERROR  = 0
            ,REPORT_LEVEL_STANDARD  = 1
            ,REPORT_LEVEL_TRACE = 5
            ,REPORT_LEVEL_DEBUG = 10
            ,REPORT_LEVEL_DETAIL = 15
            ,ERROR = REPORT_LEVEL_ERROR
            ,ERR = REPORT_LEVEL_ERROR
            ,REPORT_LEVEL_WARNING = REPORT_LEVEL_STANDARD
            ,REPORT_LEVEL_INFO = REPORT_LEVEL_STANDARD
            ,REPORT_LEVEL_API_T1_IN = REPORT_LEVEL_TRACE
            ,REPORT_LEVEL_ALL = REPORT_LEVEL_DETAIL
        } ;

        private static String LOG_FILE_NAME = "amprv.log";    // ログファイル名 The log filename
        private static String BAK_FILE_NAME = "amprv.bak";    // バックアップファイル名 The backup filename

        //デフォルトログサイズ（1MB）
        private static uint DEFAULT_LOG_SIZE = 1048576;    

        //レジストリパス
        private static String REG_LOG = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\Log";
        /// <summary>
        /// Serializes log writes, the lazy init and the rotation within this process.
        /// </summary>
        private static object locker = new object();

        private static String logFilePath = String.Empty;    // ログファイルパス The log filepath

        // ログレベル The log level
        // （この数値と、書き込み対象メッセージのログレベルを比較し、小さい場合のみログ出力する。） 
        // （（To compare with this number and the log level of the size, and to put a log only when it is smaller.））
        // 1 :  標準（エラー情報）    Standard (Error information)
        // 5 :  トレース情報          Trace information
        // 10 : デバッグ情報          Debug information
        // 15 : 詳細デバッグ情報      Detail of debug information
        private static uint logLevel;
        
        private static long logSize;


        /// <summary>
        /// コンストラクタ Constructor
        /// </summary>
        /// <remarks></remarks>
        private Logger()
        {
        }

        /// <summary>
        /// ログ出力準備 Preparing for output in a log.
        /// </summary>
        /// <remarks></remarks>
        private static void init()
        {
            logFilePath = getAMTempDir() + LOG_FILE_NAME;

            object obj;
            bool result;

            // The level comes from the amprv_L registry value. An unreadable or non-numeric value
            // falls back to STANDARD (1).
            result = getRegData(REG_LOG, "amprv_L", LogLevel.REPORT_LEVEL_STANDARD, out obj);
            if (result) { result = uint.TryParse(obj.ToString(), out logLevel); }
            if (!result) { logLevel = (uint)LogLevel.REPORT_LEVEL_STANDARD; }

            // The maximum size comes from amprv_S, with a default of 1 MB (1048576 bytes) on a
            // missing or bad value.
            result = getRegData(REG_LOG, "amprv_S", DEFAULT_LOG_SIZE, out obj);
            if (result) { result = long.TryParse(obj.ToString(), out logSize); }
            if (!result) { logSize = DEFAULT_LOG_SIZE; }
        }

        /// <summary>
        /// ログ出力
        /// （ログレベルがデフォルト・ログレベルの時の出力）
        /// （(Output it by the log level of a default log level)）
        /// </summary>
        /// <param name="str">出力文字列</param>
        /// <remarks></remarks>
        public static void log(String str)
        {
            log(LogLevel.REPORT_LEVEL_STANDARD ,str);
        }

        /// <summary>
        /// ログ出力 Operation Log Output
        /// </summary>
        /// <param name="str">出力文字列 The output string</param>
        /// <param name="level">ログレベル The log level</param>
        /// <remarks></remarks>
        public static void log(LogLevel level, String str)
        {

            StreamWriter writer = null;
            FileInfo info;
            string dir;
            string text;
            DateTime now;
            int threadId;

            lock (locker)
            {

                // An empty path means init has not run. If TempDir is empty, the path becomes just
                // "amprv.log" relative to the working directory.
                if (logFilePath.Equals(String.Empty))
                {
                    init();
                }

                // 指定したログレベルが現在のログレベルより大きい場合、ログ出力しない。 If the Log Level specified exceeds the current log level, Log is not output.
                if ((int)level > logLevel)
                {
                    return;
                }

                try
                {
                    now = DateTime.Now;
                    threadId = Thread.CurrentThread.ManagedThreadId;
                    text = now.ToString()
                        + ":" + String.Format("{0:d3}",now.Millisecond)    // common.Windows mustは（0095）のとき、（95）となり、現状のログフォーマットを崩してしまうため。
                        + "("+ threadId  +")" +":" + str;
                    
                    //ファイルのサイズ確認&切り替え
                    if (File.Exists(logFilePath))
                    {

                        info = new FileInfo(logFilePath);

                        //特定サイズを超えたら、ファイルを切り替え
                        if (info.Length + text.Length > logSize)
                        {
                            dir = getAMTempDir() + BAK_FILE_NAME;

                            if (File.Exists(dir)) { File.Delete(dir); }

                            info.MoveTo(dir);

                        }

                    }

                    writer = File.AppendText(logFilePath);
                    writer.WriteLine(text);
                    writer.Flush();

                }
                catch (Exception)
                {
                    // Logging failures are swallowed so that logging can never break the provider
                    // call.
                    return;
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
            }

        }

        /// <summary>
        /// レジストリアクセス
        /// （キー下に目的の名前の値が有る場合のみ、取得値を返す。）
        /// （(Return the acquired value only when the target's name value exists under a key.)）
        /// </summary>
        /// <param name="subKey">サブキー</param>
        /// <param name="name">名称</param>
        /// <param name="defaultValue">デフォルト値</param>
        /// <param name="value">取得値</param>
        /// <returns>
        /// true：成功, false：失敗
        /// </returns>
        /// <remarks></remarks>
        static private bool getRegData(String subKey, String name, object defaultValue, out object value)
        {
            // Any failure, including a missing key, returns false with value left as the default.
            RegistryKey root;
            RegistryKey current = null;

            value = defaultValue;

            //1………レジストリキー（マシン）に対する参照を得る
            root = Registry.LocalMachine;

            //2………目的のキーを開く
            try
            {
                current = root.OpenSubKey(subKey);
                // A missing key makes current null, and the resulting exception is caught as a
                // failure.
                value = current.GetValue(name, defaultValue);
            }
            catch (Exception)
            {
                return (false);
            }
            finally
            {
                if (current != null)
                {
                    current.Close();
                }
                // Closing the LocalMachine base key here is left exactly as it stands.
                root.Close();
            }

            return (true);
        }

        /// <summary>
        /// AMプロセスの一時ディレクトリを取得 The temporary directory for AMProcess is get.
        /// </summary>
        /// <returns>AMプロセスの一時ディレクトリ The temporary directory of AMProcess</returns>
        public static String getAMTempDir()
        {
            object val;
            // A failed read yields "". The result is used as a prefix and is expected to end with
            // a separator.
            getRegData(AMCommVar.AMRegKeyRoot, "TempDir", "", out val);
            return val.ToString();
        }

    }

}
