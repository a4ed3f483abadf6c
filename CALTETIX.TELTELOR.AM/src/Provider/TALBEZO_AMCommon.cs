using System;
using System.Collections.Generic;
using System.Management;
using System.Management.Instrumentation;
using CALTETIX.TELTELOR.AM.Common;
using CALTETIX.TELTELOR.AM.Definition;
using Microsoft.Win32;


namespace CALTETIX.TELTELOR.AM.Provider
{
    /// <summary>
    /// ManagementEntity marks the class for the WMI provider extensions in
    /// System.Management.Instrumentation, and each ManagementTask method is published as a WMI
    /// method whose out parameters become its returned values.
    /// </summary>
    [ManagementEntity()]
    public class TALBEZO_AMCommon
    {
        [ManagementTask()]
        public static UInt32 getVersion(out string version, out string errorMessage)
        {
            UInt32 result = Result.SC_OK;
            version = "";
            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMCommon).ToString() + "#getVersion:\tAccessed Start...");

            object versiondata;
            object lpDefault = "";
            // AMVer is read first, and an empty AMVer is treated as unset, so the CurrentVersion
            // value below is used instead.
            bool bret = AMCommFun.getRegData(AMCommVar.AMRegKeyRoot, "AMVer", lpDefault, out versiondata);
            if (bret)
            {
                string temp = versiondata.ToString();
                if (temp.Equals(""))
                {
                    // On this fallback, versiondata now holds CurrentVersion, so that is what ends
                    // up in version; if it is empty too, the method still returns SC_OK with an
                    // empty version.
                    bret = AMCommFun.getRegData(AMCommVar.AMRegKeyRoot, "CurrentVersion", lpDefault, out versiondata);
                    if (!bret)
                    {
                        errorMessage = AMCommVar.ERR_AMVER_GET;
                        result = Result.SC_NG;
                    }
                }
            }
            else
            {
                errorMessage = AMCommVar.ERR_AMVER_GET;
                result = Result.SC_NG;
            }

            // Every failing branch sets result to SC_NG, so versiondata is only read here after a
            // successful registry read.
            if (result == Result.SC_OK)
            {
                version = versiondata.ToString();
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMCommon).ToString() + "#getVersion:\tAccessed End...");
            return result;
        }

        [ManagementTask()]
        public static UInt32 getCopyright(out string copyright, out string errorMessage)
        {
            errorMessage = Result.ERROR_SUCCESS;
            copyright = "";

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMCommon).ToString() + "#getCopyright:\tAccessed Start...");

            object info;
            object lpDefault = "";
            bool bret = AMCommFun.getRegData(AMCommVar.AMRegKeyRoot, "CopyRight", lpDefault, out info);
            if (bret)
            {
                copyright = info.ToString();
            }
            else
            {
                errorMessage = AMCommVar.ERR_COPYRIGHT_GET;
                return Result.SC_NG;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMCommon).ToString() + "#getCopyright:\tAccessed End...");
            return Result.SC_OK;
        }

        [ManagementTask()]
        public static UInt32 getInstProducts(out UInt32 instProducts, out string errorMessage)
        {
            RegistryKey baseKey = Registry.LocalMachine;
            RegistryKey key = null;

            UInt32 resultDword = 0;
            instProducts = 0;
            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMCommon).ToString() + "#getInstProducts:\tAccessed Start...");

            try
            {
                // If the subkey is missing, OpenSubKey gives null and the first GetValue throws,
                // which the catch turns into SC_NG with ERR_PRODUCTS_GET.
                key = baseKey.OpenSubKey(AMCommVar.AMRegKeyRoot);

                // Each value defaults to 0 when absent and is parsed from its string form, so a
                // non-numeric value fails the whole call. The six values fill bits 0 to 5 in this
                // order; for example, SA=1 and AM=1 with the rest 0 give 1 | (1 << 2) = 5.
                resultDword = UInt32.Parse(key.GetValue(AMCommVar.AMRegValSAInstStat, 0).ToString());
                instProducts |= resultDword;

                resultDword = UInt32.Parse(key.GetValue(AMCommVar.AMRegValSMInstStat, 0).ToString());
                instProducts |= (resultDword << 1);

                resultDword = UInt32.Parse(key.GetValue(AMCommVar.AMRegValAMInstStat, 0).ToString());
                instProducts |= (resultDword << 2);

                resultDword = UInt32.Parse(key.GetValue(AMCommVar.AMRegValExpInstStat, 0).ToString());
                instProducts |= (resultDword << 3);

                resultDword = UInt32.Parse(key.GetValue(AMCommVar.AMRegValExpMGInstStat, 0).ToString());
                instProducts |= (resultDword << 4);

                resultDword = UInt32.Parse(key.GetValue(AMCommVar.AMRegValExpHTInstStat, 0).ToString());
                instProducts |= (resultDword << 5);
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.ERROR, typeof(TALBEZO_AMCommon).ToString() + "#getInstProducts:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
                errorMessage = AMCommVar.ERR_PRODUCTS_GET;
                return Result.SC_NG;
            }
            finally
            {
                // Closes the subkey on both success and failure; key is still null if OpenSubKey
                // threw or found nothing.
                if (key != null)
                {
                    key.Close();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(TALBEZO_AMCommon).ToString() + "#getInstProducts:\tParameter List:\tinstProducts:" + instProducts);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMCommon).ToString() + "#getInstProducts:\tAccessed End...");
            return Result.SC_OK;
        }
    }
}
