/*
 * Exposes the monitoring thread as a WMI singleton that holds no state of its own. ThreadRunning
 * calls TALBEZOFileSysGetThreadSts on every read. The start and stop tasks call
 * TALBEZOFileSysCreateThread or TALBEZOFileSysThreadExit, then judge success by reading that
 * status again.
 */
using System;
using System.Management.Instrumentation;
using TALBEZO.AS.Provider.TALBEZOStrgFsCommon;

namespace TALBEZO.AS.Provider.TALBEZOFileSystemProvider
{
	[Serializable]
	[ManagementEntity(Singleton = true)]
	public class TALBEZO_FileSystemThread
	{
		[ManagementProbe]
		public uint ThreadRunning => TALBEZO_FileSystemCommon.TALBEZOFileSysGetThreadSts();

		[ManagementTask]
		public static uint StartMonitoringThread()
		{
			uint num = 268435455u;
			try
			{
				StrgFsCommon.TALBEZOStrgFsTraceLog(1);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemThread_StartMonitoringThread_Start---");
				StrgFsCommon.TALBEZOStrgFsOutputInfoLog("FS_StartThread called");
				TALBEZO_FileSystemCommon.TALBEZOFileSysCreateThread();
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemThread_StartMonitoringThread_End---");
				// Success requires the status to read 1 right after creation; any other value
				// returns the failure code even if creation did not throw.
				if (TALBEZO_FileSystemCommon.TALBEZOFileSysGetThreadSts() == 1)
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
		public static uint StopMonitoringThread()
		{
			uint num = 268435455u;
			try
			{
				StrgFsCommon.TALBEZOStrgFsTraceLog(1);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemThread_StopMonitoringThread_Start---");
				StrgFsCommon.TALBEZOStrgFsOutputInfoLog("FS_StopThread called");
				TALBEZO_FileSystemCommon.TALBEZOFileSysThreadExit();
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemThread_StopMonitoringThread_End---");
				// Success requires the status to read 0 after the exit call.
				if (TALBEZO_FileSystemCommon.TALBEZOFileSysGetThreadSts() == 0)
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
		/// A new object per bind is enough, because its only property is read live from
		/// TALBEZO_FileSystemCommon.
		/// </summary>
		[ManagementBind]
		public static TALBEZO_FileSystemThread TALBEZOFileSysThreadGetAction()
		{
			return new TALBEZO_FileSystemThread();
		}
	}
}
