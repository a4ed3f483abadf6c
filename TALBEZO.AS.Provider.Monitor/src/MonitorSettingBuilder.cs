/*
 * Builds a new MonitorSetting on every call, handing each one the single MonitorSharedSetting
 * cached for its device type, so all indexes of a type share one sample interval cache.
 */
using TALBEZO.AS.Common.TraceLog;
using System;
using System.Collections.Generic;

namespace TALBEZO.AS.Provider.Monitor
{
    public static class MonitorSettingBuilder
    {
        /// <summary>
        /// This is a static cache that lives for the whole process; entries are only added and
        /// never removed.
        /// </summary>
        private static Dictionary<DeviceType, MonitorSharedSetting> monitorSharedSettings = new Dictionary<DeviceType, MonitorSharedSetting>();

        public static MonitorSetting Build(DeviceType type, uint index)
        {
            LogUtil.Logger.OutputLog(TraceLog.Debug, "start.");
            // Only the first Build for a type creates its shared setting; a later call, such as
            // CPU index 1, reuses the one made for CPU index 0.
            if (!monitorSharedSettings.ContainsKey(type))
            {
                LogUtil.Logger.OutputLog(TraceLog.Debug, "create MonitorSharedSetting. type:{0}", type);
                monitorSharedSettings[type] = new MonitorSharedSetting(type);
            }
            var sharedSetting = monitorSharedSettings[type];
            LogUtil.Logger.OutputLog(TraceLog.Debug, "create MonitorSetting. type:{0},Index{1}", type, index);
            // A fresh instance is made even for a repeated type and index, so flag caches are not
            // shared between such instances.
            var monitorSetting = new MonitorSetting(type, index, sharedSetting);
            LogUtil.Logger.OutputLog(TraceLog.Debug, "end.");
            return monitorSetting;
        }

    }
}
