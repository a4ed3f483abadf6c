using System;
using System.Collections.Generic;
using System.Management;
using System.Management.Instrumentation;
using System.Threading;

namespace TALBEZO.AS.Provider.WS
{
    /// <summary>
    /// Manage all instance of TALBEZO_Sensor class.
    /// This class has member for whole provider.
    /// </summary>
    [ManagementEntity(Singleton = true)]
    public class TALBEZO_SensorConfig
    {
        /// <summary>
        /// For DataCenter, LogLevel is defined.
        /// </summary>
        /// <remarks>
        /// DataCenter supports following 5 levels.<br></br>
        /// ERROR = 1<br></br>
        /// WARN  = 2<br></br>
        /// INFO  = 3<br></br>
        /// DEBUG = 4<br></br>
        /// TRACE = 5<br></br>
        /// </remarks>
        public enum LogLevel : uint
        {
            /// <summary>
            /// for processing is stopped due to error
            /// </summary>
            ERROR = 1,
            /// <summary>
            /// for processing is not stopped but warning comes.
            /// </summary>
            WARN = 2,
            /// <summary>
            /// for monitoring start/stop
            /// </summary>
            INFO = 3,
            /// <summary>
            /// for time of read sensor
            /// </summary>
            DEBUG = 4,
            /// <summary>
            /// for tracing program
            /// </summary>
            TRACE = 5
        };

        /// <summary>
        /// Struct for control process result.
        /// </summary>
        public struct WmiReturnCode
        {
            /// <summary>
            /// Represents success.
            /// </summary>
            public const uint SUCCESS = 0;

            /// <summary>
            /// Represents failure.
            /// </summary>
            public const uint FAILURE = UInt32.MaxValue;
        }

        /// <summary>
        /// Instnace of TALBEZO_SensorConfig. Singleton
        /// </summary>
        private static TALBEZO_SensorConfig sensorConfig;

        /// <summary>
        /// Object for lock processing.
        /// </summary>
        private static readonly object syncObject = new object();

        /// <summary>
        /// The instance of the TraceLogWS class.
        /// This instance is used when output trace log.
        /// </summary>
        private static TraceLogWS log = TraceLogWS.GetInstance();

        /// <summary>
        /// Running monitoring threads.
        /// </summary>
        private static List<Thread> monitorningThread = new List<Thread>();

        /// <summary>
        /// The instance of the RegistryUtil class. 
        /// This instance is used when manipulating registry.
        /// </summary>
        private static IRegistryUtil registryUtil = RegistryUtil.GetInstace();

        /// <summary>
        /// Sampling time of temperature sensor in second.
        /// </summary>
        public static UInt16 TemperatureSampling = TALBEZO_Sensor.DEFAULT_SAMPLING_TIME;

        /// <summary>
        /// Sampling time of not temperature sensor in second.
        /// </summary>
        public static UInt16 OtherSampling = TALBEZO_Sensor.DEFAULT_SAMPLING_TIME;

        /// <summary>
        /// Version of *this provider.
        /// </summary>
        [ManagementProbe]
        public string Version
        {
            get
            {
                try
                {
                    return SoftWareInfomation.VERSION;
                }
                catch (Exception)
                {
                    // If reading the version throws, WMI receives null instead of an error.
                    return null;
                }
            }
        }

        /// <summary>
        /// True: Monitoring is running.
        /// False: Monitoring has not started yet or has been stopped.
        /// </summary>
        [ManagementProbe]
        public UInt32 ThreadRunning { get { return Convert.ToUInt32(Monitoring.IsEnable); } }

        /// <summary>
        /// Property for sampling time of temperature in second.
        /// </summary> 
        [ManagementProbe]
        public UInt16 TemperatureInterval { get { return TemperatureSampling; } }

        /// <summary>
        /// Property for sampling time of not temperature sensor in second.
        /// </summary> 
        [ManagementProbe]
        public UInt16 OtherInterval { get { return OtherSampling; } }

        /// <summary>
        /// Private constructor.
        /// This class follow singleton pattern.
        /// </summary>
        private TALBEZO_SensorConfig() { }

        /// <summary>
        /// Protected constructor. 
        /// This constructor is used to test.
        /// This class follow singleton pattern.
        /// </summary>
        /// <param name="registry"> the instance of IRegistryUtil</param> 
        protected TALBEZO_SensorConfig(IRegistryUtil registry)
        {
            // This replaces the static registryUtil shared by all callers, so a test instance
            // changes registry access for the whole provider.
            registryUtil = registry;
        }

        /// <summary>
        /// Execute initial process of TALBEZO_SensorConfig class when the class is loaded first.
        /// Create SensorConfig instance and obtain sampling times from registry.
        /// </summary> 
        static TALBEZO_SensorConfig()
        {
            Win32ApiAccessor.GetInstace().InitDLLDirectory();

            // The static constructor creates the singleton and loads both intervals from the
            // registry before GetAction can return it.
            log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.DEBUG, "SensorConfig information initialization starts");
            CreateInstance();
            log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.DEBUG, "SensorConfig information initialization ends");
        }

        /// <summary>
        /// Destructor. Stop monitoring threads.
        /// </summary>
        ~TALBEZO_SensorConfig()
        {
            log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "TALBEZO_SensorConfig destructor is called");
            // The finalizer runs on the finalizer thread and joins each thread for up to
            // UPPER_WAIT_TIME (5000 ms); it does not take syncObject.
            QuitMonitoringThread();
        }

        /// <summary>
        /// Return SensorConfig instance.
        /// </summary>
        /// <returns>This class instance.</returns>
        [ManagementBind]
        public static TALBEZO_SensorConfig GetAction()
        {
            return sensorConfig;
        }

        /// <summary>
        /// Start thread to monitor sensor based on instance status,
        /// </summary>
        /// <returns>
        /// Not 0：Failure
        /// 0：Success
        /// </returns>
        [ManagementTask]
        public static UInt32 StartMonitoringThread()
        {
            // syncObject makes the IsEnable check and set plus the thread list update one step, so
            // two concurrent starts cannot both create threads.
            lock (syncObject)
            {
                log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "-------------------ServiceMode Restart---------------------");
                log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "Service mode setup starts");
                if (Monitoring.IsEnable)
                {
                    log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "Service mode has already started");
                    // A second start returns FAILURE (UInt32.MaxValue), not SUCCESS.
                    return UInt32.MaxValue;
                }
                // IsEnable is set before the threads start, so their loops see monitoring as on
                // from the first pass.
                Monitoring.IsEnable = true;
                monitorningThread.Clear();

                // One thread is started per sensor type that has at least one instance. Types with
                // none get no thread.
                if (TALBEZO_TemperatureSensor.NumberOfInstance > 0)
                {
                    monitorningThread.Add(StartMonitorning(TALBEZO_Sensor.SensorType.Temperature));
                }

                if (TALBEZO_FanSensor.NumberOfInstance > 0)
                {
                    monitorningThread.Add(StartMonitorning(TALBEZO_Sensor.SensorType.Fan));
                }

                if (TALBEZO_VoltageSensor.NumberOfInstance > 0)
                {
                    monitorningThread.Add(StartMonitorning(TALBEZO_Sensor.SensorType.Voltage));
                }

                if (TALBEZO_LiquidLeakageSensor.NumberOfInstance > 0)
                {
                    monitorningThread.Add(StartMonitorning(TALBEZO_Sensor.SensorType.LiquidLeak));
                }

                log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "Success to start Monitoring thread");
            }
            return TALBEZO_SensorConfig.WmiReturnCode.SUCCESS;
        }

        /// <summary>
        /// This method set isMoniroing to false for stopping monitoring.
        /// </summary>
        /// <returns>
        /// Not 0：Failure
        /// 0：Success
        /// </returns>
        [ManagementTask]
        public static UInt32 StopMonitoringThread()
        {
            lock (syncObject)
            {
                log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "Monitoring thred stop called");

                if (Monitoring.IsEnable == false)
                {
                    log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "This provider mode is already Non-Service mode");
                    return UInt32.MaxValue;
                }

                // Stop monitoring
                UInt32 result = QuitMonitoringThread();

                // This success line is written even when QuitMonitoringThread returned failure for
                // a thread that did not stop.
                log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "Success to stop Monitoring thred");

                // Change Non-Service mode
                Monitoring.IsEnable = false;

                return result;
            }
        }

        /// <summary>
        /// Set monitorin flag to registry, and sensor class, and thread.
        /// </summary>
        /// <param name="sensorID">
        /// ID of target sensor.
        /// </param>
        /// <param name="newSetting">
        /// True: Enable
        /// False: Disable
        /// </param>
        /// <returns></returns>
        [ManagementTask]
        public static UInt32 SetMonitoringSetting(int sensorID, bool newSetting)
        {
            // The registry is written first, and the sensors are reloaded from it only if that
            // write succeeds. On failure the in-memory settings stay as they were.
            if (registryUtil.SetMonitoringSetting(sensorID, newSetting))
            {
                ReloadMonitoringSetting();
                log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "Success to update monitoring setting. [sensorID]:" + sensorID);
                return TALBEZO_SensorConfig.WmiReturnCode.SUCCESS;
            }

            return UInt32.MaxValue;
        }

        /// <summary>
        /// Set shutdown action flag to registry, and sensor class, and thread.
        /// </summary>
        /// <param name="sensorID">
        /// ID of target sensor.
        /// </param>
        /// <param name="newSetting">
        /// True: Enable
        /// False: Disable
        /// </param>
        /// <returns></returns>
        [ManagementTask]
        public static UInt32 SetShutdownSetting(int sensorID, bool newSetting)
        {
            if (registryUtil.SetShutdownSetting(sensorID, newSetting))
            {
                // Only fan and voltage sensors reload the shutdown setting, so it has no effect
                // here on temperature or liquid leakage.
                ReloadShutdownSetting();
                log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, "Success to update shutdown setting. sensorID:" + sensorID);
                return TALBEZO_SensorConfig.WmiReturnCode.SUCCESS;
            }

            return UInt32.MaxValue;
        }

        /// <summary>
        /// This method set sampling time of temperature sensors.
        /// </summary>
        /// <param name="newInterval">
        /// New sampling time
        /// </param>
        [ManagementTask]
        public static UInt32 SetTemperatureInterval(UInt16 newInterval)
        {
            // The static interval is read back from the registry after writing, not set from
            // newInterval, so the stored value is what gets used.
            if (registryUtil.SetInterval(newInterval, TALBEZO_Sensor.SensorType.Temperature))
            {
                ObtainTemperatureSamplingTime();
                return TALBEZO_SensorConfig.WmiReturnCode.SUCCESS;
            }

            return UInt32.MaxValue;
        }

        /// <summary>
        /// This method set sampling time of sensors, not include temperature.
        /// </summary>
        /// <param name="newInterval">
        /// New sampling time
        /// </param>
        [ManagementTask]
        public static UInt32 SetOtherInterval(UInt16 newInterval)
        {
            // SensorType.Other stands for the shared interval of every type except temperature.
            if (registryUtil.SetInterval(newInterval, TALBEZO_Sensor.SensorType.Other))
            {
                ObtainOtherSamplingTime();
                return TALBEZO_SensorConfig.WmiReturnCode.SUCCESS;
            }

            return UInt32.MaxValue;
        }

        /// <summary>
        /// Return whether provider is monitoring when method called.
        /// </summary>
        public static bool IsMonitoring() { return Monitoring.IsEnable; }

        /// <summary>
        /// This method create the instance of this class and obtain sampling times.
        /// </summary>
        private static void CreateInstance()
        {
            sensorConfig = new TALBEZO_SensorConfig();
            ObtainTemperatureSamplingTime();
            ObtainOtherSamplingTime();
        }

        /// <summary>
        /// This method update monitorin flag of instance of each sensor class and monitoring thread.
        /// Thread access registry directly then no method for registry setting.
        /// </summary>
        private static void ReloadMonitoringSetting()
        {
            // Each sensor class rereads its own monitoring flag from the registry.
            TALBEZO_TemperatureSensor.ObtainMonitoringSetting();
            TALBEZO_FanSensor.ObtainMonitoringSetting();
            TALBEZO_VoltageSensor.ObtainMonitoringSetting();
            TALBEZO_LiquidLeakageSensor.ObtainMonitoringSetting();
        }

        /// <summary>
        /// This method update shutdown action flag of instance of each sensor class and monitoring thread.
        /// Thread access registry directly then no method for registry setting.
        /// </summary>
        private static void ReloadShutdownSetting()
        {
            TALBEZO_FanSensor.ObtainShutdownSetting();
            TALBEZO_VoltageSensor.ObtainShutdownSetting();
        }

        /// <summary>
        /// Obtain temperature sampling time.
        /// </summary>
        private static void ObtainTemperatureSamplingTime()
        {
            TemperatureSampling = registryUtil.ObtainSamplingTime(TALBEZO_Sensor.SensorType.Temperature);
        }

        /// <summary>
        /// Obtain not temperature sampling time.
        /// </summary>
        private static void ObtainOtherSamplingTime()
        {
            OtherSampling = registryUtil.ObtainSamplingTime(TALBEZO_Sensor.SensorType.Other);
        }

        private static Thread StartMonitorning(TALBEZO_Sensor.SensorType sensorType)
        {
            Monitoring monitoring;

            log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.DEBUG, "Create Monitoring thread of " + sensorType + " sensor");
            monitoring = new Monitoring(sensorType);
            Thread thread = new Thread(new ThreadStart(monitoring.MonitorSensorStatus));
            // The name is set only after Start, so the thread may begin running before it has its
            // name.
            thread.Start();
            thread.Name = sensorType.ToString();
            log.OutputLog((uint)SoftWareInfomation.LogLevel.INFO, thread.Name + Message.MESSAGE_MONITORNING_START);

            return thread;
        }

        private static UInt32 QuitMonitoringThread()
        {
            UInt32 result = WmiReturnCode.SUCCESS;
            foreach (Thread thread in monitorningThread)
            {
                // Interrupt wakes a thread blocked in Sleep or Join. A thread that is busy at that
                // moment gets the interrupt at its next blocking call.
                thread.Interrupt();
                // Each thread gets up to UPPER_WAIT_TIME (5000 ms). With four threads a stop can
                // take up to 20 s, and any one timeout makes the whole result a failure.
                if (!thread.Join(TALBEZO_Sensor.UPPER_WAIT_TIME))
                {
                    log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.ERROR, "Can not stop " + thread.Name + " monitoring thread");
                    result = UInt32.MaxValue;
                }
            }

            return result;
        }
    }
}
