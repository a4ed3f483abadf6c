/*
 * Exposes WMI management tasks that read and change the settings of a separately installed
 * product. Every task first checks a registry install flag and returns SC_NG at once if the
 * product is absent. The caller's serverName is mapped to a user system code by
 * getUserCodeByServer, and that code names the INI section that holds the server's open
 * information and expiry date. The three writing tasks and reportTest take a named mutex with
 * enterMutex and release it at a shared RETURN label, so each exit after the lock passes through
 * releaseMutex. Each task returns a Result status code and reports its reason in errorMessage.
 */
using System;
using System.Management.Instrumentation;
using System.IO;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using CALTETIX.TELTELOR.AM.Common;
using System.Text;

namespace CALTETIX.TELTELOR.AM.Provider
{
    public partial class TALBEZO_ExpressMGMethod : TALBEZO_ReportMethod
    {
        /// <summary>
        /// Returns the version text from a constant, not from a file or the registry, and only when
        /// the product is installed.
        /// </summary>
        [ManagementTask]
        public static uint getVersion(
            out string version,
            out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, 
                    typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getVersion Start...");

            // version is assigned before the install check so that the out parameter is set on the
            // early-return path too.
            version = string.Empty;
            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getVersion: " + errorMessage);
                return Result.SC_NG;
            }

            errorMessage = Result.ERROR_SUCCESS;
            version = ExpMGConst.VERSION_ENTRY_VALUE;
            return Result.SC_OK;
        }

        /// <summary>
        /// Looks up the user system code for serverName, reads that section of the open-info INI
        /// file and returns it as parallel name and value arrays, with propertyCount equal to their
        /// length.
        /// </summary>
        [ManagementTask]
        public static uint getOpenInfo(
            string serverName,
            out uint propertyCount,
            out string[] propertyNames,
            out string[] propertyValues,
            out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, 
                    typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getOpenInfo serverName = " + serverName);

            // The out values start as zero and empty arrays so that every failure path returns a
            // count of 0 and non-null arrays.
            propertyCount = 0;
            propertyNames = new string[0];
            propertyValues = new string[0];

            // This check returns directly instead of jumping to RETURN, so the not-installed case
            // skips the closing debug log.
            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getOpenInfo: " + errorMessage);
                return Result.SC_NG;
            }

            // retValue stays SC_NG until the success block, so every goto RETURN before that point
            // reports failure.
            uint retValue = Result.SC_NG;

            if (serverName == null || serverName.Length == 0)
            {
                errorMessage = ExpMGConst.ERROR_INVALID_SERVER_NAME;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getOpenInfo: " + errorMessage);

                goto RETURN;
            }

            string userSystemCode;
            // A false return and an empty or null code are both treated as "not opened".
            if (!getUserCodeByServer(serverName, out userSystemCode)
                || userSystemCode == null || userSystemCode.Length == 0)
            {
                errorMessage = ExpMGConst.ERROR_NOT_OPEN;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getOpenInfo: " + errorMessage + " " + serverName);

                goto RETURN;
            }

            // ERROR_INNER is set once here and covers every file and INI failure below, so those
            // branches do not set errorMessage themselves.
            errorMessage = ExpMGConst.ERROR_INNER;
            string filepath;
            getExpMGOpenDir(out filepath);
            // The path is built by plain string concatenation, so the directory from
            // getExpMGOpenDir must already end with a separator.
            filepath += ExpMGConst.OPEN_INFO_FILE_NAME;
            if (!System.IO.File.Exists(filepath))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getOpenInfo: open file " + filepath + " not exists.");

                goto RETURN;
            }

            IniFileAccessor ini = new IniFileAccessor(filepath);
            string[] names;
            string[] values;

            // On failure the status from getSection becomes the method's return value, and the out
            // arrays stay empty.
            retValue = ini.getSection(userSystemCode, out names, out values);
            if (retValue != Result.SC_OK)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getOpenInfo: getSection failed. userSystemCode = " + userSystemCode);

                goto RETURN;
            }

            // The returned arrays come from integrateOpenInfos, not directly from the section, so
            // propertyCount follows the merged result and can differ from names.Length.
            integrateOpenInfos(names, values, out propertyNames, out propertyValues);

            propertyCount = (uint)propertyNames.Length;
            errorMessage = Result.ERROR_SUCCESS;
            retValue = Result.SC_OK;

        RETURN:
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "getOpenInfo retValue = " + retValue);

            return retValue;
        }

        /// <summary>
        /// Checks and then writes open properties for the server's section in two passes. Every
        /// value is checked before anything is written, so one bad value leaves the file unchanged.
        /// </summary>
        [ManagementTask]
        public static uint modifyOpenInfo(
            string serverName,
            uint propertyCount,
            string[] propertyNames,
            string[] propertyValues,
            out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, 
                    typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyOpenInfo serverName = " + serverName);

            // mutexno is first assigned by enterMutex. The install check returns before that call,
            // so RETURN, which reads mutexno, is reached only after it is set.
            int mutexno;
            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyOpenInfo: " + errorMessage);
                return Result.SC_NG;
            }

            uint retValue = Result.SC_NG;

            // The lock is taken before the parameters are checked, so every later failure goes
            // through RETURN and releases it.
            if (!enterMutex("modifyOpenInfo", out mutexno, out errorMessage))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyOpenInfo: " + errorMessage);

                goto RETURN;
            }

            // propertyCount must be non-zero and must equal the length of both arrays. For
            // example, a count of 2 with three names is rejected before any lookup.
            if (serverName == null || propertyCount == 0 || propertyNames == null || propertyValues == null
                || propertyNames.Length != propertyCount || propertyValues.Length != propertyCount)
            {
                errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyOpenInfo: " + errorMessage);

                goto RETURN;
            }

            string userSystemCode;
            if (!getUserCodeByServer(serverName, out userSystemCode)
                || userSystemCode == null || userSystemCode.Length == 0)
            {
                errorMessage = ExpMGConst.ERROR_NOT_OPEN;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyOpenInfo: " + errorMessage);

                goto RETURN;
            }

            errorMessage = ExpMGConst.ERROR_INNER;
            string filepath;
            getExpMGOpenDir(out filepath);
            filepath += ExpMGConst.OPEN_INFO_FILE_NAME;
            if (!System.IO.File.Exists(filepath))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyOpenInfo:" + filepath + " not exists.");

                goto RETURN;
            }

            IniFileAccessor ini = new IniFileAccessor(filepath);
            int index;
            // First pass: checks only. A null name or a name that isOpenProperty rejects is
            // skipped rather than treated as an error.
            for (index = 0; index < propertyCount; index++)
            {
                if (propertyNames[index] == null || !isOpenProperty(propertyNames[index]))
                {
                    continue;
                }

                // Applies to names that start with OPEN_PROPERTY_OPTCD but are not
                // OPEN_PROPERTY_OPTCDN. The exclusion ignores case, but StartsWith does not.
                if ((string.Compare(propertyNames[index], ExpMGConst.OPEN_PROPERTY_OPTCDN, true) !=0) &&
                    propertyNames[index].StartsWith(ExpMGConst.OPEN_PROPERTY_OPTCD))
                {
                    string lang;
                    getLanguage(out lang);
                    // The trimming below happens only when getLanguage reports Japanese and
                    // isValidEquipStatic accepts the value.
                    if (lang.Equals(AMCommVar.LANGUAGE_JAPANESE))
                    {
                        bool ret = TALBEZO_ExpressMGEquip.isValidEquipStatic(propertyValues[index]);
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, propertyNames[index] + " " + propertyValues[index] + "(" + ret + ")");
                        if (ret)
                        {
                            // The value is cut at the first space, or at the first tab if it has
                            // no space. For example, "AB 12" becomes "AB". index2 must be above 0,
                            // so a value that starts with a space is left whole.
                            int index2 = propertyValues[index].IndexOf(" ");
                            if (index2 < 0)
                            {
                                index2 = propertyValues[index].IndexOf("\t");
                            }

                            if (index2 > 0)
                            {
                                // The shortened value is written back into the caller's
                                // propertyValues array. Both checkOpenProperty and the second pass
                                // then use the shortened form.
                                propertyValues[index] = propertyValues[index].Substring(0, index2).Trim();
                            }
                        }
                    }
                }

                // The first value that fails the check ends the call. Its name and value are added
                // to the message, and nothing is written.
                if (!checkOpenProperty(propertyNames[index], propertyValues[index]))
                {
                    errorMessage = ExpMGConst.ERROR_INVALID_OPEN_PROPERTY_VALUE + " " +
                        propertyNames[index] + " " + propertyValues[index];
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                        "modifyOpenInfo:" + errorMessage);

                    goto RETURN;
                }
            }

            // Second pass: writes each accepted property into the user's section. It uses the same
            // skip rule as the first pass, so only properties that were checked are written.
            for (index = 0; index < propertyCount; index++)
            {
                if (propertyNames[index] == null || !isOpenProperty(propertyNames[index]))
                {
                    continue;
                }
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, 
                        typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                        "modifyOpenInfo " + propertyNames[index] + " = " + propertyValues[index]);


                // Each property is written separately. If one write fails, the call stops with
                // ERROR_INNER, and the properties written before it stay in the file.
                retValue = ini.setValue(userSystemCode, propertyNames[index], propertyValues[index]);
                if (retValue != Result.SC_OK)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                        "modifyOpenInfo: setValue failed.");

                    goto RETURN;
                }
            }

            errorMessage = Result.ERROR_SUCCESS;

            retValue = Result.SC_OK;

        // Every path after enterMutex, whether it succeeded or failed, reaches this release.
        RETURN:
            releaseMutex("modifyOpenInfo", mutexno);

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyOpenInfo END");

            return retValue;
        }

        /// <summary>
        /// Replaces the encoded expiry date in the server's section. The new date must decode for
        /// this user system code and must be later than the current expiry.
        /// </summary>
        [ManagementTask]
        public static uint modifyExpireDate(
            string serverName,
            string newEncodeDate,
            out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate serverName = " + serverName + 
                    "   newEncodeDate = " + newEncodeDate);

            int mutexno;
            bool ret;

            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate: " + errorMessage);
                return Result.SC_NG;
            }

            uint retValue = Result.SC_NG;

            if (!enterMutex("modifyExpireDate", out mutexno, out errorMessage))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate: " + errorMessage);

                goto RETURN;
            }

            // The encoded date must have exactly ENCODE_EXPIRE_DATE_LENGTH characters. The length
            // is checked before any decoding.
            if (serverName == null || newEncodeDate == null || 
                newEncodeDate.Length != ExpMGConst.ENCODE_EXPIRE_DATE_LENGTH)
            {
                errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate:" + errorMessage);

                goto RETURN;
            }

            string userSystemCode;
            if (!getUserCodeByServer(serverName, out userSystemCode)
                || userSystemCode == null || userSystemCode.Length == 0)
            {
                errorMessage = ExpMGConst.ERROR_NOT_OPEN;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate: get userSystemCode failed.");
                goto RETURN;
            }

            // ERROR_INVALID_EXPIRE covers three cases: a decode failure, a date that is not later
            // than the current one, and an exception during the comparison.
            errorMessage = ExpMGConst.ERROR_INVALID_EXPIRE;
            string newExpireDate;
            // checkExpireDate decodes newEncodeDate against userSystemCode into newExpireDate,
            // whose first eight characters are compared below as YYYYMMDD.
            ret = AMCommFun.checkExpireDate(userSystemCode, newEncodeDate, out newExpireDate);
            if(!ret)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate: check checkExpireDate failed." + userSystemCode + " " + newEncodeDate);
                
                goto RETURN;
            }
            
            // 既存のExpire Dateより後の日付であることを確認する
            try
            {
                string expireDate;
                ret = getExpireDateByServer(serverName, out expireDate);
                // This is a string comparison of the current expiry with the first eight
                // characters of the new date. A compare result of 0 or more rejects, so an
                // unchanged date fails too. Substring throws if the decoded text is shorter than
                // eight characters, and that is caught below.
                if(String.Compare(expireDate, newExpireDate.Substring(0, "YYYYMMDD".Length)) >= 0)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                        "modifyExpireDate: new expire date is pass date." + expireDate + " " + newExpireDate);
                    goto RETURN;
                }
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                                "modifyExpireDate: error occored " + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + e.StackTrace);
                goto RETURN;
            }

            // The error changes to ERROR_INNER once the date has passed, so a missing file or
            // failed write is reported as an internal error.
            errorMessage = ExpMGConst.ERROR_INNER;
            string filepath;
            getExpMGOpenDir(out filepath);
            filepath += ExpMGConst.OPEN_INFO_FILE_NAME;
            if (!System.IO.File.Exists(filepath))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate: " + filepath + " not exist.");
                goto RETURN;
            }

            IniFileAccessor ini = new IniFileAccessor(filepath);
            // The encoded string is stored, not the decoded date.
            retValue = ini.setValue(userSystemCode, ExpMGConst.EXPIREDATE, newEncodeDate);
            if (retValue != Result.SC_OK)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate:set expire date to file failed.");
                goto RETURN;
            }

            errorMessage = Result.ERROR_SUCCESS;
            retValue = Result.SC_OK;

        RETURN:
            releaseMutex("modifyExpireDate", mutexno);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "modifyExpireDate result = " + retValue);
            return retValue;
        }

        /// <summary>
        /// Copies one or two HTTPS destination URLs from the address file in the WebReprt folder
        /// under the AM temp directory into the product's registry settings. D1 is required and D2
        /// is optional.
        /// </summary>
        [ManagementTask]
        public static uint readHttpDest(out string errorMessage)
        {
            int mutexno;
            string addrFile;
            IniFileAccessor iniFileAccessor;
            string url1;
            string url2;
            int bytes1 = 0;
            int bytes2 = 0;

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest Start...");

            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest: " + errorMessage);
                return Result.SC_NG;
            }

            uint retValue = Result.SC_NG;

            if (!enterMutex("readHttpDest", out mutexno, out errorMessage))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest: " + errorMessage);

                goto RETURN;
            }


            // ERROR_NOT_UPLOAD_ADDRESS_FILE is preset for the missing-file branch. Each later
            // stage replaces it with its own error.
            errorMessage = ExpMGConst.ERROR_NOT_UPLOAD_ADDRESS_FILE;
            addrFile = AMCommFun.getAMTempDir() + "WebReprt\\" + ExpMGConst.HTTP_ADDRESS_FILE_NAME;
            if (!System.IO.File.Exists(addrFile))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest:" + errorMessage);

                goto RETURN;
            }

            iniFileAccessor = new IniFileAccessor(addrFile);
            // The URL for D1 must be readable. A failure here ends the call with
            // ERROR_ADDRESS_FILE.
            retValue = iniFileAccessor.getValue(ExpMGConst.HTTP_ADDR_D1_SECTION_NAME,
                ExpMGConst.HTTP_ADDR_ENTRY_NAME, string.Empty, out url1);
            if (retValue != Result.SC_OK)
            {
                errorMessage = ExpMGConst.ERROR_ADDRESS_FILE;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest:" + errorMessage);

                goto RETURN;
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest: url1 = " + url1);

            // The D2 status code is not tested. url2 is judged only by the byte-count and prefix
            // checks below.
            retValue = iniFileAccessor.getValue(ExpMGConst.HTTP_ADDR_D2_SECTION_NAME,
                ExpMGConst.HTTP_ADDR_ENTRY_NAME, string.Empty, out url2);

            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest: url2 = " + url2);

            // retValue is reset to SC_NG here, so the D2 read result cannot carry over as success.
            retValue = Result.SC_NG;
            try
            {
                // Lengths are counted as bytes in the system default code page, not as characters,
                // so a multibyte character counts as more than one toward HTTP_URL_MAX_LEN. A null
                // URL throws, and that is caught as a failure.
                bytes1 = System.Text.Encoding.Default.GetByteCount(url1);
                bytes2 = System.Text.Encoding.Default.GetByteCount(url2);
            }
            catch (Exception e)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                                "readHttpDest: error occored " + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + " \t" + e.StackTrace);
                goto RETURN;
            }

            // url1 must be 1 to HTTP_URL_MAX_LEN bytes. url2 may be 0 bytes, meaning it is absent,
            // or up to the same limit.
            if (bytes1 == 0 || bytes1 > ExpMGConst.HTTP_URL_MAX_LEN || bytes2 > ExpMGConst.HTTP_URL_MAX_LEN)
            {
                errorMessage = ExpMGConst.ERROR_URL_INVALID;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest:" + errorMessage);

                goto RETURN;
            }
            // Each URL is upper-cased before the prefix test, so REG_MG_HTTPS_START must be in
            // upper case to match. url2 is tested only when it is non-empty.
            if (!url1.ToUpper().StartsWith(ExpMGConst.REG_MG_HTTPS_START) || 
                (bytes2 > 0 && !url2.ToUpper().StartsWith(ExpMGConst.REG_MG_HTTPS_START)))
            {
                errorMessage = ExpMGConst.ERROR_URL_INVALID;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest:" + errorMessage);

                goto RETURN;
            }

            errorMessage = ExpMGConst.ERROR_INNER;
            // URL1 is saved before URL2. If the URL2 write fails, URL1 is already stored in the
            // registry.
            if (!AMCommFun.setRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.REG_MG_HTTPD1URL, 
                url1, RegistryValueKind.String))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest: save URL1 to registry failed.");

                goto RETURN;
            }

            // When url2 is empty, the D2 registry value is not written, so any earlier value there
            // is left unchanged.
            if (url2.Length > 0)
            {
                if (!AMCommFun.setRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.REG_MG_HTTPD2URL,
                    url2, RegistryValueKind.String))
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                        "readHttpDest: save URL2 to registry failed.");

                    goto RETURN;
                }
            }

            errorMessage = Result.ERROR_SUCCESS;
            retValue = Result.SC_OK;

        RETURN:
            releaseMutex("readHttpDest", mutexno);
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "readHttpDest result = " + retValue);
            return retValue;
        }

        /// <summary>
        /// Sends a test report under TEST_USER_SYSTEMCODE and then records whether it succeeded.
        /// The result is recorded even when the report itself fails.
        /// </summary>
        [ManagementTask]
        public static uint reportTest(
            uint selMethod,
            uint destNo,
            uint propertyCount,
            string[] propertyNames,
            string[] propertyValues,
            out string errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "reportTest Start...");

            int mutexno;
            if (!AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
            {
                errorMessage = ExpMGConst.ERROR_MG_NOT_INSTALL;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "reportTest: " + errorMessage);
                return Result.SC_NG;
            }

            uint retValue = Result.SC_NG;

            if (!enterMutex("reportTest", out mutexno, out errorMessage))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "reportTest: " + errorMessage);

                goto RETURN;
            }

            // The two arrays must match each other and propertyCount. Unlike modifyOpenInfo, a
            // count of 0 with two empty arrays is accepted here.
            if (propertyNames == null || propertyValues == null ||
                propertyNames.Length != propertyValues.Length || propertyNames.Length != propertyCount)
            {
                errorMessage = ExpMGConst.ERROR_INVALID_PARAMETER;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "reportTest: " + errorMessage);

                goto RETURN;
            }

            bool reportResult = true;

            // The empty string and TestStatus.TESTREPORT mark this as a test report. destNo and
            // selMethod are passed through unchanged.
            retValue = report(ExpMGConst.TEST_USER_SYSTEMCODE, "", TestStatus.TESTREPORT, selMethod, destNo,
                propertyCount, propertyNames, propertyValues, out errorMessage);

            if (retValue != Result.SC_OK)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "reportTest: " + errorMessage);

                // A failed report does not end the call. retValue and errorMessage keep the
                // report's failure, and the outcome is still saved.
                reportResult = false;
            }

            string regFile;
            // Saves the outcome of the test, true or false, under the test user code.
            bool ret = saveReportResult(ExpMGConst.TEST_USER_SYSTEMCODE, TestStatus.TESTREPORT,
                reportResult, out regFile);

            // A failed save makes the call fail even if the report succeeded. errorMessage is
            // replaced with the regFile text returned by saveReportResult.
            if (!ret)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "reportTest: save test result failed. " + regFile);

                retValue = Result.SC_NG;
                errorMessage = regFile;
            }

        // The release runs on every path after enterMutex, including a report or save failure.
        RETURN:
            releaseMutex("reportTest", mutexno);

            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, typeof(TALBEZO_ExpressMGMethod).ToString() + "#" +
                    "reportTest result = " + retValue);

            return retValue;
        }
    }
}
