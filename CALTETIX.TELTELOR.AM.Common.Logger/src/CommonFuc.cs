/*
 * Reads, writes and deletes values and keys under HKLM. Each call's parameters and outcome are
 * traced through Logger at DETAIL level, and any exception with its stack trace at ERROR level.
 * Failures never propagate: reads and writes return false, and deletes only log them.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using Microsoft.Win32;

using CALTETIX.TELTELOR.AM.Common.Logger;

class CommonFuc
{
    /**
     * Getting the registry value
     */
    public static bool getRegData(string subKey, string name, object defaultValue, out object value) 
    {
        // Returns true only when the key opened and the read succeeded. A missing key leaves value
        // at defaultValue and returns false; a missing name in an existing key gives defaultValue
        // with true.
        bool retVal = false;
        value = defaultValue;

        RegistryKey hkBase;
        RegistryKey rk = null;
        try 
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL,
                "#getRegData:\tParameter List:\tsubKey:" 
                + subKey + "\tname:" + name + "\tdefaultValue:" + defaultValue);

            hkBase = Registry.LocalMachine;
            rk = hkBase.OpenSubKey(subKey);
            value = rk.GetValue(name, defaultValue);
            retVal = true;
        }
        catch (Exception e) 
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, 
                        "#getRegData:\t" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
        } 
        finally 
        {
            if (rk != null)
            {
                rk.Close();
            }
        }

        // Runs after success or failure, so the trace always shows the value the caller receives.
        Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, "#getRegData:\tParameter List:\tvalue:" + value);
        return retVal;
    }

    /**
     * Setting the registry value
     */
    public static bool setRegData(string subKey, string name, object Value, RegistryValueKind valueKind)
    {
        bool retVal = false;
        RegistryKey hkBase;
        RegistryKey rk = null;

        Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL,
            "#setRegData# Parameter List:\tsubKey:" + subKey + "\tname:" + name + "\tValue:" + Value + "\tvalueKind:" + valueKind);
        try
        {
            hkBase = Registry.LocalMachine;
            // CreateSubKey opens the path with write access, creating any missing keys along it,
            // so the write also works when the key does not exist yet.
            rk = hkBase.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            // Throws when Value cannot be stored as valueKind, such as non-numeric text given as
            // DWord, and the method then returns false.
            rk.SetValue(name, Value, valueKind);
            retVal = true;
        }
        catch (Exception e)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                "#setRegData#" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
        }
        finally
        {
            if (rk != null)
            {
                rk.Close();
            }
        }

        Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, "#setRegData# Parameter List:\tvalue:" + Value);
        return retVal;
    }

    /**
     * Deleting the registry
     */
    public static void delRegData(string subKey)
    {
        Logger.log(Logger.LogLevel.REPORT_LEVEL_DETAIL, "#delRegData# Parameter List:\tsubKey:" + subKey);
        try
        {
            RegistryKey hkBase = Registry.LocalMachine;
            // Passing false makes a missing key a no-op. A key that still has subkeys makes
            // DeleteSubKey throw, which is only logged, so callers cannot tell the delete failed.
            hkBase.DeleteSubKey(subKey, false);
        }
        catch (Exception e)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                "#setRegData#" + e.GetType().ToString() + " Occurs:\t" + e.Message + "\nStackTrace:\t" + e.StackTrace);
        }
    }
}
