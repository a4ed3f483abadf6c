/*
 * Collects the fixed names, lengths, defaults, registry paths, file names and message texts used
 * by the ExpressReport(MG) code, and defines ExpMGPropertyInfo, a small record describing one
 * configurable property. Most constants are static readonly, so their values are read at run time
 * rather than copied into callers. HTTP_URL_MAX_LEN and ENCODE_EXPIRE_DATE_LENGTH are plain static
 * fields that any code in the assembly can reassign. Both classes have no access modifier and so
 * are internal to this assembly.
 */
using System;

namespace CALTETIX.TELTELOR.AM.Common
{
    class ExpMGConst
    {
        // mutex名
        public static readonly int AMSADM_MUTEX = 1;
        public static readonly int PROVIDER_MUTEX = 2;
        // 情報メソッド名
        public static readonly String METHOD_KIND = "Report";
        /// <summary>
        /// Same text as the last key name in REG_MG and REG_MG_DESTTINATION_US; keep the texts
        /// equal if either changes.
        /// </summary>
        public static readonly String METHOD_NAME = "ExpressReport(MG)";
        // テストユーザ識別ID
        public static readonly String TEST_USER_SYSTEMCODE = "9999999999";
        // テストと障害の区別
        public static readonly int TEST_REPORT = 1;
        public static readonly int OPEN_REPORT = 2;
        public static readonly int STOP_REPORT = 3;
        // オープンフラグ
        public static readonly uint OPEN_STATUS_NOREAD = 4;
        public static readonly uint OPEN_STATUS_NOOPENED = 0;
        public static readonly uint OPEN_STATUS_OPENED = 1;
        public static readonly uint OPEN_STATUS_PASSED = 2;
        public static readonly uint OPEN_STATUS_STOPED = 3;
        // IPサーバ識別情報
        public static readonly String IP_SERVER_FILE_NAME = "EXPIpU.INI";
        public static readonly String COMMON_SECTION = "Common";
        public static readonly String VERSION_ENTRY = "VERSION";
        public static readonly String VERSION_ENTRY_VALUE = "4.0";
        public static readonly String TEST_ENTRY = "Test";
        public static readonly String SETTING_ENTRY = "Setting";
        public static readonly String SYSCODE_ENTRY = "UserSystemCode";
        public static readonly String SERVER_ENTRY = "Server";
        public static readonly String OPENMODE_ENTRY = "OpeningMode";
        public static readonly String OPENMODE_ENTRY_USC = "USC";
        public static readonly String HBRDATE_ENTRY = "HBRDATE";
        // 認証ファイル
        public static readonly String CERT_FILE_NAME = "EXPCERT.INF";
        // オープン情報ファイル
        public static readonly String OPEN_INFO_FILE_NAME = "EXPOinf.ini";
        // IPサーバ識別情報（テスト設定旧ファイル名）
        public static readonly String IP_INFO_FILE_NAME = "EXPIpU.ini";
        // アドレスファイル
        public static readonly String HTTP_ADDRESS_FILE_NAME = "AMHTPADR.INF";
        /// <summary>
        /// An address file has sections URL1 and URL2, each read through the same URL entry name.
        /// ERROR_ADDRESS_FILE is the text for a missing URL1.
        /// </summary>
        public static readonly String HTTP_ADDR_D1_SECTION_NAME = "URL1";
        public static readonly String HTTP_ADDR_D2_SECTION_NAME = "URL2";
        public static readonly String HTTP_ADDR_ENTRY_NAME = "URL";
        /// <summary>
        /// Not readonly, unlike its neighbours, so any code in the assembly can change this limit
        /// at run time. ERROR_URL_TOO_LONG ends in "than " so that appending this number gives
        /// "Length of URL is longer than 512".
        /// </summary>
        public static int HTTP_URL_MAX_LEN = 512;
        // 製品情報ファイル
        public static readonly String PRODUCT_INFO_FILE_NAME = "EXSADM1.TXT";
        // 販売元情報ファイル
        public static readonly String SELLER_FILE_NAME = "EXSADM2.TXT";
        public static readonly String SECTION_SELLER = "Seller_Name";//販売元情報ファイルのセクション名
        public static readonly String SECTION_PRODUCT = "Platform_Code";//製品情報ファイルのセクション名
        // 販売元情報、製品情報、認証に関連する定数
        public static int ENCODE_EXPIRE_DATE_LENGTH = 12; //デコードされた有効期限の長さ。YYYYMMDDHHMM
        // 構成ファイル上限長
        public static readonly int MAX_PATH = 512;
        public static readonly int MAX_UPLOAD_CONTENT_LENGTH = 1024;//データベースに格納する時の最大長
        // レジストリ
        public static readonly String REG_VALUE_SMIMEFLAG = "SMIMEFLAG";
        public static readonly String REG_VALUE_PROXYUSEFLAG = "proxyAuthUse";
        // その他
        public static readonly String UPLOADID_FORMAT = "yyyyMMddHHmmssffff";
        // HTTP情報設定画面用画面項目フォーマット
        // プロパティ名
        public static readonly String PROPERTY_MDMODE = "MDMode"; // MDモード(PropertyWO)
        public static readonly String PROPERTY_ENABLED = "Enabled";
        /// <summary>
        /// This sits among the names but is a value: 1 is the enabled value of the Enabled
        /// property.
        /// </summary>
        public static readonly int PROPERTY_VALUE_ENABLED = 1;
        public static readonly String PROPERTY_FILTERING = "FilteringMethod";
        public static readonly String PROPERTY_SUPPRESS_TIME = "SuppressTime";
        public static readonly String PROPERTY_ETO = "Eto";
        public static readonly String PROPERTY_ESUBJECT = "Esubject";
        public static readonly String PROPERTY_SERVER = "Server";
        public static readonly String PROPERTY_SMTP_PORT = "SMTPPort";
        public static readonly String PROPERTY_ADDRESS = "Address";
        public static readonly String PROPERTY_OPTION = "Option";
        public static readonly String PROPERTY_MAIL_ENCMODE = "EncMode";
        public static readonly String PROPERTY_SMTP_FLAG = "SMTPFlag";
        public static readonly String PROPERTY_SMTP_USER = "SMTPUser";
        public static readonly String PROPERTY_SMTP_AUTHMETHOD = "SMTPAuthMethod";
        public static readonly String PROPERTY_POP_FLAG = "POPFlag";
        public static readonly String PROPERTY_POP_SERVER = "POPServer";
        public static readonly String PROPERTY_POP_PORT = "POPPort";
        public static readonly String PROPERTY_POP_USER = "POPUser";
        public static readonly String PROPERTY_POP_TIME = "POPTime";
        public static readonly String PROPERTY_RAS_FLAG = "RASFlag";
        public static readonly String PROPERTY_RAS_ENTRY = "RASEntry";
        public static readonly String PROPERTY_RAS_INFO = "RASInfo";
        public static readonly String PROPERTY_PHONE_NUMBER1 = "PhoneNumber1";
        public static readonly String PROPERTY_PHONE_NUMBER2 = "PhoneNumber2";
        public static readonly String PROPERTY_SERIAL_PORT = "SerialPort";
        public static readonly String PROPERTY_DIALUP_MODE = "DialMode";
        public static readonly String PROPERTY_REDIAL_INTERVAL = "RedialItvl";
        public static readonly String PROPERTY_RAS = "Ras";
        public static readonly String PROPERTY_COMMENT1 = "Comment1";
        public static readonly String PROPERTY_COMMENT2 = "Comment2";
        public static readonly String PROPERTY_COMMENT3 = "Comment3";
        public static readonly String PROPERTY_COMMENT4 = "Comment4";
        public static readonly String PROPERTY_PROXY_USE = "ProxyUse";
        public static readonly String PROPERTY_PROXY_ADDRESS = "ProxyAddr";
        public static readonly String PROPERTY_PROXY_PORT = "ProxyPort";
        public static readonly String PROPERTY_URL1_FLAG = "url1Flag";
        public static readonly String PROPERTY_URL2_FLAG = "url2Flag";
        // 特別扱い（パスワードはレジストリに直接入っていない）
        public static readonly String PROPERTY_POP_PASSWORD = "POPPassword";
        public static readonly String PROPERTY_SMTP_PASSWORD = "SMTPPassword";
        public static readonly String PROPERTY_RAS_USER = "RASUser";
        public static readonly String PROPERTY_RAS_PASSWORD = "RASPassword"; // PropertyWO
        // プロパティ値
        public static readonly String PROPERTY_ESUBJECT_UUENCODE = "Express Alert Notification"; // uuencodeのタイトル
        /// <summary>
        /// The two default subjects differ only by the " (Encode:Base64)" suffix.
        /// </summary>
        public static readonly String PROPERTY_ESUBJECT_BASE64 = "Express Alert Notification (Encode:Base64)"; //　Base64のタイトル
        // プロパティ値マース長
        public static readonly int PROPERTY_ETO_MAX = 100;
        public static readonly int PROPERTY_SERVER_MAX = 256;
        public static readonly int PROPERTY_POP_SERVER_MAX = 513;
        public static readonly int PROPERTY_ADDRESS_MAX = 80;
        public static readonly int PROPERTY_USER_MAX = 255;
        public static readonly int PROPERTY_PASSWORD_MAX = 255;
        public static readonly int PROPERTY_RAS_ENTRY_MAX = 513;
        public static readonly int PROPERTY_PHONE_NUMBER_MAX = 20;
        public static readonly int PROPERTY_SERIAL_PORT_MAX = 511;
        public static readonly int PROPERTY_DIALUP_MODE_MAX = 15;
        public static readonly int PROPERTY_RAS_MAX = 3;
        public static readonly int PROPERTY_COMMENT_MAX = 40;
        // 本装置情報
        public static readonly String OPEN_PROPERTY_KAISHAKBN = "KAISHAKBN";
        /// <summary>
        /// Both kinds are held as strings, "1" and "99", not as integers.
        /// </summary>
        public static readonly String KAISHAKBN_PERSON = "1";
        public static readonly String KAISHAKBN_CORPORATION = "99";
        /// <summary>
        /// From here on, each property name is followed by its maximum length. The length fields
        /// use the shorter OPEN_PROP_ prefix, except for TOKUINMA.
        /// </summary>
        public static readonly String OPEN_PROPERTY_TOKUINMA = "TOKUINMA";
        public static readonly int OPEN_PROPERTY_TOKUINMA_MAX = 50;
        public static readonly String OPEN_PROPERTY_TOKUINMN = "TOKUINMN";
        public static readonly int OPEN_PROP_TOKUINMN_MAX = 80;
        public static readonly String OPEN_PROPERTY_BUNMN = "BUNMN";
        public static readonly int OPEN_PROP_BUNMN_MAX = 60;
        public static readonly String OPEN_PROPERTY_ZIPNO = "ZIPNO";
        public static readonly int OPEN_PROP_ZIPNO_MAX = 7;
        public static readonly String OPEN_PROPERTY_ADRSNMA = "ADRSNMA";
        public static readonly int OPEN_PROP_ADRSNMA_MAX = 50;
        public static readonly String OPEN_PROPERTY_ADRSNMN = "ADRSNMN";
        public static readonly int OPEN_PROP_ADRSNMN_MAX = 80;
        public static readonly String OPEN_PROPERTY_SHOZAINMN = "SHOZAINMN";
        public static readonly int OPEN_PROP_SHOZAINMN_MAX = 40;
        public static readonly String OPEN_PROPERTY_BUTEL = "BUTEL";
        public static readonly int OPEN_PROP_BUTEL_MAX = 30;
        public static readonly String OPEN_PROPERTY_MAIL = "MAIL";
        public static readonly int OPEN_PROP_MAIL_MAX = 80;
        public static readonly String OPEN_PROPERTY_BUTANNMA = "BUTANNMA";
        public static readonly int OPEN_PROP_BUTANNMA_MAX = 20;
        public static readonly String OPEN_PROPERTY_BUTANNMN = "BUTANNMN";
        public static readonly int OPEN_PROP_BUTANNMN_MAX = 30;
        public static readonly String OPEN_PROPERTY_USERCODE = "USERCODE";
        public static readonly int OPEN_PROP_USERCODE_MAX = 10;
        // 製品情報
        public static readonly String OPEN_PROPERTY_SYSNMN = "SYSNMN";
        public static readonly int OPEN_PROP_SYSNMN_MAX = 40;
        public static readonly String OPEN_PROPERTY_SOCHICD = "SOCHICD";
        public static readonly int OPEN_PROP_SOCHICD_MAX = 40;
        public static readonly String OPEN_PROPERTY_SYSGOKI = "SYSGOKI";
        public static readonly int OPEN_PROP_SYSGOKI_MAX = 16;
        public static readonly String OPEN_PROPERTY_GUARANTEE = "GUARANTEE";
        public static readonly int OPEN_PROP_GUARANTEE_MAX = 16;
        public static readonly String OPEN_PROPERTY_OSNMA = "OSNMA";
        public static readonly int OPEN_PROP_OSNMA_MAX = 30;
        public static readonly String OPEN_PROPERTY_OSREV = "OSREV";
        public static readonly int OPEN_PROP_OSREV_MAX = 32;
        public static readonly String OPEN_PROPERTY_OPTCDN = "OPTCDN";
        public static readonly int OPEN_PROP_OPTCDN_MAX = 50;
        /// <summary>
        /// OPTCD has two item limits, 15 and 63, the larger one in the _US field. OPTCDN above has
        /// its own limit of 50.
        /// </summary>
        public static readonly String OPEN_PROPERTY_OPTCD = "OPTCD";
        public static readonly int OPEN_PROP_OPTCDnn_MAX = 15;
        public static readonly int OPEN_PROP_OPTCDnn_MAX_US = 63;
        // 販売元情報
        public static readonly String OPEN_PROPERTY_SYSSHOPNMN = "SYSSHOPNMN";
        public static readonly int OPEN_PROP_SYSSHOPNMN_MAX = 50;
        public static readonly String OPEN_PROPERTY_SYSEIGYOBUNMN = "SYSEIGYOBUNMN";
        public static readonly int OPEN_PROP_SYSEIGYOBUNMN_MAX = 60;
        public static readonly String OPEN_PROPERTY_SYSEIGYONMN = "SYSEIGYONMN";
        public static readonly int OPEN_PROP_SYSEIGYONMN_MAX = 40;
        public static readonly String OPEN_PROPERTY_SYSEIGYOTEL = "SYSEIGYOTEL";
        public static readonly int OPEN_PROP_SYSEIGYOTEL_MAX = 30;
        public static readonly String OPEN_PROPERTY_SYSSEBU = "SYSSEBU";
        public static readonly int OPEN_PROP_SYSSEBU_MAX = 60;
        public static readonly String OPEN_PROPERTY_SYSSENMN = "SYSSENMN";
        public static readonly int OPEN_PROP_SYSSENMN_MAX = 40;
        public static readonly String OPEN_PROPERTY_SYSSETEL = "SYSSETEL";
        public static readonly int OPEN_PROP_SYSSETEL_MAX = 30;
        // コメント
        public static readonly String OPEN_PROPERTY_COMMENT = "COMMENT";
        public static readonly int OPEN_PROP_COMMENT_MAX = 256;
        // 有効期限
        public static readonly String EXPIREDATE = "EXPIREDATE";
        // PC情報設定画面
        // プロパティ名
        public static readonly String OPEN_PROPERTY_MAIL_ADDRESS = "MailAdrs";
        public static readonly String OPEN_PROPERTY_PHONE_NO = "PhoneNo";
        public static readonly String OPEN_PROPERTY_ERROR_REPLY = "ErrorReply";
        public static readonly String OPEN_PROPERTY_SETTING = "Setting";

        // レジストリ
        public static readonly String REG_MG_MDEMCOMMAND1 = "ModemCommand1";
        public static readonly String REG_MG_MDEMCOMMAND2 = "ModemCommand2";
        public static readonly String REG_MG_CLOSE_WAIT_TIME = "CloseWaitTime";
        public readonly static UInt32 DEFAULT_CLOSE_WAIT_TIME = 10;
        public static readonly String REG_MG_BAUD_RATE = "BaudRate";
        public readonly static UInt32 DEFAULT_BAUD_RATE = 9600;
        public static readonly String REG_MG_BYTE_SIZE = "ByteSize";
        public readonly static UInt32 DEFAULT_BYTE_SIZE = 8;
        public static readonly String REG_MG_STOP_BITS = "StopBits";
        public readonly static UInt32 DEFAULT_STOP_BITS = 0;
        public static readonly String REG_MG_PARITY_FLAG = "ParityFlag";
        public readonly static bool DEFAULT_PARITY_FLAG = false;
        public static readonly String REG_MG_PARITY_TYPE = "ParityType";
        public readonly static UInt32 DEFAULT_PARITY_TYPE = 0;
        public static readonly String REG_MG_DTRDSR = "DtrDsr";
        public readonly static bool DEFAULT_DTRDSR = false;
        public static readonly String REG_MG_RTSCTS = "RtsCts";
        public readonly static bool DEFAULT_RTSCTS = true;
        public static readonly String REG_MG_XONXOFF = "XonXoff";
        public readonly static bool DEFAULT_XONXOFF = true;
        /// <summary>
        /// Registry lookups use this exact text, spelling included, so changing it would stop
        /// matching the stored value name.
        /// </summary>
        public static readonly String REG_MG_ALIVE_LEVEL = "AliveLelel";
        public readonly static UInt32 DEFAULT_ALIVE_LEVEL = 3;
        public static readonly String REG_MG_HTTPD1URL = "HTTPD1URL";
        public static readonly String REG_MG_HTTPD2URL = "HTTPD2URL";
        public static readonly String REG_MG_HTTPS_START = "HTTPS://";
        /// <summary>
        /// REG_MG_SETTING is this path plus \Setting, so the two must change together.
        /// </summary>
        public static readonly String REG_MG = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\BaseSetting\Report\ExpressReport(MG)";
        public static readonly String REG_MG_SETTING = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\BaseSetting\Report\ExpressReport(MG)\Setting";
        /// <summary>
        /// The two destination paths share the ID_LIST parent and differ only in the last key name,
        /// one per language form.
        /// </summary>
        public static readonly String REG_MG_DESTTINATION_JP = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\Destination\ID_LIST\ｴｸｽﾌﾟﾚｽ通報ｻｰﾋﾞｽ(MG)";
        public static readonly String REG_MG_DESTTINATION_US = @"SOFTWARE\CALTETIX\TALBEZOAlertMan\Destination\ID_LIST\ExpressReport(MG)";
        public static readonly String REG_MG_ADDRESS_SET = "AddressSet";
        /// <summary>
        /// The key path ends in WorkDir, and REG_WORDDIR names a value that is also called WorkDir.
        /// </summary>
        public static readonly String REG_NVBASE = @"SOFTWARE\CALTETIX\NVBASE\WorkDir";
        public static readonly String REG_WORDDIR = "WorkDir";
        // ディレクトリ
        public static readonly String DIR_AMWORK = "AMWORK";
        public static readonly String DIR_MG_OPEN_DIR = "EXP";
        // エラーメッセージ
        public static readonly String ERROR_MG_NOT_INSTALL = "Express(MG) is not installed.";
        public static readonly String ERROR_INVALID_PROPERTY_NAME = "Invalid property name.";
        /// <summary>
        /// A fragment that sits between two names. For example, SMTPPort, this text and
        /// ExpressReport(MG) give "SMTPPort is not property of ExpressReport(MG)".
        /// </summary>
        public static readonly String ERROR_NOT_METHOD_PROPERTY = " is not property of ";
        /// <summary>
        /// Begins with a space so it can follow a property name directly.
        /// </summary>
        public static readonly String ERROR_SET_READONLY = " is readonly and cann't be set.";
        /// <summary>
        /// Ends in "than " so a number can be appended; with PROPERTY_ETO_MAX the message ends
        /// "than 100".
        /// </summary>
        public static readonly String ERROR_TOO_LONG = "Length property value cann't be than ";
        public static readonly String ERROR_INVALID_VALUE = "The property value is invalid.";
        public static readonly String ERROR_GET_PROPERTY = "Error occurred in getting property value.";
        public static readonly String ERROR_SET_PROPERTY = "Error occurred in modifing property value.";
        public static readonly String ERROR_NOT_UPLOAD_OPEN_FILE = "Please uplaod the Opening File first.";
        public static readonly String ERROR_INVALID_SERVER_NAME = "Invalid server Name.";
        public static readonly String ERROR_READ_OPEN_FILE = "Error occurred in reading Opening File.";
        public static readonly String ERROR_INVALID_EXPIRE = "Invalid License Key.";
        public static readonly String ERROR_INVALID_OPEN_PROPERTY_VALUE = "The open property value is invalid.";
        public static readonly String ERROR_US_NO_SELLER = "English version has no seller information";
        public static readonly String ERROR_US_NO_PRODUCT_CODE = "Japanese version has no product code information.";
        public static readonly String ERROR_SET_OPEN_PROPERTY = "Error occurred in modifing open property value.";
        public static readonly String ERROR_GET_SELLER = "Error occurred in getting seller information.";
        public static readonly String ERROR_URL_NOT_SET = "HTTPS destination is not set.";
        public static readonly String ERROR_TEST_REPORT = "Error occurred in sending test report.";
        public static readonly String ERROR_OPEN_REPORT = "Error occurred in sending open report.";
        public static readonly String ERROR_STOP_REPORT = "Error occurred in sending stop report.";
        public static readonly String ERROR_NOT_UPLOAD_ADDRESS_FILE = "Please uplaod the address file first.";
        public static readonly String ERROR_ADDRESS_FILE = "Content of address file error, URL1 is not exists.";
        public static readonly String ERROR_URL_TOO_LONG = "Length of URL is longer than ";
        public static readonly String ERROR_URL_INVALID = "Invalid URL address";
        /// <summary>
        /// Ends with a space, leaving room for detail text after it.
        /// </summary>
        public static readonly String ERROR_SAVE_URL_FAILED = "Save http destination failed. ";
        public static readonly String ERROR_NOT_OPEN = "Please read open file for the server first.";
        public static readonly String ERROR_NOT_TEST = "Please send test report first.";
        public static readonly String ERROR_NOT_OPENED = "The server is not opened.";
        public static readonly String ERROR_INNER = "AM inner error.";
        public static readonly String ERROR_INVALIDE_METHOD = "Invalid report method.";
        public static readonly String ERROR_INVALID_PARAMETER = "Invalid parameter.";
        public static readonly String ERROR_PATH_OVER_MAX = "The length of path is over MAX_PATH.";
        public static readonly String ERROR_CREATING_DIR = "Error occurred int creating directory.";
        public static readonly String ERROR_WRITING_FILE = "Error occurred int writing file.";
        public static readonly String ERROR_GETTING_SERIAL_PORT = "Error occurred int getting serial port.";
        /// <summary>
        /// Ends with a colon so a file name can be appended; the removing message below does the
        /// same.
        /// </summary>
        public static readonly String ERROR_REGSTING_RECEIVE_INFO = "Error occurred int registing file:";
        public static readonly String ERROR_REMOVING_RECEIVE_INFO = "Error occurred int removing file:";
    }

    /// <summary>
    /// Describes one property: its name, registry value kind, maximum length, whether it may be
    /// written, whether empty is allowed, and a default value. Only the default and the empty flag
    /// have setters; the other four are fixed at construction.
    /// </summary>
    class ExpMGPropertyInfo
    {
        private String propertyName;
        private Microsoft.Win32.RegistryValueKind regValueKind;
        private int maxLengh;
        private bool emptyable;
        private bool writable;
        /// <summary>
        /// A boxed int 0 for DWord properties and string.Empty for every other kind, unless
        /// setDefValue replaces it. setDefValue takes any object, so the stored type is not checked
        /// against regValueKind.
        /// </summary>
        private Object defValue;


        /// <summary>
        /// maxLengh defaults to 0 and writable to true when omitted, and emptyable always starts
        /// false. For example, new ExpMGPropertyInfo(PROPERTY_SMTP_PORT, RegistryValueKind.DWord)
        /// gives length 0, writable true and default 0.
        /// </summary>
        public ExpMGPropertyInfo(String propertyName, Microsoft.Win32.RegistryValueKind regValueKind, int maxLengh = 0, bool writable = true)
        {
            this.propertyName = propertyName;
            this.regValueKind = regValueKind;
            this.maxLengh = maxLengh;
            this.writable = writable;
            this.emptyable = false;
            // Only DWord gets a numeric default; QWord, Binary, MultiString and the other kinds
            // all start with string.Empty.
            if (regValueKind == Microsoft.Win32.RegistryValueKind.DWord)
            {
                this.defValue = 0;
            }
            else
            {
                this.defValue = string.Empty;
            }
        }

        public String getPropertyName()
        {
            return this.propertyName;
        }

        public Microsoft.Win32.RegistryValueKind getRegValueKind()
        {
            return this.regValueKind;
        }

        public int getMaxLengh()
        {
            return this.maxLengh;
        }

        public bool isWritable()
        {
            return this.writable;
        }

        public bool isEmptyable()
        {
            return this.emptyable;
        }

        /// <summary>
        /// Emptyable can only be turned on after construction, through this setter.
        /// </summary>
        public void setEmptyable(bool emptyable)
        {
            this.emptyable = emptyable;
        }

        public Object getDefValue()
        {
            return this.defValue;
        }

        public void setDefValue(Object defValue)
        {
            this.defValue = defValue;
        }


    }
}
