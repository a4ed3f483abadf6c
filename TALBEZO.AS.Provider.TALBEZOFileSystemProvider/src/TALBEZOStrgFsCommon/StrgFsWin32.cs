/*
 * Declares the kernel32 imports for named shared-memory mappings, error codes and the DLL search
 * path, along with the SCSI adapter bus layout.
 */
using System;
using System.Runtime.InteropServices;

namespace TALBEZO.AS.Provider.TALBEZOStrgFsCommon
{
	/// <summary>
	/// The kernel32 functions and structures of the file-system and storage providers.
	/// </summary>
	public static class StrgFsWin32
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct SCSIBusData
		{
			public byte NumberOfLogicalUnits;

			public byte InitiatorBusId;

			public uint InquiryDataOffset;
		}

		/// <summary>
		/// SCSI_ADAPTER_BUS_INFO: the number of buses, followed by one SCSIBusData for each.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SCSIAdapterBusInfo
		{
			public byte NumberOfBuses;

			/// <summary>
			/// Only the first bus's entry is part of the struct; entries for further buses lie
			/// beyond it in the same buffer.
			/// </summary>
			public SCSIBusData BusData;
		}

		/// <summary>
		/// A named mapping lets separate processes open the same memory; its maximum size is given
		/// as high and low 32-bit halves.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll")]
		public static extern uint GetLastError();

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern bool SetDllDirectory(string lpPathName);
	}
}
