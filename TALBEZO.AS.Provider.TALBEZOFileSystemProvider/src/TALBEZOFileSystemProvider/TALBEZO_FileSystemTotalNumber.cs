/*
 * Serves the file system count as a WMI singleton. It initialises the provider and returns
 * fileSystemTotalNumber from the shared TALBEZO_FileSystemCommon fetched with argument 2.
 */
using System;
using System.Management.Instrumentation;
using TALBEZO.AS.Provider.TALBEZOStrgFsCommon;

namespace TALBEZO.AS.Provider.TALBEZOFileSystemProvider
{
	/// <summary>
	/// WMI singleton exposing how many file systems are counted; fetched from the shared
	/// TALBEZO_FileSystemCommon instance.
	/// </summary>
	[Serializable]
	[ManagementEntity(Singleton = true)]
	public class TALBEZO_FileSystemTotalNumber
	{
		private ushort _FileSystemTotalNumber;

		[ManagementProbe]
		public ushort FileSystemTotalNumber
		{
			get
			{
				return _FileSystemTotalNumber;
			}
			set
			{
				_FileSystemTotalNumber = value;
			}
		}

		[ManagementBind]
		public static TALBEZO_FileSystemTotalNumber TALBEZOFileSysNumGetAction()
		{
			try
			{
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemTotalNumber_getAction_Start---");
				// Initialisation runs on every bind, before the shared object is fetched.
				TALBEZO_FileSystemCommon.TALBEZOFileSysInitProvider();
				TALBEZO_FileSystemCommon talbeZo_FileSystemCommon = TALBEZO_FileSystemCommon.TALBEZOFileSysGetInstance(2);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemTotalNumber_getAction_End---");
				return talbeZo_FileSystemCommon.fileSystemTotalNumber;
			}
			catch (Exception ex)
			{
				StrgFsCommon.TALBEZOStrgFsOutputErrorLog(ex.GetType().FullName + ":" + ex.Message);
				StrgFsCommon.TALBEZOStrgFsOutputDebugLog("/TALBEZO_FileSystemTotalNumber_getAction_End---");
				// Any failure, including one from initialisation, reaches the WMI client only as a
				// bare InstrumentationException; the details go to the error log.
				throw new InstrumentationException();
			}
		}
	}
}
