/*
 * Loads CPU event definitions from an XML file into a keyed table when the class is first used. It
 * then turns load changes and internal messages into Alert objects reported through ReportEvent.
 * SendLoadAlert picks an event by alert type and by whether the index is zero (overall) or a
 * single CPU, and attaches a payload of old load, new load and thresholds. WriteGeneralEvent picks
 * an event by event-log entry type for a text message. Report failures go to the trace log, not to
 * the caller.
 */
using TALBEZO.AS.Common.Alert;
using TALBEZO.AS.Common.TraceLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Xml;
using TALBEZO.AS.Provider.Monitor;
using MonitorAlert = TALBEZO.AS.Provider.Monitor.Alert;

namespace TALBEZO.AS.Provider.Cpu
{
    static internal class CpuAlert
    {
        /// <summary>
        /// Immutable definition of one event read from an Event element: the ID parsed from hex,
        /// plus the trap name, detail text and handling text.
        /// </summary>
        internal sealed class AlertEvent
        {
            internal readonly uint EventID;
            internal readonly string TrapName;
            internal readonly string DetailInfo;
            internal readonly string DealMethod;
            internal AlertEvent(
                uint    _eventID,
                string  _TrapName,
                string  _DetailInfo,
                string  _DealMethod
            )
            {
                this.EventID    = _eventID;
                this.TrapName   = _TrapName;
                this.DetailInfo = _DetailInfo;
                this.DealMethod = _DealMethod;
            }
        }

        /// <summary>
        /// Built once by the static initializer. If the file cannot be loaded, the table is empty
        /// and every indexer lookup below throws KeyNotFoundException.
        /// </summary>
        static private Dictionary<string, AlertEvent> AlertEventTable = GetAlertEventList("%TalbezoDir%\\bin\\CpuEvent.xml", CultureInfo.CurrentCulture.LCID);

        /// <summary>
        /// These strings are the dictionary keys, so each one used below must equal the Key text of
        /// some Event element in the XML.
        /// </summary>
        private const string TotalFatal             = "TotalFatal";
        private const string TotalFatalRecover      = "TotalFatalRecover";
        private const string TotalWarning           = "TotalWarning";
        private const string TotalWarningRecover    = "TotalWarningRecover";
        private const string Fatal                  = "Fatal";
        private const string FatalRecover           = "FatalRecover";
        private const string Warning                = "Warning";
        private const string WarningRecover         = "WarningRecover";

        private const string InternalError          = "InternalError";
        private const string LowThreasholdInvalid   = "LowThreasholdInvalid";
        private const string HighThreasholdInvalid  = "HighThreasholdInvalid";
        private const string ThreasholdInvalid      = "ThreasholdInvalid";
        private const string InternalWarining       = "InternalWarining";
        private const string InternalInformation    = "InternalInformation";

        private const string AlertType              = "CPU";
        private const string TalbezoKind                = "TALBEZO/SM";
        private const string EventSource            = "TALBEZOCpuPerf";
        private const string pathForXml             = "%TalbezoDir%\\bin\\CpuEvent.xml";

        static internal void SendLoadAlert(MonitorAlert type, AlertMode mode, uint index, long oldLoad, long newLoad, long[] threshold)
        {
            if (type == MonitorAlert.NoAlert || mode == AlertMode.NoAlert)
            {
                return;
            }
            // The -1 is always replaced below: by an empty string for the overall CPU, or by the
            // CPU index otherwise.
            object[]    args = new object[] { -1 };
            AlertEvent  ae   = AlertEventTable[TotalFatal];
            // Index 0 stands for the overall CPU and selects the Total events. Any other index
            // selects the per-CPU events and passes the number in args.
            if (index == 0)
            {
                args[0] = "";
                switch (type)
                {
                case MonitorAlert.Fatal:
                    ae = AlertEventTable[TotalFatal];
                    break;
                case MonitorAlert.FatalRecover:
                    ae = AlertEventTable[TotalFatalRecover];
                    break;
                case MonitorAlert.Warning:
                    ae = AlertEventTable[TotalWarning];
                    break;
                // Any type not matched above falls to the warning-recover event.
                default:
                    ae = AlertEventTable[TotalWarningRecover];
                    break;
                }
            }
            else
            {
                args[0] = index;
                switch (type)
                {
                case MonitorAlert.Fatal:
                    ae = AlertEventTable[Fatal];
                    break;
                case MonitorAlert.FatalRecover:
                    ae = AlertEventTable[FatalRecover];
                    break;
                case MonitorAlert.Warning:
                    ae = AlertEventTable[Warning];
                    break;
                default:
                    ae = AlertEventTable[WarningRecover];
                    break;
                }
            }
            var thresholdStr = Array.ConvertAll(threshold, l => l.ToString(CultureInfo.InvariantCulture));
            // For oldLoad 40, newLoad 85 and thresholds {80, 90} this gives "40to85,80/90".
            // Invariant culture keeps the digits free of culture-specific formatting.
            var option = oldLoad.ToString(CultureInfo.InvariantCulture) + "to" + newLoad.ToString(CultureInfo.InvariantCulture) + "," + string.Join("/", thresholdStr);
            var raw = Encoding.ASCII.GetBytes(option);
            var alert = new TALBEZO.AS.Common.Alert.Alert(ae.TrapName, ae.EventID, EventSource, AlertType, TalbezoKind, DateTime.Now, ae.DetailInfo, ae.DealMethod, raw, args); 
            bool ret;
            // AlertMode.All passes true for all three ReportEvent flags; every other mode sets
            // only the third.
            if (mode == AlertMode.All)
            {
                ret = alert.ReportEvent(true, true, true);
            }
            else
            {
                ret = alert.ReportEvent(false, false, true);
            }
            // A failed report is only traced with its error code, CPU argument, event ID and
            // payload; nothing is retried or thrown.
            if (ret == false)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "Failed to ReportEvent. ErrorCode:0x{0:x} CPU:{1} Ev:0x{2:x8} {3}", alert.ErrorCode, args[0], alert.EventID, option);
            }
        }
        /// <summary>
        /// Reports a free-text internal message using the InternalError, InternalWarining or
        /// InternalInformation definition, chosen by the entry type.
        /// </summary>
        static internal void WriteGeneralEvent(EventLogEntryType type, string message)
        {
            AlertEvent ae = AlertEventTable[InternalInformation];
            switch (type)
            {
            case EventLogEntryType.Error:
                ae = AlertEventTable[InternalError];
                break;
            case EventLogEntryType.Warning:
                ae = AlertEventTable[InternalWarining];
                break;
            case EventLogEntryType.Information:
                ae = AlertEventTable[InternalInformation];
                break;
            }
            object[] args = new object[] { message };
            // No raw data is attached; the message is the only argument.
            var alert = new TALBEZO.AS.Common.Alert.Alert(ae.TrapName, ae.EventID, EventSource, AlertType, TalbezoKind, DateTime.Now, ae.DetailInfo, ae.DealMethod, null, args); 
            if (alert.ReportEvent(false, false, true) == false)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "Failed to ReportEvent. ErrorCode:0x{0:x} Ev:0x{1:x8} {2}", alert.ErrorCode, alert.EventID, message);
            }
        }
        
        /// <summary>
        /// Returns a table keyed by each Event element's Key text. The listed load failures and an
        /// empty root give an empty table instead of an exception.
        /// </summary>
        static internal Dictionary<string, AlertEvent> GetAlertEventList(string pathForXml, int lcid)
        {
            Dictionary<string, AlertEvent>    eventTable  = new Dictionary<string, AlertEvent>();

            XmlDocument     doc             = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;

            try
            {
                doc.Load(Environment.ExpandEnvironmentVariables(pathForXml));
            }
            catch (SystemException e)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "{0}:{1}", e.GetType(), e.Message);

                // These file and parse errors return the empty table; any other SystemException is
                // rethrown after being traced.
                if (  e is System.Xml.XmlException
                   || e is System.ArgumentException
                   || e is System.IO.IOException
                   || e is System.UnauthorizedAccessException
                   || e is System.NotSupportedException
                   || e is System.Security.SecurityException
                   )
                {/* 継続不能例外 */
                    return eventTable;
                }
                else
                {/* 予期しない例外 */
                    throw;
                }
            }

            if (doc.DocumentElement.ChildNodes.Count == 0)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "Xml is abnormal.");
                return eventTable;
            }

            // LCID 1041 selects the "ja" Content blocks; every other culture uses "en".
            string  useLang = "en";
            if (lcid == 1041/*"ja-Jp"*/)
            {
                useLang = "ja";
            }
            
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                // Any other child, including a comment node whose Name is "#comment", is traced
                // and skipped.
                if (!node.Name.Equals("Event"))
                {
                    CpuTraceLog.OutputLog(TraceLog.Warning, "unknown node name exists. {0}", node.Name);
                    continue;
                }

                string key;
                AlertEvent e;
                if (XmlElementToAlertEvent((XmlElement)node, useLang, out key, out e))
                {
                    // A second Event with the same Key makes Add throw ArgumentException.
                    eventTable.Add(key, e);
                }
            }
            return eventTable;
        }
        /// <summary>
        /// Flattens one Event element into name/value pairs and builds an AlertEvent from the
        /// EventID, TrapName, DetailInfo and DealMethod entries. Returns false with a trace when
        /// Key is missing or a value cannot be used.
        /// </summary>
        private static bool XmlElementToAlertEvent(XmlElement element, string useLang, out string key, out AlertEvent ev)
        {
            key = null;
            ev  = null;

            Dictionary<string, string>  table   = new Dictionary<string, string>();

            foreach (XmlElement ele in element.ChildNodes)
            {
                // Children of the Content block for the chosen language share one table with
                // top-level children, so a later element with the same name overwrites an earlier
                // one.
                if (ele.Name == "Content" && ele.GetAttribute("xml:lang") == useLang)
                {
                    foreach (XmlElement e in ele.ChildNodes)
                    {
                        // InnerXml keeps markup and entity escapes, so text such as &amp; stays
                        // escaped; Trim removes only surrounding whitespace.
                        table[e.Name] = e.InnerXml.Trim();
                    }
                }
                else
                {
                    table[ele.Name] = ele.InnerXml.Trim();
                }
            }

            table.TryGetValue("Key", out key);
            if (string.IsNullOrEmpty(key))
            {
                CpuTraceLog.OutputLog(TraceLog.Warning, "Key element not exist");
                return false;
            }

            try
            {
                // EventID is parsed as hexadecimal: "40000010" becomes 1073741840. A missing entry
                // makes the indexer throw KeyNotFoundException.
                ev = new AlertEvent(      Convert.ToUInt32(table["EventID"], 16)
                                        , table["TrapName"]
                                        , table["DetailInfo"]
                                        , table["DealMethod"]
                                        );
            }
            catch(SystemException e)
            {
                CpuTraceLog.OutputLog(TraceLog.Error, "{0}:{1}", e.GetType(), e.Message);

                // Expected conversion or lookup failures reject only this entry; the caller skips
                // it and keeps loading the rest.
                if (   e is System.ArgumentException
                   || e is System.FormatException
                   || e is System.OverflowException
                   || e is System.Collections.Generic.KeyNotFoundException
                   )
                {/* 予期しうる例外 */
                    return false;
                }
                else
                {/* 予期しない例外 */
                    throw;
                }
            }
            return true;
        }// XmlElementToAlertEvent

    }
    
}
