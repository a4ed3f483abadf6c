/*
 * Registers the service to run as LocalSystem with automatic start. After the service installer
 * has run, it calls the SC tool twice: first to change the start type to delayed-auto, then to set
 * restart-on-failure actions. The constructor creates both installers and attaches their
 * AfterInstall handlers through InitializeComponent, but only the service installer's handler does
 * any work. The delay step is skipped only when the setup file, located through a registry install
 * path, says so. A failure in either SC call is logged and does not stop the install.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management.Instrumentation;
using System.Diagnostics;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX
{
    /// <summary>
    /// RunInstaller(true) lets installer tools find this class and run the two installers it adds.
    /// </summary>
    [RunInstaller(true)]
    public class AMServiceInstaller : DefaultManagementInstaller
    {
        private System.ComponentModel.IContainer components;

        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;
        public AMServiceInstaller()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the service exists in the service database, which SC needs in order to
        /// configure it by name. The start delay is set before the failure actions.
        /// </summary>
        private void serviceInstaller_AfterInstall(object sender,
        InstallEventArgs e)
        {
            // set service delay for boot
            SetServiceStartDelay();
            
            // execute service failure action.
            SetServiceFailurAction();
        }

        private void serviceProcessInstaller_AfterInstall(object sender,
        InstallEventArgs e)
        {
        }
        
        /// <summary>
        /// Delay is the default. It is turned off only when the registry lookup succeeds, the INI
        /// read returns SC_OK and the value is exactly "0". A missing entry reads as the "1"
        /// default and keeps the delay.
        /// </summary>
        private static void SetServiceStartDelay()
        {
            IniFileAccessor iniAccessor = null;

            object valueInstallPath = null;
            string servicePath;
            string strStartDelay;
            bool bStartDelay = true;
            // SC requires the space after "start=" for the option to be parsed.
            string strSCCommand = "config AlertManagerWMIService start= delayed-auto";
            uint ret;
            int exitCode = 0;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, "SetServiceStartDelay start...");

            // get install path
            bool bSucceeded = AMCommFun.getRegData(AMCommVar.AMRegKeyRoot, "PathName", "", out valueInstallPath);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, "getRegData result: " + bSucceeded);

            if (bSucceeded)
            {
                // generate service.dat path
                servicePath = valueInstallPath.ToString() + "\\setup\\SERVICE.DAT";
                Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, "ServiceDatPath: " + servicePath);

                // read data from ini file
                iniAccessor = new IniFileAccessor(servicePath);
                ret = iniAccessor.getValue("AlertManagerWMIService", "StartDelay", "1", out strStartDelay);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, "strStartDelay: " + strStartDelay);


                if ((ret == Result.SC_OK) && (string.Compare(strStartDelay, "0") == 0))
                {
                    bStartDelay = false;
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, "bStartDelay: " + bStartDelay);

            if (!bStartDelay)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, "It doesn't startDelay.");
                return;
            }
            
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, "set service startdelay");
            Process process = new Process();
            process.StartInfo.FileName = "SC";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.Arguments = strSCCommand;
            try
            {
                process.Start();
                process.WaitForExit();
                // exitCode keeps its initial 0 if Start or WaitForExit throws, so a logged result
                // of 0 alone does not show that SC ran or succeeded.
                exitCode = process.ExitCode;
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, "SetServiceStartDelay failed: " + e);
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, "SetServiceStartDelay result " + exitCode);
        }

        private static void SetServiceFailurAction()
        {
            // In SC failure syntax, reset= is in seconds (900 is 15 minutes) and each action/delay
            // pair uses milliseconds. So the first two failures each restart the service after 60
            // seconds, and the third slot is left empty.
            string strSCCommand = "failure AlertManagerWMIService reset= 900 actions= restart/60000/restart/60000//";
            int exitCode = 0;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, "SetServiceFailurAction start...");

            Process process = new Process();
            process.StartInfo.FileName = "SC";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.Arguments = strSCCommand;
            try
            {
                process.Start();
                process.WaitForExit();
                // As in SetServiceStartDelay, a thrown exception leaves exitCode at 0.
                exitCode = process.ExitCode;
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, "set service failure action failed: " + e);
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, "SetServiceFailurAction result " + exitCode);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// LocalSystem with no user name or password means no credentials are requested. StartType
        /// Automatic is the value SC later changes to delayed-auto. The process installer is added
        /// before the service installer.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();

            // serviceProcessInstaller
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;

            // seviceProcesInstalier
            this.serviceProcessInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceProcessInstaller_AfterInstall);

            // serviceInstaller
            serviceInstaller.DisplayName = "Alert Manager WMI Service";
            serviceInstaller.ServiceName = "AlertManagerWMIService";
            serviceInstaller.StartType = ServiceStartMode.Automatic;


            // serviceInstalier
            this.serviceInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller_AfterInstall);
            this.Installers.AddRange(new System.Configuration.Install.Installer[2] {
				serviceProcessInstaller,
				serviceInstaller});
        }
    }
}
