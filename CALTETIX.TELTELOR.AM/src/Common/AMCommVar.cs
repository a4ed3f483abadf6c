/*
 * Holds shared constants for the provider: registry key paths and value names, property and method
 * name tables, a default port, English error message texts, a product info file path, and one lock
 * object. Every member is static, so callers read them through the class name, and the empty
 * constructor does no work.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using System.Management.Instrumentation;
using System.Security.Principal;
using Microsoft.Win32;
using CALTETIX.TELTELOR.AM.WMIPRV;

namespace CALTETIX.TELTELOR.AM.Common
{
	/// <summary>
	/// プロバイダに関わる共通機能
	/// </summary>
	internal class AMCommVar{
		/// コンストラクタ
		public AMCommVar(){}

		/// <summary>
		/// These key paths carry no hive prefix, so the code that opens them chooses the root key.
		/// </summary>
		public static readonly string AMRegKeyRoot = @"SOFTWARE\CALTETIX\TALBEZOAlertMan";
		public static readonly string NVBASERegKeyRoot = @"SOFTWARE\CALTETIX\NVBASE";
		/// <summary>
		/// These are value names read under a key path, not key paths themselves.
		/// </summary>
		public static readonly string AMRegValSAInstStat = @"InstAgent";
		public static readonly string AMRegValSMInstStat = @"InstManager";
		public static readonly string AMRegValAMInstStat = @"InstExtend";
		public static readonly string AMRegValAMExtVer = @"AMExtVer";
		public static readonly string AMRegValExpInstStat = @"InstExpress";
		public static readonly string AMRegValExpHTInstStat = @"InstExpressHTTPS";
		public static readonly string AMRegValExpMGInstStat = @"InstExpressMG";
		public static readonly string REG_VALUE_INSTLLTYPE = @"InstallType";
        public static readonly string LANGUAGE_JAPANESE = @"JAPAN";
        public static readonly string LANGUAGE_US = @"US";
        public static readonly string RegCurColSetSrvPath = @"SYSTEM\CurrentControlSet\services";
        public static readonly int ENCODE_EXPIRE_DATE_LENGTH = 12;

		/// <summary>
		/// The array references are readonly, but the elements are not, so a write to any element
		/// changes the table for every reader in the process.
		/// </summary>
		public static readonly string[] COMMON_PROPERTY_NAMES ={ "DisplayName", "AddressConfigure","BaseConfigure","Comment","Enabled" };
		/// <summary>
		/// Each of these arrays holds two entries, in the order shown.
		/// </summary>
		public static readonly string[] METHOD_KINDS ={"Receive","Report"};
		public static readonly string[] METHOD_NAMES ={"Receive from Agent (TCP/IP)", "ExpressReport(MG)"};

		public static readonly string[] FROM_AGNET_TCPIP_PROPERTIES ={"PortNumber","UseNAT"};
		public static readonly string[] COMMN_SETABLE_PROPERTY_NAMES ={"Enabled"};


        /// <summary>
        /// This is a zero by zero array, so it has no elements and any index into it throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static readonly string[,] METHOD_NAMES_KINDS = new string[0, 0];

		/// <summary>
		/// The default port is kept as a string, so callers must parse it before a numeric check.
		/// For example, 31134 lies inside the 6001 to 65535 range quoted in the message below.
		/// </summary>
		public static readonly string PORTNUMBER = "31134";
        public static readonly string ERR_NOT_RANGE_PORTNUMBER = "Set the port number in the range of 6001 to 65535.";
        public static readonly string ERR_USENAT = "Use Global(1) or Local(0) IP Address of Agent.";
        public static readonly string ERR_PROPERTY_GET = "Error occured when getting property.";
        public static readonly string ERR_PROPERTY_SET = "Error occured when setting property.";
        public static readonly string ERR_AMVER_GET = "Error occured when getting Alert Manger Version.";
        public static readonly string ERR_COPYRIGHT_GET = "Error occured when getting copyright.";
        public static readonly string ERR_PRODUCTS_GET = "Error occured when getting installed products.";
        public static readonly string ERR_METHOD_KINDS_GET = "Error occured when getting method kinds.";
        public static readonly string ERR_METHOD_NAMES_GET = "Error occured when getting method names.";
        public static readonly string ERR_SERVICE_START = "Error occured when starting service.";
        public static readonly string ERR_SERVICE_STOP = "Error occured when stopping service.";
        public static readonly string ERR_INNER = "AM inner error.";
        public static readonly string ERR_SERVICE_GET = "Error occured when getting depended services.";
        public static readonly string ERR_PROPERTY_UNSETEABLE = "the property is not setalbe out.";

        public static readonly string ERROR_INVALID_PARAMETER = "Invalid parameter.";
        public static readonly string ERROR_CREATING_DIR = "Error occurred in creating directory.";
        public static readonly string ERROR_WRITING_FILE = "Error occurred in writing file.";
        public static readonly string ERROR_GETTING_RAS = "Error occurred in getting ras entry.";
        public static readonly string ERROR_GETTING_SERIAL_PORT = "Error occurred in getting serial port.";
        /// <summary>
        /// These two messages end with a colon and no trailing space.
        /// </summary>
        public static readonly string ERROR_REGSTING_RECEIVE_INFO = "Error occurred in registing file:";
        public static readonly string ERROR_REMOVING_RECEIVE_INFO = "Error occurred in removing file:";
        public static readonly string ERROR_MUTEX_PROVIDER = "Other user is operating, please try again later.";
        public static readonly string ERROR_MUTEX_AMSADM = "Alert Manager setting tool is operating, please try again later.";
        public static readonly string ERROR_CREATE_SUBKEY_FAILED = "Error occurred in creating subkey.";
        public static readonly string ERROR_DELETE_SUBKEY_FAILED = "Error occurred in deleting subkey.";

        /// <summary>
        /// A single static object serves the whole process, so every block that locks it is
        /// serialized against every other block that locks it.
        /// </summary>
        public static object locker = new object();

		/// <summary>
		/// The escaped backslash gives the relative path DATA\EXSADM1.TXT, which has no drive or
		/// root, so it resolves against whatever base directory the caller supplies.
		/// </summary>
		public static readonly string PRODUCT_INFO_FILE="DATA\\EXSADM1.TXT";
	}
}
