namespace CALTETIX.TELTELOR.AM.Common
{
    /// <summary>
    ///共通定数クラス
    /// </summary>
    static class CommonConst
    {
        // プロパティ名と最大長
        public const string PROPERTY_SERVER = "Server";
        /// <summary>
        /// Limits are counted without the terminator; the matching struct buffer is one byte longer
        /// (256 to 257).
        /// </summary>
        public const int PROPERTY_SERVER_MAX = 256;
        public const string PROPERTY_ADDRESS = "Address";
        public const int PROPERTY_ADDRESS_MAX = 80;
        public const string PROPERTY_SMTP_PORT = "SMTPPort";
        public const string PROPERTY_SMTP_FLAG = "SMTPAuthFlag";
        public const string PROPERTY_SMTP_AA = "SMTPAA";
        public const int PROPERTY_SMTP_AA_MAX = 255;
        public const string PROPERTY_SMTP_AP = "SMTPAP";
        public const int PROPERTY_SMTP_AP_MAX = 255;
        public const string PROPERTY_SMTP_AUTHMETHOD = "SMTPAuthMethod";
        public const string PROPERTY_MAIL_SUBJECT = "MailSubject";
        public const int PROPERTY_MAIL_SUBJECT_MAX = 512;
        public const string PROPERTY_MAILTO = "MailTo";
        /// <summary>
        /// Total length across all addresses in the setting, not per address.
        /// </summary>
        public const int PROPERTY_MAILTO_TOTAL_MAX = 512;
        public const string PROPERTY_WEBWOOK_URL = "WebhookURL";
        /// <summary>
        /// 2083 is the URL length limit of the targeted browser, as the trailing comment states.
        /// </summary>
        public const int PROPERTY_WEBWOOK_URL_MAX = 2083; //Defines the maximum length of a URL depending on the limitations of the targeted browser
        //.Teams
        public const string PROPERTY_TEAMS_TITLE = "TeamsTitle";
        /// <summary>
        /// Title limit of 50, as the trailing comment states.
        /// </summary>
        public const int PROPERTY_TEAMS_TITLE_MAX = 50; //Defines the maximum limitation of the title field

        public const string PROPERTY_ENABLED = "Enabled";

        /// <summary>
        /// Version text as a string, compared as text rather than parsed as a number.
        /// </summary>
        public const string AM_VER = "4.3";

        /// <summary>
        /// ソース名の最大サイズです。
        /// </summary>
        public const int KEY_SOURCENAME_MAX = 255; // レジストリキー名の最大サイズ

        /// <summary>
        /// IDは8桁です。
        /// </summary>
        public const int KEY_EVENTID_LEN = 8;

        /// <summary>
        /// バックスラッシュの文字列です。
        /// </summary>
        public const string STR_BACKSLASH = "\\";

        /// <summary>
        /// EVENTIDを取り出す際に区切りとして','を使用しています。
        /// </summary>
        public const string STR_COMMA = ",";

        /// <summary>
        /// SMTP Port number
        /// </summary>
        public const int SMTP_PORT_DEF = 25;

        /// <summary>
        /// A single asterisk is the value meaning all objects.
        /// </summary>
        public const string OBJECT_ALL = "*";

    }
}
