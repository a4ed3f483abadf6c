/*
 * Runs the process as a Windows service hosting one LanneFenServiceClass instance.
 */
using System.ServiceProcess;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    static class LanneFenMain
    {
        static void Main()
        {
            // Blocks until the service stops.
            ServiceBase.Run(new ServiceBase[]
            {
                new LanneFenServiceClass()
            });
        }
    }
}
