/*
 * Supplies the fixed answers PlatformDetector uses when the process is not on Windows NT. These
 * are empty strings and new empty lists, false for both flags, the local clock, and one table
 * string for both the package label and the title. No member reads any system state except the
 * clock.
 */
using System;
using System.Collections.Generic;
using MediaMallTechnologies.PlayOn.Plugin;
using System.Runtime.CompilerServices;

namespace ProbeStubs
{
    internal class EnvironmentProbe : PlatformInfo.EnvironmentSourceBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetAuthorName()
        {
            return string.Empty;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetVersionText()
        {
            return string.Empty;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEnabled()
        {
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetFileList()
        {
            return new List<string>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<PlatformInfo.ItemRecord> GetItemRecords()
        {
            return new List<PlatformInfo.ItemRecord>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<PlatformInfo.NetworkAdapterConfig> GetServiceEntries()
        {
            return new List<PlatformInfo.NetworkAdapterConfig>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetTimestamp()
        {
            // Returns the current local time on each call, not a stored value.
            return DateTime.Now;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasUpdate()
        {
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPackageLabel()
        {
            // Uses the same table entry as GetPackageTitle, so the label and the title are
            // identical text.
            return ResourceStrings.StringLookup.GetString2(15794);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPackageTitle()
        {
            return ResourceStrings.StringLookup.GetString2(15794);
        }
    }
}
