/*
 * Loads alert definitions from an XML file into a dictionary keyed by each Event's Key text.
 * GetAlertEventList loads and checks the document and picks a language from the LCID. It then
 * hands each Event element to XmlElementToAlertEvent, which flattens that element's children into
 * a name-to-text map and builds one AlertEvent from it. Load failures and bad entries are logged
 * and skipped, so callers can get a partial or empty dictionary instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    /// <summary>
    /// It reads alert information
    /// </summary>
    internal static class AlertTableReader
    {
        /// <summary>
        /// It gets a list of alert information
        /// </summary>
        /// <param name="pathForXml">Alert information file path</param>
        /// <param name="lcid">LCID</param>
        /// <returns>List of alert information</returns>
        internal static Dictionary<string, AlertEvent> GetAlertEventList(string pathForXml, int lcid)
        {
            // Returned as is on every early exit, so a failed load yields an empty dictionary, not
            // null.
            Dictionary<string, AlertEvent> ret = new Dictionary<string, AlertEvent>();

            XmlDocument doc = new XmlDocument();

            //load
            try
            {
                // With no resolver, external DTDs or entities that the file refers to are not
                // fetched during the load.
                doc.XmlResolver = null;
                // Environment variables in the path, such as %TalbezoDir%, are expanded before the
                // file is opened.
                doc.Load(Environment.ExpandEnvironmentVariables(pathForXml));
            }
            catch (SystemException ex)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "{0}:{1}", ex.GetType(), ex.Message);

                // Only these file and parse failures become an empty result; any other
                // SystemException is logged and rethrown.
                if ((ex is XmlException) ||
                    (ex is ArgumentException) ||
                    (ex is IOException) ||
                    (ex is UnauthorizedAccessException) ||
                    (ex is NotSupportedException) ||
                    (ex is SecurityException))
                {
                    return ret;
                }

                throw;
            }

            // A root with no children, e.g. <Events/>, is treated as a bad file and gives an empty
            // dictionary.
            if (0 == doc.DocumentElement.ChildNodes.Count)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "Xml is abnormal.");
                return ret;
            }

            //Acquire content
            string useLang = "en";
            // LCID 1041 selects the Content blocks marked xml:lang="ja"; every other LCID uses
            // "en".
            if (1041 == lcid) { useLang = "ja"; }

            foreach (XmlNode eventNode in doc.DocumentElement.ChildNodes)
            {
                //Node name judgment
                if (!eventNode.Name.Equals("Event"))
                {
                    // Any other root child is logged and ignored, including a comment, whose Name
                    // is "#comment".
                    Logs.LogInstance.OutputLog(TraceLog.Warning, "unknown node name exists. {0}", eventNode.Name);
                    continue;
                }

                string key;
                AlertEvent ev;
                bool result = XmlElementToAlertEvent(
                                (XmlElement)eventNode,
                                useLang,
                                out key,
                                out ev);

                // An entry that fails to convert returns false and is simply left out.
                if (result)
                {
                    // Add throws ArgumentException when two Event elements share a Key, and that
                    // exception is not caught here.
                    ret.Add(key, ev);
                }
            }
            return ret;
        }

        /// <summary>
        /// XML element is converted into alert information
        /// </summary>
        /// <param name="element">XML element</param>
        /// <param name="useLang">Language</param>
        /// <param name="key">Key to do the search</param>
        /// <param name="ev">Alert information</param>
        /// <returns>True - Success,False - Faild</returns>
        private static bool XmlElementToAlertEvent(
                    XmlElement element,
                    string useLang,
                    out string key,
                    out AlertEvent ev)
        {

            // The out values are cleared first, so ev is null on every false return.
            key = null;
            ev = null;
            Dictionary<string, string> dic = new Dictionary<string, string>();

            // Children that are not elements, such as comments or text nodes, are skipped.
            foreach (XmlNode subNode in element.ChildNodes)
            {
                XmlElement subElem = subNode as XmlElement;
                if (subElem == null) { continue; }
                // A Content child in the chosen language is flattened, so its own child elements
                // go into the same map; e.g. <Content
                // xml:lang="en"><TrapName>X</TrapName></Content> sets dic["TrapName"] = "X". A
                // Content in another language falls to the plain case below and is stored under
                // "Content", which is never read.
                if ((subElem.Name == "Content") &&
                    (subElem.GetAttribute("xml:lang") == useLang))
                {
                    foreach (XmlNode subContentNode in subElem.ChildNodes)
                    {
                        XmlElement subElemContent = subContentNode as XmlElement;
                        if (subElemContent == null) { continue; }
                        // InnerXml, not InnerText, is stored, so markup and escapes such as &amp;
                        // stay as written; a later element with the same name overwrites an
                        // earlier one.
                        dic[subElemContent.Name] = subElemContent.InnerXml.Trim();
                    }
                    continue;
                }
                dic[subElem.Name] = subElem.InnerXml.Trim();
            }

            dic.TryGetValue("Key", out key);
            // An entry without a non-empty Key cannot be indexed and is rejected.
            if (string.IsNullOrEmpty(key))
            {
                Logs.LogInstance.OutputLog(TraceLog.Warning, "Key element not exist");
                return false;
            }

            try
            {
                // EventID is parsed as hexadecimal, e.g. "1A" gives 26; TrapName, DetailInfo and
                // DealMethod must all be present.
                ev = new AlertEvent(
                            Convert.ToUInt32(dic["EventID"], 16),
                            dic["TrapName"],
                            dic["DetailInfo"],
                            dic["DealMethod"]);
            }
            catch (SystemException ex)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "{0}:{1}", ex.GetType(), ex.Message);
                // A missing element (KeyNotFoundException) or a malformed or oversized EventID
                // becomes a false return; other SystemExceptions are rethrown.
                if ((ex is ArgumentException) ||
                    (ex is FormatException) ||
                    (ex is OverflowException) ||
                    (ex is System.Collections.Generic.KeyNotFoundException))
                {
                    return false;
                }

                throw;
            }

            return true;
        }
    }
}
