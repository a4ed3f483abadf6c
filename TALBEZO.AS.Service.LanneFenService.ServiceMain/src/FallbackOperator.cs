/*
 * Runs a fallback monitor that lives in a separate assembly: the assembly is loaded by name at run
 * time, the named class is created through its parameterless constructor, and its method is
 * invoked without arguments. The result is true only when that call succeeds and returns 0. A
 * missing assembly, any other exception or a nonzero result is logged and gives false, which the
 * caller turns into an event.
 */
using TALBEZO.AS.Common.TraceLog;
using System;
using System.Globalization;
using System.Reflection;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    internal static class FallbackOperator
    {
        private const string fallBackAssemblyName = "TALBEZOFallbackMonitor";
        private const string className = "TALBEZO.AS.Service.LanneFenService.Fallback.FallbackMonitor";
        private const string methodName = "Monitoring";

        internal static bool StartMonitorFallback()
        {
            LogUtil.Logger.OutputLog(TraceLog.Trace, "start StartMonitorFallback.", Array.Empty<object>());

            // 設定XMLを読めなかった時のFallback処理
            try
            {
                var asm = Assembly.Load(fallBackAssemblyName);
                var machine_type = asm.GetType(className);
                // GetType and GetMethod give null when a name is not found; that fails in the
                // lines below and is caught by the general handler.
                var method_info = machine_type.GetMethod(methodName);

                object obj = Activator.CreateInstance(machine_type);
                var result = method_info.Invoke(obj, null);

                if (Convert.ToUInt32(result, CultureInfo.InvariantCulture) != 0)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Error, "fallbackdll returns false. result:{0}", result);
                    return false;
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                LogUtil.Logger.OutputLog(TraceLog.Error, "FileNotFoundException. {0}", ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.OutputLog(TraceLog.Error, "Exception. {0}\nStack:{1}", ex.Message, ex.StackTrace);
                return false;
            }

            LogUtil.Logger.OutputLog(TraceLog.Trace, "end StartMonitorFallback.", Array.Empty<object>());
            return true;
        }
    }
}
