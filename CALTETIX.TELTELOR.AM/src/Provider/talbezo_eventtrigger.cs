/*
 * Exposes notification settings for events as WMI instances keyed by Source and EventID, stored in
 * the registry under TriggerConst.EventSetting as Source\EventID\Mail and Source\EventID\MS Teams.
 * Enumeration walks the Source and EventID subkeys and reads each child subkey's values into
 * nested hashtables through getTrgSettingBySrcEvt. The constructor then picks the four supported
 * values out of those tables, and binding reuses the enumeration and filters it by key. The
 * addReportSetting and delReportSetting tasks write and delete those registry keys. A static
 * property table, filled lazily by initPropTable, lists the accepted property names with their
 * registry value kind and length limit; it must be filled before isMyProperty, checkPropertyValue
 * or the value-kind lookup rely on it.
 */
using System;
using System.Management;
using System.Management.Instrumentation;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Provider
{
	/// <summary>
	/// WMI entity whose instances are snapshots built by the constructor: every property has only a
	/// getter, and Source plus EventID form the composite key.
	/// </summary>
	[ManagementEntity]
	public class TALBEZO_EventTrigger
	{
		/// <summary>
		/// Maps uppercased property names (MAILTO, MAILSUBJECT, WEBHOOKURL, TEAMSTITLE) to
		/// ExpMGPropertyInfo entries; it stays null until initPropTable runs, and later calls leave
		/// it as is.
		/// </summary>
		static private Hashtable m_hsPropertyTable = null;

		// WMI properties
		private string m_strSource = null;						// Source
		private string m_strEventID = null;						// EventID
		/// <summary>
		/// MailTo and MailSubject are read from the Mail subkey, WebhookURL and TeamsTitle from the
		/// MS Teams subkey; each of the four holds an empty string when its value is missing.
		/// </summary>
		private string m_strMailTo = null;						// MailTo
		private string m_strMailSubject = null;					// MailSubject
		private string m_strWebhookURL = null;					// WebhookURL
		private string m_strTeamsTitle = null;					// TeamsTitle

		/// <summary>
		/// 通報定義取得Source(Key)
		/// <summary>
		[ManagementKey]
		public string Source
		{
			get{ return m_strSource;}
		}
		
		/// <summary>
		/// 通報定義取得EventID(Key)
		/// <summary>
		[ManagementKey]
		public string EventID
		{
			get{ return m_strEventID;}
		}

		/// <summary>
		/// 通報定義取得MailTo(email addresses)
		/// <summary>
		[ManagementProbe]
		public string MailTo
		{
			get{ return m_strMailTo;}
		}

		/// <summary>
		/// 通報定義取得MailSubject
		/// <summary>
		[ManagementProbe]
		public string MailSubject
		{
			get{ return m_strMailSubject;}
		}

		/// <summary>
		/// 通報定義取得WebhookURL
		/// <summary>
		[ManagementProbe]
		public string WebhookURL
		{
			get{ return m_strWebhookURL;}
		}

		/// <summary>
		/// 通報定義取得TeamsTitle
		/// <summary>
		[ManagementProbe]
		public string TeamsTitle
		{
			get{ return m_strTeamsTitle;}
		}


		/// <summary>
		/// construct function
		/// </summary>
		protected TALBEZO_EventTrigger(string sSource, string sEventID, Hashtable hsEvtTrgSetting)
		{
			// Keys are stored as given. The four values are looked up in the nested table from
			// getTrgSettingBySrcEvt, whose outer keys are uppercased subkey names and inner keys
			// uppercased value names, which is why every item and property name here is
			// uppercased. Example: settings {"MAIL": {"MAILTO": "a@x"}} give MailTo "a@x" and
			// empty strings for the other three. A null table, as in the placeholder from
			// getInstances, leaves all four empty.
			m_strSource = sSource;										// Source
			m_strEventID = sEventID;									// EventID

			object item = null;
			object prop = null;
			//Mail
			item = "Mail".ToUpper();
			prop = "MailTo".ToUpper();
			m_strMailTo = getPropertyVal(item, prop, hsEvtTrgSetting);
			prop = "MailSubject".ToUpper();
			m_strMailSubject = getPropertyVal(item, prop, hsEvtTrgSetting);
			//Teams
			item = "MS Teams".ToUpper();
			// "MS Teams" uppercases to "MS TEAMS", the same name addReportSetting uses for the
			// Teams subkey.
			prop = "TeamsTitle".ToUpper();
			m_strTeamsTitle = getPropertyVal(item, prop, hsEvtTrgSetting);
			prop = "WebhookURL".ToUpper();
			m_strWebhookURL = getPropertyVal(item, prop, hsEvtTrgSetting);
		}

		/// <summary>
		/// Enumerate functionの実装
		/// 通報定義クラスの判別するためのIDの配列
		/// </summary>
		/// <para>None
		/// </para>
		/// <returns>判別するためのIDの配列
		/// </returns>
		[ManagementEnumerator]
		public static IEnumerable getInstances()
		{
			// Reads the whole registry tree into a list before yielding anything, so each
			// enumeration re-reads the registry and a caller sees instances only after every
			// Source and EventID has been read. An EventID whose settings cannot be read still
			// yields an instance, with its values empty or partly filled.
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getInstances:\tAccessed Start...");

			string[] rep_sources = new string[0];
			uint uCount = 0;

			TALBEZO_EventTrigger OneEntity = null;
			Hashtable OneSettings = new Hashtable();
			LinkedList<TALBEZO_EventTrigger> repArray = new LinkedList<TALBEZO_EventTrigger>();

			//レポート設定エリアの中に、監視されるリモートのユニークIDのサブキーの数をチェックする。

			//サブキーがなかったら
			if (false == AMCommFun.getSubKeyNames(TriggerConst.EventSetting, out rep_sources, out uCount) || 0 == uCount)
			{
				// When the settings key cannot be listed or has no Source subkeys, a placeholder
				// with empty Source and EventID and no settings is yielded; execution then
				// continues, and the loops below add nothing when rep_sources is empty.
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#getInstances:\tget source failed or nothing");
				GC.Collect();
				yield return new TALBEZO_EventTrigger("", "", null);
			}
			//プロパティテーブルの初期化を行なう
			initPropTable();
			// The property table is filled just above because getTrgSettingBySrcEvt keeps only
			// values that isMyProperty accepts.
			foreach (string rep_source in rep_sources)
			{
				string strSubKey = TriggerConst.EventSetting + "\\" + rep_source;
				uint internalCount = 0;
				string[] rep_eventids = new string[0];
				// The return value is not checked; the inner loop runs over whatever EventID names
				// come back.
				AMCommFun.getSubKeyNames(strSubKey, out rep_eventids, out internalCount);
				//通報定義の中で、各項の通報定義
				foreach (string rep_eventid in rep_eventids)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getInstances: strSource = " + rep_source + ", strEventID = " + rep_eventid);

					//通報定義の中で各通報項を閲覧する
					if (false == getTrgSettingBySrcEvt(rep_source, rep_eventid, out OneSettings)
						|| 0 == OneSettings.Count)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getInstances: getTrgSettingBySrcEvt nothing.");
					}
					// Example: a key EventSetting\SrcA\Evt1\Mail holding MailTo becomes the
					// instance (SrcA, Evt1) carrying that MailTo and three empty values.
					OneEntity = new TALBEZO_EventTrigger(rep_source, rep_eventid, OneSettings);
					repArray.AddLast(OneEntity);
				}
			}

			//この状態はForeachことをして通報設定の解き集まり終わって、一つに戻ります。
			foreach (TALBEZO_EventTrigger reportEntity in repArray)
			{
				yield return reportEntity;
			}
			// Runs only when the caller enumerates to the end; the break in getInstance disposes
			// the iterator before this point.
			GC.Collect();
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getInstances:\tAccessed End...");
		}

		/// <summary>
		/// Bind functionの実装
		/// 通報定義クラスの対象のIDが要ります
		/// </summary>
		/// <para>対象IDの２つ部分
		/// </para>
		/// <returns>対象のクラス
		/// </returns>
		[ManagementBind]
		public static TALBEZO_EventTrigger getInstance( [ManagementName("Source")] string strSource, [ManagementName("EventID")] string strEventID )
		{
			// Binds one instance by scanning a full enumeration and returning the first whose
			// Source and EventID match case-insensitively, so every bind costs a complete registry
			// read. It returns null for blank keys or when nothing matches.
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getInstance:\tAccessed Start...");

			TALBEZO_EventTrigger rp_entity = null;
			Hashtable rp_settings = new Hashtable();

			//パラメーターチェック
			if (null == strSource || string.Empty == strSource.Trim()
				|| null == strEventID || string.Empty == strEventID.Trim())
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#getInstance: source or eventId is invalid.");
				GC.Collect();
				return rp_entity;
			}
			// Blank keys are rejected above, so the placeholder instance with empty keys can never
			// be returned here.
			foreach(TALBEZO_EventTrigger rp in getInstances())
			{
				if (0 == string.Compare(rp.m_strSource, strSource, true)
					&& 0 == string.Compare(rp.m_strEventID, strEventID, true))
				{
					//この項目のレポート設定はgetInstancesから、既に取れています
					Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getInstance: Instance with [" + strSource + ":" + strEventID + "] found, returing it.");
					rp_entity = rp;
					// Leaving the loop early disposes the getInstances iterator, skipping its
					// closing collection and end log.
					break;
				}
			}
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getInstance:\tAccessed End...");

			GC.Collect();
			return rp_entity;
		}

		/// <summary>
		/// Method functionの実装
		/// 新しい方法の選出を作る
		/// </summary>
		/// <para>作成するセッティング項の少なくとも２つは===Source(5の65268個が$のsIDにあります)と方法のIDを係争相手に対してmethodName(通報を設定するための返答機関名)
		/// parameterCount(propertyNamesおよびpropertyValuesのサイズ)、属性値名(propertyNames)
		/// propertyValues(属性値名にMapping的の値)が、
		/// </para>
		/// <returns>正常、更新に成功する
		/// </returns>
		[ManagementTask]
		public static uint addReportSetting(string Source, string EventID, uint propertyCount, string[] propertyNames, string[] propertyValues, out string errorMessage)
		{

			// Validates every argument and property first, then writes each property to the Mail
			// or MS Teams subkey under Source\EventID. It returns Result.SC_OK with the
			// ERROR_SUCCESS message, or Result.SC_NG with errorMessage set. Example: names
			// ["MailTo","TeamsTitle"] with propertyCount 2 write MailTo under
			// ...\SrcA\<EventID>\Mail and TeamsTitle under ...\SrcA\<EventID>\MS Teams.
			bool bRetVal = false;
			string strObject = String.Empty;

			// Default message that each failure case overwrites; the exception path below returns
			// with it unchanged.
			errorMessage = ErrorMessage.GetErrorMessage( "ERROR_INNER" );

			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#addReportSetting: Source = " + Source + ", EventID = " + EventID + ", propertyCount = " + propertyCount );

			//パラメーター
			if (null == Source || string.Empty == Source.Trim()
				|| null == EventID || string.Empty == EventID.Trim()
				|| null == propertyNames || null == propertyValues
				|| propertyNames.Length != propertyValues.Length
				|| propertyNames.Length != propertyCount)
			{
				// Rejects blank keys, missing arrays, and arrays whose lengths differ from each
				// other or from propertyCount, so both loops below can index the two arrays up to
				// propertyCount.
				errorMessage = ErrorMessage.GetErrorMessage( "ERROR_INVALID_PROPERTY" );
				goto _ERROR;
			}

			//ユニークIDの長さチェック
			try
			{
				// Lengths are counted in bytes of the system default encoding, so a multibyte
				// character counts for more than one. Source may be up to KEY_SOURCENAME_MAX
				// bytes, and EventID must be exactly KEY_EVENTID_LEN bytes.
				if (CommonConst.KEY_SOURCENAME_MAX < System.Text.Encoding.Default.GetByteCount(Source)
					|| CommonConst.KEY_EVENTID_LEN != System.Text.Encoding.Default.GetByteCount(EventID))
				{
					errorMessage = ErrorMessage.GetErrorMessage( "ERROR_INVALID_PROPERTY" );
					strObject = "Source is too long or EventID's length is not 8.";
					goto _ERROR;
				}
			}
			catch (Exception e)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#addReportSetting: error occured: " + e.Message + "\t" + e.StackTrace);
				GC.Collect();
				// Returns without passing through _ERROR, so errorMessage keeps the ERROR_INNER
				// text and nothing is written.
				return Result.SC_NG;
			}

			//レポート設定のサブキー
			string strSubKey = TriggerConst.EventSetting + "\\" + Source + "\\" + EventID;
			//Mail property
			string strMailSubKey = strSubKey + "\\" + "Mail";
			// The subkey names "Mail" and "MS Teams" must match the uppercased item names the
			// constructor looks up.
			string strTeamsSubKey = strSubKey + "\\" + "MS Teams";

			//HKLM
			RegistryKey hklm = Registry.LocalMachine;

			Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_EventTrigger).ToString() + "#addReportSetting: " + strSubKey);

			//プロパティテーブルの初期化を行なう
			initPropTable();
			
			//WMIPMモジュールを更新することはサポートされているプロパティ名をチェックする。
			for (int i = 0; i < propertyCount; i++)
			{
				// This first pass checks every name and value before anything is written, so one
				// bad entry rejects the whole call and leaves the registry untouched.
				bRetVal = isMyProperty(propertyNames[i]);
				if (bRetVal == false)
				{
					//WMIPMモジュールで更新することがサポートされていないプロパティがある
					errorMessage = ErrorMessage.GetErrorMessage( "ERROR_INVALID_PROPERTY" );
					strObject = propertyNames[i] + ExpMGConst.ERROR_NOT_METHOD_PROPERTY + typeof(TALBEZO_EventTrigger).ToString();
					goto _ERROR;
				}
				//属性の値は有効性で見て
				bRetVal = checkPropertyValue(propertyNames[i], propertyValues[i]);
				//値が有効性を見ない
				if (bRetVal == false)
				{
					errorMessage = ErrorMessage.GetErrorMessage( "ERROR_INVALID_PROPERTY" );
					goto _ERROR;
				}
			}

			// The second pass writes; a failure here returns after earlier properties were already
			// written, and those writes stay in place.
			for (int i = 0; i < propertyCount; i++)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ALL, typeof(TALBEZO_EventTrigger).ToString() +
					" propertyName:" + propertyNames[i] + ", propertyValue:" + propertyValues[i]);

				string subKey = string.Empty;
				// Names are compared case-insensitively, so "mailto" is routed to the Mail subkey
				// as well.
				if (0 == string.Compare(propertyNames[i], "MailSubject", true)
					|| 0 == string.Compare(propertyNames[i], "MailTo", true))
				{
					//Subkey is mail method
					subKey = strMailSubKey;
				}
				else if (0 == string.Compare(propertyNames[i], "WebhookURL", true)
					|| 0 == string.Compare(propertyNames[i], "TeamsTitle", true))
				{
					//Subkey is Teams method
					subKey = strTeamsSubKey;
				}
				else
				{
					GC.Collect();
					return Result.SC_NG;
				}
				//レポートのサブキーの不在はすぐ更新されている。
				bRetVal = AMCommFun.CreateSubKey(subKey);
				// The target subkey is created on demand before its value is written.
				if (bRetVal == false)
				{
					errorMessage = ErrorMessage.GetErrorMessage( "ERROR_CREATE_SUBKEY_FAILED" );
					goto _ERROR;
				}

				// The value kind comes from the property table under the uppercased name, while
				// the registry value name keeps the caller's casing.
				RegistryValueKind regValueKind = ((ExpMGPropertyInfo)m_hsPropertyTable[propertyNames[i].ToUpper()]).getRegValueKind();
				bRetVal = AMCommFun.setRegData( subKey, propertyNames[i], propertyValues[i], regValueKind );
				if( ! bRetVal ) {
					errorMessage = ErrorMessage.GetErrorMessage( "ERR_PROPERTY_SET" );
					strObject = propertyNames[i] + ":" + propertyValues[i];
					goto _ERROR;
				}
			}

			errorMessage = ErrorMessage.GetErrorMessage( "ERROR_SUCCESS" );
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#addReportSetting END." );

			GC.Collect();
			return Result.SC_OK;

			// Shared failure exit: logs errorMessage followed by strObject, which stays empty
			// unless a check filled it.
			_ERROR:
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#addReportSetting: " + errorMessage + strObject );

			GC.Collect();
			return Result.SC_NG;
		}

		/// <summary>
		/// Method functionの実装
		/// 通報設定を削除すればいい
		/// </summary>
		/// <para>作成するセッティング項の少なくとも２つは===Source(5の65268個が$のsIDにあります)と方法のIDを係争相手に対してmethodName(通報を設定するための返答機関名)
		/// parameterCount(propertyNamesおよびpropertyValuesのサイズ)、属性値名(propertyNames)
		/// propertyValues(属性値名にMapping的の値)が、
		/// </para>
		/// <returns>正常、更新に成功する
		/// </returns>
		[ManagementTask]
		public static uint delReportSetting(string Source, string EventID, out string errorMessage)
		{
			// Deletes settings at one of three scopes chosen by wildcards. Source "*" removes
			// every Source subtree, and EventID is then only validated. A named Source with
			// EventID "*" removes that Source's subtree. Otherwise only Source\EventID is removed.
			// Any failed deletion makes the call return SC_NG with ERROR_DELETE_SUBKEY_FAILED.
			bool IsSuccess = false;
			bool bRetVal = false;
			string[] sources = new string[0];
			uint sourceCount = 0;
			// Counts failed subtree deletions; in the "*" case a failure on one Source does not
			// stop deletion of the others.
			uint failCount = 0;
			string strSubKey = String.Empty;
			string strSubKeyItem = String.Empty;

			errorMessage = ErrorMessage.GetErrorMessage( "ERROR_INNER" );

			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#delReportSetting: Source = " + Source + ", EventID = " + EventID);

			// パラメーターチェック
			try
			{
				// "*" is a single byte and passes the Source length check; EventID "*" skips the
				// exact-length check, so ("SrcA", "*") is accepted.
				if ((null == Source) || (null == EventID)
					|| (string.Empty == Source.Trim()) || (string.Empty == EventID.Trim())
					//ユニークIDの長さをチェックする
					|| CommonConst.KEY_SOURCENAME_MAX < System.Text.Encoding.Default.GetByteCount(Source)
					//"*"でなかったらユニークIDの長さをチェック
					|| (0 != string.Compare(EventID, "*", true) && (CommonConst.KEY_EVENTID_LEN != System.Text.Encoding.Default.GetByteCount(EventID))))
				{
					errorMessage = ErrorMessage.GetErrorMessage( "ERROR_INVALID_PROPERTY" );
					goto _ERROR;
				}

				//レポート設定を、全部項目を磨く。
				if (0 == string.Compare(Source, "*", true))
				{
					//全部Sourceのレポート設定を磨く。
					IsSuccess = AMCommFun.getSubKeyNames(TriggerConst.EventSetting, out sources, out sourceCount);
					// If listing fails or finds no Source, nothing is deleted and the call still
					// reports success.
					if ( (true == IsSuccess) && (0 != sourceCount) )
					{
						//レポートの中への全部Subkeyを（磨く。
						foreach (string src in sources)
						{
							strSubKey = TriggerConst.EventSetting + "\\" + src;
							bRetVal = AMCommFun.myDeleteSubkeyTree(strSubKey);
							if (false == bRetVal)
							{
								//この場合は続きます。
								failCount++;
							}
						}
					}
				}
				//レポート設定　Sourceを磨く
				else if(0 != string.Compare(Source, "*", true) && 0 == string.Compare(EventID, "*", true))
				{
					strSubKey = TriggerConst.EventSetting + "\\" + Source;
					bRetVal = AMCommFun.myDeleteSubkeyTree(strSubKey);
				}
				else 
				{
					//レポートの中へSubkeyを（磨く。
					strSubKey = TriggerConst.EventSetting + "\\" + Source + "\\" + EventID;
					bRetVal = AMCommFun.myDeleteSubkeyTree(strSubKey);
				}

				// Only the single-key branches are judged by bRetVal here; the "*" branch has
				// already counted each of its failures.
				if (0 != string.Compare(Source, "*", true) && false == bRetVal)
				{
					failCount++;
				}

				//磨き回数は0でなかったら成功でも失敗にも扱かう。
				if (failCount > 0)
				{
					errorMessage = ErrorMessage.GetErrorMessage( "ERROR_DELETE_SUBKEY_FAILED");
					goto _ERROR;
				}
			}
			catch (Exception e)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#delReportSetting: error occured: " + e.Message + "\t" + e.StackTrace);
				// Exceptions reach _ERROR with ERROR_INNER unless a check had already replaced the
				// message.
				goto _ERROR;
			}

			errorMessage = ErrorMessage.GetErrorMessage( "ERROR_SUCCESS" );
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#delReportSetting END." );

			GC.Collect();
			return Result.SC_OK;

			_ERROR:
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#delReportSetting: " + errorMessage );

			GC.Collect();
			return Result.SC_NG;
		}

		/// <summary>
		/// 操作は通報設定を戻す。
		/// </summary>
		/// <para>None
		/// </para>
		/// <returns>通報設定項目
		/// </returns>
		private static bool getTrgSettingBySrcEvt(string strSource, string strEventID, out Hashtable hsEvtTrgSettings )
		{
			// Builds a two-level table for Source\EventID. The outer key is each child subkey name
			// uppercased (such as "MAIL"); its value is a hashtable of that child's values whose
			// uppercased names pass isMyProperty. Example: a Mail child holding MailTo and an
			// unrelated value yields {"MAIL": {"MAILTO": ...}}, and a child with no accepted
			// values is left out. Returns false if the children cannot be listed, a child's values
			// cannot be read, or an exception occurs.
			bool IsSuccess = false;
			string[] report_ids = new string[0];
			uint uReportCount = 0;
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getTrgSettingBySrcEvt: strSource =  " + strSource + ",strEventID =  " + strEventID);

			//通報設定は今回の項目です。
			string strSubKey = TriggerConst.EventSetting + "\\" + strSource + "\\" + strEventID;

			// The out table is created before any early return, so callers get a non-null table,
			// possibly empty or partly filled.
			hsEvtTrgSettings = new Hashtable();

			//レポート設定のサブキーの個数をチェック
			IsSuccess = AMCommFun.getSubKeyNames(strSubKey, out report_ids, out uReportCount);
			if (false == IsSuccess)
			{
				return false;
			}

			foreach (string id in report_ids)
			{
				string strOneReportSetUp = strSubKey + "\\" + id;
				Hashtable hReportSetting = new Hashtable();
				Hashtable hReportSub =  new Hashtable();

				IsSuccess = AMCommFun.getAllValues(strOneReportSetUp, out hReportSub);
				if (false == IsSuccess)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#getTrgSettingBySrcEvt: getAllValues failed." + "reportID = " + id);
					// Stops at the first unreadable child; children read before it stay in the
					// table, and IsSuccess is false on return.
					break;
				}
				
				//サブキーの下には登録がありました。
				if(0 != hReportSub.Count)
				{
					string strPeopertyName = "";
					try
					{
						foreach (DictionaryEntry item in hReportSub)
						{
							// Names are uppercased so the inner keys line up with the
							// constructor's lookups and with the property table.
							strPeopertyName = item.Key.ToString().ToUpper();
							//レポート設定に属しているの属性名であることの最後トライアルで認めて
							if (isMyProperty(strPeopertyName))
							{
								//返答機関名とその値の接続をリボートリストに加える
								hReportSetting.Add(strPeopertyName, hReportSub[strPeopertyName]);
							}
						}
						//レポートの属性を戻す
						if (hReportSetting.Count > 0)
						{
							//返答機関名およびその項目の対応を戻す的返すリストに加える
							hsEvtTrgSettings.Add(id.ToUpper(), hReportSetting);
						}
					}
					catch (Exception e)
					{
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#getTrgSettingBySrcEvt: error occured: " + "reportID = " + id + ",PropertyName = " + strPeopertyName );
						Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#getTrgSettingBySrcEvt: error occured: " + e.Message + "\t" + e.StackTrace);
						return false;
					}
				}
			}
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#getTrgSettingBySrcEvt End.");
			// True when every child's values were read; with no children it is the result of the
			// listing call.
			return IsSuccess;
		}

		/// <summary>
		/// 指定しオペレーションの属性を行う。
		/// 該当属性がなかったら規定値を戻す。
		/// </summary>
		/// <para>None
		/// </para>
		/// <returns>なし
		/// </returns>
		private string getPropertyVal(object reportID, object propertyName, Hashtable hsEvtTrgSetting)
		{
			// Looks up the item table and then the property inside it, with case-sensitive
			// Hashtable keys, so callers pass uppercased names. Any missing level gives an empty
			// string instead of null, so the four value properties of instances built here are
			// never null.
			object retObj = null;
			if( null == hsEvtTrgSetting )
			{
				return string.Empty;
			}
			Hashtable settings = hsEvtTrgSetting[reportID] as Hashtable;
			//属性は在りません
			if (null == settings || 0 == settings.Count)
			{
				return string.Empty;
			}

			//タグ属性名はDict、その値を戻します。　（例．）
			retObj = settings[propertyName];
			//値がnull
			if (null == retObj)
			{
				return string.Empty ;
			}

			return retObj.ToString();
		}

		/// <summary>
		/// キーは属性の中で初期化した。
		/// </summary>
		private static void initPropTable()
		{
			// Fills the table only once; later calls return at the null check. Each entry holds
			// the name, RegistryValueKind.String, a maximum byte length from CommonConst and a
			// true flag. An exception is logged and swallowed, leaving whatever entries were
			// already added.
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#initPropTable Start...");

			if (m_hsPropertyTable != null)
			{
				return;
			}

			// Key:プロパティ名　　Value:ExpMGPropertyInfo
			m_hsPropertyTable = new Hashtable();

			string propertyName = string.Empty;

			try
			{
				//Mail method

				//どの情報がありますか
				propertyName = "MailTo".ToUpper();
				// The MAILTO limit applies to the whole comma-separated list; checkPropertyValue
				// applies a separate per-address limit as well.
				ExpMGPropertyInfo expMGPropertyInfo = new ExpMGPropertyInfo(propertyName, RegistryValueKind.String,
					CommonConst.PROPERTY_MAILTO_TOTAL_MAX, true);
				
				//レポートを加える
				//対応するものの質問紙を通報する
				m_hsPropertyTable.Add(propertyName, expMGPropertyInfo);

				//主題
				propertyName = "MailSubject".ToUpper();
				expMGPropertyInfo = new ExpMGPropertyInfo(propertyName, RegistryValueKind.String,
					CommonConst.PROPERTY_MAIL_SUBJECT_MAX, true);

				//レポートを加える
				//対応するものの質問紙を通報する
				m_hsPropertyTable.Add(propertyName, expMGPropertyInfo);

				//Webhook URL
				propertyName = "WebhookURL".ToUpper();
				expMGPropertyInfo = new ExpMGPropertyInfo(propertyName, RegistryValueKind.String,
					CommonConst.PROPERTY_WEBWOOK_URL_MAX, true);

				//レポートを加える
				//対応するものの質問紙を通報する
				m_hsPropertyTable.Add(propertyName, expMGPropertyInfo);

				//Webhook title
				propertyName = "TeamsTitle".ToUpper();
				expMGPropertyInfo = new ExpMGPropertyInfo(propertyName, RegistryValueKind.String,
					CommonConst.PROPERTY_TEAMS_TITLE_MAX, true);

				//レポートを加える
				//対応するものの質問紙を通報する
				m_hsPropertyTable.Add(propertyName, expMGPropertyInfo);

			}
			catch (Exception e)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#initPropTable: error occured: " + e.Message);
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "\t" + e.StackTrace);
			}

			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#initPropTable End");
		}

		/// <summary>
		/// 設定指定した属性の正当性に関して
		/// </summary>
		/// <param name="propertyName">属性名前</param>
		/// <param name="propertyValue">属性値</param>
		/// <returns>true=OK</returns>
		private static bool checkPropertyValue(string propertyName, string propertyValue)
		{
			int length = 0;
			int maxLen = 0;

			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#checkPropertyValue: propertyName = " + propertyName + ", propertyValue = " + propertyValue);

			if (null == propertyValue)
			{
				propertyValue = string.Empty;
			}

			try
			{
				//メール発信者リストの各項目の文字数制限は桁数よりも少なくしなければならないです。
				if (0 == string.Compare(propertyName, "MailTo", true) && 0 < propertyValue.Length)
				{
					string[] mailDestinations = propertyValue.Split(',');

					foreach (string dest in mailDestinations)
					{
						// Entries are not trimmed, so spaces around commas count toward the
						// 80-byte limit.
						length = System.Text.Encoding.Default.GetByteCount(dest);
						if (80 < length)
						{
							Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#checkPropertyValue: single address is too long.");
							return false;
						}
					}
				}

				// Expects the name to be in the table, as addReportSetting ensures by calling
				// isMyProperty first. An absent name makes the cast yield null, and the resulting
				// exception is turned into false below.
				maxLen = ((ExpMGPropertyInfo)m_hsPropertyTable[propertyName.ToUpper()]).getMaxLengh();
				//文字数制限がないプロパティは有効４です。
				if (0 == maxLen)
				{
					//なく設定は、OKを戻す。
					return true;
				}

				length = System.Text.Encoding.Default.GetByteCount(propertyValue);
				//属性値が最大文字数を超えたかどうか見る
				if( maxLen < length )
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#checkPropertyValue: property value is too long.");
					return false;
				}
			}
			catch (Exception e)
			{
				//処理で異常が起こる時
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#checkPropertyValue: error occured: " + e.Message);
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "\t" + e.StackTrace);
				return false;
			}

			Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_EventTrigger).ToString() + "#checkPropertyValue End");
			return true;
		}

		/// <summary>
		/// これは個別の属性に含まれていることをモニタする。
		/// </summary>
		/// <para>None
		/// </para>
		/// <returns>true=OK,false=NG
		/// </returns>
		private static bool isMyProperty(string propertyName)
		{
			// Case-insensitive membership test that uppercases the name before lookup. It returns
			// false after logging when the table is not yet built or the name is null, because
			// both cases throw inside the try.
			bool bRet = false;

			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#isMyProperty: propertyName =  " + propertyName);

			try
			{
				bRet = m_hsPropertyTable.ContainsKey(propertyName.ToUpper());
			}
			catch(Exception e)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_EventTrigger).ToString() + "#isMyProperty: error occured " + e.Message + "\t" + e.StackTrace);
			}
			Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_EventTrigger).ToString() + "#isMyProperty Result: " + bRet);
			return bRet;
		}
	}
}
