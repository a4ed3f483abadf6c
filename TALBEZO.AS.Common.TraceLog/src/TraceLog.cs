/*
 * Writes leveled, timestamped trace lines to one text file, rotating it into numbered backups when
 * it would grow past a size limit. Settings come from a registry key, from a path alone with
 * defaults, or from explicit values. A call to OutputLog filters by level, builds the line from
 * the calling frame and the process and thread ids, then takes a named mutex derived from the
 * path. Inside that lock it checks the size, rotates if needed and appends the line. Failures come
 * back as a false result instead of an exception, except for unexpected errors in the registry
 * constructor.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace TALBEZO.AS.Common.TraceLog
{
    /// <summary>
    /// Each instance holds its own path, level, size limit and generation count; nothing is cached
    /// between calls, so the file is reopened on every write.
    /// </summary>
    public class TraceLog
    {
        /// <summary>
        /// Levels run from 1 (most severe) to 5 (most verbose); a message is written only when its
        /// level is at most LogLevel.
        /// </summary>
        public static int Error
        {
            get { return 1; }
        }

        public static int Warning
        {
            get { return 2; }
        }

        public static int Information
        {
            get { return 3; }
        }

        public static int Debug
        {
            get { return 4; }
        }

        public static int Trace => 5;

        private const uint limitCallStack = 10u;
        /// <summary>
        /// Indexed directly by level, so index 0 is an empty placeholder and index 5 is the last
        /// valid entry.
        /// </summary>
        private static readonly string[] errorName = { "", "Error", "Warning", "Information", "Debug", "Trace" };
        private string filePath;
        private int generation;

        public string FilePath
        {
            get => filePath;
            // Environment variables are expanded once, here. A null value throws inside the
            // expansion and is swallowed, so the previous path is kept.
            set
            {
                try
                {
                    filePath = Environment.ExpandEnvironmentVariables(value);
                }
                catch (ArgumentNullException)
                {
                }
            }
        }

        public int LogLevel { get; set; }

        public uint MaxLogSize { get; set; }

        public int Generation
        {
            get => generation;
            // Clamped to at least one backup: 0 or -3 both become 1.
            set => generation = value < 1 ? 1 : value;
        }

        /// <summary>
        /// Only security, disposal, IO, access and cast errors fall back to defaults; any other
        /// exception is rethrown.
        /// </summary>
        public TraceLog(RegistryKey registryKey)
        {
            try
            {
                FilePath = registryKey.GetValue("FilePath").ToString();
                // Convert.ToInt32 turns a missing value (null) into 0; with LogLevel 0 every level
                // is filtered out, since levels are clamped to at least 1.
                LogLevel = Convert.ToInt32(registryKey.GetValue("LogLevel"));
                // The DWORD arrives as a signed int, and its bytes are reread as unsigned, so -1
                // becomes 4294967295 rather than failing.
                MaxLogSize = BitConverter.ToUInt32(BitConverter.GetBytes((int) registryKey.GetValue("MaxLogSize")), 0);
                Generation = Convert.ToInt32(registryKey.GetValue("Generation"));
            }
            catch (Exception e)
            {
                if (e is System.Security.SecurityException ||
                    e is ObjectDisposedException ||
                    e is IOException ||
                    e is UnauthorizedAccessException ||
                    e is InvalidCastException)
                {
                    FilePath = @"%TalbezoDir%\log\Default.log";
                    LogLevel = Information;
                    // 500 KiB, that is 512000 bytes.
                    MaxLogSize = 500u * 1024u;
                    Generation = 2;
                }
                else
                {
                    throw;
                }
            }
        }

        public TraceLog(string filePath)
        {
            FilePath = filePath;
            LogLevel = Information;
            MaxLogSize = 500u * 1024u;
            Generation = 2;
        }

        public TraceLog(string filePath, int logLevel, uint maxLogSize, int generation)
        {
            FilePath = filePath;
            LogLevel = logLevel;
            MaxLogSize = maxLogSize;
            Generation = generation;
        }

        /**
         * Get caller method info 
         */

        private StackFrame GetCallStack()
        {
            // Frame 3 is the first one that can lie outside this class, since MakeMassage and
            // OutputLog (and the string overload) sit above it.
            var st = new StackFrame(3);

            // Walks outward to frame 9 and stops at the first frame whose type name contains none
            // of the four logging-helper names. If every checked frame matches, frame 9 is
            // returned without being tested.
            for (var i = 4; i < limitCallStack; i++)
            {
                if (st == null) return null;
                // A depth past the top of the stack yields a frame with no method, so a null here
                // means the stack was too shallow.
                if (st.GetMethod() == null) return null;
                if (!st.GetMethod().ReflectedType.FullName.Contains("TraceLog") &&
                    !st.GetMethod().ReflectedType.FullName.Contains("StrgFsCommon") &&
                    !st.GetMethod().ReflectedType.FullName.Contains("LogOutPut") &&
                    !st.GetMethod().ReflectedType.FullName.Contains("LogUtil"))
                {
                    break;
                }

                st = null;
                st = new StackFrame(i);
            }

            return st;
        }

        /**
         * Create formatted string for Log
         */

        private string MakeMassage(int errorLevel, string message, params object[] param)
        {
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            var st = GetCallStack();

            // No caller frame means no line is built, and OutputLog reports false.
            if (st == null) return null;

            var className = st.GetMethod().ReflectedType.FullName;
            var classNameArray = className.Split('.');
            // Only the last dotted segment is kept: a type named A.B.Worker is shown as Worker.
            var classNameItem = classNameArray[classNameArray.Length - 1];
            var methodName = st.GetMethod().Name;
            var stringBuild = new StringBuilder();
            Process currentProc = null;
            int pid, tid;
            try
            {
                currentProc = Process.GetCurrentProcess();
                pid = currentProc.Id;
                tid = Thread.CurrentThread.ManagedThreadId;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch (PlatformNotSupportedException)
            {
                return null;
            }
            finally
            {
                if (currentProc != null)
                {
                    // The Process handle is released on every path, including the early null
                    // returns above.
                    currentProc.Close();
                    currentProc.Dispose();
                }
            }

            try
            {
                // Null, a bad placeholder, or an index past the end of param makes the whole line
                // null instead of writing a partial message.
                stringBuild.AppendFormat(CultureInfo.InvariantCulture, message, param);
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            // Produces a comma-separated line: timestamp, [pid], [tid], [Class.Method], level
            // name, then the formatted text.
            return
                now + ",["
                + pid + "],["
                + tid + "],["
                + classNameItem + "." + methodName + "],"
                + errorName[errorLevel] + ","
                + stringBuild;
        }

        /**
         * Check size of Logfile
         */

        private bool ExceedsMaxLogSize(string message)
        {
            // Starts as true so that only a successful size check below can clear it.
            var rt = true;
            try
            {
                var fi = new FileInfo(FilePath);
                // A missing file never needs rotation.
                if (!fi.Exists) return false;
                // File length in bytes is compared with the message length in characters. With
                // MaxLogSize 512000, a 511990-byte file and a 20-character line give 512010, so
                // rotation is requested.
                if (MaxLogSize >= (fi.Length + message.Length)) rt = false;
            }
            catch (ArgumentNullException)
            {
                rt = false;
            }
            catch (System.Security.SecurityException)
            {
                rt = false;
            }
            catch (ArgumentException)
            {
                rt = false;
            }
            catch (UnauthorizedAccessException)
            {
                rt = false;
            }
            catch (PathTooLongException)
            {
                rt = false;
            }
            catch (NotSupportedException)
            {
                rt = false;
            }

            return rt;
        }

        /**
         * Rotate Logfile
         */

        private bool RotateLog()
        {
            // Suffixes are appended directly to the full path, with no separator: app.log becomes
            // app.log2.
            var backupFilePath = FilePath + Generation.ToString(CultureInfo.InvariantCulture);

            try
            {
                // Drops the oldest backup first. File.Delete does not fail when the file is
                // absent.
                File.Delete(backupFilePath);

                // Shifts backups upward from the highest number. With Generation 2, app.log1 moves
                // to app.log2, then app.log0 moves to app.log1 if present, and finally the live
                // file becomes app.log1.
                for (var i = Generation; i > 0; i--)
                {
                    if (File.Exists(FilePath + (i - 1).ToString(CultureInfo.InvariantCulture)))
                        File.Move(FilePath + (i - 1).ToString(CultureInfo.InvariantCulture),
                            FilePath + i.ToString(CultureInfo.InvariantCulture));
                }

                File.Move(FilePath, FilePath + "1");
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (PathTooLongException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }

            return true;
        }

        private bool WriteLog(string message)
        {
            try
            {
                // Appends in UTF-16 (Encoding.Unicode) and creates the file if it is absent.
                using (var writer = new StreamWriter(FilePath, true, Encoding.Unicode))
                {
                    writer.WriteLine(message);
                    writer.Close();
                }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (EncoderFallbackException)
            {
                return false;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (PathTooLongException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }


            return true;
        }

        /**
         * Logging
         */

        public bool OutputLog(int errorLevel, string message, params object[] param)
        {
            var rt = true;
            // Out-of-range levels are clamped rather than rejected: 0 becomes Error (1), 9 becomes
            // Trace (5).
            if (errorLevel < Error)
                errorLevel = Error;
            if (Trace < errorLevel)
                errorLevel = Trace;
            // A filtered-out message counts as success, not failure.
            if (errorLevel > LogLevel) return true;

            // The format path needs both the message and a non-null argument array.
            if (message == null || param == null) return false;

            var message2 = MakeMassage(errorLevel, message, param);
            if (message2 == null) return false;

            try
            {
                // The mutex is named from the expanded path with backslashes removed, so every
                // writer of the same file in any process shares one lock. For example,
                // C:\log\a.log becomes C:loga.log.
                var mutex = new Mutex(false, filePath.Replace("\\", ""));
                try
                {
                    mutex.WaitOne();
                    // The size check, rotation and append all run under the lock so another writer
                    // cannot rotate or append between them.
                    if (ExceedsMaxLogSize(message2)) rt = RotateLog();
                    if (rt == true) rt = WriteLog(message2);
                }
                catch (ObjectDisposedException)
                {
                    rt = false;
                }
                catch (AbandonedMutexException)
                {
                    rt = false;
                }
                catch (InvalidOperationException)
                {
                    rt = false;
                }
                finally
                {
                    // Releases and closes on every path after the lock attempt, so the named mutex
                    // is not held past this call.
                    mutex.ReleaseMutex();
                    mutex.Close();
                }
            }
            catch (UnauthorizedAccessException)
            {
                rt = false;
            }
            catch (IOException)
            {
                rt = false;
            }
            catch (ApplicationException)
            {
                rt = false;
            }
            catch (ArgumentException)
            {
                rt = false;
            }

            return rt;
        }

        /// <summary>
        /// Outputting Logs
        /// </summary>
        /// <param name="errorLevel">Error level</param>
        /// <param name="message">Message String Array</param>
        public bool OutputLog(int errorLevel, params string[] message)
        {
            // An empty array logs nothing and reports failure.
            if (message == null || message.Length == 0)
                return false;

            var output = string.Empty;
            foreach (var s in message)
            {
                // The parts are joined with no separator; braces are escaped below so the text
                // is written literally.
                output += s;
            }

            // Escaping makes literal braces survive the formatting step, so {x} is written as {x}.
            // The empty but non-null array passes the null check in the other overload.
            return OutputLog(errorLevel, output.Replace("{", "{{").Replace("}", "}}"), new object[0]);
        }
    }
}
