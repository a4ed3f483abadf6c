// Stand-in for the service control manager behind System.ServiceProcess.ServiceController, which Mono
// does not implement: a service installed under SYSTEM\CurrentControlSet\Services\<name> runs as its
// ImagePath under mono-service (lock file <name>.lock beside it) and is stopped with SIGTERM.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public class ServiceController : IDisposable
    {
        private readonly string name;
        private bool stopping;

        public ServiceController(string name)
        {
            this.name = name;
        }

        private string ImagePath =>
            Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ServiceInstaller.ServicesKey + name, "ImagePath", null) as string
            ?? throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");

        private string LockFile => Path.Combine(Path.GetDirectoryName(ImagePath), name + ".lock");

        /// <summary>Live state: the process in the lock file runs, and is Running once it catches SIGTERM.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                string caught;
                try
                {
                    caught = File.ReadLines("/proc/" + File.ReadAllText(LockFile).Trim() + "/status").First(l => l.StartsWith("SigCgt:"));
                }
                catch (IOException)
                {
                    return ServiceControllerStatus.Stopped;
                }
                if (stopping) return ServiceControllerStatus.StopPending;
                return (ulong.Parse(caught.Substring(7).Trim(), NumberStyles.HexNumber) & 1UL << (SIGTERM - 1)) != 0
                    ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
            }
        }

        /// <summary>
        /// Does nothing in this stub, since Status is read afresh on every get; the .NET class
        /// caches Status until Refresh is called.
        /// </summary>
        public void Refresh() { }

        public void Start()
        {
            stopping = false;
            var image = ImagePath;
            var startInfo = new Diagnostics.ProcessStartInfo("mono-service", $"-l:{LockFile} -d:{Path.GetDirectoryName(image)} {image}") { UseShellExecute = false };
            using (var launcher = Diagnostics.Process.Start(startInfo)) launcher.WaitForExit();
        }

        public void Stop()
        {
            if (Status != ServiceControllerStatus.Running) throw new InvalidOperationException("Cannot stop " + name + " service on computer '.'.");
            stopping = true;
            kill(int.Parse(File.ReadAllText(LockFile).Trim(), CultureInfo.InvariantCulture), SIGTERM);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Time out has expired and the operation has not been completed.");
                // This stub polls every 100 ms and re-reads Status on each pass, while the .NET
                // class sleeps 250 ms between checks.
                Thread.Sleep(100);
            }
        }

        public void Close() { }

        public void Dispose() { }

        private const int SIGTERM = 15;

        [DllImport("libc")]
        private static extern int kill(int pid, int sig);
    }
}
