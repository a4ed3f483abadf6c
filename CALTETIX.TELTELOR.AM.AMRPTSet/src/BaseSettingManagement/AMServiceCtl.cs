/*
 * Switches the Windows services tied to a base setting report on or off, and wraps
 * ServiceController for starting, stopping and registry start mode changes. AMServiceCtl reads the
 * report's enabled flag and the service names listed under its registry key at construction, and
 * AMServiceControl then builds one AMService per name. Enabling sets each service to automatic
 * start and starts it. Disabling sets it to manual and stops it, but only when CanStopService
 * finds no enabled entry under BaseSetting that still lists it. Services whose suppress value is
 * set are skipped either way, and each start or stop waits up to the time GetWaitTime reads from
 * the registry.
 */
using System;
using System.ServiceProcess;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.BaseSettingManagement
{
    /// <summary>
    /// ESMAMServiceCtl classs
    /// </summary>
    class AMServiceCtl
    {
        /// <summary>
        /// Convert.ToBoolean maps an Enabled of 0 to false and any other uint to true.
        /// </summary>
        private bool    m_bEnabled;
        /// <summary>
        /// Service names are the subkey names under the report's key plus REG_KEY_SERVICE, and
        /// m_iCount holds how many there are.
        /// </summary>
        private string[] m_strServices;
        private uint    m_iCount;

        /// <summary>
        /// Constructor of AMServiceCtl
        /// </summary>
        /// <param name="bs"></param>
        public AMServiceCtl(BSReport bs)
        {
            m_iCount = 0;
            m_bEnabled = Convert.ToBoolean(bs.Enabled);

            string strRegkey = bs.RegKey + AMConstVar.REG_KEY_SERVICE;
            AMCommFun.getSubKeyNames(strRegkey, out m_strServices, out m_iCount);
        }

        /// <summary>
        /// Start or stop related services
        /// </summary>
        public bool AMServiceControl()
        {
            // No listed services means nothing to do, which counts as success.
            if (m_iCount == 0)
            {
                return true;
            }

            AMService service;
            bool bRet = true;

            if(m_bEnabled)
            {
                // Services are handled one at a time in subkey order; the first start failure ends
                // the loop, so later services are neither reconfigured nor started.
                foreach (string strSvc in m_strServices)
                {
                    service = new AMService(strSvc);

                    // A suppressed service keeps both its start mode and its current state.
                    if (service.IsServiceSuppressed())
                    {
                        service.Dispose();
                        continue;
                    }

                    // Start mode is changed before starting; a failed registry write is only
                    // logged and the start is still attempted.
                    service.SetServiceStartMode(m_bEnabled);

                    if (!service.StartService(AMService.GetWaitTime()))
                    {
                        bRet = false;
                        break;
                    }

                    service.Dispose();
                }
            }
            else
            {

                foreach (string strSvc in m_strServices)
                {
                    service = new AMService(strSvc);

                    if (service.IsServiceSuppressed())
                    {
                        service.Dispose();
                        continue;
                    }

                    // A service still listed by an enabled entry keeps its start mode and keeps
                    // running; see CanStopService.
                    if (service.CanStopService())
                    {
                        service.SetServiceStartMode(m_bEnabled);

                        if (!service.StopService(AMService.GetWaitTime()))
                        {
                            bRet = false;
                            break;
                        }
                    }

                    service.Dispose();
                }
            }

            return bRet;
        }
    }

    /// <summary>
    /// AMService class 
    /// </summary>
    class AMService : IDisposable
    {
        /// <summary>
        /// Owned by this instance and released in Dispose; callers create one AMService per service
        /// name and dispose it after use.
        /// </summary>
        private ServiceController   m_Service;
        private string              m_strServiceName;

        /// <summary>
        /// Get wheter the service is running
        /// </summary>
        public bool IsRunning
        {
            get
            {
                // Refresh is needed because ServiceController caches Status from its last query;
                // StartPending counts as running so a service still coming up is treated as up.
                m_Service.Refresh();
                return ((m_Service.Status.Equals(ServiceControllerStatus.Running))
                    || (m_Service.Status.Equals(ServiceControllerStatus.StartPending)));
            }
        }

        /// <summary>
        /// Constructor of AMService
        /// </summary>
        public AMService(string strService)
        {
            m_strServiceName = strService;
            m_Service = new ServiceController(m_strServiceName);
        }

        /// <summary>
        /// Dispose of ServiceController
        /// </summary>
        public void Dispose()
        {
            m_Service.Dispose();
        }

        /// <summary>
        /// Start the service
        /// </summary>
        public bool StartService(uint waitTime)
        {
            try
            {
                m_Service.Refresh();
                // Already running or starting means true is returned without waiting; otherwise
                // Start is followed by a wait for Running.
                if (!(m_Service.Status.Equals(ServiceControllerStatus.Running))
                    && !(m_Service.Status.Equals(ServiceControllerStatus.StartPending)))
                {
                    m_Service.Start();
                    // WaitForStatus throws System.ServiceProcess.TimeoutException when the wait
                    // runs out, so a slow start lands in the catch and returns false even if the
                    // service comes up later; e.g. a waitTime of 30000 allows 30 seconds.
                    m_Service.WaitForStatus(ServiceControllerStatus.Running, 
                                            TimeSpan.FromMilliseconds(waitTime));
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(AMService).ToString() + "#StartService:\t"
                    + "Start " + m_strServiceName + " failed.");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(AMService).ToString() + "#StartService:\t" + e.GetType().ToString()
                    + " Occurs:\t" + e.Message + "\n"
                    + "StackTrace:\t" + e.StackTrace);
                return false;
            }
            finally
            {
                // The finally block logs the final status on every path where it can be read,
                // including the failure path that returns false.
                try
                {
                    m_Service.Refresh();

                    Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, 
                        typeof(AMService).ToString() + "#StartService:\t"
                        + "The status of " + m_strServiceName + " is " + m_Service.Status);
                }
                catch (InvalidOperationException)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Stop the service
        /// </summary>
        public bool StopService(uint waitTime)
        {
            try
            {
                m_Service.Refresh();
                // Mirror of StartService: a service already stopped or stopping returns true at
                // once, so a StopPending service may still be running when the caller continues.
                if (!(m_Service.Status.Equals(ServiceControllerStatus.Stopped))
                    && !(m_Service.Status.Equals(ServiceControllerStatus.StopPending)))
                {
                    m_Service.Stop();
                    // A timeout here likewise throws and returns false; waitTime is taken as
                    // milliseconds, e.g. 60000 allows one minute.
                    m_Service.WaitForStatus(ServiceControllerStatus.Stopped,
                                            TimeSpan.FromMilliseconds(waitTime));
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(AMService).ToString() + "#StopService:\t"
                    + "Stop " + m_strServiceName + " failed.");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(AMService).ToString() + "#StopService:\t" + e.GetType().ToString()
                    + " Occurs:\t" + e.Message + "\n"
                    + "StackTrace:\t" + e.StackTrace);
                return false;
            }
            finally
            {
                try
                {
                    // Refresh and Status throw InvalidOperationException when the service cannot
                    // be queried, e.g. it is not installed; that is swallowed so logging the
                    // status never replaces the method's result.
                    m_Service.Refresh();

                    Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                        typeof(AMService).ToString() + "#StopService:\t"
                        + "The status of " + m_strServiceName + " is " + m_Service.Status);
                }
                catch (InvalidOperationException)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Check wheter the target service is suppressed
        /// </summary>
        /// <returns></returns>
        public bool IsServiceSuppressed()
        {
            string strRegkey = AMConstVar.REG_KEY_DEPENDENT + m_strServiceName;
            object ret = null;
            AMCommFun.getRegData(strRegkey, AMConstVar.REG_VALUE_SUPPRESSSERVICECONTROL, 0, out ret);

            // Anything but a boxed Int32 of 0 counts as suppressed, so a value of 2, or a value
            // returned as another type, also suppresses control.
            return !(ret.Equals(0));
        }

        /// <summary>
        /// Set service start mode
        /// </summary>
        /// <param name="bEnabled"></param>
        public void SetServiceStartMode(bool bEnabled)
        {
            // Writes the service's Start value directly instead of going through the service
            // manager; ServiceStartMode.Automatic and Manual are 2 and 3, the DWORD values that
            // key holds.
            string strRegkey = AMConstVar.REG_KEY_SYS_CCS_SERVICES + m_strServiceName;
            bool bRet = false;

            if (bEnabled)
            {
                bRet = AMCommFun.setRegData(strRegkey, AMConstVar.REG_VALUE_START,
                                                ServiceStartMode.Automatic, Microsoft.Win32.RegistryValueKind.DWord);
            }
            else
            {
                bRet = AMCommFun.setRegData(strRegkey, AMConstVar.REG_VALUE_START,
                                                ServiceStartMode.Manual, Microsoft.Win32.RegistryValueKind.DWord);
            }

            if (!bRet)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(AMService).ToString() + "#SetServiceStartMode:\t"
                    + "Change service start mode failed.(" + m_strServiceName + ")");
            }
        }

        /// <summary>
        /// Whether the service can be stopped
        /// </summary>
        /// <returns></returns>
        public bool CanStopService()
        {
            bool    bRet = false;
            uint    uiCnt = 0;
            // Layout walked below: BaseSetting, then one subkey per entry, then one per API under
            // it; each API key holds an Enabled value and a Service subkey whose own subkeys are
            // named after the services it needs.
            string  strRegkey = AMConstVar.REG_KEY_ESMALERTMAN + "\\BaseSetting";
            string[] strSubKeys;
            string[] strMonitorStatusApis;

            // Any registry read failure answers false, so when in doubt the service is left
            // running.
            bRet = AMCommFun.getSubKeyNames(strRegkey, out strSubKeys, out uiCnt);
            if (!bRet)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(AMService).ToString() + "#CanStopService:\t"
                    + "getSubKeyNames failed.(" + strRegkey + ")");
                return (false);
            }
            foreach (string strSubKey in strSubKeys)
            {
                string Key = strRegkey + "\\" + strSubKey;
                bRet = AMCommFun.getSubKeyNames(Key, out strMonitorStatusApis, out uiCnt);
                if (!bRet)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                        typeof(AMService).ToString() + "#CanStopService:\t"
                        + "getSubKeyNames failed.(" + Key + ")");
                    return (false);
                }
                foreach (string strMonitorStatusApi in strMonitorStatusApis)
                {
                    string Key1 = Key + "\\" + strMonitorStatusApi;
                    object ret;
                    bRet = AMCommFun.getRegData(Key1, AMConstVar.REG_VALUE_ENABLED, AMConstVar.METHOD_DISABLED, out ret);
                    if (!bRet)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                            typeof(AMService).ToString() + "#CanStopService:\t"
                            + "getRegData failed.(" + strMonitorStatusApi + ":" + AMConstVar.REG_VALUE_ENABLED + ")");
                        return (false);
                    }
                    // Only enabled APIs hold a service; e.g. if BaseSetting\X\Y has Enabled 1 and
                    // a Service subkey named after this service, the method returns false at once.
                    if (ret.Equals(1))
                    {
                        string Key2 = Key1 + "\\Service\\" + m_strServiceName;
                        bRet = AMCommFun.checkSubKey(Key2);
                        if (bRet)
                        {
                            return (false);
                        }
                    }
                }
            }

            // No enabled API refers to this service, so it may be stopped.
            return (true);
        }

        /// <summary>
        /// Get the WaitTime of StartSerivce and Stop Service
        /// </summary>
        /// <returns></returns>
        public static uint GetWaitTime()
        {
            // Falls back to DEFAULT_WAITTIME when the read fails or the stored value cannot be
            // converted; Convert.ToUInt32 throws on negative or non-numeric values, and the
            // assignment is then skipped.
            uint waitTime = AMConstVar.DEFAULT_WAITTIME;
            try
            {
                object ret = null;
                bool bRet = AMCommFun.getRegData(AMConstVar.REG_KEY_AMSADM, AMConstVar.REG_VALUE_WAITTIME,
                                                AMConstVar.DEFAULT_WAITTIME, out ret);
                if (bRet)
                {
                    // StartService and StopService take the result as milliseconds.
                    waitTime = Convert.ToUInt32(ret);
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(AMService).ToString() + "#GetWaitTime:\t" + e.GetType().ToString()
                    + " Occurs:\t" + e.Message + "\n"
                    + "StackTrace:\t" + e.StackTrace);
            }

            return waitTime;
        }
    }
}
