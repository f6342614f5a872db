/*
 * Reads and writes named values under one fixed subkey of the current user's hive through a string
 * indexer: reads never create the key, and writes create it when it is missing.
 */
using Microsoft.Win32;
using System;

namespace PrintTool.Utilities
{
    /// <summary>
    /// プログラムのレジストリキー(HKCU\Software\DRAVONOR\PrintTool)の値を読み書きする
    /// </summary>
    public class RegistryManager
    {
        private const string SUBKEY = @"Software\DRAVONOR\PrintTool";

        /// <summary>
        /// 値がなければnull、DWORDはint、文字列はstring。設定はint、string、bool(文字列で保存)。
        /// </summary>
        public object this[string name]
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SUBKEY))
                {
                    // Null when either the subkey or the value is missing.
                    return key?.GetValue(name);
                }
            }
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SUBKEY))
                {
                    if (value is int)
                    {
                        key.SetValue(name, value, RegistryValueKind.DWord);
                    }
                    else
                    {
                        // Every non-int value, bools included, is stored as text: true becomes
                        // "True" and null becomes an empty string.
                        key.SetValue(name, Convert.ToString(value ?? ""), RegistryValueKind.String);
                    }
                }
            }
        }
    }
}
