/*
 * Builds the dial-up report settings structure from a property table and registry values, checking
 * each supplied value before copying it in. The steps run in a fixed order. First destNo is
 * validated. Then come the phone numbers chosen by destNo, then the required serial port, dial-up
 * mode and redial interval, then comment 1 from the registry and comments 2 to 4 from the table.
 * Last come the modem strings and line parameters, which are read from the registry with defaults.
 * Before each checked step errorMessage is set to an invalid-value message naming that step's
 * property, so an early false return leaves a message that points at the failing property.
 */
using System;
using System.Collections;
using System.Management;
using System.Management.Instrumentation;
using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Provider
{
    public partial class TALBEZO_ExpressMGMethod : TALBEZO_ReportMethod
    {

        /// <summary>
        /// パンダ制御関係情報の更新
        /// </summary>
        /// <param name="destNo">電話番号の種類
        ///			1:	設定している電話番号1の更新
        ///			2:	設定していない電話番号2の新規登録、設定している場合は電話番号2の更新
        ///			電話番号1の更新のみを行う場合は、0を指定</param>
        /// <param name="propTable">照合用のプロパティ一覧</param>
        /// <param name="settingData">パンダ制御関係情報設定用データ</param>
        /// <param name="errorMessage">設定エラー時のエラー詳細</param>
        /// <returns>TRUE:パンダ制御関係情報データ構造体作成成功、FALSE:パンダ制御関係情報データ構造体作成失敗</returns>

        private static bool constructDData(UInt32 destNo, System.Collections.Hashtable propTable,
                                            ref EXPMG_SETTING_DATA settingData, out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG,
                                            typeof(TALBEZO_ExpressMGMethod).ToString()
                                            + "#constructDData:  destNo = " + destNo);

            // Only 0, 1 and 2 get past this check. For example, destNo = 3 is logged at error
            // level, sets ERROR_INVALID_PARAMETER and returns false before settingData is touched.
            if (destNo < 0 || destNo > 2)
            {
                errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                                                typeof(TALBEZO_ExpressMGMethod).ToString()
                                                + "#constructDData:  destNo = " + destNo);

                return false;
            }

            // The out parameter gets its first value here, and the later steps overwrite it one by
            // one. The fixed 'D' mode below is written for every valid destNo.
            errorMessage = Result.ERROR_SUCCESS;

            // モードは切断固定
            settingData.MDMode = Convert.ToByte('D');

            // 電話番号1、電話番号2
            if (destNo == 0 || destNo == 1)
            {
                // ダイヤルアップ通報先情報(電話番号1)
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_PHONE_NUMBER1 + ")";
                // Phone number 1 is needed when destNo is 0 or 1. The table lookup uses the
                // upper-cased property name as its key.
                Object tempObj = propTable[ExpMGConst.PROPERTY_PHONE_NUMBER1.ToUpper()];		// プロパティの一致照合
                // A missing entry and an empty string both count as absent. Either one returns
                // false with the phone-number-1 message already in errorMessage.
                if (tempObj == null || tempObj.ToString().Length == 0)
                {
                    return false;
                }
                else
                {
                    // The checked string is encoded with Encoding.Default and copied to the start
                    // of szPhoneNumber1. Array.CopyTo throws if the encoded bytes outrun the
                    // buffer. Bytes past the copied length keep whatever they held before.
                    String number1 = tempObj.ToString();
                    Boolean blnResult = checkPropertyValue(ExpMGConst.PROPERTY_PHONE_NUMBER1, number1);
                    if (!blnResult)
                    {
                        return false;
                    }
                    // 電話1
                    System.Text.Encoding.Default.GetBytes(number1).CopyTo(settingData.szPhoneNumber1, 0);
                }
            }
            // For destNo 0, phone number 2 is optional. For destNo 2 it is required, and phone
            // number 1 is skipped entirely.
            if (destNo == 0 || destNo == 2)
            {
                // ダイヤルアップ通報先情報(電話番号2)
                errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_PHONE_NUMBER2 + ")";
                Object tempObj = propTable[ExpMGConst.PROPERTY_PHONE_NUMBER2.ToUpper()];        
                // Only destNo 2 treats a missing or empty phone number 2 as an error.
                if (destNo == 2)
                {
                    if (tempObj == null || tempObj.ToString().Length == 0)
                    {
                        return false;
                    }
                }
                // For destNo 0 with no phone number 2 entry, nothing is checked and szPhoneNumber2
                // is left untouched, yet the method goes on.
                if (tempObj != null && tempObj.ToString().Length != 0)
                {
                    String number2 = tempObj.ToString();
                    Boolean blnResult = checkPropertyValue(ExpMGConst.PROPERTY_PHONE_NUMBER2, number2);
                    if (!blnResult)
                    {
                        return false;
                    }
                    // 電話2
                    System.Text.Encoding.Default.GetBytes(number2).CopyTo(settingData.szPhoneNumber2, 0);
                }
            }

            // The serial port is required whatever destNo is. The same absent, check and copy
            // pattern as the phone numbers follows.
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_SERIAL_PORT + ")";
            Object objSPort = propTable[ExpMGConst.PROPERTY_SERIAL_PORT.ToUpper()];		// プロパティの一致照合  
            if (objSPort == null || objSPort.ToString().Length == 0)
            {
                return false;
            }
            String sport = objSPort.ToString();
            Boolean blnResult1 = checkPropertyValue(ExpMGConst.PROPERTY_SERIAL_PORT, sport);
            if (!blnResult1)
            {
                return false;
            }
            // シリアルポート
            System.Text.Encoding.Default.GetBytes(sport).CopyTo(settingData.szSerialPort, 0);

            // The dial-up mode is required and copied as encoded text into szDialMode, not parsed.
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_DIALUP_MODE + ")";
            Object objSPort2 = propTable[ExpMGConst.PROPERTY_DIALUP_MODE.ToUpper()];       // プロパティの一致照合  
            if (objSPort2 == null || objSPort2.ToString().Length == 0)
            {
                return false;
            }
            String dialupmode = objSPort2.ToString();
            Boolean blnResult2 = checkPropertyValue(ExpMGConst.PROPERTY_DIALUP_MODE, dialupmode);
            if (!blnResult2)
            {
                return false;
            }
            // ダイアルアップ通報サービスの動作関係設定値(ダイアルアップ通報の方法)
            System.Text.Encoding.Default.GetBytes(dialupmode).CopyTo(settingData.szDialMode, 0);

            // The redial interval is required, and its text is checked before being parsed.
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_REDIAL_INTERVAL + ")";
            Object redialInt = propTable[ExpMGConst.PROPERTY_REDIAL_INTERVAL.ToUpper()];		// プロパティの一致照合 
            if (redialInt == null || redialInt.ToString().Length == 0)
            {
                return false;
            }
            // The later UInt32.TryParse result is not tested. A string that does not parse, for
            // example "-1", leaves dwRedialItvl at 0.
            String rInt = redialInt.ToString();
            Boolean blnResult3 = checkPropertyValue(ExpMGConst.PROPERTY_REDIAL_INTERVAL, rInt);
            if (!blnResult3)
            {
                return false;
            }


            // リトライ通信間隔
            UInt32.TryParse(rInt, out settingData.dwRedialItvl);


            // コメント
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_COMMENT1 + ")";
            // コメント1
            Object comment = null;
            // Comment 1 is read from the registry under REG_MG_SETTING, not from propTable, with
            // an empty-string default. The bool returned by getRegData is not used; only whether
            // comment came back null matters.
            AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING
                , ExpMGConst.PROPERTY_COMMENT1
                , System.String.Empty
                , out comment);
            String strComment = null;
            // A null result becomes an empty string, which copies zero bytes, so Comment1 keeps
            // its prior contents.
            if(comment == null)
            {
                strComment = System.String.Empty;
            }
            else
            {
                strComment = comment.ToString();
            }
            System.Text.Encoding.Default.GetBytes(strComment).CopyTo(settingData.Comment1, 0);
            
            // コメント2
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_COMMENT2 + ")";
            // Comments 2 to 4 are optional. A missing entry becomes an empty string with no check.
            // A present entry, even an empty one, goes through checkPropertyValue, and a rejection
            // returns false. strComment is reused across all four comments.
            Object comment2 = propTable[ExpMGConst.PROPERTY_COMMENT2.ToUpper()];		// プロパティの一致照合 
            if(comment2 == null)
            {
                strComment = System.String.Empty;
            }
            else
            {
                strComment = comment2.ToString();
                Boolean blnResult4 = checkPropertyValue(ExpMGConst.PROPERTY_COMMENT2, strComment);
                if (!blnResult4)
                {
                    return false;
                }
            }
            System.Text.Encoding.Default.GetBytes(strComment).CopyTo(settingData.Comment2, 0); 

            // コメント3
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_COMMENT3 + ")";
            // Comment 3 follows the same rules as comment 2.
            Object comment3 = propTable[ExpMGConst.PROPERTY_COMMENT3.ToUpper()];		// プロパティの一致照合 
            if(comment3 == null)
            {
                strComment = System.String.Empty;
            }
            else
            {
                strComment = comment3.ToString();
                Boolean blnResult5 = checkPropertyValue(ExpMGConst.PROPERTY_COMMENT3, strComment);
                if (!blnResult5)
                {
                    return false;
                }
            }
            System.Text.Encoding.Default.GetBytes(strComment).CopyTo(settingData.Comment3, 0);

            // コメント4
            errorMessage = ExpMGConst.ERROR_INVALID_VALUE + "(" + ExpMGConst.PROPERTY_COMMENT4 + ")";
            // Comment 4 follows the same rules. It is the last table-driven step, so no later step
            // returns false.
            Object comment4 = propTable[ExpMGConst.PROPERTY_COMMENT4.ToUpper()];		// プロパティの一致照合 
            if(comment4 == null)
            {
                strComment = System.String.Empty;
            }
            else
            {
                strComment = comment4.ToString();
                Boolean blnResult6 = checkPropertyValue(ExpMGConst.PROPERTY_COMMENT4, strComment);
                if (!blnResult6)
                {
                    return false;
                }
            }
            System.Text.Encoding.Default.GetBytes(strComment).CopyTo(settingData.Comment4, 0); 


            // 初期化文字列1、初期化文字列2は変更しない
            Object mdemcommand;
            {
                // Both modem command strings come only from the registry. They are copied when the
                // read succeeds and gives a non-null value; otherwise the buffers are left
                // unchanged. mdemcommand is shared as the out target by every block below. Each
                // block is braced so that blnResult can be declared again.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_MDEMCOMMAND1
                    , System.String.Empty
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    System.Text.Encoding.Default.GetBytes(mdemcommand.ToString()).CopyTo(settingData.szModemCommand1, 0);
                }
            }

            {
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_MDEMCOMMAND2
                    , System.String.Empty
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    System.Text.Encoding.Default.GetBytes(mdemcommand.ToString()).CopyTo(settingData.szModemCommand2, 0);
                }
            }
            {
                // The numeric registry settings from here on share one pattern: read with a
                // default, then parse. If getRegData fails or yields null, the field is not
                // written. If parsing fails, the default is stored. For example, a stored "abc"
                // makes TryParse write 0, which is then replaced with DEFAULT_CLOSE_WAIT_TIME.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_CLOSE_WAIT_TIME
                    , ExpMGConst.DEFAULT_CLOSE_WAIT_TIME
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = UInt32.TryParse(mdemcommand.ToString(), out settingData.dwCloseWaitTime);
                    if(blnResult == false)
                    {
                        settingData.dwCloseWaitTime = ExpMGConst.DEFAULT_CLOSE_WAIT_TIME;
                    }
                }
            }
            {
                // The baud rate follows the same pattern, falling back to DEFAULT_BAUD_RATE when
                // the stored text is not a UInt32.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_BAUD_RATE
                    , ExpMGConst.DEFAULT_BAUD_RATE
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = UInt32.TryParse(mdemcommand.ToString(), out settingData.dwBaudRate);
                    if(blnResult == false)
                    {
                        settingData.dwBaudRate = ExpMGConst.DEFAULT_BAUD_RATE;
                    }
                }
            }
            {
                // The byte size falls back to DEFAULT_BYTE_SIZE when parsing fails.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_BYTE_SIZE
                    , ExpMGConst.DEFAULT_BYTE_SIZE
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = UInt32.TryParse(mdemcommand.ToString(), out settingData.dwByteSize);
                    if(blnResult == false)
                    {
                        settingData.dwByteSize = ExpMGConst.DEFAULT_BYTE_SIZE;
                    }
                }
            }
            {
                // The stop bits fall back to DEFAULT_STOP_BITS when parsing fails.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_STOP_BITS
                    , ExpMGConst.DEFAULT_STOP_BITS
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = UInt32.TryParse(mdemcommand.ToString(), out settingData.dwStopBits);
                    if(blnResult == false)
                    {
                        settingData.dwStopBits = ExpMGConst.DEFAULT_STOP_BITS;
                    }
                }
            }
            {
                // Boolean.TryParse accepts only "True" or "False", ignoring case and surrounding
                // whitespace. A stored "1" therefore fails and bParityFlag takes
                // DEFAULT_PARITY_FLAG.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_PARITY_FLAG
                    , ExpMGConst.DEFAULT_PARITY_FLAG
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = Boolean.TryParse(mdemcommand.ToString(), out settingData.bParityFlag);
                    if(blnResult == false)
                    {
                        settingData.bParityFlag = ExpMGConst.DEFAULT_PARITY_FLAG;
                    }
                }
            }
            {
                // The parity type is numeric and falls back to DEFAULT_PARITY_TYPE.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_PARITY_TYPE
                    , ExpMGConst.DEFAULT_PARITY_TYPE
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = UInt32.TryParse(mdemcommand.ToString(), out settingData.dwParityType);
                    if(blnResult == false)
                    {
                        settingData.dwParityType = ExpMGConst.DEFAULT_PARITY_TYPE;
                    }
                }
            }
            {
                // The DTR/DSR flag is parsed as a Boolean with the same "True"/"False" rule and
                // falls back to DEFAULT_DTRDSR.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_DTRDSR
                    , ExpMGConst.DEFAULT_DTRDSR
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = Boolean.TryParse(mdemcommand.ToString(), out settingData.bDtrDsr);
                    if(blnResult == false)
                    {
                        settingData.bDtrDsr = ExpMGConst.DEFAULT_DTRDSR;
                    }
                }
            }
            {
                // The RTS/CTS flag follows the same Boolean rule and falls back to DEFAULT_RTSCTS.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_RTSCTS
                    , ExpMGConst.DEFAULT_RTSCTS
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = Boolean.TryParse(mdemcommand.ToString(), out settingData.bRtsCts);
                    if(blnResult == false)
                    {
                        settingData.bRtsCts = ExpMGConst.DEFAULT_RTSCTS;
                    }
                }
            }
            {
                // The XON/XOFF flag follows the same Boolean rule and falls back to
                // DEFAULT_XONXOFF.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_XONXOFF
                    , ExpMGConst.DEFAULT_XONXOFF
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = Boolean.TryParse(mdemcommand.ToString(), out settingData.bXonXoff);
                    if(blnResult == false)
                    {
                        settingData.bXonXoff= ExpMGConst.DEFAULT_XONXOFF;
                    }
                }
            }
            {
                // The alive level is the last registry-driven field and falls back to
                // DEFAULT_ALIVE_LEVEL when parsing fails.
                Boolean blnResult = AMCommFun.getRegData(
                    ExpMGConst.REG_MG_SETTING
                    , ExpMGConst.REG_MG_ALIVE_LEVEL
                    , ExpMGConst.DEFAULT_ALIVE_LEVEL
                    , out mdemcommand);
                if (blnResult && mdemcommand != null)
                {
                    blnResult = UInt32.TryParse(mdemcommand.ToString(), out settingData.dwAliveLevel);
                    if(blnResult == false)
                    {
                        settingData.dwAliveLevel = ExpMGConst.DEFAULT_ALIVE_LEVEL;
                    }
                }
            }

            // Reaching this line means every required table value was present and accepted and
            // every optional comment passed its check. Registry problems never cause a false
            // return; at worst a field keeps its old value or takes its default.
            return true;
        }

    }
}
