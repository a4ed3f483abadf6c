/*
 * Exposes memory monitoring over WMI. Management tasks read and change the monitoring flags,
 * thresholds and sample interval, and probes report the used size, the status and whether the
 * monitor thread runs. Every member works through the MemoryMonitor in memoryMonitor, and MemType
 * picks the memory kind for logging and for MemoryUsage.GetUsedMemorySize, so subclasses must set
 * both fields before any member is called. Tasks return 0 on success and 0xFFFFFFFF on failure,
 * and set out values to -1 where they fail. Setters that change the monitoring flag or the
 * interval signal MonitorChangeEvent so a running monitor thread reacts, and the threshold getters
 * turn default percentages into absolute sizes.
 */
using TALBEZO.AS.Common.TraceLog;
using TALBEZO.AS.Provider.GeneralInformation;
using TALBEZO.AS.Provider.Monitor;
using System;
using System.ComponentModel;
using System.Management;
using System.Management.Instrumentation;

namespace TALBEZO.AS.Provider.Memory
{
    /// <summary>
    /// メモリ監視用クラス
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_Memory : TALBEZO_Device, IDisposable
    {
        /// <summary>
        /// Holds the settings, status, cached Size and thread state that every member reads.
        /// Subclasses assign it in their static constructors, and Dispose sets it back to null.
        /// </summary>
        internal MemoryMonitor memoryMonitor;
        /// <summary>
        /// Passed to every log call and to MemoryUsage.GetUsedMemorySize, so it decides which
        /// memory kind is measured and which trace it is logged under.
        /// </summary>
        internal DeviceType MemType;

        /// <summary>
        /// メモリ監視の機能の設定取得
        /// </summary>
        /// <param name="monitor">アラート表示とオペレーションリストへの保存の設定</param>
        /// <param name="report">表示のみの設定</param>
        /// <returns>設定取得の成功失敗を返却。0：成功</returns>
        [ManagementTask]
        public uint GetFlags(out short monitor, out short report)
        {
            MemoryTraceLog.MethodStart(MemType);

            // Both flags come straight from MonitorSetting. A RegistryAccessException raised while
            // reading them is the only failure turned into an error code here.
            try
            {
                monitor = memoryMonitor.MonitorSetting.MonitorFlag;
                report = memoryMonitor.MonitorSetting.ReportFlag;
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "GetFlags:{0}:{1}", monitor, report);
            }
            catch (RegistryAccessException e)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0} {1} {2}", e.Message, e.InnerException.GetType(), e.InnerException.Message);

                // On failure both outs are -1 and 0xFFFFFFFF is returned, and this early return
                // skips the MethodEnd log.
                monitor = -1;
                report = -1;
                return 0xFFFFFFFF;
            }
            MemoryTraceLog.MethodEnd(MemType);

            return 0;
        }

        /// <summary>
        /// メモリ監視の機能を設定
        /// </summary>
        /// <param name="monitor">アラート表示とオペレーションリストへの保存の設定</param>
        /// <param name="report">表示のみの設定</param>
        /// <returns>設定変更の成功失敗を返却。0：成功</returns>
        [ManagementTask]
        public uint SetFlags(short monitor, short report)
        {
            MemoryTraceLog.MethodStart(MemType);

            // Only 0 and 1 are accepted for each flag, and the check runs before any setting is
            // touched. For example, monitor=2 with report=0 is rejected and nothing changes.
            if ((monitor != 1 && monitor != 0)
                || (report != 1 && report != 0))
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Warning, "Argument is Invalid. monitorFlag:{0} reportFlag:{1}", monitor, report);
                return 0xFFFFFFFF;
            }

            try
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, 
                    "memoryMonitor.MonitorSetting.MonitorFlag:{0} monitor:{1}", memoryMonitor.MonitorSetting.MonitorFlag, monitor);
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace,
                    "memoryMonitor.MonitorSetting.ReportFlag:{0} report:{1}", memoryMonitor.MonitorSetting.ReportFlag, report);

                //監視機能有効⇒監視機能無効の場合、アラートを確認して異常値が存在すれば破棄する
                if (memoryMonitor.MonitorSetting.MonitorFlag == 1
                    && monitor == 0)
                {
                    // StatusReset runs only on a 1-to-0 change of the monitoring flag, and it runs
                    // before the new flag is written.
                    memoryMonitor.StatusReset();
                }
                
                //監視機能フラグを無効⇒有効に変更した場合は、監視状況が初期閾値に戻るため履歴を削除します。
                short previousMonitorFlag = memoryMonitor.MonitorSetting.MonitorFlag;

                // The old flag was saved just above because, after these writes, the setting
                // already holds the new value and a change could no longer be detected.
                memoryMonitor.MonitorSetting.MonitorFlag = monitor;
                memoryMonitor.MonitorSetting.ReportFlag = report;


                //監視スレッド起動時に履歴を削除すると、履歴を削除する前に監視スレッドによって状態監視値が取得されるため、監視スレッド起動後に閾値設定してイベント発火します。
                if (memoryMonitor.MonitorThreadRunning == true && previousMonitorFlag != monitor)
                {
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "MonitorChangeEvent.Set()");
                    // The event is set only if the thread is running and the monitoring flag
                    // really changed. Writing 1 over 1, or changing only the report flag, does not
                    // wake the thread.
                    memoryMonitor.MonitorChangeEvent.Set();
                }
            }
            catch (RegistryAccessException e)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0} {1} {2}", e.Message, e.InnerException.GetType(), e.InnerException.Message);
                return 0xFFFFFFFF;
            }
            
            MemoryTraceLog.MethodEnd(MemType);
            return 0;
        }

        /// <summary>
        /// 閾値取得
        /// </summary>
        /// <param name="upper">閾値の上限</param>
        /// <param name="lower">閾値の下限</param>
        /// <returns>閾値の取得の成功失敗を返却。0：成功</returns>
        [ManagementTask]
        public uint GetThreshold(out long[] upper, out long[] lower)
        {
            MemoryTraceLog.MethodStart(MemType);
            // lower is never filled and always comes back as four zeros. upper starts as all -1 so
            // that an early failure leaves it at -1.
            lower = new long[4];
            upper = new long[] { -1, -1, -1, -1 };
            UInt64 total = 0;

            try
            {
                //使用率数値を取得
                MonitorThreshold threshold = memoryMonitor.MonitorSetting.ThresholdSet.Upper;
                // This locks the same Upper object that SetThreshold locks, so the four values are
                // read as one consistent set and not half old and half new.
                lock(threshold)
                {
                    upper[0] = threshold.Fatal;
                    upper[1] = threshold.FatalRecover;
                    upper[2] = threshold.Warning;
                    upper[3] = threshold.WarningRecover;
                }

                //レジストリの閾値がデフォルト値だったら計算後返却
                if (upper[0] == (long)DefaultThreshold.MemoryNotDefaultAny)
                {
                    // A Fatal value equal to DefaultThreshold.MemoryNotDefaultAny means the
                    // defaults apply. All four values are then recomputed from the UpperDefault
                    // percentages and the total size.
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "threshold.Fatal:-1");
                    MonitorThreshold thresholdDefault = memoryMonitor.MonitorSetting.ThresholdSet.UpperDefault;
                    // Besides giving the total, this call refreshes memoryMonitor.Size, which the
                    // Used probe then reports.
                    if (MemoryUsage.GetUsedMemorySize(MemType, out memoryMonitor.Size, out total) == false)
                    {
                        MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "GetUsedMemorySize Error");
                        return 0xFFFFFFFF;
                    }

                    // The code multiplies before it divides, and integer division truncates. With
                    // total 8192 and Fatal 95: 8192*95 = 778240, and 778240/100 = 7782.
                    upper[0] = (long)total * thresholdDefault.Fatal / 100;
                    upper[1] = (long)total * thresholdDefault.FatalRecover / 100;
                    upper[2] = (long)total * thresholdDefault.Warning / 100;
                    upper[3] = (long)total * thresholdDefault.WarningRecover / 100;
                }

                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "upper[0]:{0} upper[1]:{1} upper[2]:{2} upper[3]:{3}",
                    upper[0], upper[1], upper[2], upper[3]);
            }
            catch (Exception e)
            {
                //Nullチェック
                //RegistryAccessException：レジストリ取得失敗
                //ManagementException：GetUsedMemorySize内部でWMIアクセス失敗
                //NullReferenceException：MonitorSetting内部でMonitorSettingのインスタンス化に失敗した場合
                if (e is RegistryAccessException ||
                    e is ManagementException ||
                    e is NullReferenceException)
                {
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0}\n {1}", e.Message, e.StackTrace);

                    // upper may already be partly filled from the lock block or the default
                    // computation, so all four are reset to -1 before failing. Exception types
                    // other than the three listed are rethrown.
                    upper[0] = -1;
                    upper[1] = -1;
                    upper[2] = -1;
                    upper[3] = -1;

                    return 0xFFFFFFFF;
                }
                else
                {
                    throw;
                }
            }

            MemoryTraceLog.MethodEnd(MemType);
            return 0;
        }

        /// <summary>
        /// 閾値設定
        /// </summary>
        /// <param name="upper">閾値の上限</param>
        /// <param name="lower">閾値の下限</param>
        /// <returns>閾値の設定の成功失敗を返却。0：成功</returns>
        [ManagementTask]
        public uint SetThreshold(long[] upper, long[] lower)
        {
            MemoryTraceLog.MethodStart(MemType);

            // Only a strictly descending upper array is accepted. {90,85,80,75} passes, while
            // {90,90,80,75} fails on the first comparison. lower is never read.
            try
            {
                //閾値の正当性チェック
                if (upper[0] > upper[1] && upper[1] > upper[2] && upper[2] > upper[3])
                {
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "SetThreshold Check OK{0}:{1}:{2}:{3}", upper[0], upper[1], upper[2], upper[3]);
                    //閾値設定
                    MonitorThresholdSet threshold = memoryMonitor.MonitorSetting.ThresholdSet;
                    // Writes happen under the same lock that GetThreshold reads under. A -1 result
                    // from ThresholdSet.SetThreshold is reported as failure.
                    lock(threshold.Upper)
                    {
                        if (threshold.SetThreshold(upper) == -1)
                        {
                            MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "SetThreshold Error");
                            return 0xFFFFFFFF;
                        }
                    }
                }
                else
                {
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "SetThreshold Check Error{0}:{1}:{2}:{3}", upper[0], upper[1], upper[2], upper[3]);
                    return 0xFFFFFFFF;
                }
            }
            catch (RegistryAccessException e)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0} {1} {2}", e.Message, e.InnerException.GetType(), e.InnerException.Message);
                return 0xFFFFFFFF;
            }

            MemoryTraceLog.MethodEnd(MemType);

            return 0;
        }

        /// <summary>
        /// 閾値既定値取得
        /// </summary>
        /// <param name="upper">閾値の上限</param>
        /// <param name="lower">閾値の下限</param>
        /// <returns>閾値の取得の成功失敗を返却。0：成功</returns>
        [ManagementTask]
        public uint GetDefaultThreshold(out long[] upper, out long[] lower)
        {
            MemoryTraceLog.MethodStart(MemType);
            // lower is always four zeros. On every failure path upper is replaced by an array of
            // four -1 values.
            lower = new long[4];
            UInt64 total = 0;

            try
            {
                MonitorThreshold threshold = memoryMonitor.MonitorSetting.ThresholdSet.UpperDefault;
                // Default thresholds are stored as percentages, so the current total is needed;
                // this call also refreshes memoryMonitor.Size.
                if (MemoryUsage.GetUsedMemorySize(MemType, out memoryMonitor.Size, out total) == false)
                {
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "GetUsedMemorySize Error");
                    upper = new long[] { -1, -1, -1, -1 };
                    return 0xFFFFFFFF;
                }

                // Each default percentage is scaled to an absolute value in the same way as in
                // GetThreshold, truncating, e.g. 8192*80/100 = 6553.
                upper = new long[] { 
                    (long)total * threshold.Fatal / 100,
                    (long)total * threshold.FatalRecover / 100,
                    (long)total * threshold.Warning / 100,
                    (long)total * threshold.WarningRecover / 100};

                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "upper[0]:{0} upper[1]:{1} upper[2]:{2} upper[3]:{3}",
                    upper[0], upper[1], upper[2], upper[3]);
            }
            catch (Exception e)
            {
                //Nullチェック
                //RegistryAccessException：レジストリ取得失敗
                //ManagementException：GetUsedMemorySize内部でWMIアクセス失敗
                //NullReferenceException：MonitorSetting内部でMonitorSettingのインスタンス化に失敗した場合
                if (e is RegistryAccessException ||
                    e is ManagementException ||
                    e is NullReferenceException)
                {
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0}\n {1}", e.Message, e.StackTrace);
                
                    upper = new long[] { -1, -1, -1, -1 };
                    return 0xFFFFFFFF;
                }
                else
                {
                    throw;
                }
            }

            MemoryTraceLog.MethodEnd(MemType);
            return 0;
        }

        /// <summary>
        /// サンプリング間隔取得
        /// </summary>
        /// <param name="interval">サンプリング間隔</param>
        /// <param name="count">サンプリング回数</param>
        /// <returns>サンプリング間隔取得の成功失敗を返却。0：成功</returns>
        [ManagementTask]
        public uint GetSampleInterval(out short interval, out short count)
        {
            MemoryTraceLog.MethodStart(MemType);
            // count is never read from settings and always comes back as -1.
            count = -1;

            try
            {
                // The interval comes from the Shared part of MonitorSetting.
                interval = memoryMonitor.MonitorSetting.Shared.SampleInterval;
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "interval:{0}", interval);
            }
            catch (RegistryAccessException e)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0} {1} {2}", e.Message, e.InnerException.GetType(), e.InnerException.Message);
                interval = -1;
                return 0xFFFFFFFF;
            }

            MemoryTraceLog.MethodEnd(MemType);
            return 0;
        }

        /// <summary>
        /// サンプリング間隔設定
        /// </summary>
        /// <param name="interval">サンプリング間隔</param>
        /// <param name="count">サンプリング回数</param>
        /// <returns>サンプリング間隔設定の成功失敗を返却。0：成功</returns>
        [ManagementTask]
        public uint SetSampleInterval(short interval, short count)
        {
            MemoryTraceLog.MethodStart(MemType);

            // Only a positive interval passes, so 0 or a negative value is rejected before any
            // write. count is ignored.
            if (interval <= 0 || interval > short.MaxValue)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "Argument is Invalid. interval:{0}", interval);
                return 0xFFFFFFFF;
            }

            try
            {
                // The new interval is written to the settings first, so the woken thread reads the
                // new value when it waits again.
                memoryMonitor.MonitorSetting.Shared.SampleInterval = interval;
                //監視スレッドが動作中なら現在の待機状態を解除して、再度待機状態に入らせることによって、
                //変更後の監視間隔で動作させる。
                if (memoryMonitor.MonitorThreadRunning)
                {
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "MonitorChangeEvent.Set()");
                    memoryMonitor.MonitorChangeEvent.Set();
                }

                // The logged value is read back from the settings after the write.
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "memoryMonitor.MonitorSetting.Shared.SampleInterval:{0}", 
                    memoryMonitor.MonitorSetting.Shared.SampleInterval);
            }
            catch (RegistryAccessException e)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0} {1} {2}", e.Message, e.InnerException.GetType(), e.InnerException.Message);
                return 0xFFFFFFFF;
            }

            MemoryTraceLog.MethodEnd(MemType);
            return 0;
        }

        /// <summary>
        /// サンプリング間隔既定値取得
        /// </summary>
        /// <param name="interval">サンプリング間隔</param>
        /// <param name="count">サンプリング回数</param>
        /// <returns>サンプリング間隔取得の成功失敗を返却。0：成功</returns>
        [ManagementTask]
        public uint GetDefaultSampleInterval(out short interval, out short count)
        {
            MemoryTraceLog.MethodStart(MemType);
            // count is always -1, as in GetSampleInterval.
            count = -1;

            try
            {
                interval = memoryMonitor.MonitorSetting.Shared.SampleIntervalDefault;
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "interval:{0}", interval);
            }
            catch (RegistryAccessException e)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0} {1} {2}", e.Message, e.InnerException.GetType(), e.InnerException.Message);
                interval = -1;

                return 0xFFFFFFFF;
            }

            MemoryTraceLog.MethodEnd(MemType);
            return 0;
        }

        /// <summary>
        /// 監視スレッドを手動して起動します。
        /// </summary>
        /// <returns>起動成功時 = 0、起動失敗時 != 0</returns>
        [ManagementTask]
        public uint StartMonitoringThread()
        {
            MemoryTraceLog.MethodStart(MemType);

            // The bool result of MonitorThreadStart is mapped to 0 or 0xFFFFFFFF, and MethodEnd is
            // logged on both paths.
            if (memoryMonitor.MonitorThreadStart() == true)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "ret:true");
                MemoryTraceLog.MethodEnd(MemType);
                return 0;
            }
            else
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "ret:false");
                MemoryTraceLog.MethodEnd(MemType);
                return 0xFFFFFFFF;
            }
        }

        /// <summary>
        /// 監視スレッドを手動して停止します。
        /// </summary>
        /// <returns>停止成功時 = 0、停止失敗時 != 0</returns>
        [ManagementTask]
        public uint StopMonitoringThread()
        {
            MemoryTraceLog.MethodStart(MemType);

            // Mirrors StartMonitoringThread: true from MonitorThreadStop gives 0, and false gives
            // 0xFFFFFFFF.
            if (memoryMonitor.MonitorThreadStop() == true)
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "ret:true");
                MemoryTraceLog.MethodEnd(MemType);
               return 0;
            }
            else
            {
                MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "ret:false");
                MemoryTraceLog.MethodEnd(MemType);
                return 0xFFFFFFFF;
            }
        }

        /// <summary>
        /// Dispose処理
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done at this point, so the finalizer is not needed afterwards.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose処理本体
        /// </summary>
        /// <param name="disposing">Dispose実行中のフラグ</param>
        protected virtual void Dispose(bool disposing)
        {
            // memoryMonitor is released only on an explicit Dispose. The finalizer path, where
            // disposing is false, does nothing.
            if (disposing)
            {
                //存在する場合はDispose
                if (memoryMonitor != null)
                {
                    memoryMonitor.Dispose();
                    // Clearing the field makes a second Dispose call skip the release.
                    memoryMonitor = null;
                }
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~TALBEZO_Memory()
        {
            // Passing false keeps the finalizer from touching memoryMonitor.
            Dispose(false);
        }

        /// <summary>
        /// サーバ監視用プロパティ
        /// </summary>
        [ManagementProbe]
        public UInt64 Used
        {
            get
            {
                // Returns the last cached Size without measuring. The value is refreshed by the
                // monitor thread, Bind, the Status probe or the threshold getters.
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "memoryMonitor.Size:{0}", memoryMonitor.Size);
                return memoryMonitor.Size;
            }
        }

        /// <summary>
        /// 状態監視用プロパティ
        /// </summary>
        [ManagementProbe]
        public Int16 Status
        {
            get
            {
                MemoryTraceLog.MethodStart(MemType);
                UInt64 total;
                DeviceStatus status = DeviceStatus.Normal;

                try
                {
                    //監視スレッドが起動していない場合は、ここで値取得
                    //監視スレッドが起動している場合は、監視スレッドで取得した値(Memory.Size)を採用
                    if (memoryMonitor.MonitorThreadRunning == false)
                    {
                        MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "memoryMonitor.MonitorThreadRunning:{0}", memoryMonitor.MonitorThreadRunning);

                        //監視が停止している場合は、ここで状態を更新する。
                        //監視スレッドが動いている場合は、監視スレッドで状態を更新する。
                        if (memoryMonitor.MonitorSetting.MonitorFlag == 1)
                        {
                            MonitorThreshold threshold = memoryMonitor.MonitorSetting.ThresholdSet.Upper;

                            MemoryUsage.GetUsedMemorySize(MemType, out memoryMonitor.Size, out total);
                            // AlertMode.None updates the state without sending an alert, using the
                            // same Upper thresholds the monitor thread uses.
                            memoryMonitor.Status.UpdateAndAlert(memoryMonitor.Size, threshold, AlertMode.None); //プロバイダ内部の状態遷移のため通知不要
                            MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "memoryMonitor.Status.UpdateAndAlert:{0}", memoryMonitor.Size);
                        }
                    }
                    // If one of the three listed exceptions is caught before this line, status
                    // keeps its initial Normal value and that is returned.
                    status = memoryMonitor.Status.Status;
                    MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "memoryMonitor.Status.Status:{0}", status);
                }
                catch (Exception e)
                {
                    //Nullチェック
                    //RegistryAccessException：レジストリ取得失敗
                    //ManagementException：GetUsedMemorySize内部でWMIアクセス失敗
                    //NullReferenceException：MonitorSetting内部でMonitorSettingのインスタンス化に失敗した場合
                    if (e is RegistryAccessException ||
                        e is ManagementException ||
                        e is NullReferenceException)
                    {
                        MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "{0}\n {1}", e.Message, e.StackTrace);
                    }
                    else
                    {
                        throw;
                    }
                }

                MemoryTraceLog.MethodEnd(MemType);
                return (Int16)status;
            }
        }

        /// <summary>
        /// 監視スレッドの動作フラグ
        /// </summary>
        [ManagementProbe]
        public UInt32 ThreadRunning
        {
            get
            {
                MemoryTraceLog.MethodStart(MemType);
                MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "memoryMonitor.MonitorThreadRunning:{0}", memoryMonitor.MonitorThreadRunning);
                // The running flag is exposed as 1 or 0, not as a bool.
                if (memoryMonitor.MonitorThreadRunning == true)
                {
                    MemoryTraceLog.MethodEnd(MemType);
                    return 1;
                }
                else
                {
                    MemoryTraceLog.MethodEnd(MemType);
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// RunInstaller(true) lets the installer tools run DefaultManagementInstaller, which registers
    /// this assembly's management entities with WMI.
    /// </summary>
    [RunInstaller(true)]
    public class MyInstaller : DefaultManagementInstaller
    {
    }
}
