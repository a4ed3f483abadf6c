/*
 * Exports and imports the alert manager's settings as an XML file, and ties both to what the
 * registry says is installed. The constructor reads the registry once to fill the supported method
 * list, the language and the server agent kind, and ExportXml and ImportXml reuse these fields.
 * Export writes one root element holding a single alert manager element stamped with language, OS
 * and server agent. It hands that element to the base setting report, destination and event log
 * managers in that order, then saves. Import checks those stamps with CheckEnv, stops the main
 * service while the present sections are applied, and restarts it only if it had been running and
 * every section succeeded.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using CALTETIX.TELTELOR.AM.Common;
using CALTETIX.TELTELOR.AM.BaseSettingManagement;
using CALTETIX.TELTELOR.AM.DestinationManagement;

namespace CALTETIX.TELTELOR.AM.AMRPTSet
{
    /// <summary>
    /// AMSettingFunc class
    /// </summary>
    class AMSettingFunc
    {
        /// <summary>
        /// Methods enabled on this machine, filled once by SetMethodLst; an empty list makes export
        /// skip the base setting report and destination sections, while import passes the list on
        /// to the section managers.
        /// </summary>
        private List<string>    m_methodLst;
        private string          m_strLang;
        /// <summary>
        /// Either STRING_SA or STRING_SAS; written into exported files and compared with the file's
        /// server agent attribute on import.
        /// </summary>
        private string          m_strInstalledSA;
        /// <summary>
        /// Starts true in the constructor and is only ever set to false, by a failed CheckEnv; a
        /// later import that matches does not set it back.
        /// </summary>
        private bool            m_bMatchEnv;
        /// <summary>
        /// Reset to ERR_INNER at the start of each export or import and only changed to
        /// ERR_FILE_WRITE or ERR_FILE_READ for file failures, so it is meaningful only after a
        /// false return; a successful call leaves ERR_INNER in place.
        /// </summary>
        private int             m_iErrCode;

        /// <summary>
        /// whether match the current environment
        /// </summary>
        public bool MatchEnv
        {
            get { return m_bMatchEnv; }
        }

        /// <summary>
        /// Error Code
        /// </summary>
        public int GetErrCode
        {
            get { return m_iErrCode; }
        }

        /// <summary>
        /// Constructor of AMSettingFunc
        /// </summary>
        public AMSettingFunc()
        {
            m_methodLst = new List<string>();

            // Must run before the log line below, which joins the list with a trailing comma, e.g.
            // two entries a and b log as "a,b,".
            SetMethodLst();

            string strMethods = string.Empty;
            for (int i = 0; i < m_methodLst.Count; ++i)
            {
                strMethods += m_methodLst.ElementAt(i) + ",";
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,
                typeof(AMSettingFunc).ToString() + "#AMSettingFunc:\t"
                + "Methods=" + strMethods);

            object ret = null;
            // Language comes from the install type value, with LANG_JAPAN passed as the third
            // argument; it is kept as text because it is written to and compared against XML
            // attributes.
            AMCommFun.getRegData(AMConstVar.REG_KEY_ESMALERTMAN, AMConstVar.REG_VALUE_INSTALLTYPE,
                                AMConstVar.LANG_JAPAN, out ret);
            m_strLang = ret.ToString();
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, 
                typeof(AMSettingFunc).ToString() + "#AMSettingFunc:\t"
                + "Language=" + m_strLang);

            m_strInstalledSA = AMConstVar.STRING_SA;
            AMCommFun.getRegData(AMConstVar.REG_KEY_ESMALERTMAN, AMConstVar.REG_VALUE_INSTLISA, 0, out ret);
            // Equals on the boxed result matches only a boxed Int32 of 1; any other value or
            // numeric type leaves the server agent kind as STRING_SA.
            if(ret.Equals(1))
            {
                m_strInstalledSA = AMConstVar.STRING_SAS;
            }

            m_bMatchEnv = true;
        }

        /// <summary>
        /// Get suppored methods
        /// </summary>
        private void SetMethodLst()
        {
            object ret = null;
            AMCommFun.getRegData(AMConstVar.REG_KEY_ESMALERTMAN, AMConstVar.REG_VALUE_INSTAGENT, 0, out ret);
            // METHOD_SNMP and METHOD_TCPIPINBAND hang on the same agent flag, so they are added or
            // left out together; the order here is the order logged and passed to the managers.
            if (ret.Equals(1))
            {
                m_methodLst.Add(AMConstVar.METHOD_SNMP);
                m_methodLst.Add(AMConstVar.METHOD_TCPIPINBAND);
            }

            // METHOD_CIMINDICATION is read from REG_KEY_ESMAGENT, independently of the flag above,
            // so the list can hold it alone.
            AMCommFun.getRegData(AMConstVar.REG_KEY_ESMAGENT, AMConstVar.REG_VALUE_AMCIMINDICATION, 0, out ret);
            if (ret.Equals(1))
            {
                m_methodLst.Add(AMConstVar.METHOD_CIMINDICATION);
            }
        }

        /// <summary>
        /// Export the configuration
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public bool ExportXml(string strFile)
        {
            bool bRet = false;
			m_iErrCode = AMConstVar.ERR_INNER;

            try
            {
				XmlDocument doc = new XmlDocument();
				doc.PreserveWhitespace = false;
				// Declaration first, then a single root: XmlDocument allows only one document
				// element, so every section is nested under amTag rather than appended to doc.
				XmlDeclaration xmlDec = doc.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
				doc.AppendChild(xmlDec);
				XmlElement settingListTag = doc.CreateElement(AMConstVar.TAG_SETTINGLIST);
				doc.AppendChild(settingListTag);
				XmlElement amTag = doc.CreateElement(AMConstVar.TAG_ALERTMANAGER);
				amTag.SetAttribute(AMConstVar.ATTRIBUTE_LANG, m_strLang);
				amTag.SetAttribute(AMConstVar.ATTRIBUTE_OS, AMConstVar.STRING_WINDOWS);
				amTag.SetAttribute(AMConstVar.ATTRIBUTE_SERVERAGENT, m_strInstalledSA);
				settingListTag.AppendChild(amTag);

				// With no methods installed, only the event log section is exported.
				if (m_methodLst.Count > 0)
				{//	settings of base setting report	
					BSReportManager bsRpt = new BSReportManager(doc);
					// Each manager builds its elements from this same doc, since XmlDocument nodes
					// can only be appended within the document that created them; a false result
					// ends the export before anything is saved.
					bRet = bsRpt.ExportBSReport(m_methodLst, amTag);
					if (!bRet)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMSettingFunc).ToString()
							+ "#ExportXml:\t" + "ExportBSReport failed.");
						return false;
					}

					//	settings of destination
					DestinationManager dm = new DestinationManager(doc, m_strLang);
					bRet = dm.ExportDestination(m_methodLst, amTag);
					if (!bRet)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMSettingFunc).ToString()
							+ "#ExportXml:\t" + "ExportDestination failed.");
						return false;
					}
				}

				//	settings of event log
				EventLogManagement.EventLogManager elMgr = new EventLogManagement.EventLogManager(doc);
				bRet = elMgr.ExportEventlog(amTag);
				if (!bRet)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMSettingFunc).ToString()
						+ "#ExportXml: " + "ExportEventlog failed.");
					return false;
				}

				try
				{
					// Saving happens only after every section succeeded, so a failed section never
					// writes strFile; a save error is the only path that sets ERR_FILE_WRITE.
					doc.Save(strFile);
				}
				catch (Exception e)
				{
					m_iErrCode = AMConstVar.ERR_FILE_WRITE;
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
						typeof(AMSettingFunc).ToString() + "#ExportXml:Save\t" + e.GetType().ToString()
						+ " Occurs:\t" + e.Message + "\n"
						+ "StackTrace:\t" + e.StackTrace);
					return false;
				}
            }
            catch (Exception e)
            {
                // Any other exception while building or exporting keeps ERR_INNER as the error
                // code.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, 
                    typeof(AMSettingFunc).ToString() + "#ExportXml:\t" + e.GetType().ToString()
                                + " Occurs:\t" + e.Message + "\n"
                                + "StackTrace:\t" + e.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Import the configuration
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public bool ImportXml(string strFile)
        {		
            bool bRet = false;
            bool bAMStarted = false;
			m_iErrCode = AMConstVar.ERR_INNER;

			try
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver stops Load from fetching external DTDs or entities referenced by
				// the imported file.
				doc.XmlResolver = null;
				try
				{
					doc.Load(strFile);
				}
				catch (Exception e)
				{
					// Any load failure, whether the file is missing, unreadable or not well-formed
					// XML, is reported as ERR_FILE_READ.
					m_iErrCode = AMConstVar.ERR_FILE_READ;
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, 
						typeof(AMSettingFunc).ToString() + "#ImportXml:Load\t" + e.GetType().ToString()
								+ " Occurs:\t" + e.Message + "\n"
								+ "StackTrace:\t" + e.StackTrace);
					return false;
				}

				string xpath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_ALERTMANAGER;
				// The first alert manager element found is used, and the section lookups below
				// start from this node.
				XmlNode amNode = doc.SelectSingleNode(xpath);
                XmlAttributeCollection output = amNode.Attributes;
				// Runs before the service is touched, so a mismatched file leaves the service as
				// it was and returns false with ERR_INNER.
				if (!CheckEnv(output))
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMSettingFunc).ToString()
						+ "#ImportXml:\t" + strFile + " cannot be imported.");
					return false;
				}

                AMService amMainService =
                    new AMService(AMConstVar.SERVICE_AMMAINSRV);
                // IsRunning also counts StartPending; bAMStarted records that the service was up,
                // so only a service this method stopped gets restarted.
                if (amMainService.IsRunning)
                {
                    if (!amMainService.StopService(AMService.GetWaitTime()))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                            typeof(AMSettingFunc).ToString() + "#ImportXml:\t"
                            + "Failed in stopping " + AMConstVar.SERVICE_AMMAINSRV);
                        amMainService.Dispose();
                        return false;
                    }

                    bAMStarted = true;
                }

				xpath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_BASESETTINGREPORT;
				XmlNode rptNode = amNode.SelectSingleNode(xpath);
				// Each section is optional: a missing element is skipped and its existing settings
				// stay as they are, while a section that fails returns false at once without
				// restarting the service.
				if (rptNode != null)
				{   //	import base setting report settings		
					BSReportManager bsRpt = new BSReportManager(doc);
					bRet = bsRpt.ImportBSReport(m_methodLst, rptNode);
					if (!bRet)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMSettingFunc).ToString()
							+ "#ImportXml:\t" + "ImportBSReport failed.");
                        amMainService.Dispose();
						return false;
					}
				}

				xpath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_DESTINATION;
				XmlNode dstNode = amNode.SelectSingleNode(xpath);
				if (dstNode != null)
				{	//	import destination
					DestinationManager dm = new DestinationManager(doc, m_strLang);
					bRet = dm.ImportDestination(m_methodLst, dstNode);
					if (!bRet)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMSettingFunc).ToString()
							+ "#ImportXml:\t" + "ImportDestion failed.");
                        amMainService.Dispose();
						return false;
					}
				}

				xpath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_EVENTLOG;
				XmlNode eventNode = amNode.SelectSingleNode(xpath);
				if (eventNode != null)
				{	//	import eventlog
					EventLogManagement.EventLogManager elMgr = new EventLogManagement.EventLogManager(doc);
					bRet = elMgr.ImportEventlog(eventNode);
					if (!bRet)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
							typeof(AMSettingFunc).ToString() + "#ImportXml:\t"
							+ "ImportEventlog failed.");
                        amMainService.Dispose();
						return false;
					}
				}

				if (bAMStarted)
				{
					// Reached only when every present section was applied; the service goes back
					// to running only if it was running before the import.
					amMainService.StartService(AMService.GetWaitTime());
				}

                amMainService.Dispose();

			}
			catch (FileNotFoundException)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, 
                    typeof(AMSettingFunc).ToString() + "#ImportXml:\t" + strFile + " is not found.");
				return false;
			}
			catch (Exception e)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
					typeof(AMSettingFunc).ToString() + "#ImportXml:\t" + e.GetType().ToString()
					+ " Occurs:\t" + e.Message + "\n"
					+ "StackTrace:\t" + e.StackTrace);
				return false;
			}

            return true;
        }

        /// <summary>
        /// Check whether OS/SA/Lang mismatch
        /// </summary>
        /// <param name="attrs"></param>
        /// <returns></returns>
        private bool CheckEnv(XmlAttributeCollection attrs)
        {
            // Missing attributes fall back to these defaults: OS to Windows, language to
            // LANG_JAPAN and server agent to an empty string, so a file without a server agent
            // attribute passes only if m_strInstalledSA is empty too.
            string strOs = AMConstVar.STRING_WINDOWS;
            string strLang = AMConstVar.LANG_JAPAN;
            string strSA = string.Empty;

            foreach (XmlAttribute attr in attrs)
            {
                string strAttributeName = attr.Name;
                // Attribute names are matched case-insensitively, and a repeated attribute keeps
                // its last value.
                if (string.Compare(strAttributeName, AMConstVar.ATTRIBUTE_LANG, true) == 0)
                {
                    strLang = attr.Value;
                }
                else if (string.Compare(strAttributeName, AMConstVar.ATTRIBUTE_OS, true) == 0)
                {
                    strOs = attr.Value;
                }
                else if (string.Compare(strAttributeName, AMConstVar.ATTRIBUTE_SERVERAGENT, true) == 0)
                {
                    strSA = attr.Value;
                }
            }
            // All three must match, ignoring case; e.g. a language attribute that differs from
            // m_strLang only in letter case passes, while any OS other than Windows fails.
            if (string.Compare(strOs, AMConstVar.STRING_WINDOWS, true) != 0
                || string.Compare(strLang, m_strLang, true) != 0
                || string.Compare(strSA, m_strInstalledSA, true) != 0)
            {
                m_bMatchEnv = false;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMSettingFunc).ToString() 
                            + "#CheckEnv:\t" + "Lang=" + strLang + ", OS=" + strOs + ", ServerAgent=" + strSA);
                return false;
            }

            return true;
        }
    }
}
