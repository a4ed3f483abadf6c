using System;
using System.Management;
using System.Management.Instrumentation;

namespace TALBEZO.AS.Provider.WS
{
    /// <summary>
    /// Represents a sensor on this host.
    /// </summary>
    [ManagementEntity]
    public abstract class TALBEZO_Sensor
    {
        /// <summary>
        /// The instance of the TraceLogWS class. 
        /// This instance is used when output trace log.
        /// </summary>
        private static TraceLogWS log = TraceLogWS.GetInstance();

        /// <summary>
        /// Initial value of IO control code.
        /// </summary>
        public static readonly uint UNKNOWN_IO_CONTROL_CODE = 0;

        /// <summary>
        /// Initial value of sensor information
        /// </summary>
        public static readonly int UNKNOWN = Int32.MinValue;

        /// <summary>
        /// Invalid sensor information.
        /// This value is notified to external program when it obtains invalid value and access it. 
        ///  </summary>
        public static readonly int INVALID_VALUE = -1;

        /// <summary>
        /// Default sampling time of temperature and other sensor in second.
        /// </summary>
        public static readonly ushort DEFAULT_SAMPLING_TIME = 60;

        /// <summary>
        /// Length of time the monitoring thread sleeps.
        /// </summary>
        /// <remarks>
        /// (millisecond)
        /// </remarks>
        public static readonly int DEFAULT_WAIT_TIME = 2000;

        /// <summary>
        /// Upper limit of waiting time.
        /// </summary>
        /// <remarks>
        /// (millisecond)
        /// </remarks>
        public static readonly int UPPER_WAIT_TIME = 5000;

        /// <summary>
        /// Enumeration of error status
        /// </summary>
        public enum SensorStatus
        {
            /// <summary>
            /// Value is out of Lower-Critical range
            /// </summary>
            LowerCritical = -2,
            /// <summary>
            /// Value is out of Lower-Non-Critical range
            /// </summary>
            LowerNonCritical = -1,
            /// <summary>
            /// Normal (not correspondingly to any of these scenarios)
            /// </summary>
            Normal = 0,
            /// <summary>
            /// Value is out of Upper-Non-Critical range
            /// </summary>
            UpperNonCritical = 1,
            /// <summary>
            /// Value is out of Upper-Critical range
            /// </summary>
            UpperCritical = 2,
            /// <summary>
            /// Sensor status Unknown
            /// </summary>
            Unknown = Int32.MinValue
        }

        /// <summary>
        /// Enumeration for sensor type.
        /// </summary>
        public enum SensorType
        {
            /// <summary>
            /// temperature type
            /// </summary>
            Temperature,
            /// <summary>
            /// voltage type
            /// </summary>
            Voltage,
            /// <summary>
            /// fan type
            /// </summary>
            Fan,
            /// <summary>
            /// door type
            /// </summary>
            Door,
            /// <summary>
            /// fan divisor type
            /// </summary>
            FanDivisor,
            /// <summary>
            /// liquid leakage
            /// </summary>
            LiquidLeak,
            /// <summary>
            /// other type
            /// </summary>
            Other = 20,
            /// <summary>
            /// unknown type
            /// </summary>
            Unknown = Int32.MinValue
        };

        /// <summary>
        /// Enumeration of action, whether to shutdown the host or not 
        /// </summary>
        public enum ErrorResponse
        {
            /// <summary>
            /// Shutdown the host 
            /// </summary>
            Shutdown,
            /// <summary>
            /// Not shutdown the host
            /// </summary>
            NonShutdown,
            /// <summary>
            /// Invalid value. That it wasn't set.
            /// </summary>
            Undefined = Int32.MinValue
        };

        /// <summary>
        /// Enumeration of sensor type included detail information.
        /// </summary>
        public enum DetailSensorType
        {
            /// <summary>
            /// Non PECI temperature
            /// </summary>
            NonPECI,
            /// <summary>
            /// PECI temperature
            /// </summary>
            PECI,
            /// <summary>
            /// System temperature (the non PECI sensor)
            /// </summary>
            SYSTEM = NonPECI,
            /// <summary>
            /// Not defined
            /// </summary>
            Undefined = 10,
            /// <summary>
            /// Unknown value
            /// </summary>
            Unknown = Int32.MinValue
        };

        /// <summary>
        /// The instance of the RegistryUtil class. 
        /// This instance is used when manipulating registry.
        /// </summary>
        private static IRegistryUtil registryUtil = RegistryUtil.GetInstace();

        /// <summary>
        /// Name of the this instance.
        /// </summary>
        protected readonly string name;

        /// <summary>
        /// IO control code of the sensor.
        /// </summary>
        protected readonly uint ioControlCode = UNKNOWN_IO_CONTROL_CODE;

        /// <summary>
        /// Type of sensor.
        /// </summary>
        protected readonly SensorType sensorType;

        /// <summary>
        /// Number of sensor of concrete sensor types.
        /// This number is used as argument for ioctl.
        /// </summary>
        protected readonly int sensorNumber = UNKNOWN;

        /// <summary>
        /// Concrete sensor type. Refer to DetailSensorType enum
        /// </summary>
        protected readonly DetailSensorType detailSensorType;

        /// <summary>
        /// Enable monitoring of the target sensor.
        /// </summary>
        protected bool isMonitoringEnable = true;

        /// <summary>
        /// Enable the shutdown action
        /// </summary>
        protected bool isShutdown = true;

        /// <summary>
        /// Shutdown setting of previous monitoring.
        /// </summary>
        protected bool lastShutdownSetting = true;

        /// <summary>
        /// True if the target sensor is implemented.
        /// </summary>
        protected bool isImplemented = true;

        /// <summary>
        /// Current status of the target sensor.
        /// </summary>
        protected SensorStatus currentStatus = SensorStatus.Unknown;

        /// <summary>
        /// Last status of the target sensor.
        /// </summary>
        protected SensorStatus lastStatus = SensorStatus.Unknown;

        /// <summary>
        /// Current value of the target sensor.
        /// </summary>
        protected int currentReading = UNKNOWN;

        /// <summary>
        /// Old value of the target sensor.
        /// </summary>
        protected int lastValue = UNKNOWN;

        /// <summary>
        /// Lower threshold value of critical.
        /// </summary>
        protected int lowerThresholdCritical = UNKNOWN;

        /// <summary>
        /// Critical status recover value at lower threshold.
        /// </summary>
        protected int lowerThresholdCriticalRecover = UNKNOWN;

        /// <summary>
        /// Lower threshold value of non-critical.
        /// </summary>
        protected int lowerThresholdNonCritical = UNKNOWN;

        /// <summary>
        /// Non-Critical status recover value at lower threshold.
        /// </summary>
        protected int lowerThresholdNonCriticalRecover = UNKNOWN;

        /// <summary>
        /// Upper threshold value of critical.
        /// </summary>
        protected int upperThresholdCritical = UNKNOWN;

        /// <summary>
        /// Critical status recover value at upper threshold.
        /// </summary>
        protected int upperThresholdCriticalRecover = UNKNOWN;

        /// <summary>
        /// Upper threshold value of non-critical.
        /// </summary>
        protected int upperThresholdNonCritical = UNKNOWN;

        /// <summary>
        /// Non-Critical status recover value at upper threshold.
        /// </summary>
        protected int upperThresholdNonCriticalRecover = UNKNOWN;

        /// <summary>
        /// ID for sensor detail information.
        /// </summary>
        protected int sensorID = UNKNOWN;

        /// <summary>
        /// Each LogLimit instance throttles repeats of its own message, so update failures and
        /// alert failures are limited separately.
        /// </summary>
        private LogLimit updateLogLimit = new LogLimit(SoftWareInfomation.LOG_LIMIT_UPDATE);
        private LogLimit sendAlertLogLimit = new LogLimit(SoftWareInfomation.LOG_LIMIT_SEND_ALERT);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"> the instance name</param>
        /// <param name="sensorType"> the enum value of the sensor type</param>
        /// <param name="detailSensorType"> the enum value of the detail sensor type</param>
        /// <param name="isShutdown"> the shutdown setting</param>
        /// <param name="ioControlCode"> the ioctl code of the sensor</param>
        /// <param name="sensorNumber"> the number of the sensor</param>
        /// <param name="sensorID"> ID for sensor detail information. </param>
        public TALBEZO_Sensor(string name, SensorType sensorType, DetailSensorType detailSensorType, bool isShutdown,
            uint ioControlCode, int sensorNumber, int sensorID)
        {
            Win32ApiAccessor.GetInstace().InitDLLDirectory();

            // The constructor sets both statuses to Normal, not Unknown, so the first status
            // change is measured from Normal.
            this.name = name;
            this.ioControlCode = ioControlCode;
            this.sensorType = sensorType;
            this.sensorNumber = sensorNumber;
            this.detailSensorType = detailSensorType;
            this.currentStatus = SensorStatus.Normal;
            this.lastStatus = SensorStatus.Normal;

            this.sensorID = sensorID;
            this.isShutdown = isShutdown;
        }

        /// <summary>
        /// Unique name of the TALBEZO_Sensor.
        /// </summary>
        [ManagementKey]
        public string Name { get { return name; } }

        /// <summary>
        /// Raw value of target sensor
        /// </summary>
        [ManagementProbe]
        public int CurrentReading
        {
            // Temperature sensors report the raw value even when it is still UNKNOWN
            // (Int32.MinValue); every other type maps UNKNOWN to INVALID_VALUE (-1).
            get
            {
                if (sensorType != SensorType.Temperature && currentReading == UNKNOWN)
                {
                    return TALBEZO_Sensor.INVALID_VALUE;
                }

                // A liquid leakage sensor always reports INVALID_VALUE here, whatever it has read;
                // its state is exposed only through Status.
                if (sensorType == SensorType.LiquidLeak)
                {
                    return TALBEZO_Sensor.INVALID_VALUE;
                }

                return currentReading;
            }
        }

        /// <summary>
        /// Status of the TALBEZO_Sensor.
        /// </summary>
        [ManagementProbe]
        public string Status
        {
            get
            {
                int value;

                try
                {
                    // The absolute value folds lower and upper states together, so LowerCritical
                    // (-2) reads as "Critical" and LowerNonCritical (-1) as "Non-Critical".
                    // Unknown is Int32.MinValue, and Math.Abs throws OverflowException on it,
                    // which the catch turns into "Unknown".
                    value = Math.Abs((int)this.currentStatus);
                }
                catch
                {
                    return "Unknown";
                }

                // After Math.Abs only 0, 1 and 2 are possible, so only the upper cases are needed.
                switch (value)
                {
                    case (int)SensorStatus.UpperCritical:
                        return "Critical";
                    case (int)SensorStatus.UpperNonCritical:
                        return "Non-Critical";
                    case (int)SensorStatus.Normal:
                        return "OK";
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// True if this TALBEZO_Sensor is monitored.
        /// </summary>
        [ManagementProbe]
        public bool Monitoring { get { return isMonitoringEnable; } }

        #region Threshold managed property
        /// <summary>
        /// Lower threshold value of critical.
        /// </summary>
        [ManagementProbe]
        public int LowerThresholdCritical { get { return ReturnThreshold(this.lowerThresholdCritical); } }

        /// <summary>
        /// Critical status recover value at lower threshold.
        /// </summary>
        [ManagementProbe]
        public int LowerThresholdCriticalRecover { get { return ReturnThreshold(this.lowerThresholdCriticalRecover); } }

        /// <summary>
        /// Lower threshold value of non-critical.
        /// </summary>
        [ManagementProbe]
        public int LowerThresholdNonCritical { get { return ReturnThreshold(this.lowerThresholdNonCritical); } }

        /// <summary>
        /// Non-Critical status recover value at lower threshold.
        /// </summary>
        [ManagementProbe]
        public int LowerThresholdNonCriticalRecover { get { return ReturnThreshold(this.lowerThresholdNonCriticalRecover); } }

        /// <summary>
        /// Upper threshold value of critical.
        /// </summary>
        [ManagementProbe]
        public int UpperThresholdCritical { get { return ReturnThreshold(this.upperThresholdCritical); } }

        /// <summary>
        /// Critical status recover value at upper threshold.
        /// </summary>
        [ManagementProbe]
        public int UpperThresholdCriticalRecover { get { return ReturnThreshold(this.upperThresholdCriticalRecover); } }

        /// <summary>
        /// Upper threshold value of non-critical.
        /// </summary>
        [ManagementProbe]
        public int UpperThresholdNonCritical { get { return ReturnThreshold(this.upperThresholdNonCritical); } }

        /// <summary>
        /// Non-Critical status recover value at upper threshold.
        /// </summary>
        [ManagementProbe]
        public int UpperThresholdNonCriticalRecover { get { return ReturnThreshold(this.upperThresholdNonCriticalRecover); } }

        #endregion

        /// <summary>
        /// ID for sensor detail information.
        /// </summary>
        [ManagementProbe]
        public int SensorID { get { return sensorID; } }

        /// <summary>
        /// Shutdown setting of the target sensor.
        /// </summary>
        [ManagementProbe]
        public bool Shutdown { get { return isShutdown; } }

        /// <summary>
        /// Property for ioControlCode.
        /// </summary>
        public uint IoControlCode { get { return ioControlCode; } }

        /// <summary>
        /// Property for sensorNumber.
        /// </summary>
        public int SensorNumber { get { return sensorNumber; } }

        /// <summary>
        /// Property for sensor type.
        /// </summary>
        public SensorType Type { get { return sensorType; } }

        /// <summary>
        /// Property for detail sensor type.
        /// </summary>
        public DetailSensorType DetailType { get { return detailSensorType; } }

        /// <summary>
        /// Property for current status.
        /// </summary>
        public SensorStatus CurrentStatus { get { return currentStatus; } }

        /// <summary>
        /// Property for last status.
        /// </summary>
        public SensorStatus LastStatus { get { return lastStatus; } }

        /// <summary>
        /// Property for isShutdown.
        /// </summary>
        public bool IsShutdown
        {
            get { return isShutdown; }
            set { isShutdown = value; }
        }

        /// <summary>
        /// True: Implemented
        /// False: Not implemented
        /// </summary>
        public bool IsImplemented
        {
            get { return isImplemented; }
            set { isImplemented = value; }
        }

        /// <summary>
        /// Update the following information
        /// 1. Monitoring of target sensor
        /// 2. Update value of target sensor.
        /// </summary> 
        /// <returns>True if succeeded to update.</returns>
        protected bool Update(IntPtr handleFile)
        {
            //Set "Last" information
            lastStatus = currentStatus;
            // Keep the previous reading and status before anything else runs, because every path
            // below overwrites the current ones.
            lastValue = currentReading;

            // A disabled sensor is still cycled, so the last values shift, but it reports UNKNOWN
            // and no status.
            if (!isMonitoringEnable)
            {
                currentReading = TALBEZO_Sensor.UNKNOWN;
                currentStatus = SensorStatus.Unknown;
                return false;
            }

            try
            {
                // The reading must be taken before the status, because ObtainCurrentStatus works
                // from the fields this call sets. The last status is passed in so a subclass can
                // use the recover thresholds.
                currentReading = ObtainCurrentReading(handleFile);
                currentStatus = ObtainCurrentStatus(lastStatus);
                log.OutputLog((uint)SoftWareInfomation.LogLevel.TRACE, "Success to update SensorID:" + this.sensorID +
                    "(" + this.sensorType + ")");
                return true;
            }
            catch (SensorIsNotImplementedException) //Sensor doesn't have to be monitored.
            {
                //This member should be set "false" to exclude from monitoring thread.
                this.IsImplemented = false;
                // A sensor that is not implemented is marked IsImplemented = false, so the
                // monitoring threads can leave it out from now on.
                currentReading = TALBEZO_Sensor.UNKNOWN;
                currentStatus = SensorStatus.Unknown;
                log.OutputLog((uint)SoftWareInfomation.LogLevel.INFO,
                    "Failure to update value SensorID:" + this.sensorID + ". Target sensor is not implemened.");
                    return false;
            }
            catch (IoControlException)//DeviceIoControl error occurs
            {
                currentReading = TALBEZO_Sensor.UNKNOWN;
                currentStatus = SensorStatus.Unknown;
                log.OutputLog((uint)SoftWareInfomation.LogLevel.ERROR,
                    "IoControl Error occurs. Failure to update value of SensorID:" + this.sensorID);
                return false;
            }
            catch (Exception ex)//other error occurs
            {
                // Only this catch passes updateLogLimit, so a fault that keeps recurring does not
                // flood the log; IoControl errors are logged every time.
                currentReading = TALBEZO_Sensor.UNKNOWN;
                currentStatus = SensorStatus.Unknown;
                log.OutputLog((uint)SoftWareInfomation.LogLevel.ERROR,
                    ex.Message + " Failure to update SensorID:" + this.sensorID + "(" + sensorType + ")",
                    ref updateLogLimit);
                    return false;
            }
        }

        /// <summary>
        /// Verify status who has been updated
        /// 1. Update value
        /// 2. Compare current status.
        /// </summary> 
        /// <returns>True if status has been changed.</returns>
        protected bool VerifyStatusChange(IntPtr handleFile)
        {
            // Unlike Update, this method does not shift the last values. It re-reads the sensor
            // and compares against the status from the last Update.
            if (!isMonitoringEnable)
            {
                currentReading = TALBEZO_Sensor.UNKNOWN;
                currentStatus = SensorStatus.Unknown;
                return false;
            }

            try
            {
                // Keep the values this check started from, so a disagreeing re-read can be undone.
                SensorStatus hasBeenStatus = this.currentStatus;
                int hasBeenReading = this.currentReading;

                currentReading = ObtainCurrentReading(handleFile);
                currentStatus = ObtainCurrentStatus(lastStatus);

                // If the new reading matches neither the status we held nor the last one, it is
                // treated as a transient and the earlier values are put back. For example, with
                // last Normal and held UpperNonCritical, a re-read of UpperCritical reverts to
                // UpperNonCritical.
                if ((currentStatus != hasBeenStatus) && (currentStatus != lastStatus))
                {
                    currentStatus = hasBeenStatus;
                    currentReading = hasBeenReading;
                }

                // A change counts as confirmed only when the status, after any revert, still
                // differs from lastStatus.
                if (currentStatus == lastStatus)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                currentReading = TALBEZO_Sensor.UNKNOWN;
                currentStatus = SensorStatus.Unknown;
                log.OutputLog((uint)SoftWareInfomation.LogLevel.ERROR,
                    ex.Message + " Failure to Verify status change at " + this.Name + "(" + this.sensorType + ")");
                return false;
            }
        }

        /// <summary>
        /// Obtain actual threshold of the target sensor.
        /// </summary>
        /// <param name="alertTableInfo">
        /// Name of Upper/LowerThresholdCritical/NonCritical
        /// </param>
        /// <returns>
        /// Int32.MinValue  =  TALBEZO_Sensor.UNKNOWN:   Failure to obtain the threshold
        /// Else            =                        Success
        /// </returns>
        protected int GetAlertThreshold(string alertTableInfo)
        {
            // The keys must match these field names exactly, including case. Any other string
            // returns UNKNOWN.
            switch (alertTableInfo)
            {
                case "upperThresholdCritical":
                    return upperThresholdCritical;
                case "upperThresholdNonCritical":
                    return upperThresholdNonCritical;
                case "lowerThresholdCritical":
                    return lowerThresholdCritical;
                case "lowerThresholdNonCritical":
                    return lowerThresholdNonCritical;
                case "upperThresholdCriticalRecover":
                    return upperThresholdCriticalRecover;
                case "upperThresholdNonCriticalRecover":
                    return upperThresholdNonCriticalRecover;
                case "lowerThresholdCriticalRecover":
                    return lowerThresholdCriticalRecover;
                case "lowerThresholdNonCriticalRecover":
                    return lowerThresholdNonCriticalRecover;
                default:
                    return TALBEZO_Sensor.UNKNOWN;
            }
        }

        /// <summary>
        /// Obtain sensor number based on ioContlrolList.
        /// </summary>
        /// <returns>
        /// Index in the list plus one: Exist
        /// TALBEZO_Sensor.UNKNOWN: No exist
        /// </returns>
        protected static int ObtainSensorNumber(uint ioControlCode, uint[] ioControlList)
        {
            // The numbering is one-based, so index 0 in the list gives sensor number 1. The same
            // code listed twice always gets its first position.
            for (int i = 0; i < ioControlList.Length; i++)
            {
                if (ioControlCode == ioControlList[i])
                {
                    return i + 1;
                }
            }

            log.OutputLog((uint)SoftWareInfomation.LogLevel.WARN,
                "This ioControlCode is not support :0x" + ioControlCode.ToString("X"));
            return TALBEZO_Sensor.UNKNOWN;
        }

        /// <summary>
        /// Send alert when status has been cchanged 
        /// </summary>
        /// <returns>
        /// True:	Success
        /// False:	Failure
        /// </returns>
        protected bool SendAlert()
        {
            log.OutputLog((uint)SoftWareInfomation.LogLevel.INFO,
                this.Name + " status is changed :" + this.lastStatus + " -> " + this.currentStatus);

            // When monitoring is off, the change is only logged and the call still reports
            // success.
            if (!TALBEZO.AS.Provider.WS.Monitoring.IsEnable)
            {
                return true;
            }

            // No alert can be built toward Unknown, so the stepwise walk below would never reach
            // it.
            if (this.CurrentStatus == SensorStatus.Unknown)
            {
                log.OutputLog((uint)SoftWareInfomation.LogLevel.TRACE,
                    "Can not create alert information due to current status is unknown");
                return false;
            }

            try
            {
                // If the previous status is Unknown, alerts start from Normal, as after a failed
                // read.
                SensorStatus alertStartStatus = (this.LastStatus == SensorStatus.Unknown) ? SensorStatus.Normal : this.LastStatus;
                SensorStatus alertEndStatus = alertStartStatus;

                AlertSending alert = null;
                // The walk moves one SensorStatus step at a time toward the current status and
                // sends one alert for each step. For example, Normal to UpperCritical sends
                // Normal->UpperNonCritical, then UpperNonCritical->UpperCritical, and
                // LowerCritical to UpperNonCritical sends three alerts. This depends on the
                // statuses being the consecutive integers -2..2.
                while (this.CurrentStatus != alertEndStatus)
                {
                    //Correct alert status from [Warning] to [Critical] stepwise 
                    if (this.CurrentStatus > alertEndStatus)
                    {
                        alertEndStatus = alertStartStatus + 1;
                    }
                    else if (this.CurrentStatus < alertEndStatus)
                    {
                        alertEndStatus = alertStartStatus - 1;
                    }

                    alert = new AlertSending(this, alertStartStatus, alertEndStatus, SoftWareInfomation.LocalID);

                    // A step whose alert is disabled is skipped, but the walk still moves past it.
                    if (alert.isEnable)
                    {
                        object[] values = this.CreateAlertValues(alert.AlertInfo, SoftWareInfomation.LocalID);
                        alert.Send(values);
                    }

                    alertStartStatus = alertEndStatus;
                }
            }
            catch (Exception ex)
            {
                // Send failures are logged through sendAlertLogLimit, and the method still returns
                // true.
                log.OutputLog((uint)SoftWareInfomation.LogLevel.ERROR,
                    ex.Message + " Failure to send alert information of " + this.Name,
                    ref sendAlertLogLimit);
            }

            return true;
        }

        /// <summary>
        /// Reset all threshold values to unknown.
        /// </summary> 
        protected void InitThresholdValue()
        {
            this.upperThresholdCritical = UNKNOWN;
            this.upperThresholdCriticalRecover = UNKNOWN;
            this.upperThresholdNonCritical = UNKNOWN;
            this.upperThresholdNonCriticalRecover = UNKNOWN;
            this.lowerThresholdCritical = UNKNOWN;
            this.lowerThresholdCriticalRecover = UNKNOWN;
            this.lowerThresholdNonCritical = UNKNOWN;
            this.lowerThresholdNonCriticalRecover = UNKNOWN;
        }

        protected bool IsStatusChanged()
        {
            if (this.CurrentStatus != this.LastStatus)
            {
                return true;
            }
            return false;
        }
        #region Implements methodes

        /// <summary>
        /// Obtain status of the sensor of according to sensor type.
        /// </summary>
        /// <param name="previousStatus">
        /// Status of the previous monitoring
        /// </param>
        /// <returns>
        /// Current sensor status
        /// </returns>
        protected abstract SensorStatus ObtainCurrentStatus(SensorStatus previousStatus);

        /// <summary>
        /// Obtain readings of the sensor of according to sensor type.
        /// </summary>
        /// <param name="handleFile">
        /// Handle for Accessing to device
        /// </param>
        /// <returns>
        /// Current readings of the sensor
        /// </returns>
        protected abstract int ObtainCurrentReading(IntPtr handleFile);

        /// <summary>
        /// Obtain threshold values of the sensor, and update the member variable.
        /// </summary>
        /// <param name="handleFile">
        /// Handle for Accessing to device
        /// </param>
        protected abstract void UpdateThreshold(IntPtr handleFile);

        /// <summary>
        /// Create alert values according to sensor type.
        /// </summary>
        /// <returns>
        /// Alert values
        /// </returns>
        protected abstract object[] CreateAlertValues(string[] alertInfo, SoftWareInfomation.LocaleID localeID);

        #endregion Implements methodes

        /// <returns>
        /// return invalid value when sensor type isn't temperature, and sensor data isn't valid
        /// </returns>
        private int ReturnThreshold(int thresholdValue)
        {
            // Same rule as CurrentReading: only temperature exposes UNKNOWN raw, other types show
            // INVALID_VALUE.
            if (sensorType != SensorType.Temperature && thresholdValue == UNKNOWN)
            {
                return TALBEZO_Sensor.INVALID_VALUE;
            }

            return thresholdValue;
        }
    }
}
