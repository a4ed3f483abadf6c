/*
 * Exposes the settings of an installed gateway agent as a WMI class, reading and changing them by
 * running the agent's nm.exe command-line tool. The static constructor looks up the install
 * directory and the installed version in the registry. If the install key opens and a matching
 * version is found, it builds the single instance that Enumerate returns and that Bind looks up by
 * version. Each instance fills its probe properties by running "show nm information" and parsing
 * labelled lines of the output. Every task method builds one nm command and passes it to
 * SettingCommand. On success, SettingCommand issues "nm update", re-reads the properties, and
 * returns the tool's exit code.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Management;
using System.Management.Instrumentation;
using System.Diagnostics;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Provider.GWA
{
    /// <summary>
    /// WMIクラス
    /// （GWA設定のWMIクラス）
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_GWASetting
    {
        #region 定数定義
        /// <summary>
        /// GroupIDの設定用コマンド
        /// </summary>
        private const string setGroupIDCommand = "nm account {0} password plain {1}";

        /// <summary>
        /// GroupIDの削除用コマンド
        /// </summary>
        private const string delGroupIDCommand = "no nm account";

        /// <summary>
        /// Parentの設定用コマンド 
        /// </summary>
        private const string addParentCommand = "nm parent ip {0} port {1}";

        /// <summary>
        /// Parentの設定用コマンド（ポートなし）
        /// </summary>
        private const string addParentCommandNoPort = "nm parent ip {0}";

        /// <summary>
        /// Parentの削除用コマンド 
        /// </summary>
        private const string delParentCommand = "no nm parent ip {0}";

        /// <summary>
        /// プロクシの設定用コマンド
        /// </summary>
        private const string setProxyCommand = "nm proxy {0}";

        /// <summary>
        /// プロクシの削除用コマンド
        /// </summary>
        private const string delProxyCommand = "no nm proxy";

        /// <summary>
        /// ホストの設定用コマンド
        /// </summary>
        private const string setHostCommand = "hostname {0}";

        /// <summary>
        /// ホストの削除用コマンド
        /// </summary>
        private const string delHostCommand = "no hostname";

        /// <summary>
        /// 待ち受けIP設定のコマンド 
        /// </summary>
        private const string setAwaitIPCommand = "ip {0} port {1}";

        /// <summary>
        /// 待ち受けIP設定のコマンド（ポートなし）
        /// </summary>
        private const string setAwaitIPCommandNoPort = "ip {0}";

        /// <summary>
        /// 待ち受けIP削除のコマンド 
        /// </summary>
        private const string delAwaitIPCommand = "no ip";

        /// <summary>
        /// 設定反映のコマンド
        /// </summary>
        private const string updateCommand = "nm update";

        /// <summary>
        /// 設定値参照のコマンド 
        /// </summary>
        private const string showCommand = "show nm information";

        /// <summary>
        /// GroupIDのコマンド実行結果
        /// </summary>
        private const string outputGroupID = "  Gpid           :";

        /// <summary>
        /// ParentIP1のコマンド実行結果 
        /// </summary>
        private const string outputParentIP1 = "  Parent Address0:";

        /// <summary>
        /// ParentPort1のコマンド実行結果
        /// </summary>
        private const string outputParentPort1 = "  Parent Port0   :";

        /// <summary>
        /// ParentIP2のコマンド実行結果
        /// </summary>
        private const string outputParentIP2 = "  Parent Address1:";

        /// <summary>
        /// ParentProt2のコマンド実行結果
        /// </summary>
        private const string outputParentPort2 = "  Parent Port1   :";

        /// <summary>
        /// Proxyのコマンド実行結果
        /// </summary>
        private const string outputProxy = "  Proxy          :";

        /// <summary>
        /// Hostnameのコマンド実行結果
        /// </summary>
        private const string outputHostname = "  Hostname       :";

        /// <summary>
        /// AwaitIPのコマンド実行結果
        /// </summary>
        private const string outputAwaitIP = "  Address        :";

        /// <summary>
        /// AwaitPortのコマンド実行結果
        /// </summary>
        private const string outputAwaitPort = "  Port           :";

        /// <summary>
        /// UninstallGWAのDisplayName（日本語）
        /// </summary>
        private const string productNameJapanese = "CALTETIX ICT機器可視化基盤Agent";

        /// <summary>
        /// UninstallGWAのDisplayName（English）
        /// </summary>
        private const string productNameEnglish = "CALTETIX ICT Device Visualize Service Agent";
        #endregion

        #region プロパティ定義
        /// <summary>
        /// GroupIDプロパティ
        /// </summary>
        [ManagementProbe]
        public string GroupID
        {
            // Like the other string probes, this returns whatever the last successful
            // UpdateParameter parsed, or null if no line matched or show failed.
            get { return groupID; }
        }

        /// <summary>
        /// 親ノード1 IPアドレスプロパティ
        /// </summary>
        [ManagementProbe]
        public string ParentIP1
        {
            get { return parentIP1; }
        }

        /// <summary>
        /// 親ノード1 ポート番号プロパティ
        /// </summary>
        [ManagementProbe]
        public ushort ParentPort1
        {
            // The port probes are 0 when the output had no such line, had an empty value, or had
            // text that UInt16.TryParse rejects.
            get { return parentPort1; }
        }

        /// <summary>
        /// 親ノード2 IPアドレスプロパティ
        /// </summary>
        [ManagementProbe]
        public string ParentIP2
        {
            get { return parentIP2; }
        }

        /// <summary>
        /// 親ノード2 ポート番号プロパティ
        /// </summary>
        [ManagementProbe]
        public ushort ParentPort2
        {
            get { return parentPort2; }
        }

        /// <summary>
        /// プロクシサーバー プロパティ
        /// </summary>
        [ManagementProbe]
        public string Proxy
        {
            get { return proxy; }
        }

        /// <summary>
        /// 端末名プロパティ
        /// </summary>
        [ManagementProbe]
        public string HostName
        {
            get { return hostName; }
        }

        /// <summary>
        /// 待ち受けIPプロパティ
        /// </summary>
        [ManagementProbe]
        public string IPAddressForNM
        {
            get { return ipAddressForNM; }
        }

        /// <summary>
        /// 待ち受けポートプロパティ
        /// </summary>
        [ManagementProbe]
        public ushort PortForNM
        {
            get { return portForNM; }
        }
        
        /// <summary>
        /// バージョンプロパティ
        /// </summary>
        [ManagementKey]
        public string Version
        {
            // The version is the WMI key matched by Bind, set once from the uninstall entry's
            // DisplayVersion and never changed afterwards.
            get { return version; }
        }
        #endregion

        #region フィールド定義
        /// <summary>
        /// インスタンスのリスト
        /// </summary>
        static List<TALBEZO_GWASetting> instanceList = new List<TALBEZO_GWASetting>();
        
        /// <summary>
        /// バージョンフィールド
        /// </summary>
        private string version;

        /// <summary>
        /// 端末のインストールパス
        /// </summary>
        private string installAddress;

        /// <summary>
        /// GroupIDフィールド
        /// </summary>
        private string groupID;
        
        /// <summary>
        /// 親ノード1 IPアドレスフィールド
        /// </summary>
        private string parentIP1;

        /// <summary>
        /// 親ノード1 ポート番号フィールド
        /// </summary>
        private ushort parentPort1;
        
        /// <summary>
        /// 親ノード2 IPアドレスフィールド
        /// </summary>
        private string parentIP2;

        /// <summary>
        /// 親ノード2 ポート番号フィールド
        /// </summary>
        private ushort parentPort2;

        /// <summary>
        /// プロクシサーバー フィールド
        /// </summary>
        private string proxy;

        /// <summary>
        /// 端末名フィールド
        /// </summary>
        private string hostName;

        /// <summary>
        /// 待ち受けIPフィールド
        /// </summary>
        private string ipAddressForNM;

        /// <summary>
        /// 待ち受けポートフィールド
        /// </summary>
        private ushort portForNM;
        #endregion

        #region 静的コンストラクタ
        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static TALBEZO_GWASetting()
        {
            // Runs once, before the first WMI call touches the class, and leaves instanceList
            // empty on any early return.
            GwaTraceLog.OutputLog(TraceLog.Information, "start.");
            string installRegPath = "SOFTWARE\\CALTETIX\\GatewayAgent";
            string installPathValue = "InstallAddress";
            string installAddress = null;
            string version = null;
            RegistryKey installRegKey = null;
            try
            {
                // If the GatewayAgent key is missing, the agent is treated as not installed, and
                // Enumerate then yields no instances.
                installRegKey = Registry.LocalMachine.OpenSubKey(installRegPath);
                if (installRegKey == null)
                {
                    GwaTraceLog.OutputLog(TraceLog.Information, "GatewayAgent dose not exist.");
                    return;
                }
                // The InstallAddress value is used as a raw prefix for "nm.exe", so it must end
                // with a path separator; if the value is missing, installAddress is null.
                installAddress = (string)installRegKey.GetValue(installPathValue);
                installRegKey.Close();
            }
            catch (Exception ex)
            {
                // Any registry failure here aborts setup entirely, after closing the key if it was
                // opened.
                GwaTraceLog.OutputLog(TraceLog.Error, "install address error. {0}", ex.Message);
                if (installRegKey != null)
                {
                    installRegKey.Close();
                }
                return;
            }

            string versionRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            string versionDisplayName = "DisplayName";
            string versionDisplayVersion = "DisplayVersion";
            RegistryKey versionRegKey = null;
            try
            {
                versionRegKey = Registry.LocalMachine.OpenSubKey(versionRegPath);
                if (versionRegKey == null)
                {
                    GwaTraceLog.OutputLog(TraceLog.Error, "VersionKey dose not exist.");
                    return;
                }
                // This scans every uninstall entry under HKLM and stops at the first whose
                // DisplayName matches either product name.
                string[] names = versionRegKey.GetSubKeyNames();
                foreach (string t in names)
                {
                    GwaTraceLog.OutputLog(TraceLog.Trace, "SubKey {0}.", t);
                    RegistryKey subRegKey = versionRegKey.OpenSubKey(t);
                    if (subRegKey != null)
                    {
                        string displayName = (string)subRegKey.GetValue(versionDisplayName);
                        GwaTraceLog.OutputLog(TraceLog.Trace, "displayName {0}", displayName);
                        // The comparison ignores case, and entries without a DisplayName are
                        // skipped.
                        if (string.IsNullOrEmpty(displayName)
                            || ((string.Compare(displayName, productNameJapanese, true) != 0)
                            && (string.Compare(displayName, productNameEnglish, true) != 0)))
                        {
                            subRegKey.Close();
                            continue;
                        }
                        GwaTraceLog.OutputLog(TraceLog.Information, "{0} is found.", displayName);
                        // If the matched entry lacks DisplayVersion, version stays null and the
                        // check below aborts setup.
                        version = (string)subRegKey.GetValue(versionDisplayVersion);
                        subRegKey.Close();
                        break;
                    }
                }
                versionRegKey.Close();
            }
            catch (Exception ex)
            {
                // An exception while scanning aborts setup, and no instance is created.
                GwaTraceLog.OutputLog(TraceLog.Error, "get version error. {0}", ex.Message);
                if (versionRegKey != null)
                {
                    versionRegKey.Close();
                }
                return;
            }
            // The loop can end without a match, which leaves version null; no instance is
            // registered in that case.
            if (version == null)
            {
                GwaTraceLog.OutputLog(TraceLog.Error, "GWA Version Empty.");
                return;
            }

            // Constructing the instance immediately runs nm.exe to load the current settings, so
            // the tool must be callable at this point.
            TALBEZO_GWASetting instance = new TALBEZO_GWASetting(version, installAddress);
            instanceList.Add(instance);
        }
        #endregion

        #region インスタンス作成
        /// <summary>
        /// インスタンス作成と初期化
        /// </summary>
        public TALBEZO_GWASetting(string version, string installAddress)
        {
            // installAddress must be set before UpdateParameter, because CommandExec builds the
            // nm.exe path and working directory from it.
            this.version = version;
            this.installAddress = installAddress;
            UpdateParameter();
        }
        #endregion

        #region メソッド
        /// <summary>
        /// GroupID設定メソッド
        /// </summary>
        [ManagementTask]
        public ushort SetGroupID(string GroupId, string Password)
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "start SetGroupID. {0}", GroupId);
            // Both values pass through setDoubleQuote, so each becomes one quoted command-line
            // argument even if it contains spaces or quotes.
            string setCommand = string.Format(setGroupIDCommand, setDoubleQuote(GroupId), setDoubleQuote(Password));
            ushort result = SettingCommand(setCommand);

            // The locals are cleared and a collection is forced after the command has run; the
            // returned result is not affected.
            GroupId = null;
            Password = null;
            GC.Collect();

            return result;
        }

        /// <summary>
        /// GroupID削除メソッド
        /// </summary>
        [ManagementTask]
        public ushort DelGroupID()
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "start DelGroupID.");
            return SettingCommand(delGroupIDCommand);
        }


        /// <summary>
        /// Parent設定メソッド
        /// </summary>
        [ManagementTask]
        public ushort AddParent(string IP, ushort port)
        {
            string addCommand = "";
            // A port of 0 means no port was given, so the port clause is omitted. For example,
            // AddParent("x", 0) runs `nm parent ip "x"`, while AddParent("x", 80) runs `nm parent
            // ip "x" port 80`.
            if (port != 0)
            {
                GwaTraceLog.OutputLog(TraceLog.Information, "start AddParent. {0} {1}", IP, port);
                addCommand = string.Format(addParentCommand, setDoubleQuote(IP), port);
            }
            else
            {
                GwaTraceLog.OutputLog(TraceLog.Information, "start AddParent. {0}", IP);
                addCommand = string.Format(addParentCommandNoPort, setDoubleQuote(IP));
            }
            return SettingCommand(addCommand);
        }

        /// <summary>
        /// Parent削除メソッド
        /// </summary>
        [ManagementTask]
        public ushort DelParent(string IP)
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "start DelParent. {0}", IP);
            // The parent is removed by its address alone; no port is involved.
            string delCommand = string.Format(delParentCommand, setDoubleQuote(IP));
            return SettingCommand(delCommand);
        }

        /// <summary>
        /// プロクシ設定メソッド
        /// </summary>
        [ManagementTask]
        public ushort SetProxy(string Proxy)
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "start SetProxy. {0}", Proxy);
            // A null or empty Proxy is passed through setDoubleQuote unchanged, so no quoted
            // argument is produced.
            string setCommand = string.Format(setProxyCommand, setDoubleQuote(Proxy));
            return SettingCommand(setCommand);
        }

        /// <summary>
        /// プロクシ削除メソッド
        /// </summary>
        [ManagementTask]
        public ushort DelProxy()
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "start delProxy.");
            return SettingCommand(delProxyCommand);
        }

        /// <summary>
        /// 端末名設定メソッド
        /// </summary>
        [ManagementTask]
        public ushort SetHost(string host)
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "start SetHost. {0}", host);
            string setCommand = string.Format(setHostCommand, setDoubleQuote(host));
            return SettingCommand(setCommand);
        }

        /// <summary>
        /// 端末名削除メソッド
        /// </summary>
        [ManagementTask]
        public ushort DelHost()
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "start delHost.");
            return SettingCommand(delHostCommand);
        }

        /// <summary>
        /// 待ち受けIP設定メソッド
        /// </summary>
        [ManagementTask]
        public ushort SetAwaitIP(string IP, ushort port)
        {
            string setCommand = "";
            // As with AddParent, 0 selects the form without a port.
            if (port != 0)
            {
                GwaTraceLog.OutputLog(TraceLog.Information, "start SetAwaitIP. {0}, {1}", IP, port);
                setCommand = string.Format(setAwaitIPCommand, setDoubleQuote(IP), port);
            }
            else
            {
                GwaTraceLog.OutputLog(TraceLog.Information, "start SetAwaitIP. {0}", IP);
                setCommand = string.Format(setAwaitIPCommandNoPort, setDoubleQuote(IP));
            }
            return SettingCommand(setCommand);
        }

        /// <summary>
        /// 待ち受けIP削除メソッド
        /// </summary>
        [ManagementTask]
        public ushort DelAwaitIP()
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "start delAwaitIP.");
            return SettingCommand(delAwaitIPCommand);
        }
        #endregion

        #region ManagementBind
        /// <summary>
        /// WMIバインド処理
        /// </summary>
        [ManagementBind]
        public static TALBEZO_GWASetting Bind(string version)
        {
            // Find returns null when no instance has the requested version, and that includes the
            // case where the static constructor registered none.
            return instanceList.Find(s => s.version == version);
        }
        #endregion

        #region ManagementEnumerator
        /// <summary>
        /// WMI 一覧取得処理
        /// </summary>
        [ManagementEnumerator]
        public static IEnumerable<TALBEZO_GWASetting> Enumerate()
        {
            // The shared list itself is returned, holding zero or one instance.
            return instanceList;
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// コマンドライン実行
        /// </summary>
        private ushort CommandExec(string cmd, out string OutPutString, out string ErrorString)
        {
            OutPutString = "";
            ErrorString = "";
            int exitCode = 0;

            try
            {
                // The executable path is installAddress concatenated directly with "nm.exe", and
                // the process runs in the install directory with both output streams redirected.
                ProcessStartInfo info = new ProcessStartInfo(string.Format("{0}{1}", installAddress, "nm.exe"))
                {
                    WorkingDirectory = installAddress,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    Arguments = cmd,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                Process p = Process.Start(info);
                using (p)
                {
                    // The method waits for the process to exit before reading both streams in
                    // full.
                    p.WaitForExit();
                    OutPutString = p.StandardOutput.ReadToEnd();
                    ErrorString = p.StandardError.ReadToEnd();
                    exitCode = p.ExitCode;
                    if (exitCode != 0)
                    {
                        // A non-zero exit logs both output streams before returning.
                        GwaTraceLog.OutputLog(TraceLog.Error, "output:{0}\nerror:{1}", OutPutString, ErrorString);
                    }
                    // The exit code is truncated to ushort, so for example -1 becomes 65535.
                    return (ushort)exitCode;
                }
            }
            catch (Exception ex)
            {
                GwaTraceLog.OutputLog(TraceLog.Error, "Command Error. {0}", ex.Message);
                // A failure to start or read the process is reported as 1, the same value a tool
                // exit code of 1 would give.
                return 1;
            }
        }
        
        /// <summary>
        /// 設定コマンド実行
        /// </summary>
        private ushort SettingCommand(string cmd)
        {
            string outputString = "";
            string errorString = "";
            // The outputs of a setting command are not used; only its exit code decides what
            // happens next.
            ushort result = CommandExec(cmd, out outputString, out errorString);
            if (result != 0)
            {
                return result;
            }

            // Update and refresh happen only after the setting command succeeds. The exit code of
            // "nm update" is not checked, and 0 is returned regardless.
            UpdateGwa();
            UpdateParameter();
            return 0;
        }
        
        /// <summary>
        /// GatewayAgent更新
        /// </summary>
        private ushort UpdateGwa()
        {
            GwaTraceLog.OutputLog(TraceLog.Information, "Update GateWay Agent.");
            string outputString = "";
            string errorString = "";
            return CommandExec(updateCommand, out outputString, out errorString);
        }
        
        /// <summary>
        /// 設定値更新
        /// </summary>
        private void UpdateParameter()
        {
            // On a failed show command the fields keep their previous values; right after
            // construction, that means null strings and 0 ports.
            GwaTraceLog.OutputLog(TraceLog.Information, "Update parameter.");
            string outputString;
            string errorString;
            ushort result = CommandExec(showCommand, out outputString, out errorString);
            if (result != 0)
            {
                GwaTraceLog.OutputLog(TraceLog.Error, "Error show command. {0}", result);
                return;
            }
            // The output is split on any line ending, so CRLF, CR and LF output all give one entry
            // per line.
            string[] outputLines = outputString.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            // Each lookup scans all lines independently for its own label.
            groupID = GetParameterString(outputLines, outputGroupID);
            parentIP1 = GetParameterString(outputLines, outputParentIP1);
            parentIP2 = GetParameterString(outputLines, outputParentIP2);
            hostName = GetParameterString(outputLines, outputHostname);
            proxy = GetParameterString(outputLines, outputProxy);
            ipAddressForNM = GetParameterString(outputLines, outputAwaitIP);

            string parentPort1str = GetParameterString(outputLines, outputParentPort1);
            if (string.IsNullOrEmpty(parentPort1str))
            {
                parentPort1 = 0;
            }
            else
            {
                // TryParse writes 0 on failure, so for example "abc" or "70000" both leave
                // parentPort1 at 0.
                UInt16.TryParse(parentPort1str, out parentPort1);
            }

            string parentPort2str = GetParameterString(outputLines, outputParentPort2);
            if (string.IsNullOrEmpty(parentPort2str))
            {
                parentPort2 = 0;
            }
            else
            {
                UInt16.TryParse(parentPort2str, out parentPort2);
            }

            string awaitPortStr = GetParameterString(outputLines, outputAwaitPort);
            if (string.IsNullOrEmpty(awaitPortStr))
            {
                portForNM = 0;
            }
            else
            {
                // The listen port follows the same rule: missing, empty or unparsable gives 0.
                UInt16.TryParse(awaitPortStr, out portForNM);
            }
        }
        
        /// <summary>
        /// 設定値文字列の取得
        /// </summary>
        string GetParameterString(string[] lines, string parameter)
        {
            // Null or empty input and an empty label both return null without logging.
            if (lines == null || lines.Length == 0)
            {
                return null;
            }

            if (string.IsNullOrEmpty(parameter))
            {
                return null;
            }

            foreach (string t in lines)
            {
                // Matching is a prefix match on the full label. The label includes its leading
                // spaces and trailing colon, so lines indented or spaced differently do not match.
                if (t.StartsWith(parameter))
                {
                    // Each label ends with its only colon, so element 1 is the text after the
                    // label.
                    string[] paramArray = t.Split(new[] { ':' });

                    if (paramArray.Length == 1)
                    {
                        GwaTraceLog.OutputLog(TraceLog.Trace, "no line. {0}", parameter);
                        return null;
                    }

                    // A line that ends right at the label's colon counts as having no value.
                    if (string.IsNullOrEmpty(paramArray[1]))
                    {
                        GwaTraceLog.OutputLog(TraceLog.Trace, "no value. {0}", parameter);
                        return null;
                    }
                    // The value is returned as it appears after the colon, with any leading space
                    // kept; UInt16.TryParse accepts surrounding spaces for the port fields.
                    string résult = paramArray[1];

                    // Values that themselves contain colons are rejoined. For example, "  Proxy
                    // :host:8080" splits into three parts and returns "host:8080".
                    for (int i = 2; i < paramArray.Length; i++)
                    {
                        résult = résult + ':' + paramArray[i];
                    }

                    return résult;
                }
            }

            return null;
        }
        
        /// <summary>
        /// ダブルクォートエスケープ
        /// </summary>
        private string setDoubleQuote(string str)
        {
            // A null or empty input is returned as is, without enclosing quotes.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            int startIndex = 0;
            while (true)
            {
                // Each pass finds the next quote from startIndex and doubles the run of
                // backslashes directly before it.
                int index = str.IndexOf('"', startIndex);
                if (index < 0)
                {
                    break;
                }

                int count = index;
                if (index > 0)
                {
                    int i;
                    // The scan walks back over consecutive backslashes. Each one found inserts
                    // another backslash at the quote's original position, and index is advanced so
                    // it keeps pointing at the quote. For example, a\"b becomes a\\"b here.
                    for (i = count - 1; i >= 0; i--)
                    {
                        if (str[i] != '\\')
                        {
                            break;
                        }

                        str = str.Insert(count, "\\");
                        index++;
                    }
                }
                // The search resumes after the quote, so inserted backslashes are not examined
                // again.
                startIndex = index + 1;
            }
            // Every quote then becomes \", so the earlier a\\"b turns into a\\\"b: an escaped
            // backslash followed by an escaped quote.
            str = str.Replace("\"", "\\\"");
            int trailing = 0;
            // Trailing backslashes are counted and doubled so they cannot escape the closing
            // quote. For example, ab\ becomes ab\\ and is returned as "ab\\".
            while (trailing < str.Length && str[str.Length - 1 - trailing] == '\\')
            {
                trailing++;
            }
            str = str + new string('\\', trailing);
            return "\"" + str + "\"";
        }

        #endregion

    }
}
