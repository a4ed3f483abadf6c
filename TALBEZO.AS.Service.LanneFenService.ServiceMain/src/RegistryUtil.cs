/*
 * Reads one named value from the service's fixed registry key under HKEY_LOCAL_MACHINE. It returns
 * the caller's default whenever the name is empty, the read fails with an I/O or security error,
 * or nothing comes back. The returned object keeps the registry's own type, so callers convert it,
 * for example with Convert.ToInt32.
 */
using TALBEZO.AS.Common.TraceLog;
using Microsoft.Win32;
using System;
using System.IO;
using System.Security;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    internal static class RegistryUtil
    {
        private const string CommonRegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\TALBEZOAgent\LanneFenService";

        internal static object GetLanneFenRegValue(string valueName, object defaultValue)
        {
            LogUtil.Logger.OutputLog(TraceLog.Trace, "start GetLanneFenRegValue.", Array.Empty<object>());
            if (string.IsNullOrEmpty(valueName))
            {
                LogUtil.Logger.OutputLog(TraceLog.Error, "value name is null or empty.", Array.Empty<object>());
                return defaultValue;
            }

            object value;
            try
            {
                LogUtil.Logger.OutputLog(TraceLog.Debug, "Get registry {0}.", valueName);
                // Registry.GetValue returns null when the key itself does not exist and returns
                // the default when only the value is missing, so both cases end up as
                // defaultValue.
                value = Registry.GetValue(CommonRegPath, valueName, defaultValue);
            }
            catch (IOException ex)
            {
                LogUtil.Logger.OutputLog(TraceLog.Error, "IOException! ValueName:{0} Message:{1}", valueName, ex.Message);
                return defaultValue;
            }
            catch (SecurityException ex)
            {
                LogUtil.Logger.OutputLog(TraceLog.Error, "SecurityException! ValueName:{0} Message:{1}", valueName, ex.Message);
                return defaultValue;
            }

            if (value == null)
            {
                LogUtil.Logger.OutputLog(TraceLog.Error, "regValue is null. ValueName:{0}", valueName);
                return defaultValue;
            }

            LogUtil.Logger.OutputLog(TraceLog.Trace, "end GetLanneFenRegValue. ValueName:{0} Value{1}", valueName, value);
            return value;
        }
    }
}
