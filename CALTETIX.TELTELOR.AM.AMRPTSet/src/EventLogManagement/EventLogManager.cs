/*
 * Converts event-log settings between a key tree and XML in both directions. Export reads the
 * children of REG_KEY_EVENTLOG as event types, their children as sources and theirs as event IDs,
 * loads an EventLog for each ID, and appends nested EventType, Source and EventID elements holding
 * group IDs, report IDs and a setting element. Import selects the same nodes from XML, skips
 * sources and event IDs with invalid names after recording a message, fills an EventLog from each
 * EventID node and writes it with setProperties. Each level stores the current type or source in
 * member fields before descending, because the lower methods build key paths and log text from
 * them. A failure at any level ends the whole walk with false, and whatever was already written
 * stays.
 */
using System;
using System.Text;
using System.Xml;
using Microsoft.Win32;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.EventLogManagement
{
    
    ///////////////////////////////////////////////////////////////////
    internal class EventLogManager
    ///////////////////////////////////////////////////////////////////
    {
        #region member variables
        /// <summary>
        /// Factory for every element created here; nodes passed to ExportEventlog must belong to
        /// this document, since AppendChild rejects a node created by another document.
        /// </summary>
        private XmlDocument m_xmlDoc;

        /// <summary>
        /// Shared walk state: set by the enclosing level before it descends and read by the lower
        /// methods; both fields keep their last values after a walk returns.
        /// </summary>
        private string m_strEventType;     // current exported system or application
        private string m_strSource;        // current exported source name
        #endregion
        #region constructor
        ///////////////////////////////////////////////////////////////////
        public EventLogManager(XmlDocument xmlDoc)
        ///////////////////////////////////////////////////////////////////
        {
            m_xmlDoc = xmlDoc;
            m_strEventType = String.Empty;
            m_strSource = String.Empty;
        }
        #endregion

        #region Interface
        ///////////////////////////////////////////////////////////////////
        public bool ExportEventlog(XmlNode nodeParent)
        ///////////////////////////////////////////////////////////////////
        {
            // Stays false if anything below throws, so an exception is logged and reported as
            // failure rather than propagated.
            bool bRes = false;

            try
            {
                // The event-log element is attached before its content is exported, so on failure
                // the parent keeps a partial tree.
                XmlElement elemEventlog = m_xmlDoc.CreateElement(AMConstVar.TAG_EVENTLOG);
                nodeParent.AppendChild(elemEventlog);

                bRes = ExportEventType(elemEventlog);
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ExportEventlog:\t" + e.GetType().ToString() + " Occurs:\t"
                    + e.Message + "\nStackTrace:\t" + e.StackTrace);
            }

            return bRes;
        }

        ///////////////////////////////////////////////////////////////////
        public bool ImportEventlog(XmlNode nodeEventlog)
        ///////////////////////////////////////////////////////////////////
        {
            // Event-type nodes are selected by tag under the given node, built from
            // STRING_DESCENDANT and TAG_EVENTTYPE.
            string strNodePath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_EVENTTYPE;
            XmlNodeList nodeChildren;

            try
            {
                nodeChildren = nodeEventlog.SelectNodes(strNodePath);

                foreach (XmlNode nodeType in nodeChildren)
                {
                    // A missing name attribute makes the indexer return null and .Value throw,
                    // which the catch below turns into a failed import; the source is cleared so
                    // log text for this type never shows a source left from the previous one.
                    m_strEventType = nodeType.Attributes[AMConstVar.ATTRIBUTE_NAME].Value;
                    m_strSource = String.Empty;

                    // The first failing type ends the import; types handled before it are already
                    // written.
                    if (!ImportEventType(nodeType))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                            + "#ImportEventlog:\tImportEventType failed.(EventType=" + m_strEventType + ")");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ImportEventlog:\tEventType=" + m_strEventType);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ImportEventlog:\t" + e.GetType().ToString() + " Occurs:\t"
                    + e.Message + "\nStackTrace:\t" + e.StackTrace);
                return false;
            }

            return true;
        }
        #endregion

        #region Implementation
        ///////////////////////////////////////////////////////////////////
        private bool ExportEventType(XmlElement elemParent)
        ///////////////////////////////////////////////////////////////////
        {
            bool bRes = false;
            string[] strTypes = new string[0];
            uint dwSubKeysNum = 0;
            XmlElement elemType;

            // Each child key name of REG_KEY_EVENTLOG becomes one event type; the subkey count is
            // not used.
            bRes = AMCommFun.getSubKeyNames(AMConstVar.REG_KEY_EVENTLOG, out strTypes, out dwSubKeysNum);
            if (!bRes)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ExportEventType:\tgetSubKeyNames failed.(" + AMConstVar.REG_KEY_EVENTLOG + ")");
                return false;
            }

            foreach (string strType in strTypes)
            {
                elemType = m_xmlDoc.CreateElement(AMConstVar.TAG_EVENTTYPE);

                // Element building is guarded per type so an XML error is logged with the type
                // name and ends the export.
                try
                {
                    elemType.SetAttribute(AMConstVar.ATTRIBUTE_NAME, strType);
                    elemParent.AppendChild(elemType);
                }
                catch (Exception e)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportEventType:\tEventType=" + strType);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportEventType:\t" + e.GetType().ToString() + " Occurs:\t"
                        + e.Message + "\nStackTrace:\t" + e.StackTrace);
                    return false;
                }

                // Must be set before ExportSource, which builds its key path from it.
                m_strEventType = strType;
                bRes = ExportSource(elemType);
                if (!bRes)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportEventType:\tExportSource failed.(" + strType + ")");
                    return false;
                }
            }
            return true;
        }

        ///////////////////////////////////////////////////////////////////
        private bool ExportSource(XmlElement elemParent)
        ///////////////////////////////////////////////////////////////////
        {
            bool bRes = false;
            string[] strSrcs = new string[0];
            uint dwSubKeysNum = 0;
            XmlElement elemSrc;
            // For the type "Application" this reads the children of REG_KEY_EVENTLOG\Application,
            // one source per child.
            string strKey = AMConstVar.REG_KEY_EVENTLOG + @"\" + m_strEventType;

            bRes = AMCommFun.getSubKeyNames(strKey, out strSrcs, out dwSubKeysNum);
            if (!bRes)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ExportSource:\tgetSubKeyNames failed.(" + strKey + ")");
                return false;
            }

            foreach (string strSrc in strSrcs)
            {
                elemSrc = m_xmlDoc.CreateElement(AMConstVar.TAG_SOURCE);

                try
                {
                    elemSrc.SetAttribute(AMConstVar.ATTRIBUTE_NAME, strSrc);
                    elemParent.AppendChild(elemSrc);
                }
                catch (Exception e)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportSource:\tEventType=" + m_strEventType + ", source=" + strSrc);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportSource:\t" + e.GetType().ToString() + " Occurs:\t"
                        + e.Message + "\nStackTrace:\t" + e.StackTrace);
                    return false;
                }

                // Must be set before ExportEventID, which joins type and source into its key path.
                m_strSource = strSrc;
                bRes = ExportEventID(elemSrc);
                if (!bRes)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportSource:\tExportEventID failed.(EventType=" + m_strEventType + ", source=" + m_strSource + ")");
                    return false;
                }
            }
            return true;
        }

        ///////////////////////////////////////////////////////////////////
        private bool ExportEventID(XmlElement elemParent)
        ///////////////////////////////////////////////////////////////////
        {
            bool bRes = false;
            string[] EventIDs = new string[0];
            uint dwSubKeysNum = 0;
            // Three-level path REG_KEY_EVENTLOG\type\source; each child name is an event ID.
            string strKey = AMConstVar.REG_KEY_EVENTLOG + @"\" + m_strEventType + @"\" + m_strSource;

            bRes = AMCommFun.getSubKeyNames(strKey, out EventIDs, out dwSubKeysNum);
            if (!bRes)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ExportEventID:\tgetSubKeyNames failed.(" + strKey + ")");
                return false;
            }

            foreach (string strEventID in EventIDs)
            {
                // Each event's settings are loaded through EventLog rather than read here; a load
                // failure ends the whole export, not just this source.
                EventLog eventLog = new EventLog(m_strEventType, m_strSource, strEventID);

                bRes = eventLog.getProperties();
                if (!bRes)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportEventID:\t(EventLog)getProperties failed.(EventType=" + m_strEventType + ", source=" + m_strSource + ", EventID=" + strEventID + ")");
                    return false;
                }

                XmlElement elemEvent, elemGroupID, elemReportID, elemSetting;
                try
                {
                    elemEvent = m_xmlDoc.CreateElement(AMConstVar.TAG_EVENTID);
                    elemEvent.SetAttribute(AMConstVar.ATTRIBUTE_NAME, eventLog.EventID);
                    // The manufacturer flag is written only when it is not INVALID_MANUFLAG, so on
                    // import the attribute is absent and the flag stays as a new EventLog holds
                    // it.
                    if (eventLog.ManuFlag != AMConstVar.INVALID_MANUFLAG)
                    {
                        elemEvent.SetAttribute(AMConstVar.ATTRIBUTE_MANUFLAG, eventLog.ManuFlag.ToString());
                    }
                    elemParent.AppendChild(elemEvent);

                    // Group IDs are written before report IDs and the setting element comes last;
                    // import selects each kind by tag, so this order does not matter when reading
                    // back.
                    foreach (string strGroupID in eventLog.GroupIDs)
                    {
                        elemGroupID = m_xmlDoc.CreateElement(AMConstVar.TAG_GROUPID);
                        elemGroupID.SetAttribute(AMConstVar.ATTRIBUTE_NAME, strGroupID);
                        elemEvent.AppendChild(elemGroupID);
                    }

                    foreach (string strReportID in eventLog.ReportIDs)
                    {
                        elemReportID = m_xmlDoc.CreateElement(AMConstVar.TAG_REPORTID);
                        elemReportID.SetAttribute(AMConstVar.ATTRIBUTE_NAME, strReportID);
                        elemEvent.AppendChild(elemReportID);
                    }

                    elemSetting = m_xmlDoc.CreateElement(AMConstVar.TAG_SETTING);
                    // Action is written as its number; import accepts only "0", "1" or "2" and
                    // logs anything else.
                    elemSetting.SetAttribute(AMConstVar.ATTRIBUTE_ACTION, eventLog.EventSet.Action.ToString());
                    elemSetting.SetAttribute(AMConstVar.ATTRIBUTE_TRAPNAME, eventLog.EventSet.TrapName);
                    elemEvent.AppendChild(elemSetting);
                }
                catch (Exception e)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportEventID:\tEventType=" + m_strEventType + ", source=" + m_strSource + ", eventID=" + strEventID);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ExportEventID:\t" + e.GetType().ToString() + " Occurs:\t"
                        + e.Message + "\nStackTrace:\t" + e.StackTrace);
                    return false;
                }
            }
            return true;
        }

        ///////////////////////////////////////////////////////////////////
        private bool ImportEventType(XmlNode nodeType)
        ///////////////////////////////////////////////////////////////////
        {
            // Source nodes are selected by tag under the event-type node.
            string strNodePath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_SOURCE;
            XmlNodeList nodeChildren;

            try
            {
                nodeChildren = nodeType.SelectNodes(strNodePath);

                foreach (XmlNode nodeSrc in nodeChildren)
                {
                    // Clearing first means that if the attribute read throws, m_strSource holds an
                    // empty string instead of the previous source.
                    m_strSource = String.Empty;
                    m_strSource = nodeSrc.Attributes[AMConstVar.ATTRIBUTE_NAME].Value;

                    // Source names are joined into key paths with "\" separators, so a backslash
                    // in a name would add a key level; such sources are skipped and recorded, not
                    // treated as failures.
                    if (m_strSource.Contains(@"\"))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                            + "#ImportEventType:\t Skip EventType=" + m_strEventType + ", Source=" + m_strSource + " because of invalid sourcename");
                        Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1015), m_strEventType, m_strSource));
                        continue;
                    }

                    if (!ImportSource(nodeSrc))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                            + "#ImportEventType:\tImportSource failed.(EventType=" + m_strEventType + ", Source=" + m_strSource + ")");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ImportEventType:\tfailed in SelectNodes.(EventType=" + m_strEventType + ")");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ImportEventType:\t" + e.GetType().ToString() + " Occurs:\t"
                    + e.Message + "\nStackTrace:\t" + e.StackTrace);
                return false;
            }

            return true;
        }

        ///////////////////////////////////////////////////////////////////
        private bool ImportSource(XmlNode nodeSrc)
        ///////////////////////////////////////////////////////////////////
        {
            // Event-ID nodes are selected by tag under the source node.
            string strNodePath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_EVENTID;
            XmlNodeList nodeChildren;

            try
            {
                nodeChildren = nodeSrc.SelectNodes(strNodePath);

                foreach (XmlNode nodeEvent in nodeChildren)
                {
                    // The event ID becomes a key name as given, so it is checked for exactly 8
                    // bytes under Encoding.Default (a byte count, not a character count) and then
                    // for hexadecimal form; for example "0000040A" passes, "40A" fails the length
                    // check, and "0000XYZ1" fails the parse. Both kinds are skipped and recorded.
                    string strEvent = nodeEvent.Attributes[AMConstVar.ATTRIBUTE_NAME].Value;
                
                    // EventID registry key must be 8 bytes
                    if (System.Text.Encoding.Default.GetByteCount(strEvent) != 8)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                            + "#ImportSource:\t Skip EventType=" + m_strEventType + ", Source=" + m_strSource + ", Event=" + strEvent);
                        Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1008),
                                                    m_strEventType, m_strSource, strEvent));
                        continue;
                    }

                    try
                    {
                        // Parsed only to validate; the result is discarded and the original string
                        // is used as the key name.
                        Convert.ToUInt32(strEvent, 16);
                    }
                    catch (Exception)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                           + "#ImportSource:\t" + m_strEventType + " :"
                           + m_strSource + " :" + strEvent + " <EventID name> is invalid");
                        Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1008),
                                                    m_strEventType, m_strSource, strEvent));
                        continue;
                    }

                    // Created with the type, source and ID only; ImportEventID fills the remaining
                    // settings.
                    EventLog eventLog = new EventLog(m_strEventType, m_strSource, strEvent);

                    // A failure here ends the import of this source and of every later type and
                    // source.
                    if (!ImportEventID(nodeEvent, eventLog))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                            + "#ImportSource:\tImportEventID failed.(EventType=" + m_strEventType + ", Source=" + m_strSource + ", Event=" + strEvent + ")");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ImportSource:\tfailed.(EventType=" + m_strEventType + ", Source=" + m_strSource + ")");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ImportSource:\t" + e.GetType().ToString() + " Occurs:\t"
                    + e.Message + "\nStackTrace:\t" + e.StackTrace);
                return false;
            }

            return true;
        }

        ///////////////////////////////////////////////////////////////////
        private bool ImportEventID(XmlNode nodeEvent, EventLog eventLog)
        ///////////////////////////////////////////////////////////////////
        {
            bool bRes = false;

            try
            {
                // A missing attribute leaves ManuFlag as the new EventLog holds it; only the exact
                // strings "0" and "1" are accepted.
                XmlAttribute attManu = nodeEvent.Attributes[AMConstVar.ATTRIBUTE_MANUFLAG];
                if (attManu != null)
                {
                    if (attManu.Value.Equals("0") || attManu.Value.Equals("1"))
                    {
                        eventLog.ManuFlag = Convert.ToUInt32(attManu.Value);
                    }
                    else
                    {
                        // Any other value, such as "2" or " 1", is stored as INVALID_MANUFLAG and
                        // logged, and the import continues.
                        eventLog.ManuFlag = AMConstVar.INVALID_MANUFLAG;
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                                    + "#ImportEventID:\tManuFlag is invalid ("
                                    + eventLog.EventType + "," + eventLog.Source + "," + eventLog.EventID + ")");
                    }
                }

                // Setting and destinations are filled before setProperties so the write sees every
                // field from this node.
                bRes = getXMLEventSetting(nodeEvent, eventLog);
                if (!bRes)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ImportEventID:\tgetXMLEventSetting failed.(EventType=" + eventLog.EventType + ", Source=" + eventLog.Source + ", Event=" + eventLog.EventID + ")");
                    return false;
                }

                // Report and group IDs replace the EventLog's lists entirely, even when the node
                // has none.
                bRes = getEventDestParam(nodeEvent, eventLog);
                if (!bRes)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ImportEventID:\tgetEventDestParam failed.(EventType=" + eventLog.EventType + ", Source=" + eventLog.Source + ", Event=" + eventLog.EventID + ")");
                    return false;
                }

                // Written last; a failure here stops the import after earlier events were already
                // written.
                bRes = eventLog.setProperties();
                if (!bRes)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#ImportEventID:\tsetProperties failed.(EventType=" + eventLog.EventType + ", Source=" + eventLog.Source + ", Event=" + eventLog.EventID + ")");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ImportEventID:\tfailed.(EventType=" + eventLog.EventType + ", Source=" + eventLog.Source + ", Event=" + eventLog.EventID + ")");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#ImportEventID:\t" + ex.GetType().ToString() + " Occurs:\t"
                    + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
                return false;
            }

            return true;
        }

        ///////////////////////////////////////////////////////////////////
        private bool getXMLEventSetting(XmlNode nodeEvent, EventLog eventLog)
        ///////////////////////////////////////////////////////////////////
        {
            // Action and TrapName are reset first so a missing setting element, or a rejected
            // attribute, leaves them at INVALID_ACTION and empty rather than at any earlier value.
            try
            {
                            // Initialize
                            eventLog.EventSet.Action = AMConstVar.INVALID_ACTION;
                            eventLog.EventSet.TrapName = string.Empty;

                            // Only the first matching setting node is used; with none, the reset
                            // values are kept and the import continues.
                            string strXPath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_SETTING;
                            XmlNode setting = nodeEvent.SelectSingleNode(strXPath);
                            if (setting == null)
                            {
                                // No registry modifying
                                return true;
                            }


                            XmlAttributeCollection atcs = setting.Attributes;
                            string strName;
                            // Attribute names are matched case-insensitively, and any other
                            // attribute is ignored.
                            foreach (XmlAttribute at in atcs)
                            {
                                strName = at.Name;
                                if (string.Compare(strName, AMConstVar.ATTRIBUTE_ACTION, true) == 0)
                                {
                                    // register Action
                                    if (at.Value.Equals("0") || at.Value.Equals("1") || at.Value.Equals("2"))
                                    {
                                        // Only "0", "1" or "2" are stored; any other value is
                                        // logged and Action keeps its reset value, which is not a
                                        // failure.
                                        eventLog.EventSet.Action = Convert.ToUInt32(at.Value);

                                    }
                                    else
                                    {
                                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                                                    + "#getXMLEventSetting:\t Action is invalid ("
                                                    + eventLog.EventType + "," + eventLog.Source + "," + eventLog.EventID + ")");
                                    }
                                }
                                else if (string.Compare(strName, AMConstVar.ATTRIBUTE_TRAPNAME, true) == 0)
                                {
                                    // register trap name
                                    if (at.Value != string.Empty && System.Text.Encoding.Default.GetByteCount(at.Value) <= 40)
                                    {
                                        // The trap name must be non-empty and at most 40 bytes
                                        // under Encoding.Default; for example, 40 single-byte
                                        // characters pass and 41 fail, while in a code page where
                                        // a character takes two bytes, 21 such characters (42
                                        // bytes) fail.
                                        eventLog.EventSet.TrapName = at.Value;
                                    }
                                    else
                                    {
                                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                                                    + "#getXMLEventSetting:\t TrapName is empty or too long ("
                                                    + eventLog.EventType + "," + eventLog.Source + "," + eventLog.EventID + ")");
                                    }
                                }
                            }
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#getXMLEventSetting:\t" + ex.GetType().ToString() + " Occurs:\t"
                    + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
                return false;
            }

            return true;
        }

        ///////////////////////////////////////////////////////////////////
        private bool getEventDestParam(XmlNode nodeParent, EventLog eventLog)
        ///////////////////////////////////////////////////////////////////
        {
            try
            {
                // Report-ID nodes are selected by tag under the event node, and their names are
                // collected in document order.
                string strXPath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_REPORTID;
                XmlNodeList reports = nodeParent.SelectNodes(strXPath);
                // Sized from Count, so each selected node fills one slot; a node without a name
                // attribute throws and fails the event.
                string[] reportids = new string[reports.Count];

                int i = 0;
                foreach (XmlNode report in reports)
                {
                    reportids[i] = report.Attributes[AMConstVar.ATTRIBUTE_NAME].Value;
                    ++i;
                }
                // An event with no report-ID nodes gets an empty array, which clears its report
                // list on write.
                eventLog.ReportIDs = reportids;

                strXPath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_GROUPID;
                XmlNodeList groups = nodeParent.SelectNodes(strXPath);
                string[] groupids = new string[groups.Count];

                i = 0;
                foreach (XmlNode group in groups)
                {
                    groupids[i] = group.Attributes[AMConstVar.ATTRIBUTE_NAME].Value;
                    ++i;
                }
                // Group IDs follow the same rule: no group-ID nodes means an empty group list.
                eventLog.GroupIDs = groupids;
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#getEventDestParam:\tfailed.(EventType=" + eventLog.EventType + ", Source=" + eventLog.Source + ", Event=" + eventLog.EventID + ")");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#getEventDestParam:\t" + e.GetType().ToString() + " Occurs:\t"
                    + e.Message + "\nStackTrace:\t" + e.StackTrace);
                return false;
            }

            return true;
        }
        #endregion
    }
}
