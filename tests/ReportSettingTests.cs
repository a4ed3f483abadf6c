/*
 * Tests the report-destination WMI class keyed by DestinationGUID. Instances are made and removed
 * with the static Create and Delete methods, enumerated, bound by key and written back with Put.
 * Fresh runs a delegate in a new application domain to check that a stored destination is read
 * again after the class is registered anew. The static id field and the domain's data slots carry
 * the key in and the result out. Deletion is checked both through WMI and through the agent
 * registry key for that GUID.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using Microsoft.Win32;
using TALBEZO.AS.Provider.ReportSetting;
using Xunit;

namespace Talbezo.Tests
{
    public class ReportSettingTests
    {
        private const string Ns = "root/TELTELOR/AS";
        /// <summary>
        /// Set by the create test and passed to the new domain with SetData, because the delegate
        /// runs there.
        /// </summary>
        private static string id;

        public ReportSettingTests()
        {
            TestEnv.Init();
            InstrumentationManager.RegisterType(typeof(TALBEZO_ReportSetting));
        }

        private static ManagementObject Bind(string guid) => new ManagementObject($"{Ns}:TALBEZO_ReportSetting.DestinationGUID=\"{guid}\"");

        private static string[] Guids() =>
            new ManagementClass(Ns, "TALBEZO_ReportSetting", null).GetInstances().Cast<ManagementObject>().Select(o => (string)o["DestinationGUID"]).ToArray();

        /// <summary>Runs the call in a new application domain, as in a provider host started afresh.</summary>
        internal static object Fresh(CrossAppDomainDelegate call)
        {
            // Reuses the current setup, so the new domain loads the same assemblies.
            var domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("id", id);
                domain.DoCallBack(call);
                // Read before the finally unloads the domain.
                return domain.GetData("result");
            }
            finally { AppDomain.Unload(domain); }
        }

        [Fact]
        public void CreateFindAndDeleteDestination()
        {
            id = Guid.NewGuid().ToString();
            // Create and Delete are invoked on the class, not on an instance.
            new ManagementClass(Ns, "TALBEZO_ReportSetting", null).InvokeMethod("Create", new object[] { id });
            Assert.True(Guids().Contains(id));
            var d = Bind(id);
            // A new destination has port -1, suppression time 600, no address and reporting off.
            Assert.Equal(-1, d["Port"]);
            Assert.Equal(600u, d["AlertSuppressionTime"]);
            Assert.Null(d["IPAddress"]);
            Assert.Equal(false, d["ReportFlag"]);

            Assert.Equal(-1, Fresh(() =>
            {
                InstrumentationManager.RegisterType(typeof(TALBEZO_ReportSetting));
                AppDomain.CurrentDomain.SetData("result", Bind((string)AppDomain.CurrentDomain.GetData("id"))["Port"]);
            }));

            new ManagementClass(Ns, "TALBEZO_ReportSetting", null).InvokeMethod("Delete", new object[] { id });
            Assert.False(Guids().Contains(id));
            // Reading a deleted key must throw with NotFound; Assert.True(false) fails the test if
            // the read succeeds.
            try { _ = Bind(id)["Port"]; Assert.True(false); }
            catch (ManagementException e) { Assert.Equal(ManagementStatus.NotFound, e.ErrorCode); }
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\TALBEZOAgent\TALBEZO_ReportSetting\" + id));
        }

        [Fact]
        public void PropertiesAreWrittenAndReadBack()
        {
            var guid = Guid.NewGuid().ToString();
            new ManagementClass(Ns, "TALBEZO_ReportSetting", null).InvokeMethod("Create", new object[] { guid });
            var time = new DateTime(2024, 5, 1, 12, 30, 15, DateTimeKind.Local);
            var d = Bind(guid);
            d["IPAddress"] = "192.0.2.10";
            d["Port"] = 8443;
            d["DestinationURI"] = "https://192.0.2.10/report";
            // A value above int.MaxValue checks that the interval keeps its full unsigned 32-bit
            // range.
            d["SubscriptionInterval"] = 3000000000u;
            d["AlertSuppressionTime"] = 60u;
            d["LastSubscriptionTime"] = time;
            // Put writes all the changed properties; the new bind below reads them back.
            d.Put();

            var r = Bind(guid);
            Assert.Equal("192.0.2.10", r["IPAddress"]);
            Assert.Equal(8443, r["Port"]);
            Assert.Equal("https://192.0.2.10/report", r["DestinationURI"]);
            Assert.Equal(3000000000u, r["SubscriptionInterval"]);
            Assert.Equal(60u, r["AlertSuppressionTime"]);
            Assert.Equal(time, r["LastSubscriptionTime"]);
            // ReportFlag was never set here, yet it reads true after the write.
            Assert.Equal(true, r["ReportFlag"]);
            // SourceGUID, with hyphens removed and lowercased, must equal the machine id file.
            Assert.Equal(File.ReadAllText("/etc/machine-id").Trim(), ((string)r["SourceGUID"]).Replace("-", "").ToLowerInvariant());

            r["ReportFlag"] = false;
            r["LastSubscriptionTime"] = time;
            r.Put();
            Assert.Equal(false, Bind(guid)["ReportFlag"]);
        }
    }
}
