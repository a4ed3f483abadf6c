// Stand-in for WMI's provider host process: WMI runs a provider in one host process and hands every client's
// calls to it. Here the process that registers a provider's classes (InstrumentationManager.RegisterType), else the
// first live service process (run by mono-service) that uses a provider assembly, hosts it, and records its IPC
// channel in the file WmiStandIn.Hosts/<assembly> beside Mono's registry, read and written under a file lock that
// every process sees; other processes hand their calls to that process (.NET remoting), instances named by their key
// paths, and a client that finds no live host runs the provider itself. The application domains of one process all
// run the provider themselves, and the Win32 classes of this stand-in are computed in the calling process.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

namespace System.Management
{
    internal class Host : MarshalByRefObject
    {
        private static readonly string folder = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry", "WmiStandIn.Hosts");
        private static readonly string channel = "wmi-standin-" + Process.GetCurrentProcess().Id;
        private static readonly Dictionary<string, Host> hosts = new Dictionary<string, Host>();
        private static readonly bool service = Path.GetFileName(Environment.GetCommandLineArgs()[0]) == "mono-service.exe";
        private static bool serving;

        /// <summary>The host of the assembly's provider classes, or null when it is this process.</summary>
        internal static Host For(Assembly assembly)
        {
            if (assembly == typeof(Host).Assembly) return null;
            var name = assembly.GetName().Name;
            lock (hosts)
            {
                if (hosts.TryGetValue(name, out var known)) return known;
                using (Lock())
                {
                    Host host = null;
                    var other = Recorded(name);
                    if (other != null && other != channel)
                    {
                        try
                        {
                            host = (Host)Activator.GetObject(typeof(Host), "ipc://" + other + "/Host");
                            host.Ping();
                        }
                        catch (Exception)
                        {
                            host = null;
                        }
                    }
                    if (host == null && other != channel && !service) return null;
                    if (host == null) Serve(name);
                    return hosts[name] = host;
                }
            }
        }

        /// <summary>Makes this process the host of the assembly's provider (InstrumentationManager.RegisterType),
        /// or, when it leaves, drops its record.</summary>
        internal static void Register(Assembly assembly, bool hosting)
        {
            var name = assembly.GetName().Name;
            lock (hosts)
            using (Lock())
            {
                hosts.Remove(name);
                if (hosting) Serve(name);
                else if (Recorded(name) == channel) File.Delete(Path.Combine(folder, name));
            }
        }

        private static void Serve(string name)
        {
            if (!serving)
            {
                serving = true;
                try
                {
                    ChannelServices.RegisterChannel(new IpcChannel(channel), false);
                    RemotingServices.Marshal(new Host(), "Host");
                }
                catch (Exception e) when (e.GetBaseException() is InvalidOperationException)
                {
                    // Another application domain of this process serves the channel already.
                }
            }
            File.WriteAllText(Path.Combine(folder, name), channel);
        }

        private static string Recorded(string name)
        {
            var record = Path.Combine(folder, name);
            return File.Exists(record) ? File.ReadAllText(record) : null;
        }

        /// <summary>The lock on the records, seen by every process, held until it is disposed.</summary>
        private static FileStream Lock()
        {
            Directory.CreateDirectory(folder);
            var file = new FileStream(Path.Combine(folder, ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            while (true)
            {
                try
                {
                    file.Lock(0, 1);
                    return file;
                }
                catch (IOException)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>The result of a call made in the host, or the ManagementException it threw.</summary>
        internal static object Result(object[] result)
        {
            if (result[1] != null) throw new ManagementException((ManagementStatus)result[1], (string)result[2]);
            return result[0];
        }

        public override object InitializeLifetimeService() => null;

        public void Ping() { }

        public object[] Get(bool isClass, string path, string property) => Run(() => Open(isClass, path)[property]);

        public object[] Put(string path, Dictionary<string, object> changes) => Run(() =>
        {
            var obj = new ManagementObject(path);
            foreach (var change in changes) obj[change.Key] = change.Value;
            obj.Put();
            return null;
        });

        /// <summary>The method's result, followed by the arguments with the out parameters written back.</summary>
        public object[] Invoke(bool isClass, string path, string method, object[] args) => Run(() =>
            new[] { Open(isClass, path).InvokeMethod(method, args) }.Concat(args ?? new object[0]).ToArray());

        public object[] Instances(string className) => Run(() =>
            new ManagementClass(className).GetInstances().Cast<ManagementObject>().Select(KeyPath).ToArray());

        private static ManagementObject Open(bool isClass, string path) => isClass ? new ManagementClass(path) : new ManagementObject(path);

        private static object[] Run(Func<object> call)
        {
            try
            {
                return new[] { call(), null, null };
            }
            catch (ManagementException e)
            {
                return new object[] { null, e.ErrorCode, e.Message };
            }
        }

        /// <summary>"Class.Key=value,..." from the instance's keys, "Class=@" for a singleton.</summary>
        private static string KeyPath(ManagementObject obj)
        {
            var keys = obj.EntityType.GetProperties().Cast<MemberInfo>().Concat(obj.EntityType.GetFields())
                .Where(m => Attribute.IsDefined(m, typeof(ManagementKeyAttribute), true))
                .Select(m => (m.GetCustomAttribute<ManagementNameAttribute>(true)?.Name ?? m.Name) + "=" + Quote(obj[m.Name])).ToList();
            return obj.ClassName + (keys.Count == 0 ? "=@" : "." + string.Join(",", keys));
        }

        private static string Quote(object value) => value is string s
            ? "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""
            : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
