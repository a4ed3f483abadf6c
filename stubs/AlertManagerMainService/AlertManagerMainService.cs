// Stand-in for AlertManagerMainService, the main service of the Alert Manager (another product): it does
// nothing but run until it is stopped, so that AMRPTSet can stop and start it through the service
// control manager.
using System.ServiceProcess;

namespace AlertManagerMainService
{
    internal class MainService : ServiceBase
    {
        private static void Main()
        {
            Run(new MainService { ServiceName = "AlertManagerMainService" });
        }
    }
}
