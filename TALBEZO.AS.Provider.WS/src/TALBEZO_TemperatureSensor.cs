/*
 * Exposes each configured temperature sensor as a WMI instance and keeps its status current by
 * polling a device driver. The static constructor first builds the shared temperatureSensorData
 * list from registry entries through Initialize, then polls once through UpdateInstance; Enumerate
 * and GetAction poll again before answering. Each poll, under syncObject, opens the device once,
 * refreshes every sensor's thresholds from the registry and its reading from the driver, and drops
 * sensors whose IsImplemented is false. If any status changed, it sleeps waitTime and sends alerts
 * only for changes that VerifyStatusChange confirms. The status rules use separate recover
 * thresholds, so the next status depends on the previous one.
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
    public class TALBEZO_TemperatureSensor : TALBEZO_Sensor
    {

        // 操作赤庭に使用する定数値の配列
        // デバイスが持つ各センサの情報を、制御コードの配列で定義
        public static readonly UInt32[] IO_CONTROL_LIST ={
                                                            0x81063C40,
                                                            0x81063C44,
                                                            0x81063C48,
                                                            0x81063C4C,
                                                            0x81063C50,
                                                            0x81063C54,
                                                            0x81063C58,
                                                            0x81063C5C,
                                                            0x81063C60,
                                                            0x81063C64,
                                                            0x81063C68,
                                                            0x81063C6C,
                                                            0x81063C70,
                                                            0x81063C74,
                                                            0x81063C78,
                                                            0x81063C7C,
        };

        // センサ監視に使用するドライバへアクセスするために必要な情報
        private static readonly string DEVICE_FILE_NAME = ""+@"\\.\ESMTHERM";

        // Alert送信時に使用するプロパティの数
        private static readonly int ALERT_VALUE_NUMBER = 5;

        // 必ず定義しなければいけないクラス。
        // このリストは、TALBEZO_TemperatureSensorから作成される全てのインスタンスを含む。
        private static List<TALBEZO_TemperatureSensor> temperatureSensorData = new List<TALBEZO_TemperatureSensor>();

        // Logの初期化
        private static TraceLogWS log = TraceLogWS.GetInstance();

        // 排他制御に利用する変数
        private static readonly Object syncObject = new Object();

        // センサの状態取得時にWIt時間を作る際に使用するフィールド（単位：ミリ秒）
        private static int waitTime = DEFAULT_WAIT_TIME;

        // レジストリから情報を得るために使うインスタンス
        private static IRegistryUtil registryUtil;

        // IOCTLを発行するために使うインスタンス
        private static IWin32ApiAccessor rasDriver;

        // センサの数
        private static int numberOfSensor;

        // センサIDの算出で使用するオフセット値
        private static int offset;

        // ログ取得サイクルに関する情報
        private static LogLimit updateInstanceLogLimit = new LogLimit(SoftWareInfomation.LOG_LIMIT_UPDATE_INSTANCE);

        #region "JavaScript プロパティ名に対応する public プロパティ"
        /// <summary>
        /// Exposes the shared static list itself, not a copy: Initialize fills it, UpdateInstance
        /// removes sensors from it in place, and Enumerate hands this same object to WMI.
        /// </summary>
        public static List<TALBEZO_TemperatureSensor> TemperatureSensorData
        {
            get { return temperatureSensorData; }
        }

        // 現在のインスタンス数を返却します
        public static int NumberOfInstance
        {
            get
            {
                // Counts the list at call time, so the value drops after UpdateInstance removes a
                // sensor and is zero after ClearListData or after a failed registry read in
                // Initialize.
                return temperatureSensorData.Count;
            }
        }

        /// <summary>
        /// WMI probe that is true only when the detail type read from the registry in Initialize is
        /// PECI; PECI sensors are judged on their four upper thresholds alone.
        /// </summary>
        [ManagementProbe()]
        public bool IsPECI
        {
            get
            {
                if (detailSensorType == DetailSensorType.PECI)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        // 一度だけ実行される
        static TALBEZO_TemperatureSensor()
        {
            // Runs once, before the type is first used and after all static field initializers, so
            // log, the empty list, syncObject and waitTime already hold their initial values. Both
            // accessors must be assigned before Initialize, which reads through registryUtil, and
            // before UpdateInstance, which opens the device through rasDriver.
            registryUtil = RegistryUtil.GetInstace();
            rasDriver = Win32ApiAccessor.GetInstace();
            log.OutputLog(TraceLog.LogLevel.INFO, "Temperature sensor information initialization starts");
            // Initialize must come before UpdateInstance because it clears and rebuilds the list
            // that the first poll walks.
            Initialize();
            UpdateInstance();
            log.OutputLog(TraceLog.LogLevel.INFO, "Temperature sensor information initialization ends");
        }

        /// <summary>
        /// The sensorID passed to the base is kept, so each instance carries its registry index.
        /// </summary>
        private TALBEZO_TemperatureSensor(string name, SensorType sensorType, DetailSensorType detailSensorType, bool isShutdown, uint ioControlCode, int sensorNumber, int sensorID)
            : base(name, sensorType, detailSensorType, isShutdown, ioControlCode, sensorNumber, sensorID)
        {
            // The monitoring flag is read once at construction; the static ObtainMonitoringSetting
            // re-reads it later for the whole list.
            log.OutputLog(TraceLog.LogLevel.DEBUG, name + "(" + sensorType.ToString() + ") is created");
            // The registry index is kept as the sensor ID.
            this.sensorID = sensorID;
            // The monitoring flag is read with the registry sensorID set just above.
            isMonitoringEnable = registryUtil.ObtainMonitoringSetting(this.sensorID);
        }

        // テスト用コンストラクタ
        protected TALBEZO_TemperatureSensor(string name, SensorType sensorType, DetailSensorType detailSensorType, bool isShutdown, uint ioControlCode, int sensorNumber,
            IRegistryUtil registry, IWin32ApiAccessor win32Api, int sensorID) : base(name, sensorType, detailSensorType, isShutdown, ioControlCode, sensorNumber, sensorID)
        {
            log.OutputLog(TraceLog.LogLevel.DEBUG, "TemperatureSensor: " + name + " is created");
            // These assignments replace the static accessors shared by every temperature instance
            // and by UpdateInstance, not just this object's, so all later registry and driver
            // calls go through the supplied objects.
            registryUtil = registry;
            rasDriver = win32Api;
            this.sensorID = sensorID;
            // Monitoring is switched on directly instead of being read from the registry.
            this.isMonitoringEnable = true;
        }

        // デストラクタ
        ~TALBEZO_TemperatureSensor()
        {
            // Logs at NOTICE while TALBEZO_SensorConfig reports monitoring as active and at INFO
            // otherwise; the finalizer releases nothing.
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
        public static IEnumerable<TALBEZO_TemperatureSensor> Enumerate()
        {
            // Update the instance list with the latest data off the system
            UpdateInstance();

            // return list
            return temperatureSensorData;
        }

        /// <summary>
        /// Refreshes every sensor first, then returns the first list entry whose Name equals the
        /// argument under ordinal, case-sensitive string comparison, or null when none matches.
        /// </summary>
        [ManagementBind()]
        public static TALBEZO_TemperatureSensor GetAction(string name)
        {
            try
            {
                UpdateInstance();
                foreach (TALBEZO_TemperatureSensor monitoringTarget in temperatureSensorData)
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
                // Any exception from the refresh or the search is logged together with the
                // requested name and turned into a null result, so callers never receive an
                // exception from here.
                log.OutputLog(TraceLog.LogLevel.ERROR, e.Message + " Failure to get action of " + name);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Builds one sensor with the type fixed to Temperature and appends it to the shared list.
        /// Its sensor number is derived from the control code by ObtainSensorNumber using
        /// IO_CONTROL_LIST, and the constructor reads its monitoring flag from the registry.
        /// </summary>
        protected static void CreateInstance(string name, DetailSensorType detailSensorType, bool isShutdown, uint ioControlCode, int sensorID)
        {
            // 制御コードからセンサ番号を取得
            int sensorNumber = ObtainSensorNumber(ioControlCode, IO_CONTROL_LIST);

            // TALBEZO_TemperatureSensorのコンストラクタを利用して監視センサごとのインスタンスを作成
            TALBEZO_TemperatureSensor temperatureSensor = new TALBEZO_TemperatureSensor(name, SensorType.Temperature, detailSensorType, isShutdown, ioControlCode, sensorNumber, sensorID);
            // 作成したインスタンスをリストに格納
            TemperatureSensorData.Add(temperatureSensor);
        }

        // レジストリに設定されている情報をもとに、各センサごとのインスタンスを作成して、temperatureSensorListへ追加します。
        /// <summary>
        /// Initializes the information of the temperature sensor.
        /// </summary>
        protected static void Initialize()
        {
            // The list is cleared first, so a failed registry read below leaves no sensors rather
            // than a mix of old and new ones.
            temperatureSensorData.Clear();

            // 温度センサの設定値取得
            try
            {
                // The count and the first ID both come from the registry; if either read throws,
                // the error is logged and Initialize returns with the list empty.
                numberOfSensor = registryUtil.ObtainSensorNumber(SensorType.Temperature);
                offset = registryUtil.ObtainSensorOffset(SensorType.Temperature);
            }
            catch (System.Exception e)
            {
                log.OutputLog(TraceLog.LogLevel.ERROR, e.Message + " Failure to create temperature sensor instance");
                return;
            }

            // IDs run from offset to offset plus count minus one: with offset 10 and three
            // sensors, IDs 10, 11 and 12 are visited, and a count of zero visits none. Registry
            // reads inside this loop lie outside the try above, so an exception here leaves the
            // list partly built and propagates to the caller, including the static constructor.
            for (int sensorID = offset; sensorID < (numberOfSensor + offset); sensorID++)
            {
                // 各センサの名前を取得して、設定値として取得する
                string name = registryUtil.ObtainSensorName(sensorID);

                // 各センサの制御コードを取得
                uint ioControlCode = registryUtil.ObtainIoControlCode(sensorID);
                // A sensor whose registry control code equals UNKNOWN_IO_CONTROL_CODE is skipped
                // entirely: its per-sensor registry is not initialized and no instance is created,
                // although its name has already been read.
                if (ioControlCode != UNKNOWN_IO_CONTROL_CODE)
                {
                    // センサ個別のレジストリを新規作成
                    // 既に作成済みの場合はレジストリを削除して新規作成
                    registryUtil.InitRegistry(sensorID, SensorType.Temperature);

                    // センサのシャットダウン設定を取得する
                    bool isShutdown = true;

                    // 温度センサのタイプを取得する
                    DetailSensorType detailSensorType = registryUtil.ObtainTemperatureSensorType(sensorID);

                    // Temperature sensors are always created with isShutdown set to true; the
                    // detail type read just above decides which thresholds the status checks use.
                    CreateInstance(name, detailSensorType, isShutdown, ioControlCode, sensorID);
                }
            }
        }

        // 各センサの監視設定確認
        public static void ObtainMonitoringSetting()
        {
            // Only sensors still in the list are refreshed; a sensor removed by UpdateInstance is
            // not read again until Initialize recreates it.
            foreach (TALBEZO_TemperatureSensor temperatureSensor in temperatureSensorData)
            {
                // Reads the setting with each sensor's stored sensorID, which for temperature
                // sensors is its registry index.
                temperatureSensor.isMonitoringEnable = registryUtil.ObtainMonitoringSetting(temperatureSensor.sensorID);
            }
        }

        // 各センサのシャットダウン設定確認
        public static void ObtainShutdownSetting()
        {
            foreach (TALBEZO_TemperatureSensor temperatureSensor in temperatureSensorData)
            {
                {
                    // No registry read happens here: every listed temperature sensor is simply set
                    // to shut down.
                    temperatureSensor.isShutdown = true;
                }
            }
        }

        // 更新処理
        public static void UpdateInstance()
        {
            // ステータスが変化した場合に、Waitを行うために使用
            bool isChanged = false;

            // 取得したファイルを格納する
            IntPtr handleFile = Win32ApiAccessor.INVALID_HANDLE_VALUE;

            // The whole poll, including the wait below, runs under syncObject, so concurrent
            // Enumerate, GetAction and static-constructor calls queue behind it.
            log.OutputLog(TraceLog.LogLevel.DEBUG, "Temperature sensor update starts.");
            // 排他制御開始
            lock (syncObject)
            {
                try
                {
                    // One device handle is opened per poll and shared by every sensor's reads and
                    // by the verification after the wait; the finally block closes it on every
                    // exit once it is valid.
                    handleFile = rasDriver.CreateHandleFile(DEVICE_FILE_NAME);
                    if (Win32ApiAccessor.INVALID_HANDLE_VALUE == handleFile)
                    {
                        // The limit object is passed by ref so the logger can update its state
                        // across polls. The return still runs the finally block, which skips the
                        // close because the handle is invalid.
                        log.OutputLog(TraceLog.LogLevel.ERROR, "INVALID_HANDLE_VALUE is returned from Temperature device.", ref updateInstanceLogLimit);
                        return;
                    }

                    // Each sensor's thresholds are refreshed before Update reads it, so both come
                    // from the same poll; isChanged becomes true as soon as at least one sensor
                    // reports a changed status.
                    for (int instanceNumber = 0; instanceNumber < TemperatureSensorData.Count; instanceNumber++)
                    {
                        // ドライバから閾値を取得する
                        TemperatureSensorData[instanceNumber].UpdateThreshold(handleFile);
                        // ドライバから温度を取得する
                        TemperatureSensorData[instanceNumber].Update(handleFile);
                        // センサの状態に変更があった場合は、isChangedをTrueにする。
                        if (TemperatureSensorData[instanceNumber].IsStatusChanged())
                        {
                            isChanged = true;
                        }
                    }

                    // Walking backwards keeps the indices valid during removal, because deleting
                    // an entry shifts only the entries above it, and those have already been
                    // visited. A removed sensor returns only when Initialize rebuilds the list.
                    for (int instanceNumber = TemperatureSensorData.Count - 1; instanceNumber >= 0; instanceNumber--)
                    {
                        if (!TemperatureSensorData[instanceNumber].IsImplemented)
                        {
                            log.OutputLog(TraceLog.LogLevel.NOTICE, "SensorID:" + TemperatureSensorData[instanceNumber].sensorID.ToString() + " is removed from Monitoring target.");
                            TemperatureSensorData.Remove(TemperatureSensorData[instanceNumber]);
                        }
                    }

                    // Waitを行う
                    if (isChanged)
                    {
                        // Sleeps for waitTime milliseconds while still holding the lock and the
                        // open handle, so other callers wait at least that long whenever any
                        // status changed.
                        WaitTime();
                        // After the wait, an alert is sent only for a sensor that is still flagged
                        // as changed and whose change VerifyStatusChange confirms with the same
                        // handle.
                        for (int instanceNumber = 0; instanceNumber < TemperatureSensorData.Count; instanceNumber++)
                        {
                            // wait終了後、再チェック
                            if (TemperatureSensorData[instanceNumber].IsStatusChanged() && TemperatureSensorData[instanceNumber].VerifyStatusChange(handleFile))
                            {
                                TemperatureSensorData[instanceNumber].SendAlert();
                            }
                        }
                    }

                }
                catch (System.Exception e)
                {
                    // Any exception ends the poll early: sensors not yet reached keep their
                    // previous values, and alerts not yet sent in this pass are skipped.
                    log.OutputLog(TraceLog.LogLevel.ERROR, e.Message, ref updateInstanceLogLimit);
                    return;
                }
                finally
                {
                    // ファイルハンドルを閉じる
                    if (handleFile != Win32ApiAccessor.INVALID_HANDLE_VALUE)
                    {
                        // A failure to close is only logged, so it never escapes UpdateInstance.
                        try
                        {
                            rasDriver.CloseHandleFile(handleFile);
                        }
                        catch (System.Exception e)
                        {
                            log.OutputLog(TraceLog.LogLevel.ERROR, e.Message + " Failure to close handle file of Temperature sensor");
                        }
                    }

                    log.OutputLog(TraceLog.LogLevel.DEBUG, "Temperature sensor update is finished.");
                }
            }
        }

        /// <summary>
        /// Empties the shared list without taking syncObject; later polls then see no sensors until
        /// Initialize rebuilds the list.
        /// </summary>
        protected static void ClearListData()
        {
            TemperatureSensorData.Clear();
        }

        #region private メソッド

        /// <summary>
        /// Returns true when any threshold the status checks rely on is UNKNOWN: PECI sensors need
        /// only the four upper values, and every other type needs all eight, upper and lower.
        /// </summary>
        private bool IsThresholdUnknown(DetailSensorType detailSensorType)
        {
            if (detailSensorType == DetailSensorType.PECI)
            {
                if ((upperThresholdCritical == UNKNOWN) ||
                    (upperThresholdCriticalRecover == UNKNOWN) ||
                    (upperThresholdNonCritical == UNKNOWN) ||
                    (upperThresholdNonCriticalRecover == UNKNOWN))
                {
                    return true;
                }
            }
            else
            {
                if ((upperThresholdCritical == UNKNOWN) ||
                    (upperThresholdCriticalRecover == UNKNOWN) ||
                    (upperThresholdNonCritical == UNKNOWN) ||
                    (upperThresholdNonCriticalRecover == UNKNOWN) ||
                    (lowerThresholdCritical == UNKNOWN) ||
                    (lowerThresholdCriticalRecover == UNKNOWN) ||
                    (lowerThresholdNonCritical == UNKNOWN) ||
                    (lowerThresholdNonCriticalRecover == UNKNOWN))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// From UpperCritical the sensor stays critical until the reading falls to
        /// upperThresholdCriticalRecover or below, and it returns to Normal only at
        /// upperThresholdNonCriticalRecover or below. With critical-recover 85 and
        /// non-critical-recover 75: 87 stays UpperCritical, 85 gives UpperNonCritical and 75 gives
        /// Normal.
        /// </summary>
        private SensorStatus CheckStatusInUpperCriticalCase(int currentReading)
        {
            // Lower thresholds are consulted only for SYSTEM sensors in every status check, so a
            // sensor of any other type never reaches a lower status.
            if (currentReading <= lowerThresholdCritical && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerCritical;
            }
            else if (currentReading <= lowerThresholdNonCritical && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerNonCritical;
            }
            else if (currentReading <= upperThresholdNonCriticalRecover)
            {
                return SensorStatus.Normal;
            }
            else if (currentReading <= upperThresholdCriticalRecover)
            {
                return SensorStatus.UpperNonCritical;
            }
            else
            {
                return SensorStatus.UpperCritical;
            }
        }

        /// <summary>
        /// From UpperNonCritical the sensor returns to Normal only at
        /// upperThresholdNonCriticalRecover or below and escalates once the reading reaches
        /// upperThresholdCritical. With non-critical-recover 75 and critical 90, a reading of 78
        /// stays UpperNonCritical and 90 gives UpperCritical.
        /// </summary>
        private SensorStatus CheckStatusInUpperNonCriticalCase(int currentReading)
        {
            if (currentReading <= lowerThresholdCritical && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerCritical;
            }
            else if (currentReading <= lowerThresholdNonCritical && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerNonCritical;
            }
            else if (currentReading <= upperThresholdNonCriticalRecover)
            {
                return SensorStatus.Normal;
            }
            else if (currentReading < upperThresholdCritical)
            {
                return SensorStatus.UpperNonCritical;
            }
            else
            {
                return SensorStatus.UpperCritical;
            }
        }

        /// <summary>
        /// From Normal or Unknown, only the entry thresholds apply: a reading that reaches
        /// upperThresholdNonCritical enters UpperNonCritical, and one that reaches
        /// upperThresholdCritical enters UpperCritical. With non-critical 80, a reading of 78 stays
        /// Normal.
        /// </summary>
        private SensorStatus CheckStatusInNormalCase(int currentReading)
        {
            if (currentReading <= lowerThresholdCritical && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerCritical;
            }
            else if (currentReading <= lowerThresholdNonCritical && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerNonCritical;
            }
            else if (currentReading < upperThresholdNonCritical)
            {
                return SensorStatus.Normal;
            }
            else if (currentReading < upperThresholdCritical)
            {
                return SensorStatus.UpperNonCritical;
            }
            else
            {
                return SensorStatus.UpperCritical;
            }
        }

        /// <summary>
        /// From LowerNonCritical, a SYSTEM sensor stays low while the reading is below
        /// lowerThresholdNonCriticalRecover. With lower critical 2 and non-critical-recover 10, a
        /// reading of 8 stays LowerNonCritical, 10 gives Normal and 2 gives LowerCritical.
        /// </summary>
        private SensorStatus CheckStatusInLowerNonCriticalCase(int currentReading)
        {
            if (currentReading <= lowerThresholdCritical && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerCritical;
            }
            else if (currentReading < lowerThresholdNonCriticalRecover && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerNonCritical;
            }
            else if (currentReading < upperThresholdNonCritical)
            {
                return SensorStatus.Normal;
            }
            else if (currentReading < upperThresholdCritical)
            {
                return SensorStatus.UpperNonCritical;
            }
            else
            {
                return SensorStatus.UpperCritical;
            }
        }

        /// <summary>
        /// From LowerCritical, a SYSTEM sensor stays critical below lowerThresholdCriticalRecover
        /// and stays LowerNonCritical below lowerThresholdNonCriticalRecover. With recover values 5
        /// and 10, a reading of 4 stays LowerCritical and 7 gives LowerNonCritical; the upper
        /// checks use the entry thresholds, as in the Normal case.
        /// </summary>
        private SensorStatus CheckStatusInLowerCriticalCase(int currentReading)
        {
            if (currentReading < lowerThresholdCriticalRecover && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerCritical;
            }
            else if (currentReading < lowerThresholdNonCriticalRecover && detailSensorType == DetailSensorType.SYSTEM)
            {
                return SensorStatus.LowerNonCritical;
            }
            else if (currentReading < upperThresholdNonCritical)
            {
                return SensorStatus.Normal;
            }
            else if (currentReading < upperThresholdCritical)
            {
                return SensorStatus.UpperNonCritical;
            }
            else
            {
                return SensorStatus.UpperCritical;
            }
        }

        /// <summary>
        /// Blocks the polling thread while UpdateInstance holds syncObject; in this class, waitTime
        /// is set only by its initializer, to DEFAULT_WAIT_TIME.
        /// </summary>
        private static void WaitTime()
        {
            Thread.Sleep(waitTime);
        }

        #endregion

        #region instanceごとの操作メソッド
        // required
        // instanceで実行されるように
        protected override SensorStatus ObtainCurrentStatus(SensorStatus previousStatus)
        {
            // An unknown reading outranks everything else, and missing thresholds also give
            // Unknown without looking at the previous status; the missing-threshold case is logged
            // at INFO each time it is evaluated.
            if (currentReading == UNKNOWN)
            {
                return SensorStatus.Unknown;
            }
            else if (IsThresholdUnknown(detailSensorType) == true)
            {
                log.OutputLog(TraceLog.LogLevel.INFO, "Status check is not executed due to threshold value of " + Name + " not found");
                return SensorStatus.Unknown;
            }

            // The previous status chooses which thresholds apply, so the same reading can give
            // different results: 78 is Normal when coming from Normal, but UpperNonCritical when
            // coming from UpperNonCritical with a recover value of 75. Unknown is treated like
            // Normal, and any other previous status yields Unknown.
            if (previousStatus == SensorStatus.UpperCritical)
            {
                return CheckStatusInUpperCriticalCase(currentReading);  
            }
            else if (previousStatus == SensorStatus.UpperNonCritical)
            {
                return CheckStatusInUpperNonCriticalCase(currentReading);
            }
            else if (previousStatus == SensorStatus.Normal || previousStatus == SensorStatus.Unknown)
            {
                return CheckStatusInNormalCase(currentReading);
            }
            else if (previousStatus == SensorStatus.LowerNonCritical)
            {
                return CheckStatusInLowerNonCriticalCase(currentReading);
            }
            else if (previousStatus == SensorStatus.LowerCritical)
            {
                return CheckStatusInLowerCriticalCase(currentReading);
            }

            return SensorStatus.Unknown;
        }

        // required
        protected override int ObtainCurrentReading(IntPtr handleFile)
        {
            try
            {
                // The driver is queried with this sensor's control code and ID; both catch blocks
                // rethrow, so a not-implemented sensor or any other failure reaches the caller
                // with the same exception type.
                return rasDriver.GetCurrentReading(handleFile, ioControlCode, sensorID);
            }
            catch (SensorIsNotImplementedException sensorException)
            {
                throw sensorException;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Database用

        /// <summary>
        /// Localized sensor label placed in slot 4 of the non-SYSTEM alert layout.
        /// </summary>
        private struct AlertSensorName
        {
            public static readonly string Ja = "温度";
            public static readonly string En = "Temperature";
        }
        // required
        protected override object[] CreateAlertValues(string[] alertInfo, SoftWareInfomation.LocaleID localeID)
        {
            // Slots are positional, and their meaning depends on the branch: SYSTEM sensors fill
            // slots 0 to 3 and leave slot 4 null, while other types put a timestamp in slot 0,
            // null in slot 3 and the label in slot 4. ALERT_VALUE_NUMBER must therefore be at
            // least 5.
            object[] alertValues = new object[ALERT_VALUE_NUMBER];

            // A reading of 45 becomes "45 C." in slot 0, and the threshold text comes from
            // GetAlertThreshold applied to the ReturnedThreshold column of alertInfo.
            if (detailSensorType == DetailSensorType.SYSTEM)
            {
                // MonitoringValue = currentReading + " C."
                alertValues[0] = CurrentReading.ToString() + " C.";
                // SenserNumber = sensorNumber
                alertValues[1] = SensorNumber;
                // DeviceName = name
                alertValues[2] = Name;
                // Threshold = GetAlertThreshold(alertInfo) + " C."
                alertValues[3] = GetAlertThreshold(alertInfo[(int)AlertSending.TableItem.ReturnedThreshold]).ToString() + " C.";
            }
            else
            {
                // Date = DateTime.Now
                alertValues[0] = DateTime.Now;
                // SenserNumber = sensorNumber
                alertValues[1] = SensorNumber;
                // DeviceName = name
                alertValues[2] = Name;
                // Threshold = null
                alertValues[3] = null;
                // SensorName = 温度
                if (localeID == SoftWareInfomation.LocaleID.ja)
                {
                    // Only the ja locale gets the Japanese label; every other locale falls through
                    // to the English one.
                    alertValues[4] = AlertSensorName.Ja;
                }
                else
                {
                    alertValues[4] = AlertSensorName.En;
                }
            }

            return alertValues;
        }
        #endregion

        // システムで許容できる温度を取得する
        protected override void UpdateThreshold(IntPtr handleFile)
        {
            // Thresholds come from the registry for this sensor's ID and detail type, not from the
            // driver, so handleFile is not used here. All eight values are overwritten on each
            // poll, and a registry exception propagates into the catch in UpdateInstance, ending
            // that poll.
            TemperatureThreshold temperatureThresholdData = registryUtil.ObtainTemperatureThreshold(sensorID, detailSensorType);
            upperThresholdCritical = temperatureThresholdData.UpperCritical;
            upperThresholdCriticalRecover = temperatureThresholdData.UpperCriticalRecover;
            upperThresholdNonCritical = temperatureThresholdData.UpperNonCritical;
            upperThresholdNonCriticalRecover = temperatureThresholdData.UpperNonCriticalRecover;
            lowerThresholdCritical = temperatureThresholdData.LowerCritical;
            lowerThresholdCriticalRecover = temperatureThresholdData.LowerCriticalRecover;
            lowerThresholdNonCritical = temperatureThresholdData.LowerNonCritical;
            lowerThresholdNonCriticalRecover = temperatureThresholdData.LowerNonCriticalRecover;
        }
    }




}
