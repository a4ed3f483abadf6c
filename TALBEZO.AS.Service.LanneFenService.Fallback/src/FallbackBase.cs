using System;
using System.Collections.Generic;
using TALBEZO.AS.Common;
using TALBEZO.AS.Common.Alert;
using TALBEZO.AS.Common.TalbezoUtil;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    /// <summary>
    /// Base class for Fallback
    /// </summary>
    public class FallbackBase
    {
        /// <summary>
        /// Alert information list
        /// </summary>
        protected static Dictionary<string, AlertEvent> AlertEventTable = AlertTableReader.GetAlertEventList(ALERT_XML_PATH, System.Globalization.CultureInfo.CurrentCulture.LCID);

        /// <summary>
        /// The file name of the esmsswmi.dll.
        /// </summary>
        private const string DLL_FILE_ESMSSWMI = "esmsswmi.dll";

        /// <summary>
        /// Alert information file path
        /// </summary>
        private const string ALERT_XML_PATH = @"%TalbezoDir%\bin\TALBEZOFallbackEvent.xml";
        /// <summary>
        /// Type of event
        /// </summary>
        protected const string ESMKIND = "TALBEZO/SM";
        /// <summary>
        /// Version information of the SMBIOS
        /// </summary>
        private UInt32 SMBIOS_VERSION = 0x00000203;

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        public FallbackBase()
        {
        }

        /// <summary>
        /// Checks to see if a file exists
        /// </summary>
        /// <returns>True - Success,False - Faild</returns>
        protected bool IsExistWmiDll()
        {
            bool ret = false;

            string fullPath = string.Empty;

            // Looks only in the folder returned by GetSystemFolderPath(false).
            if (TalbezoFile.FileExists(TalbezoDirectory.GetSystemFolderPath(false), DLL_FILE_ESMSSWMI, Logs.LogInstance))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// It checks whether SMBIOS version acquired in GetSModiosVersion is a version number that can be used in Fallback watch.
        /// </summary>
        /// <param name="version">SMBIOS version</param>
        /// <returns>True - Success,False - Faild</returns>
        protected bool CheckSmbiosVersion(UInt32 version)
        {
            bool ret = false;

            // A version of 0, which is what a failed read returns, never passes this check.
            if (SMBIOS_VERSION <= version)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        ///　Report event
        /// </summary>
        protected void ReportEvent(AlertEvent eventObj, string alertType, string talbezoKind, byte[] dump, Object[] values)
        {
            // The timestamp is local time, not UTC.
            Alert alertobj = new Alert(
                            eventObj.TrapName,
                            eventObj.EventID,
                            TalbezoDefinition.EventSourceMain,
                            alertType,
                            talbezoKind,
                            DateTime.Now,
                            eventObj.DetailInfo,
                            eventObj.DealMethod,
                            dump,
                            values);

            // values must be a string[] and dump must be non-null, or building this log line
            // throws before the alert is sent.
            string[] ss = values as string[];
            Logs.LogInstance.OutputLog(TraceLog.Information, "output report vaues.dump=[{0}], values=[{1}]", BitConverter.ToString(dump),  string.Join(",", ss));
            // A failed report is only logged, and the caller is not told.
            if (!alertobj.ReportEvent(true, true, true))
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "I failed in event output.");
            }
        }
    }

    /// <summary>
    /// Hold the list of alert information
    /// </summary>
    public class AlertEvent
    {
        internal readonly UInt32 EventID;
        internal readonly string TrapName;
        internal readonly string DetailInfo;
        internal readonly string DealMethod;

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        /// <param name="_eventID">Event ID</param>
        /// <param name="_TrapName">Name</param>
        /// <param name="_DetailInfo">Detail</param>
        /// <param name="_DealMethod">Method</param>
        public AlertEvent(UInt32 _eventID, string _TrapName, string _DetailInfo, string _DealMethod)
        {
            this.EventID = _eventID;
            this.TrapName = _TrapName;
            this.DetailInfo = _DetailInfo;
            this.DealMethod = _DealMethod;
        }
    }
}
