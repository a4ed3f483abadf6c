/*
 * Runs the monitoring loop on its own thread: it reads the XML settings, starts every listed WMI
 * provider class, optionally runs the fallback monitor, and then sets StartServiceEvent so the
 * service's start call can return. After that it re-checks the classes every MonitorInterval
 * seconds until ServiceStopFlag is set and StopServiceEvent wakes it. It then stops the classes
 * unless the system is shutting down. The stop side must set the flag before the event, because
 * the woken loop reads the flag to decide whether to exit.
 */
using TALBEZO.AS.Common.TraceLog;
using System;
using System.Globalization;
using System.ServiceProcess;
using System.Threading;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    /// <summary>
    /// <para>
    /// This class is body of TalbezoWmiProvider service.
    /// </para>
    /// </summary>
    internal class LanneFenOperator : IDisposable
    {
        /// <summary>
        /// Registry defaults, each overridden by its registry value: 1 means check periodically,
        /// 180 is the number of seconds between checks, and 1 means stop the providers on a normal
        /// service stop.
        /// </summary>
        private const int defaultMonitorThread = 1;
        private const int defaultMonitorInterval = 180;
        private const int defaultStopThread = 1;
        private const string monitorThreadRegName = "MonitorThread";
        private const string intervalRegName = "MonitorInterval";
        private const string stopThreadRegName = "StopThread";
        private const uint xmlFailedEventId = 3221234582; // XMLパース失敗する場合
        private const uint fallBackFailedEventId = 3221234579; // デフォルト監視失敗する場合


        /// <summary>
        /// Static, so the service passed to the most recently constructed operator is the one that
        /// Monitor stops when the settings are unusable.
        /// </summary>
        private static ServiceBase commonService;
        private bool serviceStopFlag = false;
        /// <summary>
        /// This is static because TalbezoProviderClassInfo and WmiOperator read it without holding an
        /// operator reference.
        /// </summary>
        private static bool shutdownFlag = false;
        private ManualResetEvent startServiceEvent = new ManualResetEvent(false);
        private ManualResetEvent stopServiceEvent = new ManualResetEvent(false);


        /// <summary>
        /// <para>
        /// This property gives an event of startup.
        /// </para>
        /// </summary>
        internal ManualResetEvent StartServiceEvent => startServiceEvent;

        /// <summary>
        /// <para>
        /// This property gives an event of stop.
        /// </para>
        /// </summary>
        internal ManualResetEvent StopServiceEvent => stopServiceEvent;

        /// <summary>
        /// <para>
        /// This property gives ServiceStopFlag.
        /// </para>
        /// </summary>
        internal bool ServiceStopFlag 
        {
            get { return serviceStopFlag; }
            set { serviceStopFlag = value; }
        }

        /// <summary>
        /// <para>
        /// This property gives ShutdownFlag.
        /// </para>
        /// </summary>
        internal static bool ShutdownFlag 
        {
            get { return shutdownFlag; }
            set { shutdownFlag = value; }
        }

        /// <summary>
        /// <para>
        /// constructor
        /// </para>
        /// </summary>
        internal LanneFenOperator(ServiceBase _commonService) 
        {
            commonService = _commonService;
        }

        /// <summary>
        /// <para>
        /// release object.
        /// </para>
        /// </summary>
        public void Dispose()
        {
            // Closing should wait until the monitor thread no longer waits on or sets these
            // events, because a closed event can do neither.
            if (stopServiceEvent != null) stopServiceEvent.Close();
            if (startServiceEvent != null) startServiceEvent.Close();
        }

        /// <summary>
        /// <para>
        /// This method activates WMI Provider and check and restart.
        /// </para>
        /// </summary>
        internal void Monitor()
        {
            LogUtil.Logger.OutputLog(TraceLog.Information, "start Monitor.", Array.Empty<object>());

            // reading XML and setting
            XmlSettings xmlSettings = XmlUtil.AnalyzeLannefenXml();
            // An invalid parse or an empty class list stops the whole service after reporting an
            // event. StartServiceEvent is never set on this path, so the starting service waits
            // out its full timeout.
            if ((!xmlSettings.IsValid) || (xmlSettings.ClassList.Count == 0))
            {
                EventUtil.PutEventLog(xmlFailedEventId);
                LogUtil.Logger.OutputLog(TraceLog.Error, "end Monitor and CommonService.", Array.Empty<object>());
                commonService.Stop();
                return;
            }
            // The first pass, run with true, also drops classes that have no instances, so later
            // passes only cover the classes that were found.
            WmiOperator wmiOperator = new WmiOperator(xmlSettings.ClassList);

            // first time
            wmiOperator.StartAllClassThread(true);

            if (xmlSettings.IsCallFallback)
            {
                LogUtil.Logger.OutputLog(TraceLog.Information, "Fallbackmonior is enable.", Array.Empty<object>());
                if (!FallbackOperator.StartMonitorFallback())
                {
                    EventUtil.PutEventLog(fallBackFailedEventId);
                }
            }
            // Set only after the first pass and the fallback, so the service's start call waits
            // for the providers to be launched, up to its own timeout.
            StartServiceEvent.Set();

            // waiting
            int monitorThread = Convert.ToInt32(RegistryUtil.GetLanneFenRegValue(LanneFenOperator.monitorThreadRegName, defaultMonitorThread), System.Globalization.CultureInfo.InvariantCulture);
            int interval = Convert.ToInt32(RegistryUtil.GetLanneFenRegValue(intervalRegName, defaultMonitorInterval), System.Globalization.CultureInfo.InvariantCulture);
            LogUtil.Logger.OutputLog(TraceLog.Information, "MonitorThread:{0} MonitorInterval:{1}", monitorThread, interval);
            while (!ServiceStopFlag)
            {
                // [MonitorThread = 0]
                if (monitorThread == 0)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Information, "wait for StopServiceEvent eternally.", Array.Empty<object>());
                    StopServiceEvent.WaitOne();
                    break;
                }

                // Wakes early on the stop event, otherwise after interval seconds (180 gives
                // 180000 ms), then runs a pass with isFirst false.
                StopServiceEvent.WaitOne(interval * 1000, false);

                // Stop service.
                if (ServiceStopFlag)
                {
                    break;
                }
                wmiOperator.StartAllClassThread(false);
            }

            // On system shutdown the providers are left running and no further WMI calls are made.
            if (ShutdownFlag)
            {
                LogUtil.Logger.OutputLog(TraceLog.Information, "System shutdown. Thread ends.", Array.Empty<object>());
                return;
            }

            // ServiceStopFlag is true.
            LogUtil.Logger.OutputLog(TraceLog.Information, "ServiceStopFlag is true.", Array.Empty<object>());
            // A nonzero StopThread value (default 1) makes a normal service stop also invoke each
            // class's stop method.
            int stopThread = (int)RegistryUtil.GetLanneFenRegValue(stopThreadRegName, defaultStopThread);
            LogUtil.Logger.OutputLog(TraceLog.Information, "stopThread:{0}", stopThread);
            if (stopThread != 0) wmiOperator.StopAllClassThread();

            LogUtil.Logger.OutputLog(TraceLog.Information, "end Monitor.", Array.Empty<object>());
        }
    }
}
