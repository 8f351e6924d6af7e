using System;
using System.Collections.Generic;

namespace KkJ4vpfqa7r8irOLHDO
{
    internal interface EnvironmentSourceBase
    {
        string GetAuthorName();
        string GetVersionText();
        bool IsEnabled();
        List<string> GetFileList();
        List<UvRSKJqCEInxH2Z47kU.ItemRecord> GetItemRecords();
        List<e8TyK4qzPdVpoIAuguK.NetworkAdapterConfig> GetServiceEntries();
        DateTime GetTimestamp();
        bool HasUpdate();
        string GetPackageLabel();
        string GetPackageTitle();
    }
}
