/*
 * Tracks one monitored value across Normal, Warning and Error with hysteresis. DecideNext compares
 * each new measurement to four thresholds and moves the state only when a trigger or recovery
 * level is crossed, returning the new state and the alert to raise. Status starts as Normal and
 * persists between calls, so each result depends on the earlier calls.
 */
using TraceLog = TALBEZO.AS.Common.TraceLog;
using System;

namespace TALBEZO.AS.Provider.Monitor
{
    /// <summary>
    /// 閾値監視オブジェクトらの状態を管理するステートマシンクラスです。 
    /// </summary>
    public class StateMachine
    {
        /// <summary>
        /// 状態インデックス：Fatal状態
        /// </summary>
        const int fatal = 0;
        /// <summary>
        /// 状態インデックス：FetalRecover状態
        /// </summary>
        const int fatalRecover = 1;
        /// <summary>
        /// 状態インデックス：Warning状態
        /// </summary>
        const int warning = 2;
        /// <summary>
        /// 状態インデックス：WarningRecover状態
        /// </summary>
        const int warningRecover = 3;

        /// <summary>
        /// 現在の状態を保持します。
        /// </summary>
        public DeviceStatus Status { get; private set; } 

        /// <summary>
        /// 本クラスのコンストラクタです。
        /// </summary>
        public StateMachine()
        {
            Status = DeviceStatus.Normal;
        }

        /// <summary>
        /// 次の状態を判定します。
        /// </summary>
        /// <param name="current">計測値</param>
        /// <param name="threshold">閾値[0]:Fatal [1]:FatalRecover [2]:Warning [3]:WarningRecover</param>
        /// <param name="nextStatus">次の状態</param>
        /// <param name="alert">メッセージ情報</param>
        public void DecideNext(long current, long[] threshold, out DeviceStatus nextStatus, out Alert alert)
        {
            // A null or wrongly sized array throws before Status is touched.
            if (threshold == null || threshold.Length != 4)
            {
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "threshold is unjust.");
                throw new ArgumentException(MonitorResource.INTERNAL_ERROR_MESSAGE);
            }

            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start. current:{0} status:{1} threshold:{2},{3},{4},{5}", current, Status ,threshold[3], threshold[2], threshold[1], threshold[0]);
            alert = Alert.Nothing;
            // Example with thresholds 90,80,70,60 (Fatal, FatalRecover, Warning, WarningRecover):
            // from Normal, 75 gives Warning with a Warning alert and 95 gives Error with a Fatal
            // alert.
            if (Status == DeviceStatus.Normal)
            {
                if (current < threshold[warning])
                {
                    Status = DeviceStatus.Normal;
                    alert = Alert.Nothing;
                }
                else if ((threshold[warning] <= current) && (current < threshold[fatal]))
                {
                    Status = DeviceStatus.Warning;
                    alert = Alert.Warning;
                }
                else if (threshold[fatal] <= current)
                {
                    Status = DeviceStatus.Error;
                    alert = Alert.Fatal;
                }
            }
            else if (Status == DeviceStatus.Warning)
            {
                // Recovery needs the value to reach WarningRecover, not just fall below Warning;
                // with the same thresholds, 65 stays Warning without an alert and 60 returns to
                // Normal with WarningRecover.
                if (current <= threshold[warningRecover])
                {
                    Status = DeviceStatus.Normal;
                    alert = Monitor.Alert.WarningRecover;
                }
                else if ((threshold[warningRecover] < current) && (current < threshold[fatal]))
                {
                    Status = DeviceStatus.Warning;
                    alert = Alert.Nothing;
                }
                else if (threshold[fatal] <= current)
                {
                    Status = DeviceStatus.Error;
                    alert = Alert.Fatal;
                }
            }
            else // Error
            {
                // Any Status other than Normal or Warning lands here. From Error, 85 stays Error,
                // 80 drops to Warning with FatalRecover, and 55 goes straight to Normal with
                // WarningRecover, skipping the FatalRecover alert.
                if (current <= threshold[warningRecover])
                {
                    Status = DeviceStatus.Normal;
                    alert = Alert.WarningRecover;
                }
                else if ((threshold[warningRecover] < current) && (current <= threshold[fatalRecover]))
                {
                    Status = DeviceStatus.Warning;
                    alert = Alert.FatalRecover;
                }
                else if (threshold[fatalRecover] < current)
                {
                    Status = DeviceStatus.Error;
                    alert = Alert.Nothing;
                }
            }

            // nextStatus always equals the updated Status property.
            nextStatus = Status;

            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "end. _alert:{0} (next)Status:{1}" , alert, nextStatus);
            return;
        }
    }
}
