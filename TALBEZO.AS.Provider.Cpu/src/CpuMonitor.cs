/*
 * Runs one shared background thread that reads CPU percentages every SampleInterval seconds. On
 * each pass it feeds each registered monitor's CpuLoad, then passes the selected load and upper
 * threshold to CpuStatus.UpdateAndAlert. Each instance adds itself to a static list when
 * constructed. The loop takes its shared settings from the first monitor and exits if the list is
 * empty, so monitors must be built before the thread starts. Start and stop are serialized by a
 * lock taken with TryEnter, and CorrectMonitorThread matches the thread's state to WMI's
 * InstalledServiceMode.
 */
using TALBEZO.AS.Common.TraceLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Threading;
using TALBEZO.AS.Provider.Monitor;

namespace TALBEZO.AS.Provider.Cpu
{
    class CpuMonitor : IDisposable
    {
        internal MonitorSetting MonitorSetting;
        /// <summary>
        /// Assigned only when the monitor thread starts, so it is null before that.
        /// </summary>
        internal CpuLoad        Load;
        internal CpuStatus      Status;
        internal readonly uint DeviceIndex;
        internal static bool    MonitorThreadRunning = false;

        private static Thread   monitorThread = null;
        static private EventWaitHandle
                                stopEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        static List<CpuMonitor> monitorList = new List<CpuMonitor>(0);

        const string WmiGinfoPath = "root/TELTELOR/AS:TALBEZO_GeneralInformation=@";
        private static ManagementObject wmiGinfo;

        /// <summary>
        /// Set by UpdateInterval while histories and statuses are rebuilt.
        /// </summary>
        internal static bool    IsResetting = false;
        static private Object threadOperationLock = new Object();

        internal CpuMonitor(uint index)
        {
            this.DeviceIndex = index;
            this.MonitorSetting = MonitorSettingBuilder.Build(DeviceType.OverallCpu, index);
            this.Status = new CpuStatus(index);

            if (monitorList == null)
            {
                monitorList = new List<CpuMonitor>();
            }
            monitorList.Add(this);
        }
        // 監視スレッド起動
        internal static bool MonitorThreadStart()
        {
            // TryEnter does not wait: if another start or stop holds the lock, this returns false
            // at once.
            if (System.Threading.Monitor.TryEnter(threadOperationLock) == false)
            {
                return false;
            }

            // Cleared before the alive check, so a signal left by an earlier stop cannot end a new
            // loop on its first wait.
            stopEvent.Reset();

            if (monitorThread != null && monitorThread.IsAlive)
            {
                System.Threading.Monitor.Exit(threadOperationLock);
                return true;
            }

            monitorThread = new Thread(new ThreadStart(MonitorThreadRoutine));
            bool ret = true;
            try
            {
                monitorThread.Start();
            }
            catch (SystemException e)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "{0}:{1}", e.GetType(), e.Message);
                
                // Thread start failures of these kinds return false; others are rethrown. In every
                // case the finally block releases the lock.
                if (  e is System.Threading.ThreadStateException
                   || e is System.OutOfMemoryException
                   )
                {/* 予期しうる例外 */
                    ret = false;
                }
                else
                {/* 予期しない例外 */
                    throw;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(threadOperationLock);
            }
            return ret;
        }
        // 監視スレッド停止
        internal static bool MonitorThreadStop()
        {
            if (System.Threading.Monitor.TryEnter(threadOperationLock) == false)
            {
                return false;
            }

            if (monitorThread == null)
            {
                System.Threading.Monitor.Exit(threadOperationLock);
                return true;
            }

            // Signals the loop's wait; Join then blocks until the thread has left MonitorLoop.
            stopEvent.Set();
            bool ret = true;
            try
            {
                monitorThread.Join();
                monitorThread = null;
            }
            catch (SystemException e)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "{0}:{1}", e.GetType(), e.Message);

                if (   e is System.Threading.ThreadStateException
                   || e is System.Threading.ThreadInterruptedException
                   )
                {/* 予期しうる例外 */
                    ret = false;
                }
                else
                {/* 予期しない例外 */
                    throw;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(threadOperationLock);
            }
            return ret;
        }
        // 監視スレッド
        private static void MonitorThreadRoutine()
        {
            // Fresh loads discard any history from an earlier run. Each CpuLoad constructor also
            // sets the shared rate to 60, which UpdateInterval then replaces.
            foreach (CpuMonitor monitor in monitorList)
            {
                monitor.Load = new CpuLoad(monitor.DeviceIndex);
            }

            MonitorThreadRunning = true;
            try
            {
                MonitorLoop();
            }
            catch (RegistryAccessException e)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "{0} {1} {2}"
                            , e.Message, e.InnerException.GetType(), e.InnerException.Message);

                // A registry failure ends the thread after tracing and writing an error event; the
                // running flag is cleared in finally.
                CpuAlert.WriteGeneralEvent(EventLogEntryType.Error
                        ,"TALBEZO_Processor MonitorThread is abort. Failed to access registry.");
                return;
            }
            finally
            {
                MonitorThreadRunning = false;
            }
        }
        // 監視ループ
        private static void MonitorLoop()
        {
            if (monitorList == null || monitorList.Count == 0)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "monitorList is not build");
                CpuAlert.WriteGeneralEvent(EventLogEntryType.Error
                        ,"TALBEZO_Processor MonitorThread can not start. monitorList is not build.");
                return;
            }

            // Shared settings come from the first monitor and are re-read on every pass, so
            // interval and target changes take effect without a restart.
            MonitorSharedSetting    setting = monitorList[0].MonitorSetting.Shared;

            int sampleInterval = setting.SampleInterval;
            int currentInterval = sampleInterval;
            
            UpdateInterval(sampleInterval);

            Stopwatch   sw = Stopwatch.StartNew();
            // Takes a reading before the first wait, and again after an interval change.
            CpuPerfCount.UpdatePercent();
            while (true)
            {
                sampleInterval = setting.SampleInterval;
                if (currentInterval != sampleInterval)
                {
                    UpdateInterval(sampleInterval);
                    currentInterval = sampleInterval;
                    // With histories and stopwatch reset, the next wait is the full new interval.
                    sw.Reset();
                    CpuPerfCount.UpdatePercent();
                }
                CpuTraceLog.OutputLog(TraceLog.Trace, "ElapsedMilliseconds:{0}", sw.ElapsedMilliseconds);

                // The wait subtracts the time spent since the last wait. With a 5-second interval
                // and 300 ms of work, it waits 4700 ms; work longer than the interval clamps the
                // wait to 0.
                int wifeTimeMilliseconds = (sampleInterval * 1000) - (int)sw.ElapsedMilliseconds;
                sw.Reset();
                if (wifeTimeMilliseconds < 0)
                {
                    wifeTimeMilliseconds = 0;
                }
                // WaitOne returns true only when stopEvent is set, which ends the loop.
                if (stopEvent.WaitOne(wifeTimeMilliseconds, false))
                {
                    break;
                }
                // The stopwatch runs from here to the next wait, so it times only sampling and
                // alerting.
                sw.Start();
                
                CpuPerfCount.UpdatePercent();
                
                foreach (CpuMonitor monitor in monitorList)
                {
                    // Percent is indexed by device index; each entry holds the per-type values
                    // passed to Update.
                    monitor.Load.Update(CpuPerfCount.Percent[monitor.DeviceIndex]);
                    CpuTraceLog.OutputLog(TraceLog.Trace, "OneM:{0}", monitor.Load[LoadTarget.OneMinute]);
                }

                // MonitorTarget is cast straight to LoadTarget; a value with no matching case
                // reads the one-minute load.
                LoadTarget  loadType = (LoadTarget)(setting.MonitorTarget);
                foreach (CpuMonitor monitor in monitorList)
                {
                    if (monitor.MonitorSetting.MonitorFlag == 0)
                    {// 監視対象外
                        continue;
                    }
                    // ReportFlag 1 selects AlertMode.All; any other value selects SnmpAndLogOnly.
                    var report = monitor.MonitorSetting.ReportFlag == 1? AlertMode.All : AlertMode.SnmpAndLogOnly;
                    monitor.Status.UpdateAndAlert(monitor.Load[loadType], monitor.MonitorSetting.ThresholdSet.Upper, report);
                }
            }
        }
        /// <summary>
        /// In service mode, returns false if the thread is not running. Otherwise a running thread
        /// is stopped. A WMI or cast failure counts as non-service mode.
        /// </summary>
        internal static bool CorrectMonitorThread()
        {
            bool workInSVC = false;
            try
            {
                if (wmiGinfo == null)
                {
                    wmiGinfo = new ManagementObject(WmiGinfoPath);
                }
                // The ManagementObject is created once and cached in the static field for later
                // calls.
                workInSVC = Convert.ToBoolean(wmiGinfo["InstalledServiceMode"], CultureInfo.InvariantCulture);
            }
            catch (SystemException e)
            {
                if (e is ManagementException)
                {
                    CpuTraceLog.OutputLog(TraceLog.Error, "Failed to get InstalledServiceMode. ErrorCode:{0} {1}", ((ManagementException)e).ErrorCode, e.Message);
                }
                else if (e is System.InvalidCastException)
                {
                    CpuTraceLog.OutputLog(TraceLog.Error, "Failed to convert InstalledServiceMode. {0}", e.Message);
                }
                else
                {
                    CpuTraceLog.OutputLog(TraceLog.Error, "Failed to convert InstalledServiceMode. {0}", e.Message);
                    // Only ManagementException and InvalidCastException are absorbed; any other
                    // error is traced and rethrown.
                    throw;
                }
                workInSVC = false;
            }

            if (workInSVC == true)
            {
                if (MonitorThreadRunning == false)
                {
                    CpuTraceLog.OutputLog(TraceLog.Warning, "MonitorThread is not running");
                    return false;
                }
            }
            else
            {
                if (MonitorThreadRunning == true)
                {
                    // This branch returns true whatever MonitorThreadStop reports.
                    MonitorThreadStop();
                    CpuTraceLog.OutputLog(TraceLog.Warning, "Thread is working in Non-ServiceMode. So, stop thread.");
                }
            }
            return true;
        }
        public void Dispose()
        {
            // wmiGinfo is static, so disposing any instance disposes the object shared by all
            // monitors.
            if (wmiGinfo != null)
            {
                wmiGinfo.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates the cached WMI object and reads InstalledServiceMode once, ahead of
        /// CorrectMonitorThread. Only ManagementException is caught here.
        /// </summary>
        internal static void prefetchWmiGinfo()
        {
            try
            {
                if (wmiGinfo == null)
                {
                    wmiGinfo = new ManagementObject(WmiGinfoPath);
                }
                var unused = wmiGinfo["InstalledServiceMode"];
            }
            catch (ManagementException e)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "Failed to get InstalledServiceMode. ErrorCode:{0} {1}", e.ErrorCode, e.Message);
            }
        }

        private static void UpdateInterval(int interval)
        {
            // IsResetting stays true while the rate, histories and statuses are replaced.
            IsResetting         = true;
            CpuLoad.UpdateRate  = interval;
            foreach (CpuMonitor mon in monitorList)
            {
                mon.Load.Reset();
                // Replaces the status object so it starts again from its initial state.
                mon.Status = new CpuStatus(mon.DeviceIndex);
            }
            IsResetting         = false;
        }
    }

}
