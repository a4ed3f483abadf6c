using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace CALTETIX.TELTELOR.AM.Common
{
    /// <summary>
    /// Class that has functionality to access INI files.
    /// This Class uses API: GetPrivateProfileString() and GetPrivateProfileSection() of Kernel32.dll to get the value(s) of
    /// the given key(s) and WritePrivateProfileString() to set value.
    /// </summary>
    ///
    class IniFileAccessor
    {
        /// <summary>
        /// 1024 is both the StringBuilder capacity and the size passed to GetPrivateProfileString,
        /// so a longer value comes back cut to 1023 characters, since the API keeps the last slot
        /// for the terminating null.
        /// </summary>
        private static int VALUE_BUFFER_SIZE = 1024;
        /// <summary>
        /// 32767 is the buffer size in characters handed to the section APIs, and the buffer is
        /// allocated as that many characters of the system default size. With CharSet.Auto the wide
        /// API is used, so keep both sizes in the same unit before changing either.
        /// </summary>
        private static uint MAX_BUFFER_SIZE = 32767;
        /// <summary>
        /// File Path of the Ini File.
        /// </summary>
        private String filePath;

        #region API : GetPrivateProfileString
        /// <summary>
        /// CharSet.Auto picks the wide API on current Windows, which means every buffer length
        /// passed to these functions counts characters, not bytes.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern uint GetPrivateProfileString(String section,
            String key, String def, StringBuilder retVal,
            int size, String filePath);
        #endregion

        #region API : WritePrivateProfileString
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern bool WritePrivateProfileString(String section, String key, String val, String filePath);
        #endregion

        #region API : GetPrivateProfileSection
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileSection(string section, IntPtr lpReturnedString, uint nSize, string filePath);
        #endregion

        #region API : GetPrivateProfileSectionNames
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, uint nSize, string filepath);
        #endregion

        /// <summary>
        /// Constructor of IniFileAccessor. Initializes the filePath.
        /// In general IO class throws exceptions if filePath is mal-formed. To avoid program crash, using try-catch block. In case of exception class internally handles error that will reflect in subsequent function calls like getValue, getSection and setValue while returning return codes.
        /// </summary>
        /// <param name="filePath">Path of IniFile.</param>
        public IniFileAccessor(String filePath)
        {
            // A malformed path is only logged here. filePath then stays null, and every later call
            // passes null to the profile APIs instead of throwing.
            try
            {
                // The path is made absolute because the profile APIs look for a bare file name in
                // the Windows directory, not the working directory.
                this.filePath = Path.GetFullPath(filePath);
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#IniFileAccessor: error occored " + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + " \t" + e.StackTrace);
            }
        }


        /// <summary>
        /// Gets the value against the given key, under given section. If information requested is not there, then return default value. Result set will have the value received from API call, in case of error in processing default value will be given back as result. User is expected to check the return code to identify whether the function call has failed or success. 
        /// </summary>
        /// <param name="section">Name of the section whose key is needed.</param>
        /// <param name="key">Name of the key whose value is needed.</param>
        /// <param name="defaultValue">Value returned if API does not return any value.</param>
        /// <param name="value">Returned Value</param>
        /// <returns>result (SC_OK) for Success, (SC_NG) for failure</returns>
        public uint getValue(String section, String key, String defaultValue, out String value)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getValue Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getValue: " + "section = " + section +
                    " key = " + key + " defaultValue = " + defaultValue);
            // A null default is turned into an empty string, so value is never null on return.
            if (defaultValue == null)
            {
                defaultValue = string.Empty;
            }
            // value is set before validation so that every early return still hands back the
            // default.
            value = defaultValue;
            if (section == null || key == null || section.Length == 0 || key.Length == 0)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getValue: " + "Invalid parameter");
                return Result.SC_NG;
            }

            try
            {
                StringBuilder temp = new StringBuilder(VALUE_BUFFER_SIZE);
                // The API itself copies the default into temp when the key is missing. A return of
                // 0 means an empty result, and in that case value keeps the default already set.
                uint valLength = GetPrivateProfileString(section, key, defaultValue, temp, VALUE_BUFFER_SIZE, filePath);
                // If the stored value is empty, the caller gets defaultValue rather than an empty
                // string.
                if (valLength > 0)
                {
                    value = temp.ToString();
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getValue: error occored " + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + " \t" + e.StackTrace);
                return Result.SC_NG;
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getValue: " + "value = " + value);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getValue End.");
            return Result.SC_OK;
        }

        /// <summary>
        /// Gets the key value pair(s) list present under the section. If no information is available or in case of some failure, returned Result set will have empty string array. 
        /// </summary>
        /// <param name="section">Section name.</param>
        /// <param name="keyValuePairs">Key value pairs of list to return</param>
        /// <returns>SC_OK if success else SC_NG</returns>
        public uint getSection(String section, out String[] keyValuePairs)
        {
            // result starts as IntPtr.Zero so the finally block can free it even when allocation
            // never happened; freeing a zero pointer does nothing.
            IntPtr result = IntPtr.Zero;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getSection Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getSection: " + "section = " + section);
            // The empty array is set first, so callers get a non-null array on every failure path.
            keyValuePairs = new string[0];
            if (section == null || section.Length == 0)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getSection: " + "Invalid parameter");
                return Result.SC_NG;
            }

            try
            {
                // Allocated as a character count times the character size, matching the count
                // passed below, so the size given to the API stays consistent with this allocation.
                result = Marshal.AllocCoTaskMem((int)MAX_BUFFER_SIZE * Marshal.SystemDefaultCharSize);
                int valLength = GetPrivateProfileSection(section, result, MAX_BUFFER_SIZE, filePath);
                // A return of 0 means an empty or missing section, which is still SC_OK with an
                // empty array.
                if (valLength > 0)
                {
                    keyValuePairs = convertNullSeperatedStringToArray(result, valLength);
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getSection: error occored " + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + " \t" + e.StackTrace);
                return Result.SC_NG;
            }
            finally
            {
                Marshal.FreeCoTaskMem(result);
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getSection End");
            return Result.SC_OK;
        }

        /// <summary>
        /// Gets the keys and values list present under the section. It gets the key value pair from API and seperates the key and value then gives it in two seperate array. If no information is available or in case of some failure, returned Result set will have empty string array. 
        /// </summary>
        /// <param name="section">Section name.</param>
        /// <param name="keys">Out parameter for keys</param>
        /// <param name="values">Out parameter for values</param>
        /// <returns>SC_OK if success else SC_NG</returns>
        public uint getSection(String section, out String[] keys, out String[] values)
        {
            IntPtr result = IntPtr.Zero;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getSection2 Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getSection2: " + "section = " + section);
            // keys and values both start empty and stay the same length as each other on every
            // path.
            keys = new string[0];
            values = new string[0];
            if (section == null || section.Length == 0)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getSection2: " + " Invalid parameter");
                return Result.SC_NG;
            }

            try
            {
                result = Marshal.AllocCoTaskMem((int)MAX_BUFFER_SIZE * Marshal.SystemDefaultCharSize);
                int valLength = GetPrivateProfileSection(section, result, MAX_BUFFER_SIZE, filePath);
                if (valLength > 0)
                {
                    string[] keyValuePairs = convertNullSeperatedStringToArray(result, valLength);
                    convertKeyValuePairsToArray(keyValuePairs, out keys, out values);
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getSection2: error occored " + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + " \t" + e.StackTrace);
                return Result.SC_NG;
            }
            finally
            {
                Marshal.FreeCoTaskMem(result);
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getSection2 End");
            return Result.SC_OK;
        }

        /// <summary>
        /// Gets the section from ini file. If no information is available or in case of some failure, returned Result set will have empty string array. 
        /// </summary>
        /// <param name="sections">Returned list of sections.</param>
        /// <returns>SC_OK if success else SC_NG</returns>
        public uint getSectionNames(out String[] sections)
        {
            // The file is read even if the constructor failed to set filePath; in that case the
            // API sees a null path.
            IntPtr result = IntPtr.Zero;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getSectionNames Start...");
            sections = new string[0];
            try
            {
                result = Marshal.AllocCoTaskMem((int)MAX_BUFFER_SIZE * Marshal.SystemDefaultCharSize);
                int valLength = GetPrivateProfileSectionNames(result, MAX_BUFFER_SIZE, filePath);
                if (valLength > 0)
                {
                    sections = convertNullSeperatedStringToArray(result, valLength);
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getSectionNames: error occored " + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + " \t" + e.StackTrace);
                return Result.SC_NG;
            }
            finally
            {
                Marshal.FreeCoTaskMem(result);
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#getSectionNames End");
            return Result.SC_OK;
        }

        /// <summary>
        /// Converts the returnedString by the api to string[]. API returns Null seperated string where the end is double Null. So the length of string will be valLength - 1 
        /// to avoid inclusion of double null to the estimate the substring's length.
        /// </summary>
        /// <param name="ptr">String</param>
        /// <param name="valLength">Length of the string which should be considered for extraction of information.</param>
        /// <returns>Information.</returns>
        private static String[] convertNullSeperatedStringToArray(IntPtr ptr, int valLength)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(IniFileAccessor).ToString() + "#convertNullSeperatedStringToArray Start...");
            String[] result;
            // The getSection callers only pass positive lengths, so this branch guards direct use
            // only.
            if (valLength == 0)
            {
                result = new string[0];
            }
            else
            {
                // The API count excludes the final terminator. Dropping one more character removes
                // the trailing null of the last string, so Split yields no empty tail. For
                // example, "a=1\0b=2\0\0" gives a count of 8; reading 7 chars gives "a=1\0b=2",
                // which splits into two items.
                String keyValStr = Marshal.PtrToStringAuto(ptr, valLength - 1);
                result = keyValStr.Split('\0');
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(IniFileAccessor).ToString() + "#convertNullSeperatedStringToArray result = " + result);
            return result;
        }

        /// <summary>
        /// Splits each element of the keyValuePairs to key value pair, seperates them and gives result in another two arrays called keys and values
        /// </summary>
        /// <param name="keyValuePairs">Key and value pairs from which the keys and values will be seperated.</param>
        /// <param name="keys">Returned keys</param>
        /// <param name="values">Returned values</param>
        /// <returns>SC_OK if success else SC_NG</returns>
        private static uint convertKeyValuePairsToArray(String[] keyValuePairs, out String[] keys, out String[] values)
        {
            // Splitting at the first '=' only keeps any later '=' in the value. For example, "k=a=b"
            // gives the value "a=b".
            char[] sep = { '=' };
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(IniFileAccessor).ToString() + "#convertKeyValuePairsToArray Start...");
            if (keyValuePairs == null)
            {
                keys = new string[0];
                values = new string[0];
                return Result.SC_NG;
            }
            int size = keyValuePairs.Length;
            keys = new String[size];
            values = new String[size];
            for (int i = 0; i < size; i++)
            {
                string[] temp = keyValuePairs[i].Split(sep, 2);
                // A line with no '=' becomes a key with an empty value, so keys and values stay
                // index-aligned.
                if (temp.Length == 1)
                {
                    keys[i] = temp[0].Trim();
                    values[i] = "";
                }
                else
                {
                    keys[i] = temp[0].Trim();
                    values[i] = temp[1].Trim();
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(IniFileAccessor).ToString() + "#convertKeyValuePairsToArray End");
            return Result.SC_OK;
        }
        /// <summary>
        /// This API sets the value of a key provided by the user. It uses API WritePrivateProfileString to set the value in file.
        /// </summary>
        /// <param name="section">Name of the section where the key belongs.</param>
        /// <param name="key">Name of the key whose value needed to be changed.</param>
        /// <param name="value">Value to set for the key.</param>
        /// <returns> SC_OK if success else SC_NG</returns>
        public uint setValue(String section, String key, String value)
        {
            bool resultCode = false;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#setValue Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#setValue " + "section = " + section
                        + " key = " + key + " value = " + value);
            // A null value is rejected, because passing null to WritePrivateProfileString would
            // delete the key instead of setting it.
            if (section == null || section.Length == 0 || key == null || key.Length == 0 || value == null)
            {
                return Result.SC_NG;
            }
            try
            {
                resultCode = WritePrivateProfileString(section, key, value, filePath);
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#setValue: error occored " + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + " \t" + e.StackTrace);
                return Result.SC_NG;
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#WritePrivateProfileString result = " + resultCode);

            uint result;
            if (resultCode)
            {
                result = Result.SC_OK;
            }
            else
            {
                result = Result.SC_NG;
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, this.GetType().ToString() + "#setValue result = " + result);
            return result;
        }
    }//class closure
}//namespace closure
