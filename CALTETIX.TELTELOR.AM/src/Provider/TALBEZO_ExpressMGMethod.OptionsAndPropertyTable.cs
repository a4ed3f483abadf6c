/*
 * Supports the Express report method with a few helpers: looking up an option's display name in a
 * product info file in the temp directory, parsing an option index from a property name, deleting
 * a certificate file, clearing two registry flags, and building the shared property table. The
 * table is a static Hashtable keyed by upper-cased property names. Each key maps to an
 * ExpMGPropertyInfo holding a registry value kind, a numeric argument and a boolean flag, plus an
 * optional default and emptyable mark. initPropTable fills the table once and then returns early.
 * Registry writes go through AMCommFun.setRegData under ExpMGConst.REG_MG_SETTING.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Text;
using System.IO;
using System.Management;
using System.Management.Instrumentation;
using System.Diagnostics;
using CALTETIX.TELTELOR.AM.Common;
using System.Collections.Generic;


namespace CALTETIX.TELTELOR.AM.Provider
{
	/// <summary>
	/// Function Class for Express Report Service
	/// </summary>
	public partial class TALBEZO_ExpressMGMethod : TALBEZO_ReportMethod
	{
		/// <summary>
		/// Scans the product info file line by line and takes the first trimmed line that starts
		/// with code; the rest of that line, trimmed, becomes name. For example, code "A01" and the
		/// line "  A01  Foo " give name "Foo". Returns false only when an exception is caught, such
		/// as a missing or unreadable file or a null code. If no line matches, it returns true with
		/// an empty name, so callers must check the name as well as the result.
		/// </summary>
		private static bool getOptionNameByCode(String code, out String name)
		{
			Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() +
			"#getOptionNameByCode: code = " + code);

			String tempDirPath = AMCommFun.getAMTempDir();
			String productInfoPath = tempDirPath + AMCommVar.PRODUCT_INFO_FILE;
			StreamReader sr = null;
			// Set before the try so the out parameter has a value on every path, including the
			// early false return from the catch.
			name = "";

			try
			{
				// Reads with the system default encoding rather than UTF-8, so the file's bytes
				// are decoded using the machine's code page.
				sr = new StreamReader(productInfoPath, System.Text.Encoding.Default);
				String tmpStr = sr.ReadLine();
				while (tmpStr != null)
				{
					tmpStr = tmpStr.Trim();
					if (tmpStr.StartsWith(code)) // found
					{
						if (tmpStr.Length > 0)
						{
							name = tmpStr.Substring(code.Length).Trim();
						}
						// Stops at the first match, so any later line with the same code is
						// ignored.
						break;
					}
					tmpStr = sr.ReadLine();
				}
			}
			catch (Exception e)
			{
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() +
				"#getOptionNameByCode: error occored " + e.Message);
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() +
				" \t" + e.StackTrace);
				return false;
			}
			finally
			{
				// Closes the reader on every path once it has been opened: match, no match, or an
				// exception raised while reading.
				if (sr != null)
				{
					sr.Close();
				}
			}
			Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() +
			"#getOptionNameByCode: name = " + name);
			return true;
		}

		/// <summary>
		/// Drops as many leading characters as ExpMGConst.OPEN_PROPERTY_OPTCD has and parses the
		/// rest as an integer, without checking that those characters really are that prefix.
		/// Returns -1 on failure. The name must be at least as long as the prefix, or Substring
		/// throws and the exception leaves this method.
		/// </summary>
		private static int getOptionItemIndex(String optionItemName)
		{
			int index = -1;

			String tmpStr = optionItemName.Substring(ExpMGConst.OPEN_PROPERTY_OPTCD.Length);
			if (tmpStr == null)
			{
				return index;
			}
			bool result = Int32.TryParse(tmpStr, out index);
			// TryParse sets index to 0 when it fails, so the result flag must be checked, not just
			// the value. The accepted range is 0 to OPEN_PROP_OPTCDN_MAX inclusive. Text like "-1"
			// parses but is rejected by the lower bound.
			if (result == false || index < 0 || index > ExpMGConst.OPEN_PROP_OPTCDN_MAX)
			{
				index = -1;
			}
			return index;
		}

		// デジタル署名ファイル削除
		private static bool deleteCertFile(String openFilePath)
		{
			// Success is judged by whether the certificate file is absent at the end. A file that
			// never existed counts as success, and a delete that fails is logged and returns
			// false.
			bool deleteSuccessFlag = false;

			String deleteFilePath = openFilePath + "\\" + ExpMGConst.CERT_FILE_NAME;
			if (System.IO.File.Exists(deleteFilePath))
			{
				// 存在した場合削除
				try
				{
					// Attributes are reset to Normal first because File.Delete throws on a
					// read-only file.
					System.IO.File.SetAttributes(deleteFilePath, FileAttributes.Normal);
					System.IO.File.Delete(deleteFilePath);
				}
				catch (Exception e)
				{
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, "TALBEZO_ExpressMGMethod#deleteCertFile: error occored " + e.Message);
					Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, "TALBEZO_ExpressMGMethod#deleteCertFile: \t" + e.StackTrace);
				}
			}

			if (System.IO.File.Exists(deleteFilePath) == false)
			{
				deleteSuccessFlag = true;
			}

			return deleteSuccessFlag;
		}

		/// <summary>
		/// Writes 0 to the SMIME flag as a DWORD and returns false with ERROR_INNER if that write
		/// fails. It then resets the encoded subject setting to match the mail encoding mode. The
		/// subject write's result is not checked, so the method returns true once the flag write
		/// succeeds.
		/// </summary>
		private static bool setSMIME2Zero(out String errorMessage)
		{
			errorMessage = String.Empty;
			bool result;
			result = AMCommFun.setRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.REG_VALUE_SMIMEFLAG, "0", RegistryValueKind.DWord);
			if (result == false)
			{
				errorMessage = ExpMGConst.ERROR_INNER;
				return false;
			}
			object tmpObj;
			AMCommFun.getRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.PROPERTY_MAIL_ENCMODE, 0, out tmpObj);
			String regValue = ExpMGConst.PROPERTY_ESUBJECT_UUENCODE;
			// Compares the text form of the stored encoding mode. "1" selects the base64 subject
			// value, and any other value, including the default 0, selects the uuencode value.
			if (tmpObj.ToString().Equals("1"))
			{
				regValue = ExpMGConst.PROPERTY_ESUBJECT_BASE64;
			}
			AMCommFun.setRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.PROPERTY_ESUBJECT, regValue, RegistryValueKind.String);

			return true;
		}

		/// <summary>
		/// Only clears the proxy use flag. ERROR_INNER is reported when the registry write fails.
		/// </summary>
		private static bool setProxyAuthFlag2Zero(out String errorMessage)
		{
			errorMessage = String.Empty;
			bool result = AMCommFun.setRegData(ExpMGConst.REG_MG_SETTING, ExpMGConst.REG_VALUE_PROXYUSEFLAG, "0", RegistryValueKind.DWord);
			if (result == false)
			{
				errorMessage = ExpMGConst.ERROR_INNER;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Does a case-insensitive linear search using String.Compare with ignoreCase. An empty
		/// list returns false. Unlike the other helpers here, it is an instance method.
		/// </summary>
		private bool isListContains(LinkedList<String> strList, String name)
		{
			foreach (String tmp in strList)
			{
				if (String.Compare(tmp, name, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Initialize the global member
		/// </summary>
		private static void initPropTable()
		{
			// Builds the table only on the first call. Keys are stored upper-cased, so any lookup
			// must upper-case the property name the same way.
			Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#initPropTable Start...");
			if (propertyTable != null)
			{
				// The field becomes non-null before it is filled. If an Add throws partway, for
				// example on a duplicate key, the entries already added remain and later calls do
				// not rebuild the table.
				return;
			}
			propertyTable = new Hashtable();
			try
			{
				String tmpKey = ExpMGConst.PROPERTY_MDMODE.ToUpper();
				ExpMGPropertyInfo tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, 1, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_FILTERING.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_SUPPRESS_TIME.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_SERVER.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_SERVER_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_SMTP_PORT.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				// The SMTP port default comes from CommonConst.SMTP_PORT_DEF and is not a literal.
				tmpInfo.setDefValue(CommonConst.SMTP_PORT_DEF);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_ADDRESS.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_ADDRESS_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_OPTION.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				// The option property defaults to 3; authmethod below defaults to 255 and the POP
				// port to 110.
				tmpInfo.setDefValue(3);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_MAIL_ENCMODE.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_ESUBJECT.ToUpper();
				// Passes false for the flag, and its default is the same uuencode value that
				// setSMIME2Zero falls back to.
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, 0, false);
				tmpInfo.setDefValue(ExpMGConst.PROPERTY_ESUBJECT_UUENCODE);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_SMTP_FLAG.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_SMTP_USER.ToUpper();
				// User names and passwords for SMTP, POP and RAS are all registered with
				// RegistryValueKind.Binary and sized by the USER or PASSWORD max constants.
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.Binary, ExpMGConst.PROPERTY_USER_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_SMTP_AUTHMETHOD.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				tmpInfo.setDefValue(255);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_POP_FLAG.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_POP_SERVER.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_POP_SERVER_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_POP_PORT.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				tmpInfo.setDefValue(110);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_POP_USER.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.Binary, ExpMGConst.PROPERTY_USER_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_POP_TIME.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_RAS_FLAG.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_RAS_ENTRY.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_RAS_ENTRY_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_PHONE_NUMBER1.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_PHONE_NUMBER_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_PHONE_NUMBER2.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_PHONE_NUMBER_MAX, true);
				// Only the second phone number is marked emptyable; the first is not.
				tmpInfo.setEmptyable(true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_SERIAL_PORT.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_SERIAL_PORT_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_DIALUP_MODE.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_DIALUP_MODE_MAX, true);
				tmpInfo.setDefValue("T");
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_REDIAL_INTERVAL.ToUpper();
				// Registered with the String kind, yet its default is set with the integer 60.
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, 0, true);
				tmpInfo.setDefValue(60);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_RAS.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_RAS_MAX, true);
				tmpInfo.setDefValue("OFF");
				propertyTable.Add(tmpKey, tmpInfo);

				// Comments 2 to 4 are marked emptyable. Comment 1, further down, is not, and it
				// passes false for the flag.
				tmpKey = ExpMGConst.PROPERTY_COMMENT2.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_COMMENT_MAX, true);
				tmpInfo.setEmptyable(true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_COMMENT3.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_COMMENT_MAX, true);
				tmpInfo.setEmptyable(true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_COMMENT4.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_COMMENT_MAX, true);
				tmpInfo.setEmptyable(true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_PROXY_USE.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_PROXY_ADDRESS.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_SERVER_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_PROXY_PORT.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_SMTP_PASSWORD.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.Binary, ExpMGConst.PROPERTY_PASSWORD_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_POP_PASSWORD.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.Binary, ExpMGConst.PROPERTY_PASSWORD_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_RAS_USER.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.Binary, ExpMGConst.PROPERTY_USER_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_RAS_PASSWORD.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.Binary, ExpMGConst.PROPERTY_PASSWORD_MAX, true);
				propertyTable.Add(tmpKey, tmpInfo);

				// This entry and the three after it pass false for the boolean flag, as ESUBJECT
				// does; all other entries pass true.
				tmpKey = ExpMGConst.PROPERTY_ETO.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_ETO_MAX, false);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_COMMENT1.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.String, ExpMGConst.PROPERTY_COMMENT_MAX, false);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_URL1_FLAG.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, false);
				propertyTable.Add(tmpKey, tmpInfo);

				tmpKey = ExpMGConst.PROPERTY_URL2_FLAG.ToUpper();
				tmpInfo = new ExpMGPropertyInfo(tmpKey, RegistryValueKind.DWord, 0, false);
				propertyTable.Add(tmpKey, tmpInfo);

			}
			catch (Exception e)
			{
				// The failure is logged and swallowed, so callers get no signal and find whatever
				// entries were added before the exception.
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() +
					"#initPropTable: error occored " + e.Message);
				Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, typeof(TALBEZO_ExpressMGMethod).ToString() +
					" \t" + e.StackTrace);
			}
			Logger.log(Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof(TALBEZO_ExpressMGMethod).ToString() + "#initPropTable End");
		}
	}
}
