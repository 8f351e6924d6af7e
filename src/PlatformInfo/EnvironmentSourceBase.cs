using System;
using System.Collections.Generic;

namespace PlatformInfo
{
    /// <summary>
    /// Each member reports one fact about the host or a package, so callers depend only on this
    /// contract.
    /// </summary>
    internal interface EnvironmentSourceBase
    {
        string GetAuthorName();
        string GetVersionText();
        bool IsEnabled();
        List<string> GetFileList();
        List<ItemRecord> GetItemRecords();
        List<NetworkAdapterConfig> GetServiceEntries();
        DateTime GetTimestamp();
        bool HasUpdate();
        string GetPackageLabel();
        string GetPackageTitle();
    }
}
