/*
 * Exposes report methods as WMI entities whose settings live in a registry group built from the
 * root key, BaseSetting, the method kind and the method name. Each constructed instance joins a
 * shared static list, and the WMI bind method picks one from it by trimmed, case-insensitive name.
 * The get tasks read the common property names from that group. The set tasks accept only the
 * Enabled flag with the value 0 or 1, and they hold a provider mutex and a port lock while they
 * write. When the flag changes and the AMSADM ServiceControl setting is not "0", the services
 * listed under the group's Service subkey are started and set to automatic start, or stopped and
 * set to manual start, in order, stopping at the first failure.
 */
using System;
using System.Management;
using System.Management.Instrumentation;
using Microsoft.Win32;
using System.ServiceProcess;
using CALTETIX.TELTELOR.AM.Common;
using System.Collections;


namespace CALTETIX.TELTELOR.AM.Provider
{

    /// <summary>
    /// Abstract WMI entity base. Subclasses supply the kind and name, which select the registry
    /// group every task reads and writes.
    /// </summary>
    [ManagementEntity()]
    public abstract class TALBEZO_ReportMethod
    {
        /// <summary>
        /// Both fields are trimmed once in the constructor and form the last two segments of the
        /// registry group path. MethodName also serves as the WMI key.
        /// </summary>
        private string MethodName;
        private string MethodKind;
        /// <summary>
        /// The values match the Windows service Start registry DWORD: Automatic is 2, and Manual
        /// takes 3 by implicit increment.
        /// </summary>
        private enum startMode
        {
            Automatic = 2,
            Manual,
        }
        /// <summary>
        /// Holds every instance built in this process so getInstance can search them. Nothing in
        /// this class removes entries, so each instance stays reachable for the life of the
        /// process.
        /// </summary>
        private static ArrayList methodInstances = new ArrayList();
        /// <summary>
        /// Fallback wait in milliseconds (60000 = 60 seconds) for a service to reach Running or
        /// Stopped when the AMSADM WaitTime value can't be read.
        /// </summary>
        private static readonly int WAIT_TIME = 60000;
        /// <summary>
        /// Serialises additions to methodInstances from concurrent constructors.
        /// </summary>
        private static readonly object locker = new object();


        
        /// <summary>
        /// Key property WMI uses to identify an instance. It returns the trimmed name given at
        /// construction.
        /// </summary>
        [ManagementKey()]
        public string name
        {
            get { return this.MethodName; }
        }
        /// <summary>
        /// kind and name must be non-null, because Trim is called on both. The instance registers
        /// itself before any subclass constructor body runs.
        /// </summary>
        protected TALBEZO_ReportMethod(string kind, string name)
        {
            this.MethodKind = kind.Trim();
            this.MethodName = name.Trim();
            lock (locker)
            {
                methodInstances.Add(this);
            }
        }

        /// <summary>
        /// WMI bind entry that maps a key value back to a live instance. It returns null when no
        /// registered instance matches.
        /// </summary>
        [ManagementBind()]
        static public TALBEZO_ReportMethod
            getInstance([ManagementName("name")] string strName)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#getInstance:\tAccessed Start...");

            TALBEZO_ReportMethod instResult = null;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
            typeof(TALBEZO_ReportMethod).ToString() + "#getInstance:\tThe key is " + strName);
            // Linear scan in insertion order where the first match wins, so a duplicate name
            // resolves to the earliest instance. Matching trims and upper-cases both sides, so "
            // alpha " finds an instance named "ALPHA". A null strName throws inside upperStr.
            foreach (TALBEZO_ReportMethod i in methodInstances)
            {
                if (upperStr(i.MethodName).CompareTo(upperStr(strName)) == 0)
                {
                    instResult = i;
                    break;
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ReportMethod).ToString() + 
                "#getInstance:\tinstResult:"+ instResult);

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#getInstance:\tAccessed End...");

            return instResult;
        }

        /// <summary>
        /// Reads one common property as a string. It returns SC_OK with the value, or SC_NG with
        /// errorMessage set to an invalid-parameter or property-get error.
        /// </summary>
        [ManagementTask()]
        public virtual uint getPropertyByName(
            string propertyName, out string propertyValue,
            out string errorMessage)
        {
            string RegGroupPath = "";
            bool bResult;
            object objValue = null;
            bool bIsValidName = false;
            propertyValue = "";
            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#getPropertyByName:\tAccessed Start...");

            // A null or empty name is rejected before the name list is searched.
            if (null == propertyName || 0 == propertyName.Length)
            {
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL,
                typeof(TALBEZO_ReportMethod).ToString() + "#getPropertyByName:\tParameter List:\tpropertyName:" + propertyName);

            // The name must match an entry of COMMON_PROPERTY_NAMES ignoring case and surrounding
            // spaces. Only the first match is read.
            foreach (string s in AMCommVar.COMMON_PROPERTY_NAMES)
            {
                if (upperStr(propertyName).Equals(upperStr(s)))
                {
                    RegGroupPath = AMCommVar.AMRegKeyRoot + "\\" + "BaseSetting\\" + MethodKind + "\\" + MethodName;
                    // The registry value name passed here is the caller's trimmed spelling, not
                    // the spelling stored in the list.
                    bResult = AMCommFun.getRegData(RegGroupPath, propertyName.Trim(), null, out objValue);
                    // A failed read and a successful read that yields null are both treated as a
                    // get failure. This keeps objValue.ToString() below from running on null.
                    if (false == bResult || (true == bResult && null == objValue))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                            typeof(TALBEZO_ReportMethod).ToString() + "#getPropertyByName:\t" +
                            "the parameter of " + MethodName + " get failed.");
                        errorMessage = AMCommVar.ERR_PROPERTY_GET;
                        return Result.SC_NG;
                    }

                    propertyValue = objValue.ToString();
                    bIsValidName = true;
                    break;
                }
            }

            // Reached only when no list entry matched, because a matched name either returns early
            // or sets the flag.
            if (false == bIsValidName)
            {
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#getPropertyByName:\tAccessed End...");
            return Result.SC_OK;
        }

        /// <summary>
        /// Changes one settable property. In practice only ENABLED with the value "0" or "1"
        /// succeeds, and every other combination returns SC_NG with an invalid-parameter message.
        /// </summary>
        [ManagementTask()]
        public virtual uint setPropertyByName(string propertyName, string propertyValue, out string errorMessage)
        {
            bool bResult;
            bool isValidName = false;

            uint instResult = Result.SC_OK;
            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName:\tAccessed Start...");

            // The provider mutex is taken first and the port lock second. Every exit after this
            // point releases them in reverse order, so any new early return must do the same.
            if (false == AMCommFun.getPrvMutex(typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName", 0))
            {
                errorMessage = AMCommVar.ERROR_MUTEX_PROVIDER;
                return Result.SC_NG;
            }

            // If the port lock isn't obtained, the mutex already held is released before the
            // method returns.
            if (false == AMCommFun.port_getLock(typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName", false, 0))
            {
                AMCommFun.releasePrvMutex(typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName");
                errorMessage = AMCommVar.ERROR_MUTEX_AMSADM;
                return Result.SC_NG;
            }

            // The argument check runs only after both locks are held, so this failure path must
            // release them too.
            if (null == propertyName || null == propertyValue || 0 == propertyName.Length || 0 == propertyValue.Length)
            {
                AMCommFun.port_releaseLock(typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName");
                AMCommFun.releasePrvMutex(typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                    typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName:\tpropertyName or propertyValue is nothing.");
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(TALBEZO_ReportMethod).ToString() +
                "#setPropertyByName:\tParameter List:\tpropertyName:" + propertyName + "\tpropertyValue:" + propertyValue);


            isValidName = false;

            // The name is matched against the settable list first, and then must also be exactly
            // ENABLED after upper-casing. Other settable names leave isValidName false.
            foreach (string s in AMCommVar.COMMN_SETABLE_PROPERTY_NAMES)
            {
                if (0 == upperStr(propertyName).CompareTo(upperStr(s)))
                {
                    if (0 == upperStr(propertyName).CompareTo("ENABLED"))
                    {
                        // The comparison is exact after trimming: " 1 " is accepted, while "01" or
                        // "true" fall through and are reported as invalid parameters.
                        if ("0" == propertyValue.Trim() || "1" == propertyValue.Trim())
                        {
                            // On failure, errorMessage keeps the helper's specific error instead
                            // of the invalid-parameter message, because isValidName is still set
                            // below.
                            bResult = ComonChangeEnableFlag(MethodKind, MethodName, propertyValue, out errorMessage);
                            if (false == bResult)
                            {
                                instResult = Result.SC_NG;
                            }

                            isValidName = true;
                            break;
                        }
                    }
                }
            }

            // Covers an unknown name and an ENABLED request with an unacceptable value alike.
            if (false == isValidName)
            {
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                instResult = Result.SC_NG;
            }

            // Both locks are released in reverse acquisition order on the normal path, whether the
            // change succeeded or not.
            AMCommFun.port_releaseLock(typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName");
            AMCommFun.releasePrvMutex(typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#setPropertyByName:\tAccessed End...");

            return instResult;
        }


        /// <summary>
        /// Returns every common property with its value, or nothing at all. Any failed read resets
        /// the count to 0 and both arrays to empty, and returns SC_NG.
        /// </summary>
        [ManagementTask()]
        public virtual uint getAllProperties(
            out uint propertyCount, out string[] propertyNames, 
            out string[] propertyValues, out string errorMessage)
        {
            string RegGroupPath;
            bool bResult;
            object objValue = null;

            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#getAllProperties:\tAccessed Start...");

            RegGroupPath = AMCommVar.AMRegKeyRoot + "\\" + "BaseSetting\\" + MethodKind + "\\" + MethodName;

            // The count comes from the common name list. For example, three names give
            // propertyCount 3 and two three-slot arrays.
            propertyCount = Convert.ToUInt32(AMCommVar.COMMON_PROPERTY_NAMES.Length);
            propertyNames = new string[(int)propertyCount];
            propertyValues = new string[(int)propertyCount];

            // The names returned are the shared COMMON_PROPERTY_NAMES array itself, so the array
            // allocated just above is discarded.
            propertyNames = AMCommVar.COMMON_PROPERTY_NAMES;

            int count = 0;

            foreach (string s in propertyNames)
            {
                // Each name is read under the instance's group path. The same null-value check as
                // getPropertyByName applies.
                bResult = AMCommFun.getRegData(RegGroupPath, s, null, out objValue);
                if (false == bResult || (true == bResult && null == objValue))
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                        typeof(TALBEZO_ReportMethod).ToString() + "#getAllProperties:\t" +
                        "the parameters of " + MethodName + " get failed.");
                    propertyCount = 0;
                    propertyNames = new string[0];
                    propertyValues = new string[0];
                    errorMessage = AMCommVar.ERR_PROPERTY_GET;
                    return Result.SC_NG;
                }

                // Values are stored at the same index as their names, so propertyValues[i] belongs
                // to propertyNames[i].
                propertyValues[count] = objValue.ToString();
                count++;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#getAllProperties:\tAccessed End...");
            return Result.SC_OK;
        }

        /// <summary>
        /// Applies several settable properties in one call. The count must be non-zero and equal to
        /// the length of both arrays, or nothing is attempted.
        /// </summary>
        [ManagementTask()]
        public virtual uint setProperties(uint propertyCount, string[] propertyNames, string[] propertyValues, out string errorMessage)
        {
            int index = 0;

            uint rtnRslt = Result.SC_OK;
            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#setProperties:\tAccessed Start...");

            if (null == propertyNames || null == propertyValues
                || 0 == propertyCount || propertyCount != propertyNames.Length || propertyCount != propertyValues.Length)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                    typeof(TALBEZO_ReportMethod).ToString() + "#setProperties:\tParameter is Invalid.");
                errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG;
            }

            // Every name is validated before any write, so a rejected name leaves all properties
            // unchanged.
            foreach (string s in propertyNames)
            {
                foreach (string t in AMCommVar.COMMN_SETABLE_PROPERTY_NAMES)
                {
                    if (0 != upperStr(s).CompareTo(upperStr(t)))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                            typeof(TALBEZO_ReportMethod).ToString() + "#setProperties:\tParameter[" + s + "] is Invalid.");
                        errorMessage = AMCommVar.ERROR_INVALID_PARAMETER;
                        return Result.SC_NG;
                    }
                }
            }

            // Each name goes through setPropertyByName, which takes and releases the locks itself.
            // Processing stops at the first SC_NG, so earlier changes remain and errorMessage
            // comes from the failing call.
            foreach (string s in propertyNames)
            {
                // index advances only after a success, keeping each value paired with its name.
                rtnRslt = setPropertyByName(s, propertyValues[index], out errorMessage);
                if (Result.SC_NG == rtnRslt)
                {
                    break;
                }

                index++;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#setProperties:\tAccessed End...");
            return rtnRslt;
        }

        /// <summary>
        /// Writes the Enabled flag for the given group and, when service control is on, reconciles
        /// the listed services. It returns false with errorMessage set on any failure and true when
        /// the flag already had the requested value.
        /// </summary>
        private bool ComonChangeEnableFlag(string methodKind, string methodName, string value, out string errorMessage)
        {
            errorMessage = Result.ERROR_SUCCESS;
            bool bResult;
            string groupPath;
            Hashtable selHashTable = new Hashtable();

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#ComonChangeEnableFlag:\tAccessed Start...");

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL,
                typeof(TALBEZO_ReportMethod).ToString() + "#ComonChangeEnableFlag:\tParameter List:\tmethodKind:" +
                methodKind + "\tmethodName:" + methodName + "\tvalue:" + value);

            groupPath = AMCommVar.AMRegKeyRoot + "\\" + "BaseSetting\\" + methodKind + "\\" + methodName;

            // check if there is Enabled flag.
            bResult = AMCommFun.getAllValues(groupPath, out selHashTable);
            // The group must be readable, non-empty and contain an ENABLED key. Otherwise nothing
            // is written and ERR_PROPERTY_GET is reported.
            if (bResult == false || 0 >= selHashTable.Count || !checkEnabledFlagExist(selHashTable))
            {
                errorMessage = AMCommVar.ERR_PROPERTY_GET;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ReportMethod).ToString() +
                    "#ComonChangeEnableFlag:\t" + methodName + " :Get Enabled flag failed.");
                return false;
            }

            // The stored value is compared as text. For example, stored 1 and a request of "1 "
            // trim to equal strings, so the method returns true without writing or touching any
            // service.
            string fromValue = selHashTable["ENABLED"].ToString();

            // if from value equal to as value,then return true.
            if (0 == value.Trim().CompareTo(fromValue))
            {
                return true;
            }

            // write the Enabled attribute in registry
            bResult = AMCommFun.setRegData(groupPath, "Enabled", value, RegistryValueKind.DWord);
            // A failed write returns before any service is changed.
            if (false == bResult)
            {
                errorMessage = AMCommVar.ERR_PROPERTY_SET;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                    typeof(TALBEZO_ReportMethod).ToString() + "#ComonChangeEnableFlag:\tSet enabled flag failed.");
                return false;
            }

            // get the ServiceControl mode;
            bResult = IsServiceControlEnabled();
            // Services are reconciled only when the global ServiceControl setting is on. If
            // reconciliation fails, the new flag has already been written and is not rolled back.
            if (bResult && !AMServiceControl(methodKind, methodName, out errorMessage))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ReportMethod).ToString() +
                    "#ComonChangeEnableFlag:\t" + errorMessage);
                return false;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#ComonChangeEnableFlag:\tAccessed End...");
            return true;
        }

        /// <summary>
        /// Reads ServiceControl under AMSADM. A failed read or the value "0" means off, and any
        /// other value means on.
        /// </summary>
        private bool IsServiceControlEnabled()
        {
            string groupPath = AMCommVar.AMRegKeyRoot + "\\AMSADM";
            bool bResult;
            object objValue;
            bResult = AMCommFun.getRegData(groupPath, "ServiceControl", "0", out objValue);
            if (true == bResult && objValue.ToString() != "0")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Starts or stops the services listed under the group's Service subkey so they match the
        /// Enabled value just written, and sets their start type to match.
        /// </summary>
        private bool AMServiceControl(string methodKind, string methodName, out string errorMessage)
        {
            Hashtable selHashTable = new Hashtable();
            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#AMServiceControl:\tAccessed Start...");


            // get the Enabled property value and dependent service list.
            bool bResult;
            string groupPath;
            groupPath = AMCommVar.AMRegKeyRoot + "\\BaseSetting\\" + methodKind + "\\" + methodName;

            // The group is read again here so the Enabled value written by the caller is the one
            // acted on.
            bResult = AMCommFun.getAllValues(groupPath, out selHashTable);
            if (false == bResult)
            {
                errorMessage = AMCommVar.ERR_PROPERTY_GET;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                    typeof(TALBEZO_ReportMethod).ToString() + "#AMServiceControl:\tget properties failed.");
                return false;
            }

            string[] subKeyNames;
            uint subKeyCount;
            // Each subkey name under Service is treated as a Windows service name.
            bResult = AMCommFun.getSubKeyNames(groupPath + "\\" + "Service", out subKeyNames, out subKeyCount);
            if (false == bResult)
            {
                errorMessage = AMCommVar.ERR_SERVICE_GET;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                    typeof(TALBEZO_ReportMethod).ToString() + "#AMServiceControl:\tget depended services failed.");
                return false;
            }
            // Read WaitTime
            bResult = AMCommFun.getRegData(AMCommVar.AMRegKeyRoot + "\\AMSADM", "WaitTime", WAIT_TIME, out object objValue);
            // A failed WaitTime read falls back to 60000 ms.
            if (false == bResult)
            {
                objValue = WAIT_TIME;
            }
            // The wait must parse as an int. For example, 30000 gives a 30-second wait, while a
            // non-numeric value fails with ERR_INNER before any service is touched.
            if (false == Int32.TryParse(objValue.ToString(), out int waitTime))
            {
                errorMessage = AMCommVar.ERR_INNER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                    typeof(TALBEZO_ReportMethod).ToString() + "#AMServiceControl:\tTryParse failed.");
                return false;
            }
            // according to the Enabled property value to process the Service
            string enableValue = selHashTable["ENABLED"].ToString();
            // Only an exact "1" takes the start path. Any other stored value takes the stop path.
            if ("1" == enableValue)
            {
                // the Enabled property value is 1.
                foreach (string service in subKeyNames)
                {
                    // A suppressed service is skipped entirely, including the start-type change.
                    if (!IsServiceSuppressed(service))
                    {
                        if (!IsServiceStarted(service))
                        {
                            // A service counted as not started is started and waited on. The first
                            // failure returns immediately, and services handled before it keep
                            // their new state.
                            if (!StartService(service, waitTime))
                            {
                                errorMessage = AMCommVar.ERR_SERVICE_START;
                                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                                    typeof(TALBEZO_ReportMethod).ToString() + "#AMServiceControl:\tservice("
                                    + service + ") Strat failed.");
                                return false;
                            }
                        }
                        // The start type is set to automatic even if the service was already
                        // running. A registry write failure here is only logged.
                        ChangeServiceCfg(service, (int)startMode.Automatic);
                    }
                }
            }
            else
            {
                // the Enabled property value is 0.
                foreach (string service in subKeyNames)
                {
                    if (!IsServiceSuppressed(service))
                    {
                        // Only a service counted as started is stopped. A missing service makes
                        // IsServiceStarted return false, so it skips straight to the start-type
                        // change.
                        if (IsServiceStarted(service))
                        {
                            if (!stopService(service, waitTime))
                            {
                                errorMessage = AMCommVar.ERR_SERVICE_STOP;
                                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                                    typeof(TALBEZO_ReportMethod).ToString() + "#AMServiceControl:\tservice("
                                    + service + ") stop failed.");
                                return false;
                            }
                        }
                        // The start type is set to manual for every non-suppressed service on the
                        // stop path.
                        ChangeServiceCfg(service, (int)startMode.Manual);
                    }
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#AMServiceControl:\tAccessed End...");
            return true;
        }

        /// <summary>
        /// Running and StartPending both count as started. Any exception, such as reading Status
        /// for an unknown service, is logged and treated as not started.
        /// </summary>
        private bool IsServiceStarted(string strService)
        {
            // if the service is started ,then return true.
            bool isStarted = false;
            ServiceController scProbe = null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#IsServiceStarted:\tAccessed Start...");

            try
            {
                scProbe = new ServiceController(strService);

                if (scProbe.Status.Equals(ServiceControllerStatus.Running) || scProbe.Status.Equals(ServiceControllerStatus.StartPending))
                {
                    isStarted = true;
                }
            }
            catch (Exception sce)
            {
                Logger.log(Logger.LogLevel.ERR,
                    typeof(TALBEZO_ReportMethod).ToString() + "#IsServiceStarted:\t" + sce.GetType() + " Occurs:\t" + sce.Message + "\nStackTrace:\t" + sce.StackTrace);
                // The finally block still closes the controller before this value is returned.
                return false;
            }
            finally
            {
                if (null != scProbe)
                {
                    scProbe.Close();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#IsServiceStarted:\tAccessed End...");
            return isStarted;
        }

        /// <summary>
        /// Returns true only if the service was Stopped, StopPending, Paused or PausePending and
        /// then reached Running within waitTime. A timeout or other exception is logged and yields
        /// false, and any other starting state returns false without acting.
        /// </summary>
        private bool StartService(string strService, int waitTime)
        {
            bool isStarted = false;
            ServiceController scProber = null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#StartService:\tAccessed Start...");

            try
            {
                scProber = new ServiceController(strService);

                if (scProber.Status.Equals(ServiceControllerStatus.Stopped) || scProber.Status.Equals(ServiceControllerStatus.StopPending)
                    || scProber.Status.Equals(ServiceControllerStatus.Paused) || scProber.Status.Equals(ServiceControllerStatus.PausePending))
                {
                    scProber.Start();
                    // Refresh discards the cached status before waiting, so WaitForStatus polls
                    // current state.
                    scProber.Refresh();
                    scProber.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(waitTime));
                    isStarted = true;
                }
            }
            catch (Exception sce)
            {
                Logger.log(Logger.LogLevel.ERR, typeof(TALBEZO_ReportMethod).ToString() + "#StartService:\t" 
                    + sce.GetType() + " Occurs:\t" + sce.Message + "\nStackTrace:\t" + sce.StackTrace);
            }
            finally
            {
                if (null != scProber)
                {
                    scProber.Close();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#StartService:\tAccessed End...");
            return isStarted;
        }

        /// <summary>
        /// Returns true only if the service was Running or StartPending and then reached Stopped
        /// within waitTime. Any exception, including a timeout, is logged and yields false.
        /// </summary>
        private bool stopService(string strService, int waitTime)
        {
            bool isStopped = false;
            ServiceController scProbe = null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#stopService:\tAccessed Start...");

            try
            {
                scProbe = new ServiceController(strService);

                if (scProbe.Status.Equals(ServiceControllerStatus.Running) || scProbe.Status.Equals(ServiceControllerStatus.StartPending))
                {
                    scProbe.Stop();
                    scProbe.Refresh();
                    scProbe.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(waitTime));
                    isStopped = true;
                }
            }
            catch (Exception sce)
            {
                Logger.log(Logger.LogLevel.ERR, typeof(TALBEZO_ReportMethod).ToString() + "#stopService:\t" 
                    + sce.GetType() + " Occurs:\t" + sce.Message + "\nStackTrace:\t" + sce.StackTrace);
            }
            finally
            {
                if (null != scProbe)
                {
                    scProbe.Close();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#stopService:\tAccessed End...");
            return isStopped;
        }

        /// <summary>
        /// Sets the start type by writing the Start DWORD under the services registry path, not
        /// through the service controller. Failure is only logged, so callers never see it.
        /// </summary>
        private void ChangeServiceCfg(string serviceName, int startMode)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#ChangeServiceCfg:\tAccessed Start...");

            string regPath = AMCommVar.RegCurColSetSrvPath + "\\" + serviceName;
            bool bResult = AMCommFun.setRegData(regPath, "Start", startMode, RegistryValueKind.DWord);
            if (!bResult)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                    typeof(TALBEZO_ReportMethod).ToString() + "#ChangeServiceCfg:\tChange service starmode failed.");
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#ChangeServiceCfg:\tAccessed End...");
        }

        /// <summary>
        /// A service counts as suppressed only when DependentService\&lt;name&gt; has
        /// SuppressServiceControl exactly "1". A missing or failed read counts as not suppressed.
        /// </summary>
        private bool IsServiceSuppressed(string strService)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#IsServiceSuppressed:\tAccessed Start...");

            string groupPath = AMCommVar.AMRegKeyRoot + "\\DependentService\\" + strService;
            bool bResult, retResult;
            object outObject;

            bResult = AMCommFun.getRegData(groupPath, "SuppressServiceControl", "0", out outObject);
            if (true == bResult && "1" == outObject.ToString())
            {
                retResult = true;
            }
            else
            {
                retResult = false;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#IsServiceSuppressed:\tAccessed End...");
            return retResult;
        }

        /// <summary>
        /// Checks for a key exactly equal to upper-case ENABLED, so a key stored as "Enabled" would
        /// not count. The keys are first copied into a string array, and a copy error is only
        /// logged.
        /// </summary>
        private bool checkEnabledFlagExist(Hashtable oInHashTable)
        {
            string[] keys = new String[oInHashTable.Count];
            bool retResult = false;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#checkEnabledFlagExist:\tAccessed Start...");

            try
            {
                oInHashTable.Keys.CopyTo(keys, 0);
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.ERR, typeof(TALBEZO_ReportMethod).ToString() + 
                    "#checkEnabledFlagExist:\t" + e.GetType() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
                
            }

            foreach (string key in keys)
            {
                if (0 == key.CompareTo("ENABLED"))
                {
                    retResult = true;
                    break;
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ReportMethod).ToString() + "#checkEnabledFlagExist:\tAccessed End...");
            return retResult;
        }

        /// <summary>
        /// Trims, then upper-cases using the current culture. Both the ignore-case comparisons in
        /// this class depend on it, and a null argument throws.
        /// </summary>
        private static string upperStr(string strToUpper)
        {
            return strToUpper.Trim().ToUpper();
        }
    }
}
