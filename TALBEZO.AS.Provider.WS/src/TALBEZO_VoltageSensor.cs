/*
 * Exposes each configured voltage sensor as a WMI instance and keeps its status current by polling
 * a device driver, converting raw driver values with per-sensor multiplication and addition
 * factors read from the registry. The static constructor builds the shared voltageSensorData list
 * from registry entries and polls once; Enumerate and GetAction poll again before answering. Each
 * poll, under syncObject, opens the device once and refreshes every sensor's critical limits and
 * reading. It also re-reads shutdown settings for sensors whose status changed or is abnormal,
 * drops unimplemented sensors, and after waitTime sends alerts for confirmed changes. Status
 * depends only on the upper and lower critical limits.
 */
using TALBEZO.AS.Provider.WS.Biz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Threading;

namespace TALBEZO.AS.Provider.WS
{
    // 作成したクラスに、インストルメンテーション イベント プロバイダ属性を設定するために使用する属性クラス
    [ManagementEntity()]
    public class TALBEZO_VoltageSensor : TALBEZO_Sensor
    {

        // 操作赤庭に使用する定数値の配列
        // デバイスが持つ各センサの情報を、制御コードの配列で定義
        public static readonly UInt32[] IO_CONTROL_LIST =
                                                                {
                                                                    0x810C3D80,
                                                                    0x810C3D84,
                                                                    0x810C3D88,
                                                                    0x810C3D8C,
                                                                    0x810C3D90,
                                                                    0x810C3D94,
                                                                    0x810C3D98,
                                                                    0x810C3D9C,
                                                                    0x810C3DA0,
                                                                    0x810C3DC0,
                                                                    0x810C3DC4,
                                                                    0x810C3DC8,
                                                                    0x810C3DCC,
                                                                    0x810C3DD0,
                                                                    0x810C3DD4,
                                                                    0x810C3DD8,
                                                                    0x810C3DDC,
                                                                    0x810C3DE0,
                                                                    0x810C3DE4,
                                                                    0x810C3DE8,
                                                                    0x810C3DEC,
                                                                    0x810C3DF0,
                                                                    0x810C3DF4,
                                                                    0x810C3DF8,
                                                                    0x810C3DFC,
                                                                };

        // センサ監視に使用するドライバへアクセスするために必要な情報
        private static readonly string DEVICE_FILE_NAME = ""+@"\\.\VOLTFAN";

        // Alert送信時に使用するプロパティの数
        private static readonly int ALERT_VALUE_NUMBER = 7;

        // レジストリから情報を得るために使うインスタンス
        private static IRegistryUtil registryUtil;

        // IOCTLを発行するために使うインスタンス
        private static IWin32ApiAccessor rasDriver;

        // センサの数
        private static int numberOfSensor;

        // センサIDの算出で使用するオフセット値
        private static int offset;

        // 排他制御に利用する変数
        private static readonly Object syncObject = new Object();

        // 必ず定義しなければいけないクラス。
        // このリストは、TALBEZO_VoltageSensorから作成される全てのインスタンスを含む。
        private static List<TALBEZO_VoltageSensor> voltageSensorData = new List<TALBEZO_VoltageSensor>();

        // Logの初期化
        private static TraceLogWS log = TraceLogWS.GetInstance();

        // Get SensorStatus時Wait時間を作るために使用する
        private static int waitTime = DEFAULT_WAIT_TIME;

        // 電圧変換に使用する変数
        private double addition;
        /// <summary>
        /// A raw driver value v becomes (int)(v * multiplication + addition); a multiplication of 0
        /// stops both reading and threshold updates for the sensor.
        /// </summary>
        private double multiplication;
        /// <summary>
        /// Read once in the constructor and never refreshed afterwards.
        /// </summary>
        private int nominalLevel;

        // ログ取得サイクルに関する情報
        private static LogLimit updateInstanceLogLimit = new LogLimit(SoftWareInfomation.LOG_LIMIT_UPDATE_INSTANCE);

        // ログ取得サイクルに関する情報
        private LogLimit updateThresholdLogLimit = new LogLimit(SoftWareInfomation.LOG_LIMIT_UPDATE_THRESHOLD);

        #region JavaScript プロパティ名に対応する public プロパティ"
        /// <summary>
        /// WMI probe for the nominal level; a stored 0, which is also the value left by the test
        /// constructor, is reported as INVALID_VALUE.
        /// </summary>
        [ManagementProbe()]
        public int StandardValue
        {
            get {
                if (nominalLevel == 0)
                {
                    return INVALID_VALUE;
                }
                return nominalLevel;
            }
        }

        /// <summary>
        /// Exposes the shared list itself: Enumerate returns this same object rather than a copy,
        /// and UpdateInstance removes unimplemented sensors from it in place.
        /// </summary>
        public static List<TALBEZO_VoltageSensor> VoltageSensorData
        {
            get { return voltageSensorData; }
        }

        // 現在のインスタンス数を返却します
        public static int NumberOfInstance
        {
            // Reflects the list at call time, so it shrinks after removals and is zero after
            // ClearListData or after a failed registry read in Initialize.
            get { 
                return voltageSensorData.Count; 
            }
        }

        #endregion

        // 一度だけ実行される
        static TALBEZO_VoltageSensor()
        {
            // Runs once, before the type is first used and after the static field initializers, so
            // log, the list and syncObject already exist. The accessors are set before Initialize
            // reads the registry, and Initialize must come before UpdateInstance because it
            // rebuilds the list that the first poll walks.
            registryUtil = RegistryUtil.GetInstace();
            rasDriver = Win32ApiAccessor.GetInstace();
            log.OutputLog(TraceLog.LogLevel.INFO, "Voltage sensor information initialization starts");
            Initialize();
            UpdateInstance();
            log.OutputLog(TraceLog.LogLevel.INFO, "Voltage sensor information initialization ends");
        }

        private TALBEZO_VoltageSensor(string name, SensorType sensorType, DetailSensorType detailSensorType, bool isShutdown, uint ioControlCode, int sensorNumber, int sensorID)
            : base(name, sensorType, detailSensorType, isShutdown, ioControlCode, sensorNumber, sensorID)
        {
            log.OutputLog(TraceLog.LogLevel.DEBUG, name + "(" + sensorType.ToString() + ") is created");
            // The accessors are fetched again on every construction and written to the static
            // fields, so creating a sensor replaces any accessors a test constructor had installed
            // for the whole class.
            registryUtil = RegistryUtil.GetInstace();
            rasDriver = Win32ApiAccessor.GetInstace();
            isMonitoringEnable = registryUtil.ObtainMonitoringSetting(sensorID);
            // The conversion factors and nominal level are read once here and kept for the
            // instance's lifetime; registry changes to them take effect only when Initialize
            // recreates the sensors.
            addition = registryUtil.ObtainAdditionValue(sensorID);
            multiplication = registryUtil.ObtainMultiplicationValue(sensorID);
            nominalLevel = registryUtil.ObtainNominalLevel(sensorID);
        }

        // テスト用コンストラクタ
        protected TALBEZO_VoltageSensor(string name, SensorType sensorType, DetailSensorType detailSensorType, bool isShutdown, uint ioControlCode, int sensorNumber,
            IRegistryUtil registry, IWin32ApiAccessor win32Api, int sensorID, double multiplication)
            : base(name, sensorType, detailSensorType, isShutdown, ioControlCode, sensorNumber, sensorID)
        {
            log.OutputLog(TraceLog.LogLevel.DEBUG, "VoltageSensor: " + name + " is created");
            // These assignments replace the static accessors used by every voltage instance and by
            // UpdateInstance, not just this object's.
            registryUtil = registry;
            rasDriver = win32Api;
            isMonitoringEnable = true;
            this.sensorID = sensorID;
            // Addition is fixed at 0 and nominalLevel keeps its default of 0, so a reading is the
            // raw value times the supplied multiplication, and StandardValue returns
            // INVALID_VALUE.
            addition = 0;
            this.multiplication = multiplication;
        }

        // デストラクタ
        ~TALBEZO_VoltageSensor()
        {
            // Logs at NOTICE while TALBEZO_SensorConfig reports monitoring as active and at INFO
            // otherwise; nothing is released.
            if (TALBEZO_SensorConfig.IsMonitoring())
            {
                log.OutputLog(TraceLog.LogLevel.NOTICE, "Destructor of " + Name + " is called");
            }
            else
            {
                log.OutputLog(TraceLog.LogLevel.INFO, "Destructor of " + Name + " is called");
            }
        }

        #region key指定できないタイプのWMIクラスの場合かならず実装する。実装の場合は空でOK
        // The set of required methods
        // required
        // クライアントによる情報要求 つまり取得
        [ManagementEnumerator()]
        public static IEnumerable<TALBEZO_VoltageSensor> Enumerate()
        {
            // Update the instance list with the latest data off the system
            UpdateInstance();

            // return list
            return voltageSensorData;
        }

        /// <summary>
        /// Refreshes every sensor first, then returns the first sensor whose Name equals the
        /// argument under ordinal, case-sensitive comparison. It returns null when none matches or
        /// when an exception is caught and logged.
        /// </summary>
        [ManagementBind()]
        public static TALBEZO_VoltageSensor GetAction(string name)
        {
            try
            {
                UpdateInstance();
                foreach (TALBEZO_VoltageSensor monitoringTarget in voltageSensorData)
                {
                    if (name == monitoringTarget.Name)
                    {
                        return monitoringTarget;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                log.OutputLog(TraceLog.LogLevel.ERROR, e.Message + " Failure to get action of " + name);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Appends one Voltage-typed sensor to the shared list; its constructor makes four registry
        /// reads for that sensor, and an exception there is not caught by Initialize.
        /// </summary>
        protected static void CreateInstance(string name, DetailSensorType detailSensorType, bool isShutdown, uint ioControlCode, int sensorID)
        {
            // 制御コードからセンサ番号を取得
            int sensorNumber = ObtainSensorNumber(ioControlCode, IO_CONTROL_LIST);

            // TALBEZO_VoltageSensorのコンストラクタを利用して監視センサごとのインスタンスを作成
            TALBEZO_VoltageSensor voltageSensor = new TALBEZO_VoltageSensor(name, SensorType.Voltage, detailSensorType, isShutdown, ioControlCode, sensorNumber, sensorID);
            // 作成したインスタンスをリストに格納
            VoltageSensorData.Add(voltageSensor);
        }

        // レジストリに設定されている情報をもとに、各センサごとのインスタンスを作成して、voltageSensorListへ追加します。
        /// <summary>
        /// Initializes the information of the voltage sensor.
        /// </summary>
        protected static void Initialize()
        {
            // Cleared first, so a failed registry read below leaves the list empty.
            voltageSensorData.Clear();

            // 電圧センサの設定値取得
            try
            {
                numberOfSensor = registryUtil.ObtainSensorNumber(SensorType.Voltage);
                offset = registryUtil.ObtainSensorOffset(SensorType.Voltage);
                // Here the wait used after a status change comes from the registry. If any of
                // these three reads throws, the error is logged, no sensors are created, and
                // waitTime keeps its earlier value.
                waitTime = registryUtil.ObtainWaitTime();
            }
            catch (System.Exception e)
            {
                log.OutputLog(TraceLog.LogLevel.ERROR, e.Message + " Failure to create Voltage sensor instance");
                return;
            }

            // IDs run from offset to offset plus count minus one; for example, offset 20 with 4
            // sensors gives IDs 20 to 23. Registry reads in this loop are outside the try, so an
            // exception leaves the list partly built and propagates to the caller.
            for (int sensorID = offset; sensorID < (numberOfSensor + offset); sensorID++)
            {
                // 各センサの名前を取得して、設定値として取得する
                string name = registryUtil.ObtainSensorName(sensorID);

                // 各センサの制御コードを取得
                uint ioControlCode = registryUtil.ObtainIoControlCode(sensorID);
                // A control code equal to UNKNOWN_IO_CONTROL_CODE skips the sensor: no per-sensor
                // registry initialization and no instance.
                if (ioControlCode != UNKNOWN_IO_CONTROL_CODE)
                {
                    // センサ個別のレジストリを新規作成
                    // 既に作成済みの場合はレジストリを削除して新規作成
                    registryUtil.InitRegistry(sensorID, SensorType.Voltage);

                    // 電圧センサのシャットダウン設定
                    bool isShutdown = registryUtil.ObtainShutdownSetting(sensorID);

                    // 電圧センサのタイプを取得する
                    DetailSensorType detailSensorType = DetailSensorType.Undefined;

                    // Voltage sensors carry no detail type, and their shutdown flag comes from the
                    // registry instead of being fixed.
                    CreateInstance(name, detailSensorType, isShutdown, ioControlCode, sensorID);
                }
            }
        }

        // 各センサの監視設定確認
        public static void ObtainMonitoringSetting()
        {
            foreach (TALBEZO_VoltageSensor voltageSensor in voltageSensorData)
            {
                // Only sensors still in the list are refreshed.
                voltageSensor.isMonitoringEnable = registryUtil.ObtainMonitoringSetting(voltageSensor.sensorID);
            }
        }

        // 各センサのシャットダウン設定確認
        public static void ObtainShutdownSetting()
        {
            foreach (TALBEZO_VoltageSensor voltageSensor in voltageSensorData)
            {
                // lastShutdownSetting is left as it was; only UpdateShutdownSetting records the
                // prior value that CheckShutdownSettingChange compares against.
                voltageSensor.isShutdown = registryUtil.ObtainShutdownSetting(voltageSensor.sensorID);
            }
        }

        // 更新処理
        public static void UpdateInstance()
        {
            // ステータスが変化した場合に、Waitを行うために使用
            bool isChanged = false;

            // 取得したファイルを格納する
            IntPtr handleFile = Win32ApiAccessor.INVALID_HANDLE_VALUE;

            // The entire poll, including the wait below, runs under syncObject, so concurrent
            // Enumerate, GetAction and static-constructor calls queue behind it.
            log.OutputLog(TraceLog.LogLevel.DEBUG, "Voltage sensor update starts");
            // 排他制御開始
            lock (syncObject)
            {
                try
                {
                    // One handle serves every sensor in the poll and the later verification; the
                    // finally block closes it on every exit once it is valid.
                    handleFile = rasDriver.CreateHandleFile(DEVICE_FILE_NAME);
                    if (Win32ApiAccessor.INVALID_HANDLE_VALUE == handleFile)
                    {
                        // The limit object is passed by ref so the logger can update its state
                        // across polls. Returning here still runs the finally block, which skips
                        // the close because the handle is invalid.
                        log.OutputLog(TraceLog.LogLevel.ERROR, "INVALID_HANDLE_VALUE is returned from Voltage device.", ref updateInstanceLogLimit);
                        return;
                    }

                    for (int instanceNumber = 0; instanceNumber < VoltageSensorData.Count; instanceNumber++)
                    {
                        // Limits are refreshed before Update reads the sensor, so both come from
                        // the same poll.
                        VoltageSensorData[instanceNumber].UpdateThreshold(handleFile);
                        // ドライバから電圧を取得する
                        VoltageSensorData[instanceNumber].Update(handleFile);
                        // シャットダウン設定を取得する
                        if (VoltageSensorData[instanceNumber].IsStatusChanged())
                        {
                            // For a sensor whose status changed, the shutdown flag is refreshed
                            // with the prior value kept in lastShutdownSetting, and the alert is
                            // left to the check after the wait.
                            VoltageSensorData[instanceNumber].UpdateShutdownSetting();
                            isChanged = true; 
                        }
                        else if (VoltageSensorData[instanceNumber].currentStatus != SensorStatus.Normal && VoltageSensorData[instanceNumber].currentStatus != SensorStatus.Unknown)
                        {
                            // A sensor that stays in an abnormal status, neither Normal nor
                            // Unknown, re-reads its shutdown flag on every poll.
                            // CheckShutdownSettingChange then alerts at once, without the wait, if
                            // the flag differs from the previous poll's.
                            VoltageSensorData[instanceNumber].UpdateShutdownSetting();
                            VoltageSensorData[instanceNumber].CheckShutdownSettingChange();
                        }
                    }

                    // Iterating backwards keeps indices valid while removing entries; a removed
                    // sensor returns only when Initialize rebuilds the list.
                    for (int instanceNumber = VoltageSensorData.Count - 1; instanceNumber >= 0; instanceNumber--)
                    {
                        if (!VoltageSensorData[instanceNumber].IsImplemented)
                        {
                            log.OutputLog(TraceLog.LogLevel.NOTICE, "SensorID:" + VoltageSensorData[instanceNumber].sensorID.ToString() + " is removed from Monitoring target.");
                            VoltageSensorData.Remove(VoltageSensorData[instanceNumber]);
                        }
                    }

                    // Waitを行う
                    if (isChanged)
                    {
                        // Sleeps for the registry-configured waitTime while holding the lock and
                        // the open handle.
                        WaitTime();
                        // Alerts go only to sensors still flagged as changed whose change
                        // VerifyStatusChange confirms with the same handle.
                        for (int instanceNumber = 0; instanceNumber < VoltageSensorData.Count; instanceNumber++)
                        {
                            // wait終了後、再チェック
                            if (VoltageSensorData[instanceNumber].IsStatusChanged() && VoltageSensorData[instanceNumber].VerifyStatusChange(handleFile))
                            {
                                VoltageSensorData[instanceNumber].SendAlert();
                            }
                        }
                    }

                }
                catch (System.Exception e)
                {
                    // Any exception ends the poll; sensors not yet reached keep their previous
                    // values, and alerts not yet sent in this pass are skipped.
                    log.OutputLog(TraceLog.LogLevel.ERROR, e.Message, ref updateInstanceLogLimit);
                    return;
                }
                finally
                {
                    // ファイルハンドルを閉じる
                    if (handleFile != Win32ApiAccessor.INVALID_HANDLE_VALUE)
                    {
                        try
                        {
                            // A failure to close is only logged, so it never escapes
                            // UpdateInstance.
                            rasDriver.CloseHandleFile(handleFile);
                        }
                        catch (System.Exception e)
                        {
                            log.OutputLog(TraceLog.LogLevel.ERROR, e.Message + " Failure to close handle file of Voltage sensor");
                        }
                    }

                    log.OutputLog(TraceLog.LogLevel.DEBUG, "Voltage sensor update is finished.");
                }
            }
        }

        /// <summary>
        /// Empties the shared list without taking syncObject; later polls see no sensors until
        /// Initialize runs again.
        /// </summary>
        protected static void ClearListData()
        {
            voltageSensorData.Clear();
        }

        #region privateメソッド
        // AMT_Stop処理でシャットダウン設定を変更したかどうかを判別する
        protected void CheckShutdownSettingChange()
        {
            // lastShutdownSetting holds the flag from before the latest UpdateShutdownSetting
            // call, so this check must run right after that call. For example, a flag going from
            // false to true triggers one alert, and the next poll, with both values true, triggers
            // none.
            if (lastShutdownSetting != isShutdown)
            {
                // ShutDownSettingが変更されていたらAlertを送信する
                lastStatus = SensorStatus.Normal;
                SendAlert();
            }
        }

        // シャットダウン設定をESM_ConfigureSensorから読み込む
        private void UpdateShutdownSetting()
        {
            // The current flag is saved before the registry is read, so the pair
            // lastShutdownSetting and isShutdown holds the previous and the new value for
            // CheckShutdownSettingChange.
            lastShutdownSetting = isShutdown;
            isShutdown = registryUtil.ObtainShutdownSetting(sensorID);
        }

        /// <summary>
        /// Blocks the polling thread for waitTime milliseconds: the value read in Initialize, or
        /// DEFAULT_WAIT_TIME if that read did not happen.
        /// </summary>
        private static void WaitTime()
        {
            Thread.Sleep(waitTime);
        }

        /// <summary>
        /// Localized sensor label for slot 4 of the RECOVER and WARNING alert layout.
        /// </summary>
        private struct AlertSensorName
        {
            public static readonly string JA = "電圧";
            public static readonly string EN = "Voltage";
        }
        #endregion

        #region instanceごとの操作メソッド
        // required
        // instanceで実行されるように
        protected override SensorStatus ObtainCurrentStatus(SensorStatus previousStatus)
        {
            // Only the upper and lower critical limits matter, and previousStatus is ignored, so
            // the status changes as soon as the reading crosses a limit, with no recover band.
            if (currentReading == UNKNOWN || upperThresholdCritical == UNKNOWN || lowerThresholdCritical == UNKNOWN)
            {
                return SensorStatus.Unknown;
            }


            // Limits are inclusive: with upper 13200 and lower 10800, a reading of 13200 is
            // UpperCritical, 10800 is LowerCritical and 12000 is Normal. The upper check runs
            // first, so it wins if the limits overlap.
            if (currentReading >= upperThresholdCritical)
            {
                return SensorStatus.UpperCritical;
            }
            else if (currentReading <= lowerThresholdCritical)
            {
                // A lower limit of 0 turns off the low check: a reading at or below 0 is then
                // Normal rather than LowerCritical.
                if (lowerThresholdCritical == 0)
                {
                    return SensorStatus.Normal;
                }
                return SensorStatus.LowerCritical;
            }
            return SensorStatus.Normal;
        }

        // required
        protected override int ObtainCurrentReading(IntPtr handleFile)
        {
            // multiplicationが関数の返り値になると、計算にうまく動かないので
            // 単式を出すために変換する
            // 取得に失敗した場合はUnknownを返す
            if (multiplication == 0)
            {
                // Without a multiplication factor the driver is not queried at all and the reading
                // is reported as UNKNOWN; an UNKNOWN currentReading makes ObtainCurrentStatus
                // return Unknown.
                log.OutputLog(TraceLog.LogLevel.WARNING, " Multipliaction is not found. [SensorID]:" + sensorID);
                return UNKNOWN;
            }
            try
            {
                // The raw value is scaled and offset, then truncated toward zero by the int cast:
                // raw 201 with multiplication 60.5 and addition 3 gives 12163.5, stored as 12163.
                return (int)((rasDriver.GetRasValues(handleFile, IoControlCode, sensorID).Current_Value * multiplication + addition));
            }
            catch (SensorIsNotImplementedException sensorException)
            {
                // All three catch blocks rethrow, so the caller sees the same exception types;
                // only the not-implemented case goes unlogged here.
                throw sensorException;
            }
            catch (IoControlException ioException)
            {
                log.OutputLog(TraceLog.LogLevel.ERROR, "IoControl is error. Cannot get CurrentReaing value [SensorID]:" + sensorID);
                throw ioException;
            }
            catch (System.Exception e)
            {
                log.OutputLog(TraceLog.LogLevel.ERROR, e.Message + " Cannot get CurrentReaing value [SensorID]:" + sensorID);
                throw e;
            }
        }
        #endregion

        #region Database用

        /// <summary>
        /// Event IDs from the alert table: RECOVER and WARNING select the first layout in
        /// CreateAlertValues, and any other ID gets the second.
        /// </summary>
        private struct EventID
        {
            public const string RECOVER = "400001FA";
            public const string WARNING = "C000090E";
            public const string UPPER_ERROR = "C00001F4";
            public const string LOWER_ERROR = "C00001F5";
        }
        // required
        protected override object[] CreateAlertValues(string[] alertInfo, SoftWareInfomation.LocaleID localeID)
        {
            string eventID = alertInfo[(int)AlertSending.TableItem.EventID];
            // Both layouts are positional but order their slots differently. RECOVER and WARNING
            // put the sensor number, name, label, reading and threshold in slots 1, 2, 4, 5 and 6,
            // with slot 3 null. Other IDs put the name, reading and threshold in slots 1 to 3 and
            // null in slots 4 to 6.
            object[] alertValues = new object[ALERT_VALUE_NUMBER];

            // The ID is matched as an exact, case-sensitive string, so an ID that differs only in
            // letter case gets the second layout. A reading of 12163 appears as "12163 mV" in
            // either layout.
            if (eventID == EventID.RECOVER || eventID == EventID.WARNING)
            {
                // Date = DateTime.Now
                alertValues[0] = DateTime.Now;
                // SenserNumber = sensorNumber
                alertValues[1] = SensorNumber;
                // DeviceName = name
                alertValues[2] = Name;
                // Threshold = null
                alertValues[3] = null;
                // SensorName = 電圧
                if (localeID == SoftWareInfomation.LocaleID.ja)
                {
                    // Only the ja locale gets the Japanese label; every other locale falls through
                    // to the English one.
                    alertValues[4] = AlertSensorName.JA;
                }
                else
                {
                    alertValues[4] = AlertSensorName.EN;
                }
                // MonitoringValue = currentReading + " mV"
                alertValues[5] = CurrentReading.ToString() + " mV";
                // Threshold = GetAlertThreshold(alertInfo) + " mV"
                alertValues[6] = GetAlertThreshold(alertInfo[(int)AlertSending.TableItem.ReturnedThreshold]).ToString() + " mV";
            }
            else
            {
                // Date = DateTime.Now
                alertValues[0] = DateTime.Now;
                // DeviceName = name
                alertValues[1] = Name;
                // MonitoringValue = currentReading + " mV"
                alertValues[2] = CurrentReading.ToString() + " mV";
                // Threshold = GetAlertThreshold(alertInfo) + " mV"
                alertValues[3] = GetAlertThreshold(alertInfo[(int)AlertSending.TableItem.ReturnedThreshold]).ToString() + " mV";
                // SenserNumber = null
                alertValues[4] = null;
                // SensorName = null
                alertValues[5] = null;
                // Threshold = null
                alertValues[6] = null;

            }



            return alertValues;
        }
        #endregion

        // 適切な電圧を取得する
        protected override void UpdateThreshold(IntPtr handleFile)
        {
            // multiplicationが取得できない場合は上限・下限の閾値は設定されない
            if (multiplication == 0)
            {
                // With no multiplication the limits keep their previous values; since the reading
                // is UNKNOWN in that case too, the status stays Unknown.
                return;
            }
            try
            {
                // Only the upper and lower critical limits are set, from the driver's high and low
                // limits with the same conversion as the reading; for example, Limit_high 220 with
                // multiplication 60 and addition 0 gives 13200.
                RasValue rasValue = rasDriver.GetRasValues(handleFile, IoControlCode, sensorID);
                upperThresholdCritical = (int)(rasValue.Limit_high * multiplication + addition);
                lowerThresholdCritical = (int)(rasValue.Limit_low * multiplication + addition);
            }
            catch (SensorIsNotImplementedException)
            {
                // Every failure resets the thresholds through InitThresholdValue; a
                // not-implemented sensor is reset without logging, while the other two cases log.
                InitThresholdValue();
            }
            catch (IoControlException)
            {
                InitThresholdValue();
                // The limit object belongs to this sensor, so threshold errors are limited
                // separately for each sensor.
                log.OutputLog(TraceLog.LogLevel.WARNING, "IoControlException occurs. Failure to update threshold value [SensorID]:" + sensorID, ref updateThresholdLogLimit);
            }
            catch (System.Exception e)
            {
                InitThresholdValue();
                log.OutputLog(TraceLog.LogLevel.ERROR, e.Message + " Failure to update threshold value [SensorID]:" + sensorID, ref updateThresholdLogLimit);
            }
        }
    }
}
