/*
 * Reads and writes integer values under HKEY_LOCAL_MACHINE subkeys, with DWORD and QWORD entry
 * points that share one read routine and one write routine. Each access opens the subkey with
 * CreateSubKey, so a missing key is created, and runs under a lock on typeof(Registry). Failures
 * surface as RegistryAccessException carrying the localized registry error message, with the
 * underlying exception as inner when there is one. Reads fill in a missing value by writing the
 * default back, unless that default is negative.
 */
using TraceLog = TALBEZO.AS.Common.TraceLog;
using Microsoft.Win32;
using System;
using System.IO;

namespace TALBEZO.AS.Provider.Monitor
{
    /// <summary>
    /// The exception thrown for every registry failure here; the protected constructor supports the
    /// serialization that [Serializable] declares.
    /// </summary>
    [Serializable]
    public class RegistryAccessException : Exception
    {
        public RegistryAccessException()
        {
        }

        public RegistryAccessException(string messages, Exception inner) : base(messages, inner)
        {
        }

        public RegistryAccessException(string messages) : base(messages)
        {
        }

        protected RegistryAccessException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Dwordの取扱い
    /// </summary>
    public static class RegistryAccess
    {
        /// <summary>
        /// Returns true with the stored value, or true with defaultValue after writing it when the
        /// value is absent; a negative default is returned with false and nothing is written. A
        /// null key, a value of the wrong kind or any other exception raises
        /// RegistryAccessException.
        /// </summary>
        private static bool GetInteger(string path, string valueName, long defaultValue, out long result, RegistryValueKind kind)
        {
            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.{0},{1},{2},{3}", path, valueName, defaultValue, kind);

            try
            {
                // レジストリ情報取得
                lock (typeof(Registry))
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    if (key == null)
                    {
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "key = null!");
                        throw new RegistryAccessException(MonitorResource.REGISTRYACCESS_REGISTRY_ERROR);
                    }

                    try
                    {
                        // GetValueKind throws IOException when the value does not exist (Mono
                        // returns Unknown instead), which is how a missing value is detected below.
                        var getKind = key.GetValueKind(valueName);
                        if (getKind == RegistryValueKind.Unknown) throw new IOException(valueName);
                        // Thrown inside the inner try, this is not an IOException, so it reaches
                        // the outer handler, which logs it and rethrows it unchanged.
                        if (getKind != kind)
                        {
                            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "ValueKind is not Dword.");
                            throw new RegistryAccessException(MonitorResource.REGISTRYACCESS_REGISTRY_ERROR);
                        }
                    }
                    catch (IOException ex)
                    {
                        // A negative default acts as a no-write marker: the caller gets it back
                        // with false and the registry is left untouched.
                        if (defaultValue < 0)
                        {
                            result = defaultValue;
                            return (false);
                        }

                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "{0} Value:{1} IOException!. {2}", path, valueName, ex.Message);
                        // Writing the default lets the next read find the value; for example, a
                        // non-CPU Max of long.MaxValue is stored once and read back afterwards.
                        key.SetValue(valueName, defaultValue, kind);
                        result = defaultValue;

                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Information, "result:{0}.(use defaultValue:{1})", result, defaultValue);
                        return (true);
                    }

                    object obj = key.GetValue(valueName, defaultValue);

                    // A DWORD comes back boxed as int and a QWORD as long, so the unbox must match
                    // the kind checked above before widening to long.
                    if (kind == RegistryValueKind.DWord)
                    {
                        result = (int)obj;
                    }
                    else
                    {
                        result = (long)obj;
                    }
                }
            }
            catch (RegistryAccessException)
            {
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "RegitryAccessException! rethrow.");
                throw;
            }
            catch (Exception ex)
            {
                // Wraps anything else, such as permission errors from CreateSubKey, and keeps the
                // original as the inner exception.
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "{0} Value:{1} Exception! {2}", path, valueName, ex.Message);
                throw new RegistryAccessException(MonitorResource.REGISTRYACCESS_REGISTRY_ERROR, ex);
            }

            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "result:{0}", result);

            return (true);
        }

        /// <summary>
        /// Writes value with the given kind; it either returns true or throws
        /// RegistryAccessException, never false.
        /// </summary>
        private static bool SetInteger(string path, string valueName, long value, RegistryValueKind kind)
        {
            LogUtil.Logger.OutputLog(TraceLog.TraceLog.Debug, "start.{0},{1},{2},{3}", path, valueName, value, kind);

            try
            {
                // レジストリ情報取得
                lock (typeof(Registry))
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    if (key == null)
                    {
                        LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "key = null!");
                        throw new RegistryAccessException(MonitorResource.REGISTRYACCESS_REGISTRY_ERROR);
                    }

                    key.SetValue(valueName, value, kind);
                }
            }
            catch (RegistryAccessException)
            {
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "RegitryAccessException!");
                throw;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.OutputLog(TraceLog.TraceLog.Error, "{0} Value:{1} Exception! {2}", path, valueName, ex.Message);
                throw new RegistryAccessException(MonitorResource.REGISTRYACCESS_REGISTRY_ERROR, ex);
            }


            return (true);
        }

        internal static bool GetDword(string path, string valueName, int defaultValue, out int result)
        {
            long getValue = 0;
            bool ret = GetInteger(path, valueName, defaultValue, out getValue, RegistryValueKind.DWord);
            // Narrowing back to int loses nothing, because a DWORD read yields an int and the
            // default came in as an int.
            result = (int)getValue;
            return (ret);
        }

        internal static bool SetDword(string path, string valueName, int value)
        {
            return (SetInteger(path, valueName, value, RegistryValueKind.DWord));
        }

        internal static bool GetQword(string path, string valueName, long defaultValue, out long result)
        {
            return (GetInteger(path, valueName, defaultValue, out result, RegistryValueKind.QWord));
        }

        internal static bool SetQword(string path, string valueName, long value)
        {
            return (SetInteger(path, valueName, value, RegistryValueKind.QWord));
        }

    }
}
