/*
 * Appends timestamped, level-filtered lines to a log file in the alert-manager temp directory,
 * moving it to a single backup when the next line would push it past a size limit. The first log
 * call runs init, which reads the level and size limit from the registry Log key and falls back to
 * standard level and 4 MiB. All state is static and every write happens under one lock. Failures
 * inside the write are swallowed so they do not reach the caller.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Threading;

namespace CALTETIX.TELTELOR.AM.Common
{
    class Logger
    {
        private static readonly string AMRegKeyRoot = @"SOFTWARE\CALTETIX\TALBEZOAlertMan";
        private static readonly string AM_PRG_NAME = "AMRPTSet";
        private static string LOG_FILE_NAME = AM_PRG_NAME + ".log";
        private static string BAK_FILE_NAME = AM_PRG_NAME + ".bak";
        /// <summary>
        /// Fallback size limit, 4 × 1024 × 1024 = 4,194,304, compared with the current file length
        /// plus the new line's length.
        /// </summary>
        private static UInt32 DEFAULT_LOG_SIZE = 4 * 1024 * 1024; // 4MByte
        private static string REG_LOG = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\Log";
        private static object locker = new object();
        /// <summary>
        /// Stays empty until init runs, and log uses that emptiness to decide whether init still
        /// has to run.
        /// </summary>
        private static string logFilePath = string.Empty;
        /// <summary>
        /// Highest level still written; any level numerically above it is dropped, e.g. with 1,
        /// TRACE (5) is skipped.
        /// </summary>
        private static UInt32 logLevel;
        private static long logSize;

        // ログレベルの定義
        public enum LogLevel
        {
            REPORT_LEVEL_ERROR = 0,							// エラー  (=0)
            REPORT_LEVEL_STANDARD = 1,						// 標準  (=1)
            REPORT_LEVEL_TRACE = 5,							// トレース (=5)
            REPORT_LEVEL_DEBUG = 10,						// デバッグ	(=10)
            REPORT_LEVEL_DETAIL = 15,						// デバッグ2 (=15)
        }

        // 外部からのインスタンス化を抑止
        private Logger()
        {
        }

        // 初期化
        private static void init()
        {
            // ログファイルのフルパスを取得
            logFilePath = getAMTempDir() + LOG_FILE_NAME;

            // When the level value is missing, the default is the boxed enum, whose ToString is
            // its name, so UInt32.TryParse fails and the fallback still gives 1; a registry
            // failure skips parsing and reaches the same fallback.
            object ret;
            // ログレベルを取得
            bool checkOk = getRegData(REG_LOG, AM_PRG_NAME + "_L", LogLevel.REPORT_LEVEL_STANDARD, out ret);
            switch (checkOk)
            {
                case true:
                    checkOk = UInt32.TryParse(ret.ToString(), out logLevel);
                    break;
                default:
                    break;
            }
            if (false == checkOk)
            {
                logLevel = (UInt32)LogLevel.REPORT_LEVEL_STANDARD;
            }

            // ログサイズ値を取得
            checkOk = getRegData(REG_LOG, AM_PRG_NAME + "_S", DEFAULT_LOG_SIZE, out ret);
            // Same pattern for the size: the default here is a UInt32, so it parses to 4,194,304,
            // and an unparsable stored value also falls back to that.
            switch (checkOk)
            {
                case true:
                    checkOk = Int64.TryParse(ret.ToString(), out logSize);
                    break;
                default:
                    break;
            }
            if (false == checkOk)
            {
                logSize = DEFAULT_LOG_SIZE;
            }

            return;
        }

        // ログ出力メソッド(標準レベル)
        public static void log(string str)
        {
            // Forwards at standard level (1), so the line is written whenever the configured level
            // is 1 or higher, as it is by default.
            log(LogLevel.REPORT_LEVEL_STANDARD, str);
        }

        // ログ出力メソッド(指定レベル)
        public static void log(LogLevel level, string str)
        {
            // 他サーバーに影響するモジュールなので、処理を排他にする
            lock (locker)
            {
                // 初回時にログ情報を取得する
                if (logFilePath.Equals(string.Empty)) init();

                // ログレベルを超えるdebug情報は、出力しない
                if ((UInt32)level > logLevel) return;

                // ログの出力処理
                StreamWriter sw = null;
                // Formatting, rotation and writing all sit inside this try, so a locked or
                // unwritable file loses the line instead of raising in the caller.
                try
                {
                    // 時刻と出力文字を合わせる
                    DateTime dt = DateTime.Now;
                    int thId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                    // The timestamp becomes part of the format string and the milliseconds are
                    // padded to three digits, so 7 ms gives "007" and a line reads <date
                    // time>:007(<thread id>):<text>.
                    string output = string.Format(dt.ToString() + ":" + "{0:d3}", dt.Millisecond) +
                        "(" + thId + "):" + str;

                    // ログファイルの出力後のサイズ確認
                    if (File.Exists(logFilePath))
                    {
                        FileInfo fileInfo = new FileInfo(logFilePath);
                        // With a 4,194,304 limit, a 4,194,300-byte file plus a 10-character line
                        // exceeds it, so the file becomes the backup and this line starts a new
                        // file.
                        if ((fileInfo.Length + output.Length) > logSize)
                        {
                            // 出力後のサイズがログ最大値より大きい場合はバックアップファイル名に退避させる
                            string bakPath = getAMTempDir() + BAK_FILE_NAME;
                            if (File.Exists(bakPath))
                            {
                                // The old backup is deleted first because FileInfo.MoveTo throws
                                // when the destination exists, so only one backup is kept.
                                File.Delete(bakPath);
                            }
                            fileInfo.MoveTo(bakPath);
                        }
                    }
                    // ファイルへログ出力
                    sw = File.AppendText(logFilePath);

                    // 出力文字をログファイルに書く
                    sw.WriteLine(output);
                    sw.Flush();
                }
                catch (Exception)
                {}
                finally
                {
                    // Closing in finally frees the file handle even when WriteLine throws, so the
                    // next call can reopen or rotate the file.
                    if (sw != null) sw.Close();
                }
            }
            return;
        }

        // レジストリの値取得メソッド(デフォルト値指定）
        // 戻り値：true=取得成功、false=取得失敗(デフォルト値を返す)
        private static bool getRegData(string subKey, string name, object defaultValue,
            out object value)
        {
            RegistryKey reg;
            RegistryKey subReg = null;
            // Set before the try so the caller still receives the default when the lookup fails.
            value = defaultValue;

            // ルートキーに対するローカル コンピュータ上のキーをバインド
            reg = Registry.LocalMachine;
            // A missing subkey makes OpenSubKey return null and the GetValue call throw, which
            // returns false; a missing value under an existing key yields the default and true.
            try
            {
                // レジストリキーを取得
                subReg = reg.OpenSubKey(subKey);
                // レジストリの取得
                value = subReg.GetValue(name, defaultValue);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (subReg != null) subReg.Close();
                reg.Close();
            }
            return true;
        }

        // 一時フォルダを取得
        public static string getAMTempDir()
        {
            object objTempDir;
            getRegData(AMRegKeyRoot, "TempDir", "", out objTempDir);
            // The success flag is ignored, so on failure the empty default is returned and callers
            // append a file name directly to it.
            return objTempDir.ToString();
        }
    }
}
