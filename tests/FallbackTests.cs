/*
 * Drives the service's hardware fallback check against invented SMBIOS tables. The constructor
 * rebuilds a folder of entries and points ESMSSWMI_ENTRIES at it. It also copies the native
 * library under the name esmsswmi.dll. StartLanneFen then runs one monitor pass and returns the
 * events logged during it. The tests check event IDs and insert values for processors and memory
 * devices reported as failed, and the error event raised when the library file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Text;
using TALBEZO.AS.Service.LanneFenService.ServiceMain;
using Xunit;

namespace Talbezo.Tests
{
    public class FallbackTests
    {
        private static readonly string Smbios = Path.Combine(TestEnv.Root, "smbios");
        private static readonly string Esmsswmi = Path.Combine(TestEnv.Bin, "esmsswmi.dll");

        public FallbackTests()
        {
            TestEnv.Init();
            // Entries from an earlier test are deleted first, so each test sees only the five
            // entries given below.
            if (Directory.Exists(Smbios)) Directory.Delete(Smbios, true);
            Environment.SetEnvironmentVariable("ESMSSWMI_ENTRIES", Smbios);
            File.Copy(Path.Combine(TestEnv.Bin, "libesmsswmi.so"), Esmsswmi, true);
            TestEnv.NoteInEvents("TALBEZOFallbackEvent.xml");
            Give("4-0", 0x1A, 0x18, 0x43);                    // populated, disabled by the BIOS
            Give("4-1", 0x1A, 0x18, 0x41);                    // populated, enabled
            Give("17-0", 0x17, 6, 0x10, 0x11, 2, "DIMM 1", "BANK 1"); // error handle 0x0010
            Give("17-1", 0x17, 6, 0xFE, 7, 0xFF);            // no error information
            Give("17-2", 0x17, 6, 0x11, 0xF, 2);              // error handle 0x0011, set 2, no locators
        }

        /// <summary>An SMBIOS entry in the kernel's layout: (offset, byte) pairs, then the strings.</summary>
        private static void Give(string name, byte length, params object[] data)
        {
            var raw = new byte[length];
            raw[0] = byte.Parse(name.Split('-')[0]);
            raw[1] = length;
            var pairs = data.OfType<int>().ToArray();
            // Pairs are read two at a time. For "17-0", the list [6, 0x10, 0x11, 2] sets raw[6] =
            // 0x10 and raw[0x11] = 2.
            for (int i = 0; i < pairs.Length; i += 2) raw[pairs[i]] = (byte)pairs[i + 1];
            var strings = Encoding.ASCII.GetBytes(string.Concat(data.OfType<string>().Select(s => s + "\0")) + "\0\0");
            Directory.CreateDirectory(Path.Combine(Smbios, name));
            File.WriteAllBytes(Path.Combine(Smbios, name, "raw"), raw.Concat(strings).ToArray());
        }

        /// <summary>LanneFen's first pass with StartFallback 1, as the service's monitor thread runs it.</summary>
        private static List<(string Source, uint Id, string[] Values)> StartLanneFen()
        {
            File.WriteAllText(Path.Combine(TestEnv.Bin, "LanneFen.xml"), "<LanneFen><StartFallback>1</StartFallback><Provider><Class><ClassName>" +
                nameof(LanneFenStoppedTarget) + "</ClassName><StartMethodName>Start</StartMethodName><StopMethodName>Stop</StopMethodName><MaxErrorCount>3</MaxErrorCount></Class></Provider></LanneFen>");
            InstrumentationManager.RegisterType(typeof(LanneFenStoppedTarget));
            // ServiceMonitor runs with ServiceStopFlag already set, and the events recorded while
            // it runs are returned.
            return TestEnv.EventsDuring(() => new LanneFenOperator(null) { ServiceStopFlag = true }.Monitor());
        }

        [Fact]
        public void FailedDevicesRaiseTheirEvents()
        {
            var events = StartLanneFen();
            // One processor event and two memory events are expected, in that order. The "17-1"
            // entry, whose bytes 6–7 read 0xFFFE, raises nothing.
            Assert.Equal(new uint[] { 0x80002398, 0x80002399, 0x80002399 }, events.ConvertAll(e => e.Id));
            Assert.All(events, e => Assert.Equal("LanneFenService", e.Source));
            Assert.Equal(new[] { "1" }, events[0].Values);
            // The second event carries "BANK 1", the string that byte 0x11 of "17-0" selects by
            // its index 2.
            Assert.Equal(new[] { "BANK 1", "1" }, events[1].Values);
            Assert.Equal(new[] { "2", "3" }, events[2].Values);
        }

        [Fact]
        public void MissingEsmsswmiFailsTheCheck()
        {
            // Removing the copied library makes the pass raise a single 0xC0002393 event and write
            // the reason to FallbackMonitor.log.
            File.Delete(Esmsswmi);
            Assert.Equal(new uint[] { 0xC0002393 }, StartLanneFen().ConvertAll(e => e.Id));
            Assert.True(TestEnv.Log("FallbackMonitor.log").Contains("esmsswmi.dll doesn't exist."));
        }
    }
}
