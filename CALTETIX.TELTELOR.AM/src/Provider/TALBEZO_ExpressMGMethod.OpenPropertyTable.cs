/*
 * Builds two static lookup tables the first time the method runs and keeps them for the life of
 * the process. Each key is an upper-cased ExpMGConst open-property name, and each value is the
 * ExpMGConst _MAX constant paired with it. The first table holds 28 entries. The second holds 13
 * of those same keys with the same values. initOpenPropTable fills both tables together and then
 * returns early on every later call, so callers only need to call it before reading either table.
 */
using System;
using System.Management;
using System.Management.Instrumentation;
using System.Configuration.Install;

using System.Collections;

using CALTETIX.TELTELOR.AM.Common;

namespace CALTETIX.TELTELOR.AM.Provider
{
	public partial class TALBEZO_ExpressMGMethod: TALBEZO_ReportMethod
	{
       private static Hashtable propertyTable = null;
       /// <summary>
       /// Keys are stored upper-cased. Null means the tables have not been built yet, and this
       /// field alone decides whether initOpenPropTable returns early.
       /// </summary>
       private static Hashtable openInfoPropTable = null;
       /// <summary>
       /// Filled in the same pass as openInfoPropTable. Every key and value here also appears in
       /// that table.
       /// </summary>
       private static Hashtable openInfoEmpPropTable = null;
              /// <summary>
              /// Ensures both tables exist and are filled. The early return makes repeated calls
              /// cheap, and a second call does not hit a duplicate-key exception from
              /// Hashtable.Add.
              /// </summary>
              private static void initOpenPropTable()
		{
			Logger.log (Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof (TALBEZO_ExpressMGMethod).ToString() + "#initOpenPropTable Start...");

			// Only this table is tested because both tables are assigned together, so this one
			// being non-null implies the other is non-null too.
			if (TALBEZO_ExpressMGMethod.openInfoPropTable != null)
			{
				return;
			}
			
			// Both tables are assigned before any entry is added. If an Add throws, the tables
			// stay non-null with only the entries added before the failure, and later calls return
			// early without rebuilding them.
			TALBEZO_ExpressMGMethod.openInfoPropTable = new Hashtable();
			TALBEZO_ExpressMGMethod.openInfoEmpPropTable = new Hashtable();
			try
			{
				// Hashtable with the default comparer matches keys case-sensitively. A name stored
				// from "Abc" becomes "ABC", so a lookup must also upper-case its key to find the
				// entry.
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_TOKUINMA.ToUpper(), ExpMGConst.OPEN_PROPERTY_TOKUINMA_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_TOKUINMN.ToUpper(), ExpMGConst.OPEN_PROP_TOKUINMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_BUNMN.ToUpper(), ExpMGConst.OPEN_PROP_BUNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_ZIPNO.ToUpper(), ExpMGConst.OPEN_PROP_ZIPNO_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_ADRSNMA.ToUpper(), ExpMGConst.OPEN_PROP_ADRSNMA_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_ADRSNMN.ToUpper(), ExpMGConst.OPEN_PROP_ADRSNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SHOZAINMN.ToUpper(), ExpMGConst.OPEN_PROP_SHOZAINMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_BUTEL.ToUpper(), ExpMGConst.OPEN_PROP_BUTEL_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_MAIL.ToUpper(), ExpMGConst.OPEN_PROP_MAIL_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_BUTANNMA.ToUpper(), ExpMGConst.OPEN_PROP_BUTANNMA_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_BUTANNMN.ToUpper(), ExpMGConst.OPEN_PROP_BUTANNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_USERCODE.ToUpper(), ExpMGConst.OPEN_PROP_USERCODE_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSNMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SOCHICD.ToUpper(), ExpMGConst.OPEN_PROP_SOCHICD_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSGOKI.ToUpper(), ExpMGConst.OPEN_PROP_SYSGOKI_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_GUARANTEE.ToUpper(), ExpMGConst.OPEN_PROP_GUARANTEE_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_OSNMA.ToUpper(), ExpMGConst.OPEN_PROP_OSNMA_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_OSREV.ToUpper(), ExpMGConst.OPEN_PROP_OSREV_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_OPTCDN.ToUpper(), ExpMGConst.OPEN_PROP_OPTCDN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_OPTCD.ToUpper(), ExpMGConst.OPEN_PROP_OPTCDnn_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSSHOPNMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSSHOPNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSEIGYOBUNMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSEIGYOBUNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSEIGYONMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSEIGYONMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSEIGYOTEL.ToUpper(), ExpMGConst.OPEN_PROP_SYSEIGYOTEL_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSSEBU.ToUpper(), ExpMGConst.OPEN_PROP_SYSSEBU_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSSENMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSSENMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSSETEL.ToUpper(), ExpMGConst.OPEN_PROP_SYSSETEL_MAX);
				TALBEZO_ExpressMGMethod.openInfoPropTable.Add (ExpMGConst.OPEN_PROPERTY_COMMENT.ToUpper(), ExpMGConst.OPEN_PROP_COMMENT_MAX);

				// Repeats a chosen subset of the entries above, key for key and value for value,
				// in a separate table for callers that need only these properties.
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_OPTCDN.ToUpper(), ExpMGConst.OPEN_PROP_OPTCDN_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_BUNMN.ToUpper(), ExpMGConst.OPEN_PROP_BUNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_SHOZAINMN.ToUpper(), ExpMGConst.OPEN_PROP_SHOZAINMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_BUTANNMA.ToUpper(), ExpMGConst.OPEN_PROP_BUTANNMA_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_BUTANNMN.ToUpper(), ExpMGConst.OPEN_PROP_BUTANNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSNMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSEIGYOBUNMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSEIGYOBUNMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSEIGYONMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSEIGYONMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSEIGYOTEL.ToUpper(), ExpMGConst.OPEN_PROP_SYSEIGYOTEL_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSSEBU.ToUpper(), ExpMGConst.OPEN_PROP_SYSSEBU_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSSENMN.ToUpper(), ExpMGConst.OPEN_PROP_SYSSENMN_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_SYSSETEL.ToUpper(), ExpMGConst.OPEN_PROP_SYSSETEL_MAX);
				TALBEZO_ExpressMGMethod.openInfoEmpPropTable.Add (ExpMGConst.OPEN_PROPERTY_COMMENT.ToUpper(), ExpMGConst.OPEN_PROP_COMMENT_MAX);
			}
			catch (System.Exception e)
			{
				// The exception is logged and not rethrown. A duplicate key from Hashtable.Add, or
				// ToUpper on a null constant, therefore leaves partly filled tables with no error
				// reaching the caller.
				Logger.log (Logger.LogLevel.REPORT_LEVEL_ERROR, typeof (TALBEZO_ExpressMGMethod).ToString() + "#initOpenPropTable: error occored " + e.Message);
				Logger.log (Logger.LogLevel.REPORT_LEVEL_ERROR, typeof (TALBEZO_ExpressMGMethod).ToString() + " \t" + e.StackTrace);
			}
			// Written on both the success path and the failure path, but not when the method
			// returns early at the top.
			Logger.log (Logger.LogLevel.REPORT_LEVEL_DEBUG, typeof (TALBEZO_ExpressMGMethod).ToString() + "#initOpenPropTable End");
		}
                    private static object theLock = new object();
		private static TALBEZO_ExpressMGMethod instance = null;
	}
}
