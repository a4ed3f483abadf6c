/*
 * Publishes receive-info files as WMI instances and registers or removes them through NvCRTCpy in
 * NVCRTCPY.dll. The bound constructor has the native code check one file in the AMWORK\ReportTable
 * work folder, then copies the reported names and version into read-only properties. getInstances
 * lists that folder and keeps only the instances the check accepted. registInfo registers every
 * file in the recvinfo temp folder and copies the accepted ones into the work folder, while
 * removeInfo unregisters and deletes one file. Both tasks take the provider mutex and then the
 * port lock, and release them in reverse order before returning once they hold them.
 */
using System;
using System.IO;
using System.Management.Instrumentation;
using System.Collections;
using System.Runtime.InteropServices;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Provider
{
    /// <summary>
    /// Each instance carries only the four string fields below. fileName is the WMI key, and an
    /// empty fileName marks an instance whose file failed the check.
    /// </summary>
    [ManagementEntity()]
    public class TALBEZO_ReceiveInfo
    {
        /// <summary>
        /// NvCRTCpy.dllに渡すレポートテーブル情報
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct REPORTTABLEINFO
        {
            // dwSize: 本構造体の構造体サイズ
            [MarshalAs(UnmanagedType.U4)]
            public uint dwSize;
            /// <summary>
            /// szDisplayName: 受信情報ファイル内のレポートテーブル情報の表示名
            /// 先頭から128文字までを保持
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] szDisplayName;
            /// <summary>
            /// szDisplayName: 受信情報ファイル内のレポートソース情報の表示名
            /// 先頭から128文字までを保持
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] szSubDisplayName;
            /// <summary>
            /// 受信情報ファイルのエクステンションヘッダのバージョン
            /// 上位から順に
            /// Major, Minor, Revisionが格納されている
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] cVersion;
        }

        /// <summary>
        /// native関数 exCRTCpy()
        /// </summary>
        /// <param name="bTrial">TRUEの時、受信情報ファイルの精査とdllのバージョンチェックを行い、レポートテーブルの登録を行わない。</param>
        /// <param name="argc">受信情報ファイルパス[,固有フラグ]を渡した場合2, その他1</param>
        /// <param name="argv">受信情報ファイルパスを格納したchar型ポインタの配列</param>
        [DllImport("NVCRTCPY.dll", CharSet = CharSet.Ansi)]
        private static extern int NvCRTCpy(bool bTrial, int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)] string[] argv, ref REPORTTABLEINFO lpReportTableInfo);

        /// <summary>
        /// ファイルパスがフォルダ配下にあるかを判定する
        /// </summary>
        private static bool isUnderFolder(string folderPath, string filePath)
        {
            // Both paths are resolved with Path.GetFullPath first, so a name containing ".." is
            // judged by where it really points. For example, with folder C:\W\ReportTable, the
            // file C:\W\ReportTable\..\x resolves to C:\W\x and the result is false.
            try
            {
                string fullFolder = Path.GetFullPath(folderPath);
                if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    fullFolder += Path.DirectorySeparatorChar;
                }
                string fullFile = Path.GetFullPath(filePath);
                // The trailing separator added above stops a sibling such as "ReportTable2\\a"
                // from matching on its prefix. The length test rejects the folder path itself.
                return fullFile.Length > fullFolder.Length
                       && fullFile.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any exception from resolving either path, such as one from a malformed path,
                // counts as not under the folder.
                return false;
            }
        }

        /// <summary>
        /// These fields start empty and are filled only when the native check succeeds;
        /// getInstances treats an empty m_szfileName as a rejected file.
        /// </summary>
        private string m_szfileName = ""; //ファイル名
        private string m_szequipDispName = ""; //機器名
        private string m_szequipName = ""; //レポートマネージャ上での機器名
        private string m_szequipVersion = ""; //バージョン

        /// <summary>
        /// デフォルトコンストラクタ
        /// 受信情報がない場合に呼ばれる
        /// </summary>
        private TALBEZO_ReceiveInfo()
        {
            // Used only by getInstances for its placeholder instance, whose properties all read as
            // empty strings.
            m_szfileName = "";
            m_szequipDispName = "";
            m_szequipName = "";
            m_szequipVersion = "";
        }
        /// <summary>
        /// ファイル名を指定するコンストラクタ
        /// nativeで実装されたNvCRTCpyを呼び出し,情報を取得する
        /// </summary>
        /// <param name="szFileName">情報を取得するファイルの名前</param>
        [ManagementBind]
        public TALBEZO_ReceiveInfo([ManagementName("fileName")] string szFileName)
        {
            // ワークフォルダパスの取得
            string strFilePath = AMCommFun.getNvbaseWrokdir()
                                     + "AMWORK\\ReportTable\\"
                                     + szFileName; //ファイルのフルパス

            // try to get receive info using the native function imported from NVCRTCPY.dll
            // 引数リスト
            // 0: NvCRTCpy
            // 1: オプション(CHECKONLY)
            // 2: 受信情報ファイル
            string[] argv = {
                "Regist",
                "/CHECKONLY",
                strFilePath
                                };
            // The arrays are allocated at exactly the SizeConst lengths of their ByValArray
            // declarations before the size is taken, so that the structure matches its declared
            // unmanaged layout.
            REPORTTABLEINFO refTableInfo = new REPORTTABLEINFO();
            refTableInfo.cVersion = new byte[3];
            refTableInfo.szDisplayName = new char[128];
            refTableInfo.szSubDisplayName = new char[128];
            // Marshal.SizeOf measures the unmanaged layout of the structure, not the managed
            // object, and that size is what the native code receives in dwSize.
            refTableInfo.dwSize = (uint)Marshal.SizeOf(refTableInfo);
            int ret = 0;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReceiveInfo).ToString() + "#TALBEZO_ReceiveInfo:"
                       + "\tAccessed Start...");

            // プロパティの初期化
            m_szfileName = "";
            // Reset here as well, so a failed check below leaves every property empty.
            m_szequipDispName = "";
            m_szequipName = "";
            m_szequipVersion = "";

            // The native check runs only if the resolved path lies inside the work folder and the
            // file exists. A fileName such as ..\other.dat fails the first test and is only
            // logged.
            if (isUnderFolder(AMCommFun.getNvbaseWrokdir() + "AMWORK\\ReportTable\\", strFilePath)
                && File.Exists(strFilePath))
            {
                // bTrial true together with /CHECKONLY asks the native code to check the file and
                // fill refTableInfo. The first argv entry fills the program-name slot of the
                // argument list.
                ret = NvCRTCpy(true, argv.Length, argv, ref refTableInfo);
                // Here any non-negative return, zero included, counts as success, while registInfo
                // and removeInfo treat zero as failure.
                if (ret >= 0)
                {
                    m_szfileName = szFileName;
                    // The fixed 128-element buffers are padded with NUL, so trailing '\0'
                    // characters are trimmed; a name of exactly 128 characters keeps all of them.
                    m_szequipDispName = (new string(refTableInfo.szDisplayName)).TrimEnd(new Char[] { '\0' });
                    m_szequipName = (new string(refTableInfo.szSubDisplayName)).TrimEnd(new Char[] { '\0' });
                    // The three version bytes are joined with dots, so bytes 2, 10 and 0 become
                    // "2.10.0".
                    m_szequipVersion = refTableInfo.cVersion[0].ToString()
                                        + "." + refTableInfo.cVersion[1].ToString()
                                        + "." + refTableInfo.cVersion[2];

                }
                else
                {
                    // On a negative return the properties stay empty and the path is only logged.
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#TALBEZO_ReceiveInfo:"
                               + "\\Faile to get ReceiveInf:\t" + strFilePath);
                }
            }
            else
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#TALBEZO_ReceiveInfo:"
                           + "\t" + strFilePath + " does not exists.");
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReceiveInfo).ToString() + "#TALBEZO_ReceiveInfo:"
                       + "\tAccessed end...");
        }
        /// <summary>
        /// 受信情報超元を取得するメソッド
        /// CIMクライアントから[instances of TALBEZO_ReceiveInfo]の形で取得される
        /// </summary>
        /// <returns>受信情報のコレクション</returns>
        [ManagementEnumerator()]
        public static System.Collections.IEnumerable getInstances()
        {
            // フォルダが存在しているかをチェック
            string strFolderPath = AMCommFun.getNvbaseWrokdir()
                                + "AMWORK\\ReportTable\\"; //ワークフォルダのフルパス


            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReceiveInfo).ToString() + "#getInstances:"
                       + "\tAccessed Start...");
            // Set once at least one valid instance has been yielded; it decides whether the
            // placeholder below is needed.
            bool b_getCollection = false;
            if (Directory.Exists(strFolderPath))
            {
                //ファイル一覧を取得
                string[] strFilelist = null;
                // The method is an iterator, so none of this runs until a client starts
                // enumerating. A listing failure is logged and then treated like an empty folder.
                try
                {
                    // GetFiles returns the full paths of files directly in the folder, without
                    // descending into subfolders.
                    strFilelist = Directory.GetFiles(strFolderPath);
                }
                catch (Exception e)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#getInstances: error occured.\t" + e.Message);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR , e.StackTrace);
                }

                if (strFilelist != null)
                {
                    // Only the bare file name is passed on, so the constructor rebuilds the path
                    // and repeats the under-folder and existence checks.
                    foreach (string str in strFilelist)
                    {
                        //ファイル名だけを渡し,単品のプロバイダを呼ぶ
                        TALBEZO_ReceiveInfo refInf = new TALBEZO_ReceiveInfo(Path.GetFileName(str));
                        // Files that the native check rejected come back with an empty fileName
                        // and are skipped.
                        if (!refInf.m_szfileName.Equals(""))
                        {
                            b_getCollection = true;
                            yield return refInf;
                        }
                        else
                        {
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#getInstances:"
                               + "\t" + str + " is invalid.");
                        }
                    }
                }
            }
            else
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#getInstances:"
                           + "\t" + strFolderPath + " does not exists.");
            }

            // Still false when the folder is missing, cannot be listed, is empty or holds only
            // rejected files; exactly one placeholder instance is then yielded.
            if (b_getCollection == false)
            {
                //１つも受信情報を取得できなかった場合、0件のCollectionを返すのでは
                //SCMのガイドラインに違反となり、2012年以降のWMI Providerでは
                //クライアント側でエラーとなってしまうため、空のインスタンスを返す。
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD , typeof(TALBEZO_ReceiveInfo).ToString() + "#getInstances:"
                           + "\tNo ReceiveInfo.");
                yield return new TALBEZO_ReceiveInfo();
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReceiveInfo).ToString() + "#getInstances:"
               + "\tAccessed End...");
        }

        /// <summary>
        /// 受信情報ファイルの名前
        /// </summary>
        [ManagementKey()]
        public string fileName
        {
            // The key property; it is empty for the placeholder and for any instance whose file
            // failed the check.
            get { return m_szfileName; }
        }
        /// <summary>
        /// 受信情報ファイルに記載されている機器名
        /// </summary>
        [ManagementProbe()]
        public string equipDispName
        {
            get { return m_szequipDispName; }
        }
        /// <summary>
        /// 受信情報ファイルに記載されている機器コード名
        /// </summary>
        [ManagementProbe()]
        public string equipName
        {
            get { return m_szequipName; }
        }
        /// <summary>
        /// 受信情報ファイルに記載されているバージョン情報
        /// </summary>
        [ManagementProbe()]
        public string equipVersion
        {
            get { return m_szequipVersion; }
        }

        /// <summary>
        /// 受信情報ファイルの登録処理
        /// フォルダ内に含まれるすべての受信情報ファイルを登録する。
        /// 受理条件は、
        /// 機器ドキュメント＞機器定義情報アプリケーション編＞受信情報パラメータで確認すること。
        /// </summary>
        /// <param name="errorMessage">エラーメッセージ。
        /// 許容可能受信情報数が超過した受信情報ファイル名が含まれる。
        /// </param>
        [ManagementTask()]
        public static uint registInfo(out string errorMessage)
        {
            // フォルダが存在しているかをチェック
            string strFilePath = AMCommFun.getAMTempDir() + "recvinfo"; //ワークフォルダのフルパス
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo:"
                       + "\tAccessed Start...");

            // Stays SC_OK unless some step below fails. A failure on one file sets SC_NG, but the
            // loop still processes the remaining files.
            uint retVal = Result.SC_OK;
            // Starts as the base registration-error text, and the name of each failed file is
            // appended after a tab. With failures on a.dat and b.dat, the result is that text
            // followed by tab, a.dat, tab, b.dat.
            errorMessage = AMCommVar.ERROR_REGSTING_RECEIVE_INFO;
            // The provider mutex is taken first; if it cannot be had, the task fails at once with
            // nothing to release.
            if ( AMCommFun.getPrvMutex(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()", 0) == false ) {
                errorMessage = AMCommVar.ERROR_MUTEX_PROVIDER;
                return Result.SC_NG;
            }
            // The port lock is taken second; if it fails, the mutex already held is released
            // before returning.
            if (AMCommFun.port_getLock(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()", false, 0) == false)
            {
                AMCommFun.releasePrvMutex(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()");
                errorMessage = AMCommVar.ERROR_MUTEX_AMSADM;
                return Result.SC_NG;
            }

            // Registration reads from the recvinfo folder under the AM temp directory, not from
            // the work folder that instances are listed from.
            if (Directory.Exists(strFilePath))
            {
                //ファイル一覧を取得
                string[] strFilelist = null;
                try
                {
                    strFilelist = Directory.GetFiles(strFilePath);
                }
                catch (Exception e)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, e.GetType().ToString() + " Occurs:\t" + e.Message);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, e.StackTrace);
                    // A listing failure returns here, so the lock and then the mutex are released,
                    // in reverse order of acquisition, before leaving.
                    AMCommFun.port_releaseLock(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()");
                    AMCommFun.releasePrvMutex(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()");
                    errorMessage = AMCommVar.ERROR_REGSTING_RECEIVE_INFO + "\t I/O error.";
                    return Result.SC_NG;
                }
                // An empty folder is a failure and, unlike a missing folder, returns early; both
                // holds are released first.
                if (strFilelist.Length <= 0)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo:"
                               + "\tFolder: " + strFilePath + " is empty.");
                    errorMessage = AMCommVar.ERROR_REGSTING_RECEIVE_INFO + "File not found.";
                    AMCommFun.port_releaseLock(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()");
                    AMCommFun.releasePrvMutex(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()");
                    return Result.SC_NG;
                }
                foreach (string str in strFilelist)
                {
                    // コマンドラインの作成
                    // 0: NvCRTCpy
                    // 1: オプション(Debug実行)
                    // 2: 受信情報ファイル

                    string[] argv = {
                        "Regist",
                        "/DEBUG",
                        str
                                };

                    // A fresh, fully sized structure is built for each file, so nothing reported
                    // for one file carries into the next call.
                    REPORTTABLEINFO refTableInfo = new REPORTTABLEINFO();
                    refTableInfo.cVersion = new byte[3];
                    refTableInfo.szDisplayName = new char[128];
                    refTableInfo.szSubDisplayName = new char[128];
                    refTableInfo.dwSize = (uint)Marshal.SizeOf(refTableInfo);
                    // bTrial false with /DEBUG makes the native call register the file for real,
                    // and it is given the full source path in the recvinfo folder.
                    int ret = NvCRTCpy(false, argv.Length, argv, ref refTableInfo);
                    // A return of zero or less is a failure here, unlike the constructor's check,
                    // where zero is accepted.
                    if (ret <= 0)
                    {
                        //失敗
                        retVal = Result.SC_NG;
                        errorMessage = errorMessage +"\t" + Path.GetFileName(str);

                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo:"
                                   + "\tFailed to regist :" + Path.GetFileName(str));
                    }
                    else
                    {
                        // ワークフォルダパスの取得
                        string strWorkFolder = AMCommFun.getNvbaseWrokdir()
                                             + "AMWORK\\ReportTable\\";

                        // 受信情報ファイルの移動
                        // 移動先に同名ファイルが含まれている場合は上書き
                        try
                        {
                            // The copy goes to the work folder under the same file name and
                            // overwrites any earlier copy. A read-only destination is first set to
                            // Normal, because File.Copy cannot overwrite a read-only file.
                            FileInfo oFi = new FileInfo(strWorkFolder + Path.GetFileName(str));
                            if (oFi.Exists && oFi.IsReadOnly) {
                                oFi.Attributes = FileAttributes.Normal;
                            }
                            // The file is copied, so the source stays in the recvinfo folder; once
                            // it is here, getInstances can list it.
                            File.Copy(str, strWorkFolder + Path.GetFileName(str), true);
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo:"
                                       + "\tRegisted receive info : " + Path.GetFileName(str));
                        }
                        catch (Exception e)
                        {
                            // If the copy fails after the native registration succeeded, the task
                            // is still marked failed and the file name is added to the message,
                            // then the loop moves on.
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo:"
                                       + "\tFailed to copy " + str + " to " + strWorkFolder + Path.GetFileName(str));
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR , e.StackTrace);
                            retVal = Result.SC_NG;
                            errorMessage = errorMessage +"\t" + Path.GetFileName(str);
                        }
                    }
                }
            }
            else
            {
                // A missing source folder does not return early; it falls through so that the
                // holds are released at the end, as on the normal path.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo:"
                           + "\tFolder: " + strFilePath + " does not exist.");
                retVal = Result.SC_NG;
                errorMessage = AMCommVar.ERROR_REGSTING_RECEIVE_INFO + "File not found.";
            }

            // Only when every file both registered and copied is the accumulated text replaced by
            // the success message.
            if (retVal == Result.SC_OK)
            {
                errorMessage = Result.ERROR_SUCCESS;
            }

            // Released in reverse order of acquisition: the port lock first, then the provider
            // mutex.
            AMCommFun.port_releaseLock(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()");
            AMCommFun.releasePrvMutex(typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo()");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReceiveInfo).ToString() + "#registInfo:"
                       + "\tAccessed end...");

            return retVal;
        }


        /// <summary>
        /// 受信情報を削除するメソッド
        /// </summary>
        /// <param name="fileName">削除する受信情報ファイルの名前</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        [ManagementTask]
        public static uint removeInfo(string fileName, out string errorMessage)
        {
            // fileName is appended as given. The under-folder test below is what stops a name such
            // as ..\x from reaching the native call or the delete.
            string strFilePath = AMCommFun.getNvbaseWrokdir()
                                     + "AMWORK\\ReportTable\\"
                                     + fileName;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo:"
                       + "\tAccessed Start...");

            // コマンドラインの作成
            // 0: NvCRTCpy
            // 1: オプション(REMOVE)
            // 2: 受信情報ファイル
            string[] argv = {
                "Regist",
                "/REMOVE",
                strFilePath
                            };

            uint retVal = Result.SC_OK;
            // Preset to success; every failure path below overwrites it with its own text.
            errorMessage = Result.ERROR_SUCCESS;
            if (AMCommFun.getPrvMutex(typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo()", 0) == false) {
                errorMessage = AMCommVar.ERROR_MUTEX_PROVIDER;
                return Result.SC_NG;
            }
            if (AMCommFun.port_getLock(typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo()", false, 0) == false)
            {
                AMCommFun.releasePrvMutex(typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo()");
                errorMessage = AMCommVar.ERROR_MUTEX_AMSADM;
                return Result.SC_NG;
            }
            // The file must resolve inside the work folder and exist before it is unregistered;
            // otherwise the task fails without calling the native code.
            if (isUnderFolder(AMCommFun.getNvbaseWrokdir() + "AMWORK\\ReportTable\\", strFilePath)
                && File.Exists(strFilePath))
            {
                REPORTTABLEINFO refTableInfo = new REPORTTABLEINFO();
                refTableInfo.cVersion = new byte[3];
                refTableInfo.szDisplayName = new char[128];
                refTableInfo.szSubDisplayName = new char[128];
                refTableInfo.dwSize = (uint)Marshal.SizeOf(refTableInfo);
                // bTrial false with /REMOVE asks the native code to drop the registration for this
                // file. A return of zero or less is a failure and leaves the file in place.
                int ret = NvCRTCpy(false, argv.Length, argv, ref refTableInfo);
                if (ret <= 0)
                {
                    //失敗
                    errorMessage = AMCommVar.ERROR_REMOVING_RECEIVE_INFO + fileName;
                    retVal = Result.SC_NG;
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo:"
                               + "\tFailed to remove: " + strFilePath);
                }
                else
                {
                    // ワークフォルダパスの取得
                    string strWorkFolder = AMCommFun.getNvbaseWrokdir()
                                         + "AMWORK\\ReportTable\\";

                    // 受信情報ファイルの削除
                    try
                    {
                        // strWorkFolder plus fileName is the same path as strFilePath. A read-only
                        // file is first set to Normal, because FileInfo.Delete cannot remove a
                        // read-only file.
                        FileInfo oFi = new FileInfo(strWorkFolder + fileName);
                        // If the file has vanished since the existence check, nothing is deleted,
                        // yet the removal is still logged and reported as a success.
                        if (oFi.Exists) {
                            if (oFi.IsReadOnly) {
                                oFi.Attributes = FileAttributes.Normal;
                            }
                            oFi.Delete();
                        }
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo:"
                                   + "\tRemoved receive info : " + fileName);
                    }
                    catch (Exception e)
                    {
                        // If the delete fails after the native removal succeeded, the task still
                        // returns SC_NG, with the file name appended to the removing-error text.
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo:"
                                   + "\tFailed to delete " + strWorkFolder + fileName);
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR , e.StackTrace);
                        retVal = Result.SC_NG;
                        errorMessage = AMCommVar.ERROR_REMOVING_RECEIVE_INFO + fileName;
                    }
                }

            }
            else
            {
                errorMessage = AMCommVar.ERROR_REMOVING_RECEIVE_INFO + fileName;
                retVal = Result.SC_NG;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo:"
                           + "\t" + strFilePath + " does not exists.");
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo:"
                       + "\tAccessed end...");
            // Reached on every path that got past acquisition, so both holds are released here:
            // the port lock first, then the mutex.
            AMCommFun.port_releaseLock(typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo()");
            AMCommFun.releasePrvMutex(typeof(TALBEZO_ReceiveInfo).ToString() + "#removeInfo()");
            return retVal;

        }
    }
}
