/*
 * Exposes the mail trigger settings stored under the TriggerConst.MailBaseSetting registry key as
 * WMI management tasks that read one value, read all values, write one value or write several.
 * Before any lookup, each public task builds the shared static property table through
 * initPropTable. That table holds, per upper-cased name, the registry value kind, the byte length
 * limit and the default for each of the eight known properties. Reads go from the registry through
 * parsePropObjVal, which falls back to defaults, decodes the combined SMTPAA/SMTPAP value and
 * trims text to its byte limit; writes go isMyProperty, then checkPropertyValue, then
 * savePropertyValueToReg. SMTPAA and SMTPAP share one registry value named SMTPAA, so writing
 * either one re-reads, decodes and re-encodes the pair, and each task returns Result.SC_OK or
 * Result.SC_NG with a message from ErrorMessage.
 */
namespace CALTETIX.TELTELOR.AM.Provider
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Management.Instrumentation;
    using System.Text;
    using Microsoft.Win32;
    using CALTETIX.TELTELOR.AM.Common;

    /// <summary>
    ///   Provider for TALBEZO_MethodForTrigger_Mail
    ///   version.1.0.0
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_MethodForTrigger_Mail
    {
        /// <summary>
        ///   registration information table
        /// </summary>
        private static Hashtable m_propertyTable = null;

        /// <summary>
        /// get value of the propertyName
        /// </summary>
        /// <param name="propertyName">The property name you want to get</param>
        /// <param name="propertyValue">The value of the property you want to get</param>
        /// <param name="errorMessage">The error string occured when execute this method</param>
        /// <returns> 0 success</returns>
        ///		<returns> 1  not success</returns>
        [ManagementTask]
        public static uint getPropertyByName(string propertyName, out string propertyValue, out string errorMessage)
        {
            // Reads one mail setting: it checks the name, maps SMTPAP onto the shared SMTPAA
            // registry value, fetches that value with the table default as the fallback argument,
            // then turns it into text through parsePropObjVal. Every failure jumps to the FAILED
            // label, which logs errorMessage plus addErrorMsg and returns SC_NG.
            bool bRetVal = false;
            string regPropName = string.Empty;
            object defValue = null;
            object getObj = null;
            object objDefValue = null;
            ExpMGPropertyInfo info;
            string addErrorMsg = string.Empty;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getPropertyByName: propertyName = " + propertyName);

            propertyValue = string.Empty;
            // Preset to the inner-error message so that a failure path which does not pick a more
            // specific message still reports one.
            errorMessage = ErrorMessage.GetErrorMessage("ERROR_INNER");

            // check passing param
            if (propertyName == null || propertyName.Trim().Length == 0)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                addErrorMsg = "propertyName is null or space.";

                goto FAILED;
            }

            // init property table
            initPropTable();

            // correct propertype name
            bRetVal = isMyProperty(propertyName);
            // The name is matched ignoring case because the table keys are upper-cased; for
            // example "smtpport" is accepted as SMTPPORT.
            if (bRetVal == false)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                addErrorMsg = propertyName + ExpMGConst.ERROR_NOT_METHOD_PROPERTY + typeof(TALBEZO_MethodForTrigger_Mail).ToString();

                goto FAILED;
            }

            // get real registry property name
            getRealPropertyName(propertyName, out regPropName);

            // The table is indexed by the caller's name, not by regPropName, so SMTPAP still finds
            // its own entry, its own default and its own byte limit.
            objDefValue = m_propertyTable[propertyName.ToUpper()];
            if (objDefValue != null)
            {
                info = (ExpMGPropertyInfo)objDefValue;
                defValue = info.getDefValue();
            }
            else
            {
                // A missing entry leaves defValue null; the read still goes ahead, and
                // parsePropObjVal then hands back an empty string when it succeeds.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getPropertyByName propertyTable failed.");
            }

            // get values from registry
            bRetVal = AMCommFun.getRegData(TriggerConst.MailBaseSetting, regPropName, defValue, out getObj);
            // regPropName, not propertyName, is read here, so an SMTPAP request fetches the
            // combined SMTPAA value and parsePropObjVal keeps its second part.
            if (bRetVal == false)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERR_PROPERTY_GET");
                // No addErrorMsg is set on this path, so the log line carries only the
                // ERR_PROPERTY_GET message.
                goto FAILED;
            }

            // parse getObj
            bRetVal = parsePropObjVal(propertyName, defValue, getObj, out propertyValue);
            if (bRetVal == false)
            {
                addErrorMsg = "parsePropObjVal failed.";
                goto FAILED;
            }

            errorMessage = ErrorMessage.GetErrorMessage("ERROR_SUCCESS");
            // The value goes through getLogValue, so an SMTPAP result is logged as the mask rather
            // than as its text.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getPropertyByName propertyValue = " + getLogValue(propertyName, propertyValue));
            // GC.Collect runs on this success exit and again in the FAILED block, so every return
            // of this method collects.
            GC.Collect();
            return Result.SC_OK;

        // set return value
        FAILED:
            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getPropertyByName: " + errorMessage + addErrorMsg);
            GC.Collect();
            return Result.SC_NG;
        }

        /// <summary>
        /// get all values of the properties
        /// </summary>
        /// <param name="propertyCount">number of properties</param>
        /// <param name="propertyNames"> names of the properties</param>
        /// <param name="propertyValues">values of the properties</param>
        [ManagementTask]
        public static uint getAllProperties(out uint propertyCount, out string[] propertyNames, out string[] propertyValues, out string errorMessage)
        {
            // Reads the whole MailBaseSetting key in one call and then walks the property table,
            // not the registry values. The result therefore holds one name/value pair per table
            // entry, including entries absent from the registry, and registry values unknown to
            // the table are left out. Order follows Hashtable enumeration, which is unspecified,
            // so callers must pair names and values by index.
            bool bRetVal = false;
            string regPropName = string.Empty;
            string strVal = string.Empty;
            string nameTmp = string.Empty;
            object objVal = null;
            object defValue = null;
            LinkedList<string> listName = null;
            LinkedList<string> listValue = null;
            Hashtable getData = null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getAllProperties Start...");

            // The outputs start as empty arrays with a count of 0, and that is what a caller gets
            // back on any SC_NG return.
            propertyCount = 0;
            propertyNames = new string[0];
            propertyValues = new string[0];
            errorMessage = ErrorMessage.GetErrorMessage("ERROR_INNER");

            // Linked lists seeded from the empty arrays collect the pairs, so the final array size
            // need not be known in advance.
            listName = new LinkedList<string>(propertyNames);
            listValue = new LinkedList<string>(propertyValues);

            // init property table
            initPropTable();

            // get all data
            bRetVal = AMCommFun.getAllValues(TriggerConst.MailBaseSetting, out getData);
            if (bRetVal == false)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERR_PROPERTY_GET");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getAllProperties: getAllValues failed.");
                GC.Collect();
                return Result.SC_NG;
            }

            // Keys are the upper-cased names stored by initPropTable, so names come back
            // upper-cased, e.g. SMTPPORT rather than SMTPPort.
            foreach (DictionaryEntry entry in m_propertyTable)
            {
                // get name
                regPropName = entry.Key.ToString();

                // default value
			    defValue = ((ExpMGPropertyInfo)entry.Value).getDefValue();

                // get real name
                getRealPropertyName(regPropName, out nameTmp);

                // get all value
                // compare entry
                objVal = getData[nameTmp.ToUpper()];

                // parse objVal
                bRetVal = parsePropObjVal(regPropName, defValue, objVal, out strVal);
                // getData is indexed by the upper-cased registry name, and SMTPAP reads the SMTPAA
                // slot, so both entries decode the same stored value, one keeping the first part
                // and one the second. An absent value gives null, which parsePropObjVal turns into
                // the default. One parse failure aborts the whole call with empty outputs.
                if (bRetVal == false)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getAllProperties: parsePropObjVal failed. " + regPropName + " " + objVal);
                    GC.Collect();
                    return Result.SC_NG;
                }

                // add to list
                listName.AddLast(regPropName);
                listValue.AddLast(strVal);
                // The debug line masks an SMTPAP value through getLogValue.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getAllProperties:" + regPropName + " " + getLogValue(regPropName, strVal));
            }

            // list --> array
            try
            {
                // propertyCount is taken from the array actually built, so it equals both array
                // lengths.
                propertyNames = listName.ToArray();
                propertyValues = listValue.ToArray();
                propertyCount = (uint)propertyNames.Length;
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getAllProperties: error occured " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "\t" + ex.StackTrace);
                GC.Collect();
                return Result.SC_NG;
            }

            errorMessage = ErrorMessage.GetErrorMessage("ERROR_SUCCESS");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getAllProperties:propertyCount = " + propertyCount);
            GC.Collect();
            return Result.SC_OK;
        }

        /// <summary>
        /// set the value of the property
        /// </summary>
        /// <param name="propertyName">name of the property</param>
        /// <param name="propertyValue"> value of the property</param>
        /// <param name="errorMessage">error message</param>
        [ManagementTask]
        public static uint setPropertyByName(string propertyName, string propertyValue, out string errorMessage)
        {
            // Writes one setting in the order: check the name, check the value, save. Nothing is
            // written unless both checks pass. regPropName is used here only as extra text for the
            // failure log, not as a registry name.
            bool bRetVal = false;
            string regPropName = string.Empty;

            errorMessage = ErrorMessage.GetErrorMessage("ERROR_INNER");

            // The incoming value is masked through getLogValue before logging when the name is
            // SMTPAP.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#setPropertyByName: propertyName = " + propertyName + "\tpropertyValue = " + getLogValue(propertyName, propertyValue));

            // check input param
            if (propertyName == null || propertyName.Trim().Length == 0)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                regPropName = "propertyName is null or space.";

                goto FAILED;
            }

            // init property table
            initPropTable();

            // correct propertype name
            bRetVal = isMyProperty(propertyName);
            if (bRetVal == false)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                regPropName = propertyName + ExpMGConst.ERROR_NOT_METHOD_PROPERTY + typeof(TALBEZO_MethodForTrigger_Mail).ToString();

                goto FAILED;
            }

            // check property value
            bRetVal = checkPropertyValue(propertyName, propertyValue);
            // checkPropertyValue applies the per-property rules; e.g. an SMTPPort of "70000" is
            // outside 1 to 65535, so it yields ERROR_INVALID_PROPERTY with no registry write.
            if (bRetVal == false)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                goto FAILED;
            }

            // save property to registry
            bRetVal = savePropertyValueToReg(propertyName, propertyValue);
            // A save failure reports ERR_PROPERTY_SET, a different message from the validation
            // failures above.
            if (bRetVal == false)
            {
                errorMessage = ErrorMessage.GetErrorMessage("ERR_PROPERTY_SET");
                goto FAILED;
            }

            errorMessage = ErrorMessage.GetErrorMessage("ERROR_SUCCESS");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#setPropertyByName succeed. ");
            GC.Collect();
            return Result.SC_OK;

        // set return value
        FAILED:
            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#setPropertyByName: " + errorMessage + regPropName);
            GC.Collect();
            return Result.SC_NG;
        }

        /// <summary>
        /// set the values of the properties
        /// </summary>
        /// <param name="propertyCount">number of properties</param>
        /// <param name="propertyNames">names of the properties</param>
        /// <param name="propertyValues">values of the properties</param>
        /// <param name="errorMessage">error message</param>
        [ManagementTask]
        public static uint setProperties(uint propertyCount, string[] propertyNames, string[] propertyValues, out string errorMessage)
        {
            // Writes several settings. The first loop checks every name and value, and the second
            // loop saves only after all of them pass, so a bad entry anywhere means nothing is
            // written. A save failure part way returns SC_NG with the earlier entries already
            // written, since nothing is undone.
            string errMsg = string.Empty;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#setProperties propertyCount = " + propertyCount);

            // propertyCount must equal both array lengths; for example a count of 2 with three
            // names fails. A count of 0 with two empty arrays passes, and the call succeeds
            // without writing anything.
            if (propertyNames == null || propertyValues == null || propertyNames.Length != propertyValues.Length || propertyNames.Length != propertyCount)
            {
                // errorMessage is assigned here because this branch jumps past the ERROR_INNER
                // preset below, and the out parameter must be set on every path.
                errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                errMsg = "propertyNames(propertyValues) is null or space.";

                goto FAILED;
            }

            errorMessage = ErrorMessage.GetErrorMessage("ERROR_INNER");

            // init property table
            initPropTable();

            // The validation pass stops at the first bad entry and puts its name, plus its masked
            // value when the value check fails, into errMsg.
            for (int i = 0; i < propertyCount; i++)
            {
                // check input parameter
                if (propertyNames[i] == null || propertyNames[i].Trim().Length == 0)
                {
                    errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                    errMsg = "propertyName is null or space.";

                    goto FAILED;
                }

                // correct propertype name
                if (isMyProperty(propertyNames[i]) == false)
                {
                    errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                    errMsg = propertyNames[i] + ExpMGConst.ERROR_NOT_METHOD_PROPERTY + typeof(TALBEZO_MethodForTrigger_Mail).ToString();

                    goto FAILED;
                }

                // check property value
                if (checkPropertyValue(propertyNames[i], propertyValues[i]) == false)
                {
                    errorMessage = ErrorMessage.GetErrorMessage("ERROR_INVALID_PROPERTY");
                    errMsg = propertyNames[i] + ":" + getLogValue(propertyNames[i], propertyValues[i]);

                    goto FAILED;
                }
            }

            // The save pass runs only after every entry has been validated. Entries are written in
            // array order, so a name given twice is written twice, the later value last.
            for (int i = 0; i < propertyCount; i++)
            {
                // save property to registry
                if (savePropertyValueToReg(propertyNames[i], propertyValues[i]) == false)
                {
                    errorMessage = ErrorMessage.GetErrorMessage("ERR_PROPERTY_SET");
                    errMsg = propertyNames[i] + ":" + getLogValue(propertyNames[i], propertyValues[i]);

                    goto FAILED;
                }
            }

            errorMessage = ErrorMessage.GetErrorMessage("ERROR_SUCCESS");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#setProperties END.");
            GC.Collect();
            return Result.SC_OK;

        // set return value
        FAILED:
            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#setProperties: failed." + errorMessage + errMsg);
            GC.Collect();
            return Result.SC_NG;
        }

        /// <summary>
        /// init property table
        /// </summary>
        private static void initPropTable()
        {
            // Builds the shared name-to-ExpMGPropertyInfo table once; later calls return at once
            // because the field is no longer null. Keys are upper-cased, so every lookup elsewhere
            // applies ToUpper. Each entry records the value kind used when saving and a byte
            // limit, where 0 means no limit because the checks only apply limits above 0. Most
            // DWord entries also get a default.
            RegistryValueKind kind;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#initPropTable Start...");

            if (m_propertyTable != null)
            {
                return;
            }

            // The field is assigned before the entries are added, so if an Add throws, the entries
            // added so far remain and later calls do not rebuild the table.
            m_propertyTable = new Hashtable();

            try
            {
                string strProName = string.Empty;

                // String entries carry a byte limit from CommonConst; reads are truncated to it
                // and writes beyond it are rejected.
                strProName = "Server".ToUpper();
                kind = RegistryValueKind.String;
                ExpMGPropertyInfo server = new ExpMGPropertyInfo(strProName, kind, CommonConst.PROPERTY_SERVER_MAX, true);
                m_propertyTable.Add(strProName, server);

                strProName = "Address".ToUpper();
                kind = RegistryValueKind.String;
                ExpMGPropertyInfo address = new ExpMGPropertyInfo(strProName, kind, CommonConst.PROPERTY_ADDRESS_MAX, true);
                m_propertyTable.Add(strProName, address);

                // DWord entries get a limit of 0, so only the value rules in checkPropertyValue
                // apply to them; setDefValue supplies the value returned when the registry has
                // none.
                strProName = "SMTPPort".ToUpper();
                kind = RegistryValueKind.DWord;
                ExpMGPropertyInfo port = new ExpMGPropertyInfo(strProName, kind, 0, true);
                port.setDefValue(CommonConst.SMTP_PORT_DEF);
                m_propertyTable.Add(strProName, port);

                strProName = "SMTPAuthFlag".ToUpper();
                kind = RegistryValueKind.DWord;
                ExpMGPropertyInfo authFlag = new ExpMGPropertyInfo(strProName, kind, 0, true);
                authFlag.setDefValue(0);
                m_propertyTable.Add(strProName, authFlag);

                // SMTPAA and SMTPAP are separate table entries with their own limits and the
                // Binary kind, although getRealPropertyName stores both in one registry value.
                strProName = "SMTPAA".ToUpper();
                kind = RegistryValueKind.Binary;
                ExpMGPropertyInfo accountID = new ExpMGPropertyInfo(strProName, kind, CommonConst.PROPERTY_SMTP_AA_MAX, true);
                m_propertyTable.Add(strProName, accountID);

                strProName = "SMTPAP".ToUpper();
                kind = RegistryValueKind.Binary;
                ExpMGPropertyInfo accountPasswd = new ExpMGPropertyInfo(strProName, kind, CommonConst.PROPERTY_SMTP_AP_MAX, true);
                m_propertyTable.Add(strProName, accountPasswd);

                strProName = "SMTPAuthMethod".ToUpper();
                kind = RegistryValueKind.DWord;
                ExpMGPropertyInfo authMethod = new ExpMGPropertyInfo(strProName, kind, 0, true);
                // 0xff has bits 1, 2 and 4 set, so this default would itself pass the
                // SMTPAuthMethod check.
                authMethod.setDefValue(0xff);
                m_propertyTable.Add(strProName, authMethod);

                strProName = "Enabled".ToUpper();
                kind = RegistryValueKind.DWord;
                ExpMGPropertyInfo enabled = new ExpMGPropertyInfo(strProName, kind, 0, true);
                enabled.setDefValue(0);
                m_propertyTable.Add(strProName, enabled);
            }
            catch (Exception ex)
            {
                // Errors are only logged; callers go on with whatever entries the table holds.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#initPropTable: error occured " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "\t" + ex.StackTrace);
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#initPropTable End");
        }

        /// <summary>
        /// check if the property is my method
        /// </summary>
        /// <param name="propertyName">propery name</param>
        /// <returns> false not my propertype</returns>
        /// <returns> true my propertype method</returns>
        private static bool isMyProperty(string propertyName)
        {
            // Tests membership against the upper-cased table keys, so the match ignores case. Any
            // exception, for instance when the table field is still null, is logged and reported
            // as false.
            bool bRet = false;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+ "#isMyProperty: propertyName =  " + propertyName);

            try
            {
                bRet = m_propertyTable.ContainsKey(propertyName.ToUpper());
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+ "#isMyProperty: error occured " + ex.Message + "\t" + ex.StackTrace);
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+ "#isMyProperty Result: " + bRet);
            return bRet;
        }

        /// <summary>
        /// get real property name
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="realPropertyName">real property name</param>
        private static void getRealPropertyName(string propertyName, out string realPropertyName)
        {
            // Maps a property name to its registry value name. SMTPAP in any case becomes SMTPAA,
            // because both parts live in one encoded value. Every other name is returned
            // unchanged, keeping the caller's casing.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+ "#getRealPropertyName propertyName = " + propertyName);
            realPropertyName = propertyName;

            if (string.Compare(propertyName, "SMTPAP", true) == 0)
            {
                realPropertyName = "SMTPAA";
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+  "#getRealPropertyName realPropertyName = " + realPropertyName);
        }

        /// <summary>
        /// get the value to be written to the log
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="propertyValue">property value</param>
        /// <returns>masked value for the password, the value itself otherwise</returns>
        private static string getLogValue(string propertyName, string propertyValue)
        {
            // Replaces an SMTPAP value, with the name compared ignoring case, by a fixed
            // eight-asterisk mask for logging. Every other value, null included, is returned as
            // is.
            if (string.Compare(propertyName, "SMTPAP", true) == 0)
            {
                return "********";
            }

            return propertyValue;
        }

        /// <summary>
        /// parse object value
        /// </summary>
        /// <param name="propertyName">  regedit name</param>
        /// <param name="defValue">default value</param>
        /// <param name="propertyValue">getted from reg</param>
        /// <param name="outPropertyValue">string value of object</param>
        /// <returns> false convert failed</returns>
        /// <returns> true succeed</returns>
        private static bool parsePropObjVal(string propertyName, object defValue, object propertyValue, out string outPropertyValue)
        {
            // Turns a raw registry object into the string handed back to callers. The output
            // starts as the default's text. It is returned unchanged when the raw value is null or
            // empty, when there is no default, or when the raw text equals the default ignoring
            // case. Otherwise SMTPAA and SMTPAP are decoded from the combined value, other values
            // use ToString, and the result is cut to the entry's byte limit.
            bool bRet = false;
            object propObj = null;
            ExpMGPropertyInfo info;
            int maxLength = 0;
            string nameTmp;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#parseConvPropObjVal propertyName = " + propertyName + " object value = " + propertyValue);

            if (defValue == null)
            {
                outPropertyValue = string.Empty;
            }
            else
            {
                outPropertyValue = defValue.ToString();
            }

            // check param
            if (propertyName == null)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#parsePropObjVal: paramater error.");
                return false;
            }

            // Example: Enabled has a default of 0, so a stored 0 returns "0" here; a stored 1
            // carries on below and becomes "1".
            if (propertyValue == null || propertyValue.Equals(string.Empty) || defValue == null || string.Compare(propertyValue.ToString(), defValue.ToString(), true) == 0)
            {
                return true;
            }

            // decodePAAP yields both parts of the shared value. SMTPAA keeps the first part and
            // SMTPAP the second, and the other part goes to nameTmp and is dropped.
            if (string.Compare(propertyName, "SMTPAA", true) == 0)
            {
                bRet = AMCommFun.decodePAAP(propertyValue, out outPropertyValue, out nameTmp);
            }
            else if (string.Compare(propertyName, "SMTPAP", true) == 0)
            {
                bRet = AMCommFun.decodePAAP(propertyValue, out nameTmp, out outPropertyValue);
            }
            else
            {
                bRet = true;
                outPropertyValue = propertyValue.ToString();
            }

            if (!bRet)
            {
                return false;
            }

            // The lookup uses propertyName, so SMTPAP is cut to its own limit rather than to
            // SMTPAA's.
            propObj = m_propertyTable[propertyName.ToUpper()];
            if (propObj == null)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#parsePropObjVal: obj is null.");
                return false;
            }

            info = (ExpMGPropertyInfo)propObj;
            maxLength = info.getMaxLengh();
            // Truncation counts Encoding.Default bytes, not characters: with a limit of 4 and
            // single-byte text "abcdef", the 6-byte count exceeds 4 and the text becomes "abcd". A
            // warning is logged, but the call still succeeds.
            if (maxLength > 0)
            {
                try
                {
                    if (Encoding.Default.GetByteCount(outPropertyValue) > maxLength)
                    {
                        byte[] temp = Encoding.Default.GetBytes(outPropertyValue);
                        outPropertyValue = Encoding.Default.GetString(temp, 0, maxLength);
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_WARNING, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#parsePropObjVal: propertyName = " + propertyName + ", outPropertyValue = " + getLogValue(propertyName, outPropertyValue));
                    }
                }
                catch (Exception ex)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#parsePropObjVal: error occured " + ex.Message);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"\t" + ex.StackTrace);
                    return false;
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#parsePropObjVal: string value = " + getLogValue(propertyName, outPropertyValue));
            return true;
        }

        /// <summary>
        /// check property contents
        /// </summary>
        /// <param name="propertyName">name of property</param>
        /// <param name="propertyValue">value of property</param>
        /// <returns> true legal property value</returns>
        private static bool checkPropertyValue(string propertyName, string propertyValue)
        {
            // Decides whether a value may be saved. Four names have fixed rules and return
            // straight away. Every other name, including Server, Address, SMTPAA and SMTPAP, is
            // checked only against its byte limit. Any exception, such as a non-numeric port, is
            // logged and yields false.
            int propByteLen = 0;
            int maxLength = 0;
            uint uintVal = 0;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#checkPropertyValue: propertyName = " + propertyName);

            // A null value is checked as the empty string. SMTPPort and SMTPAuthMethod then fail
            // conversion, Enabled and SMTPAuthFlag fail their "0"/"1" test, and the length-checked
            // names accept it.
            if (propertyValue == null)
            {
                propertyValue = string.Empty;
            }

            try
            {
                if (string.Compare(propertyName, "Enabled", true) == 0)
                {
                    // Only the exact strings "0" and "1" pass; " 1" or "true" are rejected.
                    if(propertyValue.Equals("0") == false && propertyValue.Equals("1") == false)
                    {
                        return false;
                    }

                    return true;
                }
                else if (string.Compare(propertyName, "SMTPPort", true) == 0)
                {
                    // Convert.ToUInt32 throws on text that is not an unsigned number, e.g. "-1" or
                    // "abc", and the catch returns false; "0" converts but fails the lower bound.
                    uintVal = Convert.ToUInt32(propertyValue);
                    if (uintVal < 1 || uintVal > 65535)
                    {
                        return false;
                    }
                    return true;
                }
                else if (string.Compare(propertyName, "SMTPAuthFlag", true) == 0)
                {
                    if (propertyValue.Equals("0") == false && propertyValue.Equals("1") == false)
                    {
                        return false;
                    }
                    return true;
                }
                else if (string.Compare(propertyName, "SMTPAuthMethod", true) == 0)
                {
                    uintVal = Convert.ToUInt32(propertyValue);
                    // At least one of the bits 1, 2 or 4 must be set: 8 is rejected, 6 passes, and
                    // 9 passes because bit 1 is set.
                    if (((uintVal & 1) == 0) && ((uintVal & 2) == 0) && ((uintVal & 4) == 0))
                    {
                        return false;
                    }
                    return true;
                }

                // Reached only for names without a fixed rule. The value's Encoding.Default byte
                // count must not exceed a positive limit; e.g. a limit of 10 rejects an 11-byte
                // value.
                ExpMGPropertyInfo info = (ExpMGPropertyInfo)m_propertyTable[propertyName.ToUpper()];
                maxLength = info.getMaxLengh();
                propByteLen = Encoding.Default.GetByteCount(propertyValue);
                if (maxLength > 0 && propByteLen > maxLength)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#checkPropertyValue: error occured " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"\t" + ex.StackTrace);
                return false;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#checkPropertyValue End");
            return true;
        }

        /// <summary>
        /// save property to regedit
        /// </summary>
        /// <param name="propertyName">value name</param>
        /// <param name="propertyValue">value data</param>
        /// <returns> false set value failed</returns>
        /// <returns> true success</returns>
        private static bool savePropertyValueToReg(string propertyName, string propertyValue)
        {
            // Writes one validated value under MailBaseSetting. getEncodeValue merges SMTPAA and
            // SMTPAP into the shared encoded value, which is written as bytes; other values are
            // passed on as the given string. The subkey is created before each write, and the
            // value kind comes from the table entry for the caller's name.
            string strRegPropName = string.Empty;
            string strPropertyValue = string.Empty;
            string strEncode = string.Empty;
            object regObjVal = null;
            byte[] encode = null;
            bool bRet = false;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#savePropertyValueToReg: propertyName = " + propertyName + ", propertyValue = " + getLogValue(propertyName, propertyValue));

            // get real property name
            getRealPropertyName(propertyName, out strRegPropName);

            if (string.Compare(propertyName, "SMTPAA", true) == 0 ||
                string.Compare(propertyName, "SMTPAP", true) == 0)
            {
                bRet = getEncodeValue(propertyName, propertyValue, strRegPropName, out encode);
                if (bRet == false)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#savePropertyValueToReg: getEncodeValue failed.");
                    return false;
                }
                regObjVal = encode;
            }
            else
            {
                regObjVal = propertyValue;
            }

            bRet = AMCommFun.CreateSubKey(TriggerConst.MailBaseSetting);
            if (bRet == false)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#savePropertyValueToReg: "
                                   +  AMCommVar.ERROR_CREATE_SUBKEY_FAILED + "subkey="+ TriggerConst.MailBaseSetting);
                return false;
            }

            // The cast expects the name to be in the table; both setters call this only after
            // isMyProperty has passed.
            RegistryValueKind propKind = ((ExpMGPropertyInfo)m_propertyTable[propertyName.ToUpper()]).getRegValueKind();
            bRet = AMCommFun.setRegData(TriggerConst.MailBaseSetting, strRegPropName, regObjVal, propKind);
            if (bRet == false)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#savePropertyValueToReg: write registry failed.");
                return false;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#savePropertyValueToReg: End.");
            return true;
        }

        /// <summary>
        /// get encode account name and password value
        /// </summary>
        /// <param name="propertyName">SMTPAA or SMTPAP</param>
        /// <param name="propertyValue">value of account name or password</param>
        /// <param name="strRegPropName">registry account name value name</param>
        /// <param name="encode">data of encoded</param>
        /// <returns>
        /// false            Failed
        /// true             Success
        /// </returns>
        private static bool getEncodeValue(string propertyName, string propertyValue, string strRegPropName, out byte[] encode)
        {
            // Rebuilds the shared SMTPAA value when one of its parts changes. It reads the current
            // value with an empty string as the fallback argument, decodes both parts, swaps in
            // the new part and encodes the pair again. For example, setting SMTPAP keeps the
            // stored first part and replaces the second. Any read, decode or encode failure
            // returns false, and nothing is written.
            string aaVal = string.Empty;
            string apVal = string.Empty; 
            object aaPapObj = null;
            bool bRet = false;

            encode = null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getEncodeValue: propertyName = " + propertyName + ", propertyValue = " + getLogValue(propertyName, propertyValue) + ", strRegPropName = " + strRegPropName);

            bRet = AMCommFun.getRegData(TriggerConst.MailBaseSetting, strRegPropName, "", out aaPapObj);
            if (bRet == false)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getEncodeValue: get property of " + strRegPropName + " from registry failed.");
                return false;
            }

            // decode aaPapObj
            bRet = AMCommFun.decodePAAP(aaPapObj, out aaVal, out apVal);
            if (bRet == false)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#getEncodeValue: decode failed.");
                return false;
            }

            // Any name other than SMTPAA or SMTPAP fails here; savePropertyValueToReg calls this
            // only for those two.
            if (string.Compare(propertyName, "SMTPAA", true) == 0)
            {
                aaVal = propertyValue;
            }
            else if (string.Compare(propertyName, "SMTPAP", true) == 0)
            {
                apVal = propertyValue;
            }
            else
            {
                return false;
            }

            // encode aa and ap
            bRet = AMCommFun.encodePAAP(aaVal, apVal, out encode);
            if (bRet == false)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_MethodForTrigger_Mail).ToString()+"#getEncodeValue: encode failed.");
                return false;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_MethodForTrigger_Mail).ToString() + "#getEncodeValue: End.");
            return true;
        }
    }
}
