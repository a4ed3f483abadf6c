/*
 * Reads and writes the settings common to one device type directly under the TALBEZOAgent key: the
 * sample interval, and for CPU only, a collection start point. Both values are read from the
 * registry on first get, with a built-in fallback, then cached; each set writes to the registry
 * before it updates the cache. The Default properties read the per-type key under CPL\Default on
 * every call and are not cached. For CPU the value names are used bare, while other types get
 * their type name as a prefix.
 */
using TALBEZO.AS.Common.TraceLog;
using System;
namespace TALBEZO.AS.Provider.Monitor
{
    /// <summary>
    /// Settings shared by every index of one device type; keys live directly under TALBEZOAgent rather
    /// than per device.
    /// </summary>
    public class MonitorSharedSetting
    {
        #region 定数
        /// <summary>
        /// TALBEZOAgentフォルダパス
        /// </summary>
        private const string talbezoAgentPath = @"SOFTWARE\CALTETIX\TALBEZOAgent";

        /// <summary>
        /// 記録周期のデフォルト値
        /// </summary>
        private const int sampleIntervalDefault = 60;
		
        /// <summary>
        /// CPUの記録周期のデフォルト値
        /// </summary>
        private const int sampleIntervalCpuDefault = 10;

        /// <summary>
        /// 記録周期記憶時のレジストリ名
        /// </summary>
        private const string sampleIntervalValueName = "BaseCycle";

        /// <summary>
        /// AS設定デフォルト値保存フォルダパス
        /// </summary>
        private const string defaultSettingPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\CPL\Default\";
        #endregion
        #region プロパティ

        /// <summary>
        /// Stays null until SampleInterval is first read or set.
        /// </summary>
        private Nullable<short> privateSampleInterval;
        /// <summary>
        /// デバイスタイプ
        /// </summary>
        public DeviceType DeviceType
        {
            private set;
            get;
        }

        /// <summary>
        /// 記録周期
        /// </summary>
        public short SampleInterval
        {
            set
            {
                short time = value;
                string valName = string.Empty;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "set {0}", time);
                // For CPU the value name is "BaseCycle"; for other types it gets a prefix, for
                // example "PhysicalMemoryBaseCycle".
                if(this.DeviceType == DeviceType.CPU)
                {
                    valName = sampleIntervalValueName;
                }
                else
                {
                    valName = this.DeviceType.ToString() + sampleIntervalValueName;
                }
                // The write happens before caching, so if it throws, the cached value is left
                // unchanged.
                RegistryAccess.SetDword(talbezoAgentPath, valName, time);
                this.privateSampleInterval = value;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "end.");
            }
            get
            {
                if (!this.privateSampleInterval.HasValue)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Debug, "first get start.");
                    int data = 0;
                    int defaultPeriod=0;
                    string valName=string.Empty;
                    // The fallback used when the registry holds no value is 10 for CPU and 60 for
                    // every other type.
                    if(this.DeviceType == DeviceType.CPU)
                    {
                        defaultPeriod=sampleIntervalCpuDefault;
                        valName = sampleIntervalValueName;
                    }
                    else
                    {
                        defaultPeriod=MonitorSharedSetting.sampleIntervalDefault;
                        valName = this.DeviceType.ToString() + sampleIntervalValueName;
                    }
                    RegistryAccess.GetDword(talbezoAgentPath, valName, defaultPeriod, out data);
                    // The cast truncates any value outside the short range.
                    this.privateSampleInterval = (short)data;
                    LogUtil.Logger.OutputLog(TraceLog.Debug, "end");
                }
                LogUtil.Logger.OutputLog(TraceLog.Debug, "data {0}", this.privateSampleInterval);
                return this.privateSampleInterval.Value;
            }
        }

        /// <summary>
        /// 記録周期のデフォルト値
        /// </summary>
        public short SampleIntervalDefault
        {
            get
            {
                int defaultInterval = 0;
                // Uses the same built-in fallbacks as SampleInterval, but reads from
                // CPL\Default\<type> with the unprefixed name "BaseCycle" for every type.
                int sampleDefault = (this.DeviceType == DeviceType.CPU) ? sampleIntervalCpuDefault : sampleIntervalDefault;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "start.");
                RegistryAccess.GetDword(defaultSettingPath+this.DeviceType.ToString(),
                                        sampleIntervalValueName,
                                        sampleDefault,
                                        out defaultInterval);
                LogUtil.Logger.OutputLog(TraceLog.Debug, "end.");
                return (short)defaultInterval;
             }
        }

        /// <summary>
        /// Cache for MonitorTarget; it only gets a value when the type is CPU.
        /// </summary>
        private Nullable<int> privateMonitorTarget;
        /// <summary>
        /// CPU記録データ収集開始点。単位秒。
        /// </summary>
        public int MonitorTarget
        {
            set 
            {
                // For a type other than CPU, the setter logs an error and returns without writing
                // or caching anything.
                if(this.DeviceType != DeviceType.CPU)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Error, "The unexpected device type.");
                    return;
                }
                int tgt = value;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "start.");
                RegistryAccess.SetDword(talbezoAgentPath,
                                        monitorTargetValueName,
                                        tgt);
                this.privateMonitorTarget = value;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "end.");
            }
            get 
            {
                if (this.DeviceType != DeviceType.CPU)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Error, "The unexpected device type.");
                    // Int32.MinValue is the marker for a type other than CPU, so callers must
                    // check for it before using the value.
                    return Int32.MinValue;
                }
                if (!this.privateMonitorTarget.HasValue)
                {
                    int data = 0;
                    LogUtil.Logger.OutputLog(TraceLog.Debug, "first get start.");
                    // Reads "CPUCycle" under TALBEZOAgent, falling back to 60.
                    RegistryAccess.GetDword(talbezoAgentPath,
                                        monitorTargetValueName,
                                        monitorTargetDefault,
                                        out data);
                    privateMonitorTarget = data;
                    LogUtil.Logger.OutputLog(TraceLog.Debug, "first get end.");
                }
                LogUtil.Logger.OutputLog(TraceLog.Debug, "data {0}", this.privateMonitorTarget);
                return this.privateMonitorTarget.Value;
            }
        }
        /// <summary>
        /// CPU記録データ収集開始点のデフォルト値。単位秒。
        /// </summary>
        public int MonitorTargetDefault
        {
            get
            {
                if (this.DeviceType != DeviceType.CPU)
                {
                    LogUtil.Logger.OutputLog(TraceLog.Error, "The unexpected device type.");
                    return Int32.MinValue;
                }
                int tgt = 0;
                LogUtil.Logger.OutputLog(TraceLog.Debug, "start.");
                // This is only reached for CPU, so the key read is CPL\Default\CPU.
                RegistryAccess.GetDword(defaultSettingPath+ this.DeviceType.ToString(),
                                        monitorTargetValueName,
                                        monitorTargetDefault,
                                        out tgt);
                LogUtil.Logger.OutputLog(TraceLog.Debug, "end.");
                return tgt;
            }
        }

        #endregion
        #region 定数
        /// <summary>
        /// CPU記録データ収集開始点のデフォルト値
        /// </summary>
        private const int monitorTargetDefault = 60;
        /// <summary>
        /// CPU記録データ収集開始点のレジストリ名
        /// </summary>
        private const string monitorTargetValueName = "CPUCycle";
        #endregion

        /// <summary>
        /// The constructor only stores the type; no registry access happens until a property is
        /// used.
        /// </summary>
        public MonitorSharedSetting(DeviceType type) 
        {
            this.DeviceType = type;
        }
    }
}
