/*
 * Bundles the config singleton, the total-number singleton and the file system list into one
 * serializable object. All three held types are themselves [Serializable], so the whole graph can
 * be serialized together.
 */
using System;
using System.Collections.Generic;

namespace TALBEZO.AS.Provider.TALBEZOFileSystemProvider
{
	[Serializable]
	public class fsDatfile
	{
		private TALBEZO_FileSystemConfig _fsConfig;

		private List<TALBEZO_FileSystem> _fsList;

		private TALBEZO_FileSystemTotalNumber _fsTotNum;

		public TALBEZO_FileSystemConfig fsConfig
		{
			get
			{
				return _fsConfig;
			}
			set
			{
				_fsConfig = value;
			}
		}

		public List<TALBEZO_FileSystem> fsList
		{
			get
			{
				return _fsList;
			}
			set
			{
				_fsList = value;
			}
		}

		public TALBEZO_FileSystemTotalNumber fsTotNum
		{
			get
			{
				return _fsTotNum;
			}
			set
			{
				_fsTotNum = value;
			}
		}

		public fsDatfile(TALBEZO_FileSystemConfig con, TALBEZO_FileSystemTotalNumber num, List<TALBEZO_FileSystem> list)
		{
			// References are stored as passed, so later changes to the caller's list show through
			// fsList.
			_fsList = list;
			_fsConfig = con;
			_fsTotNum = num;
		}
	}
}
