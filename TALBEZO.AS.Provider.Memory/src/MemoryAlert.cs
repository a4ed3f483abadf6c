/*
 * Builds and reports memory alert events from definitions read out of an XML file. On first use of
 * the class, the static AlertEventTable is filled by GetAlertEventList, which turns each Event
 * element into an AlertEvent through XmlElementToAlertEvent and keys it by its Key text, taking
 * the Japanese content when the current culture's LCID is 1041 and the English content otherwise.
 * SendUsageAlert maps a memory type and alert kind to one of twelve table keys and reports it with
 * the crossed threshold and the sampled size as insert values. WriteGeneralEvent reports one of
 * three internal-error keys with a free-text message. Both only trace a failed report and do not
 * throw for it.
 */
namespace TALBEZO.AS.Provider.Memory
{
	using System.Collections.Generic;

	using TALBEZO.AS.Common.TraceLog;
	using TALBEZO.AS.Provider.Monitor;

	/// <summary>
	/// メモリアラートクラス
	/// </summary>
	internal static class MemoryAlert
	{
		#region "Constant Field"
		/// <summary>EventID physical error</summary>
		private const string PhysicalError = "PhysicalError";
		/// <summary>EventID physical error clearing</summary>
		private const string PhysicalErrorRecovered = "PhysicalErrorRecovered";
		/// <summary>EventID physical warning</summary>
		private const string PhysicalWarning = "PhysicalWarning";
		/// <summary>EventID physical warning clearing</summary>
		private const string PhysicalWarningRecovered = "PhysicalWarningRecovered";
		/// <summary>EventID virtual error</summary>
		private const string VirtualError = "VirtualError";
		/// <summary>EventID virtual error clearing</summary>
		private const string VirtualErrorRecovered = "VirtualErrorRecovered";
		/// <summary>EventID virtual warning</summary>
		private const string VirtualWarning = "VirtualWarning";
		/// <summary>EventID virtual warning clearing</summary>
		private const string VirtualWarningRecovered = "VirtualWarningRecovered";
		/// <summary>EventID page file error</summary>
		private const string PageFileError = "PageFileError";
		/// <summary>EventID page file error clearing</summary>
		private const string PageFileErrorRecovered = "PageFileErrorRecovered";
		/// <summary>EventID page file warning</summary>
		private const string PageFileWarning = "PageFileWarning";
		/// <summary>EventID page file warning clearing</summary>
		private const string PageFileWarningRecovered = "PageFileWarningRecovered";
		/// <summary>EventID physical internal error</summary>
		private const string PhysicalInternalError = "PhysicalInternalError";
		/// <summary>EventID virtual internal error</summary>
		private const string VirtualInternalError = "VirtualInternalError";
		/// <summary>EventID page file internal error</summary>
		private const string PageFileInternalError = "PageFileInternalError";

		/// <summary>アラート監視先デバイス。</summary>
		private const string AlertType = "Memory";
		/// <summary>アラート発生契機。</summary>
		private const string TalbezoKind = "TALBEZO/SM";
		/// <summary>アラート発生元の名前。</summary>
		private const string EventSource = "TALBEZOMemoryUsage";

		/// <summary> アラートイベント定義ファイルのパス。 </summary>
		private const string pathForXml = @"%TalbezoDir%\bin\TALBEZOMemEvt.xml";
		#endregion

		#region "Internal Method"
		/// <summary>
		/// アラートイベントを送出する。
		/// </summary>
		/// <param name="type">送出アラート種別</param>
		/// <param name="mode">アラート送出モード（BMCのみ送出 or 全部送出）</param>
		/// <param name="MemType">監視メモリ種別</param>
		/// <param name="newSize">状態を評価したメモリ使用量</param>
		/// <param name="threshold">状態を評価したメモリ使用量の閾値</param>
		internal static void SendUsageAlert(Alert type, AlertMode mode, DeviceType MemType, ulong newSize, long[] threshold)
		{
			// アラートを送信するモードではない。
			if (type == Alert.Nothing || mode == AlertMode.None)
			{
				// Returning here happens before any table lookup, so a call with nothing to send
				// never touches AlertEventTable.
				return;
			}

			// param becomes the event's insert values: index 0 holds the threshold that was
			// crossed and index 1 the sampled size, and the failure trace below prints them in
			// that order.
			object[] param = new object[2];
			// This lookup is only an initial value that each branch below replaces or abandons;
			// like every indexer lookup here, it throws KeyNotFoundException when the definition
			// file lacked that Key or failed to load and left the table empty.
			AlertEvent ev = AlertEventTable[PhysicalError];
			param[1] = newSize;

			if (MemType == DeviceType.PhysicalMemory)
			{
				switch (type)
				{
					case Alert.Fatal:
						ev = AlertEventTable[PhysicalError];
						// The threshold array is ordered Fatal, FatalRecover, Warning,
						// WarningRecover, as built by MemoryStatus.UpdateAndAlert, so each alert
						// kind picks its own slot; a Warning with thresholds {90, 85, 70, 65} and
						// a size of 72 sends {70, 72}.
						param[0] = threshold[0];
						break;
					case Alert.FatalRecover:
						ev = AlertEventTable[PhysicalErrorRecovered];
						param[0] = threshold[1];
						break;
					case Alert.Warning:
						ev = AlertEventTable[PhysicalWarning];
						param[0] = threshold[2];
						break;
					case Alert.WarningRecover:
					// Any alert value not listed above is reported as a cleared warning;
					// Alert.Nothing has already returned.
					default:
						ev = AlertEventTable[PhysicalWarningRecovered];
						param[0] = threshold[3];
						break;
				}
			}
			else if (MemType == DeviceType.VirtualMemory)
			{
				// Virtual memory uses the same slot for each alert kind as the physical branch,
				// with its own four event keys.
				switch (type)
				{
					case Alert.Fatal:
						ev = AlertEventTable[VirtualError];
						param[0] = threshold[0];
						break;
					case Alert.FatalRecover:
						ev = AlertEventTable[VirtualErrorRecovered];
						param[0] = threshold[1];
						break;
					case Alert.Warning:
						ev = AlertEventTable[VirtualWarning];
						param[0] = threshold[2];
						break;
					case Alert.WarningRecover:
					default:
						ev = AlertEventTable[VirtualWarningRecovered];
						param[0] = threshold[3];
						break;
				}
			}
			else if (MemType == DeviceType.PageFile)
			{
				switch (type)
				{
					case Alert.Fatal:
						ev = AlertEventTable[PageFileError];
						param[0] = threshold[0];
						break;
					case Alert.FatalRecover:
						ev = AlertEventTable[PageFileErrorRecovered];
						param[0] = threshold[1];
						break;
					case Alert.Warning:
						ev = AlertEventTable[PageFileWarning];
						param[0] = threshold[2];
						break;
					case Alert.WarningRecover:
					default:
						ev = AlertEventTable[PageFileWarningRecovered];
						param[0] = threshold[3];
						break;
				}
			}
			else
			{
				// An unsupported memory type is traced and dropped without raising any event.
				MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "MemType Error");
				return;
			}
			Common.Alert.Alert alert = new Common.Alert.Alert(
				ev.TrapName,
				ev.EventID,
				EventSource,
				AlertType,
				TalbezoKind,
				System.DateTime.Now,
				ev.DetailInfo,
				ev.DealMethod,
				null,
				param);

			bool isSuccessful;
			// AlertMode.All sets all three ReportEvent flags and EventLogOnly only the last,
			// matching the enum's split between BMC-network delivery and event-log-only delivery.
			if (mode == AlertMode.All) {
				isSuccessful = alert.ReportEvent(true, true, true);
				MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "ReportEvent(true, true, true)");
			}
			else {
				isSuccessful = alert.ReportEvent(false, false, true);
				MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "ReportEvent(false, false, true)");
			}
			if (!isSuccessful) {
				// A failed report is only traced, with the error code in hex and the event ID as
				// eight hex digits; the caller gets no signal, and MemoryStatus has already moved
				// its state machine on.
				MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "Failed to ReportEvent. ErrorCode:0x{0:x} Ev:0x{1:x8} Size:{2} threshold:{3}", alert.ErrorCode, alert.EventID, param[1], param[0]);
			}
		}

		/// <summary>
		/// メモリ監視固有のメッセージをイベントログに出力する。
		/// </summary>
		/// <param name="MemType">監視メモリ種別</param>
		/// <param name="message">アラートイベントのInsertString</param>
		internal static void WriteGeneralEvent(DeviceType MemType, string message)
		{
			AlertEvent ev = AlertEventTable[PhysicalInternalError];

			if (MemType == DeviceType.PhysicalMemory)
			{
				ev = AlertEventTable[PhysicalInternalError];
			}
			else if (MemType == DeviceType.VirtualMemory)
			{
				ev = AlertEventTable[VirtualInternalError];
			}
			else if (MemType == DeviceType.PageFile)
			{
				ev = AlertEventTable[PageFileInternalError];
			}
			else
			{
				// Unlike SendUsageAlert, an unknown memory type returns silently here, with no
				// trace line.
				return;
			}
			object[] param = {
				message
			};

			Common.Alert.Alert alert = new Common.Alert.Alert(
				ev.TrapName,
				ev.EventID,
				EventSource,
				AlertType,
				TalbezoKind,
				System.DateTime.Now,
				ev.DetailInfo,
				ev.DealMethod,
				null,
				param);

			// Internal errors always go to the event log only, whatever the monitor's ReportFlag
			// is.
			bool isSuccessful = alert.ReportEvent(false, false, true);
			MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "ReportEvent(false, false, true)");
			if (!isSuccessful) {
				MemoryTraceLog.OutputLog(MemType, TraceLog.Error, "Failed to ReportEvent. ErrorCode:0x{0:x} Ev:0x{1:x8} {2}", alert.ErrorCode, alert.EventID, message);
			}
		}

		/// <summary>
		/// xmlを読み込んでDictionaryに変換する。
		/// </summary>
		/// <param name="pathForXml">アラートイベント定義ファイルのパス</param>
		/// <param name="lcid">使用するロケールID</param>
		internal static Dictionary<string, AlertEvent> GetAlertEventList(string pathForXml, int lcid)
		{
			// Each absorbed failure below returns this dictionary empty, so the problem shows up
			// later as KeyNotFoundException in SendUsageAlert or WriteGeneralEvent rather than
			// here.
			Dictionary<string, AlertEvent> tmpAlertEventList = new Dictionary<string, AlertEvent>();
			System.Xml.XmlDocument tmpXmlDocument = new System.Xml.XmlDocument();
			// A null resolver keeps Load from fetching external DTDs or entities.
			tmpXmlDocument.XmlResolver = null;
			try 
			{
				// %TalbezoDir% comes from the environment. If it is unset, the path keeps the literal
				// token and Load fails into the catch below.
				tmpXmlDocument.Load(System.Environment.ExpandEnvironmentVariables(pathForXml));
			}
			catch (System.SystemException e)
			{
				MemoryTraceLog.OutputLog(DeviceType.PhysicalMemory, TraceLog.Error, "{0}:{1}", e.GetType(), e.Message);
				// These types cover malformed XML, a bad path, I/O, permission and security
				// failures; any other SystemException propagates and, since this runs from the
				// static initializer, surfaces as a TypeInitializationException for MemoryAlert.
				if (    (e is System.Xml.XmlException)
					 || (e is System.ArgumentException)
					 || (e is System.IO.IOException)
					 || (e is System.UnauthorizedAccessException)
					 || (e is System.NotSupportedException)
					 || (e is System.Security.SecurityException) )
				{
					return tmpAlertEventList;
				}
				else
				{
					throw;
				}
			}

			// A root element with no child nodes yields an empty table.
			if ( 0 == tmpXmlDocument.DocumentElement.ChildNodes.Count )
			{
				MemoryTraceLog.OutputLog(DeviceType.PhysicalMemory, TraceLog.Error, "Xml is abnormal.");
				return tmpAlertEventList;
			}
			string useLang = "en";
			// LCID 1041 is Japanese (Japan); every other culture uses the English content.
			if ( lcid == 1041 )
			{
				useLang = "ja";
			}
			foreach	(System.Xml.XmlNode node in tmpXmlDocument.DocumentElement.ChildNodes)
			{
				// Children that are not Event elements, including comment nodes, whose Name is
				// #comment, are traced as warnings and skipped.
				if (false == node.Name.Equals("Event"))
				{
					MemoryTraceLog.OutputLog(DeviceType.PhysicalMemory, TraceLog.Warning, "unknown node name exists. {0}", node.Name);
					continue;
				}
				string key;
				AlertEvent aEvent;
				// An Event that fails conversion is dropped on its own, so one bad definition does
				// not lose the others.
				if (XmlElementToAlertEvent((System.Xml.XmlElement)node, useLang, out key, out aEvent) == true)
				{
					// Add throws ArgumentException when a second Event has the same Key, and this
					// method does not catch it.
					tmpAlertEventList.Add(key, aEvent);
				}
			}
			return tmpAlertEventList;
		}

		/// <summary>
		/// Event要素をAlertEventに変換する。
		/// </summary>
		/// <param name="element">Event要素</param>
		/// <param name="useLang">使用する言語</param>
		/// <param name="key">アラートイベントのキー</param>
		/// <param name="ev">変換したアラートイベント</param>
		/// <returns>成功:true/失敗:false</returns>
		private static bool XmlElementToAlertEvent(System.Xml.XmlElement element, string useLang, out string key, out AlertEvent ev)
		{
			// ev stays null on every false return, but key may already hold the parsed Key when
			// the later conversion fails.
			key = null;
			ev = null;
			Dictionary<string, string> values = new Dictionary<string, string>();
			// Only element children of Event are read; other nodes such as comments are skipped.
			foreach (System.Xml.XmlNode childNode in element.ChildNodes)
			{
				System.Xml.XmlElement child = childNode as System.Xml.XmlElement;
				if (child == null)
				{
					continue;
				}
				// Only the Content block whose xml:lang matches useLang is flattened, so its child
				// elements land in the same map as the Event's direct children; a Content block
				// for another language is stored under the name Content and never read.
				if (child.Name == "Content" && child.GetAttribute("xml:lang") == useLang)
				{
					foreach (System.Xml.XmlNode contentNode in child.ChildNodes)
					{
						System.Xml.XmlElement content = contentNode as System.Xml.XmlElement;
						if (content == null)
						{
							continue;
						}
						// A later element with the same name overwrites an earlier one, and
						// InnerXml keeps nested markup and entity escapes as written, trimmed of
						// surrounding whitespace.
						values[content.Name] = content.InnerXml.Trim();
					}
					continue;
				}
				values[child.Name] = child.InnerXml.Trim();
			}
			// TryGetValue leaves key null when there is no Key element, and an empty Key element
			// is rejected the same way.
			values.TryGetValue("Key", out key);
			if (string.IsNullOrEmpty(key))
			{
				MemoryTraceLog.OutputLog(DeviceType.PhysicalMemory, TraceLog.Warning, "Key element not exist");
				return false;
			}
			try
			{
				// EventID text is parsed as base 16, so "1A" becomes 26 and a 0x prefix is
				// accepted; a missing EventID, TrapName, DetailInfo or DealMethod element throws
				// KeyNotFoundException.
				ev = new AlertEvent(System.Convert.ToUInt32(values["EventID"], 16), values["TrapName"], values["DetailInfo"], values["DealMethod"]);
			}
			catch (System.SystemException e)
			{
				MemoryTraceLog.OutputLog(DeviceType.PhysicalMemory, TraceLog.Error, "{0}:{1}", e.GetType(), e.Message);
				// Missing fields and bad or oversized hex text reject only this event; other
				// SystemExceptions propagate through GetAlertEventList.
				if (    (e is System.ArgumentException)
					 || (e is System.FormatException)
					 || (e is System.OverflowException)
					 || (e is KeyNotFoundException) )
				{
					return false;
				}
				else
				{
					throw;
				}
			}
			return true;
		}

		/// <summary>
		/// AlertEventのテーブルを内部メモリに保持する。
		/// </summary>
		private static Dictionary<string, AlertEvent> AlertEventTable = GetAlertEventList(pathForXml, System.Globalization.CultureInfo.CurrentCulture.LCID);

		/// <summary>
		/// アラートイベント情報クラス
		/// </summary>
		internal class AlertEvent
		{
			/// <summary>
			/// Each field is set once by the constructor: EventID is the parsed hex value, and the
			/// strings are the trimmed element text.
			/// </summary>
			internal readonly uint EventID;
			internal readonly string TrapName;
			internal readonly string DetailInfo;
			internal readonly string DealMethod;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="_eventID">EventID</param>
			/// <param name="_TrapName">TrapName</param>
			/// <param name="_DetailInfo">DetailInfo</param>
			/// <param name="_DealMethod">DealMethod</param>
			internal AlertEvent(uint _eventID, string _TrapName, string _DetailInfo, string _DealMethod)
			{
				this.EventID = _eventID;
				this.TrapName = _TrapName;
				this.DetailInfo = _DetailInfo;
				this.DealMethod = _DealMethod;
			}
		}
		#endregion
	}
}
