using System.IO;

namespace TALBEZO.AS.Provider.TALBEZOStrgFsCommon
{
	/// <summary>
	/// Registry keys and file names of the file-system and storage providers.
	/// </summary>
	public static class StrgFsConstant
	{
		public const string TALBEZO_FS_LOG_LEG_KEY = @"SOFTWARE\CALTETIX\TALBEZOAgent\Log\FileSystem";

		public const string TALBEZO_FS_LOGFILENAME = @"%TalbezoDir%\log\FileSystem.log";

		public const string TALBEZO_STRG_LOG_LEG_KEY = @"SOFTWARE\CALTETIX\TALBEZOAgent\Log\Storage";

		public const string TALBEZO_STRG_LOGFILENAME = @"%TalbezoDir%\log\Storage.log";

		/// <summary>
		/// The saved settings of the file-system provider, %TalbezoDir%\TALBEZOFileSystem.dat.
		/// </summary>
		public static string TALBEZO_FS_DATFILENAME => StrgFsCommon.TALBEZOStrgFsFilePassCreate(@"\TALBEZOFileSystem.dat");
	}
}
