/*
 * Moves destination settings between the registry and an XML document, through the Destination and
 * DestTCPIP classes. Both directions filter entries by a list of allowed methods, compared without
 * regard to case. TCP/IP inband entries also carry an address element with host and port. Failures
 * are logged and return false, and the first failure stops the whole export or import.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Win32;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM
{
	namespace DestinationManagement
	{
		internal class DestinationManager
		{
			/// <summary>
			/// Every element is created from this document. Parent elements passed in must belong
			/// to the same document, or XmlNode.AppendChild throws.
			/// </summary>
			private XmlDocument m_xmlDoc;
			private string m_strLang; // Language
	
			/// <summary>
			/// Constructor
			/// </summary>
			public DestinationManager( XmlDocument xmlDoc, string strLang = "JAPAN")
			{
				m_xmlDoc = xmlDoc;
				m_strLang = strLang;
			}
	
			/// <summary>
			/// レジストリにセットしてある設定をXMLへエクスポート
			/// </summary>
			public bool ExportDestination(List<string> strMethodLst,
			                              XmlElement elemParent)
			{
				try {
					bool ret = false;
	
					string[] reportIDs;
					UInt32 iSubkeyNames = 0;
	
					// No report IDs at all counts as a failure, so an empty list returns false
					// before any element is added.
					ret = AMCommFun.getSubKeyNames(AMConstVar.REG_KEY_DS_ID_LIST, out reportIDs, out iSubkeyNames);
					if(!ret || iSubkeyNames == 0) {
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ExportDestination:\t" + "Failed in getting reportIDs.");
						return false;
					}
					
					// The container element is appended before the loop. If an entry later fails,
					// the parent keeps a partly filled element.
					XmlElement elemDestination = m_xmlDoc.CreateElement(AMConstVar.TAG_DESTINATION);
					elemParent.AppendChild(elemDestination);
					
					foreach (string reportID in reportIDs) {
						// 指定されたレポート通報方法(strMethodLst)の設定内容に限りXMLに出力。
						Destination dest = new Destination(reportID);

						// Only IDs whose stored method is in strMethodLst are exported. IDs with
						// an empty or unlisted method are skipped silently.
						if(strMethodLst.Exists(delegate(string s) {
						                       	return (0 == string.Compare(s, dest.Method, true))? true : false;
						                       })) {
							// A second object is built for TCP/IP inband, so the overload that
							// also exports the address is selected.
							if(string.Compare(dest.Method, AMConstVar.METHOD_TCPIPINBAND, true) == 0) {
								DestTCPIP destTCPIP = new DestTCPIP(reportID, m_strLang);
								ret = ExportReportIDSetting(destTCPIP, elemDestination);
							} else {
								ret = ExportReportIDSetting(dest, elemDestination);
							}

							if(ret == false) 
							{
								Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ExportDestination:\t" + "ExportReportIDSetting failed.");
								return false;
							}
						}
					}
				}
				catch(Exception e) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ExportDestination:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
					return false;
				}
				
				return true;
			}
	
			/// <summary>
			/// レジストリにセットしてある設定をXMLへエクスポート
			/// 依存関係： for Destination
			/// </summary>
			private bool ExportReportIDSetting(Destination dest,
			                                   XmlElement elemParent)
			{
				XmlElement elemRepID = null;

				try {
					// Writes only the name and method attributes; no address data is read.
					elemRepID = m_xmlDoc.CreateElement(AMConstVar.TAG_REPORTID);
					elemRepID.SetAttribute(AMConstVar.ATTRIBUTE_NAME, dest.ReportID);
					elemRepID.SetAttribute(AMConstVar.ATTRIBUTE_METHOD, dest.Method);
					elemParent.AppendChild(elemRepID);
				}
				catch(Exception e) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ExportReportIDSetting:\t" + "Failed in exporting " + dest.ReportID + "(method=" + dest.Method + ").");
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ExportReportIDSetting:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
					return false;
				}
				
				return true;
			}
	
			/// <summary>
			/// TCP/IP(TELTELOR/SM Inband)のReportIDの情報をレジストリからXMLへエクスポート。
			/// 依存関係： for DestTCPIP
			/// </summary>
			private bool ExportReportIDSetting(DestTCPIP dest,
			                                   XmlElement elemParent)
			{
				XmlElement elemRepID = null;
				XmlElement elemAttr  = null;
				
				try {
					elemRepID = m_xmlDoc.CreateElement(AMConstVar.TAG_REPORTID);
					elemRepID.SetAttribute(AMConstVar.ATTRIBUTE_NAME,dest.ReportID);
					elemRepID.SetAttribute(AMConstVar.ATTRIBUTE_METHOD,dest.Method);
					elemParent.AppendChild(elemRepID);
	
					// The reportID element is already appended when getProperties runs, so a
					// failure here still leaves it in the parent.
					if(false == dest.getProperties()) {
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ExportReportIDSetting:\t" + "getProperties failed.(" +
						           "reportID=" + dest.ReportID + ",method="+dest.Method + ")");
						return false;
					}
	
					// The Attribute child is added only when a host is stored. With an empty host,
					// the entry carries just name and method.
					if(false == dest.IPorHost.Equals(string.Empty)) {
						elemAttr = m_xmlDoc.CreateElement(AMConstVar.TAG_ATTRIBUTE);
						elemAttr.SetAttribute(AMConstVar.ATTRIBUTE_IPORHOST, dest.IPorHost);
						elemAttr.SetAttribute(AMConstVar.ATTRIBUTE_PORTNUMBER, dest.PortNumber.ToString());
						elemRepID.AppendChild(elemAttr);
					}
				}
				catch(Exception e) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ExportReportIDSetting:\t" + "Failed in exporting " + dest.ReportID + "(method=" + dest.Method + ").");
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ExportReportIDSetting:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
					return false;
				}
				
				return true;
			}
	
			/// <summary>
			/// XMLファイルに設定されたデータをレジストリへインポート
			/// </summary>
			public bool ImportDestination(List<string> MethodLst,
			                              XmlNode nodeDest)
			{
				bool ret = false;
				string strRepID;

				try {
					string strQuery = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_REPORTID;
					XmlNodeList nodeReportIDlist = nodeDest.SelectNodes(strQuery);
					// Entries are handled in document order. The first failed write stops the
					// import, and entries already written stay in the registry.
					foreach (XmlElement reportID in nodeReportIDlist) {
						strRepID = reportID.GetAttribute(AMConstVar.ATTRIBUTE_NAME);
						// やっぱし、Emptyはスキップさせる。
						string strMethod = reportID.GetAttribute(AMConstVar.ATTRIBUTE_METHOD);

						// An entry is imported only if its name is not empty and its method is in
						// MethodLst. Every other entry is recorded as skipped and the loop
						// continues.
						if(!strRepID.Equals(string.Empty) &&
						   MethodLst.Exists(delegate(string s) {
						                    	return (0 == string.Compare(s, strMethod, true))? true : false;
						                    })) {
							if(string.Compare(strMethod, AMConstVar.METHOD_TCPIPINBAND, true) == 0) {
								DestTCPIP destTCPIP = new DestTCPIP(strRepID, m_strLang);
								// The method from the XML replaces whatever the constructor read
								// from the registry.
								destTCPIP.Method = strMethod;

								// Host and port must be filled in from the XML before
								// setProperties, because DestTCPIP.Update writes those fields.
								ret = GetXMLAddressSetting(reportID, destTCPIP);
								if(false == ret) {
									Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ImportDestination:\t" + "GetXMLAddressSetting failed.(" + "reportID=" + strRepID + ")");
									return false;
								}

								ret = destTCPIP.setProperties();
							} else {
								Destination dest = new Destination(strRepID);
								dest.Method = strMethod;
								ret = dest.setProperties();
							}
		
							if(false == ret) {
								Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ImportDestination:\t" + "setProperties failed.(" + strRepID + ")");
								return false;
							}
						} else {
							// A blank name records message 1002. Otherwise the method did not
							// match, and message 1003 is recorded with the list of allowed
							// methods.
							if (strRepID.Equals(string.Empty)) {
								Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ImportDestination: Skip blank ReportID ");
								Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1002)));
							} else {
								// Miss-Match RepID or method.
								string strMethods = string.Empty;
								// Joins the allowed methods with slashes. For example, ["A","B"]
								// gives "A/B/", and the Substring then cuts it to "A/B".
								foreach(string s in MethodLst) {
									strMethods += s + "/";
								}
								strMethods = strMethods.Substring(0, strMethods.Length-1);
								
								Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ImportDestination: Skip ReportID " +
								           strRepID + " because " + strMethod + " is unexpected method.");
								Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1003), strRepID, strMethods));
							}
						}
					}
				}
				catch(Exception e) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#ImportDestination:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
					return false;
				}
				
				return true;
			}
	
			/// <summary>
			/// TELTELOR/SM Inbandの情報をXMLから取得
			/// </summary>
			private bool GetXMLAddressSetting(XmlElement reportID, DestTCPIP dest)
			{
				try {
					string strQuery = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_ATTRIBUTE;
					XmlNode child = reportID.SelectSingleNode(strQuery);
					// No Attribute element counts as success. dest keeps an empty host, so
					// setProperties then takes the branch for a missing address.
					if(child == null) {
						return true;
					}
					XmlAttributeCollection attrColle = child.Attributes;
					foreach (XmlAttribute attr in attrColle) {
						string strName = attr.Name;
						// Attribute names are matched without regard to case, and unknown
						// attributes are ignored.
						if (string.Compare(strName, AMConstVar.ATTRIBUTE_IPORHOST, true) == 0) {
							// The host is trimmed, so a value of only spaces becomes empty and is
							// treated as no address.
							dest.IPorHost = attr.Value.Trim();
							if (dest.IPorHost == string.Empty)
								Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, "GetXMLAddressSetting : ReportID " + dest.ReportID + "'s IPorHost is empty.");
						} else if (string.Compare(strName, AMConstVar.ATTRIBUTE_PORTNUMBER, true) == 0) {
							// The port is reset first, so any value that is rejected ends up as
							// the invalid sentinel.
							dest.PortNumber = AMConstVar.INVALID_PORTNUMBER_TCPIP;

							try
							{
								UInt32 ui32 = Convert.ToUInt32(attr.Value);
								// Only ports from 6001 to 65535 are accepted. For example, "7000"
								// is kept, while "80" is logged and stays invalid.
								if (ui32 >= 6001 && ui32 <= 65535)
									dest.PortNumber = ui32;
								else
									Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "ReportID " + dest.ReportID + "'s PortNumber:" + ui32.ToString() + " is invalid");
							}
							catch(Exception)
							{
								// A value that is not a number, or is out of UInt32 range such as
								// "abc" or "-1", throws in Convert. It is logged here and the port
								// stays invalid.
								Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "ReportID " + dest.ReportID + "'s PortNumber " + attr.Value + " is invalid");
							}
						}
					}

					Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(DestinationManager).ToString() + "#GetXMLAddressSetting:\t" + dest.ReportID + ":IPorHost=" + dest.IPorHost + ",PortNumber=" + dest.PortNumber.ToString());
				}
				catch(Exception e) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestinationManager).ToString() + "#GetXMLAddressSetting:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
					return false;
				}

				return true;
			}
		}
	}
}
