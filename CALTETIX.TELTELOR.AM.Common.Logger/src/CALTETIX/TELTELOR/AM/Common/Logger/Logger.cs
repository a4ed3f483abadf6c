/*
 * Appends timestamped lines to a log file, filtered by verbosity level, in a directory read from
 * HKLM, and moves the file to a single backup when it would grow past a configured size. The first
 * log call runs init under the lock. init reads the directory, level and size limit once and keeps
 * them in static fields. Both overloads end in one locked method. Any failure while writing is
 * swallowed and that message is lost.
 */
using System;
using System.Threading;
using System.IO;
using System.Resources;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Common.Logger
{
    class Logger
    {
        /* Registry */
        static readonly string AMRegKeyRoot = "SOFTWARE\\CALTETIX\\TALBEZOAlertMan"; /* NO18N */
        static string LOG_FILE_NAME = "AMMGREST.log";					/* NO18N */
		static string BAK_FILE_NAME = "AMMGREST.bak";					/* NO18N */
        static uint DEFAULT_LOG_SIZE = 1048576;							/* NO18N */
        static string REG_LOG = "SOFTWARE\\CALTETIX\\TALBEZOAlertMan\\Log";		/* NO18N */
        /// <summary>
        /// logFilePath stays empty until init runs, which is how log tells whether setup has
        /// happened.
        /// </summary>
        static object locker = new object();
        static string logFilePath = string.Empty;

        /// <summary>
        /// Larger values are more verbose, and a message is written when its value is at most the
        /// configured level; a registry level of 7 writes ERROR, STANDARD and TRACE but not DEBUG.
        /// </summary>
        public enum LogLevel
        {
            REPORT_LEVEL_ERROR = 0,
            REPORT_LEVEL_STANDARD = 1,
            REPORT_LEVEL_TRACE = 5,
            REPORT_LEVEL_DEBUG = 10,
            REPORT_LEVEL_DETAIL = 15
        };

		private static uint logLevel;
        private static long logSize;

        private Logger() { } // Static Class

        private static void init()
        {
            // The TempDir value is joined to the file name with no separator added, so it needs a
            // trailing one; when it is unset, the log lands in the process's current directory.
            logFilePath = getAMTempDir() + LOG_FILE_NAME;

            object value;
            // getRegData REPORT_LEVEL_STANDARD
            bool bRet = getRegData(REG_LOG, "AMMGREST_L", LogLevel.REPORT_LEVEL_STANDARD, out value);
            
            if (bRet == true)
            {
                // The registry may return an int or a string, so the value is parsed from its
                // text; negative or non-numeric text fails the parse and falls through to the
                // default.
                bRet = uint.TryParse(value.ToString(), out logLevel);
            }
            if (bRet == false)
            {
                logLevel = (uint)LogLevel.REPORT_LEVEL_STANDARD;
            }

            // getRegData DEFAULT_LOG_SIZE
            bRet = getRegData(REG_LOG, "AMMGREST_S", DEFAULT_LOG_SIZE, out value);
            if (bRet == true)
            {
                // A missing or non-numeric AMMGREST_S value leaves the 1048576 default in place.
                bRet = long.TryParse(value.ToString(), out logSize);
            }
            if (bRet == false)
            {
                logSize = DEFAULT_LOG_SIZE;
            }
        }

        public static void log(string str)
        {
            log(LogLevel.REPORT_LEVEL_STANDARD, str);
        }

        public static void log(LogLevel level, string str)
        {
            StreamWriter w = null;
            FileInfo fi;
            string sBakFilePath;
            string sWriteString;
            DateTime dt;
            int threadID = 0;

            lock (locker)
            {
                // init runs only once per process, inside the lock, so two first callers cannot
                // both initialise; registry changes made later are not seen.
                if (logFilePath.Equals(string.Empty))
                {
                    init();
                }

                // With the default level 1, a TRACE (5) message returns here without touching the
                // file.
                if ((uint)level > logLevel)
                {
                    return;
                }

                try
                {
                    dt = DateTime.Now;
                    threadID = Thread.CurrentThread.ManagedThreadId;
                    // Joins the culture-dependent DateTime text, a three-digit millisecond field
                    // (7 ms becomes 007), the managed thread ID in parentheses, and the message.
                    sWriteString = dt.ToString() + ":" + string.Format("{0:d3}", dt.Millisecond) + "(" + threadID + "):" + str;

                    if (File.Exists(logFilePath))
                    {
                        // Compares the file's size in bytes plus the message's character count
                        // with logSize; for example, 1048500 + 100 > 1048576 moves the file aside
                        // before writing.
                        fi = new FileInfo(logFilePath);

                        //file size of the intended addition will exceed the specified
                        if (fi.Length + sWriteString.Length > logSize)
                        {
                            sBakFilePath = getAMTempDir() + BAK_FILE_NAME;

                            // Only one backup is kept; the old one is deleted first because
                            // FileInfo.MoveTo throws when the destination exists.
                            if (File.Exists(sBakFilePath))
                            {
                                //bak file
                                File.Delete(sBakFilePath);
                            }

                            //Log the file name change
                            fi.MoveTo(sBakFilePath);
                        }
                    }

                    // AppendText creates the file if it was just moved away, so the new line
                    // starts a fresh log.
                    w = File.AppendText(logFilePath);
                    w.WriteLine(sWriteString);
                    w.Flush();

                }
                catch (Exception) // For lacking permissions, it is impossible to reach success when 2 processes write into one file
                {
                }
                finally
                {
                    // Closing in finally releases the handle even when writing throws, so the next
                    // call can reopen or move the file.
                    if (w != null)
                    {
                        w.Close();
                    }
                }
            }
        }

        /**
         * Getting the registry value
         */
        private static bool getRegData(string subKey, string name, object defaultValue, out object value)
        {
            // Writes no log of its own, because init calls it from inside log before logFilePath
            // is set, and a logging lookup would re-enter log and call init again.
            RegistryKey hkBase;
            RegistryKey rk = null;
            value = defaultValue;
            

            hkBase = Registry.LocalMachine;

            try
            {
                // OpenSubKey opens read-only and returns null for a missing key, so GetValue then
                // throws and the method returns false with value still at the default. A missing
                // name in an existing key gives the default and true.
                rk = hkBase.OpenSubKey(subKey);
                value = rk.GetValue(name, defaultValue);
            
            }
            catch(Exception)
            {
                return false;
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
                hkBase.Close();
            }

            return true;
        }

        /// <summary>
        /// Reads TempDir on every call, including each rotation; the lookup's result is ignored
        /// because value keeps the empty default on failure.
        /// </summary>
        public static string getAMTempDir()
        {
            object objTempDir;

            getRegData(AMRegKeyRoot, "TempDir", "", out objTempDir);

            return objTempDir.ToString();

        }

    }
}
