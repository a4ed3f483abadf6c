using System;
using System.ComponentModel;
using System.Globalization;
using System.Management.Instrumentation;
using Microsoft.Win32;

namespace TALBEZO.AS.Provider.GeneralInformation
{
    /// <summary>
    /// Agent-wide information (WMI singleton TALBEZO_GeneralInformation=@).
    /// </summary>
    [ManagementEntity(Singleton = true)]
    public class TALBEZO_GeneralInformation
    {
        private const string agentKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\TALBEZOAgent";

        [ManagementBind]
        public static TALBEZO_GeneralInformation Bind()
        {
            return new TALBEZO_GeneralInformation();
        }

        /// <summary>
        /// True when the agent is installed in service mode (the installer's InstalledServiceMode value).
        /// </summary>
        [ManagementProbe]
        public bool InstalledServiceMode
        {
            get { return Convert.ToInt32(Registry.GetValue(agentKeyName, "InstalledServiceMode", 0) ?? 0, CultureInfo.InvariantCulture) != 0; }
        }
    }

    /// <summary>
    /// Lets the installer register this assembly's WMI management classes.
    /// </summary>
    [RunInstaller(true)]
    public class MyInstaller : DefaultManagementInstaller
    {
    }
}
