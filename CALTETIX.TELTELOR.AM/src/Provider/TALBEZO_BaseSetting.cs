/*
 * Reads method kinds and method names from subkeys under the BaseSetting registry key and exposes
 * them as two static management tasks. getAllMethKindNames keeps only the subkeys whose names
 * match an entry of AMCommVar.METHOD_KINDS. getAllMethNamesByKind checks the requested kind, then
 * reads each method subkey's values and keeps a method only if it passes a product filter. That
 * filter compares the SecretReport bit mask against a mask built by getInstPP from the install
 * markers it finds. Name matching everywhere goes through upperStr, so it ignores case and
 * surrounding spaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Instrumentation;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Provider
{
    /// <summary>
    /// Exposed as a management entity, but it holds no instance state: both tasks are static and
    /// every call reads the registry again.
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_BaseSetting
    {
        /// <summary>
        /// Single-bit flags, so getInstPP can combine them with OR and CheckMethodInAGorMG can test
        /// each one separately against a method's SecretReport value.
        /// </summary>
        private static UInt32 SECRET_AGENT = 0x00000001;   //     Agent PP
        private static UInt32 SECRET_MANAGER = 0x00000002; //     Manager PP
        private static UInt32 SECRET_CLIENT = 0x80000000;  //     Client Manager PP
        private static UInt32 SECRET_UXSM_MG = 0x20000000; //     UXSM MG PP
        private static UInt32 SECRET_DMI = 0x40000000;     //     DMI PP
        /// <summary>
        /// Evaluates to 4; a method whose SecretReport has this bit set is left out of
        /// getAllMethNamesByKind's result whatever products are installed.
        /// </summary>
        private static UInt32 SECRET_BASESETTING = 0x00000001 << 2;   //     BaseSetting Provider

        /// <summary>
        /// Every one of these values must be present and non-null in a method's subkey, or that
        /// method is skipped.
        /// </summary>
        private static string[] ALL_PROPERTIES =
            new string[] {
                    "Enabled",
                    "BaseConfigure",
                    "AddressConfigure",
                    "SecretReport",
                    "Comment",
                    "BitmapPath",
                    "BaseDialogDLLName",
                    "BaseDialogFunc",
                    "AddressDialogDLLName",
                    "AddressDialogFunc",
                    "ReportDLLName",
                    "ReportFunc",
                    "PreLoad",
                    "Resource",
                    "DisplayName",
                    "AddressPressInfo",
                    "CheckEnabledConfigure",
                    "CheckEnabledDllName",
                    "CheckEnabledFunc",
                    "CheckScheduleConfigure",
                    "CheckScheduleDllName",
                    "CheckScheduleFunc"
                };

        /// <summary>
        /// Returns SC_NG only when the subkeys can't be read or there are none; if subkeys exist
        /// but none match a known kind, it returns SC_OK with an empty array and a count of 0.
        /// </summary>
        [ManagementTask]
        public static UInt32 getAllMethKindNames(out UInt32 methKindCount, out string[] methkindNames,out string errorMessage)
        {
            UInt32 result = Result.SC_OK;
            methkindNames = new string[0];
            methKindCount = 0;
            errorMessage  = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethKindNames:\tAccessed Start");
            string regPath = AMCommVar.AMRegKeyRoot + @"\BaseSetting";

            string[] methodKindNames;
            bool ret = AMCommFun.getSubKeyNames(regPath, out methodKindNames, out methKindCount);
            // A count of zero is treated as failure even when the read itself succeeded.
            if (ret && methKindCount > 0)
            {
                List<string> tmpMethodKindNames = new List<string>();

                /* method kind */
                foreach (string methodKindName in methodKindNames)
                {
                    foreach (string methodKind in AMCommVar.METHOD_KINDS)
                    {
                        // The match ignores case and surrounding spaces, so a subkey named "agent
                        // " would match a kind "AGENT".
                        if (0 == upperStr(methodKindName).CompareTo(upperStr(methodKind)))
                        {
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethKindNames:\tvalid method kind is:" + methodKindName);

                            tmpMethodKindNames.Add(methodKindName);
                            // Stops after the first match, so each subkey is added at most once
                            // even if METHOD_KINDS holds duplicates.
                            break;
                        }
                    }
                }

                methkindNames = tmpMethodKindNames.ToArray();
                // Overwrites the raw subkey count from getSubKeyNames, so the caller gets the
                // number of kept names rather than the number read.
                methKindCount = (UInt32)(methkindNames.Length);
            }
            else
            {
                errorMessage = AMCommVar.ERR_METHOD_KINDS_GET;
                result = Result.SC_NG;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethKindNames:\tAccessed End");
            return result;
        }

        /// <summary>
        /// Validates the kind, then filters its method subkeys by name, by required properties and
        /// by SecretReport. If any SecretReport fails to parse, it returns SC_NG and an empty
        /// array, even if earlier names had already passed.
        /// </summary>
        [ManagementTask]
        public static UInt32 getAllMethNamesByKind(
                                                    string methKindName, 
                                                    out UInt32 methNameCount, 
                                                    out string[] methNames,
                                                    out string errorMessage)
        {
            methNameCount = 0;
            methNames = new string[0];
            errorMessage = Result.ERROR_SUCCESS;
            Int32 nSecret;
            bool ret, isValidMethodKind, create, exist;
            object oRet;
            string keyName, regSubKey;
            string[] methodNames;
            List<string> tmpMethodNames;
            Hashtable ht = new Hashtable();

            tmpMethodNames = new List<string>();
            create = true;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethNamesByKind:\tAccessed Start...");

            // Checked before upperStr is called, because upperStr would throw on null.
            if (null == methKindName || 0 == methKindName.Length)
            {
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }

            isValidMethodKind = false;
            foreach (string methodKind in AMCommVar.METHOD_KINDS)
            {
                if (0 == upperStr(methKindName).CompareTo(upperStr(methodKind)))
                {
                    isValidMethodKind = true;
                    break;
                }
            }

            if (false == isValidMethodKind)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethNamesByKind:\tParameter List:\tmethKindName:" + methKindName);

                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }

            // Computed once per call and reused for every method, so the install markers are read
            // only once.
            UInt32 instPP = getInstPP();

            regSubKey = AMCommVar.AMRegKeyRoot + @"\BaseSetting\" + methKindName;
            ret = AMCommFun.getSubKeyNames(regSubKey, out methodNames, out methNameCount);
           
            // On this path methNameCount keeps the raw count from getSubKeyNames, not 0.
            if (false == ret || methNameCount <= 0)
            {
                errorMessage = AMCommVar.ERR_METHOD_NAMES_GET;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethNamesByKind:\tParameter List:\tamRegSubKey:" + regSubKey + "\tmethNameCount:" + methNameCount);
                return Result.SC_NG;
            }
            /* method */
            foreach (string methodName in methodNames)
            {
                foreach (string methodNameVar in AMCommVar.METHOD_NAMES)
                {
                    if (0 == upperStr(methodName).CompareTo(upperStr(methodNameVar)))
                    {
                        keyName = regSubKey + @"\" + methodName;
                        create = true;
                        ht.Clear();

                        // Lookups below use upper-cased property names, so a match depends on the
                        // table's keys being stored upper-cased.
                        ret = AMCommFun.getAllValues(keyName, out ht);
                        if (false == ret)
                        {
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethNamesByKind:\tthe method of [" + methodName + "] get properties failed.");
                            // This break only leaves the inner METHOD_NAMES loop, so a method
                            // whose values can't be read is skipped and the outer loop goes on.
                            break;
                        }

                        foreach (string property in ALL_PROPERTIES)
                        {
                            // A key that is present but holds null counts the same as a missing
                            // key.
                            if (!ht.ContainsKey(upperStr(property)) || (ht.ContainsKey(upperStr(property)) && null == ht[upperStr(property)]))
                            {
                                create = false;
                                break;
                            }
                        }

                        if (false == create)
                        {
                            break;
                        }

                        oRet = ht[upperStr("SecretReport")];
                        // The value is parsed as Int32 from its string form; text that isn't a
                        // number, or that doesn't fit in Int32, ends the whole call.
                        if (false == Int32.TryParse(oRet.ToString(), out nSecret))
                        {
                            errorMessage = AMCommVar.ERR_INNER;
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethNamesByKind:\tParameter List:\tMethName = " + methodName);
                            return Result.SC_NG;
                        }

                        exist = CheckMethodInAGorMG(nSecret, instPP);
                        // Example: with only the agent marker found, instPP is 1. A SecretReport
                        // of 2 has bit 1 clear, so the check passes, and 2 & 4 is 0, so the name
                        // is kept. A SecretReport of 5 has bit 1 set, so the check fails.
                        if (true == exist && (0 == (nSecret & SECRET_BASESETTING)))
                        {
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethNamesByKind:\tvalid method name is:" + methodName);
                            tmpMethodNames.Add(methodName);
                        }

                        // After a name matches, the inner loop ends whether or not the method was
                        // kept, so each subkey is processed at most once.
                        break;
                    }
                }
            }

            methNames = tmpMethodNames.ToArray();
            // Replaces the raw subkey count, so it equals the number of names that passed every
            // filter.
            methNameCount = (UInt32)(methNames.Length);

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_BaseSetting).ToString() + "#getAllMethNamesByKind:\tAccessed End...");
            return Result.SC_OK;
        }

        private static bool CheckExistAgent()
        {
            return (AMCommFun.CheckExistProduct(AMCommVar.AMRegValSAInstStat));
        }

        /// <summary>
        /// Sets the manager flag if any one of these six install markers is found.
        /// </summary>
        private static bool CheckExistManager()
        {
            bool bSMInstStatExist, 
                bNetvisorInstStatExist, 
                bClientMInstStatExist,
                bSSInstStatExist,
                bSSViewerInstStatExist,
                bUXSMInstStatExist;

            bSMInstStatExist = AMCommFun.CheckExistProduct(AMCommVar.AMRegValSMInstStat);
            bNetvisorInstStatExist = AMCommFun.CheckExistProduct("InstNetvisor");
            bClientMInstStatExist = AMCommFun.CheckExistProduct("InstClientM");
            bSSInstStatExist = AMCommFun.CheckExistProduct("InstSS");
            bSSViewerInstStatExist = AMCommFun.CheckExistProduct("InstSSViewer");
            bUXSMInstStatExist = AMCommFun.CheckExistProduct("InstUXSM_GUI");

            if (bSMInstStatExist || 
                bNetvisorInstStatExist || 
                bClientMInstStatExist ||
                bSSInstStatExist ||
                bSSViewerInstStatExist ||
                bUXSMInstStatExist) 
            { 
                return true; 
            }
            return false;
        }

        private static bool CheckExistClientManager()
        {
            return (AMCommFun.CheckExistProduct("InstClient"));
        }

        private static bool CheckExistUXSM_MG()
        {
            return (AMCommFun.CheckExistProduct("InstUXSM_MG"));
        }

        /// <summary>
        /// Builds the mask from four checks: agent, manager, client manager and UXSM MG. SECRET_DMI
        /// is never set here.
        /// </summary>
        private static UInt32 getInstPP()
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_BaseSetting).ToString() + "#getInstPP:\tAccessed Start...");
            // Example: if only the agent and client manager markers exist, the mask is 0x00000001
            // | 0x80000000 = 0x80000001.
            bool bAGInstStatExist, bSMInstStatExist, bCLInstStatExist, bUXSM_MGInstStatExist;

            UInt32 dwInstPP = 0;

            bAGInstStatExist = CheckExistAgent();
            bSMInstStatExist = CheckExistManager();
            bCLInstStatExist = CheckExistClientManager();
            bUXSM_MGInstStatExist = CheckExistUXSM_MG();

            if (bAGInstStatExist) { dwInstPP |= SECRET_AGENT; }
            if (bSMInstStatExist) { dwInstPP |= SECRET_MANAGER; }
            if (bCLInstStatExist) { dwInstPP |= SECRET_CLIENT; }
            if (bUXSM_MGInstStatExist) { dwInstPP |= SECRET_UXSM_MG;}
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_BaseSetting).ToString() + "#getInstPP:\tAccessed End...");
            return dwInstPP;
        }

        /// <summary>
        /// Returns true as soon as one flag is set in instPP and clear in instSecret. It returns
        /// false when no installed product's flag is clear in the method's mask, including when
        /// instPP is 0.
        /// </summary>
        private static bool CheckMethodInAGorMG(int instSecret, UInt32 instPP)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_BaseSetting).ToString() + "#CheckMethodInAGorMG:\tAccessed Strart...");
            if (0 != (instPP & SECRET_AGENT) && 0 == (instSecret & SECRET_AGENT)) { return true; }
            if (0 != (instPP & SECRET_MANAGER) && 0 == (instSecret & SECRET_MANAGER)) { return true; }
            if (0 != (instPP & SECRET_CLIENT) && 0 == (instSecret & SECRET_CLIENT)) { return true; }
            if (0 != (instPP & SECRET_DMI) && 0 == (instSecret & SECRET_DMI)) { return true; }
            if (0 != (instPP & SECRET_UXSM_MG) && 0 == (instSecret & SECRET_UXSM_MG)) { return true; }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_BaseSetting).ToString() + "#CheckMethodInAGorMG:\tAccessed End...");
            return false;
        }

        private static string upperStr(string strToUpper)
        {
            // Uses the current culture's upper-casing; a null argument throws, so callers check
            // for null or pass registry names first.
            return strToUpper.Trim().ToUpper();
        }
    }
}
