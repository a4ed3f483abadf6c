/*
 * Exposes one setting, Enabled, through WMI: one static task reads it and one writes it, at the
 * registry location named by TriggerConst.MSTeamsBaseSetting. Both tasks trace the call and match
 * the name against Enabled without regard to case. They use AMCommFun's registry helpers and
 * reject any other name with ERROR_INVALID_PROPERTY. Each returns Result.SC_OK or Result.SC_NG
 * with the matching text in errorMessage, and runs GC.Collect just before it returns.
 */
using System;
using System.Management.Instrumentation;
using Microsoft.Win32;
using System.ServiceProcess;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Provider
{
    /// <summary>
    /// Marked as a WMI entity; both methods are static tasks, so the class keeps no state of its
    /// own between calls.
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_MethodForTrigger_MSTeams
    {
        /// <summary>
        /// nvmgmt.getPropertyByName
        /// </summary>
        /// <param name="propertyName">[IN]Property Name</param>
        /// <param name="propertyValue">[OUT]Property Value</param>
        /// <param name="errorMessage">[OUT]Error message</param>
        /// <returns>
        /// 0 : succeed
        /// 1 : fail
        /// </returns>
        [ManagementTask]
        public static uint getPropertyByName(string propertyName, out string propertyValue, out string errorMessage)
        {
            bool result = false;
            object tmp = null;
            object defValue = null;

            //コールした旨をトレースログに書き出す
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#getPropertyByName: " + "propertyName = " + propertyName);

            // Out parameters must be set before any return, so the value starts empty and stays
            // empty on every failure path. errorMessage starts as the inner-error text until a
            // path sets its own.
            propertyValue = String.Empty;
            errorMessage = ErrorMessage.GetErrorMessage("ERROR_INNER");
            // A name that is null, empty or only whitespace, such as "  ", fails before any
            // registry access. Trim is only used for this test, so the untrimmed name is what is
            // matched below and "Enabled " is refused as unknown.
            if (propertyName == null || propertyName.Trim().Length == 0)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#getPropertyByName: " + errorMessage + "propertyName is null or space.");
                GC.Collect();
                return Result.SC_NG;
            }
            // The third argument true makes the comparison ignore case, so "enabled" or "ENABLED"
            // read the same value.
            if (String.Compare(propertyName, "Enabled", true) == 0)
            {
                // The string "0" is handed to getRegData as the default value for Enabled.
                defValue = "0";
                result = AMCommFun.getRegData(TriggerConst.MSTeamsBaseSetting, propertyName, defValue, out tmp);
                if (!result)
                {
                    errorMessage = ErrorMessage.GetErrorMessage("ERR_PROPERTY_GET");
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#getPropertyByName: " + errorMessage);
                    GC.Collect();
                    return Result.SC_NG;
                }
                // The value comes back as an object and is returned through ToString; errorMessage
                // is switched to the success text only after a read that succeeded.
                propertyValue = tmp.ToString();
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_SUCCESS");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#getPropertyByName " + "propertyValue = " + propertyValue);
            }
            else
            {
                // Any name other than Enabled is refused; the log line names both the property and
                // this class.
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR
                           , typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#getPropertyByName: " + errorMessage
                           + propertyName + ExpMGConst.ERROR_NOT_METHOD_PROPERTY + typeof(TALBEZO_MethodForTrigger_MSTeams).ToString());
                GC.Collect();
                return Result.SC_NG;
            }

            GC.Collect();
            return Result.SC_OK;
        }

        /// <summary>
        /// nvmgmt.setPropertyByName
        /// </summary>
        /// <param name="propertyName">[IN]Property Name</param>
        /// <param name="propertyValue">[IN]Property Value</param>
        /// <param name="errorMessage">[OUT]Error message</param>
        /// <returns>
        /// 0 : succeed
        /// 1 : fail
        /// </returns>
        [ManagementTask]
        public static uint setPropertyByName(string propertyName, string propertyValue, out string errorMessage)
        {
            bool result = false;
            string tmp = string.Empty;

            // Preset so that errorMessage is assigned before any exit; each exit below replaces it
            // with its own text.
            errorMessage = ErrorMessage.GetErrorMessage("ERROR_INNER");

            //コールした旨をトレースログに書き出す
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#setPropertyByName: " + "propertyName = " + propertyName + "\tpropertyValue = " + propertyValue);
            if (propertyName == null || propertyName.Trim().Length == 0)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#setPropertyByName: " + errorMessage + "propertyName is null or space.");
                GC.Collect();
                return Result.SC_NG;
            }
            // A null value is refused before the name is matched, so it fails this way even for a
            // name that would later be refused as unknown.
            if (propertyValue == null)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#setPropertyByName: " + errorMessage + "propertyValue is null.");
                GC.Collect();
                return Result.SC_NG;
            }
            if (String.Compare(propertyName, "Enabled", true) == 0)
            {
                // Only the exact strings "0" and "1" are accepted; "true", "01" or "1 " are
                // refused before anything is written.
                if (!(propertyValue.Equals("0") || propertyValue.Equals("1")))
                {
                    errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#setPropertyByName: " + errorMessage + tmp);
                    GC.Collect();
                    return Result.SC_NG;
                }

                // The checked string is passed with RegistryValueKind.DWord as the kind of value
                // to write.
                result = AMCommFun.setRegData(TriggerConst.MSTeamsBaseSetting, propertyName, propertyValue, RegistryValueKind.DWord);
                if (!result)
                {
                    // A failed write gets its own message, ERR_PROPERTY_SET, which is distinct
                    // from the refusal of a bad name or value.
                    errorMessage = ErrorMessage.GetErrorMessage("ERR_PROPERTY_SET");
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#setPropertyByName: " + errorMessage + tmp);
                    GC.Collect();
                    return Result.SC_NG;
                }
            }
            else
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR
                           , typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#setPropertyByName: " + errorMessage
                           + propertyName + ExpMGConst.ERROR_NOT_METHOD_PROPERTY + typeof(TALBEZO_MethodForTrigger_MSTeams).ToString());
                GC.Collect();
                return Result.SC_NG;
            }

            //メソッドの終了をトレースログに出力
            errorMessage = ErrorMessage.GetErrorMessage("ERROR_SUCCESS");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_MSTeams).ToString() + "#setPropertyByName succeed. ");
            GC.Collect();
            return Result.SC_OK;
        }
    }
}
