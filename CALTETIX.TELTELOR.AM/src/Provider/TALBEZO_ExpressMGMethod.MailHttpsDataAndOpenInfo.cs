/*
 * Converts loosely typed, name-keyed property input into the fixed-size fields of an
 * EXPMG_SETTING_DATA record, for either the mail path ('M') or the HTTP path ('H'), and screens
 * maintenance-report properties before they are sent. Both builders repeat one step pattern: set
 * errorMessage for the property about to be read, look it up by upper-cased name, and reject it if
 * absent or empty. The value is then vetted with checkPropertyValue and copied as Encoding.Default
 * bytes or parsed as UInt32 into the record. Some values come from the registry rather than the
 * input: the mail recipient as a fallback, and both HTTP URLs always. The report-property helpers
 * call initOpenPropTable before reading openInfoPropTable, and integrateOpenInfos merges caller
 * pairs with defaults and numbered option slots into two parallel arrays.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.Management.Instrumentation;
using CALTETIX.TELTELOR.AM.Common;
using System.Collections;
namespace CALTETIX.TELTELOR.AM.Provider
{
    /// <summary>
    /// Expressサービスメソッド情報
    /// </summary>
    public partial class TALBEZO_ExpressMGMethod : TALBEZO_ReportMethod
    {
        /// <summary>
        /// 引数からExpMGの設定値データを編集する
        /// </summary>
        /// <param name="propTable">入力値のプロパティハッシュテーブル</param>
        /// <param name="settingData">ExpMGの設定値データ</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        /// <returns>true：成功　false：失敗</returns>
        private static bool constructMData(Hashtable propTable,
                                    ref EXPMG_SETTING_DATA settingData,
                                    out string errorMessage)
        {
            // Fills settingData for the mail path in a fixed order. The order is recipient,
            // encoding mode and derived subject, server, SMTP port, sender and send option, then
            // the SMTP, POP and RAS groups, whose inner fields are read only when their flag
            // parses to exactly 1. The first failing property ends the call with false, and fields
            // written before that point stay in settingData. Lookups use the upper-cased constant,
            // so input keys must be stored upper-cased unless the Hashtable was built with a
            // case-insensitive comparer.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#constructMData Start...");

            // Marks the record as built by the mail builder. constructHData writes 'H' to the same
            // field, so the builder called last decides the mode.
            settingData.MDMode = Convert.ToByte('M');
            // On a true return errorMessage is not reset, so it keeps the last invalid-value text
            // set below; callers must go by the bool, not by this string.
            errorMessage = Result.ERROR_SUCCESS;
            object tmpValue;
            string strValue;
            //通報先メールアドレス
            tmpValue = propTable[ExpMGConst.PROPERTY_ETO.ToUpper()];
            // Each step sets errorMessage before its checks, so whichever return false fires, the
            // message already names the property being read.
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_ETO + ")";

            //通報先設定が省略された場合
            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                //前回の設定値を使用する
                AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.PROPERTY_ETO, string.Empty, out tmpValue);
            }
            // An empty or absent recipient falls back to the value last stored in the registry
            // under REG_MG_SETTING, and only when both are empty does the call fail. A fallback
            // value still goes through the same checkPropertyValue test as input.
            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            strValue = tmpValue.ToString();
            bool ret = checkPropertyValue(ExpMGConst.PROPERTY_ETO, strValue);
            if (!ret)
            {
                return false;
            }
            // CopyTo writes the encoded bytes from index 0 of the fixed buffer and throws
            // ArgumentException if they are longer than the buffer. Bytes past the copied length
            // keep whatever settingData already held, and nothing in this method catches the
            // exception.
            System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szETo, 0);

            //文章の符号形態(MAIL_ENC_MODE)値を入力(UUEncode or Base64) 
            tmpValue = propTable[ExpMGConst.PROPERTY_MAIL_ENCMODE.ToUpper()];

            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_MAIL_ENCMODE + ")";

            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            strValue = tmpValue.ToString();
            ret = checkPropertyValue(ExpMGConst.PROPERTY_MAIL_ENCMODE, strValue);
            if (!ret)
            {
                return false;
            }
            // Text that passes checkPropertyValue but is not a UInt32 leaves dwEncMode at 0, which
            // the subject step treats as UUEncode.
            UInt32.TryParse(strValue, out settingData.dwEncMode);

            //メールの件名はSetEncModeで設定された値と同じものを設定する
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_ESUBJECT + ")";

            // The subject is never taken from input. dwEncMode 0 picks the UUENCODE subject
            // constant and any other value picks the BASE64 one; for example, input "1" parses to
            // 1 and selects BASE64.
            tmpValue = settingData.dwEncMode == 0 ? ExpMGConst.PROPERTY_ESUBJECT_UUENCODE : ExpMGConst.PROPERTY_ESUBJECT_BASE64;
            strValue = tmpValue.ToString();
            System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szSubject, 0);

            //メールサーバー名(Server)
            tmpValue = propTable[ExpMGConst.PROPERTY_SERVER.ToUpper()];

            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_SERVER + ")";

            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            strValue = tmpValue.ToString();
            ret = checkPropertyValue(ExpMGConst.PROPERTY_SERVER, strValue);
            if (!ret)
            {
                return false;
            }
            System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.Server, 0);

            //SMTP接続ポート番号(SMTP_PORT)
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_SMTP_PORT + ")";
            tmpValue = propTable[ExpMGConst.PROPERTY_SMTP_PORT.ToUpper()];
            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            strValue = tmpValue.ToString();
            ret = checkPropertyValue(ExpMGConst.PROPERTY_SMTP_PORT, strValue);
            if (!ret)
            {
                return false;
            }
            // dwSMTPPort takes whatever UInt32 the text parses to; in this method any range limit
            // comes from checkPropertyValue alone.
            UInt32.TryParse(strValue, out settingData.dwSMTPPort);

            //送信元メールアドレス(Address)
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_ADDRESS + ")";
            tmpValue = propTable[ExpMGConst.PROPERTY_ADDRESS.ToUpper()];
            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            strValue = tmpValue.ToString();
            ret = checkPropertyValue(ExpMGConst.PROPERTY_ADDRESS, strValue);
            if (!ret)
            {
                return false;
            }
            System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.Address, 0);

            //送信オプション
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_OPTION + ")";
            // Unlike the other fields, the send option skips checkPropertyValue and is
            // range-checked here instead. The range is 1 to 3 inclusive: "2" passes, while "0",
            // "4" or "abc" return false with the OPTION message.
            tmpValue = propTable[ExpMGConst.PROPERTY_OPTION.ToUpper()];
            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            ret = UInt32.TryParse(tmpValue.ToString(), out settingData.dwMailOption);
            if (!ret || settingData.dwMailOption < 1 || settingData.dwMailOption > 3)
            {
                return false;
            }

            //SMTP認証
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_SMTP_FLAG + ")";
            tmpValue = propTable[ExpMGConst.PROPERTY_SMTP_FLAG.ToUpper()];
            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            strValue = tmpValue.ToString();
            ret = checkPropertyValue(ExpMGConst.PROPERTY_SMTP_FLAG, strValue);
            if (!ret)
            {
                return false;
            }
            // Only a parsed value of exactly 1 pulls in user, password and auth method. Any other
            // value, such as 0 or 2, skips them and leaves those buffers as they were.
            UInt32.TryParse(strValue, out settingData.dwSMTPFlag);
            //SMTP認証を行う場合
            if (settingData.dwSMTPFlag == 1)
            {
                //認証ユーザー名
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_SMTP_USER + ")";
                // Once SMTP auth is on, all three fields become mandatory, and a single absent one
                // fails the whole call even though the flag itself was valid.
                tmpValue = propTable[ExpMGConst.PROPERTY_SMTP_USER.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_SMTP_USER, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szSMTPPUsr, 0);

                //認証パスワード
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_SMTP_PASSWORD + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_SMTP_PASSWORD.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_SMTP_PASSWORD, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szSMTPPwd, 0);

                //認証方式
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_SMTP_AUTHMETHOD + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_SMTP_AUTHMETHOD.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_SMTP_AUTHMETHOD, strValue);
                if (!ret)
                {
                    return false;
                }
                UInt32.TryParse(strValue, out settingData.dwSMTPAuthMethod);
            }

            //POP認証
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_POP_FLAG + ")";
            tmpValue = propTable[ExpMGConst.PROPERTY_POP_FLAG.ToUpper()];
            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            strValue = tmpValue.ToString();
            ret = checkPropertyValue(ExpMGConst.PROPERTY_POP_FLAG, strValue);
            if (!ret)
            {
                return false;
            }
            // As with SMTP, only POPFlag equal to 1 requires the POP fields. They are read in the
            // order server, port, user, password, interval, and the first failure ends the call.
            UInt32.TryParse(strValue, out settingData.POPFlag);
            //POP認証を行う場合
            if (settingData.POPFlag == 1)
            {
                //ＰＯＰサーバ名
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_POP_SERVER + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_POP_SERVER.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_POP_SERVER, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szPOPServer, 0);

                //ＰＯＰポート番号
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_POP_PORT + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_POP_PORT.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_POP_PORT, strValue);
                if (!ret)
                {
                    return false;
                }
                UInt32.TryParse(strValue, out settingData.dwPOPPort);

                //ＰＯＰユーザー
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_POP_USER + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_POP_USER.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_POP_USER, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szPOPUsr, 0);

                //ＰＯＰパスワード
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_POP_PASSWORD + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_POP_PASSWORD.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_POP_PASSWORD, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szPOPPwd, 0);

                //ＰＯＰ認証後の時間間隔
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_POP_TIME + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_POP_TIME.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_POP_TIME, strValue);
                if (!ret)
                {
                    return false;
                }
                // dwPOPTime is stored as parsed; no unit or range is applied in this method.
                UInt32.TryParse(strValue, out settingData.dwPOPTime);
            }

            //RAS接続
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_RAS_FLAG + ")";
            tmpValue = propTable[ExpMGConst.PROPERTY_RAS_FLAG.ToUpper()];
            if (tmpValue == null || tmpValue.ToString().Length == 0)
            {
                return false;
            }
            strValue = tmpValue.ToString();
            ret = checkPropertyValue(ExpMGConst.PROPERTY_RAS_FLAG, strValue);
            if (!ret)
            {
                return false;
            }
            // RASFlag equal to 1 requires entry name, user and password; any other value skips
            // them and leaves their buffers untouched.
            UInt32.TryParse(strValue, out settingData.RASFlag);
            //RAS接続を行う場合
            if (settingData.RASFlag == 1)
            {
                settingData.RASFlag = 1;
                //接続エントリ名
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_RAS_ENTRY + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_RAS_ENTRY.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_RAS_ENTRY, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szRASEntry, 0);

                //RASユーザー名
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_RAS_USER + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_RAS_USER.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_RAS_USER, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szRASUsr, 0);

                //RASパスワード
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_RAS_PASSWORD + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_RAS_PASSWORD.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_RAS_PASSWORD, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szRASPwd, 0);
            }
            // Reaching this point means every field required by the chosen flags passed. Groups
            // that were switched off keep their previous buffer contents.
            return true;
        }
        /// <summary>
        /// 引数からExpMGの設定値データを編集する
        /// </summary>
        /// <param name="destNo">http送信先番号</param>
        /// <param name="propTable">入力値のプロパティハッシュテーブル</param>
        /// <param name="settingData">ExpMGの設定値データ</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        /// <returns>true：成功　false：失敗</returns>
        private static bool constructHData(UInt32 destNo, Hashtable propTable,
                                    ref EXPMG_SETTING_DATA settingData,
                                    out string errorMessage)
        {
            // Fills the HTTP-path part of settingData: proxy settings come from input, then one or
            // both destination URLs come from the registry. destNo selects the URLs: 0 means both,
            // with URL1 required and URL2 optional; 1 means URL1 only; 2 means URL2 only, and
            // required. Values above 2 return false with ERROR_INVALID_PARAMETER before anything
            // is written.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#constructHData:  destNo = " + destNo);
            if (destNo < 0 || destNo > 2)
            {
                errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                        + "#constructHData:  destNo = " + destNo);
                return false;
            }
            // Written only after destNo passes, so a rejected call leaves the mode byte unchanged.
            settingData.MDMode = Convert.ToByte('H');
            string strValue;
            object tmpValue;
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_PROXY_USE + ")";

            //プロキシ使用の有無
            tmpValue = propTable[ExpMGConst.PROPERTY_PROXY_USE.ToUpper()];
            // An absent proxy flag is treated as empty, so absent, empty and "0" all turn the
            // proxy off without error.
            if (tmpValue == null)
            {
                tmpValue = String.Empty;
            }
            strValue = tmpValue.ToString();
            if (strValue.Equals(String.Empty) || strValue.Equals("0"))
            {
                // With the proxy off, szProxy and dwProxyPort are not written and keep their prior
                // contents.
                settingData.dwHTTPProxy = 0;
            }
            else
            {
                // Any other text turns the proxy on, for example "1" or "yes", and only then are
                // the proxy address and port required.
                settingData.dwHTTPProxy = 1;
                //プロキシサーバー名
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_PROXY_ADDRESS + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_PROXY_ADDRESS.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                bool ret = checkPropertyValue(ExpMGConst.PROPERTY_PROXY_ADDRESS, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szProxy, 0);

                //プロキシサーバーポート
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_PROXY_PORT + ")";
                tmpValue = propTable[ExpMGConst.PROPERTY_PROXY_PORT.ToUpper()];
                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                ret = checkPropertyValue(ExpMGConst.PROPERTY_PROXY_PORT, strValue);
                if (!ret)
                {
                    return false;
                }
                UInt32.TryParse(strValue, out settingData.dwProxyPort);
            }
            if (destNo == 0 || destNo == 1)
            {
                //HTTP送信先URL１番
                errorMessage = ExpMGConst.ERROR_URL_NOT_SET;

                // URL1 never comes from propTable; it is read from the registry, and an empty
                // registry value fails with ERROR_URL_NOT_SET.
                AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.REG_MG_HTTPD1URL, "", out tmpValue);

                if (tmpValue == null || tmpValue.ToString().Length == 0)
                {
                    return false;
                }
                strValue = tmpValue.ToString();
                // The URL is vetted under its registry value name rather than a property constant.
                bool ret = checkPropertyValue(ExpMGConst.REG_MG_HTTPD1URL, strValue);
                if (!ret)
                {
                    return false;
                }
                System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szUrl1, 0);
            }

            if (destNo == 0 || destNo == 2)
            {
                //HTTP送信先URL2番
                errorMessage = ExpMGConst.ERROR_URL_NOT_SET;

                AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.REG_MG_HTTPD2URL, "", out tmpValue);

                // Whether an empty URL2 fails depends on destNo. For 2 it returns false, while for
                // 0 it is skipped and szUrl2 is left as it was. For example, destNo 0 with URL1
                // set and URL2 empty returns true.
                if (destNo == 2)
                {
                    if (tmpValue == null || tmpValue.ToString().Length == 0)
                    {
                        return false;
                    }
                }
                if (tmpValue != null && tmpValue.ToString().Length != 0)
                {
                    strValue = tmpValue.ToString();
                    bool ret = checkPropertyValue(ExpMGConst.REG_MG_HTTPD2URL, strValue);
                    if (!ret)
                    {
                        return false;
                    }
                    System.Text.Encoding.Default.GetBytes(strValue).CopyTo(settingData.szUrl2, 0);
                }
            }
            return true;
        }

        /// <summary>
        /// ExpMG保守情報出力ディレクトリのパスを取得する
        /// </summary>
        /// <param name="openDir">出力パス</param> 
        /// <returns>true:成功,false:失敗</returns>
        private static bool getExpMGOpenDir(out string openDir)
        {
            // Builds the path from the work directory given by AMCommFun.getNvbaseWrokdir plus two
            // fixed subdirectory constants. The trailing backslash lets callers append a file name
            // directly. It does not check that the directory exists and always returns true.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getExpMGOpenDir Start...");

            openDir = AMCommFun.getNvbaseWrokdir() + "\\" + ExpMGConst.DIR_AMWORK + "\\" + ExpMGConst.DIR_MG_OPEN_DIR + "\\";

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getExpMGOpenDir: Express(MG) open directory  = " + openDir);

            return true;
        }

        /// <summary>
        /// 指定のプロパティ名が、保守通報のプロパティかどうかチェックする
        /// </summary>
        /// <param name="propertyName">チェックするプロパティ名</param>
        private static bool isOpenProperty(string propertyName)
        {
            // Decides whether a name belongs to the maintenance-report set. KAISHAKBN matches
            // case-insensitively without consulting the table, and other names are looked up
            // upper-cased in openInfoPropTable. Names absent from the table still count when they
            // start with the OPTCD prefix, so numbered option keys need no table entry of their
            // own.
            if (String.Compare(propertyName, ExpMGConst.OPEN_PROPERTY_KAISHAKBN, true) == 0)
            {
                return true;
            }

            // initOpenPropTable is called before each read of openInfoPropTable, here and in the
            // methods below.
            initOpenPropTable();

            object maxLength = openInfoPropTable[propertyName.ToUpper()];
            if (maxLength == null)
            {
                if (propertyName.ToUpper().StartsWith(ExpMGConst.OPEN_PROPERTY_OPTCD.ToUpper()))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 指定のプロパティ名、値が、保守通報のプロパティかどうかチェックする
        /// </summary>
        /// <param name="propertyName">チェックするプロパティ名</param>
        /// <param name="propertyValue">チェックするプロパティ値</param>
        private static bool checkOpenProperty(string propertyName, string propertyValue)
        {
            // Validates one maintenance-report value. KAISHAKBN is handled first and must equal
            // one of two constants. Every other value is measured as a byte count, except OPTCDN,
            // whose number itself is compared. The limit comes from openInfoPropTable or from a
            // language-dependent option-code limit, and an empty value is allowed only when the
            // name appears in openInfoEmpPropTable.
            int maxLength = 0;
            int byteCount = 0;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#checkOpenProperty: propertyName  = " + propertyName + " propertyValue = " + propertyValue);

            if (propertyValue == null)
            {
                propertyValue = string.Empty;
            }

            // The name match here is exact and case-sensitive, unlike in isOpenProperty, so a
            // differently cased KAISHAKBN falls through to the length checks.
            if (propertyName.Equals(ExpMGConst.OPEN_PROPERTY_KAISHAKBN))
            {
                if (
                   (propertyValue.Equals(ExpMGConst.KAISHAKBN_PERSON)) ||
                   (propertyValue.Equals(ExpMGConst.KAISHAKBN_CORPORATION))
                  )
                {
                    return true;
                }
                return false;
            }

            try
            {
                if (propertyName.Equals(ExpMGConst.OPEN_PROPERTY_OPTCDN))
                {
                    // For OPTCDN the value is a count, so its parsed number stands in for the byte
                    // count. For example, "5" gives 5, while text that is not a number gives 0 and
                    // takes the empty-value path below.
                    Int32.TryParse(propertyValue.ToString(), out byteCount);
                }
                else
                {
                    // Other values are measured in Encoding.Default bytes, the same encoding the
                    // builders use to copy strings into byte buffers. ASCII "abc" counts 3, while
                    // each character the code page stores in two bytes counts 2.
                    byteCount = System.Text.Encoding.Default.GetByteCount(propertyValue);
                }

            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#checkOpenProperty: error occored " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + ex.StackTrace);

                return false;
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#checkOpenProperty: byteCount  = " + byteCount);

            initOpenPropTable();

            object maxLenObj = openInfoPropTable[propertyName.ToUpper()];
            if (maxLenObj == null)
            {
                // Names absent from the table but starting with OPTCD get a limit by language:
                // OPTCDnn_MAX when getLanguage reports JAPAN in any case, otherwise
                // OPTCDnn_MAX_US.
                if (propertyName.ToUpper().StartsWith(ExpMGConst.OPEN_PROPERTY_OPTCD.ToUpper()))
                {
                    maxLenObj = ExpMGConst.OPEN_PROP_OPTCDnn_MAX_US;
                    string language;
                    getLanguage(out language);
                    if (String.Compare(language, "JAPAN", true) == 0)
                    {
                        maxLenObj = ExpMGConst.OPEN_PROP_OPTCDnn_MAX;

                    }
                }
                else
                {
                    // Any other name unknown to the table is accepted with no length check.
                    return true;
                }
            }

            // An empty value swaps the limit for the entry in openInfoEmpPropTable, and a name
            // absent there may not be empty, so it returns false. When the entry exists, a zero
            // byteCount passes the comparison below unless that entry is negative.
            if (byteCount == 0)
            {
                maxLenObj = openInfoEmpPropTable[propertyName.ToUpper()];
                if (maxLenObj == null)
                {
                    return false;
                }
            }
            maxLength = (int)maxLenObj;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#checkOpenProperty: maxLength  = " + maxLength);


            // The limit is inclusive: with maxLength 10, a 10-byte value passes and an 11-byte
            // value fails.
            if (byteCount > maxLength)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// keyとvalueの統合ユーティリティ
        /// </summary>
        private static bool integrateOpenInfos(string[] keys, string[] values,
                         out string[] propertyNames, out string[] propertyValues)
        {
            // Merges parallel keys and values into one ordered list of report properties.
            // Recognised keys come first in caller order, then every recognised key the caller
            // left out with a default value, then option-code slots 1 up to the OPTCDN count.
            // values must be at least as long as keys, because a shorter array throws inside the
            // loop and the method returns false.
            LinkedList<string> nameList = new LinkedList<string>();
            LinkedList<string> valueList = new LinkedList<string>();

            Hashtable hashOpenInfo;
            // Option entries are held by slot position, so option keys given out of order still
            // come out in slot order. OPEN_PROP_OPTCDN_MAX bounds both the slot numbers and the
            // OPTCDN count.
            string[] opNames = new string[ExpMGConst.OPEN_PROP_OPTCDN_MAX];
            string[] opValues = new string[ExpMGConst.OPEN_PROP_OPTCDN_MAX];
            int opNameCnt = 0;

            // Empty arrays are assigned first, so every false return still leaves non-null
            // outputs.
            propertyNames = new string[0];
            propertyValues = new string[0];

            initOpenPropTable();
            try
            {
                hashOpenInfo = new Hashtable(openInfoPropTable);
                // hashOpenInfo is a working copy that doubles as the set of keys not yet seen.
                // KAISHAKBN is added with 99 only as a non-null marker, and the OPTCD entry is
                // removed so that prefixed option keys reach the slot branch below. Add throws if
                // the table already holds KAISHAKBN, and the catch turns that into false.
                hashOpenInfo.Add(ExpMGConst.OPEN_PROPERTY_KAISHAKBN.ToUpper(), 99);
                hashOpenInfo.Remove(ExpMGConst.OPEN_PROPERTY_OPTCD.ToUpper());

                for (int i = 0; i < keys.Length; i++)
                {
                    // Matching ignores case, but the caller's spelling is kept in the output.
                    // Removing the key after use leaves a repeated key unmatched, so the first
                    // occurrence wins and later ones are dropped unless they start with the OPTCD
                    // prefix.
                    if (hashOpenInfo[keys[i].ToUpper()] != null)
                    {
                        nameList.AddLast(keys[i]);
                        valueList.AddLast(values[i]);
                        hashOpenInfo.Remove(keys[i].ToUpper());

                        // The OPTCDN value sets how many option slots are emitted at the end, and
                        // unparseable text gives 0 slots.
                        if (String.Compare(ExpMGConst.OPEN_PROPERTY_OPTCDN, keys[i], true) == 0)
                        {
                            bool res = Int32.TryParse(values[i], out opNameCnt);
                            if ( res == false )
                            {
                                opNameCnt = 0;
                            }
                        }
                        continue;
                    }

                    // This prefix test is case-sensitive, unlike the recognised-key test above.
                    if (keys[i].StartsWith(ExpMGConst.OPEN_PROPERTY_OPTCD))
                    {
                        int index = getOptionItemIndex(keys[i]);
                        // Only positive indexes are stored, in slot index - 1, and a repeated
                        // index overwrites the earlier entry. An index above OPEN_PROP_OPTCDN_MAX
                        // throws IndexOutOfRangeException, which the catch turns into false.
                        if (index > 0)
                        {
                            opNames[index - 1] = keys[i];
                            string optionName;
                            getOptionNameByCode(values[i], out optionName);
                            opValues[index - 1] = values[i];
                            // When the code has a known name, the value becomes code, space, name;
                            // for example, code "A1" with name "Foo" gives "A1 Foo". Otherwise the
                            // bare code is kept.
                            if (optionName.Length != 0)
                            {
                                opValues[index - 1] = values[i] + " " + optionName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#integrateOpenInfos: error occored " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + ex.StackTrace);

                return false;
            }

            // Keys still left in hashOpenInfo were not supplied by the caller. Each is added in
            // upper case, in the Hashtable's enumeration order, which is not defined, with "0" for
            // OPTCDN, "99" for KAISHAKBN and an empty string for the rest.
            foreach(string key in hashOpenInfo.Keys)
            {
                nameList.AddLast(key);
                if (String.Compare(ExpMGConst.OPEN_PROPERTY_OPTCDN, key, true) == 0)
                {
                    valueList.AddLast("0");
                }
                else if (String.Compare(ExpMGConst.OPEN_PROPERTY_KAISHAKBN, key, true) == 0)
                {
                    valueList.AddLast("99");
                }
                else
                {
                    valueList.AddLast("");
                }
            }

            // Slots up to the parsed count are emitted in index order. Slots that were never
            // filled add null entries. A count above OPEN_PROP_OPTCDN_MAX makes the method return
            // false.
            if (opNameCnt > opNames.Length)
            {
                return false;
            }
            // A negative OPTCDN count emits no option slots.
            for (int i = 0; i < opNameCnt; i++)
            {
                nameList.AddLast(opNames[i]);
                valueList.AddLast(opValues[i]);
            }

            // Both arrays have the same length and pair names with values by index.
            propertyNames = nameList.ToArray();
            propertyValues = valueList.ToArray();
            return true;
        }
    }
}
