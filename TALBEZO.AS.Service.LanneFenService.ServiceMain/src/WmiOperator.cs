/*
 * Runs the start and stop passes over the list of provider classes produced by the settings. The
 * first start pass checks each class for instances, removes every class that ended up invalid,
 * logs the remaining names and then starts them; later passes only start the classes. Stop calls
 * each remaining class's stop method in list order.
 */
using TALBEZO.AS.Common.TraceLog;
using System;
using System.Collections.Generic;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    internal class WmiOperator
    {
        List<TalbezoProviderClassInfo> providerInfoList;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_providerInfoList">Class XML at USER.</param>
        internal WmiOperator(List<TalbezoProviderClassInfo> _providerInfoList)
        {
            // The list is kept by reference, so the removals in the first pass also change the
            // caller's XmlSettings.ClassList.
            providerInfoList = _providerInfoList;
        }

        /// <summary>
        /// <para>
        /// This method starts WMI Providers.
        /// </para>
        /// </summary>
        internal void StartAllClassThread(bool isFirst)
        {
            LogUtil.Logger.OutputLog(TraceLog.Debug, "start StartAllClassThread.", Array.Empty<object>());

            if (isFirst)
            {
                // Check monitor target.
                foreach (var item in providerInfoList)
                {
                    // A COMException from ExistsMonitorTarget is not caught here and leaves this
                    // method, so the classes after it are neither checked nor started.
                    bool isTarget = item.ExistsMonitorTarget();
                    LogUtil.Logger.OutputLog(TraceLog.Information, "ExistsTarget {0}. result {1}", item.ClassName, isTarget);
                }

                // Remove not existing monitor target.
                providerInfoList.RemoveAll(info => info.IsValid == false);
                LogUtil.Logger.OutputLog(TraceLog.Information, "Monitor class list is ...", Array.Empty<object>());
                foreach(var item in providerInfoList)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Information, item.ClassName, Array.Empty<object>());
                }
            }

            foreach (var item in providerInfoList)
            {
                // Checked before each class, so a shutdown ends the pass between WMI calls; the
                // collection below is then skipped as well.
                if (LanneFenOperator.ShutdownFlag) return;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "Start {0}.", item.ClassName);
                item.Start(isFirst);
            }

            LogUtil.Logger.OutputLog(TraceLog.Debug, "start GC.collect.", Array.Empty<object>());
            // A full collection runs once per start pass, which is every 180 seconds with the
            // default interval.
            GC.Collect();
            LogUtil.Logger.OutputLog(TraceLog.Debug, "end GC.collect.", Array.Empty<object>());

            LogUtil.Logger.OutputLog(TraceLog.Debug, "end StartAllClassThread.", Array.Empty<object>());
        }

        /// <summary>
        /// <para>
        /// This method stops WMI Providers.
        /// </para>
        /// </summary>
        internal void StopAllClassThread()
        {
            LogUtil.Logger.OutputLog(TraceLog.Information, "start StopAllClassThread.", Array.Empty<object>());

            foreach (var item in providerInfoList)
            {
                LogUtil.Logger.OutputLog(TraceLog.Debug, "Stop {0}.", item.ClassName);
                item.Stop();
            }

            LogUtil.Logger.OutputLog(TraceLog.Information, "end StopAllClassThread.", Array.Empty<object>());
        }
    }
}
