/*
 * Exposes management tasks that send open and stop reports to the express report base, and that
 * read product-code and seller lists from INI files. It also holds private helpers for locking and
 * for looking up entries in the propertyTable member. reportOpen and reportStop follow one
 * pattern: an install check, a parameter check, enterMutex, then a chain of nested steps where
 * each step runs only if the one before it succeeded, and finally releaseMutex. enterMutex records
 * which of its two locks it took as bit flags in an int, and releaseMutex frees only the locks
 * whose bits are set. The property helpers upper-case a name, look it up in propertyTable and read
 * from the ExpMGPropertyInfo entry found there.
 */
using System;
using System.Management.Instrumentation;
using System.IO;
using CALTETIX.TELTELOR.AM.Common;


namespace CALTETIX.TELTELOR.AM.Provider
{
    public partial class TALBEZO_ExpressMGMethod : TALBEZO_ReportMethod
    {
        /// <summary>
        /// エクスプレス通報基盤通報オープン要求
        /// </summary>
        /// <param name="serverName">起動モジュールのフォルダー名(IPアドレスまたはホスト名)</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        /// <returns>成功/失敗</returns>
        [ManagementTask]
        public static uint reportOpen(string serverName, out string errorMessage)
        {
            // The server name is logged at standard level before any check, so even a call that is
            // rejected leaves a trace of what it was asked to do.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#reportOpen serverName = " + serverName);

            // Mutexの獲得
            int mutex;
            // ユーザーシステムコード
            string systemCode;
            // 起動サーバのIPアドレス
            string ipAddress;
            // メソッドモード
            uint methodMode;
            // 属性値数
            uint nPropertyCount;
            // 属性値名
            string[] propertyNames;
            // 属性値
            string[] propertyValues;
            // openの結果格納ファイル名
            string resultFieName;
            // 戻り値
            uint retCode;

            bool ret;
            // retCode starts as failure, so any branch that stops before getAllProperties or
            // report assigns it returns SC_NG without setting it again.
            retCode = Result.SC_NG;

            // インストール状態のチェック
            ret = AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat);
            // This check comes before any lock is taken, so returning here without calling
            // releaseMutex is correct because nothing is held yet.
            if (ret == false)
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#reportOpen: " + errorMessage);
                return Result.SC_NG;
            }

            // パラメータチェック
            if (serverName == null || serverName.Length == 0)
            {
                // A null or empty serverName is rejected before locking, which also means the
                // later lookups keyed by server name never see an empty key.
                errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#reportOpen: " + errorMessage);
                return Result.SC_NG;
            }

            // Mutexの獲得
            ret = enterMutex("reportOpen", out mutex, out errorMessage);
            // enterMutex has already filled errorMessage. Control still reaches releaseMutex
            // below, and the bits in mutex show what was taken, so a lock that was taken before a
            // later lock failed is still released.
            if (ret == false)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#reportOpen: " + errorMessage);
            }
            else
            {
                // テスト通報されているかチェック。
                ret = isTestReported();
                // Opening is refused until isTestReported returns true; the server name is
                // appended to the message for the log only.
                if (ret == false)
                {
                    errorMessage = ExpMGConst.ERROR_NOT_TEST;
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                        + "#reportOpen: " + errorMessage + serverName);
                }

                else
                {
                    // 起動サーバより、userSystemCodeを取得する。
                    ret = getUserCodeByServer(serverName, out systemCode);
                    // A lookup that succeeds but returns a null or empty system code is treated
                    // the same as a failed lookup, giving ERROR_NOT_OPEN.
                    if (ret == false || systemCode == null || systemCode.Length == 0)
                    {
                        errorMessage = ExpMGConst.ERROR_NOT_OPEN;
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                            + "#reportOpen:get usersystemCode failed.");
                    }
                    else
                    {
                        // errorMessage is preset to the internal error because getIpAddrByServer
                        // has no message output; this text is what the caller sees if the IP
                        // lookup fails.
                        errorMessage = ExpMGConst.ERROR_INNER;
                        // 起動サーバより、IPアドレスを取得する。
                        ret = getIpAddrByServer(serverName, out ipAddress);
                        if (ret == false || ipAddress == null || ipAddress.Length == 0)
                        {
                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                                + "#reportOpen:get IPAddr failed.");
                        }
                        else
                        {
                            errorMessage = ExpMGConst.ERROR_INNER;
                            // getAllProperties fills the count, names and values that are passed
                            // unchanged to report. Its return value lands in retCode, so a failure
                            // here becomes the method's result, along with the message it set.
                            retCode = getExpMGInstance(ExpMGConst.METHOD_NAME).getAllProperties(out nPropertyCount,
                                out propertyNames, out propertyValues, out errorMessage);
                            if (retCode == Result.SC_NG)
                            {
                                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                                    + "#reportOpen:getAllProperties failed.");
                            }
                            else
                            {
                                // The return value of getMethodMode is not checked; the mode it
                                // sets is passed to report as is.
                                getMethodMode(out methodMode);

                                // The open report carries the IP address looked up above and the
                                // OPENREPORT status. The result of report becomes the method's
                                // result unless saving it fails below.
                                retCode = report(systemCode, ipAddress, TestStatus.OPENREPORT, methodMode, 0, nPropertyCount, propertyNames, propertyValues, out errorMessage);
                                if (retCode == Result.SC_NG)
                                {
                                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                                        + "#reportOpen: " + errorMessage);
                                }
                                else
                                {
                                    // openの結果をファイルに格納する
                                    ret = saveReportResult(systemCode, TestStatus.OPENREPORT, true, out resultFieName);
                                    // When saving fails, the out value resultFieName is handed
                                    // back to the caller as errorMessage and retCode becomes
                                    // failure, even though the report itself succeeded.
                                    if (ret == false)
                                    {
                                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                                            + "#reportOpen: save test result failed. " + resultFieName);
                                        retCode = Result.SC_NG;
                                        errorMessage = resultFieName;
                                    }
                                    else
                                    {
                                        // This stores the current time as the HB date for this IP
                                        // and system code. A failure here is only logged: retCode
                                        // keeps the success from report.
                                        ret = saveCurrentTimeAsHBDate(ipAddress, systemCode);
                                        if (ret == false)
                                        {
                                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                                                + "#reportTest: save HBDate failed. ");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // 通報Mutexを解放
            releaseMutex("reportOpen", mutex);

            // The final result is logged on every path that got past the parameter checks, after
            // the locks have been released.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#reportOpen result = " + retCode);
            return retCode;
        }

        /// <summary>
        /// エクスプレス通報基盤通報停止要求
        /// </summary>
        /// <param name="serverName">起動モジュールのフォルダー名(IPアドレスまたはホスト名)</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        /// <returns>成功/失敗</returns>
        [ManagementTask]
        public static uint reportStop(string serverName, out string errorMessage)
        {
            // Same entry logging as reportOpen, under the reportStop tag.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#reportStop serverName = " + serverName);

            // Mutexの獲得
            int mutex;
            // ユーザーシステムコード
            string systemCode;
            // エクスプレス通報基盤オープン状態
            uint openStatus;
            // メソッドモード
            uint methodMode;
            // 属性値数
            uint nPropertyCount;
            // 属性値名
            string[] propertyNames;
            // 属性値
            string[] propertyValues;
            // 戻り値
            uint retCode;

            bool ret;
            // Starts as failure for the same reason as in reportOpen: a branch that exits early
            // keeps SC_NG.
            retCode = Result.SC_NG;

            // インストール状態のチェック
            ret = AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat);
            if (ret == false)
            {
                // The install check again runs before locking, so this return holds no locks.
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#reportStop: " + errorMessage);
                return Result.SC_NG;
            }

            // パラメータチェック
            if (serverName == null || serverName.Length == 0)
            {
                errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#reportStop: " + errorMessage);
                return Result.SC_NG;
            }

            // Mutexの獲得
            ret = enterMutex("reportStop", out mutex, out errorMessage);
            // A lock failure falls through to releaseMutex, which frees whichever lock enterMutex
            // managed to take.
            if (ret == false)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#reportStop: " + errorMessage);
            }
            else
            {
                // 起動サーバより、userSystemCodeを取得する。
                ret = getUserCodeByServer(serverName, out systemCode);
                // As in reportOpen, a null or empty system code counts as failure and gives
                // ERROR_NOT_OPEN.
                if (ret == false || systemCode == null || systemCode.Length == 0)
                {
                    errorMessage = ExpMGConst.ERROR_NOT_OPEN;
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                        + "#reportStop:get usersystemCode failed.");
                }
                else
                {
                    // エクスプレス通報基盤オープン状態取得
                    ret = getOpenStatusByServer(serverName, out openStatus);
                    // Stop needs both a successful status lookup and a status equal to
                    // OPEN_STATUS_OPENED. Any other value, or a failed lookup, gives
                    // ERROR_NOT_OPENED and logs the status that was read.
                    if (ret == false || openStatus != ExpMGConst.OPEN_STATUS_OPENED)
                    {
                        errorMessage = ExpMGConst.ERROR_NOT_OPENED;
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                            + "#reportStop: openStatus = " + openStatus + " " + errorMessage);
                    }
                    else
                    {
                        // This preset text is replaced at once, because getAllProperties assigns
                        // errorMessage through its out parameter.
                        errorMessage = ExpMGConst.ERROR_INNER;
                        retCode = getExpMGInstance(ExpMGConst.METHOD_NAME).getAllProperties(out nPropertyCount,
                            out propertyNames, out propertyValues, out errorMessage);
                        if (retCode == Result.SC_NG)
                        {

                            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                                + "#reportStop:getAllProperties failed.");
                        }
                        else
                        {
                            getMethodMode(out methodMode);

                            // Unlike open, stop looks up no IP address and passes an empty string
                            // in its place, with the STOPREPORT status.
                            retCode = report(systemCode, "", TestStatus.STOPREPORT, methodMode, 0, nPropertyCount, propertyNames, propertyValues, out errorMessage);
                            if (retCode == Result.SC_NG)
                            {
                                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                                    + "#reportStop: " + errorMessage);
                            }
                            else
                            {
                                // stopの結果をファイルに格納する
                                ret = saveReportResult(systemCode, TestStatus.STOPREPORT, true, out errorMessage);
                                // Here saveReportResult writes straight into errorMessage,
                                // replacing the text from report. The overall result is forced to
                                // failure even though the stop report itself succeeded.
                                if (ret == false)
                                {
                                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                                        + "#reportStop: save test result failed. " + errorMessage);
                                    retCode = Result.SC_NG;
                                }
                            }
                        }
                    }
                }
            }

            // Mutexを解放
            releaseMutex("reportStop", mutex);

            // The logged result is the same value that is returned.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#reportStop result = " + retCode);
            return retCode;
        }

        /// <summary>
        /// すべてのプロダクトコードを取得メソッド
        /// </summary>
        /// <param name="productCodeCount">プロダクトコード数</param>
        /// <param name="productCodes">プロダクトコードの配列</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        /// <returns>成功・失敗</returns>
        [ManagementTask]
        public static uint getAllProductCode(out uint productCodeCount, out string[] productCodes, out string errorMessage)
        {
            // This method logs at debug level, unlike the report methods, which log their entry at
            // standard level.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getAllProductCode Start...");

            // Both outputs are set first so that every early return gives the caller a count of 0
            // and an empty array rather than unassigned values.
            productCodeCount = 0;
            productCodes = new string[0];
            string dataFilePath;

            // インストール状態のチェック
            bool ret = AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat);
            if (ret == false)
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllProductCode: " + errorMessage);
                return Result.SC_NG;
            }

            // The file-missing and getSection-failure paths below set no message of their own, so
            // they return this internal-error text.
            errorMessage = ExpMGConst.ERROR_INNER;

            // 使用言語情報を取得する
            uint retcode;
            string language;
            // The language comes from getLanguage, while getAllSeller decides by reading the
            // install type from the registry instead.
            getLanguage(out language);

            // Product codes are refused for the Japanese language: the match uses case-sensitive
            // Equals and returns ERROR_US_NO_PRODUCT_CODE. getAllSeller applies the opposite rule.
            if (language.Equals(AMCommVar.LANGUAGE_JAPANESE))
            {
                errorMessage = ExpMGConst.ERROR_US_NO_PRODUCT_CODE;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllProductCode: " + errorMessage);
                return Result.SC_NG;
            }

            // プロダクトコードファイルフルパスを取得する
            dataFilePath = AMCommFun.getAMTempDir() + "DATA\\" + ExpMGConst.PRODUCT_INFO_FILE_NAME;
            // The path is built by plain concatenation of the temp dir, "DATA\\" and the file
            // name. When the file is absent the method returns SC_NG with the internal-error
            // message set above.
            if (!File.Exists(dataFilePath))
            {
                // ファイルが存在しない場合、送信しない
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllProductCode: " + dataFilePath + " not exist.");
                return Result.SC_NG;
            }

            // Iniファイルのファイルアクセサを生成する
            IniFileAccessor iniFileAcce = new IniFileAccessor(dataFilePath);
            // getSection fills productCodes with the entries of the product section. On failure
            // productCodes holds whatever getSection assigned, while productCodeCount stays 0.
            retcode = iniFileAcce.getSection(ExpMGConst.SECTION_PRODUCT, out productCodes);
            if (retcode != Result.SC_OK)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllProductCode: getSection failed.");
                return Result.SC_NG;
            }

            // The count is just the array length; for example, a section with three entries gives
            // productCodeCount 3.
            productCodeCount = (uint)productCodes.Length;
            // The success text is set only on this path, so every failure return above carries an
            // error message instead.
            errorMessage = Result.ERROR_SUCCESS;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getAllProductCode END");

            return Result.SC_OK;
        }

        /// <summary>
        /// すべての販売情報を取得メソッド
        /// </summary>
        /// <param name="sellerCount">販売数</param>
        /// <param name="sellers">販売情報</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        /// <returns>成功・失敗</returns>
        [ManagementTask]
        public static uint getAllSeller(out uint sellerCount, out string[] sellers, out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#getAllSeller Start...");

            // As in getAllProductCode, the outputs are set up front so that failure returns give 0
            // and an empty array.
            sellerCount = 0;
            sellers = new string[0];
            object data;
            string dataFilePath;

            // インストール状態のチェック
            bool ret = AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat);
            if (ret == false)
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllSeller: " + errorMessage);
                return Result.SC_NG;
            }

            // This default covers the registry, missing-file and getSection failures below, none
            // of which sets a message of its own.
            errorMessage = ExpMGConst.ERROR_INNER;

            // インストールタイプの取得
            ret = AMCommFun.getRegData(AMCommVar.AMRegKeyRoot, AMCommVar.REG_VALUE_INSTLLTYPE, string.Empty, out data);
            // The install type is read from the root registry key with string.Empty as the
            // default. A failed read or an empty value ends the call with the internal-error
            // message.
            if (!ret || data.Equals(string.Empty))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllSeller: get install type failed.");
                return Result.SC_NG;
            }

            // 日本語版以外の場合、処理を行わない
            if (string.Compare(data.ToString(), AMCommVar.LANGUAGE_JAPANESE, true) != 0)
            {
                // Sellers are served only when the install type equals the Japanese value,
                // compared case-insensitively; any other install type gets ERROR_US_NO_SELLER.
                errorMessage = ExpMGConst.ERROR_US_NO_SELLER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllSeller: " + errorMessage);
                return Result.SC_NG;
            }

            // 販売情報ファイルフルパスを取得する
            dataFilePath = AMCommFun.getAMTempDir() + "DATA\\" + ExpMGConst.SELLER_FILE_NAME;
            // The path is built the same way as the product file. An absent seller file returns
            // SC_NG with the internal-error message.
            if (!File.Exists(dataFilePath))
            {
                // ファイルが存在しない場合、送信しない
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllSeller: " + dataFilePath + " not exist.");
                return Result.SC_NG;
            }

            // Iniファイルのファイルアクセサを生成する
            IniFileAccessor iniFileAcce = new IniFileAccessor(dataFilePath);
            // getSection fills sellers from the seller section. On failure sellerCount stays 0 and
            // sellers keeps what getSection assigned.
            uint retcode = iniFileAcce.getSection(ExpMGConst.SECTION_SELLER, out sellers);
            if (retcode != Result.SC_OK)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#getAllSeller: getSection failed.");
                return Result.SC_NG;
            }

            // sellerCount is the number of entries read; for example, an empty section gives 0
            // with SC_OK.
            sellerCount = (uint)sellers.Length;
            errorMessage = Result.ERROR_SUCCESS;

            // Unlike getAllProductCode, this path writes no end log before returning.
            return Result.SC_OK;
        }

        /// <summary>
        /// Mutexを獲得
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="mutex">獲得した命名付けMutex</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        /// <returns>成否</returns>
        private static bool enterMutex(string methodName, out int mutex, out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#enterMutex methodName = " + methodName);

            /////////////////////////////////////
            // 長時間、Mutexを獲得し続けてはいけない
            /////////////////////////////////////

            mutex = 0;
            // The lock name is the class name, "#" and methodName. reportOpen and reportStop
            // therefore use different names, and each one serializes only with other calls of the
            // same method. The second argument, 0, is passed as is.
            bool ret = AMCommFun.getPrvMutex(typeof(TALBEZO_ExpressMGMethod).ToString() + "#" + methodName, 0);
            // On this failure mutex is still 0, so the releaseMutex call that follows in the
            // caller releases nothing.
            if (ret == false)
            {
                errorMessage = AMCommVar.ERROR_MUTEX_PROVIDER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#enterMutex: " + errorMessage);
                return ret;
            }
            // The provider bit is set only after the lock has succeeded, so releaseMutex never
            // frees a lock that was not taken.
            mutex |= ExpMGConst.PROVIDER_MUTEX;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#enterMutex: get provider mutex successed.");

            // The second lock uses the same name. If it fails, the method returns false while
            // mutex still has the provider bit set, so the caller's releaseMutex frees that first
            // lock.
            ret = AMCommFun.port_getLock(typeof(TALBEZO_ExpressMGMethod).ToString() + "#" + methodName, false, 0);
            if (ret == false)
            {
                errorMessage = AMCommVar.ERROR_MUTEX_AMSADM;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#enterMutex: " + errorMessage);
                return ret;
            }
            // With both bits set, releaseMutex frees both locks.
            mutex |= ExpMGConst.AMSADM_MUTEX;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#enterMutex: get amsadm mutex successed.");

            errorMessage = Result.ERROR_SUCCESS;
            // true is returned only when both locks are held; errorMessage is the success text on
            // this path.
            return true;
        }

        /// <summary>
        /// Mutexを解放
        /// </summary>
        /// <param name="methodName">メソッド名</param>
        /// <param name="mutex">獲得されている命名付けMutex</param>
        private static void releaseMutex(string methodName, int mutex)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#releaseMutex methodName = " + methodName + " mutex = " + mutex);

            // Each bit is tested on its own. For example, mutex equal to PROVIDER_MUTEX alone
            // releases only the provider lock, and 0 releases nothing. methodName must match the
            // one given to enterMutex, because the lock name is rebuilt from it.
            if ((mutex & ExpMGConst.PROVIDER_MUTEX) != 0)
            {
                AMCommFun.releasePrvMutex(typeof(TALBEZO_ExpressMGMethod).ToString() + "#" + methodName);
            }

            // The locks are released in the same order they were taken: the provider lock first,
            // then this one.
            if ((mutex & ExpMGConst.AMSADM_MUTEX) != 0)
            {
                AMCommFun.port_releaseLock(typeof(TALBEZO_ExpressMGMethod).ToString() + "#" + methodName);
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#releaseMutex End.");
        }

        /// <summary>
        /// エクスプレス通報基盤属性名判定
        /// </summary>
        /// <param name="propertyName">調査対象属性名</param>
        /// <returns>属性判定フラグ</returns>
        private bool isExpMGProperty(string propertyName)
        {
            // This checks whether a name is a key in propertyTable, whatever its case.
            string upperPropertyName;
            bool result = false;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#isExpMGProperty: propertyName =  " + propertyName);

            // A null propertyName throws in ToUpper. The catch logs the message and stack trace,
            // and result stays false.
            try
            {
                upperPropertyName = propertyName.ToUpper();
                // Lookups always upper-case the name, so a match depends on propertyTable holding
                // upper-case keys.
                result = propertyTable.ContainsKey(upperPropertyName);
            }
            catch (System.Exception expt)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + "#isExpMGProperty: error occored " + expt.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString()
                    + " \t" + expt.StackTrace);
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#isExpMGProperty Result: " + result);
            return result;
        }

        /// <summary>
        /// 入力値実際のレジストリ名を取得する
        /// </summary>
        /// <param name="propertyName">入力値Property</param>
        /// <param name="realPropertyName">実際のレジストリ名Property</param>
        private void getRealPropertyName(string propertyName, out string realPropertyName)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#getRealPropertyName propertyName = " + propertyName);

            // A name that matches none of the cases below is returned unchanged as its own real
            // name.
            realPropertyName = propertyName;
            // Every comparison ignores case. Both URL flags map to their registry URL names.
            if (string.Compare(propertyName, ExpMGConst.PROPERTY_URL1_FLAG, true) ==0)
            {
                // URL1の場合
                realPropertyName = ExpMGConst.REG_MG_HTTPD1URL;
            }
            else if (string.Compare(propertyName, ExpMGConst.PROPERTY_URL2_FLAG, true) == 0)
            {
                // URL2の場合
                realPropertyName = ExpMGConst.REG_MG_HTTPD2URL;
            }
            else if (string.Compare(propertyName, ExpMGConst.PROPERTY_SMTP_PASSWORD, true) == 0)
            {
                // サーバ認証(SMTP)パスワードの場合
                realPropertyName = ExpMGConst.PROPERTY_SMTP_USER;
            }
            else if (string.Compare(propertyName, ExpMGConst.PROPERTY_POP_PASSWORD, true) == 0)
            {
                // サーバ認証(POP before SMTP) パスワードの場合
                realPropertyName = ExpMGConst.PROPERTY_POP_USER;
            }
            else if (string.Compare(propertyName, ExpMGConst.PROPERTY_RAS_USER, true) == 0 || string.Compare(propertyName, ExpMGConst.PROPERTY_RAS_PASSWORD, true) == 0)
            {
                // ダイアルアップ接続(PPP)ユーザー名orパスワードの場合
                realPropertyName = ExpMGConst.PROPERTY_RAS_INFO;
            }
            // The log shows the name after mapping, which helps when checking which branch was
            // taken.
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#getRealPropertyName realPropertyName = " + realPropertyName);
        }

        /// <summary>
        /// 属性型情報取得
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="regKind">属性型情報</param>
        /// <returns>属性判定フラグ</returns>
        /// <remarks>戻り値false時、引数は未定義となる</remarks>
        private bool getPropertyKind(string propertyName, out Microsoft.Win32.RegistryValueKind regKind)
        {
            // propIns holds the raw object from the propertyTable lookup until it is cast to
            // ExpMGPropertyInfo.
            object propIns = null;
            ExpMGPropertyInfo valInfo;
            bool result = false;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#getPropertyKind: propertyName =  " + propertyName);

            // regKind is set before the null check, so a false result always leaves it as Unknown.
            regKind = Microsoft.Win32.RegistryValueKind.Unknown;
            if (propertyName == null)
            {
                //引数が未定義の場合
                return result;
            }

            // A name that is not in the table gives null here, and the null check relies on that;
            // regKind then stays Unknown and the result stays false.
            propIns = propertyTable[propertyName.ToUpper()];
            if (propIns != null)
            {
                // 属性名配列中に存在する場合
                valInfo = (ExpMGPropertyInfo)propIns;
                // The value kind comes from the entry, so the result is true only for names found
                // in the table.
                regKind = valInfo.getRegValueKind();
                result = true;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#getPropertyKind regKind: " + regKind);
            return result;
        }

        /// <summary>
        /// This returns the entry's maximum length. A null or unknown name returns 0, which cannot
        /// be told apart from an entry whose maximum is 0.
        /// </summary>
        private int getPropertyMax(string propertyName)
        {
            object propIns = null;
            ExpMGPropertyInfo valInfo;
            int max = 0;
            
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#getPropertyMax: propertyName =  " + propertyName);

            if (propertyName != null)
            {
                // The same upper-case lookup as getPropertyKind; a missing name leaves max at 0.
                propIns = propertyTable[propertyName.ToUpper()];
                if (propIns != null)
                {
                    // 属性名配列中に存在する場合
                    valInfo = (ExpMGPropertyInfo)propIns;
                    max = valInfo.getMaxLengh();
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#getPropertyMax max: " + max);
            return max;
        }

        /// <summary>
        /// This returns true and the entry's default value for a known name. A null or unknown name
        /// returns false with propertyValue set to string.Empty.
        /// </summary>
        private bool getPropertyDefVal(string propertyName, out object propertyValue)
        {
            object propIns = null;
            ExpMGPropertyInfo valInfo;
            bool result = false;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#getPropertyDefVal: propertyName =  " + propertyName);

            // 戻り値設定
            propertyValue = string.Empty;

            if (propertyName != null)
            {
                propIns = propertyTable[propertyName.ToUpper()];
                if (propIns != null)
                {
                    // 属性名配列中に存在する場合
                    valInfo = (ExpMGPropertyInfo)propIns;
                    // The default value comes straight from the entry as an object, and callers
                    // receive it without any conversion.
                    propertyValue = valInfo.getDefValue();
                    result = true;
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString()
                + "#getPropertyDefVal: propertyValue =  " + propertyValue);
            return result;
        }
    }
}
