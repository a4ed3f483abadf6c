/*
 * Keeps the report-ID and group-ID destination lists of one event and mirrors each list as child
 * keys under its own key, whose path is the event key plus a fixed suffix. getProperties fills the
 * two arrays from the existing child key names, Create makes both parent keys and one child per
 * ID, and Update removes each parent's current children and writes the arrays again. Every method
 * handles the report list before the group list and stops at the first failing step with a log
 * entry and false, so steps already done stay applied.
 */
using System;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.EventLogManagement
{
    /////////////////////////////////////////////////////////////////////////
    // Event destination setting Class
    /////////////////////////////////////////////////////////////////////////
    public class EventDestSetting
    {
        #region variables
        /// <summary>
        /// Report-list key path: the event key with AMConstVar.REG_KEY_EVENT_RID appended; set once
        /// in the constructor and exposed read-only through RegRID.
        /// </summary>
        private string m_reportIDKey;
        private string m_groupIDKey;
        /// <summary>
        /// Child key names of the report list; replaced wholesale by getProperties or the setter,
        /// never merged.
        /// </summary>
        private string[] m_reportIDs;
        private string[] m_groupIDs;
        #endregion

        #region Properties
        public String RegRID
        {
            get {return m_reportIDKey;}
        }

        public String RegGID
        {
            get { return m_groupIDKey; }
        }
        
        
        public string[] ReportIDs
        {
            get { return m_reportIDs; }
            set { m_reportIDs = value; }
        }

        public string[] GroupIDs
        {
            get { return m_groupIDs; }
            set { m_groupIDs = value; }
        }
        #endregion

        /// <summary>
        /// Starting the arrays empty means Create or Update called before any assignment writes or
        /// keeps no child keys.
        /// </summary>
        public EventDestSetting(string strEventKey)
        {
            m_reportIDKey = strEventKey + AMConstVar.REG_KEY_EVENT_RID;
            m_groupIDKey = strEventKey + AMConstVar.REG_KEY_EVENT_GID;
            m_reportIDs = new string[0];
            m_groupIDs = new string[0];
        }

        /// <summary>
        /// The out arguments replace the arrays before the result is checked, so if the report read
        /// fails the report array holds whatever that call returned while the group array keeps its
        /// earlier value; the subkey count is not used.
        /// </summary>
        public bool getProperties()
        {
            bool bRes = false;
            uint dwSubKeysNum = 0;

            bRes = AMCommFun.getSubKeyNames(m_reportIDKey, out m_reportIDs, out dwSubKeysNum);
            if (!bRes)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#getProperties:\tgetSubKeyNames failed.(" + m_reportIDKey + ")");
                return false;
            }
            bRes = AMCommFun.getSubKeyNames(m_groupIDKey, out m_groupIDs, out dwSubKeysNum);
            if (!bRes)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#getProperties:\tgetSubKeyNames failed.(" + m_groupIDKey + ")");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each parent key is created before its children are added; a failure on the group side
        /// leaves the report key and its children already written.
        /// </summary>
        public bool Create()
        {
            if (!AMCommFun.CreateSubKey(m_reportIDKey))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#Create:\tCreateSubKey failed.(" + m_reportIDKey + ")");
                return false;
            }
            if (!setDestnations(m_reportIDKey, m_reportIDs))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#Create:\tsetDestnation failed.(" + m_reportIDKey + ")");
                return false;
            }
            if (!AMCommFun.CreateSubKey(m_groupIDKey))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#Create:\tCreateSubKey failed.(" + m_groupIDKey + ")");
                return false;
            }
            if (!setDestnations(m_groupIDKey, m_groupIDs))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#Create:\tsetDestnation failed.(" + m_groupIDKey + ")");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites one list at a time, so if the group deletion fails the report list has already
        /// been replaced; unlike Create, this does not create the parent keys.
        /// </summary>
        public bool Update()
        {
            if (!DelDesinations(m_reportIDKey))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#Update:\tDelDesinations failed.(" + m_reportIDKey + ")");
                return false;
            }
            if (!setDestnations(m_reportIDKey, m_reportIDs))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#Update:\tsetDestnations failed.(" + m_reportIDKey + ")");
                return false;
            }
            if (!DelDesinations(m_groupIDKey))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#Update:\tDelDesinations failed.(" + m_groupIDKey + ")");
                return false;
            }
            if (!setDestnations(m_groupIDKey, m_groupIDs))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#Update:\tsetDestnations failed.(" + m_groupIDKey + ")");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Creates strKey\id for each ID in array order and stops at the first failure; for example
        /// "K" with {"A","B"} creates "K\A" then "K\B". An empty array succeeds with nothing
        /// created, and a null array throws from the foreach.
        /// </summary>
        private bool setDestnations(string strKey, string[] ids)
        {
            foreach (string id in ids)
            {
                string strRegKey = strKey + @"\" + id;
                if (!AMCommFun.CreateSubKey(strRegKey))
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                        + "#setDestnations:\tCreateSubKey failed.(" + strRegKey + ")");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the current child names and deletes each one.
        /// </summary>
        private bool DelDesinations(string strKey)
        {
            string[] ids = new string[0];
            uint dwSubKeysNum = 0;
            bool bRes = false;
            bRes = AMCommFun.getSubKeyNames(strKey, out ids, out dwSubKeysNum);
            if (!bRes)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString()
                    + "#DelDesinations:\tgetSubKeyNames failed.(" + strKey + ")");
                return false;
            }
            foreach (string id in ids)
            {
                // The deletion result is not checked, so once the names are read this returns
                // true.
                AMCommFun.delRegData(strKey + @"\" + id);
            }
            return true;
        }
    }
}
