/*
 * Configures the shared trace logger for this provider and gives the rest of the provider one call
 * for writing trace lines. The static constructor tries to read the "GWA" trace configuration and
 * falls back to fixed defaults. OutputLog then forwards each message to that one logger.
 */
using TALBEZO.AS.Common.TalbezoUtil;
using System;
using System.Security;
using System.IO;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Provider.GWA
{
    /// <summary>
    /// ログ定義ユーティリティクラス
    /// </summary>
    internal static class GwaTraceLog
    {
        /// <summary>
        /// ログ出力インスタンス
        /// </summary>
        private static TraceLog log;

        #region staticコンストラクタ
        /// <summary>
        /// managementlogのstaticコンストラクタ
        /// </summary>
        static GwaTraceLog()
        {
            // The config stays null when loading it throws one of the four tolerated exceptions,
            // so execution falls through to the default logger below.
            TraceLogConfig traceConfig = null;
            try
            {
                traceConfig = new TraceLogConfig("GWA");
            }
            catch (Exception ex)
            {
                // Any other exception is rethrown from the static constructor, so the type fails
                // to initialise and every later call to OutputLog throws.
                if ((ex is UnauthorizedAccessException) ||
                    (ex is IOException) ||
                    (ex is InvalidOperationException) ||
                    (ex is SecurityException)
                    )
                {
                    // 例外は無視する
                    traceConfig = null;
                }
                else
                {
                    // それ以外の例外処理は再スロー
                    throw;
                }
            }

            // A config that loaded but reports IsValid false is handled the same way as one that
            // failed to load.
            if (null != traceConfig &&
                traceConfig.IsValid)
            {
                log = new TraceLog(traceConfig.FilePath,
                                    traceConfig.LogLevel,
                                    traceConfig.MaxLogSize,
                                    traceConfig.Generation);
            }
            else
            {
                // These defaults are fixed: a log file under the %TalbezoDir%\log folder, level 3,
                // a size limit of 512000 and 2 generations.
                log = new TraceLog("%TalbezoDir%\\log\\TALBEZOGwa.log", 3, 512000u, 2);
            }

        }
        #endregion

        #region OutputLog
        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="errorLevel">ログ出力レベル</param>
        /// <param name="message">ログ出力文字列</param>
        /// <param name="param">ログ出力文字列引数リスト</param>
        /// <returns>True:正常ログ出力 False:ログ定義ファイル異常</returns>
        internal static bool OutputLog(int errorLevel, string message, params object[] param)
        {
            // The method reports false when no logger instance is set, and it does not throw.
            if (null == log)
            {
                return false;
            }
            return log.OutputLog(errorLevel, message, param);
        }
        #endregion
    }
}
