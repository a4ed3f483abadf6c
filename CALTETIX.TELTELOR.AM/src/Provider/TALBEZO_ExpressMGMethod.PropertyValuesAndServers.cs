/*
 * Converts, validates and stores the properties of the ExpressMG settings, and reads status values
 * for monitored servers. Incoming values pass through checkPropertyValue, which applies fixed
 * value sets, numeric ranges or byte-length limits. savePropertyValueToReg then writes them under
 * REG_MG_SETTING, and parsePropObjVal turns stored or incoming objects into the string form used
 * for the registry. User name and password pairs share one byte array. encodeUserPassword and
 * decodeUserPassword convert between that array and the pair with the same repeating per-byte
 * rotation, so each must stay the exact inverse of the other. The remaining helpers look up a
 * TALBEZO_ExpMGMonServer by name, reset or fill entries in ini files of open information, and read
 * the install language.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Management.Instrumentation;
using System.IO;
using System.Configuration.Install;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Provider
{
    /// <summary>
    /// ExpressMGメソッド提供するクラス
    /// </summary>
    public partial class TALBEZO_ExpressMGMethod : TALBEZO_ReportMethod
    {
        /// <summary>
        /// Expressで識別的なプロパティ名をレジストリで保存するプロパティ名に変換
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        /// <param name="propDefValue">デフォルト値</param>
        /// <param name="propertyValue">StrongTypeで扱う値</param>
        /// <param name="strPropertyValue">レジストリ保存用に変換した値</param>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private bool parsePropObjVal (string propertyName, Object propDefValue, Object propertyValue, out string strPropertyValue)
        {
            // parsePropObjVal dispatches on the property name, compared ignoring case. It returns
            // false only when measuring or truncating the byte length throws. For user and
            // password properties it returns the result of decodeUserPassword, and otherwise true.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_API_T1_IN,
                typeof(TALBEZO_ExpressMGMethod).ToString() + "#parseConvPropObjVal propertyName = " + propertyName + " object value = " + propertyValue);

            // A null or empty value, or one equal to the default ignoring case, yields the
            // default's string form without further conversion. propDefValue must therefore not be
            // null, or ToString throws here.
            if (propertyValue == null || propertyValue.Equals(string.Empty) || string.Compare(propertyValue.ToString(), propDefValue.ToString(), true) == 0)
            {
                strPropertyValue = propDefValue.ToString();
                return true;
            }
            // Either URL flag is stored as "1" whatever non-default value arrives.
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_URL1_FLAG, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_URL2_FLAG, true) == 0)
            {
                strPropertyValue = "1";
                return true;
            }
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_OPTION, true) == 0)
            {

                UInt32 optionValue;
                // The option is a bit field and only bit 0 matters. Text that is not an unsigned
                // 32-bit number, such as "-1" or "abc", falls back to the default string.
                bool ret = UInt32.TryParse (propertyValue.ToString(), out optionValue);
                if (ret == false)
                {
                    strPropertyValue = propDefValue.ToString();
                }
                else
                {
                    // For example, 5 (binary 101) gives "3" and 4 (binary 100) gives "2". These
                    // are the same two strings that checkPropertyValue accepts for this property.
                    strPropertyValue = ((optionValue & 0x00000001) != 0) ? "3" : "2";  
                }
                return true;
            }
            bool bRet;
            string strUserName;
            string strPassword;

            if (string.Compare(propertyName, ExpMGConst.PROPERTY_SMTP_USER, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_POP_USER, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_RAS_USER, true) == 0)
            {
                // User name properties arrive as one encoded byte array that holds both name and
                // password. Only the name half is kept, and the decoded password is dropped.
                bRet = decodeUserPassword(propertyValue, out strPropertyValue, out strPassword);
            }
            else
                if (string.Compare(propertyName, ExpMGConst.PROPERTY_SMTP_PASSWORD, true) == 0 ||
                    string.Compare(propertyName, ExpMGConst.PROPERTY_POP_PASSWORD, true) == 0 ||
                    string.Compare(propertyName, ExpMGConst.PROPERTY_RAS_PASSWORD, true) == 0)
                {

                    // For password properties the opposite half is kept: the decoded name is
                    // dropped and the password becomes the output.
                    bRet = decodeUserPassword(propertyValue, out strUserName, out strPropertyValue);
                }
                else
                {
                    bRet = true;

                    // Every other property is stored as its ToString form. It is cut only when
                    // getPropertyMax returns a nonzero byte limit for the name.
                    strPropertyValue = propertyValue.ToString();

                    // 最大値が無いと処理しない
                    int maxLength = getPropertyMax(propertyName);
                    if ( maxLength != 0)
                    {
                        // Expressの最大値より長さが長い場合にはExpressの最大値にあわせる。
                        try
                        {
                            // Length is counted in Encoding.Default bytes, not characters, so a
                            // character that takes several bytes counts for more than one. With a
                            // limit of 4, the single-byte text "abcdef" becomes "abcd".
                            int strLen = Encoding.Default.GetByteCount(strPropertyValue);
                            if (maxLength < strLen)
                            {
                                Byte[] bytes = Encoding.Default.GetBytes(strPropertyValue);
                                strPropertyValue = Encoding.Default.GetString(bytes, 0, maxLength);
                            }
                        }
                        catch (Exception ex)
                        { 
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#parseConvPropObjVal: error occored " + ex.Message);
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + ex.StackTrace);
                            return false;
                        }
                    }
                }
            // Password values are masked with asterisks in this debug line. User name values are
            // logged as decoded.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#parseConvPropObjVal string value = " + (isPasswordProperty(propertyName) ? "********" : strPropertyValue));
            return bRet;
        }

        /// <summary>
        /// パスワードのプロパティであるかどうか
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        /// <returns>true:パスワードのプロパティ</returns>
        /// <returns>false:それ以外</returns>
        private static bool isPasswordProperty(string propertyName)
        {
            // Matches only the three password property names for SMTP, POP and RAS, ignoring case.
            // Callers use it to keep password values out of log lines.
            return string.Compare(propertyName, ExpMGConst.PROPERTY_SMTP_PASSWORD, true) == 0 ||
                   string.Compare(propertyName, ExpMGConst.PROPERTY_POP_PASSWORD, true) == 0 ||
                   string.Compare(propertyName, ExpMGConst.PROPERTY_RAS_PASSWORD, true) == 0;
        }

        /// <summary>
        /// 暗号化したユーザ名とパスワードを格納した値からユーザ名とパスワードを導出
        /// </summary>
        /// <param name="enUserPassword">暗号化したユーザ名とパスワードを格納した値</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="password">パスワード</param>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private static bool decodeUserPassword(Object enUserPassword, out string userName, out string password)
        {
            // decodeUserPassword reverses encodeUserPassword. It first undoes the per-byte
            // transform and then splits the buffer, laid out as [name length][name bytes][password
            // length][password bytes].
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#decodeUserPassword start...");

            userName = string.Empty;
            password = string.Empty;

            // Null or empty input is not an error: both outputs stay empty and true is returned.
            // This lets savePropertyValueToReg treat an empty stored value as an empty pair and
            // still save one half.
            if (enUserPassword == null || enUserPassword.Equals(string.Empty))
            {
                return true;
            }

            byte[] bufByte;
            byte[] buf;
            try
            {
                // The value must be a byte array. Any other type makes the cast throw, and the
                // method reports false.
                buf = (Byte[])enUserPassword;
            }
            catch (System.Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#decodeUserPassword: error occored " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + ex.StackTrace);
                return false;
            }
            int bytLen = buf.Length;

            // A zero-length array is treated like empty input and returns two empty strings.
            if (bytLen == 0)
            {
                return true;
            }
            
            bufByte = new Byte[bytLen];

            UInt32 ul;
            int i;
            // The shift counter runs 1, 2, …, 7 and then wraps back to 1; it is never 0 or 8. Byte
            // i therefore uses shift (i mod 7) + 1, the same sequence encodeUserPassword uses.
            int rlShiftCnt = 0;

            for (i = 0; i < bytLen; i++ )
            {
                if (++rlShiftCnt >= 8)
                {
                    rlShiftCnt = 1;
                }
                // Shifting left by 8 minus the shift and OR-ing the low and high bytes rotates the
                // byte right by the shift. The XOR with 0xFF then inverts it, which undoes the
                // encoder's rotate-left-then-invert. For the first byte (shift 1), an encoded 0xFD
                // becomes 0xFE after rotation and 0x01 after inversion.
                ul = (UInt32)((buf[i] & 0x00ff) << (8 - rlShiftCnt));
                bufByte[i] = (Byte)( ((ul & (UInt32)0x00ff) | ((ul >> 8) & (UInt32)0x00ff)) ^ (UInt32)0x00ff );
            }
            try
            {
                // Both lengths come from the decoded bytes themselves. A length that runs past the
                // buffer makes the indexing or GetString throw, which is reported as false. In
                // that case userName may already hold the decoded name.
                int userNameLen = bufByte[0];
                int passwordLen = bufByte[userNameLen + 1];
                userName = Encoding.Default.GetString(bufByte, 1, userNameLen);
                password = Encoding.Default.GetString(bufByte, userNameLen + 2, passwordLen);
            }
            catch (System.Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#decodeUserPassword: error occored " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + ex.StackTrace);
                return false;
            }

            // Only the user name is logged here; the password never is.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#decodeUserPassword userName = " + userName);

            return true;
        }


        /// <summary>
        /// Expressの設定値であるかどうか
        /// </summary>
        /// <param name="propertyName">設定値</param>
        /// <returns>true:Expressの設定値</returns>
        /// <returns>false:Expressの設定値</returns>
        private bool isExpMGWritablProp (string propertyName)
        {
            // isExpMGWritablProp looks up the upper-cased name in propertyTable and returns that
            // entry's writable flag. A null name, or a name absent from the table, gives false.
            // Lookups are case-insensitive only as long as the table keys are upper-case.
            object propertyValueObj = null;
            ExpMGPropertyInfo propertyInfo;
            bool isWritable = false;

            // プロパティ名チェック

            if (propertyName != null)
            {
                propertyValueObj = propertyTable[propertyName.ToUpper()];
                if (propertyValueObj != null)
                {
                    propertyInfo = (ExpMGPropertyInfo)propertyValueObj;
                    isWritable = propertyInfo.isWritable();
                }
            }
            return isWritable;
        }

        /// <summary>
        /// 設定値のエラーチェック
        /// </summary>
        /// <param name="propertyName">チェックする設定値</param>
        /// <param name="propertyValue">設定値</param>
        /// <returns>true:設定値</returns>
        /// <returns>false:設定値</returns>
        /// <remarks>
        /// 全てのエラーチェックを行わず、更新の単位xmlファイルの設定単位と画面項目の単位に作り込み範囲を絞っている。
        /// ｘｍｌを再解析するとエラーチェックが全てできる
        /// </remarks>
        private static bool checkPropertyValue(string propertyName, string propertyValue)
        {
            // Expressの設定値の長さ
            int valueLength = 0;
            object propertyValueObj = null;

            // 設定値作り込み用情報
            ExpMGPropertyInfo propertyInfo;
            int maxLength = 0;
            bool bEmpty = false;

            // checkPropertyValue validates a value before it is saved. Properties with fixed value
            // sets or numeric ranges are checked by name (ignoring case) and return at once. All
            // other properties fall through to the byte-length and emptiness rules from
            // propertyTable.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_API_T1_IN, 
                typeof(TALBEZO_ExpressMGMethod).ToString() + "#checkPropertyValue: propertyName = " + propertyName + " propertyValue = " + (isPasswordProperty(propertyName) ? "********" : propertyValue));

            // A null value is treated as empty, so the comparisons below don't throw and the
            // emptiness rule at the end can apply.
            if (propertyValue == null)
            {
                propertyValue = string.Empty;
            }

            // 拡張運用形態
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_MDMODE, true) == 0)
            {
                // The operating mode accepts only M, D or H, in either case.
                if (string.Compare(propertyValue, "M", true) != 0 &&
                    string.Compare(propertyValue, "D", true) != 0 &&
                    string.Compare(propertyValue, "H", true) != 0)
                {
                    return false;
                }
                return true;
            }

            // フィルタリング設定, 暗号化文法を使用する
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_FILTERING, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_MAIL_ENCMODE, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_SMTP_FLAG, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_POP_FLAG, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_PROXY_USE, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_RAS_FLAG, true) == 0)
            {
                // These on/off flags must be exactly "0" or "1"; values such as " 1", "01" or
                // "true" fail.
                if (!propertyValue.Equals("0") && !propertyValue.Equals("1"))
                {
                    return false;
                }
                return true;
            }

            // 抑制時間は1,440以下であること
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_SUPPRESS_TIME, true) == 0)
            {
                UInt32 suppressTime;
                // The suppression time must parse as an unsigned 32-bit integer from 0 to 1440
                // inclusive. "1440" passes, while "1441" and "-5" fail.
                bool ret = UInt32.TryParse(propertyValue, out suppressTime);
                if (ret == false)
                {
                    return false;
                }
                if (suppressTime > 1440)
                {
                    return false;
                }
                return true;
            }

            // SMTP認証方式は下位3ビットのいずれかが立っていること
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_SMTP_AUTHMETHOD, true) == 0)
            {
                UInt32 authmethod;
                bool ret = UInt32.TryParse(propertyValue, out authmethod);
                if (ret == false)
                {
                    return false;
                }
                // At least one of the low three bits must be set, and higher bits may be set with
                // them. For example, 9 (binary 1001) passes through bit 0, while 8 (binary 1000)
                // fails.
                if ( ( (authmethod & 0x00000001) == 0 ) &&
                     ( (authmethod & 0x00000002) == 0 ) && 
                     ( (authmethod & 0x00000004) == 0 ) )
                {
                    return false;
                }
                return true;
            }
            // SMTPポート, POPポート、プロクシポート
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_SMTP_PORT, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_POP_PORT, true) == 0 ||
                string.Compare(propertyName, ExpMGConst.PROPERTY_PROXY_PORT, true) == 0)
            {
                UInt32 port;
                bool ret = UInt32.TryParse(propertyValue, out port);
                if (ret == false)
                {
                    return false;
                }
                // SMTP, POP and proxy ports must lie in 1 to 65535, so 0 and 65536 fail.
                if ((port < 1) || (port > 65535))
                {
                    return false;
                }
                return true;
            }
            // ポーリング間隔
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_POP_TIME, true) == 0)
            {
                UInt32 time;
                bool ret = UInt32.TryParse(propertyValue, out time);
                if (ret == false)
                {
                    return false;
                }
                // The polling interval must lie in 0 to 60 inclusive, so zero is accepted.
                if (time > 60)
                {
                    return false;
                }
                return true;
            }
            // 送信済みアイテム
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_OPTION, true) == 0)
            {
                // The option must be exactly "2" or "3", the two strings parsePropObjVal produces
                // from the option bit field.
                if (!propertyValue.Equals("2") &&
                    !propertyValue.Equals("3"))
                {
                    return false;
                }
                return true;
            }
            // ダイアルアップ再試行ダイアル間隔
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_REDIAL_INTERVAL, true) == 0)
            {
                UInt32 time;
                bool ret = UInt32.TryParse(propertyValue, out time);
                if (ret == false)
                {
                    return false;
                }
                // The redial interval must lie in 60 to 999 inclusive, so "59" and "1000" fail.
                if ((time < 60) || (time > 999))
                {
                    return false;
                }
                return true;
            }
            // ダイアルアップ モード
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_DIALUP_MODE, true) == 0)
            {
                // This comparison is case-sensitive, unlike the mode and RAS checks: "t" and "p"
                // fail.
                if (!propertyValue.Equals("T") &&
                    !propertyValue.Equals("P"))
                {
                    return false;
                }
                return true;
            }
            // ダイラルアップ設定・RAS 使用する
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_RAS, true) == 0)
            {
                // RAS use accepts ON or OFF in any case.
                if (string.Compare(propertyValue, "ON", true) != 0 &&
                    string.Compare(propertyValue, "OFF", true) != 0)
                {
                    return false;
                }
                return true;
            }

            // ハッシュテーブル
            // テーブル初期化
            initPropTable();

            // The propertyTable lookup is initialized just above. Length is measured in
            // Encoding.Default bytes, the same unit parsePropObjVal truncates by, so this limit
            // and that truncation agree.
            try
            {
                valueLength = Encoding.Default.GetByteCount(propertyValue);
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#checkPropertyValue: error occored " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + ex.StackTrace);
                return false;
            }
            // A name missing from the table leaves maxLength at 0 and bEmpty false. Such a value
            // fails when empty and passes at any length otherwise.
            propertyValueObj = propertyTable[propertyName.ToUpper()];
            if (propertyValueObj != null)
            {
                propertyInfo = (ExpMGPropertyInfo)propertyValueObj;
                maxLength = propertyInfo.getMaxLengh();
                bEmpty = propertyInfo.isEmptyable();
            }

            // The emptiness check comes before the zero-limit shortcut, so a property that may not
            // be empty rejects "" even when it has no length limit.
            if (valueLength == 0 && !bEmpty)
            {
                return false;
            }
            if (maxLength == 0)
            {
                return true;
            }
            // For example, with a limit of 8, a 9-byte value fails and an 8-byte value passes.
            if (valueLength > maxLength)
            {
                return false;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#checkPropertyValue End");

            return true;
        }

        /// <summary>
        /// Expressプロパティをレジストリに保存
        /// </summary>
        /// <param name="propertyName">Expressプロパティ名</param>
        /// <param name="propertyValue">Expressプロパティ値</param>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private bool savePropertyValueToReg(string propertyName, string propertyValue)
        {
            // savePropertyValueToReg writes one property under REG_MG_SETTING. It uses the name
            // mapped by getRealPropertyName and the value kind from getPropertyKind. The mode and
            // the user/password properties need a read of the stored value first, and the mail
            // encoding mode writes a second entry afterwards.
            string realPropName;
            object convPropObj;
            object existPropObj;
            string strPropExistPropObj;
            string userName;
            string password;
            byte[] enUserPassword;


            string strProxy;
            // setSMIME2Zero and setProxyAuthFlag2Zero run on every save, whatever the property.
            // The out string they fill is not used here.
            setSMIME2Zero(out strProxy);
            setProxyAuthFlag2Zero(out strProxy);

            getRealPropertyName ( propertyName, out realPropName);

            // The stored object is the string as given, unless the user/password branch replaces
            // it with an encoded byte array.
            convPropObj = propertyValue;

            // HTTPとの間で拡張運用形態を切り替えるときは、すべてのサーバを未監視状態にする
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_MDMODE, true) == 0)
            {
                bool bRet;
                // The current mode is read with "M" as its default. Writing the same mode again
                // (ignoring case) returns true without touching the registry or the servers.
                bRet = AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING, propertyName, "M", out existPropObj);
                strPropExistPropObj = existPropObj.ToString();
                if ( string.Compare (strPropExistPropObj, propertyValue, true) == 0)
                {
                    return true;
                }

                // For example, stored "D" and new "H" resets the servers and then writes, while
                // stored "M" and new "D" only writes.
                if ( (string.Compare (strPropExistPropObj, "H", true) == 0) || 
                     (string.Compare (propertyValue, "H", true) == 0) )
                {
                    // Moving into or out of H marks every server unmonitored through the ini file
                    // of open information. The result is ignored, so a missing file does not stop
                    // the save.
                    setAllServerUnOpen();
                }
            }
            // SMTP認証のユーザ名、POP認証のユーザ名、RAS接続情報
            else if (string.Compare(realPropName, ExpMGConst.PROPERTY_SMTP_USER, true) == 0 ||
                     string.Compare(realPropName, ExpMGConst.PROPERTY_POP_USER, true) == 0 ||
                     string.Compare(realPropName, ExpMGConst.PROPERTY_RAS_INFO, true) == 0)
            {
                {
                    // 保存済みのユーザ名とパスワードを取得する
                    bool bRet;
                    // The SMTP user, POP user and RAS info names each hold one encoded
                    // name/password pair. The stored pair is read (empty by default) and decoded,
                    // so the half not being changed survives the write.
                    bRet = AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING, realPropName, "", out existPropObj);
                    if (!bRet)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#savePropertyValueToReg: get property of " + realPropName + " from registry failed.");
                        return false;
                    }
                    bRet = decodeUserPassword(existPropObj, out userName, out password);
                    if (!bRet)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#savePropertyValueToReg decode failed.");
                        return false;
                    }
                    // 今回保存する値を連結する
                    if (string.Compare(propertyName, ExpMGConst.PROPERTY_SMTP_USER, true) == 0 ||
                        string.Compare(propertyName, ExpMGConst.PROPERTY_POP_USER, true) == 0 ||
                        string.Compare(propertyName, ExpMGConst.PROPERTY_RAS_USER, true) == 0)
                    {
                        // A user name property replaces the name and keeps the stored password.
                        // Any other property mapped to these names is treated as the password and
                        // keeps the stored name. For example, stored ("usr","p1") with a new
                        // password "p2" becomes encode("usr","p2").
                        bRet = encodeUserPassword(propertyValue, password, out enUserPassword);
                    }
                    else
                    {
                        bRet = encodeUserPassword(userName, propertyValue, out enUserPassword);
                    }
                    if (!bRet)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#savePropertyValueToReg encode failed.");
                        return false;
                    }
                    convPropObj = enUserPassword;
                }
            }

            RegistryValueKind propKind;
            // The kind is chosen from the original property name, while the write uses the mapped
            // name.
            getPropertyKind(propertyName, out propKind);
            bool bn;
            
            // レジストリ書き込み
            bn = AMCommFun.setRegData(ExpMGConst.REG_MG_SETTING, realPropName,
                                               convPropObj, propKind);
            // If this write fails, the method returns false before the encoding-mode side entry
            // below is written.
            if (!bn)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#savePropertyValueToReg write registry failed.");
                return false;
            }

            // メールで転送するファイルのエンコード方式をレジストリに保存する
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_MAIL_ENCMODE, true) == 0)
            {
                // The mail encoding mode also sets ESUBJECT: "1" selects the Base64 constant and
                // any other value selects UUENCODE. The result of this second write is not
                // checked, so true is returned even if it fails.
                string strPropFlag = ExpMGConst.PROPERTY_ESUBJECT_UUENCODE;
                if (propertyValue.Equals("1"))
                {
                    strPropFlag = ExpMGConst.PROPERTY_ESUBJECT_BASE64;
                }
                AMCommFun.setRegData(ExpMGConst.REG_MG_SETTING,
                                                     ExpMGConst.PROPERTY_ESUBJECT,
                                                     strPropFlag, RegistryValueKind.String);
            }
            return true;
        }

        /// <summary>
        /// 拡張運用形態の切り替えをした場合にすべてのExpressMGサーバを未監視状態にする。
        /// </summary>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private bool setAllServerUnOpen()
        {
            // setAllServerUnOpen sets SETTING_ENTRY to "0" in every section of the open
            // information file, where each section name is a user system code. It returns false
            // when the file is absent or its section list can't be read.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#setAllServerUnOpen Start...");

            string szExpMGOpenDir;
            string szExpMGOpenInfoFile;

            getExpMGOpenDir(out szExpMGOpenDir);
            // The path is joined by plain concatenation, so the directory from getExpMGOpenDir
            // must already end with a separator.
            szExpMGOpenInfoFile = szExpMGOpenDir + ExpMGConst.OPEN_INFO_FILE_NAME;
            
            if (!File.Exists(szExpMGOpenInfoFile))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString () + "#setAllServerUnOpen: " 
                    + szExpMGOpenInfoFile + " not exist.");
                return false;
            }
            IniFileAccessor ini = new IniFileAccessor(szExpMGOpenInfoFile);

            string[] userSystemCodes;

            uint retValue = ini.getSectionNames(out userSystemCodes);
            if (retValue == Result.SC_NG)
            {
                return false;
            }
            // setValue results are ignored, so a failed section neither stops the remaining ones
            // nor changes the true result.
            foreach (string userSystemCode in userSystemCodes)
            {
                ini.setValue(userSystemCode, ExpMGConst.SETTING_ENTRY, "0");
            }
            return true;
        }

        /// <summary>
        /// ユーザ名とパスワードをエンコードする
        /// </summary>
        /// <param name="userName">ユーザ名</param>
        /// <param name="password">パスワード</param>
        /// <param name="encode">エンコードしたユーザ名&パスワード</param>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private static bool encodeUserPassword(string userName, string password, out byte[] encode)
        {
            // encodeUserPassword builds [name length][name bytes][password length][password bytes]
            // from Encoding.Default bytes and then transforms each byte. Its output is exactly
            // what decodeUserPassword reads back, and each length occupies a single byte.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString () + "#encodeUserPassword userName = " + userName);

            // encode starts as an empty array, so the out value is not null on any false return. A
            // null name or password returns false here.
            encode = new byte[0];

            if (userName == null || password == null)
            {
                return false;
            }

            int length;
            try
            {
                int userNameLen = Encoding.Default.GetByteCount(userName);
                int passwordLen = Encoding.Default.GetByteCount(password);
                // The two extra bytes hold the lengths. For example, name "ab" and password "c"
                // give length 2 + 1 + 2 = 5, laid out as 02 'a' 'b' 01 'c' before the transform.
                length = userNameLen + passwordLen + 2;
                encode = new byte[length];

                Byte[] bt1 = Encoding.Default.GetBytes(userName);
                encode[0] = (byte)userNameLen;
                Array.Copy(bt1, 0, encode, 1, userNameLen);

                Byte[] bt3 = Encoding.Default.GetBytes(password);
                encode[userNameLen + 1] = (byte)passwordLen;

                Array.Copy(bt3, 0, encode, userNameLen + 2, passwordLen);
            }
            catch (System.Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#encodeUserPassword: error occured " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + ex.StackTrace);
                return false;
            }

            UInt32 ul;

            int i;
            int rlShiftCnt = 0;
            for (i = 0; i < length; i++)
            {
                if (++rlShiftCnt >= 8)
                {
                    rlShiftCnt = 1;
                }
                // Each byte is rotated left by the repeating 1 to 7 shift and then inverted. For
                // example, 0x01 in the first position becomes 0x02 and then 0xFD. Since the shift
                // depends on position, encoded bytes must be decoded from the start of the same
                // buffer.
                ul = (UInt32) (encode[i] << (rlShiftCnt));
                encode[i] = (Byte) (  ((ul & (UInt32)0x00ff) | 
                                       ((ul >> 8) & (UInt32)0x00ff)) ^ (UInt32)0x00ff );
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#encodeUserPassword End");

            return true;
        }

        /// <summary>
        /// サーバ名からユーザシステムコードを取得する
        /// </summary>
        /// <param name="serverName">サーバ名</param>
        /// <param name="userSystemCode">ユーザシステムコード</param>
        /// <remarks>
        /// サーバ名からユーザシステムコードを取得する
        /// </remarks>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private static bool getUserCodeByServer(string serverName, out string userSystemCode)
        {
            // The monitored server is found by name through TALBEZO_ExpMGMonServer.getInstance.
            // When no instance exists, false is returned with an empty code.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getUserCodeByServer serverName = " + serverName);

            userSystemCode = string.Empty;
            TALBEZO_ExpMGMonServer expMGServer = TALBEZO_ExpMGMonServer.getInstance(serverName);
            if (expMGServer == null)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getUserCodeByServer: Not found the server.serverName = " + serverName);
                return false;
            }
            userSystemCode = expMGServer.userSystemCode;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getUserCodeByServer:userSystemCode = " + userSystemCode);
            return true;
        }
        /// <summary>
        /// サーバ名からIPアドレスを取得する
        /// </summary>
        /// <param name="serverName">サーバ名</param>
        /// <param name="ipAddress">IPアドレス</param>
        /// <remarks>
        /// サーバ名からIPアドレスを取得する
        /// </remarks>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private static bool getIpAddrByServer(string serverName, out string ipAddress)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getIpAddrByServer serverName = " + serverName);

            ipAddress = string.Empty;
            // Same lookup as getUserCodeByServer, returning the server's IPAddress. When the
            // server is not found, the output stays empty.
            TALBEZO_ExpMGMonServer expMGServer = TALBEZO_ExpMGMonServer.getInstance(serverName);
            if (expMGServer == null)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getIpAddrByServer: Not found the server.serverName = " + serverName);
                return false;
            }
            ipAddress = expMGServer.IPAddress;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getUserCodeByServer:ipAddress = " + ipAddress);
            return true;
        }
        /// <summary>
        /// サーバ名から開放状態を取得する
        /// </summary>
        /// <param name="serverName">サーバ名</param>
        /// <param name="openStatus">開放状態</param>
        /// <remarks>
        /// サーバ名から開放状態を取得する
        /// </remarks>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private static bool getOpenStatusByServer(string serverName, out UInt32 openStatus)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getOpenStatusByServer Start...");
            // OPEN_STATUS_NOREAD is the value left in openStatus when the server is not found.
            openStatus = ExpMGConst.OPEN_STATUS_NOREAD;

            TALBEZO_ExpMGMonServer expMGServer = TALBEZO_ExpMGMonServer.getInstance(serverName);
            if (expMGServer == null)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getOpenStatusByServer: Not found the server.");
                return false;
            }
            openStatus = expMGServer.openStatus;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString () + "#getOpenStatusByServer:openStatus = " + openStatus);
            return true;
        }

        /// <summary>
        /// サーバ名から復号化した使用期限を取得する
        /// </summary>
        /// <param name="serverName">サーバ名</param>
        /// <param name="decodeExpireDate">サーバ名から復号化した使用期限</param>
        /// <remarks>
        /// サーバ名から復号化した使用期限を取得する
        /// </remarks>
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private static bool getExpireDateByServer(string serverName, out string decodeExpireDate)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getExpireDateByServer serverName = " + serverName);

            decodeExpireDate = string.Empty;

            // Same lookup, returning the server's expireDate string as stored on the instance.
            // When the server is not found, the output stays empty.
            TALBEZO_ExpMGMonServer expMGServer = TALBEZO_ExpMGMonServer.getInstance(serverName);
            if (expMGServer == null)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getExpireDateByServer: Not found the server: " + serverName);
                return false;
            }

            decodeExpireDate = expMGServer.expireDate;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getExpireDateByServer:decodeExpireDate = " + decodeExpireDate);
            return true;
        }

        /// <summary>
        /// 情報をIniに書き込む
        /// </summary>
        /// <param name="serverName">サーバ名</param>
        /// <param name="userSystemCode">ユーザシステムコード</param>
        /// <param name="openFilePath">Expressが格納している開放情報へのパス</param>        
        /// <param name="iniFilePath">AMが作成する開放情報へのパス</param>        
        /// <returns>true:成功</returns>
        /// <returns>false:失敗</returns>
        private static bool writeInfoToIniFile(string serverName, string userSystemCode, string openFilePath, string iniFilePath )
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString () + "#writeInfoToIniFile serverName = " + serverName);

            uint retValue;
            try
            {
                // ManagerReadKeyFD is asked about the user system code in the Express open file.
                // An exception from it is logged and reported as false.
                retValue = ManagerReadKeyFD(openFilePath, userSystemCode);
            }
            catch (System.Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#writeInfoToIniFile: error occored " + ex.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + ex.StackTrace);
                return false;
            }

            switch (retValue)
            {
                // Only results 0 and 3 lead to writing the ini file; every other code falls to the
                // failure log below and returns false.
                case 0:
                case 3:
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString () + "#writeInfoToIniFile ManagerReadKeyFD OK. retValue = " + retValue);
                    IniFileAccessor ini = new IniFileAccessor (iniFilePath);

                    // Three entries are written to the section named by the user system code. The
                    // first two writes return false on failure.
                    retValue = ini.setValue(userSystemCode, ExpMGConst.OPEN_PROPERTY_SETTING, "0");
                    if (retValue != Result.SC_OK)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#writeInfoToIniFile: modify setting failed.");
                        return false;
                    }

                    retValue = ini.setValue(userSystemCode, ExpMGConst.OPEN_PROPERTY_USERCODE, userSystemCode);
                    if (retValue != Result.SC_OK)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#writeInfoToIniFile modify userCode failed.");
                        return false;
                    }
                    // A failed server name write is only logged, and the method still returns
                    // true.
                    retValue = ini.setValue(userSystemCode, ExpMGConst.OPEN_PROPERTY_SYSNMN, serverName);
                    if (retValue != Result.SC_OK)
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#writeInfoToIniFile modify serverName failed.");
                    }
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString () + "#writeInfoToIniFile End.");
                    return true;
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString () + "#writeInfoToIniFile ManagerReadKeyFD failed. retValue = " + retValue);
            return false;
        }

        /// <summary>
        /// AMの言語を取得。
        /// </summary>
        /// <param name="language">言語（"JA":日本語、"US":日本語以外)</param>
        private static void getLanguage(out string language)
        {
            object langObj;
            // The install type value is read with Japanese as its default. A failed read, a null
            // value or a Japanese value (ignoring case) all give LANGUAGE_JAPANESE, and any other
            // value gives "US".
            bool bRet = AMCommFun.getRegData(AMCommVar.AMRegKeyRoot,
                                                   AMCommVar.REG_VALUE_INSTLLTYPE,
                                                   AMCommVar.LANGUAGE_JAPANESE,
                                                   out langObj);
            if (!bRet || langObj == null || string.Compare(langObj.ToString(), AMCommVar.LANGUAGE_JAPANESE, true) == 0)
            {
                language = AMCommVar.LANGUAGE_JAPANESE;
            }
            else
            {
                language = "US";
            }
        }
    }
}
