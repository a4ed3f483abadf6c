/*
 * Polls one kind of sensor on a loop. Each instance is bound to a sensor type when it is built.
 * MonitorSensorStatus then sleeps for that type's sampling interval and asks the matching sensor
 * class to refresh, over and over. The loop ends only when its thread is interrupted, which
 * arrives as ThreadInterruptedException from the sleep; any other failure in a cycle is swallowed
 * so polling goes on.
 */
using System;
using System.Threading;

namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// This class is thread executor
    /// </summary>
    public class Monitoring {

        private static TraceLogWS log = TraceLogWS.GetInstance();
        private static IRegistryUtil registryUtil = RegistryUtil.GetInstace();
        private TALBEZO_Sensor.SensorType monitoringSensorType;
        /// <summary>
        /// Static, so one value is shared by every Monitoring instance rather than kept per sensor
        /// type.
        /// </summary>
        private static bool isEnable = false;

        //Flag of Monitoring process
        public static bool IsEnable {
            get => isEnable;
            set => isEnable = value;
        }

        /// <summary>
        /// constructor of class
        /// </summary>
        /// <param name = "sensorType"> Monitoring sensor type </param>
        public Monitoring(TALBEZO_Sensor.SensorType sensorType) {
            monitoringSensorType = sensorType;
        }

        /// <summary>
        /// Method of monitoring sensor information
        /// </summary>

        public void MonitorSensorStatus() {
            try {
                // UpdateSensorData lets only ThreadInterruptedException escape, so the catch below
                // is the only way out of this loop.
                while (true) {
                    UpdateSensorData();
                 }
            }
            catch (ThreadInterruptedException) {
                log.OutputLog((uint)TALBEZO_SensorConfig.LogLevel.INFO, monitoringSensorType.ToString() + " monitorning stops");
            }
        }

        /// <summary>
        /// Method of update Sensor Data
        /// </summary>
        private void UpdateSensorData() {
            try {
                //Sleeping
                WaitSamplingTime();

                // A type with no case here, such as Unknown, makes each cycle do nothing but
                // sleep.
                switch (monitoringSensorType) {
                    case TALBEZO_Sensor.SensorType.Temperature:
                        TALBEZO_TemperatureSensor.UpdateInstance();
                        break;
                    case TALBEZO_Sensor.SensorType.Fan:
                        TALBEZO_FanSensor.UpdateInstance();
                        break;
                    case TALBEZO_Sensor.SensorType.Voltage:
                        TALBEZO_VoltageSensor.UpdateInstance();
                        break;
                    case TALBEZO_Sensor.SensorType.LiquidLeak:
                        TALBEZO_LiquidLeakageSensor.UpdateInstance();
                        break;
                }
            }
            catch (ThreadInterruptedException e) {
                // Rethrown so the loop in MonitorSensorStatus can stop; otherwise the general
                // catch below would absorb it and polling would never end.
                throw e;
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Method of wait Sampling time
        /// </summary>
        private void WaitSamplingTime() {
            ushort samplingTime;
            if (monitoringSensorType == TALBEZO_Sensor.SensorType.Temperature) {
                samplingTime = TALBEZO_SensorConfig.TemperatureSampling;
            }
            else {
                samplingTime = TALBEZO_SensorConfig.OtherSampling;
            }

            // Sampling values are in seconds, so 60 becomes 60000 ms; the product fits in an int
            // because a ushort is at most 65535.
            System.Threading.Thread.Sleep(samplingTime * 1000);
        }
    }
}
