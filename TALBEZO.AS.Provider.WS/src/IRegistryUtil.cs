/*
 * Sensor registry settings are read and written per sensor ID, except the sampling time, interval,
 * sensor offset and sensor number, which are per SensorType, and the wait time, which takes no
 * key; the Set methods report success as a bool.
 */
namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// Registry access of the sensor provider (implemented by RegistryUtil).
    /// </summary>
    public interface IRegistryUtil {
        uint ObtainIoControlCode(int sensorID);
        string ObtainSensorName(int sensorID);
        TALBEZO_Sensor.DetailSensorType ObtainTemperatureSensorType(int sensorID);
        bool SetMonitoringSetting(int sensorID, bool newSetting);
        bool SetShutdownSetting(int sensorID, bool newSetting);
        bool ObtainMonitoringSetting(int sensorID);
        void InitRegistry(int sensorID, TALBEZO_Sensor.SensorType sensorType);
        /// <summary>
        /// Takes the DetailSensorType that ObtainTemperatureSensorType returns for the same sensor.
        /// </summary>
        TemperatureThreshold ObtainTemperatureThreshold(int sensorID, TALBEZO_Sensor.DetailSensorType detailSensorType);
        int ObtainTuningValue(int sensorID);
        double ObtainAdditionValue(int sensorID);
        double ObtainMultiplicationValue(int sensorID);
        int ObtainSensorType(int sensorID);
        int ObtainNominalLevel(int sensorID);
        int ObtainWaitTime();
        ushort ObtainSamplingTime(TALBEZO_Sensor.SensorType sensorType);
        bool SetInterval(ushort newInterval, TALBEZO_Sensor.SensorType sensorType);
        int ObtainSensorOffset(TALBEZO_Sensor.SensorType sensorType);
        int ObtainSensorNumber(TALBEZO_Sensor.SensorType sensorType);
        bool ObtainShutdownSetting(int sensorID);
    }
}
