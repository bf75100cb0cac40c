using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Reads and writes single registry values under a root key and sub key path. A missing key
    /// or value, or one that cannot be read, gives the default; writers create the key when needed.
    /// </summary>
    public static class RegistryHelper
    {
        private const string TAG = "RegistryHelper";

        /// <summary>
        /// HKEY_LOCAL_MACHINE in the native view of the system, so that a 32-bit process also sees
        /// the entries of 64-bit programs.
        /// </summary>
        public static readonly RegistryKey LocalMachine = OpenLocalMachine();

        private static RegistryKey OpenLocalMachine()
        {
            try
            {
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);
            }
            catch (Exception)
            {
                return Registry.LocalMachine;
            }
        }

        private static object GetValue(RegistryKey root, string sKey, string sName)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(sKey, false))
                {
                    return key?.GetValue(sName);
                }
            }
            catch (Exception e)
            {
                Log.d(TAG, "GetValue(" + sKey + ", " + sName + ")", e);
                return null;
            }
        }

        private static void SetValue(RegistryKey root, string sKey, string sName, object value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey key = root.CreateSubKey(sKey))
                {
                    key?.SetValue(sName, value, kind);
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "SetValue(" + sKey + ", " + sName + ")", e);
            }
        }

        public static string GetString(RegistryKey root, string sKey, string sName, string sDefault = null)
        {
            object value = GetValue(root, sKey, sName);
            if (value == null)
                return sDefault;
            if (value is string[] lines)
                return string.Join("\n", lines);
            return Convert.ToString(value);
        }

        public static void SetString(RegistryKey root, string sKey, string sName, string sValue)
        {
            SetValue(root, sKey, sName, sValue ?? "", RegistryValueKind.String);
        }

        public static long GetLong(RegistryKey root, string sKey, string sName, long lDefault = 0)
        {
            object value = GetValue(root, sKey, sName);
            if (value is int i)
                return i;
            if (value is long l)
                return l;
            if (value is string s && long.TryParse(s, out long lParsed))
                return lParsed;
            return lDefault;
        }

        public static void SetLong(RegistryKey root, string sKey, string sName, long lValue)
        {
            SetValue(root, sKey, sName, lValue, RegistryValueKind.QWord);
        }

        public static int GetInt(RegistryKey root, string sKey, string sName, int iDefault = 0)
        {
            long lValue = GetLong(root, sKey, sName, iDefault);
            return (lValue < int.MinValue || lValue > int.MaxValue) ? iDefault : (int)lValue;
        }

        public static void SetInt(RegistryKey root, string sKey, string sName, int iValue)
        {
            SetValue(root, sKey, sName, iValue, RegistryValueKind.DWord);
        }

        public static byte[] GetBinary(RegistryKey root, string sKey, string sName, byte[] btaDefault = null)
        {
            return GetValue(root, sKey, sName) as byte[] ?? btaDefault;
        }

        /// <summary>
        /// Names of the values under the key, or null when the key does not exist.
        /// </summary>
        public static List<string> GetValueNames(RegistryKey root, string sKey)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(sKey, false))
                {
                    return key != null ? new List<string>(key.GetValueNames()) : null;
                }
            }
            catch (Exception e)
            {
                Log.d(TAG, "GetValueNames(" + sKey + ")", e);
                return null;
            }
        }

        /// <summary>
        /// Names of the sub keys under the key, or null when the key does not exist.
        /// </summary>
        public static List<string> GetSubKeys(RegistryKey root, string sKey)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(sKey, false))
                {
                    return key != null ? new List<string>(key.GetSubKeyNames()) : null;
                }
            }
            catch (Exception e)
            {
                Log.d(TAG, "GetSubKeys(" + sKey + ")", e);
                return null;
            }
        }

        public static void DeleteKeyValue(RegistryKey root, string sKey, string sName)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(sKey, true))
                {
                    key?.DeleteValue(sName, false);
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "DeleteKeyValue(" + sKey + ", " + sName + ")", e);
            }
        }
    }
}
