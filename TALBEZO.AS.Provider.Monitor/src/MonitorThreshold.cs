/*
 * Holds the four alert limits for one device and direction. Each limit is read lazily from a
 * registry key built from the device type name, the index and a HighMj or HighMn suffix, with a
 * trailing Default subkey for default instances. Each property caches its first read in a nullable
 * field, and each setter writes the registry before updating that cache. CPU values go through
 * RegistryAccess as DWORD and all others as QWORD. Lower instances neither read nor write, and
 * Default instances refuse writes. SetThreshold takes the same four-value order that
 * StateMachine.DecideNext reads.
 */
using TraceLog = TALBEZO.AS.Common.TraceLog;
using System.Globalization;

namespace TALBEZO.AS.Provider.Monitor
{
    /// <summary>
    /// Warning and fatal limits plus their recovery points for one device direction, read lazily
    /// from the registry and cached after the first read.
    /// </summary>
    public class MonitorThreshold
    {
        /// <summary>
        /// Set only by the constructor; its enum name is spliced into every registry path, so
        /// renaming an enum member moves where that device's limits are stored.
        /// </summary>
        public DeviceType DeviceType { get; private set; }
        /// <summary>
        /// Formatted with the invariant culture wherever it joins a path, so CPU index 2 always
        /// yields the text CPU2 in the key name.
        /// </summary>
        public uint DeviceIndex { get; private set; }

        /// <summary>
        /// Lower makes every getter return long.MinValue and every setter a logged no-op, without
        /// any registry access.
        /// </summary>
        public ThresholdDirection Direction { get; private set; }
        /// <summary>
        /// True selects the Default subkey for reads and makes all four setters log an error and
        /// return without writing.
        /// </summary>
        public bool Default { get; private set; }


        /// <summary>
        /// Used when the registry value is missing; the values are chosen in the constructor by
        /// device type and Default.
        /// </summary>
        readonly long fatalDefault;
        /// <summary>
        /// Null until the first successful read; a read that throws leaves it null, so the next get
        /// tries the registry again.
        /// </summary>
        private long? _fatal;
        private const string thresholdPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\Threshold\";
        private const string addPathForDefauld = @"\Default";
        private const string addStringForFatal = @"HighMj";
        private const string thresholeValueName = @"Threshold";
        /// <summary>
        /// Fatal limit, stored as Threshold under the HighMj key; StateMachine moves to Error once
        /// a measurement reaches it.
        /// </summary>
        public long Fatal
        {
            get
            {
                // Only the upper direction is stored; a lower instance returns long.MinValue
                // instead of reading the registry.
                if (Direction == ThresholdDirection.Lower)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Lower is not supported.");
                    // long.MinValue lies below any measurement, so these values are not meaningful
                    // limits for StateMachine.
                    return long.MinValue;
                }

                // The first get reads the registry once; later gets return the cached value until
                // a setter replaces it.
                if (_fatal == null)
                {
                    // The first read may create the registry key itself, because RegistryAccess
                    // opens it with CreateSubKey.
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "first get start.");
                    string path = string.Empty;
                    // Live and default values share the HighMj suffix; only the trailing Default
                    // subkey separates them, so the two instances built for one device read
                    // different values.
                    if (Default == false)
                    {
                        // Example: type CPU, index 2 gives
                        // SOFTWARE\CALTETIX\TALBEZOAgent\Threshold\CPU2HighMj.
                        path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForFatal;
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "get threshold.{0}", path);
                    }
                    else
                    {
                        // Example: a CPU 2 default instance reads
                        // SOFTWARE\CALTETIX\TALBEZOAgent\Threshold\CPU2HighMj\Default.
                        // MonitorThresholdSet also reads its Max bound from this key.
                        path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForFatal + addPathForDefauld;
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "get default.{0}", path);
                    }
                    // CPU limits live as DWORD values and every other type as QWORD; setters
                    // must use the same kind or the next get fails its kind check.
                    if (DeviceType == DeviceType.CPU)
                    {
                        int dword;
                        // A missing value is written back with this default, except when the
                        // default is negative (-1), which is returned without being stored.
                        RegistryAccess.GetDword(path, thresholeValueName, (int)fatalDefault, out dword);
                        // The DWORD is widened to long for the cache. The bool returned by
                        // GetDword is ignored, so a negative default that was not stored is cached
                        // the same way as a value that was read.
                        _fatal = dword;
                    }
                    else
                    {
                        long qword;
                        // For a live non-CPU instance, a negative default is returned and cached
                        // without a write. An unset limit therefore reads as that negative number
                        // until a setter stores one.
                        RegistryAccess.GetQword(path, thresholeValueName, fatalDefault, out qword);
                        _fatal = qword;
                    }
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "first get end.");
                }
                // Logged on every get, including cached ones, so debug logging records each read
                // of the limit.
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "data {0}.default {1}", _fatal, Default);
                // Value is never null here, because the branch above assigns it unless an earlier
                // get or set already did.
                return _fatal.Value;
            }

            internal set
            {
                if (Direction == ThresholdDirection.Lower)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Lower is not supported.");
                    return;
                }
                // Default instances are read-only; setting one only logs an error and leaves both
                // registry and cache untouched.
                if (Default == true)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Default is not supported.");
                    return;
                }

                long data = value;
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.");

                // Writes always target the live HighMj key, never the Default subkey. The Default
                // check above keeps default instances from reaching this point.
                string path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForFatal;
                if (DeviceType == DeviceType.CPU)
                {
                    // Narrowing to int drops the upper 32 bits, so values beyond the int range are
                    // not stored as given.
                    RegistryAccess.SetDword(path, thresholeValueName, (int)data);
                }
                else
                {
                    // Stored as QWORD to match what GetQword expects on the next uncached read.
                    RegistryAccess.SetQword(path, thresholeValueName, data);
                }
                // The cache is updated only after the registry write succeeds; a failed write
                // throws and keeps the old value.
                _fatal = value;
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "end.");
            }
        }
        /// <summary>
        /// Default for LowWater under HighMj, used on the first read when that value is missing.
        /// </summary>
        readonly long fatalRecoverDefault;
        private long? _fatalRecover;
        private const string lowWaterValueName = @"LowWater";
        /// <summary>
        /// Recovery point for leaving the fatal state; stored as LowWater under the same HighMj key
        /// as Fatal.
        /// </summary>
        public long FatalRecover
        {
            get
            {
                if (Direction == ThresholdDirection.Lower)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Lower is not supported.");
                    return long.MinValue;
                }

                // Cached separately from Fatal, so reading one of the two values under the shared
                // key does not load the other.
                if (_fatalRecover == null)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "first get start.");
                    string path = string.Empty;
                    if (Default == false)
                    {
                        path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForFatal;
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "get threshold.{0}", path);

                    }
                    else
                    {
                        path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForFatal + addPathForDefauld;
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "get default.{0}", path);
                    }

                    if (DeviceType == DeviceType.CPU)
                    {
                        int dword;
                        // Same DWORD-for-CPU rule as Fatal, but it reads LowWater instead of
                        // Threshold from the same key.
                        RegistryAccess.GetDword(path, lowWaterValueName, (int)fatalRecoverDefault, out dword);
                        _fatalRecover = dword;
                    }
                    else
                    {
                        long qword;
                        RegistryAccess.GetQword(path, lowWaterValueName, fatalRecoverDefault, out qword);
                        _fatalRecover = qword;
                    }
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "first get end.");
                }
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "data {0}.default {1}", _fatalRecover, Default);
                return _fatalRecover.Value;
            }

            internal set
            {
                if (Direction == ThresholdDirection.Lower)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Lower is not supported.");
                    return;
                }
                if (Default == true)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Default is not supported.");
                    return;
                }

                long data = value;
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.");

                // Same live HighMj key as the Fatal setter, so both values of the pair always land
                // together.
                string path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForFatal;
                if (DeviceType == DeviceType.CPU)
                {
                    RegistryAccess.SetDword(path, lowWaterValueName, (int)data);
                }
                else
                {
                    RegistryAccess.SetQword(path, lowWaterValueName, data);
                }
                // Only this instance's cache changes. Another MonitorThreshold for the same key
                // that already read LowWater keeps its old value until it is recreated.
                _fatalRecover = value;
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "end.");
            }
        }

        /// <summary>
        /// Default for Threshold under HighMn; MonitorThresholdSet reads its Min bound from the
        /// HighMn Default subkey of the same device.
        /// </summary>
        readonly long warningDefault;
        private long? _warning;
        private const string addStringForWarning = @"HighMn";
        /// <summary>
        /// Warning limit, stored as Threshold under the HighMn key; its recovery point shares that
        /// key as LowWater.
        /// </summary>
        public long Warning
        {
            get
            {
                if (Direction == ThresholdDirection.Lower)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Lower is not supported.");
                    return long.MinValue;
                }

                if (_warning == null)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "first get start.");
                    string path = string.Empty;
                    if (Default == false)
                    {
                        // Example: type CPU, index 2 gives
                        // SOFTWARE\CALTETIX\TALBEZOAgent\Threshold\CPU2HighMn for the live warning
                        // pair.
                        path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForWarning;
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "get threshold.{0}", path);

                    }
                    else
                    {
                        path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForWarning + addPathForDefauld;
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "get default.{0}", path);
                    }

                    // Warning uses the same DWORD/QWORD split as Fatal, so CPU warning limits are
                    // held as int in the registry.
                    if (DeviceType == DeviceType.CPU)
                    {
                        int dword;
                        RegistryAccess.GetDword(path, thresholeValueName, (int)warningDefault, out dword);
                        _warning = dword;
                    }
                    else
                    {
                        // QWORD values are read as long without narrowing, so non-CPU limits keep
                        // their full 64-bit range.
                        long qword;
                        RegistryAccess.GetQword(path, thresholeValueName, warningDefault, out qword);
                        _warning = qword;
                    }
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "first get end.");
                }
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "data {0}.default {1}", _warning, Default);
                return _warning.Value;
            }
            internal set
            {
                // Same guards as the other setters: Lower first, then Default, both before any
                // registry access.
                if (Direction == ThresholdDirection.Lower)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Lower is not supported.");
                    return;
                }
                if (Default == true)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Default is not supported.");
                    return;
                }

                long data = value;
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.");

                string path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForWarning;
                if (DeviceType == DeviceType.CPU)
                {
                    // As with Fatal, the int cast keeps only the low 32 bits of a CPU value.
                    RegistryAccess.SetDword(path, thresholeValueName, (int)data);
                }
                else
                {
                    RegistryAccess.SetQword(path, thresholeValueName, data);
                }
                _warning = value;
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "end.");
            }
        }

        readonly long warningRecoverDefault;
        private long? _warningRecover;
        /// <summary>
        /// Recovery point for leaving Warning; StateMachine returns to Normal from either Warning
        /// or Error once a measurement is at or below it.
        /// </summary>
        public long WarningRecover
        {
            get
            {
                if (Direction == ThresholdDirection.Lower)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Lower is not supported.");
                    return long.MinValue;
                }

                // Each of the four caches fills independently, so a fresh instance reads the
                // registry up to four times, once per property.
                if (_warningRecover == null)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "first get start.");
                    string path = string.Empty;
                    if (Default == false)
                    {
                        path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForWarning;
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "get threshold.{0}", path);

                    }
                    else
                    {
                        path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForWarning + addPathForDefauld;
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "get default.{0}", path);
                    }

                    if (DeviceType == DeviceType.CPU)
                    {
                        int dword;
                        // Reads LowWater from the HighMn key, the same key that holds Warning's
                        // Threshold value.
                        RegistryAccess.GetDword(path, lowWaterValueName, (int)warningRecoverDefault, out dword);
                        _warningRecover = dword;
                    }
                    else
                    {
                        long qword;
                        RegistryAccess.GetQword(path, lowWaterValueName, warningRecoverDefault, out qword);
                        _warningRecover = qword;
                    }
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "end.");
                }
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "data {0}.default {1}", _warningRecover, Default);
                return _warningRecover.Value;
            }
            internal set
            {
                if (Direction == ThresholdDirection.Lower)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Lower is not supported.");
                    return;
                }
                if (Default == true)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Default is not supported.");
                    return;
                }
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.");
                long data = value;


                // Builds the same HighMn path as the Warning setter, so the warning pair is always
                // stored under one key.
                string path = thresholdPath + DeviceType.ToString() + DeviceIndex.ToString(CultureInfo.InvariantCulture) + addStringForWarning;
                if (DeviceType == DeviceType.CPU)
                {
                    RegistryAccess.SetDword(path, lowWaterValueName, (int)data);
                }
                else
                {
                    RegistryAccess.SetQword(path, lowWaterValueName, data);
                }
                // Set after the write, so a RegistryAccessException from SetDword or SetQword
                // leaves the earlier cached value in place.
                _warningRecover = value;
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "end.");
            }
        }

        /// <summary>
        /// Defaults: CPU uses 100/97/95/92; other types use 95/90/85/80 for the default set and
        /// -1 for the live set, so a missing live value is not written back.
        /// </summary>
        internal MonitorThreshold(DeviceType type, uint index, ThresholdDirection direction, bool _default)
        {
            DeviceType = type;
            DeviceIndex = index;
            // Direction does not affect the defaults chosen below; it only gates the getters and
            // setters.
            Direction = direction;
            Default = _default;

            if (DeviceType == Provider.Monitor.DeviceType.CPU)
            {
                // CPU defaults are the same for live and Default instances. A missing live CPU
                // value is therefore written back with the built-in default on first read whenever
                // that default is non-negative.
                fatalDefault = (long)DefaultThreshold.CpuFatal;
                fatalRecoverDefault = (long)DefaultThreshold.CpuFatalRecover;
                warningDefault = (long)DefaultThreshold.CpuWarning;
                warningRecoverDefault = (long)DefaultThreshold.CpuWarningRecover;
            }
            else
            {
                if (Default != true)
                {
                    // One value covers all four limits of a live non-CPU instance; when it is
                    // negative, the reads return it without creating registry values.
                    fatalDefault = (long)DefaultThreshold.MemoryNotDefaultAny;
                    fatalRecoverDefault = (long)DefaultThreshold.MemoryNotDefaultAny;
                    warningDefault = (long)DefaultThreshold.MemoryNotDefaultAny;
                    warningRecoverDefault = (long)DefaultThreshold.MemoryNotDefaultAny;
                }
                else
                {
                    fatalDefault = (long)DefaultThreshold.MemoryDefaultFatal;
                    fatalRecoverDefault = (long)DefaultThreshold.MemoryDefaultFatalRecover;
                    warningDefault = (long)DefaultThreshold.MemoryDefaultWarning;
                    warningRecoverDefault = (long)DefaultThreshold.MemoryDefaultWarningRecover;
                }
            }
        }

        /// <summary>
        /// 閾値の設定を行います。
        /// </summary>
        /// <param name="threshold">[0]:Fatal [1]:FatalRecover [2]:Warning [3]:WarningRecover</param>
        /// <returns>0:正常 0以外:失敗(誤った値の設定)</returns>
        internal int SetThreshold(long[] threshold)
        {
            // A null array throws here rather than returning -1.
            if (threshold.Length != 4)
            {
                // An array of any other length, including an empty one, is rejected before any
                // write, so nothing is stored.
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "threshold.Length != 4.");
                return -1;
            }

            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start");
            // Values are written in array order with no ordering check here; MonitorThresholdSet
            // validates the order before calling this. If a setter throws, the earlier limits are
            // already stored and the exception leaves this method.
            Fatal = threshold[0];
            FatalRecover = threshold[1];
            Warning = threshold[2];
            WarningRecover = threshold[3];
            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "end");

            // 0 is also returned for Lower or Default instances, whose setters only log and return
            // without storing anything.
            return 0;
        }
    }
}
