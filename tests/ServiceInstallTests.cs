/*
 * Tests installation of the LanneFen service and of a provider's WMI classes, then a full install,
 * start and stop through installutil and ServiceController. Each step is checked where its effect
 * lands: the service registry key and event source, the WMI namespace, and the service's lock and
 * log files in the test folders. The installers get an empty state table for Install and null for
 * Uninstall.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using Microsoft.Win32;
using TALBEZO.AS.Service.LanneFenService.ServiceMain;
using Xunit;

namespace Talbezo.Tests
{
    public class ServiceInstallTests
    {
        private const string ServiceKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\LanneFenService";

        public ServiceInstallTests() { TestEnv.Init(); }

        [Fact]
        public void LanneFenInstallerInstallsAndUninstallsTheService()
        {
            var installer = new ProjectInstaller();
            // Expects a display name, automatic start, a description and an image path ending in
            // the service executable.
            installer.Install(new Hashtable());
            Assert.Equal("LanneFenService", Registry.GetValue(ServiceKey, "DisplayName", null));
            Assert.Equal((int)ServiceStartMode.Automatic, Registry.GetValue(ServiceKey, "Start", null));
            Assert.False(string.IsNullOrEmpty(Registry.GetValue(ServiceKey, "Description", null) as string));
            Assert.EndsWith("LanneFenService.exe", (string)Registry.GetValue(ServiceKey, "ImagePath", null));
            // The event source is registered in the System log.
            Assert.Equal("System", EventLog.LogNameFromSourceName("LanneFenService", "."));

            // Uninstall must remove both the service key and the event source.
            installer.Uninstall(null);
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\LanneFenService"));
            Assert.False(EventLog.SourceExists("LanneFenService"));
        }

        [Fact]
        public void ProviderInstallerRegistersAndUnregistersItsClasses()
        {
            var installer = new TALBEZO.AS.Provider.GeneralInformation.MyInstaller();
            var path = "root/TELTELOR/AS:TALBEZO_GeneralInformation=@";
            installer.Install(new Hashtable());
            // Only the type is checked, since the value comes from the registry.
            Assert.IsType<bool>(new ManagementObject(path)["InstalledServiceMode"]);

            installer.Uninstall(null);
            try
            {
                _ = new ManagementObject(path)["InstalledServiceMode"];
                Assert.Fail("still registered");
            }
            catch (ManagementException e)
            {
                // After uninstall, binding the singleton must fail with NotFound.
                Assert.Equal(ManagementStatus.NotFound, e.ErrorCode);
            }
        }

        [Fact]
        public void ServiceControllerStartsAndStopsTheInstalledService()
        {
            // Copies the shipped LanneFen.xml over whatever earlier tests wrote.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(TestEnv).Assembly.Location), "LanneFen.xml"), Path.Combine(TestEnv.Bin, "LanneFen.xml"), true);
            // Runs in bin so the relative executable name resolves there; output is read before
            // waiting, so a full pipe cannot block the child.
            var installutil = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe LanneFenService.exe") { WorkingDirectory = TestEnv.Bin, UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(installutil))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            var service = new ServiceController("LanneFenService");
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
            // The lock file holds the service's process id and is read while the service runs.
            var pid = File.ReadAllText(Path.Combine(TestEnv.Bin, "LanneFenService.lock")).Trim();
            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
            // The stop line must carry that id in brackets, tying it to this run.
            Assert.True(TestEnv.Log("LanneFen.log").Split('\n').Any(line => line.Contains("[" + pid + "]") && line.Contains("end OnStop")));
            // A new installer suffices for removing the service installed by installutil.
            new ProjectInstaller().Uninstall(null);

            try
            {
                // An unknown service name makes Status throw InvalidOperationException.
                _ = new ServiceController("NoSuchService").Status;
                Assert.Fail("unknown service has a status");
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
