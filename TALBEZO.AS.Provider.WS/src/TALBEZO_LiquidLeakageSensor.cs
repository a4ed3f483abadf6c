/*
 * Publishes liquid-leak sensors through WMI and raises alerts when a leak state changes and
 * persists. Class initialization reads the sensor count, ID offset and wait time from the registry
 * and fills one static list, then takes a first reading. Every WMI enumerate or bind call runs
 * UpdateInstance under a lock, which opens the driver handle, updates each sensor, drops sensors
 * that report as not implemented, then waits, re-verifies changed sensors and sends their alerts.
 * The list, the registry and driver accessors and the wait time are static and shared by every
 * instance.
 */
using System;
using System.Management.Instrumentation;
using System.Collections.Generic;
using TALBEZO.AS.Common;
using TALBEZO.AS.Common.Alert;

namespace TALBEZO.AS.Provider.WS {

    /// <summary>
    /// WMI-published liquid-leak sensor. It is always treated as a shutdown sensor and has no
    /// thresholds. Instances are refreshed from the ESMWATER driver on each query.
    /// </summary>
    [ManagementEntity]
    public class TALBEZO_LiquidLeakageSensor : TALBEZO_Sensor {
        /// <summary>
        /// The accepted control codes for leak sensors; CreateInstance passes this list to
        /// ObtainSensorNumber together with a sensor's own code to get its sensor number.
        /// </summary>
        public static readonly uint[] IO_CONTROL_LIST = {
            0x810D3FC0u,
            0x810D3FC4u
        };

        /// <summary>
        /// Device path opened afresh on each UpdateInstance call and closed in its finally block,
        /// so no handle is kept between queries.
        /// </summary>
        private static readonly String DEVICE_FILE_NAME = "\\\\.\\ESMWATER";
        /// <summary>
        /// Length of the insert array built by CreateAlertValues, which fills exactly three
        /// entries.
        /// </summary>
        private static readonly int ALERT_VALUE_NUMBER = 3;
        /// <summary>
        /// Static and shared, and every constructor reassigns both accessors, so creating a test
        /// instance swaps the registry and driver objects used by the whole class.
        /// </summary>
        private static IRegistryUtil registryUtil;
        private static IWin32ApiAccessor rasDriver;

        /// <summary>
        /// Set by Initialize; sensor IDs run from offset to offset + numberOfSensor - 1, so offset
        /// 5 with 2 sensors gives IDs 5 and 6.
        /// </summary>
        private static int numberOfSensor;
        private static int offset;
        /// <summary>
        /// Guards the list and the driver handle in UpdateInstance, so concurrent WMI queries run
        /// one update at a time.
        /// </summary>
        private static readonly object syncObject = new object();

        /// <summary>
        /// Enumerate returns this same list object, and the public property exposes it, so callers
        /// see later additions and removals.
        /// </summary>
        private static List<TALBEZO_LiquidLeakageSensor> liquidLeakageSensorData = new List<TALBEZO_LiquidLeakageSensor>();
        public static List<TALBEZO_LiquidLeakageSensor> LiquidLeakageSensorData {
            get { return liquidLeakageSensorData; }
        }

        public static int NumberOfInstance {
            get { return liquidLeakageSensorData.Count; }
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so the logger is ready
        /// when initialization starts logging.
        /// </summary>
        private static TraceLogWS log = TraceLogWS.GetInstance();
        /// <summary>
        /// Stays at the default if the registry read throws before it; it is read before the
        /// UNKNOWN check, so an aborted Initialize can still change it.
        /// </summary>
        private static int waitTime = TALBEZO_Sensor.DEFAULT_WAIT_TIME;
        /// <summary>
        /// Shared across all update calls and passed by reference with the handle and update error
        /// logs.
        /// </summary>
        private static LogLimit updateInstanceLogLimit = new LogLimit(SoftWareInfomation.LOG_LIMIT_UPDATE_INSTANCE);

        /// <summary>
        /// Initialization happens on first use of the class and takes a first reading, so the
        /// status compared with the next query is already set.
        /// </summary>
        static TALBEZO_LiquidLeakageSensor() {
            // The accessors must be set before Initialize, which reads the registry through them.
            registryUtil = RegistryUtil.GetInstace();
            rasDriver = Win32ApiAccessor.GetInstace();
            log.OutputLog(TraceLogWS.LEVEL_Normal, "LiquidLeakage sensor information initialization starts");
            Initialize();
            // Must follow Initialize, because UpdateInstance only walks the sensors already in the
            // list.
            UpdateInstance();
            log.OutputLog(TraceLogWS.LEVEL_Normal, "LiquidLeakage sensor information initialization ends");
        }

        public TALBEZO_LiquidLeakageSensor(String name, SensorType sensorType,
                DetailSensorType detailSensorType, bool isShutdown, uint ioControlCode, int sensorNumber, int sensorID)
            : base(name, sensorType, detailSensorType, isShutdown,
            ioControlCode, sensorNumber, sensorID) {

            log.OutputLog(TraceLogWS.LEVEL_Development, name + "(" + sensorType.ToString() + ") is created");
            registryUtil = RegistryUtil.GetInstace();
            rasDriver = Win32ApiAccessor.GetInstace();
            // Monitoring is read per sensor ID at creation; ObtainMonitoringSetting re-reads it
            // later for every listed sensor.
            isMonitoringEnable = registryUtil.ObtainMonitoringSetting(sensorID);
        }

        // unit Test用
        public TALBEZO_LiquidLeakageSensor(String name,uint ioControlCode,int sensorNumber,int sensorID
            ,IRegistryUtil registryUtils, IWin32ApiAccessor rasDrivers):base(name,SensorType.LiquidLeak,DetailSensorType.Undefined,true,
            ioControlCode,sensorNumber,sensorID){
            // Skips the registry: type is fixed to LiquidLeak with Undefined detail and shutdown,
            // and monitoring is forced on.
            registryUtil=registryUtils;
            rasDriver = rasDrivers;
            isMonitoringEnable = true;
            this.sensorID = sensorID;
        }

        ~TALBEZO_LiquidLeakageSensor() {
            // The log level depends only on whether monitoring is active when the finalizer runs.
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
        public static IEnumerable<TALBEZO_LiquidLeakageSensor> Enumerate() {
            // Refreshes readings and alerts before returning, so each enumeration costs a device
            // pass and possibly the wait.
            UpdateInstance();
            return (liquidLeakageSensorData);
        }

        //
        // GetAction()
        //
        [ManagementBind]
        public static TALBEZO_LiquidLeakageSensor GetAction(String name) {
            try {
                UpdateInstance();
                foreach (TALBEZO_LiquidLeakageSensor sensor in liquidLeakageSensorData) {
                    // Exact, case-sensitive string comparison; null is returned when no sensor
                    // matches or the lookup throws.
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
            // The constructor is given true whatever isShutdown value was passed in.
            TALBEZO_LiquidLeakageSensor liquidLeakageSensor = new TALBEZO_LiquidLeakageSensor(name, SensorType.LiquidLeak, detailSensorType, true, ioControlCode, sensorNumber, sensorID);

            liquidLeakageSensorData.Add(liquidLeakageSensor);
        }

        /// <summary>
        /// Unlike the fan class, this aborts when the registry reports an unknown count or offset,
        /// and leaves the list empty.
        /// </summary>
        protected static void Initialize() {
            liquidLeakageSensorData.Clear();
            try {
                numberOfSensor = registryUtil.ObtainSensorNumber(SensorType.LiquidLeak);
                offset = registryUtil.ObtainSensorOffset(SensorType.LiquidLeak);
                waitTime = registryUtil.ObtainWaitTime();
                // The check runs after all three reads, so an UNKNOWN count or offset still leaves
                // the new wait time in place.
                if (numberOfSensor == UNKNOWN || offset == UNKNOWN) {
                    log.OutputLog(TraceLogWS.LEVEL_Error, " Basic information of LiquidLeakage sensor is nothing");
                    return;
                }
            } catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to create LiquidLeakage sensor instance");
                return;
            }

            for (int i = offset; i < numberOfSensor + offset; i++) {
                String name = registryUtil.ObtainSensorName(i);
                UInt32 ioControlCode = registryUtil.ObtainIoControlCode(i);
                // Entries without a known control code are skipped and create no instance, so the
                // list can be shorter than numberOfSensor.
                if (ioControlCode != UNKNOWN_IO_CONTROL_CODE) {
                    // Runs for each kept entry before the constructor reads that sensor's
                    // monitoring setting.
                    registryUtil.InitRegistry(i, SensorType.LiquidLeak);
                    // Leak sensors never read a shutdown setting from the registry, so alert rows
                    // are matched with the Shutdown response.
                    bool isShutdown = true;
                    DetailSensorType detailSensorType = TALBEZO_Sensor.DetailSensorType.Undefined;
                    CreateInstance(name, detailSensorType, isShutdown, ioControlCode, i);
                }
            }
        }

        public static void ObtainMonitoringSetting() {
            foreach (TALBEZO_LiquidLeakageSensor sensor in liquidLeakageSensorData) {
                sensor.isMonitoringEnable = registryUtil.ObtainMonitoringSetting(sensor.sensorID);
            }
        }

        /// <summary>
        /// The registry is not read here, so the shutdown flag stays forced to true.
        /// </summary>
        public static void ObtainShutdownSetting() {
            foreach (TALBEZO_LiquidLeakageSensor sensor in liquidLeakageSensorData) {
                sensor.isShutdown = true;
            }
        }

        public static void UpdateInstance() {
            bool isStatusChange = false;
            IntPtr handleFileOfLiquidLeakage = Win32ApiAccessor.INVALID_HANDLE_VALUE;

            log.OutputLog(TraceLogWS.LEVEL_Development, "Liquid leakage sensor update starts.");

            lock (syncObject) {
                try {
                    handleFileOfLiquidLeakage = rasDriver.CreateHandleFile(DEVICE_FILE_NAME);
                    // On an invalid handle nothing is updated, so every sensor keeps its previous
                    // reading and status.
                    if (Win32ApiAccessor.INVALID_HANDLE_VALUE == handleFileOfLiquidLeakage) {
                        log.OutputLog(TraceLogWS.LEVEL_Error, "INVALID_HANDLE_VALUE is returned from Water device.", ref updateInstanceLogLimit);
                        return;
                    }

                    // No threshold refresh is needed here, since UpdateThreshold only resets the
                    // thresholds.
                    for (int i = 0; i < LiquidLeakageSensorData.Count; i++) {
                        LiquidLeakageSensorData[i].Update(handleFileOfLiquidLeakage);
                        // One changed sensor is enough to make the whole pass wait and re-verify.
                        if (LiquidLeakageSensorData[i].IsStatusChanged()) {
                            isStatusChange = true;
                        }
                    }

                    // Walks backwards so that Remove does not shift the indexes still to be
                    // visited.
                    for (int i = LiquidLeakageSensorData.Count - 1; i >= 0; i--) {
                        // A removed sensor is not added back by this method; only Initialize
                        // rebuilds the list.
                        if (!LiquidLeakageSensorData[i].IsImplemented) {
                            log.OutputLog(Biz.TraceLog.LogLevel.NOTICE, "SensorID:" + liquidLeakageSensorData[i].sensorID.ToString() + " is removed from Monitoring target.");
                            LiquidLeakageSensorData.Remove(liquidLeakageSensorData[i]);
                        }
                    }

                    if (isStatusChange) {
                        // An alert is sent only if the changed status still holds after the wait
                        // and a second reading.
                        WaitTime();
                        for (int i = 0; i < LiquidLeakageSensorData.Count; i++) {                          
                            // Runs over the list after removals, so sensors dropped above get no
                            // alert.
                            if (LiquidLeakageSensorData[i].IsStatusChanged() && LiquidLeakageSensorData[i].VerifyStatusChange(handleFileOfLiquidLeakage)) {
                                LiquidLeakageSensorData[i].SendAlert();
                            }
                        }
                    }
                    
                } catch (Exception e) {
                    // An exception from any one sensor ends the rest of the pass for the sensors
                    // after it.
                    log.OutputLog(TraceLogWS.LEVEL_Error, e.Message, ref updateInstanceLogLimit);
                } finally {
                    // After the early return the handle is still INVALID_HANDLE_VALUE, so nothing
                    // is closed there.
                    if (handleFileOfLiquidLeakage != Win32ApiAccessor.INVALID_HANDLE_VALUE) {
                        try {
                            rasDriver.CloseHandleFile(handleFileOfLiquidLeakage);
                        } catch (Exception e) {
                            log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to close handle file of LiquidLeakage sensor");
                        }
                    }
                    log.OutputLog(TraceLogWS.LEVEL_Development, "Liquid leakage sensor update is finished.");
                }
            }
        }

        protected static void ClearListData() {
            liquidLeakageSensorData.Clear();
        }

        /// <summary>
        /// The driver reports 0 for no leak and 1 for a leak. Any other value is Unknown.
        /// </summary>
        protected override SensorStatus ObtainCurrentStatus(SensorStatus previousStatus) {
            // previousStatus is not used, so the status depends only on the latest reading.
            if (currentReading == 0)
                return SensorStatus.Normal;

            // A leak is reported as UpperCritical, so alert-table rows for this sensor need that
            // name in their CurrentStatus column to match.
            if (currentReading == 1)
                return SensorStatus.UpperCritical;

            return SensorStatus.Unknown;
        }

        protected override int ObtainCurrentReading(IntPtr handleFile) {
            try {
                // The driver value is used unscaled, unlike the fan reading, so 0 and 1 reach
                // ObtainCurrentStatus directly.
                return rasDriver.GetCurrentReading(handleFile, ioControlCode, sensorID);
            } catch (SensorIsNotImplementedException e) {
                // Exceptions are passed on to the caller without logging here.
                throw e;
            } catch (Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// The order Time, Number, Name must match the positional insert values the alert text
        /// expects.
        /// </summary>
        protected override Object[] CreateAlertValues(String[] alertInfo, SoftWareInfomation.LocaleID localeID) {
            Object[] AlertValue = new Object[ALERT_VALUE_NUMBER];
            AlertValue[0] = DateTime.Now;       // Time
            AlertValue[1] = this.sensorNumber;  // Number
            AlertValue[2] = this.Name;          // Name
            return AlertValue;
        }

        /// <summary>
        /// This sensor has no thresholds, so they are always kept at their initial values.
        /// </summary>
        protected override void UpdateThreshold(IntPtr handleFile) {
            InitThresholdValue();
        }

        private static void WaitTime() {
            // Thread.Sleep takes milliseconds, so waitTime is the pause in milliseconds, taken
            // while the update lock is held.
            System.Threading.Thread.Sleep(waitTime);
        }
    }
}
