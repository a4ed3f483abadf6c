// Stand-in for the service control manager's side of System.ServiceProcess.ServiceInstaller and
// ServiceProcessInstaller, which Mono does not implement: installing a service writes its key
// SYSTEM\CurrentControlSet\Services\<name> and its event source; uninstalling removes both.
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    /// <summary>
    /// Account, Username and Password are only stored here and nothing reads them, whereas the .NET
    /// class makes the installed service run under that account.
    /// </summary>
    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ServiceInstaller : Installer
    {
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        private readonly EventSourceInstaller eventSource = new EventSourceInstaller { Log = "Application" };
        private string serviceName;

        public ServiceInstaller()
        {
            Installers.Add(eventSource);
        }

        public string ServiceName
        {
            get => serviceName;
            set => serviceName = eventSource.Source = value;
        }

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public ServiceStartMode StartType { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ServicesKey + ServiceName))
            {
                key.SetValue("DisplayName", DisplayName ?? ServiceName);
                key.SetValue("Start", (int)StartType, RegistryValueKind.DWord);
                key.SetValue("ImagePath", typeof(ServiceInstaller).Assembly.Location);
                if (Description != null) key.SetValue("Description", Description);
            }
            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Registry.LocalMachine.DeleteSubKeyTree(ServicesKey + ServiceName, false);
        }

        /// <summary>The service's event source (Mono's EventLogInstaller does not install).</summary>
        private class EventSourceInstaller : EventLogInstaller
        {
            public override void Install(IDictionary stateSaver)
            {
                if (EventLog.SourceExists(Source)) EventLog.DeleteEventSource(Source);
                EventLog.CreateEventSource(Source, Log);
            }

            public override void Uninstall(IDictionary savedState)
            {
                if (EventLog.SourceExists(Source)) EventLog.DeleteEventSource(Source);
            }
        }
    }
}
