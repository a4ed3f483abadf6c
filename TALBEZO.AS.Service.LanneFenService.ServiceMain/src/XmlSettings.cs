/*
 * Result of reading the settings XML: a validity flag, the fallback switch and the provider
 * classes to monitor.
 */
using System.Collections.Generic;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    internal class XmlSettings
    {

        internal bool IsValid = false;
        internal bool IsCallFallback = false;
        internal List<TalbezoProviderClassInfo> ClassList = new List<TalbezoProviderClassInfo>();
    }
}
