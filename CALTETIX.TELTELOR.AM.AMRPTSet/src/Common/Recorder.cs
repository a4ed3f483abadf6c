/*
 * Keeps a separate timestamped record file next to the main log, with the same lazy
 * registry-driven setup and size-based move to one backup, but without level filtering, so every
 * record call is written. The size limit comes from its own registry value under the Log key and
 * defaults to 4 MiB. Writes are serialised by one static lock, and write failures are swallowed.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace CALTETIX.TELTELOR.AM.Common
{
    class Recorder
    {
        private static readonly string AMRegKeyRoot = @"SOFTWARE\CALTETIX\TALBEZOAlertMan";
        private static readonly string RECORD_NAME = "AMRptSetRecord";
        private static string RECORD_FILE_NAME = RECORD_NAME + ".log";
        private static string BAK_FILE_NAME = RECORD_NAME + ".bak";
        private static UInt32 DEFAULT_LOG_SIZE = 4 * 1024 * 1024; // 4MByte
        private static string REG_LOG = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\Log";
        private static object locker = new object();
        private static string logFilePath = string.Empty;
        /// <summary>
        /// Maximum record file size, read once by init, which runs only while logFilePath is still
        /// empty.
        /// </summary>
        private static long logSize;

        // 初期化
        private static void init()
        {
            // ログファイルのフルパスを取得
            logFilePath = getAMTempDir() + RECORD_FILE_NAME;

            object ret;
            // ログサイズ値を取得
            bool checkOk = getRegData(REG_LOG, RECORD_NAME + "_S", DEFAULT_LOG_SIZE, out ret);
            // A missing value yields the UInt32 default, which parses to 4,194,304; a registry
            // failure or an unparsable stored value also ends at that default.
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

        // 記録ログ記録メソッド
        public static void record(string str)
        {
            // 他ESMの影響によるModuleなので、処理を排他にする
            lock (locker)
            {
                // 初回時にログ情報を取得する
                if (logFilePath.Equals(string.Empty)) init();

                // ログ記録の処理
                StreamWriter sw = null;
                try
                {
                    // 排他した時間でログ出力を行いたいので、先に処理しておく
                    DateTime dt = DateTime.Now;
                    // Fixed custom format in which '/' is the culture's date separator and
                    // milliseconds always take three digits, e.g. 5 ms gives ":005".
                    string output = dt.ToString("yyyy/MM/dd HH:mm:ss:fff") + ":" + str;

                    // ログファイルの出力後のサイズ確認
                    if (File.Exists(logFilePath))
                    {
                        FileInfo fileInfo = new FileInfo(logFilePath);
                        // Same rule as the main log: if the current length plus this line's length
                        // exceeds logSize, the file is moved to the backup before appending.
                        if ((fileInfo.Length + output.Length) > logSize)
                        {
                            // 出力後のサイズがログ最大値より大きい場合はバックアップファイル名に退避させる
                            string bakPath = getAMTempDir() + BAK_FILE_NAME;
                            if (File.Exists(bakPath))
                            {
                                // Deleting first keeps MoveTo from failing on an existing backup,
                                // so the previous backup is lost.
                                File.Delete(bakPath);
                            }
                            fileInfo.MoveTo(bakPath);
                        }
                    }
                    // ログファイルのオープンとエンコードをUTF8指定
                    sw = File.AppendText(logFilePath);

                    // 出力文字をログファイルに書く
                    sw.WriteLine(output);
                    sw.Flush();
                }
                catch (Exception)
                {}
                finally
                {
                    // Closed in finally so the handle is freed even after a failed write.
                    if (sw != null) {
                        sw.Close();
                        sw = null;
                    }
                }
            }
            return;
        }

        // レジストリの値取得メソッド(デフォルト値指定）
        // 戻り値：true=取得成功、false=取得失敗(デフォルト値を返す)
        private static bool getRegData(string subKey, string name, object defaultValue, out object value)
        {
            RegistryKey reg;
            RegistryKey subReg = null;
            // Assigned up front so this default is what the caller sees if the lookup throws.
            value = defaultValue;

            // ルートキーに対するローカル コンピュータ上のキーをバインド
            reg = Registry.LocalMachine;
            // A missing subkey gives a null key and a throwing GetValue, which returns false; a
            // missing value under an existing key returns the default and true.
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
            // The lookup's result is not checked, so the empty default is returned when it fails.
            return objTempDir.ToString();
        }
    }
}
