/*
 * Defines value types whose field order, widths and MarshalAs sizes reproduce a native layout, so
 * the marshaler can copy each one to or from unmanaged memory as a single block.
 * EXPMG_SETTING_DATA carries mail, SMTP/POP, dial-up, serial-line, proxy and S/MIME settings
 * together with a TestStatus value. INFOSTATE carries two handles, two window message numbers and
 * an error text buffer for the send test. Each ByValArray field is an inline fixed-length byte
 * buffer, so changing any SizeConst shifts the offset of every field after it.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// 拡張メール設定情報
/// </summary>
public struct EXPMG_SETTING_DATA
{
    // 拡張メール設定情報の設定
    public uint FilteringMethod;      //フィルタリング方法
    public uint SuppressTime;         //抑止時間
    /// <summary>
    /// When marshaling to native memory, every ByValArray array must hold at least SizeConst
    /// elements, or the marshaler throws ArgumentException.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 101)]
    public byte[] szETo;              //宛先のアドレス(ToOrReplyTo)
    /// <summary>
    /// 513 bytes is CommonConst.PROPERTY_MAIL_SUBJECT_MAX (512) plus one, which leaves room for a
    /// terminating zero byte after a maximum-length subject.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 513)]
    public byte[] szSubject;          //Subject
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 101)]
    public byte[] szERepto;           //配信確認先
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 101)]
    public byte[] szErrorsTo;         //エラー配信先

    // メール設定情報の設定
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
    public byte[] Server;             //サーバー
    /// <summary>
    /// 81 bytes is PROPERTY_ADDRESS_MAX (80) plus one, just as Server's 257 above is
    /// PROPERTY_SERVER_MAX (256) plus one.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 81)]
    public byte[] Address;            //送信元アドレス(From)
    /// <summary>
    /// Under the default sequential layout a uint is aligned to 4 bytes. The preceding fields end
    /// at offset 1162 (8 + 101 + 513 + 101 + 101 + 257 + 81), so two padding bytes are inserted and
    /// dwSMTPPort starts at 1164.
    /// </summary>
    public uint dwSMTPPort;           //SMTPポート
    public uint dwMailOption;
    public uint POPFlag;              //POP認証するかしないか
    /// <summary>
    /// A single byte; the byte buffers that follow need no alignment, so szPOPServer starts
    /// immediately after it.
    /// </summary>
    public byte MDMode;               //1:MD5をサポートする 0:サポートしない
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 514)]
    public byte[] szPOPServer;        //POPサーバー
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
    public byte[] szPOPUsr;           //POPメールアカウント
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
    public byte[] szPOPPwd;           //POPメールパスワード
    public uint dwSMTPFlag;           //SMTP認証 0:なし 1:POP before SMTP 2:SMTP認証
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
    public byte[] szSMTPPUsr;         //SMTP認証用ユーザー名
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
    public byte[] szSMTPPwd;          //SMTP認証用パスワード
    public uint dwSMTPAuthMethod;
    public uint dwEncMode;            //暗号化方式（0:なし、1TLS1.0,2TLS1.1,3TLS1.2）
    public uint dwPOPPort;            //POPポート
    public uint dwPOPTime;            //POPタイムアウト
    public uint RASFlag;              //RAS接続するかしないか
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 514)]
    public byte[] szRASEntry;         //接続先エントリー名
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
    public byte[] szRASUsr;           //ダイヤルアップユーザー名
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
    public byte[] szRASPwd;           //ダイヤルアップパスワード
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public byte[] szRas;              //ストレージ名
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
    public byte[] szPhoneNumber1;     //発信番号1
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
    public byte[] szPhoneNumber2;     //発信番号2
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
    public byte[] szSerialPort;       //使用するシリアルポート
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] szDialMode;         //ダイヤルモード
    public uint dwRedialItvl;         //再試行間隔
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)]
    public byte[] Comment1;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)]
    public byte[] Comment2;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)]
    public byte[] Comment3;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)]
    public byte[] Comment4;
    //リモートアクセス会社指定不要対応
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] szUserSystemCode;
    //送信テスト状態
    public TestStatus dwStatus;
    public uint dwCloseWaitTime;//モデム切断待ち時間

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] szModemCommand1;//モデム初期化文字列(1)
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] szModemCommand2;//モデム初期化文字列(2)

    public uint dwBaudRate;       //通信速度
    public uint dwByteSize;       //データビット
    public uint dwStopBits;       //ストップビット
    /// <summary>
    /// A bool in a marshaled struct defaults to the 4-byte Win32 BOOL, not a 1-byte value.
    /// </summary>
    public bool bParityFlag;      //パリティチェック有効フラグ
    //parityの方法．偶数(EVENPARITY)
    //以外の引数は奇数が設定されていれば問題ない．
    public uint dwParityType;
    //通信オプションダイアログの「データフロー制御」
    public bool bDtrDsr;
    public bool bRtsCts;
    public bool bXonXoff;

    // TELTELOR/AM側に途中で障害が発生した場合の監視レベル
    public uint dwAliveLevel;

    // 送信テスト方法として「ダイアル接続」を行うか,「ダイアル接続」「Remote Access接続」を行うか
    public uint dwDialTestMode;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 513)]
    public byte[] szUrl1;   // Url1
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 513)]
    public byte[] szUrl2;   // Url2

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
    public byte[] szProxy;          // プロキシサーバー
    public uint dwProxyPort;        // プロキシポート
    public uint dwHTTPProxy;        // プロキシポート指定

    //>SMIME対応
    public uint dwSmime;            // SMIME設定 
    //<SMIME対応

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] szProxyUserName;  // プロキシユーザ名
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 49)]
    public byte[] szProxyPassWord;  // プロキシパスワード
    public uint dwHTTPProxyAuth;    // プロキシ認証方式 
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] szIPAddr;         // OBコンポーネントに通知すべきローカルNICのIPアドレス
};

/// <summary>
/// 送信テストステータス情報
/// </summary>
public enum TestStatus
{
    /// <summary>
    /// The enum is backed by int, so dwStatus occupies 4 bytes and the members take 0 through 3 in
    /// declaration order; reordering them changes the numbers exchanged with native code.
    /// </summary>
    NOTIFYREPORT,
    TESTREPORT,
    OPENREPORT,
    STOPREPORT
};


//送信テスト用キャンセル情報
public struct INFOSTATE
{
    /// <summary>
    /// IntPtr is pointer-sized, so this struct's size and MessageErr's offset differ between 32-bit
    /// and 64-bit processes.
    /// </summary>
    public IntPtr hCancel;
    public IntPtr hWnd;
    public uint dwWindowMessage1;
    public uint dwWindowMessage2;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
    public byte[] MessageErr;
}
