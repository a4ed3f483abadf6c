/*
 * Loads trace log settings (file path, level, maximum size, generation count) from
 * HKEY_LOCAL_MACHINE. It first tries a per-name key built from the name given to the constructor,
 * then falls back to a shared default key. The constructor calls SetRegistoryKeyName, which clears
 * the fields, builds the key path and calls UpdateTraceLogParameter. That method reads each
 * candidate key through GetRegistryValues. Callers check IsValid for the outcome, and they can
 * call UpdateTraceLogParameter again to re-read the registry.
 */
using Microsoft.Win32;
using System;
using System.Globalization;

namespace TALBEZO.AS.Common.TalbezoUtil
{
    /// <summary>
    /// トレースログ Config（レジストリ）クラス
    /// </summary>
    public class TraceLogConfig
    {
        /// <summary>
        /// レジストリ基本パス
        /// </summary>
        private const string TLOG_REGKEY_DEFAULT = @"SOFTWARE\CALTETIX\TALBEZOAgent\TraceLog";

        /// <summary>
        /// レジストリ個別パス
        /// </summary>
        private const string TLOG_REGKEY_MANUAL = @"SOFTWARE\CALTETIX\TALBEZOAgent\Log\{0}";

        /// <summary>
        /// レジストリ名
        /// </summary>
        private string registryPath;

        /// <summary>
        /// トレースログファイルパス
        /// </summary>
        private string filePath;

        /// <summary>
        /// トレースログレベル
        /// </summary>
        private int logLevel;

        /// <summary>
        /// トレースログの最大サイズ
        /// </summary>
        private uint maxLogSize;

        /// <summary>
        /// トレースログファイルの世代管理数
        /// </summary>
        private int generation;

        /// <summary>
        /// レジストリキーパス
        /// </summary>
        private string RegistryKeyPath
        {
            get { return this.registryPath; }
            set { this.registryPath = value; }
        }
        /// <summary>
        /// トレースログファイルパスプロパティ
        /// </summary>
        public string FilePath
        {
            get { return this.filePath; }
        }
        /// <summary>
        /// トレースログレベルプロパティ
        /// </summary>
        public int LogLevel
        {
            get { return this.logLevel; }
        }
        /// <summary>
        /// トレースログの最大サイズプロパティ
        /// </summary>
        public uint MaxLogSize
        {
            get { return this.maxLogSize; }
        }
        /// <summary>
        /// トレースログの世代管理数プロパティ
        /// </summary>
        public int Generation
        {
            get { return this.generation; }
        }


        /// <summary>
        /// TraceLogConfig が正常に読みとれるかどうかのプロパティ
        /// </summary>
        public bool IsValid
        {
            get
            {
                bool value = true;

                // A whitespace-only path counts as missing. Any zero among the numbers also fails,
                // so a registry value of 0 is treated the same as an unreadable key.
                if (filePath == null || (filePath != null && filePath.Trim().Length <= 0))
                {
                    value = false;
                }
                if (logLevel == 0)
                {
                    value = false;
                }
                if (maxLogSize == 0)
                {
                    value = false;
                }
                if (generation == 0)
                {
                    value = false;
                }
                return value;
            }
        }


        /// <summary>
        /// コンストラクタ（レジストリにあらかじめ登録した名前（OS,ServiceName等）をパラメータにします）
        /// </summary>
        public TraceLogConfig(string regkey)
        {
            // The success flag is discarded here, so callers must check IsValid after
            // construction.
            SetRegistoryKeyName(regkey);
        }


        /// <summary>
        /// 引数のレジストリキーより Logファイルの場所を特定します
        /// レジストリにあらかじめ登録した名前（OS,ServiceName等）をパラメータにします
        /// （Null の場合は基本パスよりトレースログファイルの場所を特定します）
        /// </summary>
        /// <param name="regkey">レジストリキー名</param>
        /// <returns>成功時はTrue、失敗時はFalse</returns>
        public bool SetRegistoryKeyName(string regkey)
        {
            // The fields are cleared first so that values loaded from an earlier key do not
            // survive a switch to a new name.
            registryPath = null;
            filePath = null;
            logLevel = 0;
            maxLogSize = 0;
            generation = 0;

            // For example, regkey "OS" gives SOFTWARE\CALTETIX\TALBEZOAgent\Log\OS. A null or
            // blank name leaves an empty path, which makes UpdateTraceLogParameter go straight to
            // the default key.
            if (regkey != null && regkey.Trim().Length > 0)
            {
                registryPath = string.Format(CultureInfo.CurrentCulture, TraceLogConfig.TLOG_REGKEY_MANUAL, regkey);
            }
            else
            {
                registryPath = string.Empty;
            }

            return UpdateTraceLogParameter();
        }



        /// <summary>
        /// トレースログのパラメータを取得します。
        /// </summary>
        /// <returns>成功時はTrue、失敗時はFalse</returns>
        public bool UpdateTraceLogParameter()
        {
            bool ret = false;

            //指定レジストリパスが存在すれば、それを使用する
            if (registryPath != null && registryPath.Trim().Length > 0)
            {
                ret = GetRegistryValues(registryPath);
            }

            //指定レジストリパスが存在しなかった場合は、基本パスから取得する
            if (ret == false)
            {
                // The default key is read when the per-name key is absent, is blank, or lacks any
                // of the four values.
                ret = GetRegistryValues(TraceLogConfig.TLOG_REGKEY_DEFAULT);
            }

            //値が取得できなかった場合は空を返す
            if (ret == false)
            {
                // filePath becomes an empty string rather than null, and IsValid reports false in
                // both cases.
                filePath = string.Empty;
                logLevel = 0;
                maxLogSize = 0;
                generation = 0;
            }
            return ret;
        }


        /// <summary>
        /// レジストリから FilePath,LogLevel,MaxLogSize,Generation を取得する
        /// </summary>
        /// <param name="registryKey">レジストリパス</param>
        /// <returns>成功時はTrue、失敗時はFalse</returns>
        private bool GetRegistryValues(string registryKey)
        {
            //戻り値

            bool ret = false;

            //レジストリ取得
            RegistryKey rkey1 = Registry.LocalMachine.OpenSubKey(registryKey);

            //パラメータ格納用オブジェクト
            object objFilePath = null;
            object objLogLevel = null;
            object objMaxLogSize = null;
            object objGeneration = null;


            // OpenSubKey opens the key read-only and returns null when it does not exist, so
            // nothing is read and the method returns false.
            if (rkey1 != null)
            {
                //各パラメータ取得
                objFilePath = rkey1.GetValue("FilePath");
                objLogLevel = rkey1.GetValue("LogLevel");
                objMaxLogSize = rkey1.GetValue("MaxLogSize");
                objGeneration = rkey1.GetValue("Generation");

                //取得値チェック
                if (objFilePath != null && objLogLevel != null && objMaxLogSize != null && objGeneration != null)
                {
                    //パラメータをフィールドに設定
                    filePath = Environment.ExpandEnvironmentVariables(objFilePath.ToString());
                    // A stored string that is not numeric throws FormatException, and this method
                    // does not catch it.
                    logLevel = Convert.ToInt32(objLogLevel, CultureInfo.CurrentCulture);
                    // This reinterprets the bits of the DWORD as an unsigned value. A stored
                    // 0xFFFFFFFF comes back as the int -1, formats to "FFFFFFFF", and parses as
                    // 4294967295. An ordinary value such as 1048576 becomes "100000" and parses
                    // back to 1048576.
                    maxLogSize = Convert.ToUInt32("0x" + (Convert.ToInt32(objMaxLogSize)).ToString("X"), 16);
                    generation = Convert.ToInt32(objGeneration, CultureInfo.CurrentCulture);
                    ret = true;
                }

                // Closing the key releases its registry handle once the values have been copied
                // out.
                rkey1.Close();

            }
            rkey1 = null;

            return ret;
        }
    }
}
