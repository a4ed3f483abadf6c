/*
 * Wraps Win32 file mapping, IOCTL code building, registry-configured trace logging, the
 * service-mode lookup and alert reporting as static helpers. The static traceLog is created once
 * by TALBEZOStrgFsTraceLog and then used by every Output*Log method. The mapping helpers and
 * TALBEZOStrgFsReporting log through it, so their errors are recorded only once the logger exists.
 */
using System;
using TALBEZO.AS.Common.Alert;
using TALBEZO.AS.Common.TraceLog;
using TALBEZO.AS.Provider.GeneralInformation;

namespace TALBEZO.AS.Provider.TALBEZOStrgFsCommon
{
	/// <summary>
	/// Shared helpers for file mapping, IOCTL codes, logging and alert reporting; every log call is
	/// silently skipped until TALBEZOStrgFsTraceLog has created the logger.
	/// </summary>
	public class StrgFsCommon
	{
		private static TraceLog traceLog;

		public static void TALBEZOStrgFsCFMAP(out IntPtr adr, int size, string name)
		{
			try
			{
				// A handle of -1 backs the mapping with the paging file instead of a disk file;
				// size is passed as the low 32 bits with a zero high part.
				adr = StrgFsWin32.CreateFileMapping(new IntPtr(-1), IntPtr.Zero, 4u, 0u, (uint)size, name);
				if (IntPtr.Zero == adr)
				{
					TALBEZOStrgFsOutputErrorLog("CFMAP_adrGetError=" + StrgFsWin32.GetLastError());
					throw new Exception("Failure [CreateFileMapping()]");
				}
			}
			catch (Exception ex)
			{
				// This catch also receives the exception thrown just above, so a failed mapping is
				// logged twice and the caller sees only a plain Exception with the same message.
				TALBEZOStrgFsOutputErrorLog(ex.GetType().FullName + ":" + ex.Message);
				throw new Exception("Failure [CreateFileMapping()]");
			}
		}

		public static void TALBEZOStrgFsMAPFOBJ(out IntPtr adr, IntPtr hdl, int size)
		{
			try
			{
				// Maps the requested size starting at offset 0 of the mapping handle hdl.
				adr = StrgFsWin32.MapViewOfFile(hdl, 983071u, 0u, 0u, (uint)size);
				if (IntPtr.Zero == adr)
				{
					TALBEZOStrgFsOutputErrorLog("MAPFOBJ_adrGetError=" + StrgFsWin32.GetLastError());
					throw new Exception("Failure [MapViewOfFile()]");
				}
			}
			catch (Exception ex)
			{
				// As in TALBEZOStrgFsCFMAP, the inner throw is caught here, logged again and
				// replaced with a new Exception.
				TALBEZOStrgFsOutputErrorLog(ex.GetType().FullName + ":" + ex.Message);
				throw new Exception("Failure [MapViewOfFile()]");
			}
		}

		public unsafe static byte* TALBEZOStrgFsP2BP(StrgFsWin32.SCSIAdapterBusInfo* sabi)
		{
			// Reinterprets the same address as bytes without copying anything, so the result is
			// valid only as long as the memory behind sabi is.
			return (byte*)sabi;
		}

		public static uint TALBEZOStrgFsCtlCode(uint DeviceType, uint Function, uint Method, uint Access)
		{
			// Standard CTL_CODE layout: DeviceType from bit 16, Access in bits 14-15, Function in
			// bits 2-13 and Method in bits 0-1. Example: DeviceType 1, Function 2, Method 0 and
			// Access 3 give 65536 | 49152 | 8 | 0 = 114696. Fields are OR-ed without masking, so
			// an oversized value spills into its neighbour.
			return (DeviceType << 16) | (Access << 14) | (Function << 2) | Method;
		}

		public static string TALBEZOStrgFsFilePassCreate(string name)
		{
			// Plain concatenation with no separator, so either the directory value must end with
			// one or name must start with one. If TalbezoDir is unset, the null joins as empty and
			// only name is returned.
			return Environment.GetEnvironmentVariable("TalbezoDir") + name;
		}

		public static void TALBEZOStrgFsTraceLog(int func)
		{
			// Only the first successful creation counts; later calls return at once, whatever func
			// they pass.
			if (traceLog != null)
			{
				return;
			}
			// func 1 reads the file-system log key and func 2 the storage log key; any other value
			// leaves the logger unset.
			if (func == 1)
			{
				try
				{
					Microsoft.Win32.RegistryKey legKeyFromHKLM = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StrgFsConstant.TALBEZO_FS_LOG_LEG_KEY);
					traceLog = new TraceLog(legKeyFromHKLM);
					legKeyFromHKLM.Close();
					return;
				}
				catch
				{
					// Any failure falls back to a logger built from a fixed file name. This
					// includes a missing key: OpenSubKey then returns null, so the constructor or
					// Close throws.
					traceLog = new TraceLog(StrgFsConstant.TALBEZO_FS_LOGFILENAME);
					return;
				}
			}
			if (func != 2)
			{
				return;
			}
			try
			{
				Microsoft.Win32.RegistryKey legKeyFromHKLM2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StrgFsConstant.TALBEZO_STRG_LOG_LEG_KEY);
				traceLog = new TraceLog(legKeyFromHKLM2);
				legKeyFromHKLM2.Close();
			}
			catch
			{
				traceLog = new TraceLog(StrgFsConstant.TALBEZO_STRG_LOGFILENAME);
			}
		}

		public static void TALBEZOStrgFsOutputLog(int errorLevel, params string[] message)
		{
			traceLog?.OutputLog(errorLevel, message);
		}

		public static void TALBEZOStrgFsOutputErrorLog(params string[] message)
		{
			// Error, warning and info logging join all parts into one line wrapped in double
			// quotes; for example, parts a and b are written as "ab". A null or empty array writes
			// nothing.
			if (traceLog == null || message == null || message.Length == 0)
			{
				return;
			}
			string text = string.Empty;
			text += "\"";
			foreach (string text2 in message)
			{
				text += text2;
			}
			text += "\"";
			traceLog.OutputLog(TraceLog.Error, new[] { text });
		}

		public static void TALBEZOStrgFsOutputWarningLog(params string[] message)
		{
			if (traceLog == null || message == null || message.Length == 0)
			{
				return;
			}
			string text = string.Empty;
			text += "\"";
			foreach (string text2 in message)
			{
				text += text2;
			}
			text += "\"";
			traceLog.OutputLog(TraceLog.Warning, new[] { text });
		}

		public static void TALBEZOStrgFsOutputInfoLog(params string[] message)
		{
			if (traceLog == null || message == null || message.Length == 0)
			{
				return;
			}
			string text = string.Empty;
			text += "\"";
			foreach (string text2 in message)
			{
				text += text2;
			}
			text += "\"";
			traceLog.OutputLog(TraceLog.Information, new[] { text });
		}

		public static void TALBEZOStrgFsOutputDebugLog(params string[] message)
		{
			// Debug and trace pass the parts through unjoined and unquoted, and forward a null
			// array as it is.
			traceLog?.OutputLog(TraceLog.Debug, message);
		}

		public static void TALBEZOStrgFsOutputTraceLog(params string[] message)
		{
			traceLog?.OutputLog(TraceLog.Trace, message);
		}

		public static bool TALBEZOStrgFsGetServiceMode()
		{
			bool result = false;
			try
			{
				// Any exception while reading the mode is reported as false, so a failed lookup
				// looks the same as a non-service install.
				result = new TALBEZO_GeneralInformation().InstalledServiceMode;
				return result;
			}
			catch
			{
				result = false;
				return result;
			}
		}

		public static void TALBEZOStrgFsReporting(string trapName, uint eventId, string eventSource, string alertType, string detailInfo, string dealMethod, object[] values, bool cimreport = true)
		{
			string modFileName = "TALBEZO/SM";
			DateTime occurrenceTime = DateTime.Now;
			byte[] rawdata = null;
			try
			{
				TALBEZOStrgFsOutputInfoLog("TALBEZOStrgFsReporting trapName = " + trapName);
				// The x4 format pads to at least four hex digits: 31 prints as 001f, and larger
				// ids print in full.
				TALBEZOStrgFsOutputInfoLog("                   eventId = 0x" + eventId.ToString("x4"));
				TALBEZOStrgFsOutputInfoLog("                   eventSource = " + eventSource);
				TALBEZOStrgFsOutputInfoLog("                   detailInfo = " + detailInfo);
				TALBEZOStrgFsOutputInfoLog("                   dealMethod = " + dealMethod);
				// A null values array or a null element throws here, before the Alert is built, so
				// the catch logs it and no alert is sent.
				for (int i = 0; i < values.Length; i++)
				{
					TALBEZOStrgFsOutputInfoLog("                   values[" + i + "]  = " + values[i].ToString());
				}
				TALBEZOStrgFsOutputInfoLog("                   cimreport = " + cimreport);
				// The occurrence time is local time taken at entry, and no raw data is attached.
				Alert alert = new Alert(trapName, eventId, eventSource, alertType, modFileName, occurrenceTime, detailInfo, dealMethod, rawdata, values);
				bool flag = alert.ReportEvent(cimreport, true, true);
				TALBEZOStrgFsOutputInfoLog("                   alert.Result = " + flag.ToString());
			}
			catch (Exception ex)
			{
				// Reporting failures are logged and swallowed, so callers get no signal that the
				// alert was not sent.
				TALBEZOStrgFsOutputErrorLog(ex.GetType().FullName + ":" + ex.Message);
				TALBEZOStrgFsOutputErrorLog("Failure [Alert]");
			}
		}
	}
}
