/*
 * Reads a string value from a registry key, under LocalMachine unless another root is given, and
 * returns an empty string when the key is absent or the read throws.
 */
using Microsoft.Win32;
using System;

namespace Priritix.Undelete.UI.Utils
{
    public static class RegistryHelper
    {
        public static string GetStringValue(string key, string valueName, RegistryKey keyTopLevel = null)
        {
            if (keyTopLevel == null)
                keyTopLevel = Registry.LocalMachine;

            using var regkey = keyTopLevel.OpenSubKey(key);
            if (regkey == null)
                return string.Empty;

            try
            {
                // The value name is upper-cased before lookup. A missing value returns null, while
                // a non-string value fails the cast and returns empty.
                return (string)regkey.GetValue(valueName.ToUpper());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
