/*
 * Writes one alert as an entry in the system event log. The constructor stores the ID, source,
 * dump and values and sets up its own trace log under the name "AlertEventLog". Report then maps
 * the ID's top four bits to an entry type and calls the static
 * System.Diagnostics.EventLog.WriteEvent. Report returns false when the ID is 0, when its severity
 * nibble is not one of the three known values, or when the write throws one of the caught
 * exceptions; only the last two cases are logged.
 */
using System;
using TALBEZO.AS.Common.TraceLog;
using TALBEZO.AS.Common.TalbezoUtil;
using System.ComponentModel;

namespace TALBEZO.AS.Common.Alert
{
    /// <summary>
    /// This class has the same name as System.Diagnostics.EventLog, so the system class is always
    /// written with its full namespace in this file.
    /// </summary>
    internal class EventLog : IReport
    {
        /// <summary>
        /// Its own trace log, kept separate from the one in Alert.
        /// </summary>
        TraceLog.TraceLog log;
        
        UInt32 eventID;
        private string eventSource;
        private Byte[] dump;
        private Object[] values;

        /// <summary>
        /// Only stores the arguments; nothing is checked until Report runs.
        /// </summary>
        public EventLog(UInt32 _eventID, string _eventSource, Byte[] _dump, object[] _values)
        {
            this.eventID = _eventID;
            this.eventSource = _eventSource;
            this.dump = _dump;
            this.values = _values;

            #region traceLog
            //traceLogファイル関連
            //ファイルパス : %TalbezoDir%\log\AlertEventLog.log

            TraceLogConfig logConfig = null;
            // If the config cannot be read, defaults are used, written to AlertEventLog.log under
            // %TalbezoDir%.
            try
            {
                // A failure of the kinds caught below leaves logConfig null, and the code then
                // falls back to the defaults.
                logConfig = new TraceLogConfig("AlertEventLog");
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
                log = new TraceLog.TraceLog("%TalbezoDir%\\log\\AlertEventLog.log", TraceLog.TraceLog.Information, 500 * 1024, 2);
            }
            else
            {
                // A config that loads but is not valid gets the same defaults.
                if (logConfig.IsValid)
                {
                    log = new TraceLog.TraceLog(logConfig.FilePath, logConfig.LogLevel, logConfig.MaxLogSize, logConfig.Generation);
                }
                else
                {
                    log = new TraceLog.TraceLog("%TalbezoDir%\\log\\AlertEventLog.log", TraceLog.TraceLog.Information, 500 * 1024, 2);
                }
            }

            #endregion
        }

        #region インターフェースメソッド

        public bool Report()
        {
            bool result = true;
            //EventIDが0なら異常終了。
            if (this.eventID == 0)
            {
                // Returns before anything is logged, so a zero ID leaves no trace in this log.
                return false;
            }
            //Event種別判定
            System.Diagnostics.EventLogEntryType evetnLogEntryType;
            // Only the top four bits matter: 0xC0000005 masks to 0xC0000000 and becomes an Error.
            // 0xE0000001 masks to 0xE0000000 and matches none of the three cases, so it is
            // rejected even though its top two bits are set.
            if ((this.eventID & 0xF0000000) == 0xC0000000)
            {
                //Error
                evetnLogEntryType = System.Diagnostics.EventLogEntryType.Error;
            }
            else if ((this.eventID & 0xF0000000) == 0x80000000)
            {
                //Warning
                evetnLogEntryType = System.Diagnostics.EventLogEntryType.Warning;
            }
            else if ((this.eventID & 0xF0000000) == 0x40000000)
            {
                //Informational
                evetnLogEntryType = System.Diagnostics.EventLogEntryType.Information;
            }
            else
            {
                // IDs whose top nibble is 0 or any other unlisted value end here, and the ID is
                // logged in hex.
                log.OutputLog(TraceLog.TraceLog.Error, "EventID is invalid value. {0:X}", this.eventID);
                return false;
            }

            try
            {
                // The ID is widened to long without changing its value, so the severity bits reach
                // the event log as given. Category is 0. Mono's event log refuses IDs with customer or
                // facility bits (it takes 16-bit event IDs only), so those bits are left out there.
                long instanceId = Type.GetType("Mono.Runtime") == null ? this.eventID : this.eventID & 0xC000FFFF;
                // Under Mono, 0xC0040005 is sent as 0xC0000005: the severity bits and the low 16
                // bits stay, and the bits between them are cleared.
                System.Diagnostics.EventLog.WriteEvent(eventSource, new System.Diagnostics.EventInstance(instanceId, 0, evetnLogEntryType), this.dump, this.values);
            }
            catch (ArgumentNullException argEx)
            {
                // ArgumentNullException has to be caught before ArgumentException, its base class,
                // or the compiler rejects the later clause.
                log.OutputLog(TraceLog.TraceLog.Error, "An ArgumentNullException occurred at Writing EventLog. Message: " + argEx.Message + " StackTrace: " + argEx.StackTrace);
                result = false;
            }
            catch (ArgumentException argEx)
            {
                log.OutputLog(TraceLog.TraceLog.Error, "An ArgumentException occurred at Writing EventLog. Message: " + argEx.Message + " StackTrace: " + argEx.StackTrace);
                result = false;
            }
            catch (InvalidOperationException ioEx)
            {
                log.OutputLog(TraceLog.TraceLog.Error, "An InvalidOperationException occurred at Writing EventLog. Message: " + ioEx.Message + " StackTrace: " + ioEx.StackTrace);
                result = false;
            }
            catch (Win32Exception w32Ex)
            {
                // The Win32 error code is added to the message. Each caught failure sets result to
                // false and still reaches the end log line below.
                log.OutputLog(TraceLog.TraceLog.Error, "A Win32Exception occurred at Writing EventLog. Message: " + w32Ex.Message + " StackTrace: " + w32Ex.StackTrace + "ErrorCode: " + w32Ex.ErrorCode.ToString());
                result = false;
            }
            // Logged after a write attempt, whether it succeeded or not, but not on the two early
            // returns.
            log.OutputLog(TraceLog.TraceLog.Information, "WriteEvent end.");
            return result;
        }
        #endregion
    }
}
