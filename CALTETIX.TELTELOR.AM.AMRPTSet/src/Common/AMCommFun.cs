/*
 * Static helpers for the program: a check for the built-in Administrators role, HKEY_LOCAL_MACHINE
 * registry reads, writes, existence checks, creation and deletion, a named mutex acquired with a
 * timeout, and a temp directory lookup built on getRegData. Each registry helper opens its key
 * from Registry.LocalMachine itself and closes any subkey it opened in finally, so no handle is
 * kept between calls. Every method except getAMTempDir catches the exceptions from its own work.
 * They report failure by a false or null return, or, for the two delete methods, only by a log
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Security.Principal;
using System.Threading;

using Microsoft.Win32;

namespace CALTETIX.TELTELOR.AM.Common
{
    /******************************************************************************/
    /**
     * AM共通関数クラス
     */
    /******************************************************************************/
    public static class AMCommFun {

        /// <summary>
        /// 管理者権限判定関数
        /// </summary>
        /// <returns>ログインユーザの判定結果</returns>
        public static bool IsAdministrator()
        {
            try {
                // WindowsIdentityの現在のユーザを取得する
                WindowsIdentity winIdentity = WindowsIdentity.GetCurrent();
                // WindowsPrincipalを作成する
                WindowsPrincipal winPrincipal = new WindowsPrincipal(winIdentity);
                // Checks the current process token against the built-in Administrators role; any
                // failure while building the identity or principal is logged and reported as
                // false, the same as a non-administrator.
                return winPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch(Exception ex) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#IsAdministrator:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
                return false;
            }
        }
        
        /// <summary>
        /// AlertManager Common TempDir取得関数
        /// </summary>
        /// <returns>AlertManager Common TempDir</returns>
        public static string getAMTempDir()
        {
            object value;            
            // value keeps the "\\" default when the key or entry is missing or the read throws,
            // because getRegData leaves it at the default on failure; its bool result is not
            // consulted here.
            getRegData(AMConstVar.REG_KEY_ESMALERTMAN, "TempDir", "\\", out value);
            string Dir = value.ToString();

            // An empty value is replaced first, since Last() on an empty string throws
            // InvalidOperationException.
            if( Dir.Equals("") ){
                Dir = "\\";
            }
            // Ensures a trailing backslash so callers can append a file name directly, e.g.
            // "C:\Temp" becomes "C:\Temp\" and "C:\Temp\" stays unchanged.
            if (Dir.Last() != '\\')
            {
                Dir = Dir + "\\";
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun) + "#getAMTempDir:\t am temp directory:" + Dir);
            return Dir;
        }
               
        /// <summary>
        /// Mutex作成関数
        /// </summary>
        /// <param name="bInitiallyOwned">プロセスがMutex作成後も保持するか否か</param>
        /// <param name="name">Mutex名</param>
        /// <param name="iTimeOut">WaitOne 待機時間</param>
        /// <returns>ミューテックス</returns>
        public static Mutex MyCreateMutex( bool bInitiallyOwned,
                                           string name,
                                           int    iTimeOut)
        {
            Mutex mutex = null;
            // init receives whether this call created the named mutex rather than opening an
            // existing one.
            bool init = false;

            try {
                mutex = new Mutex( bInitiallyOwned, name, out init );
                
                // Ownership is already held only when initial ownership was requested and the
                // mutex was new; if it already existed, or bInitiallyOwned is false, the thread
                // must still wait for it.
                if (bInitiallyOwned && init) {//初期所有権有り、かつ所有権獲得した場合
                    //処理なし
                } else {
                    // WaitOne blocks up to iTimeOut milliseconds (Timeout.Infinite, -1, waits
                    // forever); on timeout the caller does not own the mutex and gets null.
                    if(!mutex.WaitOne(iTimeOut)){
                        //失敗
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,typeof(AMCommFun) + "#CreateMutex:\tGetting Mutex failed.");
                        return null;
                    }
                }
            }
            catch (AbandonedMutexException ) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD,typeof(AMCommFun) + "#CreateMutex:\tGet an abandoned Mutex.");
            }
            catch(Exception ex) {
                // Any other exception from creating or waiting is logged and gives null, the same
                // result as a timeout.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#CreateMutex:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
                return null;
            }
            // A non-null result is owned by the calling thread and has to be released with
            // ReleaseMutex on that same thread.
            return mutex;
        }

        /// <summary>
        /// レジストリ値取得関数
        /// </summary>
        /// <param name="subKey">レジストリキー</param>
        /// <param name="name">レジストリエントリ名</param>
        /// <param name="defaultValue">レジストリエントリ存在しない場合のデフォルト値</param>
        /// <param name="value">レジストリエントリ値</param>
        /// <returns>成功／失敗</returns>
        public static bool getRegData(  string subKey,
                                        string name,
                                        object defaultValue,
                                        out object value)
        {
            // value is set to the default before anything can fail, so every exit, including the
            // catch, leaves the caller with either the stored data or defaultValue.
            value = defaultValue;
            RegistryKey localKey=null;
            RegistryKey regKey=null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,typeof(AMCommFun) + "#getRegData:\tAccessed Start...");

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL,typeof(AMCommFun) + "#getRegData:\tParameter List:\tsubKey:" + subKey +
                                                    "\tname:" + name +
                                                    "\tdefaultValue:" + defaultValue);

            try {
                localKey = Registry.LocalMachine;
                // OpenSubKey returns null for a missing key, which makes the next line throw and
                // reach the catch; a missing key therefore gives false, while a present key with a
                // missing entry gives defaultValue and true.
                regKey = localKey.OpenSubKey(subKey);
                // GetValue returns the data as its registry type, e.g. a DWORD as int and a REG_SZ
                // as string, and expands environment variables in REG_EXPAND_SZ values.
                value = regKey.GetValue(name,defaultValue);

            }
            catch (Exception ex) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#getRegData:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);

                return false;
            }
            finally {
                // Only the opened subkey is closed; the Registry.LocalMachine root is not closed
                // here.
                if (regKey != null) {
                    regKey.Close();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL,typeof(AMCommFun) + "#getRegData:\tParameter List:\tvalue:" + value);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,typeof(AMCommFun) + "#getRegData:\tAccessed End...");
            return true;
            
        }
        
        /// <summary>
        /// レジストリサブキー取得関数
        /// </summary>
        /// <param name="subKey">レジストリキー</param>
        /// <param name="subKeyNames">取得したレジストリサブキー名</param>
        /// <param name="subKeyCount">取得したレジストリサブキー個数</param>
        /// <returns>成功／失敗</returns>
        public static bool getSubKeyNames(  string subKey,
                                            out string[] subKeyNames,
                                            out uint subKeyCount)
        {
            RegistryKey localKey=null;
            RegistryKey regKey=null;
            // The outputs start as an empty array and zero, so a failed or empty lookup hands the
            // caller an empty array rather than null.
            subKeyNames = new string[0];
            subKeyCount = 0;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun) + "#getSubKeyNames:\tAccessed Start...");

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun) + "#getSubKeyNames:\tParameter List:\tsubKey:" + subKey);

            try {
                localKey = Registry.LocalMachine;
                regKey = localKey.OpenSubKey(subKey);
                // A missing key leaves regKey null here, so the catch returns false with the empty
                // defaults.
                subKeyCount = (uint)regKey.SubKeyCount;
                // GetSubKeyNames is skipped when the count is zero, keeping the preset empty
                // array; e.g. a key with subkeys A and B gives count 2 and names {"A", "B"}.
                if( subKeyCount > 0){
                    subKeyNames = regKey.GetSubKeyNames();
                }
            }
            catch(Exception ex) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#getSubKeyNames:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);

                return false;
            }
            finally {
                if (regKey != null) {
                    regKey.Close();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun) + "#getSubKeyNames:\tParameter List:\tsubKeyCount:" + subKeyCount);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun) + "#getSubKeyNames:\tAccessed End...");

            return true;
    
        }

        /// <summary>
        /// レジストリ値設定関数
        /// </summary>
        /// <param name="subKey">レジストリキー</param>
        /// <param name="name">レジストリエントリ名</param>
        /// <param name="value"> レジストリエントリ値</param>
        /// <param name="valueKind">レジストリ型</param>
        /// <returns>成功／失敗</returns>
        public static bool setRegData(  string subKey,
                                        string name,
                                        object value,
                                        RegistryValueKind valueKind)
        {
            RegistryKey localKey=null;
            RegistryKey regKey=null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,typeof(AMCommFun) + "#setRegData:\tAccessed Start...");

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL,typeof(AMCommFun) + "#setRegData:\tParameter List:\tsubKey:" + subKey +
                                                    "\tname:" + name +
                                                    "\tvalue:" + value +
                                                    "\tvalueKind:" + valueKind );

            try {
                localKey = Registry.LocalMachine;
                // The key is opened writable but not created; if it is missing, SetValue throws
                // and the method returns false, so CreateSubKey has to run first for a new key.
                regKey = localKey.OpenSubKey( subKey,RegistryKeyPermissionCheck.ReadWriteSubTree);
                // valueKind fixes the stored type, so value must convert to it, e.g. an int for
                // RegistryValueKind.DWord or a string for String; a mismatch throws and is
                // reported as false.
                regKey.SetValue( name,value,valueKind);
            }
            catch(Exception ex) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#setRegData:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
                return false;
            }
            finally {
                if (regKey != null) {
                    regKey.Close();
                }
            }
            
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,typeof(AMCommFun) + "#setRegData:\tAccessed End...");
            
            return true;
        }
        
        /// <summary>
        /// レジストリキー削除関数
        /// </summary>
        /// can't delete the key has a subKey 
        /// ex. "SOFTWARE\CALTETIX\TALBEZOAlertMan" has a subKey will cause an exception
        /// <param name="subKey">レジストリキー</param>
        public static void delRegData(  string subKey )
        {

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL,typeof(AMCommFun) + "#delRegData:\tParameter List:\tsubKey:" + subKey);
            
            try {
                RegistryKey localKey=Registry.LocalMachine;
                // Passing false makes a missing key a no-op instead of an error; any failure, such
                // as the subkey case noted above, is only logged, so the void result does not tell
                // the caller whether the key is gone.
                localKey.DeleteSubKey(subKey,false);
            }
            catch (Exception ex) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#delRegData:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
            }
        }

        /// <summary>
        /// レジストリキーDeepDel関数
        /// </summary>
        /// <param name="subKey">レジストリキー</param>
        public static void delRegTree(  string subKey)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun) + "#delRegTree:\tParameter List:\tsubKey:" + subKey);
            try {
                RegistryKey localKey = Registry.LocalMachine;
                // DeleteSubKeyTree removes the key with all its subkeys and values, so it works
                // where delRegData cannot; false again lets a missing key pass, and failures are
                // only logged.
                localKey.DeleteSubKeyTree(subKey, false);
            }
            catch (Exception ex) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#delRegTree:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
            }

        }

        /// <summary>
        /// サブキー存在チェック関数
        /// </summary>
        /// <param name="subKey">レジストリキー</param>
        /// <returns>成功／失敗</returns>
        public static bool checkSubKey( string subKey )
        {
            RegistryKey localKey=null;
            RegistryKey regKey=null;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,typeof(AMCommFun) + "#checkSubKey:\tAccessed Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun) + "#checkSubKey:\tParameter List:\tsubKey:" + subKey);
            
            try {
                
                localKey = Registry.LocalMachine;
                // A null here is the normal not-found case and gives false without an error log;
                // true is returned only after the key really opened.
                regKey = localKey.OpenSubKey(subKey);
                
                if (regKey == null) {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,typeof(AMCommFun) + "#checkSubKey:\t" + subKey + " does not exist.");
                    return false;
                }
            }
            catch(Exception ex) {
                // Exceptions such as denied access also give false, so false means the key is
                // either absent or could not be opened.
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#checkSubKey:\tsubKey:" + subKey);

                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#checkSubKey:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);

                return false;
            }
            finally {
                if (regKey != null) {
                    regKey.Close();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,typeof(AMCommFun) + "#checkSubKey:\tAccessed End...");
            return true;
            
        }

        /// <summary>
        /// レジストリキー作成関数
        /// </summary>
        /// <param name="subKey">レジストリキー</param>
        /// <returns>成功／失敗</returns>
        public static bool CreateSubKey( string subKey )
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun) + "#CreateSubKey:\tAccessed Start...");
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, typeof(AMCommFun) + "#CreateSubKey:\tParameter List:\tsubKey:" + subKey);
            
            RegistryKey localKey = null;
            RegistryKey regKey = null;

            try {
                localKey = Registry.LocalMachine;
                // CreateSubKey opens the key if it already exists and creates any missing parent
                // keys, so an existing path still gives true; the returned handle is only closed.
                regKey = localKey.CreateSubKey(subKey);
            }
            catch(Exception ex) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,typeof(AMCommFun) + "#CreateSubKey:\tCreateKey failed.(" + subKey + ")");
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(AMCommFun) + "#CreateSubKey:\t" +
                        ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
                
                return false;
            }
            finally {
                if (regKey != null) {
                    regKey.Close();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(AMCommFun) + "#CreateSubKey:\tAccessed End...");
            return true;
        }
    }
}
