/*
 * Reads and writes the action and trap-name settings of one event-log alert rule in the registry,
 * under a key made from the rule key plus a fixed suffix. The constructor fixes that key and marks
 * the action as not given. The owner then either loads stored values with getProperties, or sets
 * Exist and the values and calls Create for a new rule or Update for an existing one. Update
 * decides for each value whether to fill a default, keep the stored data or write the given value,
 * and it records a message for each value it fills or skips. Create makes the subkey, runs Update,
 * then writes fixed initial values, stopping at the first failure without undoing earlier writes.
 */
using System;
using Microsoft.Win32;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.EventLogManagement
{	
	/// <summary>
	/// Action and trap name of one alert rule, stored under the rule key plus
	/// REG_KEY_EVENTLOGSETTING. Exist has to be set by the owner before Update or Create, because
	/// it decides whether defaults are applied.
	/// </summary>
	public class EventSetting
	{
		/// <summary>
		/// Full registry path of this rule's settings, built once in the constructor and never
		/// changed afterwards.
		/// </summary>
		private string	m_regKey;
		private string	m_EventType;
		private string	m_Source;
		private string	m_EventID;
		private uint	m_Action;
		private string	m_TrapName;
		/// <summary>
		/// Default trap name that Update copies into m_TrapName for a new rule whose trap name is
		/// empty; the constructor does not set it.
		/// </summary>
		private string	m_TrapNameDef;
		/// <summary>
		/// Chooses Update's behaviour for missing values: false fills defaults, true leaves the
		/// stored registry values alone.
		/// </summary>
		private bool	m_bExist;

		// Property
		public string RegKey
		{
			get { return m_regKey; }
		}
		public string EventType
		{
			get { return m_EventType; }
			set { m_EventType = value; }
		}
		public string Source
		{
			get { return m_Source; }
			set { m_Source = value; }
		}
		public string EventID
		{
			get { return m_EventID; }
			set { m_EventID = value; }
		}
		public uint Action
		{
			get { return m_Action; }
			set { m_Action = value; }
		}
		public string TrapName
		{
			get { return m_TrapName; }
			set { m_TrapName = value; }
		}
		public string TrapNameDef
		{ 
			get { return m_TrapNameDef; }
			set { m_TrapNameDef = value; }
		}
		public bool Exist
		{
			get { return m_bExist; }
			set { m_bExist = value; }
		}

		public EventSetting(string strEventKey, string EventType, string Source, string EventID)
		{
			// The suffix is joined with plain concatenation and no separator is added here, so the
			// rule key must already be in the form the suffix expects.
			m_regKey = strEventKey + AMConstVar.REG_KEY_EVENTLOGSETTING;
			m_EventType = EventType;
			m_Source = Source;
			m_EventID = EventID;
			// INVALID_ACTION marks "not given". Update uses it to tell whether to apply the
			// default or to leave the stored value.
			m_Action = CALTETIX.TELTELOR.AM.Common.AMConstVar.INVALID_ACTION;
			// An empty trap name plays the same "not given" role for TrapName that INVALID_ACTION
			// plays for Action.
			m_TrapName = string.Empty;
		}

		/// <summary>
		/// Missing values read as Action.NONE and an empty trap name. Any read failure or exception
		/// returns false, and fields read before that point keep their new values.
		/// </summary>
		public bool getProperties()
		{
			Object typeObj = null;
			bool bRet = false;

			try
			{
				// Get Action
				bRet = AMCommFun.getRegData(m_regKey, AMConstVar.REG_VALUE_ACTION, AMConstVar.Action.NONE, out typeObj);
				if (!bRet)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getProperties:\tGetRegData failed.(" + AMConstVar.REG_VALUE_ACTION + ")");
					return false;
				}
				// Convert.ToUInt32 throws on a value that is not numeric or is negative, so that
				// case ends in the catch and returns false with m_Action unchanged.
				m_Action = Convert.ToUInt32(typeObj);

				// Get TrapName
				bRet = AMCommFun.getRegData(m_regKey, AMConstVar.REG_VALUE_TRAPNAME, string.Empty, out typeObj);
				if (!bRet)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getProperties:\tGetRegData failed.(" + AMConstVar.REG_VALUE_TRAPNAME + ")");
					return false;
				}
				// A stored value of another type is kept as its text form.
				m_TrapName = typeObj.ToString();
			}
			catch (Exception e)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#getProperties:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Update runs before the remaining values so that Action and TrapName defaults are written
		/// first. If a write fails here, the caller deletes the whole rule tree.
		/// </summary>
		public bool Create()
		{
			// Create EventSetting	
			if (!AMCommFun.CreateSubKey(m_regKey))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tCreateSubKey failed.(" + m_regKey + ")");
				return false;
			}

			// Update Action and TrapName
			if (!Update())
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tFailed in setting input value to registry.");
				return false;
			}

			// 以下、USER格納領域作成
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_ALERTTYPE, AMConstVar.STRING_DEFAULT, RegistryValueKind.String))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_ALERTTYPE + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_CRITICALMESSAGE, string.Empty, RegistryValueKind.String))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_CRITICALMESSAGE + ")");
				return false;
			}
			if (! AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_ESMKIND, AMConstVar.STRING_USERDEFINED, RegistryValueKind.String))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_ESMKIND + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_MARKFLAG, 0, RegistryValueKind.DWord))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_MARKFLAG + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_OID, string.Empty, RegistryValueKind.String))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_OID + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_SYSTEMDEFINED, 0, RegistryValueKind.DWord))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_SYSTEMDEFINED + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_ALIVELEVEL, 7, RegistryValueKind.DWord))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_ALIVELEVEL + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_OBSTACLEKIND, 3, RegistryValueKind.DWord))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_OBSTACLEKIND + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_FACTORCODE, AMConstVar.STRING_73, RegistryValueKind.String))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_FACTORCODE + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_DETAIL, string.Empty, RegistryValueKind.String))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_DETAIL + ")");
				return false;
			}
			if (!AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_RECOVERYACTION, string.Empty, RegistryValueKind.String))
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Create:\tsetRegData failed.(" + AMConstVar.REG_VALUE_RECOVERYACTION + ")");
				return false;
			}

			return true;
		}
	
		public bool Update()
		{
			bool bRet = false;

			//----Action
			if(m_Action == CALTETIX.TELTELOR.AM.Common.AMConstVar.INVALID_ACTION)
			{
				if (!Exist)
				{
					m_Action = (uint)AMConstVar.Action.NONE;
					Recorder.record(string.Format(ErrorMessage.GetErrorMessage(1012), EventType, Source, EventID));
				}
				else
				{
					// m_Action is still INVALID_ACTION here, so the next block skips the write and
					// the stored value survives.
					Recorder.record(string.Format(ErrorMessage.GetErrorMessage(1011), EventType, Source, EventID));
				}
			}
			
			// Written only if the action is valid. For an existing rule, this skips writing
			// INVALID_ACTION over the stored value.
			if (m_Action != CALTETIX.TELTELOR.AM.Common.AMConstVar.INVALID_ACTION)
			{
				bRet = AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_ACTION, m_Action, RegistryValueKind.DWord);
				if (!bRet)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Update:\tsetRegData failed.(" + AMConstVar.REG_VALUE_ACTION + ")");
					return false;
				}
			}
			//----TrapName
			if (m_TrapName == string.Empty)
			{
				if(!Exist)
				{
					m_TrapName = m_TrapNameDef;
					Recorder.record(string.Format(ErrorMessage.GetErrorMessage(1014), EventType, Source, EventID, m_TrapName));
				}
				else
				{
					Recorder.record(string.Format(ErrorMessage.GetErrorMessage(1013), EventType, Source, EventID));
				}
			}
			
			// When TrapNameDef was also empty, a new rule gets no TrapName value at all.
			if (m_TrapName != string.Empty)
			{
				bRet = AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_TRAPNAME, m_TrapName, RegistryValueKind.String);
				if (!bRet)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, this.GetType().ToString() + "#Update:\tsetRegData failed.(" + AMConstVar.REG_VALUE_TRAPNAME + ")");
					return false;
				}
			}

			// True means every write that was attempted succeeded; a skipped value also counts as
			// success.
			return true;
		}
	}
}
