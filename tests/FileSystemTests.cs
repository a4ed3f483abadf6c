/*
 * Exercises the WMI file-system provider in the root/TELTELOR/AS namespace. It covers the disk
 * list and its default thresholds, the rules for setting warning, fatal and monitor thresholds,
 * and how the free-space status follows them. It also checks the allowed range of the monitor
 * cycle, the watch thread started through the LanneFen class list, and whether settings persist
 * across processes. Every test starts with the four provider types registered and the service mode
 * set to 0. Each test ends by stopping the watch thread. Sizes and thresholds are in whole
 * megabytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Threading;
using Microsoft.Win32;
using TALBEZO.AS.Provider.TALBEZOFileSystemProvider;
using TALBEZO.AS.Service.LanneFenService.ServiceMain;
using Xunit;

namespace Talbezo.Tests
{
    public class FileSystemTests : IDisposable
    {
        /// <summary>
        /// Return code for a rejected call: 268435455 is 0x0FFFFFFF.
        /// </summary>
        private const uint Failed = 268435455;
        private readonly ManagementClass fileSystem = new ManagementClass("root/TELTELOR/AS", "TALBEZO_FileSystem", null);

        public FileSystemTests()
        {
            TestEnv.Init();
            foreach (var type in new[] { typeof(TALBEZO_FileSystem), typeof(TALBEZO_FileSystemConfig), typeof(TALBEZO_FileSystemTotalNumber), typeof(TALBEZO_FileSystemThread) })
                InstrumentationManager.RegisterType(type);
            ServiceMode(0);
            // Reading ThreadRunning makes the provider pick up the service mode written just
            // above. Without this read, the registry value alone has no effect.
            _ = new ManagementObject("TALBEZO_FileSystemThread=@")["ThreadRunning"];  // the provider takes up the mode here
        }

        /// <summary>A watch thread left running would keep the test process alive.</summary>
        public void Dispose()
        {
            new ManagementClass("TALBEZO_FileSystemThread").InvokeMethod("StopMonitoringThread", null);
        }

        private static void ServiceMode(int on) =>
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\TALBEZOAgent", "InstalledServiceMode", on, RegistryValueKind.DWord);

        private static List<ManagementObject> Instances(string className) =>
            new ManagementClass(className).GetInstances().Cast<ManagementObject>().ToList();

        /// <summary>The first fixed disk of at least 100 MB: its index, device, capacity (MB) and free space (MB).</summary>
        private static (ushort Index, string Device, uint Capacity, uint Free) FixedDisk()
        {
            var disk = Instances("Win32_LogicalDisk").First(d => new DriveInfo((string)d["DeviceID"]).DriveType == DriveType.Fixed && d["Size"] is ulong size && size >> 20 >= 100);
            var device = (string)disk["DeviceID"];
            var index = (ushort)Instances("TALBEZO_FileSystem").First(d => (string)d["DeviceID"] == device)["Index"];
            return (index, device, (uint)((ulong)disk["Size"] >> 20), (uint)((ulong)disk["FreeSpace"] >> 20));
        }

        /// <summary>
        /// Every threshold setter takes the disk's Index and the new value and returns 0 on success
        /// or Failed.
        /// </summary>
        private uint Set(string method, ushort index, uint value) => (uint)fileSystem.InvokeMethod(method, new object[] { index, value });

        private static short Status(ushort index) => (short)new ManagementObject("TALBEZO_FileSystem.Index=" + index)["FreeSpaceStatus"];

        [Fact]
        public void DisksAreListedWithDefaultThresholdsAndStatus()
        {
            var disks = Instances("TALBEZO_FileSystem");
            var logical = Instances("Win32_LogicalDisk");
            // The provider lists the same drives as Win32_LogicalDisk, in the same order, numbered
            // from 1.
            Assert.Equal(logical.Select(d => d["DeviceID"]), disks.Select(d => d["DeviceID"]));
            Assert.Equal(Enumerable.Range(1, disks.Count).Select(i => (ushort)i), disks.Select(d => (ushort)d["Index"]));
            // A drive with no Size, such as an empty removable drive, counts as 0 MB and so is
            // treated like any drive the provider does not monitor.
            foreach (var (disk, size) in disks.Zip(logical, (d, l) => (d, (uint)((l["Size"] as ulong? ?? 0) >> 20))))
            {
                if (new DriveInfo((string)disk["DeviceID"]).DriveType != DriveType.Fixed || size < 100)
                {
                    Assert.Equal((short)0, (short)disk["FreeSpaceStatus"]);
                    continue;
                }
                // Defaults are 10% and 1% of the size, truncated. For 476837 MB that gives 47683
                // and 4768.
                Assert.Equal((uint)(size * 0.1), (uint)disk["WarningThresholdDefault"]);
                Assert.Equal((uint)(size * 0.01), (uint)disk["FatalThresholdDefault"]);
                Assert.InRange((short)disk["FreeSpaceStatus"], (short)0, (short)3);
            }
        }

        [Fact]
        public void TotalNumberCountsTheDisks()
        {
            var total = new ManagementObject("root/TELTELOR/AS:TALBEZO_FileSystemTotalNumber=@")["FileSystemTotalNumber"];
            Assert.Equal((ushort)Instances("Win32_LogicalDisk").Count, (ushort)total);
        }

        [Fact]
        public void ThresholdsAreSetWithinTheirRules()
        {
            var (index, _, capacity, _) = FixedDisk();
            Assert.Equal(0u, Set("SetWarningThreshold", index, capacity));
            Assert.Equal(0u, Set("SetFatalThreshold", index, 5));
            Assert.Equal(0u, Set("SetMonitorThreshold", index, 0));

            // Each rejected call below leaves the stored value as it was. This is why the final
            // read still shows capacity, 5 and 0 from the three accepted calls. Warning and fatal
            // accept 1 through capacity, the monitor switch accepts only 0 or 1, and an index past
            // the last disk is refused.
            Assert.Equal(Failed, Set("SetWarningThreshold", index, 0));
            Assert.Equal(Failed, Set("SetWarningThreshold", index, capacity + 1));
            Assert.Equal(Failed, Set("SetFatalThreshold", index, 0));
            Assert.Equal(Failed, Set("SetFatalThreshold", index, capacity + 1));
            Assert.Equal(Failed, Set("SetMonitorThreshold", index, 2));
            Assert.Equal(Failed, Set("SetWarningThreshold", (ushort)(Instances("TALBEZO_FileSystem").Count + 1), 1));

            var disk = new ManagementObject("TALBEZO_FileSystem.Index=" + index);
            Assert.Equal((capacity, 5u, (ushort)0), ((uint)disk["WarningThreshold"], (uint)disk["FatalThreshold"], (ushort)disk["MonitorThreshold"]));
        }

        [Fact]
        public void FreeSpaceStatusFollowsTheThresholds()
        {
            var (index, _, capacity, _) = FixedDisk();
            // With monitoring on and both thresholds at 1 MB, any free space above them gives
            // status 1. Raising warning to capacity gives 2, raising fatal to capacity as well
            // gives 3, and turning monitoring off gives 0 whatever the thresholds are.
            Set("SetMonitorThreshold", index, 1);
            Set("SetWarningThreshold", index, 1);
            Set("SetFatalThreshold", index, 1);
            Assert.Equal((short)1, Status(index));
            Set("SetWarningThreshold", index, capacity);
            Assert.Equal((short)2, Status(index));
            Set("SetFatalThreshold", index, capacity);
            Assert.Equal((short)3, Status(index));
            Set("SetMonitorThreshold", index, 0);
            Assert.Equal((short)0, Status(index));
        }

        [Fact]
        public void MonitorCycleIsSetWithinItsRange()
        {
            var config = new ManagementClass("TALBEZO_FileSystemConfig");
            uint SetCycle(ushort cycle) => (uint)config.InvokeMethod("SetMonitorCycle", new object[] { cycle });
            var current = new ManagementObject("TALBEZO_FileSystemConfig=@");
            Assert.Equal(((ushort)10, (ushort)3600, (ushort)60), ((ushort)current["MonitorCycleMin"], (ushort)current["MonitorCycleMax"], (ushort)current["MonitorCycleDefault"]));

            Assert.Equal(Failed, SetCycle(9));
            Assert.Equal(Failed, SetCycle(3601));
            // 3600 is the top of the 10–3600 range and is accepted. The cycle then goes back to
            // its default of 60.
            Assert.Equal(0u, SetCycle(3600));
            Assert.Equal((ushort)3600, (ushort)new ManagementObject("TALBEZO_FileSystemConfig=@")["MonitorCycle"]);
            SetCycle(60);
        }

        [Fact]
        public void LanneFenStartsTheWatchThreadWhichReportsTheWarningThreshold()
        {
            var (index, device, capacity, _) = FixedDisk();
            Set("SetMonitorThreshold", index, 1);
            Set("SetWarningThreshold", index, 1);
            Set("SetFatalThreshold", index, 1);
            // Status 1 confirms monitoring is active before warning is raised to capacity, which
            // puts the disk's free space below it.
            Assert.Equal((short)1, Status(index));
            Set("SetWarningThreshold", index, capacity);
            ServiceMode(1);
            File.WriteAllText(Path.Combine(TestEnv.Bin, "LanneFen.xml"), "<LanneFen><StartFallback>0</StartFallback><Provider><Class><ClassName>TALBEZO_FileSystemThread</ClassName>"
                + "<StartMethodName>StartMonitoringThread</StartMethodName><StopMethodName>StopMonitoringThread</StopMethodName><MaxErrorCount>3</MaxErrorCount></Class></Provider></LanneFen>");

            var events = TestEnv.EventsDuring(() =>
            {
                new WmiOperator(XmlUtil.AnalyzeLannefenXml().ClassList).StartAllClassThread(true);
                // The loop polls every 100 ms, for about 10 seconds at most, until an ESMFSService
                // event names this device.
                for (int i = 0; i < 100 && !TestEnv.Events().Any(e => e.Source == "ESMFSService" && e.Values[0] == device); i++) Thread.Sleep(100);
            });
            var thread = new ManagementObject("TALBEZO_FileSystemThread=@");
            Assert.Equal(1u, (uint)thread["ThreadRunning"]);
            var warning = Assert.Single(events, e => e.Source == "ESMFSService");
            // In the event ID, the top two bits 10 mark warning severity and the low 16 bits hold
            // 0x03E9 (1001).
            Assert.Equal((0x80000000u, 0x03E9u), (warning.Id & 0xC0000000, warning.Id & 0xFFFF));
            // Value 2, the free space, changes from run to run and is skipped. The last two values
            // both equal capacity because the warning threshold was set to it.
            Assert.Equal(new[] { device, index.ToString(), capacity.ToString(), capacity.ToString() }, warning.Values.Where((v, i) => i != 2));

            Assert.Equal(0u, (uint)thread.InvokeMethod("StopMonitoringThread", null));
            Assert.Equal(0u, (uint)thread["ThreadRunning"]);
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            var (index, _, capacity, _) = FixedDisk();
            // Each Client call is a separate process that registers the provider type itself, so
            // the threshold read back by the second call had to be stored outside the first call's
            // memory. For 476837 MB, threshold is 238418.
            var dir = Path.Combine(TestEnv.Root, "restart");
            Directory.CreateDirectory(Path.Combine(dir, "log"));
            string Client(string code) => TestEnv.Client("System.Management.Instrumentation.InstrumentationManager.RegisterType(typeof(TALBEZO.AS.Provider.TALBEZOFileSystemProvider.TALBEZO_FileSystem));\n" + code,
                "-r:TALBEZO_FileSystemProvider.dll ", dir);

            var threshold = capacity / 2;
            // The doubled braces give literal braces in the generated code, producing new object[]
            // { (ushort)index, thresholdu }.
            Assert.Equal("0", Client($"print(new ManagementClass(\"TALBEZO_FileSystem\").InvokeMethod(\"SetWarningThreshold\", new object[] {{ (ushort){index}, {threshold}u }}));"));
            Assert.Equal(threshold.ToString(), Client($"print(new ManagementObject(\"TALBEZO_FileSystem.Index={index}\")[\"WarningThreshold\"]);"));
        }
    }
}
