/*
 * Tests the sensor provider against a fake hardware-monitor folder and a seeded driver registry.
 * The constructor writes the sensor table and threshold keys once, points HWMON_DIR at files
 * holding readings, and registers every management entity type in the provider assembly. Tests
 * then enumerate sensor classes or call tasks on the SensorConfig singleton, rewriting reading
 * files to move sensors between states. Alerts are taken from the provider's event-log source
 * while the monitoring threads run. Seeded readings and settings persist across tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using Microsoft.Win32;
using TALBEZO.AS.Provider.WS;
using TALBEZO.AS.Service.LanneFenService.ServiceMain;
using Xunit;

namespace Talbezo.Tests
{
    public class SensorTests
    {
        /// <summary>
        /// HWMON_DIR points here; the readings live in its hwmon0 subfolder.
        /// </summary>
        private static readonly string Hwmon = Path.Combine(TestEnv.Root, "hwmon");
        /// <summary>
        /// Static because xUnit creates a new instance per test; only the first instance seeds.
        /// </summary>
        private static bool seeded;

        public SensorTests()
        {
            TestEnv.Init();
            if (seeded) return;
            seeded = true;
            // The driver's sensor description: temperature, voltage, two fans (the second for the not-fitted case), leak.
            Set("Sensors", "NumberOfTemp", 1, "TempOffset", 0, "NumberOfVolt", 1, "VoltOffset", 1,
                "NumberOfFan", 2, "FanOffset", 2, "NumberOfWater", 1, "WaterOffset", 4, "SleepTime", 100);
            Set(@"Sensors\Sensor00", "IoControlCode", unchecked((int)0x81063C40), "Location", "System Temperature", "PECIEnable", 0, "DeviceType", 0);
            Set(@"Sensors\Sensor01", "IoControlCode", unchecked((int)0x810C3D80), "Location", "CPU Core Voltage", "DeviceType", 1,
                "Multiplication", "1", "Addition", "0", "NominalLevel", "1200");
            // The second fan reads fan2_input, the file that SensorNotFittedIsDroppedForGood
            // deletes.
            Set(@"Sensors\Sensor02", "IoControlCode", unchecked((int)0x810C3E40), "Location", "CPU Fan", "DeviceType", 2, "Tuning", 1);
            Set(@"Sensors\Sensor03", "IoControlCode", unchecked((int)0x810C3E44), "Location", "Rear Fan", "DeviceType", 2, "Tuning", 1);
            Set(@"Sensors\Sensor04", "IoControlCode", unchecked((int)0x810D3FC0), "Location", "Leak Sensor", "DeviceType", 3);
            // Critical high 70 recovers at 65, non-critical high 60 at 55, critical low 0 at 5,
            // non-critical low 5 at 10, as the first test's expected string lists them.
            Set(@"TALBEZOAgent\Threshold\TempHighMjC0", "Threshold", 70, "LowWater", 65);
            Set(@"TALBEZOAgent\Threshold\TempHighMnC0", "Threshold", 60, "LowWater", 55);
            Set(@"TALBEZOAgent\Threshold\TempLowMjC0", "Threshold", 0, "HighWater", 5);
            Set(@"TALBEZOAgent\Threshold\TempLowMnC0", "Threshold", 5, "HighWater", 10);
            Environment.SetEnvironmentVariable("HWMON_DIR", Hwmon);
            // temp1_input 45000 is reported as 45, while voltages are used as written.
            Reading("temp1_input", 45000); Reading("in0_input", 1200); Reading("in0_max", 1300); Reading("in0_min", 1100);
            // fan1 has only a minimum file, and the tests expect its critical lower bound to read
            // -1.
            Reading("fan1_input", 2000); Reading("fan1_min", 500); Reading("fan2_input", 1500); Reading("leak1_alarm", 0);
            // Only types that declare ManagementEntity themselves (not inherited) are registered,
            // so the config and every sensor class are served.
            foreach (var type in typeof(TALBEZO_Sensor).Assembly.GetTypes().Where(t => Attribute.IsDefined(t, typeof(ManagementEntityAttribute), false)))
                InstrumentationManager.RegisterType(type);
        }

        private static void Set(string key, params object[] values)
        {
            // The key sits under the driver's services key, and CreateSubKey also opens an
            // existing one. Values come as name/value pairs, so their count must be even.
            using (var k = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\services\NECRAS\" + key))
                for (int i = 0; i < values.Length; i += 2) k.SetValue((string)values[i], values[i + 1]);
        }

        private static void Reading(string file, int value)
        {
            Directory.CreateDirectory(Path.Combine(Hwmon, "hwmon0"));
            // Rewriting a file changes what the next reading sees.
            File.WriteAllText(Path.Combine(Hwmon, "hwmon0", file), value + "\n");
        }

        /// <summary>
        /// Enumerates afresh on every call; the alert tests call it right after changing a file.
        /// </summary>
        private static ManagementObject[] Sensors(string className) =>
            new ManagementClass("root/TELTELOR/AS", className, null).GetInstances().Cast<ManagementObject>().ToArray();

        private static string Names(string className) => string.Join(",", Sensors(className).Select(o => o["Name"]));

        private static ManagementObject Sensor(string className, string name) => Sensors(className).Single(o => (string)o["Name"] == name);

        private static string Props(ManagementObject o, params string[] names) => string.Join(" ", names.Select(n => o[n]));

        private static ManagementObject Config() => new ManagementObject("root/TELTELOR/AS:TALBEZO_SensorConfig=@");

        private static uint Invoke(string method, params object[] args) => (uint)Config().InvokeMethod(method, args);

        /// <summary>Runs the action with the monitoring threads started, as LanneFen starts them.</summary>
        private static uint[] AlertsWhileMonitoring(Action action)
        {
            // Start must return 0, so no earlier test may leave the thread running; the stop is in
            // finally so a failing action cannot leave it on.
            Assert.Equal(0u, Invoke("StartMonitoringThread"));
            // Keeps only the provider's entries and returns their IDs in order.
            try { return TestEnv.EventsDuring(action).Where(e => e.Source == "TalbezoProviderWs").Select(e => e.Id).ToArray(); }
            finally { Invoke("StopMonitoringThread"); }
        }

        [Fact]
        public void SensorsEnumerateWithReadingStatusAndThresholds()
        {
            // 45000 becomes 45, and PECIEnable 0 shows as IsPECI False.
            Assert.Equal("45 OK 70 65 60 55 0 5 5 10 False", Props(Sensor("TALBEZO_TemperatureSensor", "System Temperature"), "CurrentReading", "Status",
                "UpperThresholdCritical", "UpperThresholdCriticalRecover", "UpperThresholdNonCritical", "UpperThresholdNonCriticalRecover",
                "LowerThresholdCritical", "LowerThresholdCriticalRecover", "LowerThresholdNonCritical", "LowerThresholdNonCriticalRecover", "IsPECI"));
            // The voltage thresholds come from in0_max and in0_min, and StandardValue from
            // NominalLevel.
            Assert.Equal("1200 OK 1300 1100 1200", Props(Sensor("TALBEZO_VoltageSensor", "CPU Core Voltage"),
                "CurrentReading", "Status", "UpperThresholdCritical", "LowerThresholdCritical", "StandardValue"));
            Assert.Equal("2000 OK 500 -1", Props(Sensor("TALBEZO_FanSensor", "CPU Fan"), "CurrentReading", "Status", "LowerThresholdNonCritical", "LowerThresholdCritical"));
            // The leak sensor reads -1 and OK while leak1_alarm is 0.
            Assert.Equal("-1 OK", Props(Sensor("TALBEZO_LiquidLeakageSensor", "Leak Sensor"), "CurrentReading", "Status"));
        }

        [Fact]
        public void SensorNotFittedIsDroppedForGood()
        {
            // Once fan2_input is missing the rear fan disappears, and it stays gone even after the
            // file comes back.
            Assert.Equal("CPU Fan,Rear Fan", Names("TALBEZO_FanSensor"));
            File.Delete(Path.Combine(Hwmon, "hwmon0", "fan2_input"));
            Assert.Equal("CPU Fan", Names("TALBEZO_FanSensor"));
            Reading("fan2_input", 1500);
            Assert.Equal("CPU Fan", Names("TALBEZO_FanSensor"));
        }

        [Fact]
        public void MonitoringSettingTurnsASensorOff()
        {
            // Index 1 is the voltage sensor; with monitoring off its reading is -1 and its status
            // Unknown.
            Assert.Equal(0u, Invoke("SetMonitoringSetting", 1, false));
            Assert.Equal("False -1 Unknown", Props(Sensor("TALBEZO_VoltageSensor", "CPU Core Voltage"), "Monitoring", "CurrentReading", "Status"));
            Assert.Equal(0u, Invoke("SetMonitoringSetting", 1, true));
            Assert.Equal(1200, Sensor("TALBEZO_VoltageSensor", "CPU Core Voltage")["CurrentReading"]);
            // An index with no sensor returns uint.MaxValue.
            Assert.Equal(uint.MaxValue, Invoke("SetMonitoringSetting", 99, false));
        }

        [Fact]
        public void ShutdownSettingOnlyForVoltageAndFanDevices()
        {
            Assert.Equal(0u, Invoke("SetShutdownSetting", 1, false));
            Assert.False((bool)Sensor("TALBEZO_VoltageSensor", "CPU Core Voltage")["Shutdown"]);
            Assert.Equal(0u, Invoke("SetShutdownSetting", 1, true));
            Assert.True((bool)Sensor("TALBEZO_VoltageSensor", "CPU Core Voltage")["Shutdown"]);
            // Index 0, the temperature sensor, is refused.
            Assert.Equal(uint.MaxValue, Invoke("SetShutdownSetting", 0, false));
        }

        [Fact]
        public void SamplingIntervalsAreStoredWithinOneToThreeThousandSixHundred()
        {
            // 3601 and 0 are refused without changing the stored 120 and 90.
            Assert.Equal(0u, Invoke("SetTemperatureInterval", (ushort)120));
            Assert.Equal(0u, Invoke("SetOtherInterval", (ushort)90));
            Assert.Equal(uint.MaxValue, Invoke("SetOtherInterval", (ushort)3601));
            Assert.Equal(uint.MaxValue, Invoke("SetTemperatureInterval", (ushort)0));
            Assert.Equal("120 90", Props(Config(), "TemperatureInterval", "OtherInterval"));
            // OtherInterval is persisted as SmiCycle in the agent key.
            Assert.Equal(90, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\TALBEZOAgent", "SmiCycle", null));
        }

        [Fact]
        public void LanneFenStartsAndStopsTheMonitoringThreads()
        {
            // Lists only the config singleton, with its thread tasks.
            File.WriteAllText(Path.Combine(TestEnv.Bin, "LanneFen.xml"), "<LanneFen><StartFallback>0</StartFallback><Provider><Class><ClassName>TALBEZO_SensorConfig</ClassName>" +
                "<StartMethodName>StartMonitoringThread</StartMethodName><StopMethodName>StopMonitoringThread</StopMethodName><MaxErrorCount>3</MaxErrorCount></Class></Provider></LanneFen>");
            var wmi = new WmiOperator(XmlUtil.AnalyzeLannefenXml().ClassList);
            wmi.StartAllClassThread(true);
            Assert.Equal(1u, Config()["ThreadRunning"]);
            // A second start while the thread is running returns uint.MaxValue.
            Assert.Equal(uint.MaxValue, Invoke("StartMonitoringThread"));
            wmi.StopAllClassThread();
            Assert.Equal(0u, Config()["ThreadRunning"]);
        }

        [Fact]
        public void LeakRaisesTheAlertOfItsTableRow()
        {
            // Setting the alarm to 1 gives one event and Critical status; clearing it gives a
            // single different event.
            Assert.Equal(new[] { 0xC00002BCu }, AlertsWhileMonitoring(() => { Reading("leak1_alarm", 1); Sensors("TALBEZO_LiquidLeakageSensor"); }));
            Assert.Equal("Critical", Sensor("TALBEZO_LiquidLeakageSensor", "Leak Sensor")["Status"]);
            Assert.Equal(new[] { 0x400002BDu }, AlertsWhileMonitoring(() => { Reading("leak1_alarm", 0); Sensors("TALBEZO_LiquidLeakageSensor"); }));
        }

        [Fact]
        public void AlertsStepOneStatusAtATime()
        {
            // Going from 45 to 75 passes both 60 and 70, yet two events are logged, one per status
            // step; dropping back to 45, below 65 and 55, also gives two.
            Assert.Equal(new[] { 0x80000190u, 0xC0000191u }, AlertsWhileMonitoring(() => { Reading("temp1_input", 75000); Sensors("TALBEZO_TemperatureSensor"); }));
            Assert.Equal(new[] { 0x80000192u, 0x40000193u }, AlertsWhileMonitoring(() => { Reading("temp1_input", 45000); Sensors("TALBEZO_TemperatureSensor"); }));
        }
    }
}
