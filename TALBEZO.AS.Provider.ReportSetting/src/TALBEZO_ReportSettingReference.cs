/*
 * Exposes per-destination report settings as a WMI management entity and keeps each setting as a
 * value under a registry subkey of HKLM named after the destination GUID. The static constructor
 * runs once, before the type is first used. It turns every existing subkey into an instance in the
 * shared static list and reads the machine UUID into the shared sourceGUID. Every property
 * accessor reads or writes the registry directly through GetRegistry and SetRegistry. Those two
 * methods log failures, swallow them and fall back to a default, so no value is cached in the
 * object. Create, Delete, Bind and Enumerate all act on the same static list. LogSetting must run
 * in each constructor before any accessor, because every accessor writes to log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Management;
using System.Management.Instrumentation;
using System.Security;

using TALBEZO.AS.Common;
using TALBEZO.AS.Common.TalbezoUtil;
using TALBEZO.AS.Common.TraceLog;
using TALBEZO.AS.Provider.GeneralInformation;

using Microsoft.Win32;

namespace TALBEZO.AS.Provider.ReportSetting
{
    /// <summary>
    /// Empty subclass marked with RunInstaller so the install tool can register this assembly's
    /// management entities through DefaultManagementInstaller.
    /// </summary>
    [RunInstaller(true)]
    public class MyInstaller : DefaultManagementInstaller
    {
    }

    /// <summary>
    /// An instance holds only its destination GUID and its log. The properties other than
    /// SourceGUID live in the registry, so two instances with the same GUID see the same values.
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_ReportSetting : TALBEZO_Device
    {
        // install log setting.
        private TraceLog log;

        // time format
        private const string timeFormat = "yyyy/MM/dd HH:mm:ss.ffffff";

        // min time of the time format.
        private const string minTime = "1900/01/01 00:00:00.000000";

        // Key of TALBEZO_ReportSetting.
        private string destinationGUID;

        // Key of TALBEZO_Device
        private static string sourceGUID;

        // this list holds one TALBEZO_ReportSetting object per destination.
        private static List<TALBEZO_ReportSetting> settingList;

        #region Registry Key

        // sub key name
        private const string hkeyLocalMachine = @"HKEY_LOCAL_MACHINE\";
        /// <summary>
        /// The trailing backslash lets a destination GUID be appended straight to it.
        /// hkeyLocalMachine is added in front only for Registry.GetValue and SetValue, which need
        /// the full root name in the path.
        /// </summary>
        private const string regKeyName = @"SOFTWARE\CALTETIX\TALBEZOAgent\TALBEZO_ReportSetting\";

        #endregion

        [ManagementConfiguration]
        public string IPAddress
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get IPAddress.");

                // The setter stores null as an empty string, and an empty string is mapped back to
                // null here, so null survives a round trip.
                string sHost = GetRegistry<string>("IPAddress", null);
                if (!string.IsNullOrEmpty(sHost)) return sHost;
                else return null;
            }
            set
            {
                log.OutputLog(TraceLog.Trace, "Set IPAddress. " + value);

                // Null is replaced by an empty string because Registry.SetValue does not accept a
                // null value.
                SetRegistry<string>("IPAddress", value == null ? "" : value, RegistryValueKind.String);
            }
        }

        [ManagementConfiguration]
        public int Port
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get Port.");

                // -1 is returned when the value is absent, and the one-argument constructor also
                // writes -1.
                return GetRegistry<int>("Port", -1);
            }
            set
            {
                log.OutputLog(TraceLog.Trace, "Set Port. {0}", value);

                SetRegistry<int>("Port", value, RegistryValueKind.DWord);
            }
        }

        [ManagementConfiguration]
        public string DestinationURI
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get DestinationURI.");

                string sDestination = GetRegistry<string>("DestinationURI", null);
                if (!string.IsNullOrEmpty(sDestination)) return sDestination;
                else return null;
            }
            set
            {
                log.OutputLog(TraceLog.Trace, "Set DestinationURI. " + value);

                SetRegistry<string>("DestinationURI", value == null ? "" : value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// WMI identifies instances by this key, and Bind looks instances up by exact,
        /// case-sensitive match on it.
        /// </summary>
        [ManagementKey]
        public string DestinationGUID
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get DestinationGUID.");

                return destinationGUID;
            }
            private set
            {
                log.OutputLog(TraceLog.Trace, "Set DestinationGUID. " + value);

                // create the object to give the correct instance information.
                destinationGUID = value;

                // creat sub key if there is no key that correspond to DestinationGUID.
                try
                {
                    // CreateSubKey opens the subkey or creates it, so assigning a GUID makes its
                    // subkey exist even before any value is written.
                    using (RegistryKey hklmKey = Registry.LocalMachine.CreateSubKey(regKeyName + destinationGUID))
                    {
                        hklmKey.Close();
                    }
                }
                catch (ArgumentNullException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentNullException occurred at setting DestinationGUIDMessage: " + e.Message 
                        + " StackTrace: " + e.StackTrace);
                }
                catch (SecurityException e)
                {
                    log.OutputLog(TraceLog.Error, "A SecurityException occurred at setting DestinationGUIDMessage: " + e.Message 
                        + " StackTrace: " + e.StackTrace);
                }
                catch (ArgumentException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentException occurred at setting DestinationGUIDMessage: " + e.Message 
                        + " StackTrace: " + e.StackTrace);
                }
                catch (ObjectDisposedException e)
                {
                    log.OutputLog(TraceLog.Error, "An ObjectDisposedException occurred at setting DestinationGUIDMessage: " + e.Message 
                        + " StackTrace: " + e.StackTrace);
                }
                catch (UnauthorizedAccessException e)
                {
                    log.OutputLog(TraceLog.Error, "An UnauthorizedAccessException occurred at setting DestinationGUIDMessage: " + e.Message 
                        + " StackTrace: " + e.StackTrace);
                }
                catch (IOException e)
                {
                    log.OutputLog(TraceLog.Error, "An IOException occurred at setting DestinationGUIDMessage: " + e.Message 
                        + " StackTrace: " + e.StackTrace);
                }

                log.OutputLog(TraceLog.Trace, "Finish setting DestinationGUID.");
            }
        }

        [ManagementProbe]
        public string SourceGUID
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get SourceGUID.");

                // Both branches return the same value, and the empty case only adds an error log.
                // sourceGUID is null when the static constructor returned early, when the WMI
                // query threw or when it returned no rows.
                if (string.IsNullOrEmpty(sourceGUID))
                {
                    log.OutputLog(TraceLog.Error, "SourceGUID is null because a ManagementException occurred.");
                    return sourceGUID;
                }
                else
                {
                    return sourceGUID;
                }
            }
        }

        [ManagementConfiguration]
        public DateTime LastSubscriptionTime
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get LastSubscriptionTime.");

                // This is the fallback for the catch paths. A failed TryParse instead sets results
                // to DateTime.MinValue, and that is what is returned.
                DateTime results = DateTime.Parse(minTime);

                try
                {
                    // A missing value defaults to minTime re-formatted with timeFormat. A stored
                    // value ends with an offset such as "+09:00", which TryParse applies when it
                    // converts the text to local time.
                    if (DateTime.TryParse(GetRegistry<string>("LastSubscriptionTime", 
                        DateTime.Parse(minTime).ToString(timeFormat, CultureInfo.InvariantCulture)), out results))
                    {
                        log.OutputLog(TraceLog.Trace, "TryParse success.");
                    }
                    else
                    {
                        log.OutputLog(TraceLog.Warning, "TryParse failed.");
                    }
                }
                catch (ArgumentNullException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentNullException occurred at parsing DateTime. Message: " + e.Message 
                            + " StackTrace: " + e.StackTrace);
                    // FormatException can arise here only from DateTime.Parse(minTime), which runs
                    // inside the try as the default argument. TryParse itself reports bad text
                    // through its return value.
                    results = DateTime.Parse(minTime);
                }
                catch (FormatException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentNullException occurred at parsing DateTime. Message: " + e.Message 
                            + " StackTrace: " + e.StackTrace);
                    results = DateTime.Parse(minTime);
                }

                return results;
            }
            set
            {
                // The getter reads the stored time before the write, so ReportFlag is raised only
                // on a real change. In the constructor ReportFlag is set to false first. A fresh
                // subkey then reads back minTime, which equals the new value, so the flag stays
                // false.
                if (value != LastSubscriptionTime) ReportFlag = true;

                log.OutputLog(TraceLog.Trace, "Set LastSubscriptionTime. " + value.ToString(timeFormat, CultureInfo.InvariantCulture));

                DateTimeOffset localTimeWithOffset = new DateTimeOffset(value);
                log.OutputLog(TraceLog.Trace, "Get offset." + value.ToString(timeFormat, CultureInfo.InvariantCulture) + localTimeWithOffset.Offset.Hours.ToString(@"+00;-00", CultureInfo.InvariantCulture) + ":" + Math.Abs(localTimeWithOffset.Offset.Minutes).ToString(@"00", CultureInfo.InvariantCulture));
                // Stores the time in timeFormat plus a "+HH:MM" offset. The offset comes from
                // DateTimeOffset, which uses zero for UTC values and the local offset otherwise.
                // For example, an offset of -3:30 gives Hours -3, written as "-03" by the negative
                // section of "+00;-00", and Minutes -30, written as "30" after Math.Abs, giving
                // "-03:30".
                SetRegistry<string>("LastSubscriptionTime", value.ToString(timeFormat, CultureInfo.InvariantCulture) + localTimeWithOffset.Offset.Hours.ToString(@"+00;-00", CultureInfo.InvariantCulture) + ":" + Math.Abs(localTimeWithOffset.Offset.Minutes).ToString(@"00", CultureInfo.InvariantCulture), RegistryValueKind.String);
            }
        }

        [ManagementConfiguration]
        public bool ReportFlag
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get ReportFlag.");

                // Any nonzero DWORD reads as true, and a missing value reads as false.
                return GetRegistry<int>("ReportFlag", 0) == 0 ? false : true;
            }
            set
            {
                log.OutputLog(TraceLog.Trace, "Set ReportFlag. {0}", value);

                // Stored as a DWORD 0 or 1 rather than as a string.
                SetRegistry<int>("ReportFlag", value == false ? 0 : 1, RegistryValueKind.DWord);
            }
        }

        [ManagementConfiguration]
        public uint SubscriptionInterval
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get SubscriptionInterval.");

                uint results = 0;
                int tempIntValue = GetRegistry<int>("SubscriptionInterval", 0);

                try
                {
                    // A DWORD comes back as a signed int, so its bytes are reinterpreted as uint.
                    // For example, stored -1 reads as 4294967295.
                    results = BitConverter.ToUInt32(BitConverter.GetBytes(tempIntValue), 0);
                }
                catch (ArgumentNullException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentNullException occurred at getting SubscriptionInterval. Message: " + e.Message 
                        + " StackTrace: " + e.StackTrace);
                    results = 0;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentOutOfRangeException occurred at getting SubscriptionInterval. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                    results = 0;
                }
                catch (ArgumentException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentException occurred at getting SubscriptionInterval. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                    results = 0;
                }

                return results;
            }
            set
            {
                log.OutputLog(TraceLog.Trace, "Set SubscriptionInterval. {0}", value);

                int parsedValue = 0;

                try
                {
                    // This is the reverse of the getter's reinterpretation. For example,
                    // 3000000000 is stored as -1294967296 and reads back unchanged. Values above
                    // int.MaxValue survive only because of this step.
                    parsedValue = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
                }
                catch (ArgumentNullException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentNullException occurred at setting SubscriptionInterval. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentOutOfRangeException occurred at setting SubscriptionInterval. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                }
                catch (ArgumentException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentException occurred at setting SubscriptionInterval. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                }

                SetRegistry<int>("SubscriptionInterval", parsedValue, RegistryValueKind.DWord);
            }
        }

        [ManagementConfiguration]
        public uint AlertSuppressionTime
        {
            get
            {
                log.OutputLog(TraceLog.Trace, "Get AlertSuppressionTime.");

                uint results = 0;
                // Reads 0 when the value is missing. The one-argument constructor writes 600.
                int tempIntValue = GetRegistry<int>("AlertSuppressionTime", 0);

                try
                {
                    // Uses the same bit reinterpretation as SubscriptionInterval. On a caught
                    // exception, results keeps its initial 0.
                    results = BitConverter.ToUInt32(BitConverter.GetBytes(tempIntValue), 0);
                }
                catch (ArgumentNullException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentNullException occurred at getting AlertSuppressionTime. Message: " + e.Message 
                        + " StackTrace: " + e.StackTrace);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentOutOfRangeException occurred at getting AlertSuppressionTime. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                }
                catch (ArgumentException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentException occurred at getting AlertSuppressionTime. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                }

                return results;
            }
            set
            {
                log.OutputLog(TraceLog.Trace, "Set AlertSuppressionTime. {0}", value);

                int parsedValue = 0;

                try
                {
                    // Mirrors the getter: the uint's bits are stored as a signed DWORD.
                    parsedValue = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
                }
                catch (ArgumentNullException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentNullException occurred at setting AlertSuppressionTime. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentOutOfRangeException occurred at setting AlertSuppressionTime. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                }
                catch (ArgumentException e)
                {
                    log.OutputLog(TraceLog.Error, "An ArgumentException occurred at setting AlertSuppressionTime. Message: " + e.Message
                        + " StackTrace: " + e.StackTrace);
                }

                SetRegistry<int>("AlertSuppressionTime", parsedValue, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Any registry failure below makes it return with an empty list and sourceGUID unset. The
        /// type still works, but Enumerate finds nothing until Create is called.
        /// </summary>
        static TALBEZO_ReportSetting()
        {
            // create list object that has TALBEZO_ReportSetting object as values.
            settingList = new List<TALBEZO_ReportSetting>();

            // get subkey names of the report setting key.
            string[] destinationGUIDList = null;

            try
            {
                // CreateSubKey also creates the parent settings key on first run, so an absent key
                // gives an empty name array rather than an error.
                using (RegistryKey hklmKey = Registry.LocalMachine.CreateSubKey(regKeyName))
                {
                    destinationGUIDList = hklmKey.GetSubKeyNames();
                    hklmKey.Close();
                }
            }
            catch (ArgumentNullException)
            {
                return;
            }
            catch (ArgumentException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SecurityException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            catch (IOException)
            {
                return;
            }

            // A null array is possible only if GetSubKeyNames returned null. Every catch above has
            // already returned.
            if (destinationGUIDList == null) return;

            // refresh source GUID.
            try
            {
                // Queries Win32_ComputerSystemProduct. If several rows come back, the last UUID
                // wins. A ManagementException leaves sourceGUID as it was.
                using (var searcher = new ManagementObjectSearcher(new ManagementScope(@"\root\cimv2"), new ObjectQuery(@"SELECT * FROM Win32_ComputerSystemProduct")))
                {
                    foreach (var item in searcher.Get())
                    {
                        sourceGUID = ((ManagementObject)item)["UUID"].ToString();
                    }
                }
            }
            catch (ManagementException)
            {
            }

            // create List object that have some TALBEZO_ReportSetting objects.
            foreach (string destinationGUID in destinationGUIDList)
            {
                // Uses the two-argument constructor so that loading existing destinations does not
                // overwrite their stored values with defaults.
                settingList.Add(new TALBEZO_ReportSetting(destinationGUID, true));
            }
        }

        /// <summary>
        /// Writes every default, overwriting any values already under that subkey. LogSetting comes
        /// first because every accessor logs. DestinationGUID is set next because GetRegistry and
        /// SetRegistry build their paths from it.
        /// </summary>
        public TALBEZO_ReportSetting(string _destinationGUID)
        {
            LogSetting();
            log.OutputLog(TraceLog.Trace, "This Constractor has one argument.");

            DestinationGUID = _destinationGUID;
            IPAddress = "";
            Port = -1;
            DestinationURI = "";
            ReportFlag = false;
            LastSubscriptionTime = DateTime.Parse(minTime);
            SubscriptionInterval = 0;
            AlertSuppressionTime = 600;

            log.OutputLog(TraceLog.Trace, "Constractor of Creating Registry end.");
        }

        /// <summary>
        /// The bool only selects this overload and is not read. The field is assigned directly,
        /// bypassing the property setter, so no subkey is created and no registry value is written.
        /// </summary>
        public TALBEZO_ReportSetting(string _destinationGUID, bool dummy)
        {
            LogSetting();
            log.OutputLog(TraceLog.Trace, "This Constractor has two arguments.");

            destinationGUID = _destinationGUID;
        }

        /// <summary>
        /// Null or empty names are ignored. There is no check for an existing entry. Creating a
        /// GUID that is already listed resets its registry values to defaults and adds a second
        /// list entry, and Bind then returns the first one.
        /// </summary>
        [ManagementTask]
        public static void Create(string DestinationGUID)
        {
            if (string.IsNullOrEmpty(DestinationGUID)) return;

            TALBEZO_ReportSetting targetSetting = new TALBEZO_ReportSetting(DestinationGUID);
            settingList.Add(targetSetting);
        }

        /// <summary>
        /// Removes the subkey tree and then the list entries. When the subkey does not exist,
        /// DeleteSubKeyTree throws ArgumentException, which is swallowed, so the list entries are
        /// still removed.
        /// </summary>
        [ManagementTask]
        public static void Delete(string DestinationGUID)
        {
            if (string.IsNullOrEmpty(DestinationGUID)) return;

            try
            {
                using (RegistryKey hklmKey = Registry.LocalMachine.CreateSubKey(regKeyName))
                {
                    hklmKey.DeleteSubKeyTree(DestinationGUID);
                    hklmKey.Close();
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }

            // Removes every entry with the GUID, including duplicates added by repeated Create
            // calls.
            settingList.RemoveAll(s => s.destinationGUID == DestinationGUID);

            return;
        }

        /// <summary>
        /// Returns null when no entry matches. The lambda goes through the property getter, so each
        /// comparison writes a trace log line.
        /// </summary>
        [ManagementBind]
        public static TALBEZO_ReportSetting Bind(string DestinationGUID)
        {
            return settingList.Find(s => s.DestinationGUID == DestinationGUID);
        }

        /// <summary>
        /// Returns the shared list itself, not a copy, so later Create or Delete calls change what
        /// a caller holds.
        /// </summary>
        [ManagementEnumerator]
        public static IEnumerable<TALBEZO_ReportSetting> Enumerate()
        {
            return settingList;
        }

        /// <summary>
        ///  Get the parameter from registry.
        /// </summary>
        /// <param name="regName"></param>
        /// <returns></returns>
        private T GetRegistry<T>(string regName, T defaultValue)
        {
            log.OutputLog(TraceLog.Trace, "Start GetRegistry Method.");

            T regValue;
            try
            {
                // Registry.GetValue returns defaultValue when the value name is absent. The cast
                // needs the stored kind to match T: DWORD for int, string for string. The caught
                // exceptions are logged and turned into defaultValue.
                regValue = (T)Registry.GetValue(hkeyLocalMachine + regKeyName + destinationGUID, regName, defaultValue);
            }
            catch (SecurityException e)
            {
                log.OutputLog(TraceLog.Error, "A SecurityException occurred at getting " + regName + "Message: " + e.Message
                    + " StackTrace: " + e.StackTrace);
                regValue = defaultValue;
            }
            catch (IOException e)
            {
                log.OutputLog(TraceLog.Error, "An IOException occurred at getting " + regName + "Message: " + e.Message
                    + " StackTrace: " + e.StackTrace);
                regValue = defaultValue;
            }
            catch (ArgumentException e)
            {
                log.OutputLog(TraceLog.Error, "An ArgumentException occurred at getting " + regName + "Message: " + e.Message
                    + " StackTrace: " + e.StackTrace);
                regValue = defaultValue;
            }

            log.OutputLog(TraceLog.Debug, "Finish getting " + regName + ".Value: {0}", regValue);
            return regValue;
        }

        /// <summary>
        /// Set the parameter to registry.
        /// </summary>
        /// <param name="regName"></param>
        /// <param name="setValue"></param>
        private void SetRegistry<T>(string regName, T setValue, RegistryValueKind kind)
        {
            log.OutputLog(TraceLog.Trace, "Start SetRegistry Method.");

            try
            {
                // Registry.SetValue creates the key if needed. The caught exceptions are only
                // logged, so a failed write leaves the property unchanged with no error reaching
                // the caller.
                Registry.SetValue(hkeyLocalMachine + regKeyName + destinationGUID, regName, setValue, kind);
            }
            catch (ArgumentNullException e)
            {
                log.OutputLog(TraceLog.Error, "An ArgumentNullException occurred at setting " + regName + "Message: " + e.Message
                    + " StackTrace: " + e.StackTrace);
            }
            catch (ArgumentException e)
            {
                log.OutputLog(TraceLog.Error, "An ArgumentException occurred at setting " + regName + "Message: " + e.Message
                    + " StackTrace: " + e.StackTrace);
            }
            catch (UnauthorizedAccessException e)
            {
                log.OutputLog(TraceLog.Error, "An UnauthorizedAccessException occurred at setting " + regName + "Message: " + e.Message
                    + " StackTrace: " + e.StackTrace);
            }
            catch (SecurityException e)
            {
                log.OutputLog(TraceLog.Error, "A SecurityException occurred at setting " + regName + "Message: " + e.Message
                    + " StackTrace: " + e.StackTrace);
            }

            log.OutputLog(TraceLog.Debug, "Finish setting " + regName + ".");
        }

        /// <summary>
        /// Builds the per-instance log from the "ReportSetting" TraceLogConfig. The fixed path and
        /// numbers are used when constructing the config throws one of the caught exceptions or the
        /// config reports IsValid as false.
        /// </summary>
        private void LogSetting()
        {
            TraceLogConfig _logConfig = null;
            try
            {
                _logConfig = new TraceLogConfig(@"ReportSetting");
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            if (_logConfig == null)
            {
                // The fallback passes 3, 512000 and 2 in the same positions where the config path
                // passes LogLevel, MaxLogSize and Generation.
                log = new TraceLog(@"%TalbezoDir%\log\ReportSetting.log", 3, 512000, 2);
            }
            else
            {
                if (_logConfig.IsValid)
                {
                    log = new TraceLog(_logConfig.FilePath, _logConfig.LogLevel, _logConfig.MaxLogSize, _logConfig.Generation);
                }
                else
                {
                    log = new TraceLog(@"%TalbezoDir%\log\ReportSetting.log", 3, 512000, 2);
                }
            }

            log.OutputLog(TraceLog.Trace, "Fisnish log settings.");
        }
    }
}
