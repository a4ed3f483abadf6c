/*
 * Publishes optional-equipment categories as management instances, each holding the entries of one
 * section of a product info INI file in the AM temp directory. The first call to getInstances
 * picks a Japanese or English table of display-label and section-name pairs, chosen by the install
 * type stored in the registry. It reads each section, splits each line into a name and a code, and
 * caches one instance per label in a static list. Later calls, getInstance and isValidEquipStatic
 * all serve that cached list. getEquipList returns one instance's entries as parallel arrays, and
 * isValidEquip tests a string against them.
 */
using System;
using System.Collections.Generic;

using System.Management.Instrumentation;
using CALTETIX.TELTELOR.AM.Common;
using System.Collections;
using System.IO;
using System.Linq;


namespace CALTETIX.TELTELOR.AM.Provider
{
    [ManagementEntity()]
    public class TALBEZO_ExpressMGEquip
    {

        /// <summary>
        /// Shared cache of every category built by getInstances. getInstance searches only this
        /// list, so it returns null until getInstances has filled it.
        /// </summary>
        private static LinkedList<TALBEZO_ExpressMGEquip> m_instances = new LinkedList<TALBEZO_ExpressMGEquip>();

        /// <summary>
        /// EquipmentName is the first space-separated token of an INI line plus a trailing space.
        /// EquipmentCode is the rest of the line, or an empty string when the line has no space.
        /// </summary>
        struct Equipment{
            public String EquipmentCode;
            public String EquipmentName; 
        }

        private String m_equipKind;
        /// <summary>
        /// Entries are kept in the order the INI section listed them. getEquipList and isValidEquip
        /// read this list, and nothing changes it after construction.
        /// </summary>
        private LinkedList<Equipment> m_EquipList;

        [ManagementKey()]
        public String equipKind
        {
            get { return m_equipKind; }
        }

        private TALBEZO_ExpressMGEquip(String eKind, LinkedList<Equipment> EquipList)
        {
            m_equipKind = eKind;
            m_EquipList = EquipList;
        }

        [ManagementBind()]
         public static TALBEZO_ExpressMGEquip getInstance([ManagementName("equipKind")] string eKind)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstance:\t" + "Accessed Start...");

            TALBEZO_ExpressMGEquip talbezo_expressmgequip = null;
            // The label match ignores case; a null eKind or no match returns null.
            if (eKind != null)
            {
                foreach (TALBEZO_ExpressMGEquip i_talbezo_expressmgequip in m_instances)
                {
                    if (i_talbezo_expressmgequip.m_equipKind.ToLower().Equals(eKind.ToLower()))
                    {
                        Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                            typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstance:\t" +
                            "Instance with [" + eKind +
                            "] found, returing it.");
                        talbezo_expressmgequip = i_talbezo_expressmgequip;
                        break;
                    }
                }
            }
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstance:\t" + "Accessed End...");
            return talbezo_expressmgequip;
        }

        [ManagementEnumerator()]
        public static IEnumerable getInstances()
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstances:\t" + "Accessed Start...");

            string[,] var;

            // Each row pairs a display label in column 0, which becomes equipKind, with the INI
            // section name in column 1. The Japanese table has 13 rows and the English table 7.
            var = new string[13, 2]{
                {"増設CPUﾎﾞｰﾄﾞ", "Addon_CPU_Code"},
                {"増設ﾒﾓﾘﾎﾞｰﾄﾞ", "Addon_MEM_Code"},
                {"増設ﾎﾞｰﾄﾞ", "Addon_Board_Code"},
                {"ｸﾞﾗﾌｨｸｽｱｸｾﾗﾚｰﾀ", "Multimedia_Code"},
                {"内蔵ｵﾌﾟｼｮﾝ", "Internal_Option_Code"},
                {"外付けｵﾌﾟｼｮﾝ", "External_Option_Code"},
                {"ﾗｯｸﾏｳﾝﾄ関連", "Rackmount_Code"},
                {"ﾃﾞｨｽﾌﾟﾚｲ", "Display_Code"},
                {"ｷｰﾎﾞｰﾄﾞ､ﾏｳｽ", "Keyboard_Mouse_Code"},
                {"ﾌﾟﾘﾝﾀ", "Printer_Code"},
                {"ｾﾝﾄﾛﾌﾟﾘﾝﾀ", "Centro_Printer_Code"},
                {"SIFﾌﾟﾘﾝﾀ", "SIF_Printer_Code"},
                {"(その他)", "(その他)"}
            };

            string[,] varEn;

            varEn = new string[7, 2]{
             {"Additional CPU Boards","Addon_CPU_Code"},
             {"Additional Memory","Addon_MEM_Code"},
             {"Additional Boards","Addon_Board_Code"},
             {"Additional Internal Devices","Internal_Option_Code"},
             {"External Options","External_Option_Code"},
             {"Rackmount Options","Rackmount_Code"},
             {"Others","Others"}
            };

            // A read happens only while the cache is empty, so once any category has loaded, later
            // changes to the INI file are not seen. A read that produced nothing leaves the cache
            // empty, and the next call tries again.
            if (m_instances.Count == 0)
            {
                // work out MG product info file path
                String amTmpDir = AMCommFun.getAMTempDir();
                String mg_productInfo = amTmpDir + AMCommVar.PRODUCT_INFO_FILE;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstances:\t" + "MG Equipment List File Path:\t" + mg_productInfo);

                string[,] sections;
                object installType;
                bool f;

                f = AMCommFun.getRegData(AMCommVar.AMRegKeyRoot,
                    AMCommVar.REG_VALUE_INSTLLTYPE, "", out installType);
                // A failed registry read or an empty value falls back to Japanese. Any other value
                // is compared with Japanese ignoring case, and anything else selects the English
                // table.
                if (!f || installType.Equals(""))
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                        typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstances:\t" +
                        "get install type failed.");
                    installType = AMCommVar.LANGUAGE_JAPANESE;
                }

                if (installType.ToString().ToUpper() == AMCommVar.LANGUAGE_JAPANESE.ToUpper())
                {
                    sections = var;
                }
                else
                {
                    sections = varEn;
                }

                // Keyed by display label. Hashtable.Add throws on a repeated key, and the labels
                // within each table are all distinct.
                Hashtable equip_hash = new Hashtable();

                try
                {
                    IniFileAccessor iniFile = new IniFileAccessor(mg_productInfo);

                    int i;
                    int max;
                    for (i = 0, max = sections.GetLength(0); i < max; i++)
                    {
                        //Read INI
                        LinkedList<Equipment> res = new LinkedList<Equipment>();
                        String[] value;

                        iniFile.getSection(sections[i, 1], out value);

                        foreach (string oneOption in value)
                        {
                            // The split happens at the first space only; for example, "AB12 Extra
                            // Board 2" gives name "AB12 " and code "Extra Board 2".
                            String[] item = oneOption.Split(" ".ToArray(), 2);

                            Equipment eq;
                            eq.EquipmentName = item[0] + " ";
                            try
                            {
                                // A line with no space yields a single element, so item[1] throws
                                // IndexOutOfRangeException and the code becomes empty.
                                eq.EquipmentCode = item[1];
                            }
                            catch
                            {
                                eq.EquipmentCode = "";
                            }
                            res.AddLast(eq);
                        }

                        equip_hash.Add(sections[i, 0], res);
                    }

                }
                catch (Exception e)
                {
                    // An exception stops reading the remaining sections, but the sections already
                    // in equip_hash still become instances below.
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                        typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstances:\t" +
                        e.GetType().ToString() + " Occurs:\t" + e.Message + "\n" +
                        "StackTrace:\t" + e.StackTrace);
                }

                // Hashtable enumeration order is unspecified, so the cached order need not follow
                // the table order.
                foreach (string i_eKind in equip_hash.Keys)
                {
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                    typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstances:\t" +
                    "return generated" + i_eKind);
                    m_instances.AddLast(new TALBEZO_ExpressMGEquip(i_eKind, (LinkedList<Equipment>)equip_hash[i_eKind]));
                }
            }

            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstances:\t" + "Accessed End...");
            foreach (TALBEZO_ExpressMGEquip i_instance in m_instances)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                    typeof(TALBEZO_ExpressMGEquip).ToString() + "#getInstances:\t" +
                    "return existing" + i_instance.m_equipKind);
                yield return (i_instance);
            }
        }


        [ManagementTask()]
        public UInt32 getEquipList(out UInt32 equipCount,
            out String[] equipNames,
            out String[] equipCodes,
            out String errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpressMGEquip).ToString() + "#getEquipList:\t" + "Accessed Start...");

            // The arrays are sized from the list count, so an empty section gives a count of 0 and
            // two empty arrays.
            equipCount = (UInt32)m_EquipList.Count;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpressMGEquip).ToString() + "#getEquipList:\t" + "equipCount=" + equipCount);

            equipCodes = new String[equipCount];
            equipNames = new String[equipCount];

            int i = 0;
            foreach (Equipment eq in m_EquipList)
            {
                equipCodes[i] = eq.EquipmentCode;
                equipNames[i] = eq.EquipmentName;
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                    typeof(TALBEZO_ExpressMGEquip).ToString() + "#getEquipList:\t" +
                    "equipCodes[" + i + "]:equipNames[" + i + "]=" +
                    equipCodes[i] + ":" + equipNames[i]);
                i++;
            }
            // This method always reports success; nothing in it sets another result.
            errorMessage = Result.ERROR_SUCCESS;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, typeof(TALBEZO_ExpressMGEquip).ToString() + "#getEquipList:\t" + "Accessed End...");
            return Result.SC_OK;
        }

        public bool isValidEquip(String equip)
        {
            foreach (Equipment eq in m_EquipList)
            {
                // Both the code and the name must appear as substrings of equip. The name keeps
                // its trailing space, so "AB12" alone does not match the name "AB12 ". An empty
                // code always matches because IndexOf("") returns 0, which leaves only the name
                // test. equip must not be null.
                if ((equip.IndexOf(eq.EquipmentCode) != -1 &&
                        equip.IndexOf(eq.EquipmentName) != -1))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool isValidEquipStatic(String equip)
        {
            // Calls getInstances, which may load the cache first, and returns true as soon as any
            // category accepts equip.
            foreach (TALBEZO_ExpressMGEquip i_eKind in getInstances())
            {
                if(i_eKind.isValidEquip(equip))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
