/*
 * Tests the gateway-agent settings class. InstallAgent places a stub nm.exe in a folder. It also
 * writes the registry values the provider reads to find the agent (its install address and the
 * uninstall entry's name and version). One test sets, reads and deletes each group, parent, proxy,
 * host and await-address setting on the single instance. The other checks that no instance appears
 * once the agent key is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using TALBEZO.AS.Provider.GWA;
using Xunit;

namespace Talbezo.Tests
{
    public class GwaSettingTests
    {
        private const string AgentKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\GatewayAgent";

        public GwaSettingTests()
        {
            TestEnv.Init();
            InstrumentationManager.RegisterType(typeof(TALBEZO_GWASetting));
        }

        /// <summary>Installs the nm.exe stand-in and writes what GatewayAgent's installer writes.</summary>
        private static void InstallAgent([CallerFilePath] string source = null)
        {
            var dir = Path.Combine(TestEnv.Root, "GatewayAgent") + "/";
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(Path.GetDirectoryName(source), "../stubs/GatewayAgent/nm.exe"), dir + "nm.exe", true);
            Registry.SetValue(AgentKey, "InstallAddress", dir);
            var uninstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GatewayAgent";
            Registry.SetValue(uninstall, "DisplayName", "CALTETIX ICT Device Visualize Service Agent");
            Registry.SetValue(uninstall, "DisplayVersion", "2.1.0");
        }

        [Fact]
        public void SettingsAreSeenInTheProbes()
        {
            InstallAgent();
            // With the agent installed, exactly one instance exists, and its Version comes from
            // the uninstall entry's DisplayVersion.
            var g = new ManagementClass("root/TELTELOR/AS", "TALBEZO_GWASetting", null).GetInstances().Cast<ManagementObject>().Single();
            Assert.Equal("2.1.0", g["Version"]);
            ushort Call(string method, params object[] args) => (ushort)g.InvokeMethod(method, args);

            Assert.Equal(0, Call("SetGroupID", "group 7", "secret"));
            Assert.Equal(0, Call("AddParent", "192.0.2.1", (ushort)8080));
            Assert.Equal(0, Call("AddParent", "192.0.2.2", (ushort)0));
            Assert.Equal(0, Call("SetProxy", "http://192.0.2.9:3128"));
            Assert.Equal(0, Call("SetHost", "host-a"));
            Assert.Equal(0, Call("SetAwaitIP", "192.0.2.5", (ushort)9000));
            Assert.Equal(
                new object[] { "group 7", "192.0.2.1", (ushort)8080, "192.0.2.2", (ushort)0, "http://192.0.2.9:3128", "host-a", "192.0.2.5", (ushort)9000 },
                new[] { "GroupID", "ParentIP1", "ParentPort1", "ParentIP2", "ParentPort2", "Proxy", "HostName", "IPAddressForNM", "PortForNM" }.Select(p => g[p]));

            // Only two parents can exist, so a third is refused and the second slot keeps its
            // address.
            Assert.NotEqual(0, Call("AddParent", "192.0.2.3", (ushort)0));
            Assert.Equal("192.0.2.2", g["ParentIP2"]);

            Assert.Equal(0, Call("DelParent", "192.0.2.1"));
            Assert.Equal(0, Call("DelGroupID"));
            Assert.Equal(0, Call("DelProxy"));
            Assert.Equal(0, Call("DelHost"));
            Assert.Equal(0, Call("DelAwaitIP"));
            // Deleting the first parent clears slot 1 without moving the second parent up. Cleared
            // text settings read as null and cleared ports as 0.
            Assert.Equal(
                new object[] { null, null, (ushort)0, "192.0.2.2", null, null, null, (ushort)0 },
                new[] { "GroupID", "ParentIP1", "ParentPort1", "ParentIP2", "Proxy", "HostName", "IPAddressForNM", "PortForNM" }.Select(p => g[p]));
        }

        [Fact]
        public void NoInstanceWithoutTheAgent()
        {
            // Passing false means a key that is already missing does not throw.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CALTETIX\GatewayAgent", false);
            Assert.Equal(0, ReportSettingTests.Fresh(() =>
            {
                InstrumentationManager.RegisterType(typeof(TALBEZO_GWASetting));
                // The instance count is passed out through AppDomain data under "result", and the
                // test expects Fresh to yield 0 for it.
                AppDomain.CurrentDomain.SetData("result", new ManagementClass("root/TELTELOR/AS", "TALBEZO_GWASetting", null).GetInstances().Count);
            }));
        }
    }
}
