/*
 * Reads and writes values under one HKLM subkey and copies files. Readers open the subkey
 * read-only and return -1 or null when the key or value is missing or of another kind; writers
 * create the subkey when it is absent.
 */
using System.IO;
using Microsoft.Win32;

namespace DWLogUpload
{
    /// <summary>
    /// Registry and file helpers. The settings live in HKLM\Software\DRAVONOR\MPM3\Log.
    /// </summary>
    static class Utils
    {
        internal const string LogSubKey = "Software\\DRAVONOR\\MPM3\\Log";
        private const string AuthKeyName = "AuthKey";
        private const string NextName = "Next";

        public static int GetIntValueFromReg(string subKey, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                object value = key?.GetValue(name);
                // Only a DWORD comes back as int, so a QWORD or string value also yields -1.
                return value is int ? (int)value : -1;
            }
        }

        public static void SetIntToReg(string subKey, string name, int value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        public static string GetStringValueFromReg(string subKey, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                // A non-string value, such as a DWORD, yields null.
                return key?.GetValue(name) as string;
            }
        }

        public static string ReadAuthKeyFromReg()
        {
            return GetStringValueFromReg(LogSubKey, AuthKeyName);
        }

        public static string ReadNextFromReg()
        {
            return GetStringValueFromReg(LogSubKey, NextName);
        }

        /// <summary>Stores the registration; null key and next clear it.</summary>
        internal static void WriteAuthKeyAndNextToReg(string authKey, string next)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LogSubKey))
            {
                // Clearing writes empty strings rather than deleting the values, so the readers
                // then return "" rather than null.
                key.SetValue(AuthKeyName, authKey ?? string.Empty);
                key.SetValue(NextName, next ?? string.Empty);
            }
        }

        public static void CopyFile(string srcDir, string dstDir, string name)
        {
            Directory.CreateDirectory(dstDir);
            // Overwrite is on, so a second copy of the same name replaces the first; a missing
            // source throws FileNotFoundException.
            File.Copy(Path.Combine(srcDir, name), Path.Combine(dstDir, name), true);
        }
    }
}
