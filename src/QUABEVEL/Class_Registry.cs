using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace QUABEVEL
{
    /// <summary>
    /// Static helpers that read the program's key under HKEY_LOCAL_MACHINE and return empty
    /// results instead of throwing when a key or value is missing. Where there is no registry,
    /// opening the key throws, so every read answers empty.
    /// </summary>
    public static class Class_Registry
    {
        private const string ProgramKey = @"SOFTWARE\SylaZo";

        /// <summary>
        /// Opens the subkey of the program's key, or the key itself for "", read-only; null when
        /// it is missing.
        /// </summary>
        private static RegistryKey OpenKey(string SubKey)
        {
            return Registry.LocalMachine.OpenSubKey(string.IsNullOrEmpty(SubKey) ? ProgramKey : ProgramKey + "\\" + SubKey);
        }

        /// <summary>
        /// Returns the value as a string, or an empty string when it is missing or on any error.
        /// </summary>
        internal static string GetKeyValue(string SubKey, string KeyName)
        {
            try
            {
                using (RegistryKey Key = OpenKey(SubKey))
                {
                    if (Key != null)
                    {
                        object Value = Key.GetValue(KeyName);
                        if (Value != null)
                            return Value.ToString();
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Returns the names of the subkeys, or null when there are none or on any error.
        /// </summary>
        internal static List<string> GetSubKeyNames(string SubKey)
        {
            try
            {
                using (RegistryKey Key = OpenKey(SubKey))
                {
                    if (Key != null)
                    {
                        List<string> Names = Key.GetSubKeyNames().ToList();
                        if (Names.Count > 0)
                            return Names;
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
