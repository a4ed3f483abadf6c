/*
 * Looks up the alert definition for one sensor status change in a comma-separated table and raises
 * it as an Alert. The constructor records the sensor's type, detail type, shutdown mode and the
 * previous and current status, then picks the Japanese or English table and its encoding.
 * GetAlertData checks the file size and returns the first row that CheckAlertDataCondition
 * accepts. isEnable tells whether a row was found. Send turns that row plus the caller's values
 * into an Alert and logs the outcome.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using TALBEZO.AS.Common.Alert;

namespace TALBEZO.AS.Provider.WS {
    public class AlertSending {
        /// <summary>
        /// Encoding name passed to Encoding.GetEncoding when the Japanese alert table is read.
        /// </summary>
        private static String SIFT_JIS = "shift_jis";
        private static String UTF8 = "UTF-8";
        /// <summary>
        /// Size bound in bytes; CheckFileSize rejects files of this size or larger, so a 51200-byte
        /// file is refused and a 51199-byte file is read.
        /// </summary>
        private static long ALERT_FILE_SIZE_LIMIT = 51200;
        private static TraceLogWS log = TraceLogWS.GetInstance();

        /// <summary>
        /// Column positions in a row of the alert table. The first five columns select the row;
        /// EventID through DealMethod feed the Alert built in Send.
        /// </summary>
        public enum TableItem : int {
            SensorType = 0,
            DetailType,
            OperationOfError,
            PreviousStatus,
            CurrentStatus,
            EventID,
            TrapName,
            EventSource,
            AlertType,
            TALBEZOKind,
            DetailInfo,
            DealMethod,
            ReturnedThreshold
        }

        private String sensorName;
        /// <summary>
        /// The matched table row, or null when the file was missing, too large, unreadable or had
        /// no matching row.
        /// </summary>
        private String[] alertInfo;
        protected String alertDataSorce;
        protected String languageCode;
        private TALBEZO_Sensor.SensorStatus previousStatus;
        private TALBEZO_Sensor.SensorStatus currentStatus;
        private TALBEZO_Sensor.SensorType type;
        private TALBEZO_Sensor.DetailSensorType detailType;
        private TALBEZO_Sensor.ErrorResponse errorResponse;

        /// <summary>
        /// True only when the constructor's lookup found a row. Send reads alertInfo without a null
        /// check, so it needs this to be true.
        /// </summary>
        public Boolean isEnable {
            get {
                if (alertInfo == null) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns the field itself, so Send's in-place "N/A" blanking is visible through this
        /// property.
        /// </summary>
        public String[] AlertInfo {
            get { return alertInfo; }
        }

        /// <summary>
        /// Leaves every field at its default. alertInfo is private and set only by the public
        /// constructor, so instances built this way report isEnable as false.
        /// </summary>
        protected AlertSending() { }

        public AlertSending(TALBEZO_Sensor sensorInstance,
                TALBEZO_Sensor.SensorStatus previousStatus, 
                TALBEZO_Sensor.SensorStatus currentStatus,
                SoftWareInfomation.LocaleID localeID) {
            this.previousStatus = previousStatus;
            this.currentStatus = currentStatus;
            this.type = sensorInstance.Type;
            this.detailType = sensorInstance.DetailType;
            this.sensorName = sensorInstance.Name;
            // The ja locale uses Shift_JIS and the Japanese table; every other locale uses UTF-8
            // and the English table.
            if (localeID == SoftWareInfomation.LocaleID.ja) {
                this.languageCode = SIFT_JIS;
                this.alertDataSorce = SoftWareInfomation.ALERT_FILE_JA;
            }
            else {
                this.languageCode = UTF8;
                this.alertDataSorce = SoftWareInfomation.ALERT_FILE_EN;
            }
            // Sets the value matched against the OperationOfError column.
            if (!sensorInstance.IsShutdown) {
                this.errorResponse = TALBEZO_Sensor.ErrorResponse.NonShutdown;
            }
            else {
                this.errorResponse = TALBEZO_Sensor.ErrorResponse.Shutdown;
            }
            // Must run last, because GetAlertData reads the path, encoding, type, detail type,
            // statuses and errorResponse assigned above.
            this.alertInfo = GetAlertData();
        }

        public void Send(Object[] values) {
            UInt32 alertID = 0;
            // Rewrites "N/A" cells to empty strings in the stored row, so a later Send on the same
            // object sees the blanked values.
            for (int index = 0; index < alertInfo.Length; index++) {
                if (alertInfo[index] == "N/A") {
                    alertInfo[index] = "";
                }
            }
            try {
                // EventID is parsed as hexadecimal, so "1A2B" gives 6699. A parse failure is
                // caught below and logged, and no alert is sent.
                alertID = Convert.ToUInt32(alertInfo[(int)TableItem.EventID], 16);
                Alert alertEvent = new Alert(alertInfo[(int)TableItem.TrapName],
                        alertID,
                        alertInfo[(int)TableItem.EventSource],
                        alertInfo[(int)TableItem.AlertType],
                        alertInfo[(int)TableItem.TALBEZOKind],
                        DateTime.Now,
                        alertInfo[(int)TableItem.DetailInfo],
                        alertInfo[(int)TableItem.DealMethod],
                        null,
                        values);

                // On failure the Alert's error code is logged in hex and the method returns before
                // the success message.
                if (!alertEvent.ReportEvent(true, true, true)) {
                    log.OutputLog(TraceLogWS.LEVEL_Error, "Failure to alert sending. [AlertID]:0x" + Convert.ToString(alertID, 16) + " [ErrorCode]:0x" + String.Format("{0:X2}", alertEvent.ErrorCode));
                    return;
                }
            } catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to alert sending.");
                return;
            }
            log.OutputLog((uint)SoftWareInfomation.LogLevel.INFO, "Success to alert sending. [AlertID]:0x" + Convert.ToString(alertID, 16));
        }

        /// <summary>
        /// Scans the rows in file order and returns the first match, so a specific row must come
        /// before a row that matches the same case through "Undefined". Returns null on a
        /// size-check failure, on any read exception or when no row matches.
        /// </summary>
        private String[] GetAlertData() {
            TextFieldParser tfp = null;

            if (!CheckFileSize()) { 
               return null;
            }

            try {
                tfp = new TextFieldParser(alertDataSorce, Encoding.GetEncoding(languageCode));
                tfp.TextFieldType = FieldType.Delimited;
                // The comma is the only delimiter. TextFieldParser splits rows into fields and, by
                // default, honors quoted fields.
                tfp.Delimiters = new String[] { "," };

                while (!tfp.EndOfData) {
                    String[] row = tfp.ReadFields();
                    if (CheckAlertDataCondition(row)) {
                        return row;
                    }
                }
            } catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message);
                return null;
            } finally {
                // Runs on every exit, including the early return of a matching row, so the file is
                // always released.
                if (tfp != null) {
                    tfp.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false, after logging, when the file is missing, is at least
        /// ALERT_FILE_SIZE_LIMIT bytes long, or cannot be inspected.
        /// </summary>
        private bool CheckFileSize() {
            FileInfo cFileInfo = null;
            try {
                cFileInfo = new FileInfo(alertDataSorce);
                cFileInfo.Refresh();
                if (!cFileInfo.Exists) {
                    log.OutputLog(TraceLogWS.LEVEL_Error, "Alert infomation is not found.");
                    return false;
                }
                if (ALERT_FILE_SIZE_LIMIT <= cFileInfo.Length) {
                    log.OutputLog(TraceLogWS.LEVEL_Error, "Alert infomation is not correct.");
                    return false;
                }
            } catch (Exception e) {
                log.OutputLog(TraceLogWS.LEVEL_Error, e.Message + " Failure to get alert information");
                return false;
            }
                       
            return true;
        }

        /// <summary>
        /// Enum values are compared by their ToString names. DetailType and OperationOfError also
        /// accept the "Undefined" name as a wildcard, while both statuses must match exactly. For a
        /// non-shutdown fan going from Normal to LowerNonCritical, the row
        /// "Fan,Undefined,Undefined,Normal,LowerNonCritical,…" matches. A row with fewer than five
        /// fields throws here, and GetAlertData catches that and stops the search with null.
        /// </summary>
        private Boolean CheckAlertDataCondition(String[] alertData) {
            if (alertData[(int)TableItem.SensorType] == type.ToString()) {
                if (alertData[(int)TableItem.DetailType] == detailType.ToString() ||
                        alertData[(int)TableItem.DetailType] == TALBEZO_Sensor.DetailSensorType.Undefined.ToString()) {
                    if (alertData[(int)TableItem.OperationOfError] == errorResponse.ToString() ||
                            alertData[(int)TableItem.OperationOfError] == TALBEZO_Sensor.ErrorResponse.Undefined.ToString()) {
                        if (alertData[(int)TableItem.PreviousStatus] == previousStatus.ToString() &&
                            alertData[(int)TableItem.CurrentStatus] == currentStatus.ToString()) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
