/*
 * Reads and writes one report destination's settings under a registry key built from its report
 * ID. Destination covers the method value, the comment and the AddressSet flag, plus creating the
 * key together with its Schedule and Address subkeys. DestTCPIP adds a host and port stored in the
 * Address subkey. The constructor checks once whether the key exists, and that flag decides
 * whether setProperties creates or only updates. Calls that fail are logged and reported as false,
 * not thrown, except where noted below.
 */
using System;
using Microsoft.Win32;

namespace CALTETIX.TELTELOR.AM
{
	namespace DestinationManagement
	{
		using CALTETIX.TELTELOR.AM.Common;
		/// <summary>
		/// Holds one report ID, its registry key path and its method value. Only Update and Create
		/// write anything to the registry.
		/// </summary>
		internal class Destination
		{
			protected string m_ReportID;
			protected string m_Method;
			protected string m_Comment;
			/// <summary>
			/// Set only in the constructor. Create does not change it, so after a successful Create
			/// the object still reports the destination as new.
			/// </summary>
			protected bool   m_bExist;
			protected string m_RegKey;
			
			/* ReportID プロパティ */
			public string ReportID {
				get { return m_ReportID; }
				set { m_ReportID = value; }
			}

			/* Method プロパティ */
			public string Method {
				get { return m_Method; }
				set { m_Method = value; }
			}

			/* Comment プロパティ */
			public string Comment {
				set { m_Comment = value; }
			}
			
			/* RegKey プロパティ */
			public string RegKey {
				get { return m_RegKey; }
			}

			/* Exist プロパティ */
			public bool Exist {
				get { return m_bExist; }
			}
	
			/// <summary>
			/// Constructor 初期化処理(レジストリから現在の設定値の取得をふくむ)
			/// </summary>
			public Destination(string strReportID)
			{
				m_Comment     = string.Empty;
				m_ReportID    = strReportID;
				// The key is the destination list key, a backslash and the report ID. For example,
				// ID "R1" gives REG_KEY_DS_ID_LIST + "\R1". Subkeys are appended to this path
				// later.
				m_RegKey      = AMConstVar.REG_KEY_DS_ID_LIST + "\\" + m_ReportID;
				m_bExist      = AMCommFun.checkSubKey(m_RegKey);			// 宛先の設定があるかのチェック。

				m_Method      = string.Empty;
				// Method is read from the registry only when the key exists. Otherwise it stays
				// empty until a caller sets the property.
				if(m_bExist) {
					m_Method = getMethod();
				}
			}
			// ここまで

			/// <summary>
			/// 次の値をRegistryから取得
			///  m_Method の値
			/// </summary>
			private string getMethod()
			{
				object Value = null;
				string strMethod = string.Empty;
				
				// If the read fails, the failure is logged and an empty string is returned, so a
				// failed read looks the same as an unset method.
				if(false == AMCommFun.getRegData(m_RegKey, AMConstVar.REG_VALUE_METHOD, string.Empty, out Value)) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#getMethod:\t" + "getRegData failed.("+m_ReportID+")");
				} else {
					strMethod = Value.ToString();
				}
				
				return strMethod;
			}
	
			/// <summary>
			/// SNMP DestinationType登録・変更処理
			/// </summary>
			public bool setProperties(uint iAddressSet = 0)
			{
				bool ret = false;
				
				// iAddressSet is used only on the update path. Create always calls Update(1), so a
				// new key always gets a comment and AddressSet = 1.
				if(m_bExist) {
					ret = Update(iAddressSet);
				} else {
					ret = Create();
				}
	
				return ret;
			}

			/// <summary>
			/// SNNP DestinationType登録処理
			/// </summary>
			public bool Create()
			{
				bool ret = false;
				bool bSuccess = false;
				
				// The key must exist before Update(1) writes values into it. If creating it fails,
				// nothing was made and nothing is rolled back.
				ret = AMCommFun.CreateSubKey(m_RegKey);
				if (false == ret)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Create:\t" + "CreateSubKey failed.("+m_RegKey+")");
					return bSuccess;
				}

				// Steps run in a fixed chain: method, comment and AddressSet; then Attribute = 0;
				// then ReportKind; then the Schedule subkey and its values; then the Address
				// subkey. Each step runs only if the previous one succeeded.
				if (false == Update(1))
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Create:\t" + "Update(1) failed.(" + "reportID=" + m_ReportID + ", Method=" + m_Method + ")");
				}
				else
				{
					ret = AMCommFun.setRegData(m_RegKey, AMConstVar.REG_VALUE_ATTRIBUTE, 0, RegistryValueKind.DWord);
					if (false == ret)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Create:\t" + "setRegData failed.(" + AMConstVar.REG_VALUE_ATTRIBUTE + ":" + m_ReportID + ")");
					}
					else
					{
						ret = AMCommFun.setRegData(m_RegKey, AMConstVar.REG_VALUE_REPORTKIND, AMConstVar.REPORTKIND_REPORT, RegistryValueKind.String);
						if (false == ret)
						{
							Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Create:\t" + "setRegData failed.(" + AMConstVar.REG_VALUE_REPORTKIND + ":" + m_ReportID + ")");
						}
						else
						{
							// サブキーSchedule作成。
							string strSubKey = m_RegKey + AMConstVar.REG_KEY_SCHEDULE;
							ret = CreateSchedule(strSubKey);
							if(false == ret) {
								Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Create:\t" + "CreateSchedule failed.");
							} else {
								// サブキーAddress作成。
								strSubKey = m_RegKey + AMConstVar.REG_KEY_ADDRESS;
								ret = AMCommFun.CreateSubKey(strSubKey);
								if (false == ret)
								{
									Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Create:\t" + "CreateSubKey failed.");
								}
								else
								{
									bSuccess = true;
								}
							}
						}
					}
				}
				
				// Any failed step deletes the whole key tree, including values and subkeys already
				// written. A failed Create therefore leaves no partial destination behind.
				if (false == bSuccess) {
					AMCommFun.delRegTree(m_RegKey);
				}
				
				return bSuccess;
			}
	
			/// <summary>
			/// SNMP DestinationType、Schedule登録処理
			/// </summary>
			private bool CreateSchedule(string strSubKey)
			{
				// Creates the Schedule subkey and fills it with default values. It stops at the
				// first failed write and returns false; Create then removes the whole tree.
				bool ret = false;
				
				ret = AMCommFun.CreateSubKey(strSubKey);
				if (false == ret) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#CreateSchedule:\t" + "CreateSubKey failed.("+strSubKey+")");
					return false;
				}
	
				// days runs from 0 to 6, so seven values are written, named REG_VALUE_PARAM
				// followed by a digit from 0 to 6. Each gets 0xFFFFFF as a DWord.
				for(int days = 0;days <= 6; days++) {
					string strDay = AMConstVar.REG_VALUE_PARAM + days.ToString();
					ret = AMCommFun.setRegData(strSubKey, strDay, 0xFFFFFF, RegistryValueKind.DWord);
					if (false == ret) {
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#CreateSchedule:\t" + "setRegData failed.("+strDay+")");
						return false;
					}
				}
	
				// Retry count 72, retry interval 5 and time-table attribute 0 are written as
				// DWords after the seven per-day values.
				ret = AMCommFun.setRegData(strSubKey, AMConstVar.REG_VALUE_RETRYCOUNT, 72, RegistryValueKind.DWord);
				if (false == ret) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#CreateSchedule:\t" + "setRegData failed.("+
					           AMConstVar.REG_VALUE_RETRYCOUNT + ")");
					return false;
				}
	
				ret = AMCommFun.setRegData(strSubKey, AMConstVar.REG_VALUE_RETRYINTERVAL, 5, RegistryValueKind.DWord);
				if (false == ret) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#CreateSchedule:\t" + "setRegData failed.("+
					           AMConstVar.REG_VALUE_RETRYINTERVAL + ")");
					return false;
				}
	
				ret = AMCommFun.setRegData(strSubKey, AMConstVar.REG_VALUE_TIMETABLEATTRIBUTE, 0, RegistryValueKind.DWord);
				if (false == ret) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#CreateSchedule:\t" + "setRegData failed.("+AMConstVar.REG_VALUE_TIMETABLEATTRIBUTE+")");
					return false;
				}
	
				return true;
			}

			/// <summary>
			/// SNNP DestinationType更新処理
			/// </summary>
			public bool Update(uint iAddressSet = 0)
			{
				bool ret = false;
				
				// The method value is always rewritten, even when it is empty, for example after a
				// failed getMethod.
				ret = AMCommFun.setRegData(m_RegKey, AMConstVar.REG_VALUE_METHOD, m_Method, RegistryValueKind.String);
				if (false == ret) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Update:\t" + "SetRegData failed.("+
					           AMConstVar.REG_VALUE_METHOD + ":" + m_Method + ")");
					return false;
				}

				// Only the exact value 1 writes the comment and sets AddressSet to 1. With 0, or
				// any other value such as 2, only the method is written.
				if(1 == iAddressSet) {
					ret = AMCommFun.setRegData(m_RegKey, AMConstVar.REG_VALUE_COMMENT, m_Comment, RegistryValueKind.String);
					if (false == ret) {
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Update:\t" + "SetRegData failed.("+
						           AMConstVar.REG_VALUE_COMMENT + ":" + m_Comment + ")");
						return false;
					}
	
					ret = AMCommFun.setRegData(m_RegKey, AMConstVar.REG_VALUE_ADDRESSSET, 1, RegistryValueKind.DWord);
					if(false == ret) {
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Update:\t" + "SetRegData failed.("+AMConstVar.REG_VALUE_ADDRESSSET + ")");
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Adds a host and port kept in the Address subkey. Its Update() hides the base
		/// Update(uint), which it calls to finish the write.
		/// </summary>
		internal class DestTCPIP : Destination
		{
			private string m_strIPorHost;
			private uint   m_iPortNumber;
			/// <summary>
			/// Path of the Address subkey. It is separate from the base m_RegKey, which points at
			/// the destination key itself.
			/// </summary>
			private string m_regKey;
			private string m_strLang;
			
			/* IPorHost プロパティ */
			public string IPorHost {
				get { return m_strIPorHost; }
				set { m_strIPorHost = value; }
			}

			/* PortNumber プロパティ */
			public uint PortNumber {
				get { return m_iPortNumber; }
				set { m_iPortNumber = value; }
			}

			/// <summary>
			/// Constructor 初期化処理(レジストリから現在の設定値の取得をふくむ)
			/// </summary>
			public DestTCPIP(string strReportID, string strLang = "JAPAN") : base(strReportID)
			{
				m_regKey = RegKey + AMConstVar.REG_KEY_ADDRESS;

				m_strIPorHost  = string.Empty;
				// The port starts at the invalid sentinel. Update() later reads that value to mean
				// the port was not given.
				m_iPortNumber  = AMConstVar.INVALID_PORTNUMBER_TCPIP;
				m_strLang      = strLang;
			}
			// ここまで
	
			/// <summary>
			/// 次の値をRegistryから取得
			///  m_strIPorHost, m_iPortNumber の値
			/// </summary>
			public bool getProperties()
			{
				object objValue = null;
				bool ret = false;
				
				try {
					// Reads only from the Address subkey. It must run before IPorHost and
					// PortNumber hold stored values.
					ret = AMCommFun.getRegData(m_regKey, AMConstVar.REG_VALUE_IPORHOST, string.Empty, out objValue);
					if(false == ret) {
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestTCPIP).ToString() + "#getProperties:\t" + "GetRegData failed.("+m_ReportID+":"+AMConstVar.REG_VALUE_IPORHOST+")");
						return false;
					}
					// An empty stored host counts as success. It returns early, leaving IPorHost
					// empty and PortNumber at the invalid sentinel.
					if(objValue.Equals(string.Empty)) {
						Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(DestTCPIP).ToString() + "#getProperties:\t" + m_ReportID + "'s address is not set.");
						return true;
					}
					m_strIPorHost = objValue.ToString();
	
					ret = AMCommFun.getRegData(m_regKey, AMConstVar.REG_VALUE_PORTNUMBER, AMConstVar.DEFAULT_PORTNUMBER_TCPIP, out objValue);
					if(false == ret) {
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestTCPIP).ToString() + "#getProperties:\t" + "GetRegData failed.("+m_ReportID+":"+AMConstVar.REG_VALUE_PORTNUMBER+")");
						return false;
					}
					
					// A stored value that cannot be converted throws here. The catch below logs it
					// and returns false.
					m_iPortNumber = Convert.ToUInt32(objValue);
					Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(DestTCPIP).ToString() + "#getProperties:\t"
						           + "reportID=" + m_ReportID
						           + ", IPorHost=" + m_strIPorHost
						           + ", PortNumber=" + m_iPortNumber);
				}
				catch(Exception e) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestTCPIP).ToString() + "#getProperties:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
					return false;
				}
				
				return true;
			}
			// ここまで
	
			/// <summary>
			/// SNMP DestinationType登録・変更処理
			/// </summary>
			public bool setProperties()
			{
				bool ret = false;
				
				// Create runs first, for new keys only, and Update() runs in both cases. Because
				// m_bExist stays false after Create, Update() still takes its paths for a new
				// destination.
				if(false == m_bExist) {
					ret = Create();
					if(false == ret) {
						return false;
					}
				}

				ret = Update();
				return ret;
			}
	
			/// <summary>
			/// SNNP DestinationType更新処理
			/// </summary>
			public bool Update()
			{
				bool ret = false;
				
				// An empty host writes no address. A new destination records message 1005, writes
				// the method only and sets AddressSet to 0. An existing one records message 1004.
				// Both paths return true.
				if(m_strIPorHost.Equals(string.Empty)) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(DestTCPIP).ToString() + "#Update:\t" + m_ReportID + "'s address is not set.");
					if(false == m_bExist) {
						Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1005), m_ReportID));

						Update(0);
						ret = AMCommFun.setRegData(m_RegKey, AMConstVar.REG_VALUE_ADDRESSSET, 0, RegistryValueKind.DWord);
						if (false == ret) {
							Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(Destination).ToString() + "#Update:\t" + "SetRegData failed.("+AMConstVar.REG_VALUE_ADDRESSSET + ")");
						}
					} else { // 編集画面での呼び出しで、入力されていない場合のメッセージ。
						Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1004), m_ReportID));
					}
					return true;
				}
				
				ret = AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_IPORHOST, m_strIPorHost, RegistryValueKind.String);
				if (false == ret) {
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestTCPIP).ToString() + "#Update:\t" + "setRegData failed.(" + AMConstVar.REG_VALUE_IPORHOST + ")");
					return false;
				}
	
				// An invalid port becomes the default port, with message 1007, only for a new
				// destination. An existing destination records message 1006 and keeps the
				// sentinel, so no port is written.
				if(AMConstVar.INVALID_PORTNUMBER_TCPIP == m_iPortNumber) {
					if (false == m_bExist) // 編集画面じゃない場合のメッセージ。
					{
						m_iPortNumber = AMConstVar.DEFAULT_PORTNUMBER_TCPIP;
						Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1007), m_ReportID));
					}
					else // 編集の場合のメッセージ
						Recorder.record(String.Format(ErrorMessage.GetErrorMessage(1006), m_ReportID));
				}
				// Skips the port write for an existing destination whose port was not given, so
				// the port already stored stays as it was.
				if (AMConstVar.INVALID_PORTNUMBER_TCPIP != m_iPortNumber)
				{
					ret = AMCommFun.setRegData(m_regKey, AMConstVar.REG_VALUE_PORTNUMBER, m_iPortNumber, RegistryValueKind.DWord);
					if (false == ret)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(DestTCPIP).ToString() + "#Update:\t" + "setRegData failed.(" + AMConstVar.REG_VALUE_PORTNUMBER + ")");
						return false;
					}
				}

				// The comment is built from the host with a language-dependent prefix. LANG_JAPAN
				// selects one prefix and any other language selects "IP: ".
				if(AMConstVar.LANG_JAPAN == m_strLang)
					m_Comment     = "宛先 : " + m_strIPorHost;
				else
					m_Comment     = "IP: " + m_strIPorHost;
				
				// Calls the base Update(uint) with 1, which writes the method, this comment and
				// AddressSet = 1.
				ret = Update(1);

				return ret;
			}
			// ここまで
		}
	}
}
