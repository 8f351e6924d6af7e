using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace SystemConfig
{
    internal static class RegistrySettings
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T ReadRegistryValue<T>(string subKey, string name, T defaultValue)
        {
            return ReadRegistryValue<T>(subKey, name, defaultValue, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T ReadRegistryValue<T>(string subKey, string name, T defaultValue, bool localMachine)
        {
            // A missing subkey gives a null key, and the read falls back to defaultValue.
            using (RegistryKey key = (localMachine ? Registry.LocalMachine : Registry.CurrentUser).OpenSubKey(subKey))
            {
                object value = key == null ? null : key.GetValue(name);
                // The stored type must match T exactly. A DWORD comes back as a boxed int, so
                // reading it as long gives defaultValue.
                return value is T ? (T)value : defaultValue;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteRegistryValue<T>(string subKey, string name, T value)
        {
            // Writes always go to CurrentUser, even for values read with localMachine set.
            // CreateSubKey opens the key or creates it.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
                key.SetValue(name, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteRegistryValue(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true))
            {
                // A missing key is skipped, and a missing value is ignored because
                // throwOnMissingValue is false.
                if (key != null)
                    key.DeleteValue(name, false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int DetectVersionBand()
        {
            // This is 0 when the value is absent or is not stored as a DWORD.
            return ReadRegistryValue<int>(ResourceStrings.StringLookup.GetString2(7988), "Bandwidth", 0);
        }
    }
}
