/*
 * Moves the enabled state of each report method between BSReport objects and an XML settings
 * document. ExportBSReport adds one BaseSettingReport element under a given parent, with a method
 * child for each name in the supplied list. ImportBSReport reads the method elements below a node,
 * keeps only names found in the list, stores each Enabled value through BSReport.Update and then
 * runs AMServiceCtl. Both methods log any exception and return false.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Xml;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.BaseSettingManagement
{
    class BSReportManager
    {
        /// <summary>
        /// Owner document for every element that ExportBSReport creates, so the parent passed to it
        /// must belong to this same document; ImportBSReport does not use it.
        /// </summary>
        private XmlDocument m_xmlDoc = null;

        public BSReportManager(XmlDocument xmlDoc)
        {
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// BSレポートエクスポート関数
        /// </summary>
        /// <param name="MethodLst">通報機能リスト</param>
        /// <param name="elemParent">XMLノード</param>
        /// <returns>成功／失敗</returns>
        public bool ExportBSReport(List<String> MethodLst, XmlElement elemParent)
        {
            XmlElement elemBSReport;
            BSReport bsReport;
            XmlElement elemReport;
            try
            {
                elemBSReport = m_xmlDoc.CreateElement(AMConstVar.TAG_BASESETTINGREPORT);
                // The container is attached before its children are built, so if a later method
                // throws, the partly filled element stays in elemParent even though false is
                // returned.
                elemParent.AppendChild(elemBSReport);
                foreach (string method in MethodLst)
                {
                    bsReport = new BSReport(method);
                    elemReport = m_xmlDoc.CreateElement(AMConstVar.TAG_METHOD);
                    elemReport.SetAttribute(AMConstVar.ATTRIBUTE_NAME, bsReport.Method);
                    // When Enabled holds METHOD_ENABLED (1) or METHOD_DISABLED (0), this writes
                    // "1" or "0", the only texts ImportBSReport accepts as valid.
                    elemReport.SetAttribute(AMConstVar.ATTRIBUTE_ENABLED, bsReport.Enabled.ToString());
                    elemBSReport.AppendChild(elemReport);
                }
            }
            catch(Exception ex) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(BSReportManager) + "#ExportBSReport:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// BSレポートインポート関数
        /// </summary>
        /// <param name="MethodLst">通報機能リスト</param>
        /// <param name="nodeBSReport">XMLノード</param>
        /// <returns>成功／失敗</returns>
        public bool ImportBSReport(List<String> MethodLst, XmlNode nodeBSReport)
        {
            String strXPath;
            XmlNodeList nodeList;
            BSReport bsReport;
            AMServiceCtl serviceCtl;
            String strEnabled;
            bool bRet;
            try
            {
                strXPath = AMConstVar.STRING_DESCENDANT + AMConstVar.TAG_METHOD;
                // "descendant::method" matches method elements at any depth under nodeBSReport,
                // and they are processed in document order.
                nodeList = nodeBSReport.SelectNodes(strXPath);
                foreach (XmlElement elemReport in nodeList)
                {
                    //--------------------
                    // 通報機能
                    //--------------------

                    String strMethod = elemReport.GetAttribute(AMConstVar.ATTRIBUTE_NAME);

                    // Names are matched against the list ignoring case, e.g. "cim-indication"
                    // matches "CIM-Indication", but the BSReport is built from the XML spelling,
                    // not from the list entry.
                    if (MethodLst.Exists(delegate(String o) { return String.Compare(o, strMethod, true) == 0; }))
                    {
                        bsReport = new BSReport(strMethod);

                        strEnabled = elemReport.GetAttribute(AMConstVar.ATTRIBUTE_ENABLED);
                        // The Enabled text must match exactly, with no surrounding spaces.
                        if (strEnabled.Equals(AMConstVar.METHOD_ENABLED.ToString()))
                        {
                            bsReport.Enabled = AMConstVar.METHOD_ENABLED;
                        }
                        else if (strEnabled.Equals(AMConstVar.METHOD_DISABLED.ToString()))
                        {
                            bsReport.Enabled = AMConstVar.METHOD_DISABLED;
                        }
                        else
                        {
                            bsReport.Enabled = AMConstVar.METHOD_INVALID_ENBALE;
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(BSReportManager) + "#ImportBSReport:\t" + strMethod
                                +"'s enabled("+ strEnabled + ") is invalid");
                            Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1001), strMethod));
                            // An invalid Enabled value skips only this method: it is logged and
                            // recorded, and the loop goes on, so the import can still return true.
                            continue;
                        }

                        bRet = false;
                        // The settings are stored first, and services are controlled only after a
                        // successful Update; either failure returns false at once, leaving earlier
                        // methods applied and later ones untouched.
                        bRet = bsReport.Update();
                        if (bRet)
                        {
                            serviceCtl = new AMServiceCtl(bsReport);
                            bRet = serviceCtl.AMServiceControl();
                            if (!bRet)
                            {
                                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(BSReportManager) + "#ImportBSReport:\t" +
                                    "AMServiceControl failed.(" + strMethod + ")");
                                return false;
                            }
                        }
                        else
                        {
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(BSReportManager) + "#ImportBSReport:\t"
                                + "Failed in setting " + strMethod + "'s information.");
                            return false;
                        }
                    }
                    else
                    {
                        String strLst = String.Empty;
                        foreach (String method in MethodLst)
                        {
                            strLst += method + "/";
                        }
                        // Drops the trailing separator, e.g. entries "SNMP" and "CIM" give
                        // "SNMP/CIM/" and then "SNMP/CIM" for the message.
                        strLst = strLst.Substring(0, strLst.Length - 1);

                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,typeof(BSReportManager) + "#ImportBSReport: Skip " + strMethod + " because of unexpected.");
                        // An unknown method name is reported and skipped without failing the
                        // import.
                        Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1000), strMethod, strLst));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(BSReportManager) + "#ImportBSReport:\t" +
                    ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
                return false;
            }
            return true;
        }
    }
}
