/*
 * Holds the fields of one alert and sets up a trace log in each constructor. ReportEvent writes
 * the alert to that log and, when asked, passes its ID, source, dump and values to the internal
 * EventLog class, which writes them to the system event log. ErrorCode starts at 7, and
 * ReportEvent only clears bits from it with AND masks, so its value after a call shows which steps
 * got through. Each Alert reads its own trace-log settings under the name "Alert" when it is
 * built, so the log is ready before any report.
 */
using System;
using TALBEZO.AS.Common.TraceLog;
using TALBEZO.AS.Common.TalbezoUtil;

namespace TALBEZO.AS.Common.Alert
{
    public class Alert
    {
        /// <summary>
        /// Backing field for ErrorCode. Only the constructors and ReportEvent change it, and
        /// ReportEvent only ever clears bits.
        /// </summary>
        private int errorCode;

        /// <summary>
        /// Trace log chosen by the constructor, from the "Alert" config or from the defaults. Every
        /// ReportEvent call writes to it.
        /// </summary>
        TraceLog.TraceLog log;

        public string TrapName { get; set; }

        /// <summary>
        /// EventLog.Report reads the top four bits of this ID as the severity, and a value of 0
        /// makes that report fail.
        /// </summary>
        public UInt32 EventID { get; set; }

        public string EventSource { get; set; }

        public string AlertType { get; set; }

        public string TalbezoKind { get; set; }

        public DateTime TimeStamp { get; set; }

        public string DetailInfo { get; set; }

        public string DealMethod { get; set; }

        /// <summary>
        /// Raw binary data attached to the event entry; the shorter constructor sets it to null.
        /// </summary>
        public Byte[] Dump { get; set; }

        public Object[] Values { get; set; }
        
        public int ErrorCode { get { return errorCode; } private set { errorCode = value; } }

        #region constructor
        /// <summary>
        /// Shorter form: DealMethod becomes an empty string and Dump becomes null, and the rest
        /// works as in the full constructor.
        /// </summary>
        public Alert(string trapName, UInt32 eventID, string eventSource, string alertType, string talbezoKind, DateTime timeStamp, string detailInfo, Object[] values)
        {
            // All three bits are set (binary 111) before any report, and ReportEvent clears them
            // one by one.
            this.ErrorCode = 7;

            //引数設定
            this.TrapName = trapName;
            this.EventID = eventID;
            this.EventSource = eventSource;
            this.AlertType = alertType;
            this.TalbezoKind = talbezoKind;
            this.TimeStamp = timeStamp;
            this.DetailInfo = detailInfo;

            //空文字で初期化
            this.DealMethod = "";

            //NULLで初期化
            this.Dump = null;

            //引数値の設定
            this.Values = values;

            #region traceLog
            //traceLogファイル関連
            //ファイルパス : %TalbezoDir%\log\Alert.log

            TraceLogConfig logConfig = null;
            try
            {
                // Any of the four exceptions caught below leaves logConfig null, so a config that
                // cannot be read falls back to the defaults instead of failing the constructor.
                logConfig = new TraceLogConfig("Alert");
            }
            catch (ObjectDisposedException objDisEx)
            {
            }
            catch (System.Security.SecurityException secEx)
            {
            }
            catch (System.IO.IOException ioEx)
            {
            }
            catch (UnauthorizedAccessException unAccEx)
            {
            }

            if (logConfig == null)
            {
                // Defaults are level 3, a size limit of 500 * 1024 = 512000 bytes and 2
                // generations, written to Alert.log under %TalbezoDir%.
                log = new TraceLog.TraceLog("%TalbezoDir%\\log\\Alert.log", TraceLog.TraceLog.Information, 500 * 1024, 2);
            }
            else
            {
                // A config that loads but is not valid gets the same defaults as a missing one.
                if (logConfig.IsValid)
                {
                    log = new TraceLog.TraceLog(logConfig.FilePath, logConfig.LogLevel, logConfig.MaxLogSize, logConfig.Generation);
                }
                else
                {
                    log = new TraceLog.TraceLog("%TalbezoDir%\\log\\Alert.log", TraceLog.TraceLog.Information, 500 * 1024, 2);
                }
            }

            #endregion
        }

        /// <summary>
        /// Full form that also takes DealMethod and Dump; the log setup below is the same as in the
        /// shorter constructor.
        /// </summary>
        public Alert(string trapName, UInt32 eventID, string eventSource, string alertType, string talbezoKind, DateTime timeStamp, string detailInfo, string dealMethod, Byte[] dump, object[] values)
        {
            this.ErrorCode = 7;

            //引数設定
            this.TrapName = trapName;
            this.EventID = eventID;
            this.EventSource = eventSource;
            this.AlertType = alertType;
            this.TalbezoKind = talbezoKind;
            this.TimeStamp = timeStamp;
            this.DetailInfo = detailInfo;
            this.DealMethod = dealMethod;
            this.Dump = dump;
            //引数値の設定
            this.Values = values;

            #region traceLog
            //traceLogファイル関連
            //ファイルパス : %TalbezoDir%\log\Alert.log

            TraceLogConfig logConfig = null;
            try
            {
                logConfig = new TraceLogConfig("Alert");
            }
            catch (ObjectDisposedException objDisEx)
            {
            }
            catch (System.Security.SecurityException secEx)
            {
            }
            catch (System.IO.IOException ioEx)
            {
            }
            catch (UnauthorizedAccessException unAccEx)
            {
            }

            if (logConfig == null)
            {
                log = new TraceLog.TraceLog("%TalbezoDir%\\log\\Alert.log", TraceLog.TraceLog.Information, 500 * 1024, 2);
            }
            else
            {
                if (logConfig.IsValid)
                {
                    log = new TraceLog.TraceLog(logConfig.FilePath, logConfig.LogLevel, logConfig.MaxLogSize, logConfig.Generation);
                }
                else
                {
                    log = new TraceLog.TraceLog("%TalbezoDir%\\log\\Alert.log", TraceLog.TraceLog.Information, 500 * 1024, 2);
                }
            }

            #endregion
        }
        #endregion

        #region インターフェースメソッド
        //イベントログへの書出し
        public bool ReportEvent(bool cimEnable, bool wmiEnable, bool eventLogEnable)
        {
            // Stays true unless the event log write is requested and fails; the ErrorCode bits are
            // tracked separately.
            bool result = true;

            //ReportEvent START *必須
            log.OutputLog(TraceLog.TraceLog.Information 
                            , "Report Method Start." + "\r\n" +
                               "TrapName   : " + this.TrapName + "\r\n" +
                               "EventID    : " + Convert.ToString(this.EventID, 16) + "\r\n" +
                               "EventSource: " + this.EventSource + "\r\n" +
                               "TimeStamp  : " + this.TimeStamp.ToString("yyyyMMddHHmmss.ffffff") );
            //DetailInfo START
            log.OutputLog(TraceLog.TraceLog.Debug
                            , "\r\nDetailInfo : " + this.DetailInfo + "\r\n" +
                                "DealMethod : " + this.DealMethod);

            // Clears bit 0, so the starting 7 becomes 6 (binary 110). The masks only clear bits,
            // so a second call on the same object can never set any bit back.
            ErrorCode &= Convert.ToInt32("110", 2);

            wmiEnable = true;
            // Clearing bit 1 in this branch takes ErrorCode from 6 to 4 (binary 100).
            if (wmiEnable)
            {
                //0をバスマスクするためにAND演算
                ErrorCode &= Convert.ToInt32("101", 2);
            }

            //EventLogEvent起動確認
            if (eventLogEnable)
            {
                //イベントログ登録
                EventLog eventLogIf = new EventLog(EventID, EventSource, Dump, Values);
                // A failed write leaves bit 2 set, so ErrorCode stays at 4 and the method returns
                // false.
                if (!eventLogIf.Report())
                {
                    result = false;
                    log.OutputLog(TraceLog.TraceLog.Error, "Report by EventLog failed.");
                }
                else
                {
                    //0をバスマスクするためにAND演算
                    ErrorCode &= Convert.ToInt32("011", 2);
                    log.OutputLog(TraceLog.TraceLog.Debug, "Report by EventLog");
                }
            }
            else
            {
                // With the event log turned off, bit 2 is cleared just as on success, so ErrorCode
                // reaches 0 and result stays true.
                ErrorCode &= Convert.ToInt32("011", 2);
            }
            //ReportEvent END *必須
            log.OutputLog(TraceLog.TraceLog.Information, "Report Method End.");
            // The return value reflects only the event log write; the other steps show only in
            // ErrorCode.
            return result;
        }
        #endregion
    }
}
