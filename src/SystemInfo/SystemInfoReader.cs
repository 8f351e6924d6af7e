using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace SystemInfo
{
    internal class SystemInfoReader : PlatformInfo.EnvironmentSourceBase
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string PoliciesKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        private const string RebootRequiredKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired";

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadString(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                // A missing key or value gives an empty string. Non-string data is turned into
                // text, so DWORD 1 becomes "1".
                return key == null ? string.Empty : Convert.ToString(key.GetValue(valueName, string.Empty));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetAuthorName()
        {
            return ReadString(CurrentVersionKey, "RegisteredOwner");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetVersionText()
        {
            return ReadString(CurrentVersionKey, "CurrentVersion");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEnabled()
        {
            // The DWORD reaches this comparison as the text "1". A missing key or value gives "",
            // which counts as false.
            return ReadString(PoliciesKey, "EnableLUA") == "1";
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetFileList()
        {
            List<string> list = new List<string>();
            // Only the machine-wide Run key is read, not the one under CurrentUser.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RunKey))
            {
                if (key != null)
                {
                    foreach (string name in key.GetValueNames())
                    {
                        // Only the data of each value (its command line) is kept, and the value
                        // names are dropped. Null data becomes an empty string.
                        list.Add(Convert.ToString(key.GetValue(name)));
                    }
                }
            }
            return list;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<PlatformInfo.ItemRecord> GetItemRecords()
        {
            List<PlatformInfo.ItemRecord> list = new List<PlatformInfo.ItemRecord>();
            // Registry.LocalMachine opens the view that matches the process bitness. A 32-bit
            // process on 64-bit Windows therefore lists the redirected 32-bit entries.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (key != null)
                {
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                        {
                            string name = subKey == null ? null : subKey.GetValue("DisplayName") as string;
                            // Subkeys that cannot be opened, or that have no string DisplayName,
                            // are skipped.
                            if (!string.IsNullOrEmpty(name))
                            {
                                PlatformInfo.ItemRecord record = new PlatformInfo.ItemRecord();
                                record.Name = name;
                                // Version and Publisher stay null when they are absent or not
                                // stored as strings.
                                record.Version = subKey.GetValue("DisplayVersion") as string;
                                record.Publisher = subKey.GetValue("Publisher") as string;
                                list.Add(record);
                            }
                        }
                    }
                }
            }
            return list;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<PlatformInfo.NetworkAdapterConfig> GetServiceEntries()
        {
            List<PlatformInfo.NetworkAdapterConfig> list = new List<PlatformInfo.NetworkAdapterConfig>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                PlatformInfo.NetworkAdapterConfig config = new PlatformInfo.NetworkAdapterConfig();
                config.Name = adapter.Name;
                config.Description = adapter.Description;
                // PhysicalAddress.ToString gives bare hex digits with no separators, for example
                // "001122AABBCC". An adapter without a hardware address gives "".
                config.MacAddress = adapter.GetPhysicalAddress().ToString();
                foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                {
                    // Both IPv4 and IPv6 unicast addresses are collected, as text.
                    config.Addresses.Add(address.Address.ToString());
                }
                list.Add(config);
            }
            return list;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetTimestamp()
        {
            // This is local time, not UTC.
            return DateTime.Now;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasUpdate()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RebootRequiredKey))
            {
                // The key's presence alone decides the result. Its values are never read.
                return key != null;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPackageLabel()
        {
            return ReadString(CurrentVersionKey, "ProductName");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPackageTitle()
        {
            return ReadString(CurrentVersionKey, "EditionID");
        }
    }
}
