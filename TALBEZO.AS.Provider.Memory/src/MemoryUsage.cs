/*
 * Reads total and free figures for physical memory, virtual memory or paging files from the WMI
 * Win32_OperatingSystem class and returns used size as total minus free. The last successful
 * reading of each of the three types is cached in static arrays. Until a type has been read
 * successfully once, a WMI failure writes a general event and rethrows. After that, failures are
 * only traced, and the cached values are returned with true.
 */
namespace TALBEZO.AS.Provider.Memory
{
	using System;
	using System.Management;

	using TALBEZO.AS.Common.TraceLog;
	using TALBEZO.AS.Provider.Monitor;

	/// <summary>
	/// メモリ使用量取得クラス
	/// </summary>
	internal static class MemoryUsage
	{
		/// <summary>初回Blk取得判定用</summary>
		private static bool[] isFirstGet = new bool[] { true, true, true };
		/// <summary>メモリ最大値</summary>
		private static ulong[] maxSizeCache = new ulong[3];
		/// <summary>メモリ使用量</summary>
		private static ulong[] useSizeCache = new ulong[3];
		internal static bool GetUsedMemorySize(DeviceType memType, out ulong memSize, out ulong maxSize)
		{
			MemoryTraceLog.MethodStart(memType);
			maxSize = 0;
			memSize = 0;
			if (memType != DeviceType.PhysicalMemory && memType != DeviceType.VirtualMemory && memType != DeviceType.PageFile)
			{
				MemoryTraceLog.MethodEnd(memType);
				return false;
			}
			// Each of the three accepted types must map to its own slot from 0 to 2 in the
			// three-element caches.
			int memCacheIndex = (int)memType - 1;
			UInt64 tmpMaxSize = 0;
			UInt64 tmpMemSize = 0;
			bool isFirstRet = true;
			ManagementClass c = null;
			ManagementObjectCollection coll = null;
			try
			{
				c = new ManagementClass("Win32_OperatingSystem");
				coll = c.GetInstances();
				MemoryTraceLog.OutputLog(memType, TraceLog.Trace, "Win32_OperatingSystem GetInstances Success");
				switch (memType)
				{
					case DeviceType.PhysicalMemory:
						// With several instances the last one wins; with none, both values stay 0
						// and are cached as a valid reading.
						foreach (ManagementObject o in coll)
						{
							tmpMaxSize = (UInt64)o["TotalVisibleMemorySize"];
							tmpMemSize = tmpMaxSize - (UInt64)o["FreePhysicalMemory"];
						}
						break;
					case DeviceType.VirtualMemory:
						foreach (ManagementObject o in coll)
						{
							tmpMaxSize = (UInt64)o["TotalVirtualMemorySize"];
							tmpMemSize = tmpMaxSize - (UInt64)o["FreeVirtualMemory"];
						}
						break;
					case DeviceType.PageFile:
						foreach (ManagementObject o in coll)
						{
							tmpMaxSize = (UInt64)o["SizeStoredInPagingFiles"];
							tmpMemSize = tmpMaxSize - (UInt64)o["FreeSpaceInPagingFiles"];
						}
						break;

				}
			}
			catch (ManagementException e)
			{
				MemoryTraceLog.OutputLog(memType, TraceLog.Error, "Failed to access Win32_OperatingSystem. First:{0} ErrorCode:{1} {2}", isFirstGet[memCacheIndex], e.ErrorCode, e.Message );
				isFirstRet = false;
			    // isFirstGet stays true until the first success, so every failure before a good
			    // reading writes the event again; MonitorLoop catches the rethrown exception and
			    // treats it as a failed sample.
			    if (isFirstGet[memCacheIndex] == true){
			        MemoryAlert.WriteGeneralEvent( memType, @"Memory information is not valid. Failed to WMI access." );
			        throw;
			    }
			}
			catch (NullReferenceException e)
			{
				MemoryTraceLog.OutputLog(memType, TraceLog.Error, "Failed to access Win32_OperatingSystem. First:{0} {1}\n {2}", isFirstGet[memCacheIndex], e.Message, e.StackTrace );
				isFirstRet = false;
			    if (isFirstGet[memCacheIndex] == true){
			        MemoryAlert.WriteGeneralEvent( memType, @"Memory information is not valid. Failed to WMI access." );
			        throw;
			    }
			}
			finally
			{
				if (coll != null)
				{
					coll.Dispose();
				}
				if (c != null)
				{
					c.Dispose();
				}
			}
			// After a good reading of 2,000,000 used, for example, a later WMI failure skips this
			// update, and the call returns 2,000,000 again with true.
			if(isFirstRet == true)
			{
				maxSizeCache[memCacheIndex] = tmpMaxSize;
				useSizeCache[memCacheIndex] = tmpMemSize;
				isFirstGet[memCacheIndex] = false;
			}
			maxSize = maxSizeCache[memCacheIndex];
			memSize = useSizeCache[memCacheIndex];
			MemoryTraceLog.OutputLog(memType, TraceLog.Trace, "tmpMaxSize:{0} tmpMemSize:{1} maxSize:{2} memSize:{3}", tmpMaxSize, tmpMemSize, maxSize, memSize);
			MemoryTraceLog.MethodEnd(memType);
			return true;
		}
	}
}
