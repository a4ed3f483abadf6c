using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TALBEZO.AS.Provider.TALBEZOFileSystemProvider
{
	/// <summary>
	/// One TALBEZO_FileSystem in the shared memory.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct FileSysStruct
	{
		private IntPtr handle;

		public TALBEZO_FileSystem fileSystem
		{
			get { return (TALBEZO_FileSystem)SharedObject.FromHandle(handle); }
			set { handle = SharedObject.ToHandle(value); }
		}
	}

	/// <summary>
	/// The TALBEZO_FileSystemConfig in the shared memory.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct FileSysConfigStruct
	{
		private IntPtr handle;

		public TALBEZO_FileSystemConfig fsConf
		{
			get { return (TALBEZO_FileSystemConfig)SharedObject.FromHandle(handle); }
			set { handle = SharedObject.ToHandle(value); }
		}
	}

	/// <summary>
	/// The TALBEZO_FileSystemTotalNumber in the shared memory.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct FileSysTotalNumberStruct
	{
		private IntPtr handle;

		public TALBEZO_FileSystemTotalNumber fsTotNum
		{
			get { return (TALBEZO_FileSystemTotalNumber)SharedObject.FromHandle(handle); }
			set { handle = SharedObject.ToHandle(value); }
		}
	}

	/// <summary>
	/// Object references as the shared memory holds them: one handle of this process for each object, which stays
	/// valid while the object lives (finalizers at exit included) and is freed once the object is gone.
	/// </summary>
	internal static class SharedObject
	{
		private static readonly ConditionalWeakTable<object, StrongBox<IntPtr>> handles = new ConditionalWeakTable<object, StrongBox<IntPtr>>();

		private static readonly List<GCHandle> allocated = new List<GCHandle>();

		internal static IntPtr ToHandle(object value)
		{
			if (value == null)
			{
				return IntPtr.Zero;
			}
			lock (allocated)
			{
				return handles.GetValue(value, v =>
				{
					allocated.RemoveAll(h =>
					{
						if (h.Target != null)
						{
							return false;
						}
						h.Free();
						return true;
					});
					GCHandle handle = GCHandle.Alloc(v, GCHandleType.WeakTrackResurrection);
					allocated.Add(handle);
					return new StrongBox<IntPtr>(GCHandle.ToIntPtr(handle));
				}).Value;
			}
		}

		internal static object FromHandle(IntPtr handle)
		{
			return handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target;
		}
	}
}
