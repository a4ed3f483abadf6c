/*
 * Tests the memory providers through WMI. The physical-memory, virtual-memory and page-file
 * singletons are registered, then driven by their tasks (flags, sample interval, thresholds,
 * monitor thread start and stop) and read through probes. Registry values and event-log entries
 * are checked as side effects. StateMachine and MonitorSettingBuilder are also exercised directly,
 * without WMI. All tests share one registry and one set of registered singletons, so several of
 * them set the flags back to 0 before finishing.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Threading;
using Microsoft.Win32;
using TALBEZO.AS.Provider.GeneralInformation;
using TALBEZO.AS.Provider.Memory;
using TALBEZO.AS.Provider.Monitor;
using TALBEZO.AS.Service.LanneFenService.ServiceMain;
using Xunit;

namespace Talbezo.Tests
{
    public class MemoryTests
    {
        /// <summary>
        /// The return code the provider tasks give when they reject their input.
        /// </summary>
        private const uint Failed = 0xFFFFFFFF;
        /// <summary>
        /// Listed in this order in the LanneFen.xml of the first test.
        /// </summary>
        private static readonly string[] Classes = { "TALBEZO_PhysicalMemory", "TALBEZO_VirtualMemory", "TALBEZO_PageFile" };

        public MemoryTests()
        {
            TestEnv.Init();
            // Adds a comment inside each event of the memory alert table, so the provider must
            // still load an edited table.
            TestEnv.NoteInEvents("TALBEZOMemEvt.xml");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\TALBEZOAgent", "InstalledServiceMode", 1, RegistryValueKind.DWord);
            InstrumentationManager.RegisterType(typeof(TALBEZO_GeneralInformation));
            InstrumentationManager.RegisterType(typeof(TALBEZO_PhysicalMemory));
            InstrumentationManager.RegisterType(typeof(TALBEZO_VirtualMemory));
            InstrumentationManager.RegisterType(typeof(TALBEZO_PageFile));
        }

        /// <summary>
        /// Binds a singleton by its =@ key; defaults to the physical-memory class.
        /// </summary>
        private static ManagementObject Wmi(string className = "TALBEZO_PhysicalMemory") =>
            new ManagementObject("root/TELTELOR/AS:" + className + "=@");

        /// <summary>
        /// Fails unless the task returns 0. The args array is returned because InvokeMethod with an
        /// object array writes out-parameters back into it, which is how the Get tasks are read.
        /// </summary>
        private static object[] Call(ManagementObject obj, string method, params object[] args)
        {
            Assert.Equal(0u, (uint)obj.InvokeMethod(method, args));
            return args;
        }

        private static long PhysicalUsed()
        {
            // Win32_OperatingSystem gives both values in kilobytes; their difference is the used
            // physical memory that the Used probe and the thresholds are measured against.
            var os = new ManagementClass("Win32_OperatingSystem").GetInstances().Cast<ManagementObject>().Single();
            return (long)((ulong)os["TotalVisibleMemorySize"] - (ulong)os["FreePhysicalMemory"]);
        }

        [Fact]
        public void LanneFenStartsAndRestartsMemoryMonitors()
        {
            // Lists the three memory classes with their thread tasks as start and stop methods and
            // an error limit of 3.
            File.WriteAllText(Path.Combine(TestEnv.Bin, "LanneFen.xml"), "<LanneFen><StartFallback>0</StartFallback><Provider>" + string.Concat(Classes.Select(c =>
                $"<Class><ClassName>{c}</ClassName><StartMethodName>StartMonitoringThread</StartMethodName><StopMethodName>StopMonitoringThread</StopMethodName><MaxErrorCount>3</MaxErrorCount></Class>")) + "</Provider></LanneFen>");
            var wmi = new WmiOperator(XmlUtil.AnalyzeLannefenXml().ClassList);
            wmi.StartAllClassThread(true);
            Assert.All(Classes, c => Assert.Equal(1u, (uint)Wmi(c)["ThreadRunning"]));

            // Stopping one monitor outside the operator makes its next recheck find a stopped
            // thread.
            Call(Wmi(), "StopMonitoringThread");
            Assert.Equal(0u, (uint)Wmi()["ThreadRunning"]);
            // The recheck (argument false) must log an event naming only that class and bring its
            // thread back.
            var events = TestEnv.EventsDuring(() => wmi.StartAllClassThread(false));
            Assert.True(events.Exists(e => e.Id == 0x80002391 && e.Values.SequenceEqual(new[] { "TALBEZO_PhysicalMemory" })));
            Assert.Equal(1u, (uint)Wmi()["ThreadRunning"]);
            // StopAllClassThread must stop every class, not just the restarted one.
            wmi.StopAllClassThread();
            Assert.All(Classes, c => Assert.Equal(0u, (uint)Wmi(c)["ThreadRunning"]));
        }

        [Fact]
        public void FlagsAndSampleIntervalTasks()
        {
            var vm = Wmi("TALBEZO_VirtualMemory");
            // SetFlags takes two shorts; GetFlags is passed null placeholders that come back
            // filled.
            Call(vm, "SetFlags", (short)1, (short)0);
            Assert.Equal("1,0", string.Join(",", Call(vm, "GetFlags", null, null)));
            // The first flag is stored as a value named "0" under the class's FLAGS subkey.
            Assert.Equal(1, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\TALBEZOAgent\FLAGS\VirtualMemory", "0", null));
            // A flag of 2 is rejected.
            Assert.Equal(Failed, (uint)vm.InvokeMethod("SetFlags", new object[] { (short)2, (short)0 }));
            Call(vm, "SetFlags", (short)0, (short)0);

            // The default interval is 60, with -1 as the second out-value; -1 comes back again
            // after a set.
            Assert.Equal("60,-1", string.Join(",", Call(vm, "GetDefaultSampleInterval", null, null)));
            Call(vm, "SetSampleInterval", (short)5, (short)0);
            Assert.Equal("5,-1", string.Join(",", Call(vm, "GetSampleInterval", null, null)));
            // The interval is persisted as VirtualMemoryBaseCycle in the agent key.
            Assert.Equal(5, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\TALBEZOAgent", "VirtualMemoryBaseCycle", null));
            // An interval of 0 is rejected and leaves the stored 5 in force.
            Assert.Equal(Failed, (uint)vm.InvokeMethod("SetSampleInterval", new object[] { (short)0, (short)0 }));
            Assert.Equal((short)5, Call(vm, "GetSampleInterval", null, null)[0]);
        }

        [Fact]
        public void ThresholdTasks()
        {
            var pf = Wmi("TALBEZO_PageFile");
            // Before any set, the current thresholds equal the defaults; this holds only if no
            // earlier test changed the page-file thresholds.
            var defaults = (long[])Call(pf, "GetDefaultThreshold", null, null)[0];
            Assert.Equal(defaults, (long[])Call(pf, "GetThreshold", null, null)[0]);

            // Four descending values in the order fatal, fatal-recover, warning, warning-recover,
            // as read back in ThresholdOrderWithinMinAndMax.
            Call(pf, "SetThreshold", new long[] { 400, 300, 200, 100 }, null);
            Assert.Equal(new long[] { 400, 300, 200, 100 }, (long[])Call(pf, "GetThreshold", null, null)[0]);
            // A negative value is rejected; the previous thresholds stay in force, and no set
            // touches the defaults.
            Assert.Equal(Failed, (uint)pf.InvokeMethod("SetThreshold", new object[] { new long[] { 3, 2, 1, -1 }, null }));
            Assert.Equal(new long[] { 400, 300, 200, 100 }, (long[])Call(pf, "GetThreshold", null, null)[0]);
            Assert.Equal(defaults, (long[])Call(pf, "GetDefaultThreshold", null, null)[0]);
        }

        [Fact]
        public void ProbesWithoutMonitorThread()
        {
            var pm = Wmi();
            // With the thread stopped, the Status probe must work out the state when it is read.
            Call(pm, "StopMonitoringThread");
            Assert.Equal(0u, (uint)pm["ThreadRunning"]);
            long used = PhysicalUsed();
            // The Used probe must be within a factor of two of the OS figure, since memory use
            // moves between the two reads.
            Assert.InRange((long)(ulong)pm["Used"], used / 2, used * 2);
            // Thresholds far below use. With used = 800000 they are 200000, 199999, 100000 and
            // 99999, so the reading is above fatal.
            Call(pm, "SetThreshold", new[] { used / 4, used / 4 - 1, used / 8, used / 8 - 1 }, null);
            Call(pm, "SetFlags", (short)1, (short)1);
            // Reading Status gives Error but logs nothing, even with both flags on.
            var events = TestEnv.EventsDuring(() => Assert.Equal((short)DeviceStatus.Error, (short)pm["Status"]));
            Assert.Empty(events);
            // With flags at 0 the same thresholds give Normal, so the flags decide whether the
            // thresholds are applied.
            Call(pm, "SetFlags", (short)0, (short)0);
            Assert.Equal((short)DeviceStatus.Normal, (short)pm["Status"]);
        }

        [Fact]
        public void MonitorThreadWritesUsageAlerts()
        {
            var pm = Wmi();
            long used = PhysicalUsed();
            // Every threshold starts well above use, so the first sample is Normal; interval 1
            // keeps each wait short.
            Call(pm, "SetThreshold", new[] { used * 8, used * 8 - 1, used * 4, used * 4 - 1 }, null);
            Call(pm, "SetSampleInterval", (short)1, (short)0);
            Call(pm, "SetFlags", (short)1, (short)1);
            Call(pm, "StartMonitoringThread");
            try
            {
                // Fatal is at 4× use and warning at half of use, so use now sits in the warning
                // band and the Normal-to-Warning event is expected.
                Assert.Equal(0x80002413u, NextEvent(pm, new[] { used * 4, used * 4 - 1, used / 2, used / 2 - 1 }).Id);
                // Every threshold is below use, so the state moves to Error; the event's first
                // insertion string is the fatal threshold.
                var error = NextEvent(pm, new[] { used / 4, used / 4 - 1, used / 8, used / 8 - 1 });
                Assert.Equal(0xC0002411u, error.Id);
                Assert.Equal((used / 4).ToString(), error.Values[0]);
                // Use is below fatal-recover (2×) but above warning (0.5×), so Error falls back to
                // Warning.
                Assert.Equal(0x80002412u, NextEvent(pm, new[] { used * 4, used * 2, used / 2, used / 4 }).Id);
                // With the starting thresholds, use is below warning-recover, so the state returns
                // to Normal.
                Assert.Equal(0x40002414u, NextEvent(pm, new[] { used * 8, used * 8 - 1, used * 4, used * 4 - 1 }).Id);
            }
            finally
            {
                // In finally so a failed assert does not leave the monitor thread running for
                // later tests.
                Call(pm, "StopMonitoringThread");
                Call(pm, "SetFlags", (short)0, (short)0);
            }
        }

        /// <summary>Sets the thresholds and waits for the monitor thread's next event.</summary>
        private static (string Source, uint Id, string[] Values) NextEvent(ManagementObject obj, long[] upper)
        {
            // Counted before the set, so an event caused by the new thresholds cannot be missed.
            int before = TestEnv.Events().Count;
            Call(obj, "SetThreshold", upper, null);
            // Waits up to 50 × 100 ms; if nothing arrives, First throws and the test fails.
            for (int i = 0; i < 50 && TestEnv.Events().Count == before; i++) Thread.Sleep(100);
            var e = TestEnv.Events().Skip(before).First();
            // An entry from any other source written at that moment fails the test.
            Assert.Equal("TALBEZOMemoryUsage", e.Source);
            return e;
        }

        [Fact]
        public void StateMachineTransitions()
        {
            // Fatal 100, fatal-recover 97, warning 95, warning-recover 92.
            long[] t = { 100, 97, 95, 92 };
            // Trace: 94 stays Normal; 95 enters Warning; 93 stays because it is above 92; 92
            // recovers; 100 jumps straight to Error; 98 stays because it is above 97; 97 drops to
            // Warning. Values equal to a threshold count as crossing it.
            var steps = new (long Value, DeviceStatus Status, Alert Alert)[]
            {
                (94, DeviceStatus.Normal, Alert.Nothing), (95, DeviceStatus.Warning, Alert.Warning), (93, DeviceStatus.Warning, Alert.Nothing),
                (92, DeviceStatus.Normal, Alert.WarningRecover), (100, DeviceStatus.Error, Alert.Fatal), (98, DeviceStatus.Error, Alert.Nothing),
                (97, DeviceStatus.Warning, Alert.FatalRecover), (100, DeviceStatus.Error, Alert.Fatal), (92, DeviceStatus.Normal, Alert.WarningRecover),
            };
            var machine = new StateMachine();
            foreach (var step in steps)
            {
                machine.DecideNext(step.Value, t, out var status, out var alert);
                Assert.Equal((step.Status, step.Alert), (status, alert));
            }
            string message = null;
            // Only three thresholds must raise an ArgumentException that carries a message.
            try { machine.DecideNext(0, new long[3], out _, out _); }
            catch (ArgumentException e) { message = e.Message; }
            Assert.False(string.IsNullOrEmpty(message));
        }

        [Fact]
        public void ThresholdOrderWithinMinAndMax()
        {
            // The CPU setting with index 7; its registry key ends in CPU7HighMj.
            var set = MonitorSettingBuilder.Build(DeviceType.CPU, 7).ThresholdSet;
            // A warning-recover of 0 is accepted.
            Assert.Equal(0, set.SetThreshold(new long[] { 100, 97, 95, 0 }));
            Assert.Equal(new long[] { 100, 97, 95, 0 }, new[] { set.Upper.Fatal, set.Upper.FatalRecover, set.Upper.Warning, set.Upper.WarningRecover });
            // Equal fatal-recover and warning are refused, so the order must be strictly
            // descending. 101 exceeds the maximum, and three values or null are refused; none of
            // these refusals replaces the last good set.
            Assert.Equal(-1, set.SetThreshold(new long[] { 100, 97, 97, 92 }));
            Assert.Equal(-1, set.SetThreshold(new long[] { 101, 97, 95, 92 }));
            Assert.Equal(-1, set.SetThreshold(new long[] { 100, 97, 95 }));
            Assert.Equal(-1, set.SetThreshold(null));
            Assert.Equal(100, set.Upper.Fatal);
            // Persisted as a DWORD named Threshold.
            Assert.Equal(RegistryValueKind.DWord, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\TALBEZOAgent\Threshold\CPU7HighMj").GetValueKind("Threshold"));
        }
    }
}
