/*
 * Holds the upper and lower threshold objects of one device, plus default copies of each, and
 * checks new threshold arrays before storing them. The constructor reads a fixed Min and Max for
 * the device from the registry, and IsValidThresholds uses them as outer bounds. SetThreshold
 * validates first and, only on success, passes the lower array (if any) and then the upper array
 * to the matching MonitorThreshold objects. It reports the outcome as 0 or -1 rather than
 * throwing.
 */
using TraceLog = TALBEZO.AS.Common.TraceLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TALBEZO.AS.Provider.Monitor
{
    public class MonitorThresholdSet
    {
        public MonitorThreshold Upper { get; private set; }

        public MonitorThreshold Lower { get; private set; }

        public MonitorThreshold UpperDefault { get; private set; }

        public MonitorThreshold LowerDefault { get; private set; }

        private readonly long max;

        private readonly long min;


        private const string thresholdRegPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\Threshold\";
        private const string addRegPathForMax = @"HighMj\Default";
        private const string maxValueName = @"Max";
        private const string addRegPathForMin = @"HighMn\Default";
        private const string minValueName = @"Min";

        internal MonitorThresholdSet(DeviceType type, uint index)
        {
            this.Upper = new MonitorThreshold(type, index, ThresholdDirection.Upper, false);
            this.Lower = new MonitorThreshold(type, index, ThresholdDirection.Lower, false);
            this.UpperDefault = new MonitorThreshold(type, index, ThresholdDirection.Upper, true);
            this.LowerDefault = new MonitorThreshold(type, index, ThresholdDirection.Lower, true);

            // 下位閾値などに対する固定値を取得する。 
            string path = thresholdRegPath + type.ToString() + index.ToString(CultureInfo.InvariantCulture) + addRegPathForMax;
            // Max and min use the same DWORD/QWORD split as the thresholds; CPU is bounded by 0
            // and 100 when nothing is stored.
            if (type == Provider.Monitor.DeviceType.CPU)
            {
                int dword = 0;
                RegistryAccess.GetDword(path, maxValueName, (int)MonitorRange.CpuMax, out dword);
                max = dword;
            }
            else
            {
                long qword = 0;
                // A missing Max is written back as long.MaxValue, so a non-CPU type has
                // effectively no upper bound until one is set.
                RegistryAccess.GetQword(path, maxValueName, long.MaxValue, out qword);
                max = qword;
            }

            // The Min key differs from the Max key only in its last segment; for type CPU and
            // index 0 the two paths end in CPU0HighMj\Default and CPU0HighMn\Default.
            path = thresholdRegPath + type.ToString() + index.ToString(CultureInfo.InvariantCulture) + addRegPathForMin;
            if (type == Provider.Monitor.DeviceType.CPU)
            {
                int dword = 0; 
                RegistryAccess.GetDword(path, minValueName, (int)MonitorRange.CpuMin, out dword);
                min = dword;
            }
            else
            {
                long qword = 0;
                // With no stored Min, MonitorRange.MemoryMin is used; RegistryAccess writes that
                // default into the key only if it is not negative.
                RegistryAccess.GetQword(path, minValueName, (long)MonitorRange.MemoryMin, out qword);
                min = qword;
            }

            
        }

        /// <summary>
        /// Returns -1 without changing anything when validation fails, else 0; a null lower array
        /// leaves Lower as it was, while Upper is set on every successful call.
        /// </summary>
        public int SetThreshold(long[] _upper, long[] _lower)
        {
            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.");

            if (IsValidThresholds(_upper, _lower) == false)
            {
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "IsValidThresholds is False.");
                return -1;
            }

            if (_lower != null)
            {
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "_lower is not null.");
                this.Lower.SetThreshold(_lower);
            }
            this.Upper.SetThreshold(_upper);
            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "end.");
            return 0;
        }

        /// <summary>
        /// Upper-only form: validation then checks just the upper array against the fixed bounds.
        /// </summary>
        public int SetThreshold(long[] _upper)
        {
            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.");

            return (this.SetThreshold(_upper, null));
        }

        /// <summary>
        /// Joins both arrays into one sequence that must be strictly increasing and lie within min
        /// and max. Example: lower 10,20,30,40 and upper 90,80,70,60 give 10,20,30,40,60,70,80,90,
        /// which passes if min ≤ 10 and 90 ≤ max; an upper of 90,80,80,60 fails on the repeated 80.
        /// </summary>
        private bool IsValidThresholds(long[] _upper, long[] _lower)
        {
            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.");
            List<long> thresholds = new List<long>();

            if (_lower != null)
            {
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "_lower is not null.");
                // A lower array must hold exactly four values; a longer one fails as well.
                if (_lower.Length != 4)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "_lower.Length < 4");
                    return false;
                }
                thresholds.AddRange(_lower.ToList());
            }

            if (_upper != null)
            {
                if (_upper.Length != 4)
                {
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "_upper.Length < 4");
                    return false;
                }
                // The upper array is held highest first, so it is reversed to ascend; in the index
                // layout DecideNext uses, this requires WarningRecover < Warning < FatalRecover <
                // Fatal.
                List<long> _upperList = _upper.ToList();
                _upperList.Reverse();
                thresholds.AddRange(_upperList);
            }
            else
            {
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "_upper is null.");
                return false;
            }


            // 大小関係が充足されているか。
            for (int i = 1; i < thresholds.Count; i++)
            {
                if (thresholds[i - 1] >= thresholds[i])
                {
                    string[] strings = Array.ConvertAll(thresholds.ToArray(), value => value.ToString(CultureInfo.InvariantCulture));
                    LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "Order is unjust! {0}", string.Join(",", strings));
                    return false;
                }
            }


            // 上位と下位の境界値として固定値を使用するため、固定値の中に収まっているか考慮する必要がある。
            if (thresholds[0] < this.min || this.max < thresholds[thresholds.Count - 1])
            {
                // The sequence has just been shown to be strictly increasing, so checking its
                // first and last entries bounds every value.
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "{0} < min or max < {1}", thresholds[0], thresholds[thresholds.Count - 1]);
                return false;
            }

            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "return true.");
            return true;
        }
    }
}
