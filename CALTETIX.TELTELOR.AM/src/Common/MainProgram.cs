/*
 * Starts the process as a Windows service by handing one amwmiprvservice instance to
 * ServiceBase.Run, which blocks while the service runs.
 */
using System.Management.Instrumentation;
using System.ServiceProcess;

namespace CALTETIX.TELTELOR.AM.Common
{
    static class MainProgram
    {
        /// <summary>
        /// The entry point of the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new amwmiprvservice() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
