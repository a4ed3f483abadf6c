/*
 * Tells whether a file exists by joining a directory and a bare file name, and optionally traces
 * the built path at debug level and a missing file at error level.
 */
using TALBEZO.AS.Common.TraceLog;
using System.IO;
using System.Text;

namespace TALBEZO.AS.Common.TalbezoUtil
{
    /// <summary>
    /// ファイル取得クラス
    /// </summary>
    public static class TalbezoFile
    {
        /// <summary>
        /// ファイル存在確認メソッド
        /// </summary>
        /// <param name="dirPath">ディレクトリパス</param>
        /// <param name="fileName">ファイル名(フルパスでない)</param>
        /// <param name="logObj">トレースログ(null の場合は出力しない)</param>
        /// <returns>結果(True:存在する、False:存在しない)</returns>
        public static bool FileExists(string dirPath, string fileName ,TraceLog.TraceLog logObj)
        {
            bool ret = false;

            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            // This avoids a doubled separator: "C:\logs\" and "a.txt" give "C:\logs\a.txt", and
            // "C:\logs" gets one backslash added. dirPath must be non-empty, since an empty string
            // makes the index -1 and throws IndexOutOfRangeException.
            if (dirPath[dirPath.Length - 1] == '\\')
            {
                sb.AppendFormat("{0}{1}", dirPath, fileName);
            }
            else
            {
                sb.AppendFormat("{0}\\{1}", dirPath, fileName);
            }

            // A null logObj turns off all tracing, but the existence check still runs.
            if (logObj != null)
            {
                logObj.OutputLog(TraceLog.TraceLog.Debug, @"file path -> [{0}]", sb.ToString());
            }
            //ファイル存在確認
            if (File.Exists(sb.ToString()))
            {
                ret = true;
            }
            else
            {
                // Only a missing file is logged as an error. A found file has already been traced
                // at debug level above.
                if (logObj != null)
                {
                    logObj.OutputLog(TraceLog.TraceLog.Error, @"Check exist file is NotFound. -> [{0}]", sb.ToString());
                }
            }

            return ret;
        }
    }
}
