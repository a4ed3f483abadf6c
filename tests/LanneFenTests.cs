/*
 * Tests the LanneFen settings reader and the WMI operator that starts monitored classes. Each test
 * writes LanneFen.xml into the bin folder, parses it with XmlUtil.AnalyzeLannefenXml and hands the
 * parsed class list to WmiOperator. LanneFenStoppedTarget is a registered WMI singleton whose
 * ThreadRunning probe always reads 0 and whose Start task only counts its calls. This lets the
 * restart loop be watched without a real monitor thread. The tests expect the operator to remove
 * unknown classes from the shared list and to flag a class invalid once its error limit is
 * reached.
 */
using System.IO;
using System.Management.Instrumentation;
using TALBEZO.AS.Service.LanneFenService.ServiceMain;
using Xunit;

namespace Talbezo.Tests
{
    /// <summary>A monitored class whose thread never runs, so every recheck counts as a failure.</summary>
    [ManagementEntity(Singleton = true)]
    public class LanneFenStoppedTarget
    {
        /// <summary>
        /// Static because every Bind returns a new object, so only a shared counter sees all Start
        /// calls; tests reset it before counting.
        /// </summary>
        public static int Starts;

        [ManagementBind]
        public static LanneFenStoppedTarget Bind() => new LanneFenStoppedTarget();

        /// <summary>
        /// Always 0, so every recheck by the operator finds the thread stopped.
        /// </summary>
        [ManagementProbe]
        public uint ThreadRunning => 0;

        /// <summary>
        /// Returns 0 as success and does nothing but bump the counter.
        /// </summary>
        [ManagementTask]
        public uint Start() { Starts++; return 0; }

        [ManagementTask]
        public uint Stop() => 0;
    }

    public class LanneFenTests
    {
        /// <summary>
        /// Init sets up only on its first call, so all tests share one bin folder, registry and
        /// event log.
        /// </summary>
        public LanneFenTests() { TestEnv.Init(); }

        /// <summary>
        /// Overwrites the single LanneFen.xml that AnalyzeLannefenXml reads, replacing the previous
        /// test's settings; the fallback element defaults to 0.
        /// </summary>
        private static XmlSettings Parse(string classes, string fallback = "<StartFallback>0</StartFallback>")
        {
            File.WriteAllText(Path.Combine(TestEnv.Bin, "LanneFen.xml"), "<LanneFen>" + fallback + "<Provider>" + classes + "</Provider></LanneFen>");
            return XmlUtil.AnalyzeLannefenXml();
        }

        /// <summary>
        /// Builds one complete class entry; max is text so that a non-numeric count can be tried.
        /// </summary>
        private static string Class(string name, string max = "3") =>
            $"<Class><ClassName>{name}</ClassName><StartMethodName>Start</StartMethodName><StopMethodName>Stop</StopMethodName><MaxErrorCount>{max}</MaxErrorCount></Class>";

        [Fact]
        public void SettingsParse()
        {
            // A comment between entries must be skipped, not read as a class.
            var good = Parse(Class("A") + "<!-- note -->" + Class("B"), "<StartFallback>1</StartFallback>");
            Assert.True(good.IsValid);
            Assert.True(good.IsCallFallback);
            Assert.Equal(new[] { "A", "B" }, good.ClassList.ConvertAll(c => c.ClassName));

            // An entry without StopMethodName is dropped while the file stays valid, and
            // StartFallback 0 gives a false fallback flag.
            var missing = Parse(Class("A") + "<Class><ClassName>B</ClassName><StartMethodName>Start</StartMethodName><MaxErrorCount>3</MaxErrorCount></Class>");
            Assert.True(missing.IsValid);
            Assert.False(missing.IsCallFallback);
            Assert.Equal(new[] { "A" }, missing.ClassList.ConvertAll(c => c.ClassName));

            // A non-numeric MaxErrorCount makes the whole file invalid.
            Assert.False(Parse(Class("A", "three")).IsValid);
        }

        [Fact]
        public void UnknownClassIsDropped()
        {
            // The operator changes this list in place, so the same list object is checked after
            // the start.
            var settings = Parse(Class("TALBEZO_NoSuchClass") + Class(nameof(LanneFenStoppedTarget)));
            InstrumentationManager.RegisterType(typeof(LanneFenStoppedTarget));
            new WmiOperator(settings.ClassList).StartAllClassThread(true);
            Assert.Equal(new[] { nameof(LanneFenStoppedTarget) }, settings.ClassList.ConvertAll(c => c.ClassName));
        }

        [Fact]
        public void StoppedThreadIsRestartedUntilMaxErrorCount()
        {
            // With MaxErrorCount 2, one initial start and three rechecks, the test expects only
            // two Start calls and two events, so restarts stop at the limit.
            var settings = Parse(Class(nameof(LanneFenStoppedTarget), "2"));
            InstrumentationManager.RegisterType(typeof(LanneFenStoppedTarget));
            var wmi = new WmiOperator(settings.ClassList);
            // Reset because Starts is static and the previous test may already have started this
            // class.
            LanneFenStoppedTarget.Starts = 0;
            var events = TestEnv.EventsDuring(() =>
            {
                wmi.StartAllClassThread(true);
                wmi.StartAllClassThread(false);
                wmi.StartAllClassThread(false);
                wmi.StartAllClassThread(false);
            });
            Assert.Equal(2, LanneFenStoppedTarget.Starts);
            // The IDs must arrive in this order, each naming the class as its only insertion
            // string.
            Assert.Equal(new uint[] { 0x80002391, 0xC0002392 }, events.ConvertAll(e => e.Id));
            Assert.All(events, e => Assert.Equal(new[] { nameof(LanneFenStoppedTarget) }, e.Values));
            // The entry stays in the list but is flagged invalid.
            Assert.False(settings.ClassList[0].IsValid);
        }
    }
}
