/*
 * Serves the monitoring-cycle settings as a WMI singleton. Binding initialises the provider and
 * returns fileSystemConfig from the shared TALBEZO_FileSystemCommon fetched with argument 1.
 * SetMonitorCycle range-checks a new cycle before handing it to TALBEZOFileSysCommonSetting. Bind
 * errors reach the client as InstrumentationException, while setter errors appear only as a
 * nonzero return.
 */
using System;
using System.Management.Instrumentation;
using TALBEZO.AS.Provider.TALBEZOStrgFsCommon;

namespace TALBEZO.AS.Provider.TALBEZOFileSystemProvider
{
	/// <summary>
	/// WMI singleton holding the monitoring cycle and its minimum, maximum and default; the
	/// instance served is the one held by TALBEZO_FileSystemCommon, not a new object.
	/// </summary>
	[Serializable]
	[ManagementEntity(Singleton = true)]
	public class TALBEZO_FileSystemConfig
	{
		private ushort _MonitorCycle;

		private ushort _MonitorCycleMin;

		private ushort _MonitorCycleMax;

		private ushort _MonitorCycleDef;

		[ManagementProbe]
		public ushort MonitorCycle
		{
			get
			{
				return _MonitorCycle;
			}
			set
			{
				_MonitorCycle = value;
			}
		}

		[ManagementProbe]
		public ushort MonitorCycleMin
		{
			get
			{
				return _MonitorCycleMin;
			}
			set
			{
				_MonitorCycleMin = value;
			}
		}

		[ManagementProbe]
		public ushort MonitorCycleMax
		{
			get
			{
				return _MonitorCycleMax;
			}
			set
			{
				_MonitorCycleMax = value;
			}
		}

		[ManagementProbe]
		public ushort MonitorCycleDefault
		{
			get
			{
				return _MonitorCycleDef;
			}
			set
			{
				_MonitorCycleDef = value;
			}
		}

		[ManagementBind]
		public static TALBEZO_FileSystemConfig TALBEZOFileSysConfGetAction()
		{
			try
			{
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemConfig_getAction_Start---");
				TALBEZO_FileSystemCommon.TALBEZOFileSysInitProvider();
				TALBEZO_FileSystemCommon talbeZo_FileSystemCommon = TALBEZO_FileSystemCommon.TALBEZOFileSysGetInstance(1);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemConfig_getAction_End---");
				return talbeZo_FileSystemCommon.fileSystemConfig;
			}
			catch (Exception ex)
			{
				StrgFsCommon.TALBEZOStrgFsOutputErrorLog(ex.GetType().FullName + ":" + ex.Message);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemConfig_getAction_End---");
				throw new InstrumentationException();
			}
		}

		[ManagementTask]
		public static uint SetMonitorCycle([ManagementName("MonitorCycle")] ushort MonitorCycle)
		{
			uint num = 268435455u;
			try
			{
				StrgFsCommon.TALBEZOStrgFsTraceLog(1);
				// The accepted range is 10 to 3600 inclusive, fixed in code rather than read from
				// MonitorCycleMin or MonitorCycleMax; for example, 9 and 3601 are refused, while
				// 10 and 3600 pass. Unlike the TALBEZO_FileSystem setters, no service-mode thread
				// status call precedes this check.
				if (10 > MonitorCycle || MonitorCycle > 3600)
				{
					StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Setting Failed MonitorCycle[" + MonitorCycle.ToString() + "]");
					return num;
				}
				// Setting code 17 selects the cycle, and the index argument is fixed at 0 because
				// this setting takes no file-system index.
				if (TALBEZO_FileSystemCommon.TALBEZOFileSysCommonSetting(17, 0, MonitorCycle))
				{
					num = 0u;
				}
				return num;
			}
			catch (Exception ex)
			{
				StrgFsCommon.TALBEZOStrgFsOutputErrorLog(ex.GetType().FullName + ":" + ex.Message);
				return num;
			}
		}
	}
}
