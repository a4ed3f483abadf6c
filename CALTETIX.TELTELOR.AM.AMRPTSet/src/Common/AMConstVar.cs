/*
 * Central table of shared constants: HKEY_LOCAL_MACHINE key paths and value names, the settings
 * file name, mutex names, XML tag and attribute names, method display names, enable and invalid
 * markers, and the process return codes. Full key paths such as REG_KEY_BS_REPORT,
 * REG_KEY_DEPENDENT and REG_KEY_SYS_CCS_SERVICES end with a backslash, so a name can be appended
 * directly. Fragments such as REG_KEY_SERVICE, REG_KEY_ADDRESS and REG_KEY_EVENT_GID start with
 * one, so they can be appended to a key path. Return codes are grouped by tens: 0 is success, 10
 * bad parameters, 20s file access, 30s environment and running instances, 40s internal and
 * permission errors. AMRPTSET_MUTEX carries the Global\ prefix and is shared across all sessions,
 * while AMRPTSET_INSTANCE_MUTEX has no prefix and so lives in the caller's session namespace.
 */
using System;

namespace CALTETIX.TELTELOR.AM.Common
{
    /// <summary>
    /// Static readonly fields are read at run time, so assemblies that reference them see changed
    /// values without recompiling; unlike const, they cannot serve as switch case labels or
    /// attribute arguments.
    /// </summary>
    public static class AMConstVar
    {
        #region ==========レジストリキー==========

        /// <summary>
        /// ESMPROアラートマネージャレジストリキー(TELTELOR/AlertManager)
        /// </summary>
        public static readonly string REG_KEY_ESMALERTMAN = @"SOFTWARE\CALTETIX\TALBEZOAlertMan";

        /// <summary>
        /// ESMPROサーバーエージェントサービスレジストリキー(TELTELOR/ServerAgent Service)
        /// </summary>
        public static readonly string REG_KEY_ESMAGENT = @"SOFTWARE\CALTETIX\TALBEZOAgent";
        
        /// <summary>
        /// ベースセッティング設定状態保存レジストリキー(TELTELOR/AlertManager¥BaseSetting¥Report)
        /// </summary>
        public static readonly string REG_KEY_BS_REPORT = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\BaseSetting\Report\";

        /// <summary>
        /// サービスレジストリ配下キー
        /// </summary>
        public static readonly string REG_KEY_SERVICE = @"\Service";
        
        /// <summary>
        /// ベースセッティング：サービス依存通報先登録状態保存レジストリキー(TELTELOR/AlertManager¥DependentService)
        /// </summary>
        public static readonly string REG_KEY_DEPENDENT = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\DependentService\";

        /// <summary>
        /// 保存先情報ＩＤ分類レジストリキー(TELTELOR/AlertManager¥Destination¥ID_LIST)
        /// </summary>
        public static readonly string REG_KEY_DS_ID_LIST = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\Destination\ID_LIST";

        /// <summary>
        /// 宛先アドレスレジストリ配下キー
        /// </summary>
        public static readonly string REG_KEY_ADDRESS = @"\Address";

        /// <summary>
        /// 通報時間帯配下キー
        /// </summary>
        public static readonly string REG_KEY_SCHEDULE = @"\Schedule";
        
        /// <summary>
        /// イベントログレポート表示機能取得設定情報レジストリキー(TELTELOR/AlertManager¥ReportTable¥EventLog)
        /// </summary>
        public static readonly string REG_KEY_EVENTLOG = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\ReportTable\EventLog";
        
        /// <summary>
        /// イベントログ設定情報配下キー
        /// </summary>
        public static readonly string REG_KEY_EVENTLOGSETTING = @"\EventSetting";
        
        /// <summary>
        /// ウォッチ設定情報配下キー
        /// </summary>
        public static readonly string REG_KEY_WATCHSETTING = @"\WatchSetting";
        
        /// <summary>
        /// 通報グループ設定情報配下キー
        /// </summary>
        public static readonly string REG_KEY_EVENT_GID = @"\DestinationSetting\GID_LIST";
        
        /// <summary>
        /// 通報サービス設定情報配下キー
        /// </summary>
        public static readonly string REG_KEY_EVENT_RID = @"\DestinationSetting\ID_LIST";
        
        /// <summary>
        /// AM-SADMレジストリキー(TELTELOR¥AlertManager¥AMSADM)
        /// </summary>
        public static readonly string REG_KEY_AMSADM = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\AMSADM";

        /// <summary>
        /// サービスレジストリキー
        /// </summary>
        public static readonly string REG_KEY_SYS_CCS_SERVICES = @"SYSTEM\CurrentControlSet\services\";
        
        #endregion
        
        #region ==========レジストリ値==========

        /// <summary>
        /// サービス依存登録待ち時間（ESMPROアラートマネージャレジストリ－WaitTime）
        /// </summary>
        public static readonly string REG_VALUE_WAITTIME = "WaitTime";

        /// <summary>
        /// サーバーエージェントインストール確認（ESMPROアラートマネージャレジストリ－InstAgent）
        /// </summary>
        public static readonly string REG_VALUE_INSTAGENT = "InstAgent";
        
        /// <summary>
        /// LISA WBEMエージェントインストール確認（ESMPROアラートマネージャレジストリ－InstLISA）
        /// </summary>
        public static readonly string REG_VALUE_INSTLISA = "InstLISA";
        
        /// <summary>
        /// インストールタイプ（ESMPROアラートマネージャレジストリ－InstallType）
        /// </summary>
        public static readonly string REG_VALUE_INSTALLTYPE = "InstallType";
        
        /// <summary>
        /// AM経由でイベント通知を行う(サーバーエージェントサービスレジストリ－AMCIMIndication)
        /// </summary>
        public static readonly string REG_VALUE_AMCIMINDICATION = "AMCIMIndication";
        
        /// <summary>
        /// 通報設定 - 状態(ベースセッティングレジストリ－Enabled)
        /// </summary>
        public static readonly string REG_VALUE_ENABLED = "Enabled";
        
        /// <summary>
        /// サービスコントロール抑止(サービスレジストリ－SuppressServiceControl)
        /// </summary>
        public static readonly string REG_VALUE_SUPPRESSSERVICECONTROL = "SuppressServiceControl";
        
        /// <summary>
        /// ドライバーの起動方法(サービスレジストリ－Start)
        /// </summary>
        public static readonly string REG_VALUE_START = "Start";
        
        /// <summary>
        /// 通報機能名(別コード)(保存先情報ＩＤ分類レジストリ－Method)
        /// </summary>
        public static readonly string REG_VALUE_METHOD = "Method";
        
        /// <summary>
        /// コメント(保存先情報ＩＤ分類レジストリ－Comment)
        /// </summary>
        public static readonly string REG_VALUE_COMMENT = "Comment";
        
        /// <summary>
        /// アドレスセット(宛先アドレスレジストレジストリ－AddressSet)
        /// </summary>
        public static readonly string REG_VALUE_ADDRESSSET = "AddressSet";
        
        /// <summary>
        /// 後続アクセスデータ属性(宛先アドレスレジストリ－Attribute)
        /// </summary>
        public static readonly string REG_VALUE_ATTRIBUTE = "Attribute";
        
        /// <summary>
        /// レポート区分(宛先アドレスレジストリ－ReportKind)
        /// </summary>
        public static readonly string REG_VALUE_REPORTKIND = "ReportKind";

        /// <summary>
        /// 追加情報(別コード)(宛先アドレスレジストリ－Param)
        /// </summary>
        public static readonly string REG_VALUE_PARAM = "Param";
        
        /// <summary>
        /// リトライ回数(宛先アドレスレジストリ－RetryCount)
        /// </summary>
        public static readonly string REG_VALUE_RETRYCOUNT = "RetryCount";
        
        /// <summary>
        /// リトライ間隔(宛先アドレスレジストリ－RetryInterval)
        /// </summary>
        public static readonly string REG_VALUE_RETRYINTERVAL = "RetryInterval";
        
        /// <summary>
        /// グループ属性(宛先アドレスレジストリ－TimeTableAttribute)
        /// </summary>
        public static readonly string REG_VALUE_TIMETABLEATTRIBUTE = "TimeTableAttribute";
        
        /// <summary>
        /// IPアドレスまたはホスト名(宛先アドレスレジストリ－IPorHost)
        /// </summary>
        public static readonly string REG_VALUE_IPORHOST = "IPorHost";
        
        /// <summary>
        /// IPアドレス(宛先アドレスレジストリ－ManagerIP)
        /// </summary>
        public static readonly string REG_VALUE_MANAGERIP = "ManagerIP";
        
        /// <summary>
        /// ポート番号(別コード)(宛先アドレスレジストリ－PortNumber)
        /// </summary>
        public static readonly string REG_VALUE_PORTNUMBER = "PortNumber";
        
        /// <summary>
        /// 附属情報ビットフィールド(別コード)(イベントログ設定情報レジスレジストリ－ManuFlag)
        /// </summary>
        public static readonly string REG_VALUE_MANUFLAG = "ManuFlag";
        
        /// <summary>
        /// BMCイベント表示（イベントログ設定情報レジスレジストリ－Detail）
        /// </summary>
        public static readonly string REG_VALUE_DETAIL = "Detail";
        
        /// <summary>
        /// イベントログ監視中に検出した異常に対するサーバ動作（イベントログ設定情報レジスレジストリ－Action）
        /// </summary>
        public static readonly string REG_VALUE_ACTION = "Action";

        /// <summary>
        /// 回復動作の遅延時間（イベントログ設定情報レジスレジストリ―RecoveryAction）
        /// </summary>
        public static readonly string REG_VALUE_RECOVERYACTION = "RecoveryAction";

        /// <summary>
        /// トラップ名(別コード)(宛先アドレスレジストレジストリ－TrapName)
        /// </summary>
        public static readonly string REG_VALUE_TRAPNAME = "TrapName";
        
        /// <summary>
        /// アラート種別(別コード)(宛先アドレスレジストリ－AlertType)
        /// </summary>
        public static readonly string REG_VALUE_ALERTTYPE = "AlertType";
        
        /// <summary>
        /// ALIVE時の通報レベル(別コード)(宛先アドレスレジストリ－ALIVELevel)
        /// </summary>
        public static readonly string REG_VALUE_ALIVELEVEL = "ALIVELevel";
        
        /// <summary>
        /// [MODE]CriticalMessageの状態で監視(別コード)(宛先アドレスレジストリ－CriticalMessage)
        /// </summary>
        public static readonly string REG_VALUE_CRITICALMESSAGE = "CriticalMessage";
        
        /// <summary>
        /// TELTELOR/ServerManager用サブコード(別コード)(宛先アドレスレジストリ－TALBEZOKind)
        /// </summary>
        public static readonly string REG_VALUE_ESMKIND = "TALBEZOKind";
        
        /// <summary>
        /// OEM識別コード(別コード)(宛先アドレスレジストリ－FactorCode)
        /// </summary>
        public static readonly string REG_VALUE_FACTORCODE = "FactorCode";
        
        /// <summary>
        /// 通報レベル(別コード)(宛先アドレスレジストリ－MarkFlag)
        /// </summary>
        public static readonly string REG_VALUE_MARKFLAG = "MarkFlag";
        
        /// <summary>
        /// 要因情報(別コード)(宛先アドレスレジストリ－ObstacleKind)
        /// </summary>
        public static readonly string REG_VALUE_OBSTACLEKIND = "ObstacleKind";

        /// <summary>
        /// OID(別コード)(宛先アドレスレジストリ－OID)
        /// </summary>
        public static readonly string REG_VALUE_OID = "OID";
        
        /// <summary>
        /// SA固有情報(別コード)(宛先アドレスレジストリ－SystemDefined)
        /// </summary>
        public static readonly string REG_VALUE_SYSTEMDEFINED = "SystemDefined";
        
        /// <summary>
        /// フィルタ方式(別コード)(アドレスデータ属性：オプション属性レジストリ－FilteringMethod)
        /// </summary>
        public static readonly string REG_VALUE_FILTERINGMETHOD = "FilteringMethod";
        
        /// <summary>
        /// ウォッチ失敗時のメッセージ送信条件(アドレスデータ属性：オプション属性レジストリ－LastTime)
        /// </summary>
        public static readonly string REG_VALUE_LASTTIME = "LastTime";
        
        /// <summary>
        /// 抑止時間(アドレスデータ属性：オプション属性レジストリ－SuppresTime)
        /// </summary>
        public static readonly string REG_VALUE_SUPPRESTIME = "SuppresTime";
        
        /// <summary>
        /// アラート実行しきい値(別コード)(アドレスデータ属性：オプション属性レジストリ－Threshold)
        /// </summary>
        public static readonly string REG_VALUE_THRESHOLD = "Threshold";
        
        /// <summary>
        /// ウォッチ失敗時の延長時間(アドレスデータ属性：オプション属性レジストリ－WatchTime)
        /// </summary>
        public static readonly string REG_VALUE_WATCHTIME = "WatchTime";

        
        #endregion

        #region ==========ファイル名==========
        
        /// <summary>
        /// AMSettingファイル
        /// </summary>
        public static readonly string FILE_AMSETTING = "AmSetting.XML";
        
        #endregion

        #region ==========Mutex==========

        /// <summary>
        ///  AM-SADMのMutex名
        /// </summary>
        public static readonly string AMRPTSET_MUTEX = @"Global\AlertManagerAMRPTSetMutex";

        /// <summary>
        ///  AM-SADMの重複起動防止Mutex名
        /// </summary>
        public static readonly string AMRPTSET_INSTANCE_MUTEX = "AlertManagerAMRPTSetInstanceMutex";
        
        #endregion
        
        #region ==========タグ名==========

        /// <summary>
        /// 取得した通報機能の設定情報のタグ
        /// </summary>
        public static readonly string TAG_SETTINGLIST = "SettingList";

        /// <summary>
        /// アラートマネージャのタグ
        /// </summary>
        public static readonly string TAG_ALERTMANAGER = "AlertManager";

        /// <summary>
        /// ベースセッティングレポートのタグ
        /// </summary>
        public static readonly string TAG_BASESETTINGREPORT = "BaseSettingReport";

        /// <summary>
        /// 通報機能のタグ
        /// </summary>
        public static readonly string TAG_METHOD = "method";

        /// <summary>
        /// 保存先情報／サーバ連携情報のタグ
        /// </summary>
        public static readonly string TAG_DESTINATION = "Destination";
        
        /// <summary>
        /// 通報機能を特定するレポートIDのタグ
        /// </summary>
        public static readonly string TAG_REPORTID = "ReportID";

        /// <summary>
        /// 保存先情報／サーバ連携情報の属性情報のタグ
        /// </summary>
        public static readonly string TAG_ATTRIBUTE = "Attribute";
        
        /// <summary>
        /// イベントログレポートのタグ
        /// </summary>
        public static readonly string TAG_EVENTLOG = "EventLog";
        
        /// <summary>
        /// イベントログレポートのイベントタイプのタグ
        /// </summary>
        public static readonly string TAG_EVENTTYPE = "EventType";
        
        /// <summary>
        /// イベントログレポートのSourceのタグ
        /// </summary>
        public static readonly string TAG_SOURCE = "Source";

        /// <summary>
        /// イベントログレポートのイベントIDのタグ
        /// </summary>
        public static readonly string TAG_EVENTID = "EventID";

        /// <summary>
        /// イベントログレポートのグループIDのタグ
        /// </summary>
        public static readonly string TAG_GROUPID = "GroupID";

        /// <summary>
        /// イベントログレポートの通報設定情報のタグ
        /// </summary>
        public static readonly string TAG_SETTING = "Setting";

        
        /// <summary>
        /// 属性名のタグ
        /// </summary>
        public static readonly string ATTRIBUTE_LANG = "lang";
        /// <summary>
        /// XML attribute names are case-sensitive, so these spellings must match the documents
        /// exactly; GetAttribute returns an empty string when no attribute has this exact name.
        /// </summary>
        public static readonly string ATTRIBUTE_OS = "OS";
        public static readonly string ATTRIBUTE_SERVERAGENT = "ServerAgent";
        /// <summary>
        /// BSReportManager writes and reads the method name under this attribute; the value it
        /// holds is compared ignoring case, but the attribute name itself is not.
        /// </summary>
        public static readonly string ATTRIBUTE_NAME = "name";
        /// <summary>
        /// Holds the decimal text of METHOD_ENABLED or METHOD_DISABLED, "1" or "0"; BSReportManager
        /// treats any other text as invalid on import.
        /// </summary>
        public static readonly string ATTRIBUTE_ENABLED = "Enabled";
        /// <summary>
        /// Same text as TAG_METHOD but used as an attribute name, so an XPath built from it needs
        /// the @ prefix, unlike one built from TAG_METHOD.
        /// </summary>
        public static readonly string ATTRIBUTE_METHOD = "method";
        /// <summary>
        /// These attribute names share their spelling with the REG_VALUE_ fields of the same
        /// meaning but are separate fields, so renaming one does not rename the other.
        /// </summary>
        public static readonly string ATTRIBUTE_IPORHOST = "IPorHost";
        public static readonly string ATTRIBUTE_PORTNUMBER = "PortNumber";
        public static readonly string ATTRIBUTE_MANUFLAG = "ManuFlag";
        public static readonly string ATTRIBUTE_ACTION = "Action";
        public static readonly string ATTRIBUTE_TRAPNAME = "TrapName";
        /// <summary>
        /// Method display names contain spaces, parentheses and a slash, and are meant to be
        /// compared as whole strings.
        /// </summary>
        public static readonly string METHOD_SNMP = "Manager (SNMP)";
        public static readonly string METHOD_TCPIPINBAND = "Manager (TCP/IP In-Band)";
        public static readonly string METHOD_CIMINDICATION = "CIM-Indication";
        public static readonly string STRING_WINDOWS = "Windows";
        public static readonly string LANG_JAPAN = "JAPAN";
        public static readonly string REPORTKIND_REPORT = "Report";
        /// <summary>
        /// Both port values are uint so they compare directly; 0 works as the invalid marker
        /// because it is not a usable destination port, while 31134 is the default.
        /// </summary>
        public static readonly uint DEFAULT_PORTNUMBER_TCPIP = 31134;
        public static readonly uint INVALID_PORTNUMBER_TCPIP = 0;
        public static readonly string STRING_DEFAULT = "Default";
        public static readonly string STRING_USERDEFINED = "User Defined";
        public static readonly string STRING_73 = "73";

        /// <summary>
        /// 0xFFFFFFFF is uint.MaxValue, outside the flag values 0 and 1 below, so it marks a flag
        /// that is unset or could not be read; METHOD_INVALID_ENBALE and INVALID_ACTION use the
        /// same value for their own fields.
        /// </summary>
        public static readonly uint INVALID_MANUFLAG = 0xFFFFFFFF;
        /// <summary>
        /// The same 0 and 1 as METHOD_DISABLED and METHOD_ENABLED, kept as separate fields.
        /// </summary>
        public static readonly uint FALSE_MANUFLAG = 0;
        public static readonly uint TRUE_MANUFLAG = 1;

        public static readonly uint DEFAULT_WAITTIME = 60000;
        
        /// <summary>
        /// Members take the implicit values NONE 0, SHUTDOWN 1 and REBOOT 2; reordering or
        /// inserting members changes these numbers, and INVALID_ACTION (0xFFFFFFFF) lies outside
        /// them.
        /// </summary>
        public enum Action {
            /// <summary>
            /// NONE
            /// </summary>
            NONE,
            /// <summary>
            /// Shut Down
            /// </summary>
            SHUTDOWN,
            /// <summary>
            /// Reboot
            /// </summary>
            REBOOT
        }
        
        #endregion

        #region ==========リターンコード==========

        /// <summary>
        /// 正常終了
        /// </summary>
        public static readonly int END_SUCCESS = 0;
        
        /// <summary>
        /// コマンドラインパラメータ異常
        /// </summary>
        public static readonly int ERR_INVALID_PARAMATER = 10;
        
        /// <summary>
        /// 参照に失敗
        /// </summary>
        public static readonly int ERR_FILE_READ = 20;

        /// <summary>
        /// 保存に失敗
        /// </summary>
        public static readonly int ERR_FILE_WRITE = 21;

        /// <summary>
        /// 現在の環境との相違点が発見された場合
        /// </summary>
        public static readonly int ERR_ENVIRONMENT = 30;

        /// <summary>
        /// 通報先設定のLANが不明、又はサポートしていない為
        /// </summary>
        public static readonly int ERR_NOT_SUPPORT_LAN = 31;        

        /// <summary>
        /// AM-SADMがすでに動作している
        /// </summary>
        public static readonly int ERR_AMSADM_RUNNING = 32;

        /// <summary>
        /// 別のアプリケーションインスタンスが起動している
        /// </summary>
        public static readonly int ERR_INSTANCE_RUNNING = 33;

        /// <summary>
        /// その他のエラー
        /// </summary>
        public static readonly int ERR_INNER = 40;

        /// <summary>
        /// 管理者権限のないユーザが実行した
        /// </summary>
        public static readonly int ERR_NOT_ADMIN = 41;

        #endregion

        #region ==========値==========

        /// <summary>
        /// Operation words as plain strings; a case-sensitive comparison such as Equals treats
        /// "get" as different from "GET".
        /// </summary>
        public static readonly string OPT_GET = "GET";
        public static readonly string OPT_SET = "SET";

        /// <summary>
        /// サービス名
        /// </summary>
        ///  - TELTELOR/AlertManagerサービス
        public static readonly string SERVICE_AMMAINSRV = "AlertManagerMainService";

        /// <summary>
        /// サーバーエージェント.
        /// </summary>
        public static readonly string STRING_SA = "SA";

        /// <summary>
        /// サーバーエージェントSE.
        /// </summary>
        public static readonly string STRING_SAS = "SAS";

        /// <summary>
        /// 機能を有効にする
        /// </summary>
        public static readonly uint METHOD_ENABLED = 1;

        /// <summary>
        /// 機能を無効にする
        /// </summary>
        public static readonly uint METHOD_DISABLED = 0;

        /// <summary>
        /// 機能の状態が無効な場合
        /// </summary>
        public static readonly uint METHOD_INVALID_ENBALE = 0xFFFFFFFF;
        
        /// <summary>
        /// XPath axis prefix: joined with TAG_METHOD it gives "descendant::method", which selects
        /// matching elements at any depth below the context node but never the context node itself.
        /// </summary>
        public static readonly string STRING_DESCENDANT = "descendant::";
        
        /// <summary>
        /// OS動作設定の状態が無効な場合
        /// </summary>
        public static readonly uint INVALID_ACTION = 0xFFFFFFFF;
        
        #endregion
    }
}
