/*
 * Represents one monitored event, identified by event type, source and event ID, as a registry key
 * under the event-log root, and loads or saves its settings there. The constructor builds the key
 * path, notes whether the key already exists, and binds an EventSetting and an EventDestSetting to
 * that same key. ReportIDs and GroupIDs pass straight through to the destination setting.
 * getProperties reads the manual flag and then has both settings load their values. setProperties
 * either creates the whole key tree with default watch values or updates the two settings,
 * depending on the existence noted at construction.
 */
using System;
using System.IO;
using Microsoft.Win32;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.EventLogManagement
{
	public class EventLog
	{
		private string				m_EventType;
		private string				m_Source;
		private string				m_EventID;
		private string				m_regKey;
		/// <summary>
		/// Set once in the constructor and never refreshed, so it still reads false after a
		/// successful Create.
		/// </summary>
		private bool				m_bExist;
		/// <summary>
		/// Starts as FALSE_MANUFLAG; getProperties replaces it with the registry value, or with
		/// INVALID_MANUFLAG when the read fails.
		/// </summary>
		private uint				m_ManuFlag;

		private EventSetting		m_EventSet;
		private EventDestSetting	m_DestSet;

		public string EventType
		{
			get
			{
				return this.m_EventType;
			}
		}
		public string Source
		{
			get
			{
				return this.m_Source;
			}
		}
		public string EventID
		{
			get
			{
				return this.m_EventID;
			}
		}
		public string EventKey
		{
			get { return this.m_regKey; }
		}
		public bool Exist
		{
			get { return this.m_bExist; }
		}
		public uint ManuFlag
		{
			get { return m_ManuFlag; }
			set { m_ManuFlag = value; }
		}
		public string[] ReportIDs
		{
			set
			{
				// Stored on the destination setting only; nothing reaches the registry until
				// setProperties runs.
				m_DestSet.ReportIDs =	value;
			}
			get
			{
				return	m_DestSet.ReportIDs;
			}
		}
		public string[] GroupIDs
		{
			set
			{
				m_DestSet.GroupIDs = value;
			}
			get
			{
				return m_DestSet.GroupIDs;
			}
		}
		public EventSetting EventSet
		{
			get
			{
				return m_EventSet;
			}
			set
			{
				m_EventSet = value;
			}
		}

		public EventLog(string strEventType, string strSource, string strEventID)
		{
			m_EventType = strEventType;
			m_Source = strSource;
			m_EventID = strEventID;
			// Example: type "Application", source "Srv" and ID "4000C001" give the root followed
			// by \Application\Srv\4000C001.
			m_regKey = AMConstVar.REG_KEY_EVENTLOG +
				"\\" + EventType +
				"\\" + Source +
				"\\" + EventID;
			m_bExist = AMCommFun.checkSubKey(m_regKey);

			m_ManuFlag = AMConstVar.FALSE_MANUFLAG;

			// Create EventSetting
			m_EventSet = new EventSetting(m_regKey, EventType, Source, EventID);
			m_EventSet.Exist = m_bExist;

			// TrapNameのデフォルト値を設定する。
			try {
				// EventID is parsed as hex and only the low 16 bits are kept, printed in decimal.
				// Example: "4000C001" gives 0x4000C001 & 0xFFFF = 0xC001 = 49153, so the default
				// is "Srv(49153)". An ID that is not hex, or is too large for a uint, throws, and
				// the default falls back to empty.
				m_EventSet.TrapNameDef = Source + "(" + (Convert.ToUInt32(EventID, 16) & 0xFFFF) + ")";
            }
			catch
			{
                m_EventSet.TrapNameDef = string.Empty;
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#EventLog:\tCreate TrapNameDef failed.(" + m_regKey + ")");
			}

			// Create DestSetting
			m_DestSet = new EventDestSetting(m_regKey);
		}

		private uint getManuFlag()
		{
			Object typeObj = null;
			bool bRet = false;
			uint manuFlag = CALTETIX.TELTELOR.AM.Common.AMConstVar.INVALID_MANUFLAG;
			try
			{
				// INVALID_MANUFLAG is passed as the default value. A failed read or a failed
				// conversion both leave manuFlag at INVALID_MANUFLAG instead of throwing.
				bRet = AMCommFun.getRegData(m_regKey,
					AMConstVar.REG_VALUE_MANUFLAG,
					CALTETIX.TELTELOR.AM.Common.AMConstVar.INVALID_MANUFLAG,
					out typeObj
				);
				if (!bRet)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getManuFlag:\tgetRegData failed.");
				}
				else
				{
					manuFlag = Convert.ToUInt32(typeObj);
				}
			}
			catch (Exception e)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getManuFlag:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
			}
			return manuFlag;
		}

		/// <summary>
		/// A bad manual flag is not treated as a failure here. The event setting loads first, and
		/// the destination setting is read only if that succeeds.
		/// </summary>
		public bool getProperties()
		{
			// for EventLog
			m_ManuFlag = getManuFlag();

			// for EventSetting
			if (!m_EventSet.getProperties())
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getProperties:\tGet properties of event setting failed.");
				return false;
			}

			// for DestSetting
			if (!m_DestSet.getProperties())
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getProperties:\tGet properties of destination setting failed.");
				return false;
			}

			return true;
		}

		public bool setProperties()
		{
			bool bRet = false;

			// Check exist
			if (!m_bExist)
			{
				// Create NEW reg data
				if (m_ManuFlag == AMConstVar.INVALID_MANUFLAG)
				{
					Recorder.record(string.Format(ErrorMessage.GetErrorMessage(1010),EventType,Source,EventID));
				}
				bRet = Create();
			}
			else
			{
				if (m_ManuFlag == AMConstVar.INVALID_MANUFLAG)
				{
					Recorder.record(string.Format(ErrorMessage.GetErrorMessage(1009), EventType, Source, EventID));
				}
				// Update reg data
				bRet = Update();
			}
			return bRet;
		}

		private bool Create()
		{
			bool bRet = false;

			// Create EventLog
			if (!AMCommFun.CreateSubKey(m_regKey))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tCreateSubKey failed.(" + m_regKey + ")");
				return bRet;
			}
			// The flag value is written only when it is TRUE_MANUFLAG, and the result of
			// setRegData is ignored. Other values leave the registry value absent.
			if (m_ManuFlag==AMConstVar.TRUE_MANUFLAG)
			{
				AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_MANUFLAG, m_ManuFlag , RegistryValueKind.DWord);
			}
			// Create WatchSetting
			string WatchKey = m_regKey + CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_KEY_WATCHSETTING;
			if (!CreateWatchSetting(WatchKey))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tCreateWatchSetting failed.(EventType=" + m_EventType + ", Source=" + m_Source + ", Event=" + m_EventID + ")");
			}
			// Create EventSetting
			else if (!m_EventSet.Create())
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tCreate event setting failed.(EventType=" + m_EventType + ", Source=" + m_Source + ", Event=" + m_EventID + ")");
			}
			// Create DestSetting
			else if (!m_DestSet.Create())
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tCreate destination settings failed.(EventType=" + m_EventType + ", Source=" + m_Source + ", Event=" + m_EventID + ")");
			}
			else
			{
				bRet = true;
			}

			// Delete All reg data if error occur
			if (!bRet)
			{
				AMCommFun.delRegTree(m_regKey);
			}

			return bRet;
		}

		/// <summary>
		/// Writes the default watch values as DWords: filtering method 0, last time 0, suppress
		/// time 0, threshold 1 and watch time 1. It stops at the first failed write, and Create
		/// then deletes the partial tree.
		/// </summary>
		private bool CreateWatchSetting(string strKey)
		{
			bool bRet = false;

			bRet = AMCommFun.CreateSubKey(strKey);
			if (!bRet)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#CreateWatchSetting:\tCreateSubKey failed.(" + strKey + ")");
				return false;
			}

			bRet = AMCommFun.setRegData(strKey, CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_FILTERINGMETHOD, 0, RegistryValueKind.DWord);
			if (!bRet)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#CreateWatchSetting:\tsetRegData failed.(" + CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_FILTERINGMETHOD + ")");
				return false;
			}
			bRet = AMCommFun.setRegData(strKey, CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_LASTTIME, 0, RegistryValueKind.DWord);
			if (!bRet)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#CreateWatchSetting:\tsetRegData failed.(" + CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_LASTTIME + ")");
				return false;
			}
			bRet = AMCommFun.setRegData(strKey, CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_SUPPRESTIME, 0, RegistryValueKind.DWord);
			if (!bRet)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#CreateWatchSetting:\tsetRegData failed.(" + CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_SUPPRESTIME + ")");
				return false;
			}
			bRet = AMCommFun.setRegData(strKey, CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_THRESHOLD, 1, RegistryValueKind.DWord);
			if (!bRet)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#CreateWatchSetting:\tsetRegData failed.(" + CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_THRESHOLD + ")");
				return false;
			}
			bRet = AMCommFun.setRegData(strKey, CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_WATCHTIME, 1, RegistryValueKind.DWord);
			if (!bRet)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#CreateWatchSetting:\tsetRegData failed.(" + CALTETIX.TELTELOR.AM.Common.AMConstVar.REG_VALUE_WATCHTIME + ")");
				return false;
			}

			return true;
		}

		private bool Update()
		{
			// The destination setting is updated only after the event setting succeeds. There is
			// no rollback, so a destination failure leaves the event setting already changed.
			if (!m_EventSet.Update())
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Update:\tUpdate event setting failed.(EventType=" + m_EventType + ", Source=" + m_Source + ", Event=" + m_EventID + ")");
				return false;
			}
			if (!m_DestSet.Update())
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Update:\tSet destination failed.(EventType=" + m_EventType + ", Source=" + m_Source + ", Event=" + m_EventID + ")");
				return false;
			}
			return true;
		}
	}
}
