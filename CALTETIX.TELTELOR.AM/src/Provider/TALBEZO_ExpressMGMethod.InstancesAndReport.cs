/*
 * Serves the ExpressReport(MG) report method to WMI as one shared instance and keeps its
 * method-specific properties in the REG_MG_SETTING registry key, while common properties go to
 * TALBEZO_ReportMethod. Bind and enumeration return the instance only when the product's install
 * state is found, and the property tasks refuse with ERROR_MG_NOT_INSTALL otherwise. Reads merge
 * the base class's properties with this method's table of defaults and registry values, and writes
 * pass checkSetProperty and are saved inside enterMutex and releaseMutex. report turns a
 * name/value list into an EXPMG_SETTING_DATA for mail, modem or HTTPS and passes it to
 * ExpMGSendReport; the helpers record test and open results, the heartbeat date and the stored
 * mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Instrumentation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Provider
{
    /// <summary>
    /// The ExpressReport(MG) report method: its settings under REG_MG_SETTING and the reports it sends.
    /// </summary>
    [ManagementEntity]
    public partial class TALBEZO_ExpressMGMethod : TALBEZO_ReportMethod
    {
        /// <summary>
        /// selMethod (reportTest, getMethodMode) is the position of the MDMode letter: 0 mail, 1 modem, 2 HTTPS.
        /// </summary>
        private static readonly string METHOD_MODES = "MDH";

        /// <summary>
        /// The product's ExpressReport sender. It sends one report and returns false with the reason in
        /// infoState.MessageErr when it fails.
        /// </summary>
        [DllImport("ExpMGRpt.dll", CharSet = CharSet.Ansi)]
        private static extern bool ExpMGSendReport(ref EXPMG_SETTING_DATA settingData, ref INFOSTATE infoState);

        /// <summary>
        /// Reads a server's keyed opening file; 0 and 3 mean success.
        /// </summary>
        [DllImport("ExpMGRpt.dll", CharSet = CharSet.Ansi)]
        private static extern uint ManagerReadKeyFD(string openFilePath, string userSystemCode);

        /// <summary>
        /// The shown code constructs it only in getExpMGInstance; initPropTable runs here, before
        /// any task can use the instance.
        /// </summary>
        protected TALBEZO_ExpressMGMethod() : base(ExpMGConst.METHOD_KIND, ExpMGConst.METHOD_NAME)
        {
            initPropTable();
        }

        [ManagementBind]
        public static TALBEZO_ExpressMGMethod getExpMGMethodInstance([ManagementName("name")] string strName)
        {
            // The name comparison ignores case; any other name, or a product that is not
            // installed, gives WMI no instance (null).
            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat) || string.Compare(strName, ExpMGConst.METHOD_NAME, true) != 0)
            {
                return null;
            }
            return getExpMGInstance(strName);
        }

        [ManagementEnumerator]
        public static IEnumerable getExpMGMethodInstances()
        {
            // Yields one instance when the product is installed and none otherwise.
            if (AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                yield return getExpMGInstance(ExpMGConst.METHOD_NAME);
            }
        }

        private static TALBEZO_ExpressMGMethod getExpMGInstance(string name)
        {
            // The lock keeps two concurrent first calls from creating two instances; every later
            // call gets the same object, and the name argument plays no part.
            lock (theLock)
            {
                if (instance == null)
                {
                    instance = new TALBEZO_ExpressMGMethod();
                }
            }
            return instance;
        }

        [ManagementTask]
        public override uint getPropertyByName(string propertyName, out string propertyValue, out string errorMessage)
        {
            // Assigned first so the out parameter is set on every return path, including the
            // not-installed one.
            propertyValue = string.Empty;
            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                return Result.SC_NG;
            }
            // Null, and any trimmed name this method does not own, goes to the base class
            // unchanged.
            if (propertyName == null || !isExpMGProperty(propertyName.Trim()))
            {
                return base.getPropertyByName(propertyName, out propertyValue, out errorMessage);
            }

            string name = propertyName.Trim();
            string realName;
            object defValue;
            object regValue;
            // The WMI name maps to its registry value name, and the default is passed to
            // getRegData for an absent value; parsePropObjVal then turns the stored object into
            // the returned string.
            getRealPropertyName(name, out realName);
            getPropertyDefVal(name, out defValue);
            // Set before the reads so that either failing read returns this message.
            errorMessage = ExpMGConst.ERROR_GET_PROPERTY;
            if (!AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING, realName, defValue, out regValue)
                || !parsePropObjVal(name, defValue, regValue, out propertyValue))
            {
                return Result.SC_NG;
            }
            errorMessage = Result.ERROR_SUCCESS;
            return Result.SC_OK;
        }

        [ManagementTask]
        public override uint getAllProperties(out uint propertyCount, out string[] propertyNames, out string[] propertyValues, out string errorMessage)
        {
            propertyCount = 0;
            propertyNames = new string[0];
            propertyValues = new string[0];
            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                return Result.SC_NG;
            }

            uint count;
            string[] names;
            string[] values;
            Hashtable regValues;
            // The base properties come first in the result, and a base error message is passed
            // through unchanged.
            if (base.getAllProperties(out count, out names, out values, out errorMessage) != Result.SC_OK)
            {
                return Result.SC_NG;
            }
            errorMessage = ExpMGConst.ERROR_GET_PROPERTY;
            // All values of the key are read at once and looked up below by upper-cased real name,
            // so a value missing from the key is looked up as null and parsePropObjVal gets the
            // default alongside it.
            if (!AMCommFun.getAllValues(ExpMGConst.REG_MG_SETTING, out regValues))
            {
                return Result.SC_NG;
            }

            LinkedList<string> nameList = new LinkedList<string>(names);
            LinkedList<string> valueList = new LinkedList<string>(values);
            foreach (DictionaryEntry entry in propertyTable)
            {
                string name = entry.Key.ToString();
                string realName;
                string value;
                object defValue = ((ExpMGPropertyInfo)entry.Value).getDefValue();
                // A name the base already returned is skipped, so the base's value is kept and no
                // name appears twice.
                if (isListContains(nameList, name))
                {
                    continue;
                }
                getRealPropertyName(name, out realName);
                // One unparsable value fails the whole call with ERROR_GET_PROPERTY, leaving the
                // empty output arrays and a count of 0.
                if (!parsePropObjVal(name, defValue, regValues[realName.ToUpper()], out value))
                {
                    return Result.SC_NG;
                }
                nameList.AddLast(name);
                valueList.AddLast(value);
            }

            propertyNames = new string[nameList.Count];
            propertyValues = new string[valueList.Count];
            nameList.CopyTo(propertyNames, 0);
            valueList.CopyTo(propertyValues, 0);
            // The count equals the length of both arrays, since every appended name has a value
            // appended with it.
            propertyCount = (uint)propertyNames.Length;
            errorMessage = Result.ERROR_SUCCESS;
            return Result.SC_OK;
        }

        [ManagementTask]
        public override uint setPropertyByName(string propertyName, string propertyValue, out string errorMessage)
        {
            // Validation comes first, so a missing product or a bad name or value never reaches
            // the registry or the base.
            if (!checkSetProperty(propertyName, propertyValue, out errorMessage))
            {
                return Result.SC_NG;
            }
            // Common settable names are delegated to the base without taking the mutex here.
            foreach (string name in AMCommVar.COMMN_SETABLE_PROPERTY_NAMES)
            {
                if (string.Compare(propertyName.Trim(), name, true) == 0)
                {
                    return base.setPropertyByName(propertyName, propertyValue, out errorMessage);
                }
            }

            int mutexno;
            uint retValue = Result.SC_NG;
            // The registry write happens only inside the mutex section; if entering fails,
            // errorMessage keeps what enterMutex reported and SC_NG is returned.
            if (enterMutex("setPropertyByName", out mutexno, out errorMessage))
            {
                errorMessage = ExpMGConst.ERROR_SET_PROPERTY;
                if (savePropertyValueToReg(propertyName.Trim(), propertyValue))
                {
                    errorMessage = Result.ERROR_SUCCESS;
                    retValue = Result.SC_OK;
                }
            }
            releaseMutex("setPropertyByName", mutexno);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#setPropertyByName "
                + propertyName + " result = " + retValue);
            return retValue;
        }

        [ManagementTask]
        public override uint setProperties(uint propertyCount, string[] propertyNames, string[] propertyValues, out string errorMessage)
        {
            // propertyCount must be non-zero and match both array lengths; for example, a count of
            // 2 with two names and one value is rejected with ERROR_INVALID_PARAMETER.
            if (propertyNames == null || propertyValues == null || propertyCount == 0
                || propertyNames.Length != propertyCount || propertyValues.Length != propertyCount)
            {
                errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }
            // Every pair is checked before any is saved.
            for (int i = 0; i < propertyCount; i++)
            {
                if (!checkSetProperty(propertyNames[i], propertyValues[i], out errorMessage))
                {
                    return Result.SC_NG;
                }
            }
            errorMessage = Result.ERROR_SUCCESS;
            // Saving stops at the first pair setPropertyByName rejects and returns its message;
            // each pair passes checkSetProperty again inside that call.
            for (int i = 0; i < propertyCount; i++)
            {
                if (setPropertyByName(propertyNames[i], propertyValues[i], out errorMessage) != Result.SC_OK)
                {
                    return Result.SC_NG;
                }
            }
            return Result.SC_OK;
        }

        /// <summary>
        /// Checks a name and value to be set; of the common properties only Enabled is settable.
        /// </summary>
        private bool checkSetProperty(string propertyName, string propertyValue, out string errorMessage)
        {
            // Each check assigns its message before testing, so the first failing check decides
            // what the caller sees.
            errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                return false;
            }
            errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
            if (propertyName == null || propertyName.Trim().Length == 0 || propertyValue == null)
            {
                return false;
            }
            string name = propertyName.Trim();
            foreach (string common in AMCommVar.COMMN_SETABLE_PROPERTY_NAMES)
            {
                if (string.Compare(name, common, true) == 0)
                {
                    // A common property takes only "0" or "1" after trimming, so " 1 " passes and
                    // "true" fails.
                    return propertyValue.Trim() == "0" || propertyValue.Trim() == "1";
                }
            }
            errorMessage = name + ExpMGConst.ERROR_NOT_METHOD_PROPERTY + ExpMGConst.METHOD_NAME;
            // The remaining order is: owned by this method, then writable, then a valid value for
            // that property.
            if (!isExpMGProperty(name))
            {
                return false;
            }
            errorMessage = name + ExpMGConst.ERROR_SET_READONLY;
            if (!isExpMGWritablProp(name))
            {
                return false;
            }
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + name + ")";
            return checkPropertyValue(name, propertyValue);
        }

        /// <summary>
        /// Builds the setting data from the properties for the selected method and hands it to the sender.
        /// </summary>
        private static uint report(string userSystemCode, string ipAddress, TestStatus status, uint selMethod, uint destNo,
            uint propertyCount, string[] propertyNames, string[] propertyValues, out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#report status = " + status
                + " selMethod = " + selMethod + " destNo = " + destNo);

            // Keys are upper-cased so lookups ignore the caller's casing; a later duplicate name
            // overwrites an earlier one, and entries with a null name are dropped.
            Hashtable propTable = new Hashtable();
            for (int i = 0; i < propertyCount; i++)
            {
                if (propertyNames[i] != null)
                {
                    propTable[propertyNames[i].ToUpper()] = propertyValues[i];
                }
            }

            // The builders copy into the byte arrays, so each is allocated at its SizeConst.
            object boxed = new EXPMG_SETTING_DATA();
            // The struct is boxed before reflection because FieldInfo.SetValue on an unboxed
            // struct would change only a copy; each field with a MarshalAs attribute gets a
            // zero-filled array of its SizeConst length.
            foreach (FieldInfo field in typeof(EXPMG_SETTING_DATA).GetFields())
            {
                MarshalAsAttribute marshal = (MarshalAsAttribute)Attribute.GetCustomAttribute(field, typeof(MarshalAsAttribute));
                if (marshal != null)
                {
                    field.SetValue(boxed, new byte[marshal.SizeConst]);
                }
            }
            // Unboxing copies the filled struct back out, with the arrays carried by reference.
            EXPMG_SETTING_DATA settingData = (EXPMG_SETTING_DATA)boxed;

            bool built;
            // selMethod follows METHOD_MODES: 0 mail, 1 modem, 2 HTTPS; destNo only reaches the
            // modem and HTTPS builders, and any other value fails with ERROR_INVALIDE_METHOD.
            switch (selMethod)
            {
                case 0:
                    built = constructMData(propTable, ref settingData, out errorMessage);
                    break;
                case 1:
                    built = constructDData(destNo, propTable, ref settingData, out errorMessage);
                    break;
                case 2:
                    built = constructHData(destNo, propTable, ref settingData, out errorMessage);
                    break;
                default:
                    errorMessage = ExpMGConst.ERROR_INVALIDE_METHOD;
                    return Result.SC_NG;
            }
            // A builder that fails has already set errorMessage itself.
            if (!built)
            {
                return Result.SC_NG;
            }

            // These three options are checked only when present; an absent one is left to the
            // defaults below.
            string[] names = { ExpMGConst.PROPERTY_FILTERING, ExpMGConst.PROPERTY_SUPPRESS_TIME, ExpMGConst.PROPERTY_RAS };
            foreach (string name in names)
            {
                object value = propTable[name.ToUpper()];
                if (value != null && !checkPropertyValue(name, value.ToString()))
                {
                    errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + name + ")";
                    return Result.SC_NG;
                }
            }
            // TryParse on a missing value yields 0, so an absent filtering method or suppress time
            // is sent as 0.
            UInt32.TryParse((string)propTable[ExpMGConst.PROPERTY_FILTERING.ToUpper()], out settingData.FilteringMethod);
            UInt32.TryParse((string)propTable[ExpMGConst.PROPERTY_SUPPRESS_TIME.ToUpper()], out settingData.SuppressTime);
            // RAS defaults to "OFF" and is upper-cased, so "on" is sent as "ON"; the strings are
            // encoded in the system ANSI code page, and the unused bytes of each array stay zero.
            Encoding.Default.GetBytes(((string)propTable[ExpMGConst.PROPERTY_RAS.ToUpper()] ?? "OFF").ToUpper()).CopyTo(settingData.szRas, 0);
            Encoding.Default.GetBytes(userSystemCode).CopyTo(settingData.szUserSystemCode, 0);
            Encoding.Default.GetBytes(ipAddress).CopyTo(settingData.szIPAddr, 0);
            settingData.dwStatus = status;

            // The 1024-byte buffer receives the sender's failure text.
            INFOSTATE infoState = new INFOSTATE();
            infoState.MessageErr = new byte[1024];
            string[] errors = { ExpMGConst.ERROR_INNER, ExpMGConst.ERROR_TEST_REPORT, ExpMGConst.ERROR_OPEN_REPORT, ExpMGConst.ERROR_STOP_REPORT };
            // The numeric value of status picks the failure prefix from this four-entry array, so
            // it must lie in 0 to 3; this message is also what a caught exception leaves behind.
            errorMessage = errors[(int)status];
            try
            {
                if (!ExpMGSendReport(ref settingData, ref infoState))
                {
                    // The native text is appended after a space, with its trailing NUL padding
                    // removed.
                    errorMessage += " " + Encoding.Default.GetString(infoState.MessageErr).TrimEnd('\0');
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#report: " + errorMessage);
                    return Result.SC_NG;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a missing ExpMGRpt.dll, are caught so the WMI call returns
                // SC_NG instead of throwing.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#report: error occored " + ex.Message);
                return Result.SC_NG;
            }
            errorMessage = Result.ERROR_SUCCESS;
            return Result.SC_OK;
        }

        /// <summary>
        /// Stores a report result: the test in EXPIpU.INI [Common] Test, an open or stop as the open status in
        /// the open-info file's [userSystemCode] Setting.
        /// </summary>
        /// <param name="resultText">ERROR_SUCCESS, or the file that could not be written</param>
        private static bool saveReportResult(string userSystemCode, TestStatus status, bool result, out string resultText)
        {
            string openDir;
            getExpMGOpenDir(out openDir);
            uint ret;
            // A test report writes a version entry and then the Test flag "1" or "0"; the flag is
            // written only if the version write succeeded.
            if (status == TestStatus.TESTREPORT)
            {
                resultText = openDir + ExpMGConst.IP_SERVER_FILE_NAME;
                IniFileAccessor ini = new IniFileAccessor(resultText);
                ret = ini.setValue(ExpMGConst.COMMON_SECTION, ExpMGConst.VERSION_ENTRY, ExpMGConst.VERSION_ENTRY_VALUE);
                if (ret == Result.SC_OK)
                {
                    ret = ini.setValue(ExpMGConst.COMMON_SECTION, ExpMGConst.TEST_ENTRY, result ? "1" : "0");
                }
            }
            else
            {
                resultText = openDir + ExpMGConst.OPEN_INFO_FILE_NAME;
                // Any status other than OPENREPORT reaching this branch, a stop included, is
                // stored as OPEN_STATUS_STOPED.
                uint openStatus = status == TestStatus.OPENREPORT ? ExpMGConst.OPEN_STATUS_OPENED : ExpMGConst.OPEN_STATUS_STOPED;
                ret = new IniFileAccessor(resultText).setValue(userSystemCode, ExpMGConst.OPEN_PROPERTY_SETTING, openStatus.ToString());
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#saveReportResult "
                + status + " " + result + " -> " + resultText + " (" + ret + ")");
            // On failure resultText still holds the file path set above, and that path is what the
            // caller receives.
            if (ret != Result.SC_OK)
            {
                return false;
            }
            resultText = Result.ERROR_SUCCESS;
            return true;
        }

        /// <summary>
        /// Whether the last test report succeeded.
        /// </summary>
        private static bool isTestReported()
        {
            string openDir;
            string test;
            getExpMGOpenDir(out openDir);
            // A missing entry reads as the default "0", so a test that was never recorded counts
            // as not reported.
            new IniFileAccessor(openDir + ExpMGConst.IP_SERVER_FILE_NAME).getValue(ExpMGConst.COMMON_SECTION, ExpMGConst.TEST_ENTRY, "0", out test);
            return test == "1";
        }

        /// <summary>
        /// The stored MDMode as a selMethod value.
        /// </summary>
        private static void getMethodMode(out uint methodMode)
        {
            object mode;
            // Without a stored MDMode the default "M" gives 0 (mail); a stored "h" is upper-cased
            // and gives 2.
            AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.PROPERTY_MDMODE, "M", out mode);
            methodMode = (uint)METHOD_MODES.IndexOf(mode.ToString().ToUpper());
        }

        /// <summary>
        /// Stores the current time as the server's heartbeat date in EXPIpU.INI [userSystemCode].
        /// </summary>
        private static bool saveCurrentTimeAsHBDate(string ipAddress, string userSystemCode)
        {
            string openDir;
            getExpMGOpenDir(out openDir);
            IniFileAccessor ini = new IniFileAccessor(openDir + ExpMGConst.IP_SERVER_FILE_NAME);
            // The time is written only after the server address write succeeds; the format has
            // minute precision in twelve digits.
            return ini.setValue(userSystemCode, ExpMGConst.SERVER_ENTRY, ipAddress) == Result.SC_OK
                && ini.setValue(userSystemCode, ExpMGConst.HBRDATE_ENTRY, DateTime.Now.ToString("yyyyMMddHHmm")) == Result.SC_OK;
        }
    }
}
