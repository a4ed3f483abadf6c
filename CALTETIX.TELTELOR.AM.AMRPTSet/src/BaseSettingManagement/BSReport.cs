/*
 * Holds one base setting report method's enabled flag, read from the registry key
 * REG_KEY_BS_REPORT followed by the method name when the object is built. Callers can change
 * Enabled and write it back with Update, and AMServiceCtl uses RegKey and Enabled to find and
 * switch the related services.
 */
using System;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.BaseSettingManagement
{	
    /// <summary>
    /// The base class of BaseSettingReport
    /// </summary>
    class BSReport
    {
        protected string    m_regKey;
        protected string    m_strMethod;
        /// <summary>
        /// Always METHOD_ENABLED or METHOD_DISABLED after construction, though the setter accepts
        /// any uint.
        /// </summary>
        protected uint      m_iEnabled;

        /// <summary>
        /// RegKey Property
        /// </summary>
        public string RegKey
        {
            get { return m_regKey; }
        }

        /// <summary>
        /// Method Property  
        /// </summary>
        public string Method
        {
            get { return m_strMethod; }
        }

        /// <summary>
        /// Enabled Property
        /// </summary>
        public uint Enabled
        {
            get { return m_iEnabled; }
            set { m_iEnabled = value; }
        }

        /// <summary>
        /// Constructor of BSReport
        /// </summary>
        public BSReport(string strMethod)
        {
            m_strMethod = strMethod;
            m_regKey =  AMConstVar.REG_KEY_BS_REPORT + m_strMethod;

            // Read once here; later registry changes are not seen until a new instance is made.
            m_iEnabled = getEnabled();
        }

        /// <summary>
        /// Get enable
        /// </summary>
        /// <returns></returns>
        private uint getEnabled()
        {
            object ret = null;
            bool bRet = false;
            uint iEnabled = AMConstVar.METHOD_DISABLED;

            bRet = AMCommFun.getRegData(m_regKey, AMConstVar.REG_VALUE_ENABLED, AMConstVar.METHOD_DISABLED, out ret);
            // Enabled only when the read succeeds and yields a boxed Int32 of 1; a failed read, a
            // missing value or any other value maps to METHOD_DISABLED.
            if (bRet && ret.Equals(1))
            {
                iEnabled = AMConstVar.METHOD_ENABLED;
            }

            return iEnabled;
        }

        /// <summary>
        /// Update BaseSetting
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // Writes the current m_iEnabled as a DWORD and returns the helper's success flag.
            return AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_ENABLED, m_iEnabled, Microsoft.Win32.RegistryValueKind.DWord);
        }
    }
}
