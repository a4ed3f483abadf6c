using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talbezo.Tests
{
    /// <summary>
    /// Lays out a fresh %TalbezoDir% (bin\ with the shipped files, log\) and, unless the run gives them,
    /// a registry and an event-log folder of its own, once per test run.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "talbezo-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string Bin = Path.Combine(Root, "bin");
        private static bool ready;

        public static void Init()
        {
            if (ready) return;
            ready = true;
            var from = Path.GetDirectoryName(typeof(TestEnv).Assembly.Location);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Bin, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to, true);
            }
            Directory.CreateDirectory(Path.Combine(Root, "log"));
            Environment.SetEnvironmentVariable("TalbezoDir", Root);
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
        }

        /// <summary>Puts an operator's comment at the top of each event of a shipped alert table, as an edited table has.</summary>
        public static void NoteInEvents(string table)
        {
            var path = Path.Combine(Bin, table);
            File.WriteAllText(path, File.ReadAllText(path).Replace("<Event>\n", "<Event><!-- note -->\n"));
        }

        /// <summary>The event-log entries written so far: (source, event ID, insertion strings).</summary>
        public static List<(string Source, uint Id, string[] Values)> Events()
        {
            if (!EventLog.Exists("Application")) return new List<(string, uint, string[])>();
            using (var log = new EventLog("Application"))
            {
                return log.Entries.Cast<EventLogEntry>().Select(e => (e.Source, (uint)e.InstanceId, e.ReplacementStrings)).ToList();
            }
        }

        /// <summary>The entries written while the action ran.</summary>
        public static List<(string Source, uint Id, string[] Values)> EventsDuring(Action action)
        {
            int before = Events().Count;
            action();
            return Events().Skip(before).ToList();
        }

        /// <summary>Runs a WMI client script with csharp in bin\ (another process), with the environment of this run or,
        /// given a folder, that folder's own %TalbezoDir%, registry and event log; returns what the script printed.</summary>
        public static string Client(string code, string references = "", string dir = null)
        {
            var script = Path.Combine(dir ?? Root, "client.cs");
            File.WriteAllText(script, "using System.Management;\n" + code);
            var start = new ProcessStartInfo("csharp", "-r:Wmi.dll " + references + script) { WorkingDirectory = Bin, UseShellExecute = false, RedirectStandardOutput = true };
            if (dir != null)
            {
                start.EnvironmentVariables["TalbezoDir"] = dir;
                start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
                start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "eventlog");
            }
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }

        public static string Log(string name)
        {
            var path = Path.Combine(Root, "log", name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }
}
