/*
 * Loads the LanneFen XML file from a path built from an environment variable and turns it into an
 * XmlSettings holding a fallback flag and a list of provider class entries. A load failure, an
 * empty root element, or a Provider element count other than one ends parsing early without
 * setting IsValid. Within the single Provider, a Class entry that lacks a required field is
 * skipped with a warning. A MaxErrorCount that cannot become an int ends the whole parse, keeping
 * only the entries added before it. IsValid is set only when every child of Provider has been
 * processed.
 */
using System;
using System.Globalization;
using System.Xml;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    /// <summary>
    /// LanneFen.xmlを読み込むユーティリティクラス
    /// </summary>
    internal static class XmlUtil
    {
        private const string pathForXml = @"%TalbezoDir%\bin\LanneFen.xml";
        private const string fallBackTagName = "StartFallback";
        private const string providerTagName = "Provider";
        private const string classTagName = "Class";
        
        #region メソッド
        /// <summary>
        /// LanneFen.xmlに記述されたクラス情報をリストに格納して返す。
        /// </summary>
        /// <returns>XmlSettings</returns>
        internal static XmlSettings AnalyzeLannefenXml()
        {
            LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Trace, @"start AnalyzeLannefenXml.");
            XmlSettings ret = new XmlSettings();

            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // refers to.
                xmlDocument.XmlResolver = null;
                // The %TalbezoDir% token is expanded from the process environment, so a missing
                // variable or file makes Load throw, which is caught below.
                xmlDocument.Load(Environment.ExpandEnvironmentVariables(pathForXml));
            }
            catch (Exception e)
            {
                LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Error, "exception!\n{0}\n{1}", e.Message, e.StackTrace);
                return ret;
            }

            // A root element with no child nodes is treated as a broken file.
            if (xmlDocument.DocumentElement.ChildNodes.Count == 0)
            {
                // LanneFen.xmlが異常
                LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Error, @"Xml is abnormal.");
                return ret;
            }

            // エスペラントWindowsサービスを起動できない場合に
            // LanneFen起動時レガシー対応を実施することを許可するかどうかを確認する
            XmlNodeList fallbackNodeList = xmlDocument.GetElementsByTagName(fallBackTagName);
            if (fallbackNodeList.Count != 0)
            {
                // Only the first StartFallback element in the document counts, and InnerXml is not
                // trimmed: "0" turns fallback off, while "1", "" or " 0" turn it on; with no such
                // element, the XmlSettings default stays.
                ret.IsCallFallback = !fallbackNodeList[0].InnerXml.Equals("0");
            }
            LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Information, @"IsCallFallback = {0}", ret.IsCallFallback);

            // Endpointの情報を取得する
            XmlNodeList providerNodeList = xmlDocument.GetElementsByTagName(providerTagName);
            // Zero Provider elements and several Provider elements are both rejected.
            if (providerNodeList.Count != 1)
            {
                // LanneFen.xmlが異常
                LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Error, @"ProviderNode is not 1.");
                return ret;
            }
            foreach (XmlNode providerNode in providerNodeList[0].ChildNodes)
            {
                // Comments and text nodes have names such as "#comment" and "#text", so they also
                // land here and are skipped.
                if (!providerNode.Name.Equals(classTagName))
                {
                    // ここは出力実施回数が少ないので、Debugではなく、Warningにしておく
                    LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Warning, @"unknown node name exists. {0}", providerNode.Name);
                    continue;
                }

                string className = string.Empty;
                string startMethodName = string.Empty;
                string stopMethodName = string.Empty;
                string maxErrorCount = string.Empty;
                // If a field element appears twice, the later value overwrites the earlier one.
                foreach (XmlNode classNode in providerNode.ChildNodes)
                {
                    if (classNode.Name.Equals("ClassName"))
                    {
                        className = classNode.InnerXml.Trim();
                    }
                    if (classNode.Name.Equals("StartMethodName"))
                    {
                        startMethodName = classNode.InnerXml.Trim();
                    }
                    if (classNode.Name.Equals("StopMethodName"))
                    {
                        stopMethodName = classNode.InnerXml.Trim();
                    }
                    if (classNode.Name.Equals("MaxErrorCount"))
                    {
                        maxErrorCount = classNode.InnerXml.Trim();
                    }
                }

                // An incomplete entry is dropped, but the parse goes on and can still end valid.
                if (string.IsNullOrEmpty(className) ||
                    string.IsNullOrEmpty(startMethodName) ||
                    string.IsNullOrEmpty(stopMethodName) ||
                    string.IsNullOrEmpty(maxErrorCount))
                {
                    LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Warning, @"A necessary node doesn't exist.");
                    continue;
                }

                try
                {
                    // Non-numeric or out-of-range text makes int.Parse throw, and the catch below
                    // returns at once, unlike the skip for missing fields.
                    TalbezoProviderClassInfo talbezoProviderClassInfo = new TalbezoProviderClassInfo(className, startMethodName, stopMethodName, int.Parse(maxErrorCount, CultureInfo.InvariantCulture));
                    LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Debug, @"add instance {0}.", talbezoProviderClassInfo.ClassName);
                    ret.ClassList.Add(talbezoProviderClassInfo);
                }
                catch (Exception e)
                {
                    LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Error, "exception!\n{0}\n{1}", e.Message, e.StackTrace);
                    return ret;
                }
            }

            ret.IsValid = true;
            LogUtil.Logger.OutputLog(TALBEZO.AS.Common.TraceLog.TraceLog.Trace, @"end AnalyzeLannefenXml.");
            return ret;
        }
        #endregion
    }
}
