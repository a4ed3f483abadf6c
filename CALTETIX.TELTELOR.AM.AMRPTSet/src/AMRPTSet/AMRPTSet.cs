/*
 * Runs as a console tool that exports or imports alert-manager settings through one XML file in
 * the temp directory, picked by a single get or set option. Main walks a fixed chain of gates:
 * administrator rights, exactly one argument, the agent-installed registry flag, then two named
 * mutexes. Each failing gate sets its own error code and skips the rest. Whichever mutexes were
 * acquired are released at the end, and the final code is printed, logged and returned as the exit
 * code.
 */
using System;
using System.Threading;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.AMRPTSet {
    public static class AMRPTSet
    {
        private static int Main(string[] args)
        {
            // Remains ERR_INNER only if no branch assigns a code, but every path through the
            // nested checks below does assign one.
            int result = AMConstVar.ERR_INNER;

            // Declared outside the checks so the release block at the end can see whichever
            // mutexes were taken; null means not acquired and nothing to release.
            Mutex Mutex_Instance = null;
            Mutex Mutex_ESMAMRPTSetd = null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, "\t======AMRPTSET START======");

            // 管理者権限チェック
            if (false == AMCommFun.IsAdministrator())
            {
                result = AMConstVar.ERR_NOT_ADMIN;
            }
            else
            {
                string optOut = string.Empty;
                // Joins the arguments only for the log, each followed by a space, e.g. ["get"] is
                // logged as "get ".
                for (int i = 0; i < args.Length; i++)
                {
                    optOut += args[i] + " ";
                }
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                    typeof(AMRPTSet).ToString() + "#Main:\tSpecified options: " + optOut);

                // Exactly one option is accepted, so no argument and two arguments both end here
                // with ERR_INVALID_PARAMATER.
                if (args.Length != 1)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                        typeof(AMRPTSet).ToString() + "#Main:\tSpecified options are invalid.");

                    result = AMConstVar.ERR_INVALID_PARAMATER;
                }
                else
                {
                    // エージェントがインストールされているかチェック
                    bool flag = false;
                    object insAgentFlag = null;
                    flag = AMCommFun.getRegData(AMConstVar.REG_KEY_ESMALERTMAN, AMConstVar.REG_VALUE_INSTAGENT,
                        0, out insAgentFlag);
                    // Passes only when the lookup succeeded and the stored value boxes as the
                    // Int32 1; any other value or type, such as a string, is treated as not
                    // installed.
                    if (!flag || !insAgentFlag.Equals(1))
                    {
                        // インストールされていない場合はエラー
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, 
                            typeof(AMRPTSet).ToString() + "#Main:\tSA/SAS is not installed in local machine.");

                        result = AMConstVar.ERR_ENVIRONMENT;
                    }
                    else
                    {
                        // 二重起動チェック
                        Mutex_Instance = AMCommFun.MyCreateMutex(true, AMConstVar.AMRPTSET_INSTANCE_MUTEX, 0);
                        // A null handle means the instance mutex could not be taken, so the tool
                        // exits without reading or writing settings.
                        if (Mutex_Instance == null)
                        {
                            result = AMConstVar.ERR_INSTANCE_RUNNING;
                        }
                        else
                        {
                            // 競合チェック
                            Mutex_ESMAMRPTSetd = AMCommFun.MyCreateMutex(true, AMConstVar.AMRPTSET_MUTEX, 0);
                            // Tried only after the instance mutex is held; failing here still
                            // leaves Mutex_Instance set, so it is released at the end.
                            if (Mutex_ESMAMRPTSetd == null)
                            {
                                result = AMConstVar.ERR_AMSADM_RUNNING;
                            }
                            else
                            {
                                // Export and import share this path, the temp directory joined
                                // directly with the file name, so a get followed by a set works
                                // through the same file.
                                string strSettingXmlPath = AMCommFun.getAMTempDir() + AMConstVar.FILE_AMSETTING;

                                // The comparison ignores case, so "GET" and "get" both select
                                // export.
                                if (0 == string.Compare(args[0], AMConstVar.OPT_GET, true))
                                {
                                    // Getパラメタの場合の処理
                                    // Export処理開始
                                    AMSettingFunc amSetFunc = new AMSettingFunc();
                                    if (true == amSetFunc.ExportXml(strSettingXmlPath))
                                    {
                                        // Export処理成功
                                        result = AMConstVar.END_SUCCESS;
                                    }
                                    else
                                    {
                                        result = amSetFunc.GetErrCode;
                                    }
                                }
                                else if (0 == string.Compare(args[0], AMConstVar.OPT_SET, true))
                                {
                                    // Setパラメタの場合の処理
                                    // Import処理開始
                                    AMSettingFunc amSetFunc = new AMSettingFunc();
                                    if (true == amSetFunc.ImportXml(strSettingXmlPath))
                                    {
                                        // Import処理成功
                                        result = AMConstVar.END_SUCCESS;
                                    }
                                    else if (false == amSetFunc.MatchEnv)
                                    {
                                        // An import that failed because the environment did not
                                        // match reports ERR_NOT_SUPPORT_LAN in place of the
                                        // object's own error code.
                                        result = AMConstVar.ERR_NOT_SUPPORT_LAN;
                                    }
                                    else
                                    {
                                        result = amSetFunc.GetErrCode;
                                    }
                                }
                                else
                                {
                                    // 認識できないパラメタの場合は、エラー終了
                                    result = AMConstVar.ERR_INVALID_PARAMATER;
                                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                                        typeof(AMRPTSet).ToString() + "#Main:\tSpecified option is not supported.");
                                }
                            }
                        }
                    }
                }
            }

            // Mutexの解放
            if (Mutex_Instance != null) Mutex_Instance.ReleaseMutex();
            // Runs after all branches on the thread that acquired the mutexes, so they are freed
            // on error and success alike.
            if (Mutex_ESMAMRPTSetd != null) Mutex_ESMAMRPTSetd.ReleaseMutex();

            // The code is both printed and returned, so a caller can read it from standard output
            // or from the exit status.
            Console.WriteLine(result);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                "\t======AMRPTSET END(" + result.ToString() + ")======");

            return result;
        }
    }
}
