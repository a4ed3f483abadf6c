/*
 * Runs the AMRPTSet executable in this process through its entry point, with one argument (GET,
 * SET or PUT), against the Alert Manager registry key and the files in its TempDir. xUnit builds a
 * new instance for each test, so the constructor resets that key before every test: SNMP enabled,
 * TCP/IP In-Band disabled, no Destination or ReportTable trees, and no record log. SET reads
 * AmSetting.XML, which Xml writes. In the first test, SET reads back what GET produced. Each test
 * checks the exit code, then the registry values and the lines in AMRptSetRecord.log that the run
 * leaves.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;
using Xunit;

namespace Talbezo.Tests
{
    public class AMRPTSetTests
    {
        private const string AM = @"SOFTWARE\CALTETIX\TALBEZOAlertMan";
        /// <summary>
        /// Ends in "/" because file names are appended to it directly, as in Temp +
        /// "AmSetting.XML".
        /// </summary>
        private static readonly string Temp = Path.Combine(TestEnv.Root, "am") + "/";
        /// <summary>
        /// The service writes this file, and the first test reads it as a process id. Different
        /// contents after SET mean the service was started again.
        /// </summary>
        private static readonly string ServiceLock = Path.Combine(TestEnv.Bin, "AlertManagerMainService.lock");
        /// <summary>
        /// Opened writable by CreateSubKey, so the tests can change values through it as well as
        /// read them.
        /// </summary>
        private readonly RegistryKey am;

        public AMRPTSetTests()
        {
            TestEnv.Init();
            am = Registry.LocalMachine.CreateSubKey(AM);
            // Passing false makes a missing tree a no-op, so the first run on a fresh registry
            // does not throw.
            foreach (var tree in new[] { "Destination", "ReportTable" }) am.DeleteSubKeyTree(tree, false);
            // Without InstAgent, GET exits with 30 (see GatesGiveTheirExitCodes).
            am.SetValue("InstAgent", 1);
            am.SetValue("InstallType", "US");
            am.SetValue("TempDir", Temp);
            am.CreateSubKey(@"BaseSetting\Report\Manager (SNMP)").SetValue("Enabled", 1);
            am.CreateSubKey(@"BaseSetting\Report\Manager (TCP/IP In-Band)").SetValue("Enabled", 0);
            Directory.CreateDirectory(Temp);
            // Removes the previous run's record, so the Contains checks only see messages from
            // this test's SET.
            File.Delete(Temp + "AMRptSetRecord.log");
            // Points the service's ImagePath at the built executable, so
            // GetThenSetRestoresTheSettings can start it by name.
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\AlertManagerMainService")
                .SetValue("ImagePath", Path.Combine(TestEnv.Bin, "AlertManagerMainService.exe"));
        }

        /// <summary>
        /// The argument array is wrapped in an object[] so that Invoke passes it as Main's single
        /// string[] parameter. The cast to int means the entry point must return an int exit code.
        /// </summary>
        private static int Run(string arg) =>
            (int)Assembly.LoadFrom(Path.Combine(TestEnv.Bin, "AMRPTSet.exe")).EntryPoint.Invoke(null, new object[] { new[] { arg } });

        /// <summary>
        /// The null-conditional gives null for a key that does not exist, so assertions on missing
        /// keys compare against null instead of throwing.
        /// </summary>
        private object Value(string key, string name) => am.OpenSubKey(key)?.GetValue(name);

        /// <summary>
        /// serverAgent defaults to "SA", which SET accepts. GatesGiveTheirExitCodes passes "SAS" to
        /// get exit code 31.
        /// </summary>
        private static void Xml(string body, string serverAgent = "SA") => File.WriteAllText(Temp + "AmSetting.XML",
            $"<SettingList><AlertManager lang=\"US\" OS=\"Windows\" ServerAgent=\"{serverAgent}\">{body}</AlertManager></SettingList>");

        [Fact]
        public void GetThenSetRestoresTheSettings()
        {
            // Builds one destination and one event rule that references it, then saves them with
            // GET.
            var dest = am.CreateSubKey(@"Destination\ID_LIST\TCPIP01");
            dest.SetValue("Method", "Manager (TCP/IP In-Band)");
            dest.CreateSubKey("Address").SetValue("IPorHost", "localhost");
            dest.CreateSubKey("Address").SetValue("PortNumber", 6001);
            var rule = am.CreateSubKey(@"ReportTable\EventLog\Application\Src\C0000005");
            rule.SetValue("ManuFlag", 1);
            rule.CreateSubKey("EventSetting").SetValue("Action", 2);
            rule.CreateSubKey("EventSetting").SetValue("TrapName", "trap");
            rule.CreateSubKey(@"DestinationSetting\ID_LIST\TCPIP01");
            rule.CreateSubKey(@"DestinationSetting\GID_LIST\G1");
            Assert.Equal(0, Run("GET"));

            // Flips SNMP to 0 and deletes both trees, so only SET can bring back the values
            // checked below.
            am.OpenSubKey(@"BaseSetting\Report\Manager (SNMP)", true).SetValue("Enabled", 0);
            am.DeleteSubKeyTree("Destination");
            am.DeleteSubKeyTree("ReportTable");
            var service = new ServiceController("AlertManagerMainService");
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            // Read after the service reports Running, so the file holds the running instance's
            // contents to compare against.
            var pid = File.ReadAllText(ServiceLock);
            try
            {
                // Lowercase "set" still runs SET, so the argument is matched without regard to
                // case.
                Assert.Equal(0, Run("set"));
                Assert.Equal(ServiceControllerStatus.Running, service.Status);
                Assert.NotEqual(pid, File.ReadAllText(ServiceLock));
            }
            finally
            {
                // In finally, so a failed assertion does not leave the service running for the
                // next test.
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }

            Assert.Equal(1, Value(@"BaseSetting\Report\Manager (SNMP)", "Enabled"));
            Assert.Equal("Manager (TCP/IP In-Band)", Value(@"Destination\ID_LIST\TCPIP01", "Method"));
            Assert.Equal("localhost", Value(@"Destination\ID_LIST\TCPIP01\Address", "IPorHost"));
            Assert.Equal(6001, Value(@"Destination\ID_LIST\TCPIP01\Address", "PortNumber"));
            // RetryCount was never written above, so 72 is a value that SET supplies for the
            // destination's schedule.
            Assert.Equal(72, Value(@"Destination\ID_LIST\TCPIP01\Schedule", "RetryCount"));
            var key = @"ReportTable\EventLog\Application\Src\C0000005";
            Assert.Equal(1, Value(key, "ManuFlag"));
            Assert.Equal(2, Value(key + @"\EventSetting", "Action"));
            Assert.Equal("trap", Value(key + @"\EventSetting", "TrapName"));
            Assert.NotNull(am.OpenSubKey(key + @"\DestinationSetting\ID_LIST\TCPIP01"));
            Assert.NotNull(am.OpenSubKey(key + @"\DestinationSetting\GID_LIST\G1"));
        }

        [Fact]
        public void BadValuesAreSkippedOrDefaultedWithTheirRecord()
        {
            // Each element carries one bad value: Enabled "yes", port 80, EventID "5", Action 9
            // and an empty TrapName.
            Xml("<BaseSettingReport><method name=\"Manager (SNMP)\" Enabled=\"yes\"/></BaseSettingReport>" +
                "<Destination><ReportID name=\"NEW01\" method=\"Manager (TCP/IP In-Band)\"><Attribute IPorHost=\"localhost\" PortNumber=\"80\"/></ReportID></Destination>" +
                "<EventLog><EventType name=\"Application\"><Source name=\"Src\"><EventID name=\"5\"/>" +
                "<EventID name=\"C0000006\"><Setting Action=\"9\" TrapName=\"\"/></EventID></Source></EventType></EventLog>");
            // Bad values do not fail the run. Each is skipped or replaced, and a record line is
            // written, yet the exit code stays 0.
            Assert.Equal(0, Run("SET"));

            var record = File.ReadAllText(Temp + "AMRptSetRecord.log");
            foreach (var message in new[] {
                "The Enabled value of the method Manager (SNMP) is invalid. The method is skipped.",
                "The port number of the ReportID NEW01 is invalid. The default port number 31134 is set.",
                "The EventID 5 of the source Src in the event log Application is invalid. It is skipped.",
                "The Action of the EventID C0000006 of the source Src in the event log Application is invalid. It is set to 0.",
                "The TrapName of the EventID C0000006 of the source Src in the event log Application is empty or too long. It is set to Src(6)." })
                Assert.True(record.Contains(message), message);
            // Still 1 from the constructor, because the method with Enabled="yes" was skipped
            // rather than written.
            Assert.Equal(1, Value(@"BaseSetting\Report\Manager (SNMP)", "Enabled"));
            Assert.Equal(31134, Value(@"Destination\ID_LIST\NEW01\Address", "PortNumber"));
            Assert.Null(am.OpenSubKey(@"ReportTable\EventLog\Application\Src\5"));
            Assert.Equal(0, Value(@"ReportTable\EventLog\Application\Src\C0000006\EventSetting", "Action"));
            Assert.Equal("Src(6)", Value(@"ReportTable\EventLog\Application\Src\C0000006\EventSetting", "TrapName"));
        }

        [Fact]
        public void GatesGiveTheirExitCodes()
        {
            // An unknown argument is refused with exit code 10, before any setting is read.
            Assert.Equal(10, Run("PUT"));

            Xml("<BaseSettingReport><method name=\"Manager (SNMP)\" Enabled=\"0\"/></BaseSettingReport>", "SAS");
            // ServerAgent "SAS" makes SET stop with 31 before writing. SNMP stays at the
            // constructor's 1 even though the XML says 0.
            Assert.Equal(31, Run("SET"));
            Assert.Equal(1, Value(@"BaseSetting\Report\Manager (SNMP)", "Enabled"));

            am.DeleteValue("InstAgent");
            // Removing InstAgent makes even GET exit with 30.
            Assert.Equal(30, Run("GET"));
            am.SetValue("InstAgent", 1);
        }
    }
}
