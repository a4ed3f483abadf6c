using System.Management.Instrumentation;

namespace TALBEZO.AS.Provider.GeneralInformation
{
    /// <summary>
    /// Base WMI class of the monitored devices (TALBEZO_Memory, TALBEZO_ReportSetting).
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_Device
    {
    }
}
