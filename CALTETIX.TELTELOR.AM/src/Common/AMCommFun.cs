/*
 * Collects static helpers that read and write values under HKEY_LOCAL_MACHINE, check product
 * installation, language and extension version, build temp and upload paths, guard a process-local
 * critical section, and run two reversible byte encodings. getRegData is the shared reader:
 * checkAMExtVer, IsJpByIntallType, getAMTempDir and getNvbaseWrokdir all go through it, and
 * getUploadPath builds on getAMTempDir. encodeExpireDate produces the string that checkExpireDate
 * verifies and decodeExpireDate unpacks, and encodePAAP and decodePAAP form a matched pair, so a
 * change to one side of either pair must be mirrored on the other. The registry methods log
 * exceptions and turn them into a false result or a default value instead of letting them
 * propagate. The only shared state is the static mutex behind getPrvMutex and releasePrvMutex,
 * which must be called in pairs from the same thread.
 */
using System;
using System.Text;
using System.Collections;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Management;
using System.Management.Instrumentation;
using System.Configuration.Install;
using System.Threading;
using System.Linq;

namespace CALTETIX.TELTELOR.AM.Common
{
    /// <summary>
    /// Has no access modifier, so the class is visible only inside its own assembly.
    /// </summary>
    class AMCommFun
    {
        #region extern functions

        /// <summary>
        /// Native entry point in amport.dll; the caller string is marshalled as ANSI and the bool
        /// result as a four-byte Win32 BOOL, the P/Invoke default for returns.
        /// </summary>
        [DllImport("amport.dll", CharSet = CharSet.Ansi)]
        public static extern bool port_getLock(string szCaller , bool bWait , uint dwTimeout);

        /// <summary>
        /// Takes the same ANSI caller string as port_getLock.
        /// </summary>
        [DllImport("amport.dll", CharSet = CharSet.Ansi)]
        public static extern bool port_releaseLock(string szCaller);

        #endregion extern functions

        #region Registry Operations
        /// <summary>
        /// getRegData : get registry data from the registry file
        /// Users have to check the return value of method.
        /// </summary>
        /// <param name="subKey">sub key</param>
        /// <param name="name">value name</param>
        /// <param name="defaultValue">defalut value</param>
        /// <param name="value">value</param>
        /// <returns>true:success, false:fail</returns>
        public static bool getRegData(string subKey ,string name ,object defaultValue,out object value)
        {
            // value holds the default before anything can fail, so a caller gets a usable value
            // even when false is returned.
            value = defaultValue;
            RegistryKey regKey = null;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getRegData:" + "\tAccessed Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#getRegData:" + "\tParameter List:" + "\tsubKey:" + subKey + "\tname:" + name + "\tdefaultValue:" + defaultValue);
            try
            {
                // regKey first holds the root and is then replaced by the opened subkey, so the
                // finally block closes the subkey handle.
                regKey = Registry.LocalMachine;
                // OpenSubKey returns null for a missing key; the next line then throws, and the
                // method returns false with value still at its default.
                regKey = regKey.OpenSubKey(subKey);
                // Matches the value name ignoring case and reuses the stored spelling, so asking
                // for "tempdir" reads a value stored as "TempDir". With no match the given name is
                // kept and GetValue falls back to defaultValue.
                name = Array.Find(regKey.GetValueNames(), n => string.Compare(n, name, true) == 0) ?? name;
                value = regKey.GetValue(name, defaultValue);
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#getRegData:" + "\t" +
                    ex.GetType().ToString() + " Occurs:" + "\t" + ex.Message + "\nStackTrace:" + "\t" + ex.StackTrace);
                // false means the key could not be opened or read; a missing value under an
                // existing key still returns true with the default.
                return false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#getRegData:" + "\tParameter List:" + "\tvalue:" + value);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getRegData:" + "\tAccessed End...");
            return true;
        }

        /// <summary>
        /// CheckExistProduct : Check installation of product.
        /// </summary>
        /// <param name="instName">setup name</param>
        /// <returns>true:installed, false:not installed</returns>
        public static bool CheckExistProduct(string instName)
        {
            string retValue;
            bool result;
            RegistryKey regKey = null;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#CheckExistProduct:" + "\tAccessed Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(AMCommFun).ToString() + "#CheckExistProduct:" + "\tThe installation check of product (" + instName + ").");
            try
            {
                regKey = Registry.LocalMachine;
                regKey = regKey.OpenSubKey(AMCommVar.AMRegKeyRoot);
                // The default is 0, so a missing value reads as "0". Any value whose text is not
                // "0" counts as installed: a stored 1 gives "1" and true, while a stored 0 or a
                // missing value gives false.
                retValue = regKey.GetValue(instName, 0).ToString();
                if (retValue != "0")
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#CheckExistProduct:" + "\t" +
                    ex.GetType().ToString() + " Occurs:" + "\t" + ex.Message + "\nStackTrace:" + "\t" + ex.StackTrace);
                // A missing root key also ends here, so it reads as not installed.
                return false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(AMCommFun).ToString() + "#CheckExistProduct:" + "\tThe value of " + instName + " is: " + retValue);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#CheckExistProduct:" + "\tAccessed End...");
            return result;
        }

        /// <summary>
        /// checkExpireDate : Check expire date.
        /// </summary>
        /// <param name="newEncodeDate">encode date to be checked</param>
        /// <returns>false:check failed, true:check succeeded</returns>
        public static bool checkExpireDate(string userSystemCode, string newEncodeDate, out string decodeDate)
        {
            int iLen = 0;
            byte[] bCheck = new byte[AMCommVar.ENCODE_EXPIRE_DATE_LENGTH];
            byte bCmpdat = 0x00;
            bool retResult = true;
            // Starts empty so the early false returns leave it empty.
            decodeDate = string.Empty;
            if ( newEncodeDate == null )
            {
                return false;
            }
            try
            {
                // Bytes come from the system ANSI code page, so a string whose byte count differs
                // from ENCODE_EXPIRE_DATE_LENGTH, for example one holding a multi-byte character,
                // is rejected.
                bCheck = System.Text.Encoding.Default.GetBytes(newEncodeDate);
                if (bCheck.Length != AMCommVar.ENCODE_EXPIRE_DATE_LENGTH)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#checkExpireDate:" + "\t" + ex.StackTrace);
                return false;
            }
            // Checksum over the first eleven bytes. The byte sum wraps, but only its low four bits
            // are kept, so the result equals the low nibble of the int sum encodeExpireDate
            // computes.
            for (int i = 0; i < 11; i++) { bCmpdat += bCheck[i]; }
            bCmpdat &= 0x0F;
            // Maps the nibble to an upper-case hex digit, as encodeExpireDate does: a nibble of 11
            // gives 'A' + 1 = 'B', a nibble of 7 gives '7'.
            bCmpdat = (bCmpdat < 10) ? (byte)(bCmpdat + '0') : (byte)(bCmpdat + 'A' - 10);
            // The checksum sits at index 11, which matches the layout encodeExpireDate builds for
            // a ten-character date (key byte, ten encoded bytes, checksum).
            if (bCmpdat != bCheck[11])
            {
                decodeDate = "";
                return false;
            }
            // Only a string that passed the checksum is decoded; a bad key character still fails
            // here.
            retResult = decodeExpireDate(bCheck, out decodeDate);
            if (!retResult)
            {
                return false;
            }

            iLen = userSystemCode.Length;
            // The last two characters of userSystemCode must equal decoded characters 8 and 9. For
            // example, "ABC42" needs decodeDate[8] == '4' and decodeDate[9] == '2'.
            if (userSystemCode[iLen - 2] != decodeDate[8] || userSystemCode[iLen - 1] != decodeDate[9] )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// decodeExpireDate : Decoding funtion.
        /// </summary>
        /// <param name="encodeDate">encode date</param>
        /// <returns>true:success, false: failed</returns>
        public static bool decodeExpireDate(byte[] encodeDate, out string decodeDate)
        {
            int iExt = 0;
            // The first byte is the key character written by encodeExpireDate; it is turned into
            // the shift amount.
            iExt = encodeDate[0];
            // '0' to '9' map to 0 to 9, and letters of either case map to 10 onwards, so 'C' and
            // 'c' both give 12. encodeExpireDate only writes '0'-'9' and 'A'-'F', so its keys
            // decode to 0 to 15.
            if (iExt >= '0' && iExt <= '9')
            {
                iExt -= '0';
            }
            else if (iExt >= 'A' && iExt <= 'Z')
            {
                iExt -= 'A';
                iExt += 10;
            }
            else if (iExt >= 'a' && iExt <= 'z')
            {
                iExt -= 'a';
                iExt += 10;
            }
            else
            {
                // Any other key character rejects the whole string.
                decodeDate = "";
                return false;
            }

            int iLen = encodeDate.Length;
            byte[] dataBuf = new byte[iLen];
            // Copies the bytes between the key byte and the trailing checksum byte to the start of
            // dataBuf.
            for (int i = 1; i < iLen - 1; i++) 
            {
                dataBuf[i - 1] = encodeDate[i];
            }
            for (int i = 0; i < iLen - 2; i++)
            {
                // Undoes the nibble shift and forces the high nibble to 0x3. With key 'A' (10),
                // byte 0x4B gives (0x4B + 0x10 - 10) & 0x0F = 1, then 0x31, which is '1'. Only
                // characters 0x30 to 0x3F, such as the digits, come back unchanged.
                dataBuf[i] = (byte)(((((dataBuf[i] + 0x10 - iExt)) & 0x0F) | 0x30));
            }
            decodeDate = System.Text.Encoding.ASCII.GetString(dataBuf);
            return true;
        }

        /// <summary>
        /// encodeExpireDate : 
        /// </summary>
        /// <param name="strDate">encode date</param>
        /// <returns>the length of encodeDate:success, 0: failed</returns>
        public static int encodeExpireDate(string strDate, out string strEncodeDate)
        {
            int iExt = 0;
            int i = 0;
            int iSum = 0;
            int iLen = 0;
            byte[] codeHex;
            strEncodeDate = "";

            if (strDate == null)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#encodeExpireDate: Para is null.");
                return 0;
            }
            // Two extra bytes: the key in front and the checksum at the end.
            iLen = strDate.Length + 2;
            byte[] encodeDate = new byte[iLen];

            try
            {
                codeHex = System.Text.Encoding.Default.GetBytes(strDate);
                // The shift comes from the low four bits of the tick count, 0 to 15, so one date
                // encodes differently from call to call; decodeExpireDate reads the shift back
                // from the key byte.
                iExt = Environment.TickCount & 0x0F;
                for (i = 0; i < strDate.Length; ++i)
                {
                    // Adds the shift to the low nibble modulo 16. The high nibble kept here is
                    // overwritten on the next line, so only the shifted nibble survives.
                    encodeDate[i] = (byte)((codeHex[i] & 0xF0) | ((codeHex[i] + (iExt & 0x0F)) & 0x0F));
                    // Each encoded byte lies in 0x40 to 0x4F. Example: '1' (0x31) with shift 10
                    // gives 0x3B, then 0x4B, which is 'K'.
                    encodeDate[i] = (byte)((0x40) | (encodeDate[i] & 0x0F));
                }

                // Moves every encoded byte one place right, working from the end backwards so no
                // byte is overwritten before it is copied, and frees index 0 for the key.
                for (i = strDate.Length + 1; i > 0; --i)
                {
                    encodeDate[i] = encodeDate[i - 1];
                }

                string strHex = "0123456789ABCDEF";
                string str1 = strHex.Substring(iExt, 1);
                byte[] cCode1 = System.Text.Encoding.Default.GetBytes(str1);
                // The key byte is the hex digit of the shift, for example 'A' for 10, which
                // decodeExpireDate maps back to 10.
                encodeDate[0] = cCode1[0];
                iSum = 0;
                // Sums the key and every encoded character, but not the checksum slot itself;
                // checkExpireDate recomputes this same sum.
                for (i = 0; i < strDate.Length + 1; ++i) { iSum += encodeDate[i]; }
                string str2 = strHex.Substring(iSum & 0x0F, 1);
                byte[] cCode2 = System.Text.Encoding.Default.GetBytes(str2);
                // Stores the low nibble of the sum as a hex digit in the final position.
                encodeDate[strDate.Length + 1] = cCode2[0];
                
                strEncodeDate = System.Text.Encoding.ASCII.GetString(encodeDate);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#encodeExpireDate: EncodeDate is " + strEncodeDate );
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#encodeExpireDate: err occured. exp mess is " + ex.Message);
                return 0;
            }

            // Returns strDate.Length + 2 on success, for example 12 for a ten-character date; 0
            // marks failure. An empty strDate gives 2: just a key and a checksum.
            return strEncodeDate.Length;
        }

        /// <summary>
        /// getAllValues : Get all registry value at the specified key in the registry file
        /// Wraped the message of  the exception.
        /// </summary>
        /// <param name="subKey">the subkey name of AM registry</param>
        /// <param name="hashValues">hashValues</param>
        /// <returns>true:success, false:fail</returns>
        public static bool getAllValues(string subKey, out Hashtable hashValues)
        {
            RegistryKey regKey = null;
            // A fresh table even on failure; if an exception occurs mid-loop it keeps the entries
            // added so far.
            hashValues = new Hashtable();
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getAllValues:" + "\tAccessed Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#getAllValues:" + "\tParameter List:" + "\tsubKey:" + subKey);
            try
            {
                regKey = Registry.LocalMachine;
                // A missing key yields null, so the next call throws and the method returns false
                // with an empty table.
                regKey = regKey.OpenSubKey(subKey);
                
                string[] vaueNames;
                object theValue;

                vaueNames = regKey.GetValueNames();

                foreach (string theName in vaueNames)
                {
                    theValue = regKey.GetValue(theName);

                    // Names are stored upper-cased and trimmed, so lookups must use that form: "
                    // TempDir" is found as "TEMPDIR". Two names that are equal after this
                    // normalization make Add throw, and the method returns false.
                    hashValues.Add(theName.ToUpper().Trim(), theValue);
                }

            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#getAllValues:" + "\t" +
                    ex.GetType().ToString() + " Occurs:" + "\t" + ex.Message + "\nStackTrace:" + "\t" + ex.StackTrace);
                return false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#getAllValues:" + "\tParameter List:" + "\t Values Count:" + hashValues.Count);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getAllValues:" + "\tAccessed End...");
            return true;
        }

        /// <summary>
        /// getSubKeyNames : Get all subkey at the specified key in the registry file
        /// Wraped the message of  the exception.
        /// </summary>
        /// <param name="subKey">the subkey name of AM registry</param>
        /// <param name="subKeyNames">SubKeyNames</param>
        /// <param name="subKeyCount">Count of subkeynames</param>
        /// <returns>true:success, false:fail</returns>
        public static bool getSubKeyNames(string subKey, out string[] subKeyNames, out uint subKeyCount)
        {
            RegistryKey regKey = null;

            // An empty array rather than null, so callers can iterate the result even after a
            // failure.
            subKeyNames = new string[0];
            subKeyCount = 0;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getSubKeyNames:" + "\tAccessed Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#getSubKeyNames:" + "\tParameter List:" + "\tsubKey:" + subKey);

            try
            {
                regKey = Registry.LocalMachine;
                regKey = regKey.OpenSubKey(subKey);

                // A missing key yields null here and throws, so the method returns false with
                // count 0 and the empty array.
                subKeyCount = (uint)( regKey.SubKeyCount);
                if (subKeyCount > 0)
                {
                    subKeyNames = regKey.GetSubKeyNames();
                }
                
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#getSubKeyNames:" + "\t" +
                    ex.GetType().ToString() + " Occurs:" + "\t" + ex.Message + "\nStackTrace:" + "\t" + ex.StackTrace);
                return false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#getSubKeyNames:" + "\tParameter List:" + "\tsubKeyCount:" + subKeyCount);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getSubKeyNames:" + "\tAccessed End...");

            return true;
        }

        /// <summary>
        /// setRegData : Set registry data at the specified key in the registry file
        /// Wraped the message of  the exception.
        /// </summary>
        /// <param name="subKey">the subkey name of AM registry</param>
        /// <param name="name">value name</param>
        /// <param name="value">value</param>
        /// <param name="valueKind">the kind of value(dword... etc)</param>
        /// <returns>true:success, false:fail</returns>
        public static bool setRegData(string subKey, string name, object value, RegistryValueKind valueKind)
        {
            RegistryKey regKey = null;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#setRegData:" + "\tAccessed Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#setRegData:" + "\tParameter List:" + "\tsubKey:" + subKey + "\tname:" + name + "\tvalue:" + value + "\tvalueKind:" + valueKind);
            try
            {
                regKey = Registry.LocalMachine;
                // The key is opened writable but never created; a missing key makes the next line
                // throw and the method return false, so CreateSubKey must run first.
                regKey = regKey.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                // As in getRegData, an existing value is written under its stored spelling
                // regardless of the case of the name given.
                name = Array.Find(regKey.GetValueNames(), n => string.Compare(n, name, true) == 0) ?? name;
                // valueKind fixes the stored type; a uint passed with DWord, for example, is
                // stored as REG_DWORD.
                regKey.SetValue(name, value, valueKind);
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#setRegData:" + "\t" +
                    ex.GetType().ToString() + " Occurs:" + "\t" + ex.Message + "\nStackTrace:" + "\t" + ex.StackTrace);
                return false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#setRegData:" + "\tAccessed End...");
            return true;
        }

        /// <summary>
        /// CreateSubKey : Create the subkey under "SOFTWARE".
        /// Wraped the message of  the exception.
        /// </summary>
        /// <param name="subKey">the subkey name</param>
        /// <returns>true:success, false:fail</returns>
        public static bool CreateSubKey(string subKey)
        {
            RegistryKey regKey = null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#CreateSubKey: " + "Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#CreateSubKey: " + "Parameter List is subKey = " + subKey);
            try
            {
                // The path is relative to HKEY_LOCAL_MACHINE. An existing key is simply opened and
                // missing intermediate keys are created, so repeating the call is harmless; the
                // handle is closed at once because only the key's existence matters.
                regKey = Registry.LocalMachine.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                regKey.Close();
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#CreateSubKey:" + "\t" +
                    ex.GetType().ToString() + " Occurs:" + "\t" + ex.Message + "\nStackTrace:" + "\t" + ex.StackTrace);
                return false;
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#CreateSubKey: " + "End...");
            return true;
        }

        #endregion Registry Operations

        #region encoding and decoding functions

        /// <summary>
        /// encodePAAP :
        /// </summary>
        /// <param name="strPAA">string of Admin</param>
        /// <param name="strPAP">string of password</param>
        /// <returns>encodePAAP : true (success), false(failed)</returns>
        public static bool encodePAAP(string strPAA, string strPAP, out byte[] encode)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#encodePAAP: " + "Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#encodePAAP: " + "strPAA = " + strPAA );
            // encode is non-null before any check, so a false return still leaves an empty array.
            encode = new byte[0];
            if (strPAA == null || strPAP == null)
            {
                return false;
            }
            try
            {
                int strPAALength = System.Text.Encoding.Default.GetByteCount(strPAA);
                int strPAPLength = System.Text.Encoding.Default.GetByteCount(strPAP);

                // Layout: [length of strPAA][its bytes][length of strPAP][its bytes]. "ab" and
                // "xyz" give seven bytes: 2, 'a', 'b', 3, 'x', 'y', 'z'. Each length is held in
                // one byte.
                int encodeLength = strPAALength + strPAPLength + 2;
                encode = new byte[encodeLength];

                byte[] tempAssist1 = System.Text.Encoding.Default.GetBytes(strPAA);
                encode[0] = (byte)strPAALength;
                Array.Copy(tempAssist1, 0, encode, 1, strPAALength );

                byte[] tempAssist2 = System.Text.Encoding.Default.GetBytes(strPAP);
                encode[strPAALength + 1] = (byte)strPAPLength;
                Array.Copy(tempAssist2, 0, encode, strPAALength + 2, strPAPLength);
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#encodePAAP: " + "error occured: " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + " \t" + ex.StackTrace);
                return false;
            }
            int bit = 0;
            int point1 = 0;
            int point2 = 0;
            // Each byte is rotated left and then inverted; the rotation amount cycles 1, 2, ... 7,
            // 1, with position, because point2 resets to 1 on reaching 8.
            for (; point1 < encode.Length; point1++)
            {
                if ((point2 += 1) >= 8) point2 = 1;
                bit = encode[point1] << point2;
                // OR-ing the low and high halves of the shifted value turns the shift into an
                // 8-bit rotation. Example: the first byte 0x02 with shift 1 becomes 0x04, then
                // 0xFB after the XOR.
                encode[point1] = (byte)(((bit & 255) | (bit >> 8 & 255)) ^ 255);
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#encodePAAP: " + "End...");
            return true;
        }

        /// <summary>
        /// decodePAAP :
        /// </summary>
        /// <param name="enPAAP">encoded PAAP</param>
        /// <param name="strPAA">string of Admin</param>
        /// <param name="strPAP">string of Password</param>
        /// <returns>decodePAAP : true (success), false(failed)</returns>
        public static bool decodePAAP(object enPAAP, out string strPAA, out string strPAP)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#decodePAAP: " + "Start...");
            strPAA = string.Empty;
            strPAP = string.Empty;
            // Nothing stored counts as success: a null or an empty string returns true with both
            // outputs empty.
            if (enPAAP == null || enPAAP.Equals(string.Empty) )
            {
                return true;
            }
            byte[] tempEnPaap;
            byte[] tempDePaap;
            int encodeLength, strPAALength, strPAPLength;

            try
            {
                // A stored value that is not a byte array, such as a string, fails the cast and
                // returns false.
                tempEnPaap = (byte[])enPAAP;
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#decodePAAP: error occured: " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + " \t" + ex.StackTrace);
                return false;
            }

            encodeLength = tempEnPaap.Length;
            // An empty array is also treated as nothing stored.
            if (encodeLength == 0)
            {
                return true;
            }

            tempDePaap = new byte[encodeLength];
            int bit = 0;
            int point1 = 0;
            int point2 = 0;
            for (; point1 < encodeLength; point1++)
            {
                // Uses the same 1 to 7 cycle as encodePAAP, so each byte is paired with the amount
                // it was rotated by.
                if ((point2 += 1) >= 8) point2 = 1;
                // Rotating left by 8 - point2 equals rotating right by point2. Inverting then
                // restores the byte: 0xFB rotated by 7 is 0xFD, inverted back to 0x02.
                bit = tempEnPaap[point1] << (8 - point2);
                tempDePaap[point1] = (byte)(((bit & 255) | (bit >> 8 & 255)) ^ 255);
            }

            try
            {
                strPAALength = tempDePaap[0];
                // The password length byte follows the user name bytes; length prefixes that point
                // past the array throw and return false.
                strPAPLength = tempDePaap[strPAALength + 1];

                strPAA = System.Text.Encoding.Default.GetString(tempDePaap, 1, strPAALength);
                strPAP = System.Text.Encoding.Default.GetString(tempDePaap, strPAALength + 2, strPAPLength);


            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#decodePAAP: error occured: " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + " \t" + ex.StackTrace);
                return false;
            }

            // Only the user name part is written to the log here.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#decodePAAP: " + "userName = " + strPAA);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#decodePAAP: " + "End...");
            return true;
        }
        #endregion encoding and decoding functions

        #region check functions
        /// <summary>
        /// checkAMExtVer
        /// </summary>
        /// <param name="strVer">ver string</param>
        /// <returns>true (success), false(failed)</returns>
        public static bool checkAMExtVer(string strVer)
        {
            object objAMExtVer = null;
            bool ret = false;
            bool retCheck = false;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#checkAMExtVer: " + "Start...");
            
                // Default is an empty string, so a failed read, a missing value and a blank value
                // all fail the check together.
                ret = getRegData(AMCommVar.AMRegKeyRoot, AMCommVar.AMRegValAMExtVer, string.Empty, out objAMExtVer);
                if ( !ret || objAMExtVer == null || string.Empty == objAMExtVer.ToString() )
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#checkAMExtVer: " + "getRegData failed.");
                    return retCheck;
                }

                try
                {
                    Version retVer = new Version( objAMExtVer.ToString() );
                    Version checkVer = new Version(strVer);
                    // System.Version compares each component numerically, so "10.0" counts as at
                    // least "9.5", which a text comparison would not. A version string that cannot
                    // be parsed is logged and gives false.
                    if (retVer.CompareTo(checkVer) >= 0)
                    {
                        retCheck = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#checkAMExtVer: error occured: " + ex.Message + " \t" + ex.StackTrace);
                }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#checkAMExtVer: " + "End...");
            return retCheck;
        }

        #endregion check functions
        #region Utility Functions

        /// <summary>
        /// IsJpByIntallType : Check the language according to the value of installtype.
        /// </summary>
        /// <returns>false: English, true : Japanese</returns>
        public static bool IsJpByIntallType()
        {
            bool ret;
            object objInstType =null;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#IsJpByIntallType: " + "Start...");

            //get the install type through registry.
            ret = getRegData(AMCommVar.AMRegKeyRoot, AMCommVar.REG_VALUE_INSTLLTYPE, AMCommVar.LANGUAGE_JAPANESE, out objInstType);
            // Only a successful read that matches LANGUAGE_US, ignoring case, means English; a
            // failed read or any other value falls back to Japanese.
            if (ret == true && string.Compare(objInstType.ToString(), AMCommVar.LANGUAGE_US, true) == 0)
            {
                return false;
            }
            return true;
        }

        public static string getAMTempDir()
        {
            object outVal;
            // A missing value or key leaves "\" in outVal, so ToString never sees null.
            getRegData(AMCommVar.AMRegKeyRoot, "TempDir", "\\", out outVal);
            string sTemp = outVal.ToString();
            if (sTemp.Equals(""))
            {
                // An empty value would make Last() throw, so it is replaced first.
                sTemp = "\\";
            }
            // Adds a trailing separator so callers can append names directly: "C:\Temp" becomes
            // "C:\Temp\".
            if (sTemp.Last() != '\\')
            {
                sTemp += "\\";
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getAMTempDir:" + "\t am temp directory:" + sTemp);
            return sTemp;
        }

        public static string getUploadPath(string uploadId)
        {
            string sRet = getAMTempDir() + "upload\\" + uploadId + "\\";
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getUploadPath:" + "\tupload path:" + sRet);
            return sRet;
        }

        public static string getNvbaseWrokdir()
        {
       
            object outVal;
            // Same normalization as getAMTempDir, applied to WorkDir under a different root key.
            getRegData(AMCommVar.NVBASERegKeyRoot, "WorkDir", "\\", out outVal);
            string sTemp = outVal.ToString();
            if (sTemp.Equals(""))
            {
                sTemp = "\\";
            }
            if (sTemp.Last() != '\\')
            {
                sTemp += "\\";
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getNvbaseWrokdir:" + "\tnvbase work directory: " + sTemp);
            return sTemp;
        }

        /// <summary>
        /// Unnamed, so it serializes threads only inside this process. It is created unowned and
        /// shared by every caller of getPrvMutex and releasePrvMutex.
        /// </summary>
        private static System.Threading.Mutex prvMx = new System.Threading.Mutex();

        public static bool getPrvMutex(string szCaller, int millisecondsTimeout)
        {

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getPrvMutex:" + "\tAccessed Start...");
            try
            {
                // Waits at most millisecondsTimeout. The mutex is recursive: a thread that already
                // holds it succeeds again and then needs one release per successful call.
                if (!prvMx.WaitOne(millisecondsTimeout, false))
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#getPrvMutex:" + "\t" + szCaller + " getting mutex failed..." );
                    return false;
                }
            }
            catch (AbandonedMutexException ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#getPrvMutex:" + "\t" + szCaller + "\t" + ex.StackTrace);
                // An abandoned mutex is still acquired by this wait, so true is returned and the
                // caller must release it as usual.
                return true;
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#getPrvMutex:" + "\t" + szCaller + "\t" + ex.StackTrace);
                return false;
            }
            
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#getPrvMutex:" + "\t" + szCaller + " entered the protected area ..." );

            return true;
        }

        public static void releasePrvMutex(string szCaller)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#releasePrvMutex:" + "\t" + szCaller + " left the protected area ..." );

            try
            {
                // Must run on the thread that acquired the mutex; on any other thread ReleaseMutex
                // throws, and the exception is only logged.
                prvMx.ReleaseMutex();
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#releasePrvMutex:" + "\t" + szCaller + "\t" + ex.StackTrace);
            }
        }

        /// <summary>
        /// myDeleteSubkeyTree
        /// </summary>
        /// <param name="strSubKey">the subkey name</param>
        /// <returns>true (success), false(failed)</returns>
        public static bool myDeleteSubkeyTree(string strSubKey)
        {
            RegistryKey regKey = null;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#myDeleteSubkeyTree:" + "\tAccessed Start...");
            // A null or blank name is rejected before any registry access.
            if (strSubKey == null || string.Empty == strSubKey.Trim() )
            { return false; }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun).ToString() + "#myDeleteSubkeyTree:" + "\tParameter:" + "\tstrSubKey:" + strSubKey);
            try
            {
                regKey = Registry.LocalMachine;
                // Opening the key first acts as an existence check; a missing key leaves the
                // registry untouched and still returns true.
                if (regKey.OpenSubKey(strSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree) != null)
                {
                    // Removes the key together with all its subkeys and values.
                    regKey.DeleteSubKeyTree(strSubKey, false);
                }

            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun).ToString() + "#myDeleteSubkeyTree:" + "\t" +
                    ex.GetType().ToString() + " Occurs:" + "\t" + ex.Message + "\nStackTrace:" + "\t" + ex.StackTrace);
                return false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun).ToString() + "#myDeleteSubkeyTree:" + "\tAccessed End...");
            return true;
        }
        #endregion Utility Functions
    }
}
