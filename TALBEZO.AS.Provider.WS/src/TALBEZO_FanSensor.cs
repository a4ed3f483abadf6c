/*
 * Publishes fan sensors as WMI management entities and keeps a shared list of them up to date. The
 * static constructor builds the list from registry settings and runs a first update. Enumerate and
 * GetAction refresh the list before returning it or a member. UpdateInstance holds a lock while it
 * opens the fan device once. It then refreshes each sensor's low threshold and reading and drops
 * sensors that report they are not implemented. If any status changed, it waits the configured
 * time and sends alerts only for changes that are still confirmed. Readings and limits are driver
 * values multiplied by a per-sensor tuning factor, and a factor of 0 leaves the sensor unknown.
 */
using System;
using System.Management.Instrumentation;
using System.Collections.Generic;
using TALBEZO.AS.Common;
using TALBEZO.AS.Common.Alert;


namespace TALBEZO.AS.Provider.WS {

    [ManagementEntity]
    public class TALBEZO_FanSensor : TALBEZO_Sensor {

        /// <summary>
        /// Control codes given with a sensor's registry code to ObtainSensorNumber, which derives
        /// the sensor number reported in alerts.
        /// </summary>
        public static readonly uint[] IO_CONTROL_LIST = {
            0x810C3E40u,
            0x810C3E44u,
            0x810C3E48u,
            0x810C3E4Cu,
            0x810C3E50u,
            0x810C3E54u,
            0x810C3E58u,
            0x810C3E5Cu,
            0x810C3E60u,
            0x810C3E64u,
            0x810C3E68u,
            0x810C3E6Cu
        };

        /// <summary>
        /// Device opened once at the start of each UpdateInstance call and closed at its end.
        /// </summary>
        private static readonly String DEVICE_FILE_NAME = "\\\\.\\VOLTFAN";
        private static readonly int ALERT_VALUE_NUMBER = 3;
        /// <summary>
        /// Shared by all callers. UpdateInstance removes entries only while it holds syncObject;
        /// Initialize clears and refills the list.
        /// </summary>
        private static List<TALBEZO_FanSensor> fanSensorData = new List<TALBEZO_FanSensor>();
        public static List<TALBEZO_FanSensor> FanSensorData {
            get { return fanSensorData; }
        }
        public static int NumberOfInstance {
            get { return fanSensorData.Count; }
        }
        private static TraceLogWS log;
        /// <summary>
        /// Serializes UpdateInstance, so concurrent callers never hold the device open at the same
        /// time or edit the list together.
        /// </summary>
        private static readonly object syncObject = new object();
        private static IRegistryUtil registryUtil;
        private static IWin32ApiAccessor rasDriver;

        /// <summary>
        /// With offset 4 and numberOfSensor 3, Initialize reads registry indexes 4, 5 and 6, and
        /// each index becomes that sensor's ID.
        /// </summary>
        private static int numberOfSensor;
        private static int offset;
        /// <summary>
        /// Milliseconds slept before a status change is verified; it keeps the default until
        /// Initialize reads the registry value.
        /// </summary>
        private static int waitTime = TALBEZO_Sensor.DEFAULT_WAIT_TIME;

        /// <summary>
        /// Multiplier applied to raw driver values; 0 means no value is configured and the sensor's
        /// readings stay unknown.
        /// </summary>
        private int tuning;
        /// <summary>
        /// Passed by reference to OutputLog for repeated threshold errors. It is per instance, so
        /// each sensor keeps its own state, while updateInstanceLogLimit is shared.
        /// </summary>
        private LogLimit updateThresholdLogLimit = new LogLimit(SoftWareInfomation.LOG_LIMIT_UPDATE_THRESHOLD);
        private static LogLimit updateInstanceLogLimit = new LogLimit(SoftWareInfomation.LOG_LIMIT_UPDATE_INSTANCE);

        /// <summary>
        /// Runs once before the type is first used. The logger and accessors are set first because
        /// Initialize and UpdateInstance depend on them.
        /// </summary>
        static TALBEZO_FanSensor() {
            log = TraceLogWS.GetInstance();
            registryUtil = RegistryUtil.GetInstace();
            rasDriver = Win32ApiAccessor.GetInstace();
            log.OutputLog(TraceLogWS.LEVEL_Normal, "Fan sensor information initialization starts");
            Initialize();
            UpdateInstance();
            log.OutputLog(TraceLogWS.LEVEL_Normal, "Fan sensor information initialization ends");
        }

        private TALBEZO_FanSensor(String name, SensorType sensorType,
                DetailSensorType detailSensorType, bool isShutdown,
                uint ioControlCode, int sensorNumber, int sensorID)
            : base(name, sensorType, detailSensorType, isShutdown,
            ioControlCode, sensorNumber, sensorID ) {

            log.OutputLog(TraceLogWS.LEVEL_Development, name + "(" + sensorType.ToString() + ") is created");
            registryUtil = RegistryUtil.GetInstace();
            rasDriver = Win32ApiAccessor.GetInstace();
            // Monitoring flag and tuning are read per sensor ID when the instance is built.
            // ObtainMonitoringSetting can refresh the flag later, but nothing shown refreshes
            // tuning.
            isMonitoringEnable = registryUtil.ObtainMonitoringSetting(sensorID);
            tuning = registryUtil.ObtainTuningValue(sensorID);

        }

        // UnitTest用のコンストラクタ　ここから //
        protected TALBEZO_FanSensor(String name, SensorType sensorType,
                        DetailSensorType detailSensorType, bool isShutdown,
                        uint ioControlCode, int sensorNumber, IRegistryUtil registry, IWin32ApiAccessor win32Api,
                        int sensorID, int tuning)
            : base(name, sensorType, detailSensorType, isShutdown,
            ioControlCode, sensorNumber, sensorID) {

            log.OutputLog(TraceLogWS.LEVEL_Development, "TemperatureSensor [" + name + "] is created");
            // These fields are static, so the injected doubles replace the accessors for every fan
            // sensor, not just this one.
            registryUtil = registry;
            rasDriver = win32Api;
            isMonitoringEnable = true;
            this.isShutdown = isShutdown;
            this.sensorID = sensorID;
            this.tuning = tuning;
        }
        // UnitTest用のコンストラクタ　ここまで //

        ~TALBEZO_FanSensor() {
            // Logs at NOTICE level while monitoring is active and at Normal level otherwise.
            if (TALBEZO_SensorConfig.IsMonitoring()) {
                log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "Destructor of " + this.Name + " is called");
            }else {
                log.OutputLog(TraceLogWS.LEVEL_Normal, "Destructor of " + this.Name + " is called");
            }
        }

        //
        // Enumerate()
        // This sensor instance enumerate function.
        //
        [ManagementEnumerator]
        public static IEnumerable<TALBEZO_FanSensor> Enumerate() {
            // Refreshes before returning, and returns the live shared list rather than a snapshot.
            UpdateInstance();
            return (fanSensorData);
        }

        //
        // GetAction()
        //
        [ManagementBind]
        public static TALBEZO_FanSensor GetAction(String name) {
            // Returns the first sensor whose name matches after a refresh, or null when nothing
            // matches or the search throws.
            try {
                UpdateInstance();
                foreach (TALBEZO_FanSensor sensor in fanSensorData) {
                    if (name == sensor.Name) {
                        return sensor;
                    }
                }
            } catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to get action of " + name);
            }
            return null;
        }

        protected static void CreateInstance(String name, DetailSensorType detailSensorType, bool isShutdown, uint ioControlCode, int sensorID) {
            int sensorNumber = ObtainSensorNumber(ioControlCode, IO_CONTROL_LIST);
            TALBEZO_FanSensor fanSensor = new TALBEZO_FanSensor(name, SensorType.Fan, detailSensorType, isShutdown, ioControlCode, sensorNumber, sensorID);

            fanSensorData.Add(fanSensor);
        }

        protected static void Initialize() {
            // Clearing first makes a second call rebuild the list instead of adding duplicates. If
            // any registry read fails, the list stays empty.
            fanSensorData.Clear();
            try {
                numberOfSensor = registryUtil.ObtainSensorNumber(SensorType.Fan);
                offset = registryUtil.ObtainSensorOffset(SensorType.Fan);
                waitTime = registryUtil.ObtainWaitTime();
            } catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to create fan sensor instance.");
                return;
            }

            for (int i = offset; i < numberOfSensor + offset; i++) {
                String name = registryUtil.ObtainSensorName(i);
                UInt32 ioControlCode = registryUtil.ObtainIoControlCode(i);
                // Registry entries without a known control code get no instance and no
                // InitRegistry call.
                if (ioControlCode != UNKNOWN_IO_CONTROL_CODE) {
                    registryUtil.InitRegistry(i, SensorType.Fan);
                    bool isShutdown = registryUtil.ObtainShutdownSetting(i);
                    // Fan sensors always use Undefined, so an alert-table row matches them only
                    // when its DetailType column is "Undefined".
                    DetailSensorType detailSensorType = TALBEZO_Sensor.DetailSensorType.Undefined;
                    CreateInstance(name, detailSensorType, isShutdown, ioControlCode, i);
                }
            }
        }

        /// <summary>
        /// Re-reads the flag for the existing instances without rebuilding the list;
        /// ObtainShutdownSetting below does the same for the shutdown flag.
        /// </summary>
        public static void ObtainMonitoringSetting() {
            foreach (TALBEZO_FanSensor sensor in fanSensorData) {
                sensor.isMonitoringEnable = registryUtil.ObtainMonitoringSetting(sensor.sensorID);
            }
        }

        public static void ObtainShutdownSetting() {
            foreach (TALBEZO_FanSensor sensor in fanSensorData) {
                sensor.isShutdown = registryUtil.ObtainShutdownSetting(sensor.sensorID);
            }
        }

        public static void UpdateInstance() {
            bool isStatusChange = false;
            IntPtr handleFileOfFan = Win32ApiAccessor.INVALID_HANDLE_VALUE;

            log.OutputLog(TraceLogWS.LEVEL_Development, "Fan sensor update thread starts.");

            lock (syncObject) {
                try {
                    handleFileOfFan = rasDriver.CreateHandleFile(DEVICE_FILE_NAME);
                    // The handle stays invalid, so the finally block has nothing to close.
                    if (Win32ApiAccessor.INVALID_HANDLE_VALUE == handleFileOfFan) {
                        log.OutputLog(TraceLogWS.LEVEL_Error, "INVALID_HANDLE_VALUE is returned from Fan device.", ref updateInstanceLogLimit);
                        return;
                    }

                    for (int i = 0; i < FanSensorData.Count; i++) {
                        FanSensorData[i].UpdateThreshold(handleFileOfFan);
                        FanSensorData[i].Update(handleFileOfFan);
                        if (FanSensorData[i].IsStatusChanged()) {
                            isStatusChange = true;
                        }
                    }

                    // Walks backwards so a removal only shifts entries already visited; removing
                    // index 2 of 4 leaves indexes 0 and 1 in place.
                    for (int i = FanSensorData.Count - 1; i >= 0; i--) {
                        if (!FanSensorData[i].IsImplemented) {
                            log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "SensorID:" + FanSensorData[i].sensorID.ToString() + " is removed from Monitoring target.");
                            FanSensorData.Remove(FanSensorData[i]);
                        }
                    }

                    // One wait covers all changed sensors. Each change is then confirmed with
                    // VerifyStatusChange on the same handle before an alert is sent, and sensors
                    // removed above are not alerted.
                    if (isStatusChange) {
                        WaitTime();
                        for (int i = 0; i < FanSensorData.Count; i++) {
                            if (FanSensorData[i].IsStatusChanged() && FanSensorData[i].VerifyStatusChange(handleFileOfFan)) {
                                FanSensorData[i].SendAlert();
                            }
                        }
                    }                  
                } catch (Exception e) {
                    log.OutputLog(TraceLogWS.LEVEL_Error, e.Message, ref updateInstanceLogLimit);
                } finally {
                    // Closes the handle on every path, including after an exception, and logs a
                    // close failure without rethrowing it.
                    if (handleFileOfFan != Win32ApiAccessor.INVALID_HANDLE_VALUE) {
                        try {
                            rasDriver.CloseHandleFile(handleFileOfFan);
                        } catch (Exception e) {
                            log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to close handle file of Fan sensor");
                        }
                    }
                    log.OutputLog(TraceLogWS.LEVEL_Development, "Fan sensor update is finished.");
                }
            }
        }
        
        protected static void ClearListData() {
            fanSensorData.Clear();
        }

        /// <summary>
        /// Called while syncObject is held, so every other UpdateInstance caller is blocked for the
        /// same time.
        /// </summary>
        private static void WaitTime() {
            System.Threading.Thread.Sleep(waitTime);
        }

        /// <summary>
        /// Uses the critical limit in shutdown mode and the non-critical limit otherwise. A reading
        /// equal to the limit already counts as low: with a limit of 1200, a reading of 1200 is low
        /// and 1300 is Normal. An unknown reading or limit gives Unknown.
        /// </summary>
        protected override SensorStatus ObtainCurrentStatus(SensorStatus previousStatus) {
            int compareTarget;

            if (currentReading == UNKNOWN) {
                return SensorStatus.Unknown;
            }

            if (isShutdown) {
                compareTarget = lowerThresholdCritical;
            } else {
                compareTarget = lowerThresholdNonCritical;
            }

            if (compareTarget == UNKNOWN) {
                return SensorStatus.Unknown;
            } else if (compareTarget >= currentReading) {
                if (isShutdown) {
                    return SensorStatus.LowerCritical;
                } else {
                    return SensorStatus.LowerNonCritical;
                }
            }
            return SensorStatus.Normal;
        }

        /// <summary>
        /// Returns the raw driver value times tuning, so a raw 60 with tuning 20 gives 1200. Tuning
        /// 0 yields UNKNOWN with a warning. Driver errors are rethrown, and only the IoControl and
        /// generic cases are logged here.
        /// </summary>
        protected override int ObtainCurrentReading(IntPtr handleFile) {
            try {
                if (tuning == 0) {
                    log.OutputLog(TraceLogWS.LEVEL_Warning, "Tuning value is not found. [SensorID]:" + sensorID);
                    return UNKNOWN;
                }
                RasValue rasValues = rasDriver.GetRasValues(handleFile, IoControlCode, sensorID);
                return rasValues.Current_Value * tuning;
            } catch (SensorIsNotImplementedException e) {
                throw e;
            } catch (IoControlException e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, "IoControl is error. Cannot get CurrentReaing value [SensorID]:" + sensorID);
                throw e;
            } catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Cannot get CurrentReaing value [SensorID]:" + sensorID);
                throw e;
            }
        }

        /// <summary>
        /// Updates only the limit that matches the shutdown mode, for example Limit_low 50 with
        /// tuning 20 gives 1000. Tuning 0 leaves both limits unchanged. Any failure resets them
        /// through InitThresholdValue.
        /// </summary>
        protected override void UpdateThreshold(IntPtr handleFile) {
            try {
                if (tuning == 0) {
                    return;
                }
                RasValue rasValues = rasDriver.GetRasValues(handleFile, IoControlCode, sensorID);
                if (isShutdown) {
                    lowerThresholdCritical = rasValues.Limit_low * tuning;
                } else {
                    lowerThresholdNonCritical = rasValues.Limit_low * tuning;
                }
            } catch (SensorIsNotImplementedException) {
                InitThresholdValue();
            } catch (IoControlException) {
                InitThresholdValue();
                log.OutputLog(TraceLogWS.LEVEL_Error, "IoControlException occurs. Failure to update threshold value [SensorID]:" + sensorID, ref updateThresholdLogLimit);
            } catch (Exception e) {
                InitThresholdValue();
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to update threshold value [SensorID]:" + sensorID, ref updateThresholdLogLimit);
            }
        }

        /// <summary>
        /// Returns time, sensor number and name, in the order used as the Alert's values.
        /// </summary>
        protected override Object[] CreateAlertValues(String[] alertInfo, SoftWareInfomation.LocaleID localeID) {
            Object[] AlertValue = new Object[ALERT_VALUE_NUMBER];
            AlertValue[0] = DateTime.Now;       // Time
            AlertValue[1] = this.SensorNumber;  // Number
            AlertValue[2] = this.Name;          // Name
            return AlertValue;
        }
    }
}
