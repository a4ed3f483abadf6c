/*
 * Publishes one WMI instance per monitored file system, each carrying free-space thresholds and
 * drive facts, along with static bind, enumerate and threshold-setting entry points. Bind and
 * enumerate first call TALBEZOFileSysInitProvider, then fetch the shared TALBEZO_FileSystemCommon
 * object with argument 4 and serve the objects held in its fileSystemInstanceList. Each setter
 * validates its value, then passes a setting code, the Index and the value to
 * TALBEZOFileSysCommonSetting, and turns the returned bool into 0 for success or 268435455 for
 * failure. Setters catch every exception and return the failure code, while bind and enumerate
 * turn any caught error into InstrumentationException.
 */
using System;
using System.Collections.Generic;
using System.Management.Instrumentation;
using TALBEZO.AS.Provider.TALBEZOStrgFsCommon;

namespace TALBEZO.AS.Provider.TALBEZOFileSystemProvider
{
	[Serializable]
	[ManagementEntity]
	public class TALBEZO_FileSystem
	{
		private ushort _Index;

		private string _DeviceID;

		private ushort _MonitorThreshold;

		private uint _WarningThreshold;

		private uint _WarningThresholdDefault;

		private uint _FatalThreshold;

		private uint _FatalThresholdDefault;

		private short _FreeSpaceStatus;

		private bool _commonSetFlg;

		private string _CSCreationClassName;

		private string _CSName;

		private string _CreationClassName;

		private string _Name;

		/// <summary>
		/// Starts at -1, and DriveType reports that value until this field is filled.
		/// </summary>
		private short _DriveType = -1;

		private string _Root;

		private string _FileSystemType;

		/// <summary>
		/// FileSystemSize and AvailableSpace both start at uint.MaxValue and report it until
		/// filled.
		/// </summary>
		private uint _FileSystemSize = uint.MaxValue;

		private uint _AvailableSpace = uint.MaxValue;

		private uint _Capacity;

		private uint _FreeSparce;

		/// <summary>
		/// Being static, this is shared by every instance and thread, and TALBEZOFileSysGetAction
		/// overwrites it with each requested index.
		/// </summary>
		private static ushort saveSetIdx;

		/// <summary>
		/// WMI key: TALBEZOFileSysGetAction finds an instance by comparing this value, not by the
		/// instance's position in the list.
		/// </summary>
		[ManagementKey]
		public ushort Index
		{
			get
			{
				return _Index;
			}
			set
			{
				_Index = value;
			}
		}

		[ManagementProbe]
		public string DeviceID
		{
			get
			{
				return _DeviceID;
			}
			set
			{
				_DeviceID = value;
			}
		}

		[ManagementProbe]
		public ushort MonitorThreshold
		{
			get
			{
				return _MonitorThreshold;
			}
			set
			{
				_MonitorThreshold = value;
			}
		}

		[ManagementProbe]
		public uint WarningThreshold
		{
			get
			{
				return _WarningThreshold;
			}
			set
			{
				_WarningThreshold = value;
			}
		}

		[ManagementProbe]
		public uint WarningThresholdDefault
		{
			get
			{
				return _WarningThresholdDefault;
			}
			set
			{
				_WarningThresholdDefault = value;
			}
		}

		[ManagementProbe]
		public uint FatalThreshold
		{
			get
			{
				return _FatalThreshold;
			}
			set
			{
				_FatalThreshold = value;
			}
		}

		[ManagementProbe]
		public uint FatalThresholdDefault
		{
			get
			{
				return _FatalThresholdDefault;
			}
			set
			{
				_FatalThresholdDefault = value;
			}
		}

		[ManagementProbe]
		public short FreeSpaceStatus
		{
			get
			{
				return _FreeSpaceStatus;
			}
			set
			{
				_FreeSpaceStatus = value;
			}
		}

		/// <summary>
		/// The probes from here to FileSystemType have no setter, so WMI clients can only read
		/// them.
		/// </summary>
		[ManagementProbe]
		public string CSCreationClassName => _CSCreationClassName;

		[ManagementProbe]
		public string CSName => _CSName;

		[ManagementProbe]
		public string CreationClassName => _CreationClassName;

		[ManagementProbe]
		public string Name => _Name;

		[ManagementProbe]
		public short DriveType => _DriveType;

		[ManagementProbe]
		public string Root => _Root;

		[ManagementProbe]
		public uint FileSystemSize => _FileSystemSize;

		[ManagementProbe]
		public uint AvailableSpace => _AvailableSpace;

		[ManagementProbe]
		public string FileSystemType => _FileSystemType;

		/// <summary>
		/// Capacity, FreeSparce and commonSetFlg carry no management attribute, so they are not
		/// part of the WMI class.
		/// </summary>
		public uint Capacity
		{
			get
			{
				return _Capacity;
			}
			set
			{
				_Capacity = value;
			}
		}

		public uint FreeSparce
		{
			get
			{
				return _FreeSparce;
			}
			set
			{
				_FreeSparce = value;
			}
		}

		public bool commonSetFlg
		{
			get
			{
				return _commonSetFlg;
			}
			set
			{
				_commonSetFlg = value;
			}
		}

		/// <summary>
		/// Bind handler for a single instance. Example with 3 instances: index 4 fails the Count
		/// check and throws. Index 3 passes that check and is then searched for by Index value, so
		/// null is returned if no instance has Index 3.
		/// </summary>
		[ManagementBind]
		public static TALBEZO_FileSystem TALBEZOFileSysGetAction(ushort index)
		{
			saveSetIdx = index;
			try
			{
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_getAction_Start---");
				TALBEZO_FileSystemCommon.TALBEZOFileSysInitProvider();
				TALBEZO_FileSystemCommon talbeZo_FileSystemCommon = TALBEZO_FileSystemCommon.TALBEZOFileSysGetInstance(4);
				// The InstrumentationException thrown here is caught by the catch below, which
				// logs it again and throws a new InstrumentationException.
				if (talbeZo_FileSystemCommon.fileSystemInstanceList.Count < index)
				{
					StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Index not found");
					throw new InstrumentationException();
				}
				foreach (TALBEZO_FileSystem fileSystemInstance in talbeZo_FileSystemCommon.fileSystemInstanceList)
				{
					if (fileSystemInstance.Index == index)
					{
						StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_getAction_End---");
						return fileSystemInstance;
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				StrgFsCommon.TALBEZOStrgFsOutputErrorLog(ex.GetType().FullName + ":" + ex.Message);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_getAction_End---");
				throw new InstrumentationException();
			}
		}

		[ManagementTask]
		public static uint SetMonitorThreshold([ManagementName("Index")] ushort Index, [ManagementName("MonitorThreshold")] ushort MonitorThreshold)
		{
			// This failure code is returned for a rejected value, a false result or an exception;
			// only a true result from TALBEZOFileSysCommonSetting replaces it with 0.
			uint num = 268435455u;
			try
			{
				// Creates the logger in mode 1 on first use so the error logs below are written;
				// once a logger exists, the call does nothing.
				StrgFsCommon.TALBEZOStrgFsTraceLog(1);
				// This runs before validation, so it is called even when the value is then
				// rejected.
				TALBEZO_FileSystemCommon.TALBEZOFileSysGetServiceModeThreadStatus();
				// Only 0 and 1 are accepted; for example, 2 is logged and refused without reaching
				// the common setter.
				if (MonitorThreshold != 0 && MonitorThreshold != 1)
				{
					StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Setting Failed MonitorThreshold[index:" + Index.ToString() + " MonitorThreshold:" + MonitorThreshold.ToString() + "]");
					return num;
				}
				// Setting code 18 is passed for this threshold; the warning and fatal setters
				// below pass 19 and 20.
				if (TALBEZO_FileSystemCommon.TALBEZOFileSysCommonSetting(18, Index, MonitorThreshold))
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

		[ManagementTask]
		public static uint SetWarningThreshold([ManagementName("Index")] ushort Index, [ManagementName("WarningThreshold")] uint WarningThreshold)
		{
			uint num = 268435455u;
			try
			{
				StrgFsCommon.TALBEZOStrgFsTraceLog(1);
				TALBEZO_FileSystemCommon.TALBEZOFileSysGetServiceModeThreadStatus();
				// Only zero is refused here; no upper bound or comparison with the fatal threshold
				// is applied before the value is passed on.
				if (WarningThreshold == 0)
				{
					StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Setting Failed WarningThreshold[index:" + Index.ToString() + " WarningThreshold:" + WarningThreshold.ToString() + "]");
					return num;
				}
				if (TALBEZO_FileSystemCommon.TALBEZOFileSysCommonSetting(19, Index, WarningThreshold))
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

		[ManagementTask]
		public static uint SetFatalThreshold([ManagementName("Index")] ushort Index, [ManagementName("FatalThreshold")] uint FatalThreshold)
		{
			uint num = 268435455u;
			try
			{
				StrgFsCommon.TALBEZOStrgFsTraceLog(1);
				TALBEZO_FileSystemCommon.TALBEZOFileSysGetServiceModeThreadStatus();
				// Same rule as the warning threshold: only zero is refused.
				if (FatalThreshold == 0)
				{
					StrgFsCommon.TALBEZOStrgFsOutputErrorLog("Setting Failed FatalThreshold[index:" + Index.ToString() + " FatalThreshold:" + FatalThreshold.ToString() + "]");
					return num;
				}
				if (TALBEZO_FileSystemCommon.TALBEZOFileSysCommonSetting(20, Index, FatalThreshold))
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

		/// <summary>
		/// Returns the list held by the shared common object itself, so WMI sees whatever that list
		/// contains when it iterates, and the End log is written before any iteration.
		/// </summary>
		[ManagementEnumerator]
		public static IEnumerable<TALBEZO_FileSystem> TALBEZOFileSysEnumAction()
		{
			try
			{
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_enumAction_Start---");
				TALBEZO_FileSystemCommon.TALBEZOFileSysInitProvider();
				TALBEZO_FileSystemCommon talbeZo_FileSystemCommon = TALBEZO_FileSystemCommon.TALBEZOFileSysGetInstance(4);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_enumAction_End---");
				return talbeZo_FileSystemCommon.fileSystemInstanceList;
			}
			catch (Exception ex)
			{
				StrgFsCommon.TALBEZOStrgFsOutputErrorLog(ex.GetType().FullName + ":" + ex.Message);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystem_enumAction_End---");
				throw new InstrumentationException();
			}
		}
	}
}
