/*
 * Exposes the agent TCP/IP receive settings as a WMI management entity whose properties live under
 * one registry Setting key. Enumeration lazily creates one shared instance, and binding by name
 * hands back that same instance only when the product check passes. Reads and writes send common
 * property names to TALBEZO_ReportMethod and handle only the names in FROM_AGNET_TCPIP_PROPERTIES
 * here. A single write takes the provider mutex and then the port lock, and releases them in
 * reverse order. A batch write checks every name first and then writes one property at a time.
 */
using System;
using System.Collections;
using System.Management.Instrumentation;
using System.Collections.Generic;

using Microsoft.Win32;
using System.Diagnostics;

using System.Net.Sockets;
using System.Net.NetworkInformation;

using CALTETIX.TELTELOR.AM.Common; //社内Liblaryの参照追加

namespace CALTETIX.TELTELOR.AM.Provider
{
    /// <summary>
    /// One object serves every WMI request for this class; its kind "Receive" and its name "Receive
    /// from Agent (TCP/IP)" also form part of the registry path.
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_FromAgentTCPIP : TALBEZO_ReportMethod
    {

        //通報メソッド種別
        private static readonly string METHKIND = "Receive";

        //設定メソッド名
        private static readonly string METHNAME = "Receive from Agent (TCP/IP)";

        ////////////////////////////////////////////////////////////////////

        private static TALBEZO_FromAgentTCPIP tcpIpInstance = null;
        /// <summary>
        /// Guards the lazy creation of tcpIpInstance, so concurrent enumerations build at most one
        /// instance.
        /// </summary>
        private static readonly Object locker = new object();

        /// <summary>
        /// Protected, so new instances are created only by the enumerator below, which keeps the
        /// single shared object.
        /// </summary>
        protected TALBEZO_FromAgentTCPIP() : base(METHKIND, METHNAME) { }

        /// <summary>
        /// Matches the key against METHNAME after ToUpper on both sides, without trimming; any
        /// other key, or a failed product check, yields null.
        /// </summary>
        [ManagementBind]
        public static TALBEZO_FromAgentTCPIP getFromAgTCPIPInstance(
            [ManagementName("name")] string strName)
        {
            TALBEZO_FromAgentTCPIP instance = null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getFromAgTCPIPInstance:\tAccessed Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getFromAgTCPIPInstance:\tThe key is " + strName);

            //TALBEZOStg導入確認・キー値チェック。異常時は“NULL”
            if (AMCommFun.CheckExistProduct(AMCommVar.AMRegValSMInstStat)
                && true == strName.ToUpper().Equals(METHNAME.ToUpper()))
            {
                // Returns whatever the enumerator stored; if no enumeration has run yet this is
                // still null, so binding fails until one has.
                instance = tcpIpInstance;
            }

            // Written only when the configured log level reaches 10 (debug); at Logger's default
            // level of 1, the trace and debug lines here are dropped.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG
                , typeof( TALBEZO_FromAgentTCPIP).ToString() + "#getFromAgTCPIPInstance:\tinstResult =  " + instance);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getFromAgTCPIPInstance:\tAccessed End...");
            return instance;
        }


        /// <summary>
        /// As an iterator, none of this body runs until the caller starts enumerating; it yields
        /// either zero items or one.
        /// </summary>
        [ManagementEnumerator()]
        public static IEnumerable fromAgTCPIPInstances()
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#fromAgTCPIPInstances:\tAccessed Start...");

            //TALBEZOStg導入確認。異常時は“NULL”
            if (AMCommFun.CheckExistProduct(AMCommVar.AMRegValSMInstStat))
            {
                // The null check is made under the lock, so two first enumerations that race
                // cannot each create an object.
                lock (locker)
                {
                    if (tcpIpInstance == null)
                    {
                        tcpIpInstance = new TALBEZO_FromAgentTCPIP();
                    }
                }
            }

            // Checked outside the product test, so once the instance exists it keeps being yielded
            // even if a later product check fails.
            if (tcpIpInstance != null)
            {
                yield return tcpIpInstance;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#fromAgTCPIPInstances:\tAccessed End...");
        }


        /// <summary>
        /// Returns SC_OK with propertyValue filled in, or SC_NG with an AMCommVar error text;
        /// errorMessage starts as the success text, so every success path carries it.
        /// </summary>
        [ManagementTask()]
        public override uint getPropertyByName(string propertyName, out string propertyValue, out string errorMessage)
        {
            bool result = false;
            uint returnCode = Result.SC_OK;
            bool flag = false;
            string keyName;
            object valueObject;
            // Registry default for names with no special case; the PORTNUMBER and USENAT branches
            // below replace it.
            object defaultObject = "";

            errorMessage = Result.ERROR_SUCCESS;
            propertyValue ="";

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getPropertyByName:\tAccessed Start...");


            //入力値チェック
            if (null == propertyName || propertyName.Length == 0)
            {
                // A null or empty name fails here, before the common-property lookup would pass it
                // to upperStr.
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }

            //共通プロパティは、TALBEZO_ReportMethodから値を取ってくる
            foreach (string target in AMCommVar.COMMON_PROPERTY_NAMES)
            {
                // upperStr trims and uppercases both sides, so " portNumber " matches
                // "PORTNUMBER"; the base class result is returned unchanged.
                if (upperStr(propertyName).CompareTo(upperStr(target)) == 0)
                {
                    returnCode = base.getPropertyByName(propertyName, out propertyValue, out errorMessage);
                    return returnCode;
                }
            }

            // Written only at level 15; common properties, which return above, never reach this
            // line.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getPropertyByName:\tParameter List:\tpropertyName = " + propertyName);

            //パラメータチェック：サポート外プロパティは、異常応答
            foreach (string target in AMCommVar.FROM_AGNET_TCPIP_PROPERTIES)
            {
                if (upperStr(propertyName).CompareTo(upperStr(target)) == 0)
                {
                    // The path is AMRegKeyRoot + \BaseSetting\Receive\Receive from Agent
                    // (TCP/IP)\Setting, the same key the setter and getAllProperties use.
                    keyName = (AMCommVar.AMRegKeyRoot + "\\BaseSetting\\" + METHKIND + "\\" + METHNAME + "\\Setting");

                    if (upperStr(propertyName).CompareTo("PORTNUMBER") == 0)
                    {
                        // A missing PORTNUMBER value reads back as AMCommVar.PORTNUMBER and a
                        // missing USENAT value as "0", so absent settings still produce a value.
                        defaultObject = AMCommVar.PORTNUMBER;
                    }

                    if (upperStr(propertyName).CompareTo("USENAT") == 0)
                    {
                        defaultObject = "0";
                    }

                    // The value name is the caller's trimmed spelling; registry value names are
                    // case-insensitive, so its casing does not matter.
                    result = AMCommFun.getRegData(keyName, propertyName.Trim(), defaultObject, out valueObject);

                    if (!result)
                    {
                        errorMessage = AMCommVar.ERR_PROPERTY_GET;
                        return Result.SC_NG;
                    }

                    // Marks the name as supported; the break stops at the first match, so
                    // defaultObject is set at most once in this loop.
                    flag = true;
                    propertyValue = valueObject.ToString();
                    break;
                }
            }

            //以外は、エラーを応答
            if (false == flag)
            {
                // Reached for names that are in neither the common list nor this class's list.
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getPropertyByName:\tAccessed End...");
            return returnCode;
        }


        /// <summary>
        /// Common settable names with non-empty values go to the base class before any lock is
        /// taken; everything else runs under both locks.
        /// </summary>
        [ManagementTask()]
        public override uint setPropertyByName(string propertyName, string propertyValue, out string errorMessage)
        {
            uint returnCode = Result.SC_OK;

            string keyName;
            bool result;
            bool flag = false;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName:\tAccessed Start...");

            //パラメータチェック：共通の設定可能なプロパティは、TALBEZO_ReportMethodへ、値をまわす。
            if (propertyName != null && propertyName.Length > 0
                && propertyValue != null && propertyValue.Length > 0)
            {
                foreach (string target in AMCommVar.COMMN_SETABLE_PROPERTY_NAMES)
                {
                    if (upperStr(propertyName).CompareTo(upperStr(target)) == 0)
                    {
                        returnCode = base.setPropertyByName(propertyName, propertyValue, out errorMessage);
                        return returnCode;
                    }
                }
            }

            //排他
            if (!AMCommFun.getPrvMutex(typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName", 0)) //プロバイダ排他
            {
                errorMessage = AMCommVar.ERROR_MUTEX_PROVIDER;
                return Result.SC_NG;
            }
            // Taken after the provider mutex; if it fails, the mutex is released here, so nothing
            // stays held.
            if (!AMCommFun.port_getLock(typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName", false, 0))
            {
                AMCommFun.releasePrvMutex(typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName"); //プロバイダ排他
                errorMessage = AMCommVar.ERROR_MUTEX_AMSADM;
                return Result.SC_NG;
            }

            //入力値チェック
            if (null == propertyName || propertyName.Length == 0
                || null == propertyValue || propertyValue.Length == 0)
            {
                // Input is checked only after both locks are held, so this path must release them,
                // port lock first, reversing the order they were taken.
                AMCommFun.port_releaseLock(typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName");
                AMCommFun.releasePrvMutex(typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName"); //プロバイダ排他
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }


            // errorMessage is an out parameter and must be assigned on every path; the loop below
            // overwrites it on failure.
            errorMessage = Result.ERROR_SUCCESS;
            returnCode = Result.SC_OK;


            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName:\tParameter List:\tpropertyName = " + propertyName + "\tpropertyValue = " + propertyValue);

            /////////////////////////////////
            //PORTNUMBERは、“6001 - 65535”の範囲に限る

            foreach (string target in AMCommVar.FROM_AGNET_TCPIP_PROPERTIES)
            {
                if (upperStr(propertyName).CompareTo(upperStr(target)) == 0)
                {
                    keyName = (AMCommVar.AMRegKeyRoot + "\\BaseSetting\\" + METHKIND + "\\" + METHNAME + "\\Setting");
                                   
                    // Set before validation, so a range or format failure keeps its own error
                    // instead of being replaced by ERROR_INVALID_PARAMETER at the end.
                    flag = true;

                    //PORTNUMBER
                    if (upperStr(propertyName).CompareTo("PORTNUMBER") == 0)
                    {
                        // Non-numeric text such as "abc" fails TryParse and gives ERR_INNER;
                        // "5000" parses but is below 6001 and gives ERR_NOT_RANGE_PORTNUMBER;
                        // "6001" and "65535" both pass.
                        int nPortNo = 0;
                        if (!int.TryParse(propertyValue, out nPortNo))
                        {
                            errorMessage = AMCommVar.ERR_INNER;
                            returnCode = Result.SC_NG;
                            break;
                        }
                        if (nPortNo < 6001 || nPortNo > 65535)
                        {
                            errorMessage = AMCommVar.ERR_NOT_RANGE_PORTNUMBER;
                            returnCode = Result.SC_NG;
                            break;
                        }
                    }

                    // USENAT
                    if (upperStr(propertyName).CompareTo("USENAT") == 0)
                    {
                        // Compared exactly and untrimmed, so only "0" or "1" passes; " 1" is
                        // rejected here even though the value that gets written is trimmed.
                        if (propertyValue != "0" && propertyValue != "1")
                        {
                            errorMessage = AMCommVar.ERR_USENAT;
                            returnCode = Result.SC_NG;
                            break;
                        }
                    }

                    //keyNameValue_DWord.
                    result = AMCommFun.setRegData(keyName, propertyName.Trim(), propertyValue.Trim(), RegistryValueKind.DWord);
                    // The trimmed value has just been written as a DWord; a failed write falls
                    // through to ERR_PROPERTY_SET. Every branch breaks, so at most one name is
                    // handled.
                    if (result)
                    {
                        break;
                    }

                    errorMessage = AMCommVar.ERR_PROPERTY_SET;
                    returnCode = Result.SC_NG;
                    break;

                }
            }

            // Only a name absent from this class's list reaches here with flag still false.
            if (false == flag)
            {
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                returnCode = Result.SC_NG;
            }

            // Every path that acquired both locks releases them here, port lock before provider
            // mutex.
            AMCommFun.port_releaseLock(typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName");
            AMCommFun.releasePrvMutex(typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName"); //プロバイダ排他

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setPropertyByName:\tAccessed End...");
            return returnCode;
        }

        /// <summary>
        /// Returns the base properties followed by this class's own, as parallel name and value
        /// arrays with a combined count.
        /// </summary>
        [ManagementTask()]
        public override uint getAllProperties
            (out uint propertyCount , out string[] propertyNames, out string[] propertyValues , out string errorMessage)
        {
            /****************************************/
            //this IF DO NOT DELETED!!!
            /****************************************/
            propertyCount = 0;
            // Assigned first, so every early return meets the out-parameter rules and hands back
            // empty arrays.
            propertyNames = new string[0];
            propertyValues = new string[0];
            /****************************************/

            uint returnCode;

            string[] propertyNamesBase;
            string[] propertyValuesBase;
            string[] propertyNamesMy;
            string[] propertyValuesMy;

            uint propertyNameFromBase;

            string keyName;
            int count;
            bool result;
            object keyNameValueObject;
            object defaultObject = "";

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getAllProperties:\tAccessed Start...");
            
            // On base failure, its errorMessage and SC_NG pass straight back to the caller.
            returnCode = base.getAllProperties(out propertyNameFromBase, out propertyNamesBase, out propertyValuesBase, out errorMessage);
            if (returnCode == Result.SC_NG)
            {
                return returnCode;
            }

            errorMessage = Result.ERROR_SUCCESS;            
            returnCode = Result.SC_OK;

            // Own names are copied in list order, so propertyValuesMy[count] lines up with
            // propertyNamesMy[count].
            propertyCount = (uint)AMCommVar.FROM_AGNET_TCPIP_PROPERTIES.Length;
            propertyNamesMy = new string[propertyCount];
            propertyValuesMy = new string[propertyCount];

            try
            {
                AMCommVar.FROM_AGNET_TCPIP_PROPERTIES.CopyTo(propertyNamesMy, 0);
            }
            catch (Exception E)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR
                    , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getAllProperties:\t"
                    + E.GetType().ToString() + " Occurs:\t" + E.Message + "\nStackTrace:\t" + E.StackTrace);

                errorMessage = AMCommVar.ERR_INNER;
                return Result.SC_NG;
            }

            keyName = (AMCommVar.AMRegKeyRoot + "\\BaseSetting\\" + METHKIND + "\\" + METHNAME + "\\Setting");
            count = 0;

            foreach (string nameString in propertyNamesMy)
            {
                
                if (upperStr(nameString).CompareTo("PORTNUMBER") == 0)
                {
                    defaultObject = AMCommVar.PORTNUMBER;
                }

                if (upperStr(nameString).CompareTo("USENAT") == 0)
                {
                    defaultObject = "0";
                }
                
                // Uses the same key and defaults as getPropertyByName; one failed read aborts the
                // whole call with ERR_PROPERTY_GET.
                result = AMCommFun.getRegData(keyName, nameString.Trim(), defaultObject, out keyNameValueObject);

                if (!result)
                {
                    errorMessage = AMCommVar.ERR_PROPERTY_GET;
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD
                        , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getAllProperties:\tthe parameters of "
                        + METHNAME + " get failed." );
                    return Result.SC_NG;
                }else{
                    propertyValuesMy[count] = keyNameValueObject.ToString();
                }

                count++;
     
            }

            // Example: if the base reports 3 and this class has 2, there are 5 slots; base entries
            // fill indexes 0–2 and own entries start at index 3.
            propertyCount = propertyCount + propertyNameFromBase;
            propertyNames = new string[propertyCount];
            propertyValues = new string[propertyCount];

            try
            {
                propertyNamesBase.CopyTo(propertyNames, 0);
                // The offsets rely on propertyNameFromBase; if the base arrays don't fit in their
                // counted slots, CopyTo throws and the catch returns ERR_INNER.
                propertyNamesMy.CopyTo(propertyNames, propertyNameFromBase);
                propertyValuesBase.CopyTo(propertyValues, 0);
                propertyValuesMy.CopyTo(propertyValues, propertyNameFromBase);

            }
            catch (Exception E)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR
                    , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getAllProperties:\t"
                    + E.GetType().ToString() + " Occurs:\t" + E.Message + "\nStackTrace:\t" + E.StackTrace);

                errorMessage = AMCommVar.ERR_INNER;
                return Result.SC_NG;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#getAllProperties:\tAccessed End...");
            return returnCode;
        }


        /// <summary>
        /// Applies a batch: all names are vetted first, then each name-value pair is written
        /// through setPropertyByName in array order.
        /// </summary>
        [ManagementTask()]
        public override uint setProperties(uint propertyCount, string[] propertyNames, string[] propertyValues, out string errorMessage)
        {

            uint returnCode = Result.SC_OK;

            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setProperties:\tAccessed Start...");

            //First, input value check

            #region Input value check - general

            if (propertyNames == null 
                || propertyValues == null
                || propertyCount == 0 

                || propertyCount != (uint)propertyNames.Length 
                || propertyCount != (uint)propertyValues.Length 
                )
            {
                // Rejects null arrays, a zero count, or a count that differs from either array's
                // length, for example a count of 2 with three names.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD
                    , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setProperties:\tParameter is Invalid.");

                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }
            #endregion

            #region Input value check - detail
            bool search_prop;
            bool search_block;

            /////////////////////
            //Step.1
            //チェックか、全ての引数。しかも、プロパティ値は、揃えないで、一発チェックしてあげたい。

            foreach (string target in propertyNames)
            {
                // Each name must be a common settable name or one of this class's names; values
                // are not checked until the write step.
                search_prop = false;
                search_block = false;

                //範囲チェック
                foreach (string setAble in AMCommVar.COMMN_SETABLE_PROPERTY_NAMES)
                {

                    if (upperStr(target).CompareTo(upperStr(setAble)) == 0)
                    {
                        search_prop = true;
                        break;
                    }
                }
                //サポート外プロパティは、異常応答
                if (false == search_prop)
                {
                    foreach (string conclusive in AMCommVar.FROM_AGNET_TCPIP_PROPERTIES)
                    {
                        if (upperStr(target).CompareTo(upperStr(conclusive)) == 0)
                        {
                            search_block = true;
                            break;
                        }
                    }
                }

                //以外は、エラーを応答
                if (false == search_prop && false == search_block)
                {
                    // One unknown name rejects the whole batch before anything is written.
                    errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD
                        , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setProperties:\t" + target + " is invalid paramerter.");
                    return Result.SC_NG;
                }

            }

            #endregion
            /////////////////////
            //Step.2

            for (uint count = 0; count < propertyCount; count++)
            {
                // Each call takes and releases the locks itself, so a failure stops the loop while
                // earlier properties stay written; the failing call's errorMessage is returned.
                returnCode = setPropertyByName(propertyNames[count], propertyValues[count], out errorMessage);

                if (Result.SC_NG == returnCode)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD
                        , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setProperties:\t" + errorMessage);
                    break;
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE
                , typeof(TALBEZO_FromAgentTCPIP).ToString() + "#setProperties:\tAccessed End...");
            return returnCode;
        }

        #region for strings process
        //文字列のトリミング、大文字化 
        private static string upperStr(string strToUpper)
        {
            // Trims, then uppercases; used on both sides of every name comparison in this class.
            return strToUpper.Trim().ToUpper();
        }
        #endregion
    
    }
}
