/*
 * Exposes two static WMI tasks that list communication resources through the native amport.dll:
 * serial ports with a connected modem, and RAS phonebook entries. Each task passes ANSI
 * StringBuilder buffers to a native export and splits the returned text on a delimiter into a
 * string array with its count. A failed native call is mapped to SC_NG with a task-specific error
 * message.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Management;
using System.Management.Instrumentation;
using CALTETIX.TELTELOR.AM.Common;
using CALTETIX.TELTELOR.AM.Definition;

namespace CALTETIX.TELTELOR.AM.Provider
{
    [ManagementEntity()]
    public class TALBEZO_AMUtil
    {
        /// <summary>
        /// Both imports marshal StringBuilder as an ANSI buffer that the native side fills, and the
        /// ref UInt32 parameters carry sizes or counts in and back out.
        /// </summary>
        [DllImport("amport.dll", CharSet = CharSet.Ansi)]
        static extern UInt32 port_getSysRasEntries(StringBuilder lpszPhonebook,
        StringBuilder pEntryNames,
        ref UInt32 pRasEntryBufferSize,
        ref UInt32 pRasEntryNo);

        [DllImport("amport.dll", CharSet = CharSet.Ansi)]
        static extern bool port_getModemConnectedCommPortList(ref UInt32 pCommPortCount,
                                                          StringBuilder pCommPortNameList);

        [ManagementTask()]
        public static UInt32 getAllSysSerials(out UInt32 serialCount, out string[] serialNames, out string errorMessage)
        {

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMUtil).ToString() + "#getAllSysSerials:\tAccessed Start...");
            serialNames = null;
            serialCount = 0;

            // bufferSize goes in as the capacity of sb and is overwritten by the native call; the
            // log and the check below treat the returned value as a port count.
            UInt32 bufferSize = 2080;
            bool bret = false;
            StringBuilder sb = new StringBuilder((int)bufferSize);
            bret = port_getModemConnectedCommPortList(ref bufferSize, sb);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_INFO, typeof(TALBEZO_AMUtil).ToString() + "#getAllSysSerials:\tserials:" + sb.ToString() + "  cout:" + bufferSize);

            if (true == bret)
            {
                // A successful call that reports zero leaves serialNames null and serialCount 0,
                // and still returns SC_OK. Names are separated by single quotes, so "COM1'COM3"
                // yields two names.
                if (bufferSize > 0)
                {
                    serialNames = sb.ToString().Split('\'');
                    serialCount = (UInt32)serialNames.Length;
                }
            }
            else
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_AMUtil).ToString() + "#getAllSysSerials:\t port_getModemConnectedCommPortList() failed.");
                errorMessage = AMCommVar.ERROR_GETTING_SERIAL_PORT;
                return Result.SC_NG;
            }
            errorMessage = Result.ERROR_SUCCESS;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMUtil).ToString() + "#getAllSysSerials:\tAccessed end...");
            return Result.SC_OK;
        }

        [ManagementTask()]
        public static UInt32 getSysRasEntries(out UInt32 entryCount, out string[] entryNames, out string errorMessage)
        {
            StringBuilder sb;
            UInt32 nBufferSize = 0;
            UInt32 nEntryCount = 0;
            UInt32 ret = 0;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMUtil).ToString() + "#getSysRasEntries:\tAccessed Start...");
            sb = new StringBuilder(256 + 1);
            // The first call passes a null phonebook, a size of 0 and a 257-character buffer; a
            // 603 result triggers one retry whose buffer is sized from nEntryCount.
            ret = port_getSysRasEntries(null, sb, ref nBufferSize, ref nEntryCount);

            if (ret == 603) //ERROR_BUFFER_TOO_SMALL
            {
                // This allows 257 characters per entry, so 3 entries give a capacity of 771.
                sb = new StringBuilder((int)nEntryCount * (256 + 1));
                ret = port_getSysRasEntries(null, sb, ref nBufferSize, ref nEntryCount);
            }

            // Any nonzero code here is a failure, including 603 from the retry.
            if (ret != 0)
            {
                entryCount = 0;
                entryNames = null;
                errorMessage = AMCommVar.ERROR_GETTING_RAS;
                Logger.log(Logger.LogLevel.ERROR, typeof(TALBEZO_AMUtil).ToString() + "#getSysRasEntries:\tport_getSysRasEntries() failed.(" + ret + ")");
                return Result.SC_NG;
            }
            else if (sb.Length == 0)
            {
                // An empty buffer counts as success, with a null array and a count of 0.
                entryCount = 0;
                entryNames = null;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMUtil).ToString() + "#getSysRasEntries:\tEntry Count is 0, nothing to return!");
            }
            else
            {
                // Entry names are separated by double quotes, and the count is the number of
                // pieces after the split.
                entryNames = sb.ToString().Split('\"');
                entryCount = (UInt32)entryNames.Length;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_INFO, typeof(TALBEZO_AMUtil).ToString() + "#getSysRasEntries:\tEntry Count is " + entryCount + "!");
            }

            errorMessage = Result.ERROR_SUCCESS;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_AMUtil).ToString() + "#getSysRasEntries:\tAccessed End...");
            return Result.SC_OK;
        }
    }
}
