#define CPU
#define MEMORY

using System;
using System.Security.Permissions;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    /// <summary>
    ///　Main class for monitoring fallback
    /// </summary>
    [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
    public class FallbackMonitor
    {
        /// <summary>
        /// CPU fallback failure
        /// </summary>
        private const uint FALLBACKCPU_FAILED = 0x01;

        /// <summary>
        /// Main memory fallback failure
        /// </summary>
        private const uint FALLBACKMEMORY_FAILED = 0x02;

        /// <summary>
        /// Monitor fallback
        /// </summary>
        /// <returns>Monitoring result</returns>
        public UInt32 Monitoring()
        {
            UInt32 ret = 0;

            CpuFallback cpuFallObj = null;
            MemoryFallback memFallObj = null;

            Logs.LogInstance.OutputLog(TraceLog.Debug, "Fallback Monitoring start");
            try
            {
#if CPU
                cpuFallObj = new CpuFallback();
                if (!cpuFallObj.CheckFallback())
                {
                    Logs.LogInstance.OutputLog(TraceLog.Error, "I failed in CPU fallback watch processing.");
                    ret |= FALLBACKCPU_FAILED;
                }
                else
                {
                    Logs.LogInstance.OutputLog(TraceLog.Debug, "I succeeded in CPU fallback watch processing.");
                }
#endif
#if MEMORY
                memFallObj = new MemoryFallback();
                if (!memFallObj.CheckFallback())
                {
                    Logs.LogInstance.OutputLog(TraceLog.Error, "I failed in memory fallback watch processing.");
                    ret |= FALLBACKMEMORY_FAILED;
                }
                else
                {
                    Logs.LogInstance.OutputLog(TraceLog.Debug, "I succeeded in memory fallback watch processing.");
                }
#endif
            }
            catch
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "Exception!");
                throw;
            }
            finally
            {
                cpuFallObj = null;
                memFallObj = null;
                Logs.LogInstance.OutputLog(TraceLog.Debug, "Fallback Monitoring end RETURN=[{0}]", ret);
            }

            return ret;
        }
    }
}
