/*
 * Scans the SMBIOS entries read through SmbiosType4 and raises a "CPU" alert for each entry that
 * IsFallback flags. CheckFallback first confirms esmsswmi.dll through IsExistWmiDll.
 * CheckSmbiosData then gets the entry count and fetches each entry by index. For each flagged
 * entry it looks up the "CpuFallbackWarning" definition in the shared AlertEventTable and passes
 * it to ReportEvent. Handled failures are logged and folded into a false return instead of being
 * thrown.
 */
using System;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    /// <summary>
    /// CPU Fallback
    /// </summary>
    public class CpuFallback : FallbackBase
    {
        /// <summary>
        /// Type of Alert
        /// </summary>
        protected const string ALERT_TYPE = "CPU";
        /// <summary>
        /// Key to use for fallback notification in Cpu
        /// </summary>
        protected const string ALERT_KEY_WARNING_FALLBACK = "CpuFallbackWarning";

        /// <summary>
        /// It checks
        /// </summary>
        /// <returns>True - Success,False - Faild</returns>
        public bool CheckFallback()
        {
            bool ret = true;

            SmbiosType4 smbios4 = null;

            try
            {
                // Without the DLL no SMBIOS query is attempted and the check reports failure.
                if(!IsExistWmiDll())
                {
                    Logs.LogInstance.OutputLog(TraceLog.Error, "esmsswmi.dll doesn't exist.");
                    return false;
                }
            }
            catch (PlatformNotSupportedException ex)
            {
                // Each of these exceptions from the existence check ends the check with false
                // instead of propagating.
                Logs.LogInstance.OutputLog(TraceLog.Error, "PlatformNotSupportedException. {0}", ex.Message);
                return false;
            }
            catch (ArgumentNullException ex)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "ArgumentNullException. {0}", ex.Message);
                return false;
            }
            catch (FormatException ex)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "FormatException. {0}", ex.Message);
                return false;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "ArgumentOutOfRangeException. {0}", ex.Message);
                return false;
            }

            {
                smbios4 = new SmbiosType4();
                ret = CheckSmbiosData(smbios4);
            }
            return ret;
        }

        /// <summary>
        /// Walks entries 0 to count minus 1 and reports the flagged ones; only a failed fetch or a
        /// caught exception ends the walk early.
        /// </summary>
        private bool CheckSmbiosData(SmbiosType4 smbios4)
        {
            bool ret = true;
            string[] values = new string[1];
            byte[] dump = null;

            ushort uCount = 0;
            // Starts at -1, so a failure inside GetSmbiosCount, before the loop runs, is logged
            // with index -1.
            int i = -1;
            AlertEvent alertObj = null;

            try
            {
                uCount = smbios4.GetSmbiosCount();
                // A zero count is recorded as failure, and the loop below then runs no iterations.
                if (0 == uCount)
                {
                    Logs.LogInstance.OutputLog(TraceLog.Error, "SMBIOS count 0.");
                    ret = false;
                }

                for (i = 0; i < uCount; i++)
                {
                    // Convert.ToByte throws OverflowException once i reaches 256, so with a count
                    // of 300, entries 0 to 255 are checked and the handler below returns false at
                    // index 256.
                    smbios4.Add(Convert.ToByte(i));
                    // A failed fetch stops the scan, so later entries are not examined.
                    if (!smbios4.GetSmbiosData(i))
                    {
                        Logs.LogInstance.OutputLog(TraceLog.Error, "SMBIOS get failed index [{0}].", i);
                        ret = false;
                        break;
                    }

                    if (smbios4.IsFallback(i))
                    {
                        // The table must hold this key; a missing key throws KeyNotFoundException,
                        // which none of the handlers below catch.
                        alertObj = AlertEventTable[ALERT_KEY_WARNING_FALLBACK];

                        // The single alert value is the 1-based entry number in the current
                        // culture, e.g. i = 0 gives "1"; the array is reused for each flagged
                        // entry.
                        values[0] = (i + 1).ToString(System.Globalization.CultureInfo.CurrentCulture);
                        // The entry's status value is sent as the alert's dump bytes.
                        dump = BitConverter.GetBytes(smbios4.GetStatus(i));

                        ReportEvent(alertObj, ALERT_TYPE, ESMKIND, dump, values);
                    }
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "ArgumentOutOfRangeException. index {0} {1}", i, e.Message);
                ret = false;
            }
            catch (ArgumentNullException e)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "ArgumentNullException. index {0} {1}", i, e.Message);
                ret = false;
            }
            catch (System.Text.EncoderFallbackException e)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "EncoderFallbackException. index {0} {1}", i, e.Message);
                ret = false;
            }
            catch (System.Text.DecoderFallbackException e)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "DecoderFallbackException. index {0} {1}", i, e.Message);
                ret = false;
            }
            catch (OverflowException e)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "OverflowException. index {0} {1}", i, e.Message);
                ret = false;
            }
            catch (OutOfMemoryException e)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "OutOfMemoryException. index {0} {1}", i, e.Message);
                ret = false;
            }
            catch (MissingMethodException e)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "MissingMethodException. index {0} {1}", i, e.Message);
                ret = false;
            }
            catch (ArgumentException e)
            {
                // This general handler must follow the ArgumentException subclasses caught above,
                // since C# rejects a catch that comes after one for its base type.
                Logs.LogInstance.OutputLog(TraceLog.Error, "ArgumentException. index {0} {1}", i, e.Message);
                ret = false;
            }

            // True only when the count was non-zero, every fetch succeeded and no handled
            // exception occurred.
            return ret;
        }
    }
}
