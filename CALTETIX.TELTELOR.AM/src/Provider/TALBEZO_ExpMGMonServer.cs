/*
 * Exposes, as management instances, the servers that the native amport.dll library reports, one
 * object per server with its name, IP address, user system code, open status and expire date.
 * getInstances opens a native read session with port_getRegServersInitial, pulls records with
 * port_getNextServer until it returns 0, and closes the session with port_getRegServersRelease.
 * Every record is copied into a list before anything is yielded, so the session is closed before a
 * caller sees the first instance. getInstance runs that same enumeration and picks the server
 * whose name matches, ignoring case.
 */
namespace CALTETIX.TELTELOR.AM.Provider
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Collections;
    using CALTETIX.TELTELOR.AM.Common;
    using System.Text;
    using System.Management.Instrumentation;

    [ManagementEntity()]
    public class TALBEZO_ExpMGMonServer
    {
        /// <summary>
        /// Only the private constructor assigns these fields, so each instance is a fixed snapshot
        /// of one native record.
        /// </summary>
        private String m_sServerName;
        private String m_sUserSystemCode;
        private UInt32 m_iOpenStatus;
        private String m_sExpireDate;
        private String m_sIPAddress;

        /// <summary>
        /// getInstances treats a nonzero return as a record written into the buffers and the
        /// status, and 0 as the end of the list.
        /// </summary>
        [DllImport("amport.dll", BestFitMapping=false, EntryPoint="port_getNextServer", CharSet=CharSet.Ansi)]
        private static extern int port_getNextServer(StringBuilder sbServer, StringBuilder sbIPAddress, StringBuilder sbUserSystemCode, out UInt32 dwOpenStatus, StringBuilder sbExpireDate);

        [DllImport("amport.dll", EntryPoint = "port_getRegServersInitial", CharSet = CharSet.Ansi)]
        private static extern int port_getRegServersInitial();

        /// <summary>
        /// getInstances calls this either in the general catch or in finally, never both, because
        /// that catch sets res to false.
        /// </summary>
        [DllImport("amport.dll", EntryPoint = "port_getRegServersRelease", CharSet = CharSet.Ansi)]
        private static extern int port_getRegServersRelease();
        
        [ManagementKey()]
        public String serverName
        {
            get { return m_sServerName; }
        }

        [ManagementProbe()]
        public String userSystemCode
        {
            get { return m_sUserSystemCode; }
        }

        [ManagementProbe()]
        public UInt32 openStatus
        {
            get { return m_iOpenStatus; }
        }

        [ManagementProbe()]
        public String expireDate
        {
            get { return m_sExpireDate; }
        }

        /// <summary>
        /// Unlike the other public properties, this one carries no management attribute.
        /// </summary>
        public String IPAddress
        {
            get { return m_sIPAddress; }
        }

        private TALBEZO_ExpMGMonServer(string sServerName, string sIPAddress,string sUserSystemCode,UInt32 iOpenStatus,String sExpireDate)
        {
            m_sServerName = sServerName;
            m_sIPAddress = sIPAddress;
            m_sUserSystemCode = sUserSystemCode;
            m_iOpenStatus = iOpenStatus;
            m_sExpireDate = sExpireDate;
        }

        [ManagementEnumerator()]
        public static IEnumerable getInstances()
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstances:\t" + "Accessed Start...");

           LinkedList<TALBEZO_ExpMGMonServer> instanceList = new LinkedList<TALBEZO_ExpMGMonServer>();

            bool res = true;

            // These buffers are reused for every record, and ToString copies each value out before
            // the next call overwrites it. Names and codes get 256 characters, the IP address and
            // date 16.
            StringBuilder sbServer = new StringBuilder(256);
            StringBuilder sbIPAddress = new StringBuilder(16);
            StringBuilder sbUserSystemCode = new StringBuilder(256);
            uint uiResult = ExpMGConst.OPEN_STATUS_NOREAD;
            StringBuilder sbExpireDate = new StringBuilder(16);

            try
            {
                // A 0 return means no servers; res stays true, so finally still releases the
                // session.
                int iRet = port_getRegServersInitial();
                if (0 == iRet)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstances:\t" + "Nothing to return!");
                    res = true;
                }
                else
                {
                    while (0 != port_getNextServer(sbServer, sbIPAddress, sbUserSystemCode, out uiResult, sbExpireDate))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                            typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstances:\t" +
                            "ServerInfo:" + sbServer + " " + sbIPAddress + " " + sbUserSystemCode + " " + uiResult + " " + sbExpireDate);
                        instanceList.AddLast(new TALBEZO_ExpMGMonServer(sbServer.ToString(), sbIPAddress.ToString(), sbUserSystemCode.ToString(), uiResult, sbExpireDate.ToString()));
                    }
                }
            }
            catch (TypeLoadException e)
            {
                // DllNotFoundException and EntryPointNotFoundException derive from
                // TypeLoadException, so a missing library or entry point lands here. res becomes
                // false, so finally makes no release call and nothing is yielded, not even the
                // placeholder.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstances:\t" +
                    "Specified exception:" + e.GetType().ToString() + " Occurs:\t" + e.Message +
                    "\n" + "StackTrace:\t" + e.StackTrace);
                res = false;
                instanceList.Clear();
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                    typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstances:\t" +
                    e.GetType().ToString() + " Occurs:\t" + e.Message +
                    "\n" + "StackTrace:\t" + e.StackTrace);
                res = false;
                // The release is made here because res is now false and finally will skip it. Any
                // partly filled list is discarded, so a failed read yields no instances.
                port_getRegServersRelease();
                instanceList.Clear();
            }
            finally
            {
                if (res)
                {
                    port_getRegServersRelease();
                }
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstances:\t" + "Accessed end...");
            }

            // An empty list with no error yields one placeholder with empty strings and
            // OPEN_STATUS_NOREAD. A failed read yields nothing, so callers can tell the two cases
            // apart.
            if (instanceList.Count == 0 && res)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                    typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstances:\t" +
                    "Nothing inside SM, so an empty instance will be generated to indicate this.");
                yield return (new TALBEZO_ExpMGMonServer("", "", "", ExpMGConst.OPEN_STATUS_NOREAD, ""));
            }

            foreach (TALBEZO_ExpMGMonServer i_support in instanceList)
            {
                yield return (i_support);
            }
        }

        [ManagementBind()]
        public static TALBEZO_ExpMGMonServer getInstance([ManagementName("serverName")] string sServerName)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstance:\t" + "Accessed Start...");

            TALBEZO_ExpMGMonServer support = null;

            if (sServerName != null)
            {
                // Each lookup runs a full native enumeration. The placeholder has an empty
                // serverName, so a request for "" returns it when no server exists. A null name or
                // no match returns null.
                foreach (TALBEZO_ExpMGMonServer i_support in getInstances())
                {
                    // ToLower on both sides makes the match case-insensitive; for example, "SRV01"
                    // matches "srv01".
                    if (i_support.m_sServerName.ToLower().Equals(sServerName.ToLower()))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstance:\t" + "Instance with [" + sServerName + "] found, returing it.");
                        support = i_support;
                        break;
                    }
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpMGMonServer).ToString() + "#getInstance:\t" + "Accessed End...");
            return support;
        }
    }
}
