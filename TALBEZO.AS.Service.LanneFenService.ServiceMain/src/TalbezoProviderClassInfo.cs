/*
 * Tracks one monitored WMI provider class in the root/TELTELOR/AS namespace and drives it through
 * its own start and stop methods. Start reads the class's first instance. If its ThreadRunning
 * property is 1, the error count resets; otherwise the start method is invoked again and, after
 * the first pass, the failure is counted and reported. Once the count reaches the configured
 * maximum, or the class has no instances, isValid turns false and the class is skipped from then
 * on. Exceptions in Start and Stop are logged and reported as events unless the service is
 * shutting down.
 */
using TALBEZO.AS.Common.Alert;
using TALBEZO.AS.Common.TraceLog;
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    internal class TalbezoProviderClassInfo
    {
        /// <summary>
        /// Name of the WMI class and the names of its parameterless start and stop methods, as
        /// given to the constructor.
        /// </summary>
        string className;
        string startMethod;
        string stopMethod;
        /// <summary>
        /// Failures counted since the thread was last seen running. It is compared with
        /// maxerrorCount, so a maximum of 3 disables the class on its third counted failure, and a
        /// maximum of 0 or less disables it on the first.
        /// </summary>
        int errorCount;
        int maxerrorCount;
        /// <summary>
        /// Starts true and only ever turns false; nothing in this class sets it back.
        /// </summary>
        private bool isValid = true;
        /// <summary>
        /// Set when the previous Start ended in a counted exception, so the next pass does not
        /// count the same failure a second time when it finds the thread stopped.
        /// </summary>
        bool isException = false;

        private const string threadRunningPropertyName = "ThreadRunning";

        private const uint stopThreadEventId = 2147492753; // スレッドの停止失敗
        private const uint invalidClassEventId = 3221234578; // 監視対象が不正
        private const uint managementExceptionEventId = 3221234580; // ManagementException
        private const uint wmiExceptionEventId = 3221234581; // 監視異常
        private const uint stopFailedEventId = 3221234583; // サービス停止失敗
        /// <summary>
        /// A COM error code that is handled like ShutdownFlag: the failure is logged but neither
        /// reported nor counted.
        /// </summary>
        private const int shutdownComErrCode = -2147023781;


        internal string ClassName => className;

        internal bool IsValid => isValid;

        internal TalbezoProviderClassInfo(string className, string startMethod, string stopMethod, int maxerrorCount)
        {
            this.className = className;
            this.startMethod = startMethod;
            this.stopMethod = stopMethod;
            this.maxerrorCount = maxerrorCount;
        }

        /// <summary>
        /// <para>
        /// This method starts WMI Provider class, checks if former process is running.
        /// In case of normal exit, errorcount should clear.
        /// In case of failed exit, errorcount should up.
        /// </para>
        /// </summary>
        /// <param name="isFirst">true at the first start</param>
        internal void Start(bool isFirst)
        {
            LogUtil.Logger.OutputLog(TraceLog.Debug, "start Start. class:{0} isFirst:{1}", className, isFirst);

            // A class disabled after the first pass stays in the operator's list, and this check
            // turns each later call into a no-op.
            if (!IsValid)
            {
                LogUtil.Logger.OutputLog(TraceLog.Debug, "class({0}) is invalid. end.", className);
                return;
            }

            try
            {
                start(isFirst);
                // Reached whenever start returns without throwing, including the paths that found
                // the thread running or disabled the class.
                isException = false;
            }
            catch (ManagementException ex)
            {
                string[] values = { className };
                LogUtil.Logger.OutputLog(TraceLog.Error, "ManagementException! class:{0} errorcode:{1}\nMessage:{2}\nStack:{3}", className, ex.ErrorCode, ex.Message, ex.StackTrace);
                // During shutdown the failure is only logged: no event is written and no error is
                // counted.
                if (LanneFenOperator.ShutdownFlag) return;
                EventUtil.PutEventLog(wmiExceptionEventId, values);
                isException = true;
                UpErrorCount();
            }
            catch (COMException ex)
            {
                string[] values = { className };
                LogUtil.Logger.OutputLog(TraceLog.Error, "ComException! class:{0} HResult:{1}\nMessage:{2}\nStack:{3}", className, ex.ErrorCode, ex.Message, ex.StackTrace);
                if (LanneFenOperator.ShutdownFlag || ex.ErrorCode == shutdownComErrCode) return;
                EventUtil.PutEventLog(wmiExceptionEventId, values);
                isException = true;
                UpErrorCount();
            }
            catch (Exception ex)
            {
                string[] values = { className };
                LogUtil.Logger.OutputLog(TraceLog.Error, "Exception! class:{0}\nMessage:{1}\nStack:{2}", className, ex.Message, ex.StackTrace);
                if (LanneFenOperator.ShutdownFlag) return;
                EventUtil.PutEventLog(wmiExceptionEventId, values);
                isException = true;
                UpErrorCount();
            }

            LogUtil.Logger.OutputLog(TraceLog.Trace, "end Start.", Array.Empty<object>());
        }

        private void start(bool isFirst)
        {
            using (var manCls = new ManagementClass("root/TELTELOR/AS", className, null))
            {
                using (var manObjCollection = manCls.GetInstances())
                {
                    // No instances means there is nothing to watch, so the class is reported and
                    // disabled permanently.
                    if (manObjCollection.Count == 0)
                    {
                        string[] values = { className };
                        LogUtil.Logger.OutputLog(TraceLog.Error, "instance count is 0.", Array.Empty<object>());
                        EventUtil.PutEventLog(invalidClassEventId, values);
                        isValid = false;
                        return;
                    }

                    // Only the first instance is examined; every branch below returns inside the
                    // loop.
                    foreach (ManagementObject obj in manObjCollection)
                    {
                        // already running
                        if ((uint)obj[threadRunningPropertyName] == 1)
                        {
                            // The provider thread is alive, so earlier failures no longer count
                            // toward the maximum.
                            errorCount = 0;
                            LogUtil.Logger.OutputLog(TraceLog.Debug, "ThreadRunning is true. end.", Array.Empty<object>());
                            return;
                        }

                        // On a later pass, a stopped thread counts as one failure unless the
                        // previous pass already counted an exception. For example, with a maximum
                        // of 3, three checks in a row that find it stopped disable the class on
                        // the third, and the start method is then not called.
                        if (!isFirst && !isException) UpErrorCount();
                        if (!IsValid) return;
                        LogUtil.Logger.OutputLog(TraceLog.Information, "class:{0} start. method:{1}", className, startMethod);
                        if (!isFirst)
                        {
                            string[] values = { className };
                            // Later passes report the stopped thread as an event before restarting
                            // it; the first pass starts it without an event.
                            EventUtil.PutEventLog(stopThreadEventId, values);
                        }
                        // The return value of InvokeMethod is only logged and is not checked.
                        var returnValue = obj.InvokeMethod(startMethod, null);
                        LogUtil.Logger.OutputLog(TraceLog.Information, "result:{0}", returnValue);
                        return;
                    }
                }
            }            
        }

        private void UpErrorCount()
        {
            errorCount++;
            LogUtil.Logger.OutputLog(TraceLog.Warning, "class:{0} errorcount up. {1}", className, errorCount);
            string[] values = { className };
            // Reaching the maximum disables the class for good and writes the same invalid-target
            // event that is used when a class has no instances.
            if (errorCount >= maxerrorCount)
            {
                LogUtil.Logger.OutputLog(TraceLog.Error, "class{0} errorcount max. count:{1}", className, errorCount);
                isValid = false;
                EventUtil.PutEventLog(invalidClassEventId, values);
            }
            LogUtil.Logger.OutputLog(TraceLog.Warning, "end.", Array.Empty<object>());
        }

        /// <summary>
        /// <para>
        /// This method stops WMI Provider classes.
        /// </para>
        /// </summary>
        internal void Stop()
        {
            LogUtil.Logger.OutputLog(TraceLog.Trace, "start Stop. class:{0}", className);

            try
            {
                stop();
            }
            catch (COMException ex)
            {
                string[] values = { className };
                LogUtil.Logger.OutputLog(TraceLog.Error, "COMException! class:{0} errorcode:{1}\nMessage:{2}\nStack:{3}", className, ex.ErrorCode, ex.Message, ex.StackTrace);
                if (LanneFenOperator.ShutdownFlag || ex.ErrorCode == shutdownComErrCode) return;
                EventUtil.PutEventLog(stopFailedEventId, values);
            }
            catch (ManagementException ex)
            {
                string[] values = { className };
                LogUtil.Logger.OutputLog(TraceLog.Error, "ManagementException! class:{0} errorcode:{1}\nMessage:{2}\nStack:{3}", className, ex.ErrorCode, ex.Message, ex.StackTrace);
                if (LanneFenOperator.ShutdownFlag) return;
                EventUtil.PutEventLog(stopFailedEventId, values);
            }
            catch (Exception ex)
            {
                string[] values = { className };
                LogUtil.Logger.OutputLog(TraceLog.Error, "Exception! class:{0}\nMessage:{1}\nStack:{2}", className, ex.Message, ex.StackTrace);
                if (LanneFenOperator.ShutdownFlag) return;
                EventUtil.PutEventLog(stopFailedEventId, values);
            }

            LogUtil.Logger.OutputLog(TraceLog.Trace, "end Stop.", Array.Empty<object>());
        }

        private void stop()
        {
            using (var manCls = new ManagementClass("root/TELTELOR/AS", className, null))
            {
                using (var manObjCollection = manCls.GetInstances())
                {
                    // Unlike start, an empty instance list here is only logged; the class is not
                    // disabled and no event is written.
                    if (manObjCollection.Count == 0)
                    {
                        LogUtil.Logger.OutputLog(TraceLog.Error, "instance count is 0.", Array.Empty<object>());
                        return;
                    }

                    // Invokes the stop method on the first instance only, without checking
                    // ThreadRunning first.
                    foreach (ManagementObject obj in manObjCollection)
                    {
                        LogUtil.Logger.OutputLog(TraceLog.Information, "class:{0} stop. method:{1}", className, stopMethod);
                        var returnValue = obj.InvokeMethod(stopMethod, null);
                        LogUtil.Logger.OutputLog(TraceLog.Information, "result:{0}", returnValue);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Called on the first pass to decide whether the class stays monitored. No instances or a
        /// ManagementException disables it, while a COMException is rethrown to the caller and
        /// leaves isValid as it was.
        /// </summary>
        internal bool ExistsMonitorTarget()
        {
            LogUtil.Logger.OutputLog(TraceLog.Debug, "start ExistsMonitorTarget. class:{0}", className);

            try
            {
                using (var manCls = new ManagementClass("root/TELTELOR/AS", className, null))
                {
                    using (var manObjCollection = manCls.GetInstances())
                    {
                        if (manObjCollection.Count == 0)
                        {
                            LogUtil.Logger.OutputLog(TraceLog.Warning, "instance count is 0.", Array.Empty<object>());
                            isValid = false;
                            return false;
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                // A NotFound status is only logged, while other management errors also write an
                // event; both cases disable the class.
                if (ex.ErrorCode == ManagementStatus.NotFound)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Error, "ManagementException(NotFound)! Class:{0}\n Stack{1}", ClassName, ex.StackTrace);
                }
                else
                {
                    LogUtil.Logger.OutputLog(TraceLog.Error, "ManagementException! errorcode:{0}\n message:{1}\n Stack:{2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                    string[] values = { className };
                    EventUtil.PutEventLog(managementExceptionEventId, values);
                }
                isValid = false;
                return false;
            }
            catch (COMException ex)  // 対象WMIのサーバーに接続できない場合はvalidに設定しない
            {
                LogUtil.Logger.OutputLog(TraceLog.Warning, "COMException! HResult{0} Class:{1}\n Stack{2}", ex.ErrorCode, ClassName, ex.StackTrace);
                throw;
            }

            LogUtil.Logger.OutputLog(TraceLog.Debug, "end ExistsMonitorTarget.", Array.Empty<object>());
            return true;
        }
    }
}
