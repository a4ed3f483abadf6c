/*
 * Holds the monitoring settings for one device, identified by type and index: a monitor flag and a
 * report flag, each kept as a DWORD in the registry, plus the shared per-type settings and a
 * threshold set. Each flag is read from the registry on its first get and cached after that, and
 * each set writes to the registry before it updates the cache. A first get and every set of either
 * flag signal the auto-reset MonitorFlagChanged event, so a waiting thread is released. The event
 * is created in the constructor and released by Dispose, so flags should not be read or written
 * after Dispose.
 */
using TALBEZO.AS.Common.TraceLog;
using System;
using System.Globalization;
using System.Threading;

namespace TALBEZO.AS.Provider.Monitor
{
    /// <summary>
    /// 監視設定クラス
    /// </summary>
    public sealed class MonitorSetting : IDisposable
    {
        /// <summary>
        /// レジストリのフォルダ
        /// </summary>
        private const string settingPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\FLAGS\";

        /// <summary>
        /// アラート有効/無効状態設定保存用レジストリパスを作成する際に追加する文字列
        /// </summary>
        private const string addPathForAlert = "Alert";

        /// <summary>
        /// 監視無効
        /// </summary>
        private const int defaultFlag = 0;

        /// <summary>
        /// 監視有効/無効設定値の保持
        /// </summary>
        private Nullable<short> privateMonitorFlag;

        /// <summary>
        /// アラート有効/無効設定値の保持
        /// </summary>
        private Nullable<short> privateReportFlag;

        #region プロパティ

        /// <summary>
        /// デバイスのタイプ
        /// </summary>
        public DeviceType DeviceType { get; private set; }

        /// <summary>
        /// デバイスのインデックス
        /// </summary>
        public uint DeviceIndex { get; private set; }

        /// <summary>
        /// 監視共通設定
        /// </summary>
        public MonitorSharedSetting Shared { get; private set; }

        /// <summary>
        /// しきい値
        /// </summary>
        public MonitorThresholdSet ThresholdSet { get; private set; }

        /// <summary>
        /// 監視有効/無効設定の変更通知
        /// </summary>
        public EventWaitHandle MonitorFlagChanged { get; set; }

        /// <summary>
        /// 監視有効/無効設定値
        /// </summary>
        public short MonitorFlag
        {
            get
            {
                // A null cache means the value has not been loaded yet; the registry is read once,
                // with defaultFlag (0) passed as the fallback.
                if (!privateMonitorFlag.HasValue)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Debug, "first get.");
                    int data = defaultFlag;
                    RegistryAccess.GetDword((settingPath + this.DeviceType.ToString()),
                                this.DeviceIndex.ToString(CultureInfo.InvariantCulture),
                                MonitorSetting.defaultFlag,
                                out data);
                    // The int-to-short cast truncates in the default unchecked context; for
                    // example, a stored 65537 becomes 1.
                    this.privateMonitorFlag = (short)data;
                    // The event fires on the first load as well as on a change, so a waiter wakes
                    // once the initial value is known.
                    this.MonitorFlagChanged.Set();
                    LogUtil.Logger.OutputLog(TraceLog.Debug, "first get end.");
                }
                LogUtil.Logger.OutputLog(TraceLog.Debug, "data {0}", this.privateMonitorFlag);
                return this.privateMonitorFlag.Value;
            }
            set
            {
                short keepValue = value;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "set data {0}", keepValue);
                // The registry write comes before the cache update and the signal, so if SetDword
                // throws, the cache keeps its old value and no signal is sent.
                RegistryAccess.SetDword((settingPath + this.DeviceType.ToString() ),
                                this.DeviceIndex.ToString(CultureInfo.InvariantCulture),
                                keepValue);
                this.privateMonitorFlag = value;
                this.MonitorFlagChanged.Set();
                LogUtil.Logger.OutputLog(TraceLog.Debug, "end.");
            }
        }

        /// <summary>
        /// アラート有効/無効設定値
        /// </summary>
        public short ReportFlag
        {
            get
            {
                if (!privateReportFlag.HasValue)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Debug, "first get.");
                    int data = defaultFlag;
                    // The key differs from the monitor flag's only by the "Alert" suffix; for CPU
                    // index 0 it is FLAGS\CPUAlert, with value name "0".
                    RegistryAccess.GetDword((settingPath + this.DeviceType.ToString() + addPathForAlert),
                                            this.DeviceIndex.ToString(CultureInfo.InvariantCulture),
                                            MonitorSetting.defaultFlag,
                                            out data);
                    this.privateReportFlag = (short)data;
                    // The report flag signals the same event as the monitor flag, so a waiter
                    // cannot tell which of the two was loaded or changed.
                    this.MonitorFlagChanged.Set();
                    LogUtil.Logger.OutputLog(TraceLog.Debug, "first get end.");
                }
                LogUtil.Logger.OutputLog(TraceLog.Debug, "data. {0}", this.privateReportFlag);
                return this.privateReportFlag.Value;
            }
            set
            {
                short keepValue = value;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "set data {0}", keepValue);
                RegistryAccess.SetDword((settingPath + this.DeviceType.ToString() + addPathForAlert),
                                        this.DeviceIndex.ToString(CultureInfo.InvariantCulture),
                                        keepValue);
                this.privateReportFlag = value;
                this.MonitorFlagChanged.Set();
                LogUtil.Logger.OutputLog(TraceLog.Debug, "end");
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">タイプ</param>
        /// <param name="index">インデックス</param>
        /// <param name="sharedSetting">共通設定</param>
        public MonitorSetting(DeviceType type, uint index, MonitorSharedSetting sharedSetting)
        {
            this.DeviceType = type;
            this.DeviceIndex = index;
            this.Shared = sharedSetting;
            LogUtil.Logger.OutputLog(TraceLog.Debug, "create MonitorThresholdSet.\nDeviceType:{0},DeviceIndex:{1}", type, index);
            // Each device gets its own threshold set, while Shared is passed in and may be used by
            // other instances.
            this.ThresholdSet = new MonitorThresholdSet(type, index);
            // The event starts unsignaled and is auto-reset, so each Set releases one waiter, and
            // several Sets before a wait count as one.
            this.MonitorFlagChanged=new EventWaitHandle(false, EventResetMode.AutoReset);
            LogUtil.Logger.OutputLog(TraceLog.Debug, "end.");
        }
        #endregion

        /// <summary>
        /// オブジェクトの破棄
        /// </summary>
        public void Dispose()
        {
            LogUtil.Logger.OutputLog(TraceLog.Debug, "start.");
            // Only the event is released here; Shared and ThresholdSet are left as they are.
            this.MonitorFlagChanged.Dispose();
            LogUtil.Logger.OutputLog(TraceLog.Debug, "end.");
        }
    }
}
