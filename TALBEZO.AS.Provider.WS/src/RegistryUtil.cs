/*
 * Reads and writes the sensor settings kept under HKEY_LOCAL_MACHINE. Per-sensor hardware data
 * (IoControlCode, DeviceType, scaling values, thresholds) is only read, from the service's
 * Sensors\SensorNN and Threshold keys. Per-sensor monitoring and shutdown flags and the sampling
 * intervals are written under the agent's own SOFTWARE keys. Every getter reads through
 * ReadValueToInt or ReadValueToString, which log each miss and return TALBEZO_Sensor.UNKNOWN or
 * null, and each getter then maps that to its own fallback. Writes go through WriteValue, which
 * rethrows so the setters can report false, and one shared instance is handed out by GetInstace.
 */
using System;
using System.Management.Instrumentation;
using Microsoft.Win32;

namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// This class are regiastry access method
    /// </summary>
    public class RegistryUtil : IRegistryUtil {

        /// <summary>
        /// Created eagerly when the type is first used; the protected constructor leaves GetInstace
        /// as the way for non-derived code to obtain it.
        /// </summary>
        private static RegistryUtil registryUtil = new RegistryUtil();
        private static TraceLogWS log = TraceLogWS.GetInstance();

        protected RegistryUtil() {
        }

        public static IRegistryUtil GetInstace() {
            return registryUtil;
        }

        /// <summary>
        /// Separate locks: a monitoring update and a shutdown update can run at the same time,
        /// while two updates of the same kind are serialized across all sensors.
        /// </summary>
        private static readonly object syncObjectForMonitoring = new object();
        private static readonly object syncObjectForShutdown = new object();

        /// <summary>
        /// Method of to string registry
        /// </summary>
        protected string ReadValueToString(string key, string valueName) {
            // Returns the value's text form, so a DWORD such as 5 comes back as "5"; callers that
            // parse the text therefore accept either string or DWORD values.
            string errorLog = "[Key]: " + key + " [Value]: " + valueName;
            RegistryKey registryKey = null;
            try {
                registryKey = Registry.LocalMachine.OpenSubKey(key, false);
                if (registryKey == null) {
                    log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "Target registry path is not exist : " + errorLog);
                    // A missing key gives null from OpenSubKey instead of an exception, so it is
                    // handled here.
                    return null;
                }
                // Read out the string stored in Registry
                return registryKey.GetValue(valueName).ToString();
            }
            catch (Exception e) {
                // Read-out failure
                log.OutputLog(TraceLogWS.LEVEL_Normal, e.Message + " Faiuler to read registry data : " + errorLog);
                // A missing value also ends up here, because GetValue returns null and ToString
                // throws; callers get null for a missing key and a missing value alike.
                return null;

            }
            finally {
                if (registryKey != null) {
                    registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Method of to int registry
        /// </summary>
        protected int ReadValueToInt(string key, string valueName) {
            string errorLog = " [Key]: " + key + " [Value]: " + valueName;
            RegistryKey registryKey = null;
            try {
                registryKey = Registry.LocalMachine.OpenSubKey(key, false);
                if (registryKey == null) {
                    log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "Target registry path is not exist : " + errorLog);
                    return TALBEZO_Sensor.UNKNOWN;
                }
                // Unboxing needs a DWORD. A missing value (null) or a string value throws and is
                // caught below, giving UNKNOWN just as a missing key does.
                return (int)registryKey.GetValue(valueName);
            }
            catch (Exception e) {
                // Read-out failure
                log.OutputLog(TraceLogWS.LEVEL_Normal, e.Message + " Target registry path is not exist : " + errorLog);
                return TALBEZO_Sensor.UNKNOWN;
            }
            finally {
                if (registryKey != null) {
                    registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Method of to string registry sensor ID
        /// </summary>
        public uint ObtainIoControlCode(int sensorID) {
            // IDs are zero-padded to two digits, e.g. 7 gives "Sensor07", while 123 stays
            // "Sensor123".
            string keyPath = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');
            int returnValue = ReadValueToInt(keyPath, "IoControlCode");
            if (returnValue == TALBEZO_Sensor.UNKNOWN) {
                log.OutputLog(TraceLogWS.LEVEL_Normal, "ReturnValue is null [Key]:" + keyPath + " [ValueName]:IoControlCode");
                return TALBEZO_Sensor.UNKNOWN_IO_CONTROL_CODE;
            }
            // Keeps the 32-bit pattern rather than the numeric value: -1 becomes "ffffffff" and
            // then 4294967295.
            return ConvertIntToUint(returnValue);
        }

        public string ObtainSensorName(int sensorID) {
            string keyPath = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');
            // Returns null when the key or the Location value is absent.
            return registryUtil.ReadValueToString(keyPath, "Location");
        }

        public TALBEZO_Sensor.DetailSensorType ObtainTemperatureSensorType(int sensorID) {
            string keyPath = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');
            // Only a DWORD of exactly 1 selects PECI; any other result selects NonPECI.
            if (ReadValueToInt(keyPath, "PECIEnable") == 1) {
                return TALBEZO_Sensor.DetailSensorType.PECI;
            }
            return TALBEZO_Sensor.DetailSensorType.NonPECI;
        }

        /// <summary>
        ///Monitoring setting setup method
        /// </summary>
        /// <param name = "sensorID"> value of sensor to change </ param>
        /// <param name = "newSetting"> Value to change </ param>
        public bool SetMonitoringSetting(int sensorID, bool newSetting) {
            lock (syncObjectForMonitoring) {
                try {
                    // A sensor is rejected only when its DeviceType read yields int.MinValue; any
                    // other value lets the write go ahead.
                    if (ObtainSensorType(sensorID) == int.MinValue) {
                        log.OutputLog(TraceLogWS.LEVEL_Error, "SensorID:" + sensorID.ToString() + " cannot change monitoring setting status.");
                        return false;
                    }
                    string keyPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\WS\Sensor" + sensorID.ToString().PadLeft(2, '0');
                    // Stored as DWORD 1 or 0. WriteValue creates the key if needed, and any
                    // exception it rethrows is logged below and reported as false.
                    WriteValue(keyPath, "Monitoring", Convert.ToInt32(newSetting));
                    return true;

                }
                catch (Exception e) {
                    log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to monitoring setting update [SensorID]:" + sensorID.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        ///Shutdown setting setup method
        /// </summary>
        /// <param name = "sensorID"> value of sensor to change </ param>
        /// <param name = "newSetting"> Value to change </ param>
        public bool SetShutdownSetting(int sensorID, bool newSetting) {
            lock (syncObjectForShutdown) {
                try {
                    int sensorType = ObtainSensorType(sensorID);
                    string keyPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\WS\Sensor" + sensorID.ToString().PadLeft(2, '0');

                    // Only DeviceType 1 or 2 accepts the requested value. Any other type,
                    // including a failed read, gets 0 written and false returned, so the key still
                    // gains a Shutdown value.
                    if (sensorType != 2) {
                        if (sensorType != 1) {
                            WriteValue(keyPath, "Shutdown", Convert.ToInt32(false));
                            log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "SensorID:" + sensorID.ToString() + " cannot change shutdown setting status.");
                            return false;
                        }
                    }
                    // Stored inverted, with true written as 0 and false as 1;
                    // ObtainShutdownSetting inverts again, so a set followed by a get returns the
                    // requested value.
                    WriteValue(keyPath, "Shutdown", Convert.ToInt32(!newSetting));
                    return true;
                }
                catch (Exception e) {
                    log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to shutdown setting update [SensorID]:" + sensorID.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Method of obtaining monitoring setting information
        /// </summary>
        /// <param name = "sensorID"> value of target sensor </ param>
        public bool ObtainMonitoringSetting(int sensorID) {
            try {
                string keyPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\WS\Sensor" + sensorID.ToString().PadLeft(2, '0');
                // Any nonzero DWORD, e.g. 1, reads as true and 0 reads as false.
                return Convert.ToBoolean(ReadValueToInt(keyPath, "Monitoring"));
            }
            catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failue to get monitoring setting [sensorID]:" + sensorID.ToString());
                return true;
            }
        }

        /// <summary>
        /// Method of CheckRegistryKeyFile
        /// </summary>
        public void InitRegistry(int sensorID, TALBEZO_Sensor.SensorType sensorType) {
            // The per-sensor agent key marks a sensor as initialized. Defaults are seeded only
            // when that key does not exist or cannot be opened, so values written earlier are left
            // alone here.
            string keyPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\WS\Sensor" + sensorID.ToString().PadLeft(2, '0');
            if (!CheckRegistryKey(keyPath)) {
                // Shutdown is seeded first, and its write creates the key; the monitoring write
                // then adds 1 (enabled) to the same key.
                InitShutdownSetting(sensorID, sensorType);
                InitMonitoringSetting(sensorID);
            }
        }

        /// <summary>
        /// Method of obtaining temperature threshold
        /// </summary>
        /// <param name = "sensorID"> value of target sensor </ param>
        /// <param name = "detailSensorType"> Detail type of temperature sensor </ param>
        public TemperatureThreshold ObtainTemperatureThreshold(int sensorID, TALBEZO_Sensor.DetailSensorType detailSensorType) {
            // Threshold key names use the raw, unpadded ID, e.g. sensor 7 reads TempHighMjC7,
            // unlike the padded SensorNN keys.
            string thresholdPath = @"SYSTEM\CurrentControlSet\services\NECRAS\TALBEZOAgent\Threshold\";
            string id = sensorID.ToString();
            // Fields that are not read below keep their default values.
            TemperatureThreshold threshold = default(TemperatureThreshold);

            //Upper limit
            threshold.UpperCritical = ReadValueToInt(thresholdPath + "TempHighMjC" + id, "Threshold");
            // Each value that cannot be read holds TALBEZO_Sensor.UNKNOWN, so callers see UNKNOWN
            // field by field.
            threshold.UpperCriticalRecover = ReadValueToInt(thresholdPath + "TempHighMjC" + id, "LowWater");
            threshold.UpperNonCritical = ReadValueToInt(thresholdPath + "TempHighMnC" + id, "Threshold");
            threshold.UpperNonCriticalRecover = ReadValueToInt(thresholdPath + "TempHighMnC" + id, "LowWater");

            //Lower limit
            if (detailSensorType == TALBEZO_Sensor.DetailSensorType.NonPECI) {
                // Lower limits are read only for NonPECI sensors; for PECI sensors they stay at
                // the default set above.
                threshold.LowerCritical = ReadValueToInt(thresholdPath + "TempLowMjC" + id, "Threshold");
                threshold.LowerCriticalRecover = ReadValueToInt(thresholdPath + "TempLowMjC" + id, "HighWater");
                threshold.LowerNonCritical = ReadValueToInt(thresholdPath + "TempLowMnC" + id, "Threshold");
                threshold.LowerNonCriticalRecover = ReadValueToInt(thresholdPath + "TempLowMnC" + id, "HighWater");
            }
            return threshold;
        }

        /// <summary>
        /// Method of setting up monitoring setting registry
        /// </summary>
        private void InitMonitoringSetting(int sensorID) {
            try {
                SetMonitoringSetting(sensorID, true);
            }
            catch (Exception e) {

                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failue to init of monitoring setting registry [SensorID]:" + sensorID.ToString());
            }
        }

        /// <summary>
        /// Method of setting up shutdown setting registry
        /// </summary>
        private void InitShutdownSetting(int sensorID, TALBEZO_Sensor.SensorType sensorType) {
            try {
                string keyPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\WS\Sensor" + sensorID.ToString().PadLeft(2, '0');
                string keyPathForThreashold = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');

                // Seeds the agent's shutdown flag from the service's own Shutdown DWORD under the
                // SensorNN key. SetShutdownSetting's DeviceType check can still override the
                // choice made here and write 0.
                int returnValue = ReadValueToInt(keyPathForThreashold, "Shutdown");


                // A missing or unreadable service value falls back to true for non-fan sensors and
                // false for fans.
                if (returnValue == TALBEZO_Sensor.UNKNOWN) {
                    if (sensorType == TALBEZO_Sensor.SensorType.Fan) {
                        SetShutdownSetting(sensorID, false);
                    }
                    else {
                        SetShutdownSetting(sensorID, true);
                    }
                }
                else {
                    // Example: a service value of 1 gives newSetting false, SetShutdownSetting
                    // stores 1 and ObtainShutdownSetting later returns false; a value of 0 ends
                    // with 0 stored and true returned. Fans always store 1.
                    bool newSetting = !Convert.ToBoolean(returnValue);
                    if (sensorType == TALBEZO_Sensor.SensorType.Fan) {
                        SetShutdownSetting(sensorID, false);

                    }
                    else {
                        SetShutdownSetting(sensorID, newSetting);
                    }
                }
            }
            catch (Exception e) {

                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failue to init of shutdown setting registry [SensorID]:" + sensorID.ToString());
            }
        }

        /// <summary>
        /// Method of writing registry
        /// </summary>
        private void WriteValue(string key, string valueName, object value) {
            RegistryKey registryKey = null;

            // A null key or value is logged and the write is skipped without an exception, so a
            // setter calling this still returns true.
            if (key == null || value == null) {
                log.OutputLog(TraceLogWS.LEVEL_Error, "Failure to write registry value due to argument is null");
                return;
            }

            // A null value name is only logged; SetValue then writes the key's unnamed default
            // value.
            if (valueName == null) {
                log.OutputLog(TraceLogWS.LEVEL_Development, "The write registry value name is NULL");
            }
            try {
                // CreateSubKey opens the key for writing and creates any missing levels of the
                // path.
                registryKey = Registry.LocalMachine.CreateSubKey(key);
                registryKey.SetValue(valueName, value);

            }
            catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message);
                // Rethrown after logging so SetMonitoringSetting, SetShutdownSetting and
                // SetInterval can catch it and return false.
                throw e;
            }
            finally {
                if (registryKey != null) {
                    registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Method of CheckRegistryKeyFile
        /// </summary>
        private bool CheckRegistryKey(string registryPath) {
            RegistryKey sourceRegistoryKey = null;
            try {
                sourceRegistoryKey = Registry.LocalMachine.OpenSubKey(registryPath, false);
                // Only tests that the key exists; its values are not checked.
                if (sourceRegistoryKey != null) {
                    return true;
                }
                return false;
            }
            catch (Exception e) {
                // Read-out failure
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Registry access error [Key]:" + registryPath);
                // An access error counts as "missing", so InitRegistry then seeds defaults.
                return false;
            }
            finally {
                if (sourceRegistoryKey != null) {
                    sourceRegistoryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Method of checking the existence of registry
        /// </summary>
        private bool CheckRegistryValue(string key, string value) {
            string errorLog = " [Key]: " + key + " [Value]: " + value;
            RegistryKey registryKey = null;
            try {
                registryKey = Registry.LocalMachine.OpenSubKey(key, false);
                // A missing key makes OpenSubKey return null, so this call throws and the catch
                // returns false; a missing value returns false directly.
                if (registryKey.GetValue(value) == null) {
                    // Read-out failure
                    log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "The registry is nothing" + errorLog);
                    return false;
                }
                return true;
            }
            catch (Exception e) {
                // Read-out failure
                log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, e.Message + " The registry is nothing" + errorLog);
                return false;
            }
            finally {
                if (registryKey != null) {
                    registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Method of Converting Int to Uint
        /// </summary>
        private uint ConvertIntToUint(int convertNumber) {
            // Same hex round trip as in ObtainIoControlCode, keeping the 32-bit pattern of
            // negative numbers.
            try {
                //Converting type
                return Convert.ToUInt32(Convert.ToString(convertNumber, 16), 16);
            }
            catch (Exception) {
                // A parse failure maps to the same code that ObtainIoControlCode returns for a
                // failed read.
                return TALBEZO_Sensor.UNKNOWN_IO_CONTROL_CODE;
            }
        }

        /// <summary>
        /// Method of obtainning Tuning value
        /// </summary>
        public int ObtainTuningValue(int sensorID) {
            string keyPath = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');
            int value = ReadValueToInt(keyPath, "Tuning");
            if (value == TALBEZO_Sensor.UNKNOWN) {
                //Error handling – Convert failure
                log.OutputLog(TraceLogWS.LEVEL_Development, "Failure to get Tuning value");
                // A missing value or one that is not a DWORD gives a tuning value of 0.
                return 0;
            }
            //Success and failure
            return value;
        }

        /// <summary>
        /// Method of obtainning Addition value
        /// </summary>
        public double ObtainAdditionValue(int sensorID) {
            string keyPath = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');

            try {
                // Parsed with the current culture's number format; text that does not parse is
                // caught below and gives 0.
                string value = ReadValueToString(keyPath, "Addition");
                if (value == null) {
                    log.OutputLog(TraceLogWS.LEVEL_Development, "Failure to get Addition");
                    return 0d;
                }
                else {
                    //Success
                    return double.Parse(value);
                }
            }
            catch (Exception e) {
                //Failure
                log.OutputLog(TraceLogWS.LEVEL_Development, e.Message + " Failure to get Addition");
                return 0d;
            }
        }

        /// <summary>
        /// Method of obtainning Multiplycation value
        /// </summary>
        public double ObtainMultiplicationValue(int sensorID) {

            try {

                string keyPath = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');
                string value = ReadValueToString(keyPath, "Multiplication");


                //registry acquisition failure          
                if (value == null) {
                    log.OutputLog(TraceLogWS.LEVEL_Development, "Failure to get Multiplication");
                    return 0d;
                }
                // A missing value and unparseable text both give 0, the same as a stored zero.
                return double.Parse(value);
            }
            catch (Exception e) {
                //Failure to read value
                log.OutputLog(TraceLogWS.LEVEL_Development, e.Message + " Failure to get Multiplication");
                return 0d;
            }
        }

        /// <summary>
        /// Method of obatining sensor type method
        /// </summary>

        public int ObtainSensorType(int sensorID) {
            string keyPath = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');
            // Returns the raw DWORD, or UNKNOWN on any failure; SetMonitoringSetting and
            // SetShutdownSetting branch on this number.
            return ReadValueToInt(keyPath, "DeviceType");
        }

        /// <summary>
        /// Method of to int nominal level
        /// </summary>

        public int ObtainNominalLevel(int sensorID) {
            string keyPath = @"SYSTEM\CurrentControlSet\services\NECRAS\Sensors\Sensor" + sensorID.ToString().PadLeft(2, '0');
            try {

                // Read as text so both a string value and a DWORD parse; a failed read or
                // non-integer text gives 0.
                string value = ReadValueToString(keyPath, "NominalLevel");
                if (value == null) {
                    log.OutputLog(TraceLogWS.LEVEL_Development, "Failure to get Nominal Level");
                    return 0;
                }
                //success
                return int.Parse(value);
            }

            catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Development, e.Message + " Failure to get Nominal Level");
                return 0;
            }
        }

        /// <summary>
        /// Method of to int wait time
        /// </summary>

        public int ObtainWaitTime() {
            int returnValue = ReadValueToInt(@"SYSTEM\CurrentControlSet\services\NECRAS\Sensors", "SleepTime");
            if (returnValue == TALBEZO_Sensor.UNKNOWN) {
                log.OutputLog(TraceLogWS.LEVEL_Development, "Failure to get wait time");
                return TALBEZO_Sensor.DEFAULT_WAIT_TIME;
            }

            // Accepted range is 1 to UPPER_WAIT_TIME - 1; zero, negatives and values at or above
            // the bound fall back to DEFAULT_WAIT_TIME without logging.
            if (returnValue >= TALBEZO_Sensor.UPPER_WAIT_TIME || returnValue <= 0) {
                return TALBEZO_Sensor.DEFAULT_WAIT_TIME;
            }


            return returnValue;
        }

        /// <summary>
        /// Method of obtainning sampling time
        /// </summary>

        public ushort ObtainSamplingTime(TALBEZO_Sensor.SensorType sensorType) {
            string keyPath = @"SOFTWARE\CALTETIX\TALBEZOAgent";
            string keyPathValue;
            // Temperature has its own interval (TempCycle); every other type shares SmiCycle.
            if (sensorType == TALBEZO_Sensor.SensorType.Temperature) {
                keyPathValue = "TempCycle";
            }
            else {
                keyPathValue = "SmiCycle";
            }

            int sensorInterval = ReadValueToInt(keyPath, keyPathValue);

            //When the acquired value is outside the valid range
            if (sensorInterval > 3600 || sensorInterval < 1) {
                // Valid intervals are 1 to 3600 seconds, so 0 or 7200 gives DEFAULT_SAMPLING_TIME.
                // A failed read yields UNKNOWN, which goes through the same test.
                log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "Default sampling time is set  " + sensorType.ToString() + " sensor.");
                return TALBEZO_Sensor.DEFAULT_SAMPLING_TIME;

            }
            // The range check above ensures the cast to ushort keeps the value unchanged.
            return (ushort)sensorInterval;
        }

        /// <summary>
        /// Method of setting sampling time
        /// </summary>
        public bool SetInterval(ushort newInterval, TALBEZO_Sensor.SensorType sensorType) {

            //Error handling of invalid value
            if (newInterval > 3600 || newInterval <= 0) {
                // newInterval is unsigned, so the lower test rejects only 0; 3601 is also
                // rejected, and nothing is written in either case.
                log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "Invalid sampling time is designated. [Target]:" + sensorType.ToString() + " [Value]:" + newInterval.ToString() + "sec");
                return false;
            }

            string keyValue;
            if (sensorType == TALBEZO_Sensor.SensorType.Temperature) {
                keyValue = "TempCycle";
            }
            else {
                keyValue = "SmiCycle";
            }

            try {

                string keyPath = @"SOFTWARE\CALTETIX\TALBEZOAgent";
                // Every non-temperature type writes SmiCycle, so setting Fan also changes the
                // interval for Voltage and LiquidLeak; the value is stored as a DWORD.
                registryUtil.WriteValue(keyPath, keyValue, (int)newInterval);

                log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "Success to update sampling time. [Target]:" + sensorType.ToString() + " [Value]:" + newInterval.ToString() + "sec");
                return true;
            }
            catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to update sampling time. [Target]:" + sensorType.ToString());
                return false;

            }
        }

        /// <summary>
        /// Method of obtainning Offset (registry access)
        /// </summary>
        public int ObtainSensorOffset(TALBEZO_Sensor.SensorType sensorType) {

            string keyValue = null;

            switch (sensorType) {
                case TALBEZO_Sensor.SensorType.Temperature:
                    keyValue = "TempOffset";
                    break;
                case TALBEZO_Sensor.SensorType.Fan:
                    keyValue = "FanOffset";
                    break;
                case TALBEZO_Sensor.SensorType.Voltage:
                    keyValue = "VoltOffset";
                    break;
                case TALBEZO_Sensor.SensorType.LiquidLeak:
                    keyValue = "WaterOffset";
                    break;
                case TALBEZO_Sensor.SensorType.Unknown:
                default:
                    // Unknown and unlisted types throw instead of returning a value, and so does a
                    // failed read below, so callers receive RegistryNotFoundException rather than
                    // UNKNOWN.
                    throw new RegistryNotFoundException();
            }


            int sensorOffset = registryUtil.ReadValueToInt(@"SYSTEM\CurrentControlSet\services\NECRAS\Sensors", keyValue);

            if (sensorOffset == TALBEZO_Sensor.UNKNOWN) {
                throw new RegistryNotFoundException();
            }

            return sensorOffset;
        }

        /// <summary>
        /// Method of obtainning sensor count
        /// </summary>
        public int ObtainSensorNumber(TALBEZO_Sensor.SensorType sensorType) {
            string keyValue = null;

            switch (sensorType) {
                case TALBEZO_Sensor.SensorType.Temperature:
                    keyValue = "NumberOfTemp";
                    break;
                case TALBEZO_Sensor.SensorType.Fan:
                    keyValue = "NumberOfFan";
                    break;
                case TALBEZO_Sensor.SensorType.Voltage:
                    keyValue = "NumberOfVolt";
                    break;
                case TALBEZO_Sensor.SensorType.LiquidLeak:
                    keyValue = "NumberOfWater";
                    break;
                case TALBEZO_Sensor.SensorType.Unknown:
                default:
                    throw new RegistryNotFoundException();
            }

            int sensorCount = registryUtil.ReadValueToInt(@"SYSTEM\CurrentControlSet\services\NECRAS\Sensors", keyValue);

            // Same as ObtainSensorOffset: a read that fails turns into RegistryNotFoundException
            // instead of a count.
            if (sensorCount == TALBEZO_Sensor.UNKNOWN) {
                throw new RegistryNotFoundException();
            }

            return sensorCount;
        }

        /// <summary>
        /// Method of obtaining shutdown setting information
        /// </summary>
        /// <param name = "sensorID"> value of target sensor </ param>
        public bool ObtainShutdownSetting(int sensorID) {
            try {
                string keyPath = @"SOFTWARE\CALTETIX\TALBEZOAgent\WS\Sensor" + sensorID.ToString().PadLeft(2, '0');
                // Undoes the inversion done by SetShutdownSetting: a stored 0 gives true and a
                // stored 1 gives false.
                return !Convert.ToBoolean(ReadValueToInt(keyPath, "Shutdown"));
            }
            catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failue to get shutdown setting [sensorID]:" + sensorID.ToString());
                return true;
            }
        }
    }
}
