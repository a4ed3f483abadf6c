/*
 * Picks a system folder path: the 32-bit SystemX86 folder when bSysWow64 is true, otherwise the
 * System folder, which falls back to an expanded %TalbezoDir%\bin path when the lookup returns an
 * empty string.
 */
using System;

namespace TALBEZO.AS.Common.TalbezoUtil
{
    /// <summary>
    /// ディレクトリ取得クラス
    /// </summary>
    public static class TalbezoDirectory
    {
        /// <summary>
        /// SYSWOW64　ディレクトリ
        /// </summary>
        private const string DLL_PATHNAME_SYSWOW64 = "SysWOW64";




        /// <summary>
        /// SYSTEMディレクトリ取得
        /// </summary>
        /// <param name="bSysWow64">対象（true:SysWOW64ディレクトリ、false:System32ディレクトリ）</param>
        public static string GetSystemFolderPath(bool bSysWow64)
        {
            string path = string.Empty;
            string system32 = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The fallback applies only to the false branch, because the true branch never reads
            // system32.
            if (system32.Length == 0) system32 = Environment.ExpandEnvironmentVariables(@"%TalbezoDir%\bin");
            if (bSysWow64)
            {
                // SystemX86 is returned as is, without the fallback, so an empty result stays
                // empty.
                path = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
            }
            else
            {
                path=system32;
            }
            return path;
        }
    }

}
