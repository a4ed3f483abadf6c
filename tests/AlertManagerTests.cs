using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using CALTETIX.TELTELOR.AM.Common;
using Microsoft.Win32;
using Xunit;

namespace Talbezo.Tests
{
    /// <summary>The Alert Manager WMI service (003): its providers as OnStart registers them, called through the WMI stand-in.</summary>
    public class AlertManagerTests
    {
        private const string Am = @"SOFTWARE\CALTETIX\TALBEZOAlertMan";
        /// <summary>
        /// The registry key behind the ExpressReport(MG) settings, where values are checked
        /// directly after being set through WMI.
        /// </summary>
        private const string MgSetting = Am + @"\BaseSetting\Report\ExpressReport(MG)\Setting";
        /// <summary>
        /// An object path with a key value, so Call invokes the method on that instance rather than
        /// on the class.
        /// </summary>
        private const string Tcp = "TALBEZO_FromAgentTCPIP.name=\"Receive from Agent (TCP/IP)\"";
        private const string Mg = "TALBEZO_ExpressMGMethod.name=\"ExpressReport(MG)\"";
        /// <summary>
        /// Ends in "/" because paths are built by appending names directly.
        /// </summary>
        private static readonly string TempDir = Path.Combine(TestEnv.Root, "am") + "/";
        private static readonly string ExpDir = Path.Combine(TestEnv.Root, "nvbase", "AMWORK", "EXP") + "/";
        /// <summary>
        /// A single static service, so Start and Stop act on the same object that OnStart set up.
        /// </summary>
        private static readonly amwmiprvservice Service = new amwmiprvservice();
        /// <summary>
        /// Static because xUnit builds a new instance for each test, while install and OnStart must
        /// run only once.
        /// </summary>
        private static bool installed;

        public AlertManagerTests()
        {
            TestEnv.Init();
            if (installed) return;
            installed = true;
            // What the product's installer writes (as setup.sh does), with a catalogue and one monitored server.
            var am = Registry.LocalMachine.CreateSubKey(Am);
            // With all four install flags set, getInstProducts reports 1|2|4|16, which is 23.
            foreach (var flag in new[] { "InstAgent", "InstManager", "InstExtend", "InstExpressMG" }) am.SetValue(flag, 1);
            am.SetValue("InstallType", "US");
            am.SetValue("AMVer", "4.3");
            am.SetValue("CopyRight", "Copyright (C) TALBEZO");
            am.SetValue("TempDir", TempDir);
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CALTETIX\NVBASE").SetValue("WorkDir", TestEnv.Root + "/nvbase/");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CALTETIX\NVBASE\AlertViewer\ReportTable\EventTriggerReport\ReportSetting\MS Teams");
            foreach (var method in new[] { @"Receive\Receive from Agent (TCP/IP)", @"Report\ExpressReport(MG)" })
            {
                var key = am.CreateSubKey(@"BaseSetting\" + method);
                // Every base value starts empty, with Enabled 0 and SecretReport 0. Tests that
                // list or set methods rely on this known starting point.
                foreach (var name in "BaseConfigure AddressConfigure Comment BitmapPath BaseDialogDLLName BaseDialogFunc AddressDialogDLLName AddressDialogFunc ReportDLLName ReportFunc PreLoad Resource AddressPressInfo CheckEnabledConfigure CheckEnabledDllName CheckEnabledFunc CheckScheduleConfigure CheckScheduleDllName CheckScheduleFunc DisplayName".Split())
                    key.SetValue(name, "");
                key.SetValue("Enabled", 0);
                key.SetValue("SecretReport", 0);
                key.CreateSubKey("Setting");
            }
            // Eto is given a value here because the MG class treats it as read-only (see
            // ExpressMgSettingsFollowTheirRules).
            Registry.LocalMachine.CreateSubKey(MgSetting).SetValue("Eto", "center@localhost");
            Directory.CreateDirectory(TempDir + "DATA");
            Directory.CreateDirectory(TestEnv.Root + "/nvbase/AMWORK/ReportTable");
            Directory.CreateDirectory(ExpDir);
            // EXSADM1 holds the Platform_Code and Addon_CPU_Code sections, and EXSADM2 holds the
            // sellers. The product-code, seller and equipment tests read them.
            File.WriteAllText(TempDir + "DATA/EXSADM1.TXT", "[Platform_Code]\nP001 Tower server\nP002 Rack server\n[Addon_CPU_Code]\nC01 CPU board\n");
            File.WriteAllText(TempDir + "DATA/EXSADM2.TXT", "[Seller_Name]\nS01 First seller\n");
            // Defines one monitored server, srv01, with user system code 1234567801 and expiry
            // 20991231. The monitored-server and report tests use this server by name.
            File.WriteAllText(ExpDir + "ExpMGServers.txt", "# name ip code expiry\nsrv01 127.0.0.1 1234567801 20991231\n");
            // Setting=0 under the server's code. Tests that need another value write this file
            // again.
            File.WriteAllText(ExpDir + "EXPOinf.ini", "[1234567801]\nSetting=0\n");
            Start();
        }

        /// <summary>
        /// OnStart is not public, hence the NonPublic|Instance lookup. It is given an empty
        /// argument array.
        /// </summary>
        private static void Start() => typeof(amwmiprvservice).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, new object[] { new string[0] });

        private static void Stop() => typeof(amwmiprvservice).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, null);

        /// <summary>Invokes the task; returns its result followed by the arguments as the call left them.</summary>
        private static object[] Call(string path, string method, params object[] args)
        {
            // A path containing "=" names an instance by its key, so the method runs on that
            // object. Otherwise it runs on the class.
            var target = path.Contains("=") ? new ManagementObject(path) : new ManagementClass(path);
            // InvokeMethod with an object[] writes the out parameters back into args. For example,
            // getVersion(null, null) comes back as [result, version, message], so index 1 is the
            // version.
            var result = target.InvokeMethod(method, args);
            // Prepends the result so that index 0 is the return code and the last element is the
            // message.
            return new[] { result }.Concat(args).ToArray();
        }

        /// <summary>
        /// The cast requires the return value to be a uint. On failure, the provider's message is
        /// shown.
        /// </summary>
        private static void Ok(object[] call) => Assert.True((uint)call[0] == 0, (string)call.Last());

        private static string Error(object[] call)
        {
            // A failing call returns 1 and its text is in the last argument, which Error returns
            // for the caller to compare.
            Assert.Equal(1u, call[0]);
            return (string)call.Last();
        }

        private static ManagementObject[] Instances(string cls) => new ManagementClass(cls).GetInstances().Cast<ManagementObject>().ToArray();

        /// <summary>
        /// Skips to the "[section]" line, reads until the next section header, and returns what
        /// follows the first "key=" line. Both names are matched with case, and the result is null
        /// when the section or key is missing; ExpireDateRefusesAWrongKey relies on that null.
        /// </summary>
        private static string Ini(string file, string section, string key) =>
            File.ReadAllLines(ExpDir + file).SkipWhile(l => l != "[" + section + "]").Skip(1).TakeWhile(l => !l.StartsWith("["))
                .Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).FirstOrDefault();

        [Fact]
        public void AmCommonReportsVersionCopyrightAndProducts()
        {
            Assert.Equal("4.3", Call("TALBEZO_AMCommon", "getVersion", null, null)[1]);
            Assert.Equal("Copyright (C) TALBEZO", Call("TALBEZO_AMCommon", "getCopyright", null, null)[1]);
            Assert.Equal(1u | 2 | 4 | 16, Call("TALBEZO_AMCommon", "getInstProducts", null, null)[1]);
        }

        [Fact]
        public void AmUtilListsSerialPortsAndRasEntries()
        {
            var serials = Call("TALBEZO_AMUtil", "getAllSysSerials", null, null, null);
            Ok(serials);
            // The machine may have no serial ports, so a null name array counts as zero. The count
            // must match the number of names returned.
            Assert.Equal(serials[1], (uint)((string[])serials[2] ?? new string[0]).Length);
            File.WriteAllText(TestEnv.Root + "/rasphone.pbk", "[Office]\nPhoneNumber=123\n[Center dial-up]\nPhoneNumber=456\n");
            // The environment variable points the provider at this phonebook. Entries come back as
            // section names in file order.
            Environment.SetEnvironmentVariable("RASPHONE_PBK", TestEnv.Root + "/rasphone.pbk");
            var ras = Call("TALBEZO_AMUtil", "getSysRasEntries", null, null, null);
            Ok(ras);
            Assert.Equal(new[] { "Office", "Center dial-up" }, ras[2]);
        }

        [Fact]
        public void BaseSettingListsKindsAndVisibleMethods()
        {
            var kinds = (string[])Call("TALBEZO_BaseSetting", "getAllMethKindNames", null, null, null)[2];
            // Compared in upper case after sorting, so neither the case nor the order of the names
            // affects the check.
            Assert.Equal(new[] { "RECEIVE", "REPORT" }, kinds.Select(k => k.ToUpper()).OrderBy(k => k));
            Assert.True(((string[])Call("TALBEZO_BaseSetting", "getAllMethNamesByKind", "Report", null, null, null)[3]).Any(n => n.ToUpper() == "EXPRESSREPORT(MG)"));
            // SecretReport 4 hides the MG method from the list. The finally block restores 0,
            // because later tests share this registry state.
            Registry.LocalMachine.OpenSubKey(Am + @"\BaseSetting\Report\ExpressReport(MG)", true).SetValue("SecretReport", 4);
            try { Assert.Empty((string[])Call("TALBEZO_BaseSetting", "getAllMethNamesByKind", "Report", null, null, null)[3]); }
            finally { Registry.LocalMachine.OpenSubKey(Am + @"\BaseSetting\Report\ExpressReport(MG)", true).SetValue("SecretReport", 0); }
            // A kind that is not a subkey of BaseSetting is refused as a bad parameter.
            Assert.Equal("Invalid parameter.", Error(Call("TALBEZO_BaseSetting", "getAllMethNamesByKind", "Send", null, null, null)));
        }

        [Fact]
        public void FromAgentTcpIpKeepsPortAndNatRules()
        {
            Instances("TALBEZO_FromAgentTCPIP");
            // 6000 is just below the allowed range. A non-numeric value gives the generic inner
            // error instead of the range message.
            Assert.Equal("Set the port number in the range of 6001 to 65535.", Error(Call(Tcp, "setPropertyByName", "PortNumber", "6000", null)));
            Assert.Equal("AM inner error.", Error(Call(Tcp, "setPropertyByName", "PortNumber", "port", null)));
            Assert.Equal("Use Global(1) or Local(0) IP Address of Agent.", Error(Call(Tcp, "setPropertyByName", "UseNAT", "2", null)));
            // "portnumber" is accepted, so property names are matched without regard to case.
            Ok(Call(Tcp, "setProperties", 2u, new[] { "portnumber", "UseNAT" }, new[] { "6001", "1" }, null));
            Assert.Equal("6001", Call(Tcp, "getPropertyByName", "PortNumber", null, null)[2]);
            var all = Call(Tcp, "getAllProperties", null, null, null, null);
            Assert.Equal(new[] { "DisplayName", "AddressConfigure", "BaseConfigure", "Comment", "Enabled", "PortNumber", "UseNAT" }, all[2]);
            // Index 6 lines up with UseNAT in the name list above, which was just set to 1.
            Assert.Equal("1", ((string[])all[3])[6]);
            // DisplayName can be read but is refused when set.
            Assert.Equal("Invalid parameter.", Error(Call(Tcp, "setPropertyByName", "DisplayName", "x", null)));
        }

        [Fact]
        public void EnabledWithAndWithoutServiceControl()
        {
            Instances("TALBEZO_FromAgentTCPIP");
            const string group = Am + @"\BaseSetting\Receive\Receive from Agent (TCP/IP)";
            const string services = @"SYSTEM\CurrentControlSet\services\";
            Func<string, object> start = name => Registry.LocalMachine.OpenSubKey(services + name)?.GetValue("Start");
            var dependent = new ServiceController("AMTestDependent");
            // Without AMSADM ServiceControl, enabling only writes Enabled into the registry.
            Ok(Call(Tcp, "setPropertyByName", "Enabled", "1", null));
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(group).GetValue("Enabled"));
            Registry.LocalMachine.CreateSubKey(Am + @"\AMSADM").SetValue("ServiceControl", 1);
            Registry.LocalMachine.CreateSubKey(services + "AMTestDependent").SetValue("ImagePath", Path.Combine(TestEnv.Bin, "CALTETIX.TELTELOR.AM.exe"));
            Registry.LocalMachine.CreateSubKey(group + @"\Service\AMTestDependent");
            Registry.LocalMachine.CreateSubKey(group + @"\Service\AMTestSuppressed");
            Registry.LocalMachine.CreateSubKey(Am + @"\DependentService\AMTestSuppressed").SetValue("SuppressServiceControl", "1");
            try
            {
                Ok(Call(Tcp, "setPropertyByName", "Enabled", "0", null));
                // With ServiceControl on, disabling sets each listed service's start type to 3
                // (demand start).
                Assert.Equal(3, start("AMTestDependent"));
                Ok(Call(Tcp, "setPropertyByName", "Enabled", "1", null));
                Assert.Equal(ServiceControllerStatus.Running, dependent.Status);
                // Enabling starts the listed service and sets its start type to 2 (automatic).
                Assert.Equal(2, start("AMTestDependent"));
                Ok(Call(Tcp, "setPropertyByName", "Enabled", "0", null));
                Assert.Equal(ServiceControllerStatus.Stopped, dependent.Status);
                // The service marked SuppressServiceControl "1" has no services key, and its Start
                // value stays unset throughout.
                Assert.Null(start("AMTestSuppressed"));
                Registry.LocalMachine.CreateSubKey(group + @"\Service\AMTestNotInstalled");
                // A listed service with no services entry cannot be started, so enabling fails
                // with this message.
                Assert.Equal("Error occured when starting service.", Error(Call(Tcp, "setPropertyByName", "Enabled", "1", null)));
            }
            finally
            {
                // Restores the shared state: service control off, no dependents, and the test
                // service stopped.
                Registry.LocalMachine.CreateSubKey(Am + @"\AMSADM").SetValue("ServiceControl", 0);
                Registry.LocalMachine.DeleteSubKeyTree(group + @"\Service");
                if (dependent.Status == ServiceControllerStatus.Running) dependent.Stop();
            }
        }

        [Fact]
        public void FileTransferUploadsInChunks()
        {
            var id = (string)Call("TALBEZO_FileTransfer", "getUploadId", null, null)[1];
            // Each chunk's length is passed with its bytes, and the two chunks are appended in
            // call order under upload/<id>.
            Ok(Call("TALBEZO_FileTransfer", "uploadFile", id, "open.dat", 3u, Encoding.ASCII.GetBytes("abc"), null));
            Ok(Call("TALBEZO_FileTransfer", "uploadFile", id, "open.dat", 2u, Encoding.ASCII.GetBytes("de"), null));
            Assert.Equal("abcde", File.ReadAllText(TempDir + "upload/" + id + "/open.dat"));
            // A name that climbs out of the upload folder is refused, and so is an empty chunk.
            Error(Call("TALBEZO_FileTransfer", "uploadFile", id, "../open.dat", 2u, Encoding.ASCII.GetBytes("de"), null));
            Error(Call("TALBEZO_FileTransfer", "uploadFile", id, "open.dat", 0u, new byte[0], null));
        }

        [Fact]
        public void MailSettingsKeepAccountAndPasswordEncoded()
        {
            const string mail = "TALBEZO_MethodForTrigger_Mail";
            // SMTPAA and SMTPAP hold the account and password. Both read back as plain text but
            // are stored as bytes that do not contain the plain text.
            Ok(Call(mail, "setProperties", 3u, new[] { "Server", "SMTPAA", "SMTPAP" }, new[] { "127.0.0.1", "alice", "s3cret" }, null));
            Ok(Call(mail, "setPropertyByName", "SMTPAP", "n3w", null));
            Assert.Equal("alice", Call(mail, "getPropertyByName", "SMTPAA", null, null)[2]);
            Assert.Equal("n3w", Call(mail, "getPropertyByName", "SMTPAP", null, null)[2]);
            var stored = (byte[])Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\NVBASE\AlertViewer\ReportTable\EventTriggerReport\ReportSetting\Mail").GetValue("SMTPAA");
            Assert.False(Encoding.ASCII.GetString(stored).Contains("alice"));
            Assert.Equal("Invalid property name.", Error(Call(mail, "setProperties", 2u, new[] { "Server", "SMTPPort" }, new[] { "mail.example", "0" }, null)));
            Assert.Equal("127.0.0.1", Call(mail, "getPropertyByName", "Server", null, null)[2]);
        }

        [Fact]
        public void TeamsEnabledIsSetAndRead()
        {
            Ok(Call("TALBEZO_MethodForTrigger_MSTeams", "setPropertyByName", "Enabled", "1", null));
            Assert.Equal("1", Call("TALBEZO_MethodForTrigger_MSTeams", "getPropertyByName", "Enabled", null, null)[2]);
            // Enabled takes only 0 or 1.
            Error(Call("TALBEZO_MethodForTrigger_MSTeams", "setPropertyByName", "Enabled", "2", null));
        }

        [Fact]
        public void EventTriggerAddsListsAndDeletesReportSettings()
        {
            // The EventID must have eight hex digits: "0000ABCD" is accepted and "ABCD" is
            // refused. Names and values are paired by position, and the count comes first.
            Ok(Call("TALBEZO_EventTrigger", "addReportSetting", "Application", "0000ABCD", 2u, new[] { "MailTo", "TeamsTitle" }, new[] { "ops@localhost", "Disk" }, null));
            Error(Call("TALBEZO_EventTrigger", "addReportSetting", "Application", "ABCD", 1u, new[] { "MailTo" }, new[] { "ops@localhost" }, null));
            // EventID is compared in upper case, so the stored case does not matter.
            var setting = Instances("TALBEZO_EventTrigger").Single(o => ((string)o["EventID"]).ToUpper() == "0000ABCD");
            Assert.Equal("ops@localhost", setting["MailTo"]);
            Assert.Equal("Disk", setting["TeamsTitle"]);
            // "*" as the EventID removes the setting added above.
            Ok(Call("TALBEZO_EventTrigger", "delReportSetting", "Application", "*", null));
            Assert.False(Instances("TALBEZO_EventTrigger").Any(o => ((string)o["EventID"]).ToUpper() == "0000ABCD"));
        }

        [Fact]
        public void ReceiveInfoRegistersAndRemovesReportTables()
        {
            Directory.CreateDirectory(TempDir + "recvinfo");
            File.WriteAllText(TempDir + "recvinfo/exstor.dat", "DisplayName=Example storage\nEquipName=EXSTOR\nVersion=2.1.0\n");
            File.WriteAllText(TempDir + "recvinfo/broken.dat", "DisplayName=Broken\n");
            // broken.dat lacks EquipName and Version, so the call fails and names that file after
            // a tab. exstor.dat is still registered.
            Assert.Equal("Error occurred in registing file:\tbroken.dat", Error(Call("TALBEZO_ReceiveInfo", "registInfo", new object[] { null })));
            var table = Instances("TALBEZO_ReceiveInfo").Single();
            Assert.Equal(new object[] { "exstor.dat", "Example storage", "EXSTOR", "2.1.0" }, new[] { "fileName", "equipDispName", "equipName", "equipVersion" }.Select(p => table[p]));
            // A relative path leading out of the recvinfo folder is refused.
            Error(Call("TALBEZO_ReceiveInfo", "removeInfo", "../../am/recvinfo/exstor.dat", null));
            Ok(Call("TALBEZO_ReceiveInfo", "removeInfo", "exstor.dat", null));
            // After removal, enumeration still returns one instance, with an empty fileName.
            Assert.Equal("", Instances("TALBEZO_ReceiveInfo").Single()["fileName"]);
        }

        [Fact]
        public void ClassWhoseInstallFlagIsOffIsNotRegistered()
        {
            // Stopping and starting again with InstManager 0 leaves ReceiveInfo unregistered, so
            // the lookup fails with NotFound.
            Stop();
            Registry.LocalMachine.OpenSubKey(Am, true).SetValue("InstManager", 0);
            try
            {
                Start();
                // Assert.True(false) fails the test if the class is still found.
                try { Instances("TALBEZO_ReceiveInfo"); Assert.True(false); }
                catch (ManagementException e) { Assert.Equal(ManagementStatus.NotFound, e.ErrorCode); }
            }
            finally
            {
                // Restores the flag and starts again, so later tests find ReceiveInfo.
                Registry.LocalMachine.OpenSubKey(Am, true).SetValue("InstManager", 1);
                Start();
            }
        }

        [Fact]
        public void ExpressMgSettingsFollowTheirRules()
        {
            // The MG class reports its own version, 4.0, not the AMVer value 4.3.
            Assert.Equal("4.0", Call("TALBEZO_ExpressMGMethod", "getVersion", null, null)[1]);
            Assert.Equal(new[] { "ExpressReport(MG)" }, Instances("TALBEZO_ExpressMGMethod").Select(o => o["name"]));
            Assert.Equal("Eto is readonly and cann't be set.", Error(Call(Mg, "setPropertyByName", "Eto", "x@localhost", null)));
            // The error names the property that failed: SMTPPort 0 is refused.
            Assert.Equal("The property value is invalid.(SMTPPort)", Error(Call(Mg, "setProperties", 2u, new[] { "Server", "SMTPPort" }, new[] { "mail.example", "0" }, null)));
            // MDMode accepts H and M, as used below, but refuses X.
            Error(Call(Mg, "setPropertyByName", "MDMode", "X", null));
            Ok(Call(Mg, "setProperties", 3u, new[] { "SMTPUser", "SMTPPassword", "EncMode" }, new[] { "alice", "s3cret", "1" }, null));
            Assert.Equal("s3cret", Call(Mg, "getPropertyByName", "SMTPPassword", null, null)[2]);
            var all = Call(Mg, "getAllProperties", null, null, null, null);
            var values = ((string[])all[2]).Zip((string[])all[3], (n, v) => new { n, v }).ToDictionary(p => p.n.ToUpper(), p => p.v);
            Assert.Equal("alice", values["SMTPUSER"]);
            // The subject is read after EncMode was set to 1, and it names Base64 encoding.
            Assert.Equal("Express Alert Notification (Encode:Base64)", values["ESUBJECT"]);
            Assert.False(Encoding.ASCII.GetString((byte[])Registry.LocalMachine.OpenSubKey(MgSetting).GetValue("SMTPUser")).Contains("alice"));
            File.WriteAllText(ExpDir + "EXPOinf.ini", "[1234567801]\nSetting=1\n");
            Ok(Call(Mg, "setPropertyByName", "MDMode", "H", null));
            // With the server's Setting at 1, switching MDMode to H resets it to 0. The next line
            // switches back to M.
            Assert.Equal("0", Ini("EXPOinf.ini", "1234567801", "Setting"));
            Ok(Call(Mg, "setPropertyByName", "MDMode", "M", null));
        }

        [Fact]
        public void OpenInfoOfMonitoredServerFollowsValueRules()
        {
            var server = Instances("TALBEZO_ExpMGMonServer").Single();
            // Read from ExpMGServers.txt as written by the constructor.
            Assert.Equal(new object[] { "srv01", "1234567801", "20991231" }, new[] { "serverName", "userSystemCode", "expireDate" }.Select(p => server[p]));
            // KAISHAKBN 2 is refused, and the message ends with the name and the value.
            Assert.Equal("The open property value is invalid. KAISHAKBN 2", Error(Call("TALBEZO_ExpressMGMethod", "modifyOpenInfo", "srv01", 2u, new[] { "KAISHAKBN", "ZIPNO" }, new[] { "2", "1234567" }, null)));
            // A seven-digit ZIPNO is accepted below, while eight digits are refused.
            Error(Call("TALBEZO_ExpressMGMethod", "modifyOpenInfo", "srv01", 1u, new[] { "ZIPNO" }, new[] { "12345678" }, null));
            // srv02 is not in the servers file, so its open information cannot be read.
            Assert.Equal("Please read open file for the server first.", Error(Call("TALBEZO_ExpressMGMethod", "getOpenInfo", "srv02", null, null, null, null)));
            Ok(Call("TALBEZO_ExpressMGMethod", "modifyOpenInfo", "srv01", 3u, new[] { "KAISHAKBN", "ZIPNO", "TOKUINMN" }, new[] { "1", "1234567", "Example Ltd." }, null));
            var info = Call("TALBEZO_ExpressMGMethod", "getOpenInfo", "srv01", null, null, null, null);
            var values = ((string[])info[3]).Zip((string[])info[4], (n, v) => new { n, v }).ToDictionary(p => p.n.ToUpper(), p => p.v);
            // BUNMN was never set, so it reads as an empty string.
            Assert.Equal(new[] { "1", "1234567", "Example Ltd.", "" }, new[] { "KAISHAKBN", "ZIPNO", "TOKUINMN", "BUNMN" }.Select(n => values[n]));
            Ok(Call("TALBEZO_ExpressMGMethod", "modifyOpenInfo", "srv01", 1u, new[] { "TOKUINMN" }, new[] { "A=B Ltd." }, null));
            // A value that contains "=" comes back whole.
            Assert.True(((string[])Call("TALBEZO_ExpressMGMethod", "getOpenInfo", "srv01", null, null, null, null)[4]).Contains("A=B Ltd."));
        }

        [Fact]
        public void ExpireDateRefusesAWrongKey()
        {
            // A 12-character key of the wrong value gives "Invalid License Key.", while a
            // 4-character key is refused as a bad parameter.
            Assert.Equal("Invalid License Key.", Error(Call("TALBEZO_ExpressMGMethod", "modifyExpireDate", "srv01", "0123456789AB", null)));
            Assert.Equal("Invalid parameter.", Error(Call("TALBEZO_ExpressMGMethod", "modifyExpireDate", "srv01", "0123", null)));
            // Neither refusal writes an expiry date for the server's code.
            Assert.Null(Ini("EXPOinf.ini", "1234567801", "EXPIREDATE"));
        }

        [Fact]
        public void HttpDestinationIsReadFromTheAddressFile()
        {
            Directory.CreateDirectory(TempDir + "WebReprt");
            File.WriteAllText(TempDir + "WebReprt/AMHTPADR.INF", "[URL1]\nURL=http://127.0.0.1/report\n");
            // An http URL is refused. The https URLs below are accepted.
            Assert.Equal("Invalid URL address", Error(Call("TALBEZO_ExpressMGMethod", "readHttpDest", new object[] { null })));
            File.WriteAllText(TempDir + "WebReprt/AMHTPADR.INF", "[URL1]\nURL=https://127.0.0.1/report\n[URL2]\nURL=https://localhost/report\n");
            Ok(Call("TALBEZO_ExpressMGMethod", "readHttpDest", new object[] { null }));
            // The second [URL2] section is stored as HTTPD2URL.
            Assert.Equal("https://localhost/report", Registry.LocalMachine.OpenSubKey(MgSetting).GetValue("HTTPD2URL"));
        }

        [Fact]
        public void ReportsAreSentAndTheirResultsStored()
        {
            // Port 0 makes the system pick a free loopback port, which the reports below are sent
            // to.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var mail = new List<string>();
            // A minimal SMTP server that records every line it receives. A background thread does
            // not keep the test process alive.
            var sink = new Thread(() =>
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 test");
                        var data = false;
                        for (var line = reader.ReadLine(); line != null && line != "QUIT"; line = reader.ReadLine())
                        {
                            lock (mail) mail.Add(line);
                            // Outside a message, each command gets 250. DATA gets 354, and the
                            // body lines get no reply until "." gets 250. For example, DATA,
                            // "Report: TEST", "." gives 354, then nothing, then 250.
                            if (line == "DATA" || line == ".") writer.WriteLine(line == "DATA" ? "354 go" : "250 ok");
                            else if (!data) writer.WriteLine("250 ok");
                            // data stays true from DATA until the closing ".".
                            data = line == "DATA" || data && line != ".";
                        }
                        writer.WriteLine("221 bye");
                    }
                }
            }) { IsBackground = true };
            sink.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            // Resets the server's Setting and deletes EXPIpU.INI, so no test report is on record
            // and reportOpen is refused.
            File.WriteAllText(ExpDir + "EXPOinf.ini", "[1234567801]\nSetting=0\n");
            File.Delete(ExpDir + "EXPIpU.INI");
            Assert.Equal("Please send test report first.", Error(Call("TALBEZO_ExpressMGMethod", "reportOpen", "srv01", null)));

            var names = new[] { "Eto", "EncMode", "Server", "SMTPPort", "Address", "Option", "SMTPFlag", "POPFlag", "RASFlag" };
            // Nothing listens on port 1, so the test report fails and Test is recorded as 0.
            Error(Call("TALBEZO_ExpressMGMethod", "reportTest", 0u, 0u, 9u, names, new[] { "center@localhost", "0", "127.0.0.1", "1", "agent@localhost", "3", "0", "0", "0" }, null));
            Assert.Equal("0", Ini("EXPIpU.INI", "Common", "Test"));
            // The same report sent to the sink's port succeeds, and Test becomes 1.
            Ok(Call("TALBEZO_ExpressMGMethod", "reportTest", 0u, 0u, 9u, names, new[] { "center@localhost", "0", "127.0.0.1", port, "agent@localhost", "3", "0", "0", "0" }, null));
            Assert.Equal("1", Ini("EXPIpU.INI", "Common", "Test"));
            lock (mail)
            {
                Assert.True(mail.Contains("RCPT TO:<center@localhost>"));
                Assert.True(mail.Contains("Report: TEST"));
                // A test report carries 9999999999 as the user system code, not srv01's code.
                Assert.True(mail.Contains("UserSystemCode: 9999999999"));
                Assert.True(mail.Contains("SMTPPort: " + port));
            }

            // srv01 has not been opened yet, so it cannot be stopped.
            Assert.Equal("The server is not opened.", Error(Call("TALBEZO_ExpressMGMethod", "reportStop", "srv01", null)));
            // Points the stored MG settings at the sink, because reportOpen and reportStop use
            // them rather than per-call values.
            Ok(Call(Mg, "setProperties", 3u, new[] { "Server", "SMTPPort", "Address" }, new[] { "127.0.0.1", port, "agent@localhost" }, null));
            Ok(Call("TALBEZO_ExpressMGMethod", "reportOpen", "srv01", null));
            // After a successful open, openStatus is 1 and HBRDATE is written under the server's
            // code. After reportStop, openStatus is 3.
            Assert.Equal(1u, Instances("TALBEZO_ExpMGMonServer").Single()["openStatus"]);
            Assert.NotNull(Ini("EXPIpU.INI", "1234567801", "HBRDATE"));
            Assert.Equal("successed", Call("TALBEZO_ExpressMGMethod", "reportStop", "srv01", null)[2]);
            Assert.Equal(3u, Instances("TALBEZO_ExpMGMonServer").Single()["openStatus"]);
            lock (mail) Assert.True(mail.Contains("Report: STOP"));
            listener.Stop();
        }

        [Fact]
        public void HttpsAndModemReportsAreSpooledWithTheirDestination()
        {
            var spool = Directory.CreateDirectory(TestEnv.Root + "/spool").FullName;
            // The environment variable chooses the folder where HTTPS and modem reports are
            // written instead of being sent.
            Environment.SetEnvironmentVariable("EXPMG_SPOOL", spool);
            Registry.LocalMachine.OpenSubKey(MgSetting, true).SetValue("HTTPD1URL", "https://127.0.0.1/report");
            // Method 2 sends by HTTPS to HTTPD1URL. Method 1 is the modem, which needs RedialItvl,
            // and method 3 is refused.
            Ok(Call("TALBEZO_ExpressMGMethod", "reportTest", 2u, 1u, 0u, new string[0], new string[0], null));
            Assert.Equal("The property value is invalid.(RedialItvl)", Error(Call("TALBEZO_ExpressMGMethod", "reportTest", 1u, 1u, 3u, new[] { "PhoneNumber1", "SerialPort", "DialMode" }, new[] { "0312345678", "ttyS0", "T" }, null)));
            Ok(Call("TALBEZO_ExpressMGMethod", "reportTest", 1u, 1u, 4u, new[] { "PhoneNumber1", "SerialPort", "DialMode", "RedialItvl" }, new[] { "0312345678", "ttyS0", "T", "60" }, null));
            // Each spooled file starts with its destination. Its name holds -H- for HTTPS and -D-
            // for the modem.
            Assert.StartsWith("Destination: https://127.0.0.1/report", File.ReadAllText(Directory.GetFiles(spool, "*-H-*").Single()));
            Assert.StartsWith("Destination: 0312345678", File.ReadAllText(Directory.GetFiles(spool, "*-D-*").Single()));
            Assert.Equal("Invalid report method.", Error(Call("TALBEZO_ExpressMGMethod", "reportTest", 3u, 0u, 0u, new string[0], new string[0], null)));
        }

        [Fact]
        public void ProductCodesAndSellersFollowTheLanguage()
        {
            var codes = Call("TALBEZO_ExpressMGMethod", "getAllProductCode", null, null, null);
            Assert.Equal(new[] { "P001 Tower server", "P002 Rack server" }, codes[2]);
            // With InstallType US, product codes are listed and sellers refused. JAPAN reverses
            // both. The finally block restores US for the other tests.
            Assert.Equal("English version has no seller information", Error(Call("TALBEZO_ExpressMGMethod", "getAllSeller", null, null, null)));
            Registry.LocalMachine.OpenSubKey(Am, true).SetValue("InstallType", "JAPAN");
            try
            {
                Assert.Equal(new[] { "S01 First seller" }, Call("TALBEZO_ExpressMGMethod", "getAllSeller", null, null, null)[2]);
                Error(Call("TALBEZO_ExpressMGMethod", "getAllProductCode", null, null, null));
            }
            finally { Registry.LocalMachine.OpenSubKey(Am, true).SetValue("InstallType", "US"); }
        }

        [Fact]
        public void EquipmentIsListedFromTheCatalogue()
        {
            Assert.Equal(7, Instances("TALBEZO_ExpressMGEquip").Length);
            // The return value and the three out arguments come back in order, so list[1] is the
            // first out value, here 1.
            var list = Call("TALBEZO_ExpressMGEquip.equipKind=\"Additional CPU Boards\"", "getEquipList", null, null, null, null);
            Assert.Equal(1u, list[1]);
            // Trimmed and sorted, so the check holds whichever of the two arrays carries the code
            // and which the name.
            Assert.Equal(new[] { "C01", "CPU board" }, new[] { ((string[])list[2])[0], ((string[])list[3])[0] }.Select(s => s.Trim()).OrderBy(s => s));
        }

        [Fact]
        public void ServiceProcessRunsItsClassesForEveryClient()
        {
            // The host service runs the product executable, which registers the classes from its
            // own process instead of this one.
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\services\AMTestHost").SetValue("ImagePath", Path.Combine(TestEnv.Bin, "CALTETIX.TELTELOR.AM.exe"));
            var service = new ServiceController("AMTestHost");
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            try
            {
                // The snippet runs as a separate client and prints its results. "1 7" is one
                // TCP/IP instance and seven equipment kinds, as seen in this process.
                Assert.Equal("1 7", TestEnv.Client("print(new ManagementClass(\"TALBEZO_FromAgentTCPIP\").GetInstances().Count + \" \" + new ManagementClass(\"TALBEZO_ExpressMGEquip\").GetInstances().Count);"));
                // The quotes of Tcp are doubled to fit the snippet's verbatim string. "0 0 1" is
                // two successful return codes, then the first out value of getEquipList.
                Assert.Equal("0 0 1", TestEnv.Client("var tcp = new ManagementObject(@\"" + Tcp.Replace("\"", "\"\"") + "\"); var list = new object[4];\n" +
                    "print(tcp.InvokeMethod(\"setPropertyByName\", new object[] { \"UseNAT\", \"1\", null }) + \" \" + " +
                    "new ManagementObject(\"TALBEZO_ExpressMGEquip.equipKind=\\\"Additional CPU Boards\\\"\").InvokeMethod(\"getEquipList\", list) + \" \" + list[0]);"));
            }
            finally
            {
                // In finally, so the host process is stopped even when an assertion fails.
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
        }
    }
}
