/*
 * Reports facts about the host platform through static methods. The static constructor runs a
 * bootstrap step, then picks one environment source that is kept for the life of the process: the
 * SystemInfo reader on Windows NT, and the EnvironmentProbe everywhere else. Every method except
 * the OS name lookup forwards to that shared source, so its results depend on which source was
 * chosen. GetOperatingSystemName maps the runtime platform and version numbers, plus native
 * version details, to a display name from the string table. BuildPlatformDescription joins that
 * name with the source's text and the service pack.
 */
using System;
using System.Collections.Generic;
using MediaMallTechnologies.PlayOn.Plugin;
using System.Runtime.CompilerServices;

namespace PlatformInfo
{
    internal static class PlatformDetector
    {
        /// <summary>
        /// Assigned only by the static constructor, which always stores one of two new objects, so
        /// it is non-null whenever a forwarding method reads it.
        /// </summary>
        private static EnvironmentSourceBase environmentSource;
        [MethodImpl(MethodImplOptions.NoInlining)] static PlatformDetector()
        {
            // The bootstrap call runs ahead of the platform check and the source creation. It runs
            // once, because a static constructor executes only on the first access to the class.
            AppStartup.Bootstrap.Initialize();
            // Every non-NT platform id, including Unix and MacOSX, gets the probe, whose members
            // return empty or default values.
            if (!IsWindowsNT())
            {
                environmentSource = new ProbeStubs.EnvironmentProbe();
            }
            else
            {
                environmentSource = new SystemInfo.SystemInfoReader();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool IsWindowsNT()
        {
            // True only for Win32NT; Win32Windows, Unix, MacOSX and every other platform id give
            // false.
            return (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetOperatingSystemName()
        {
            System.OperatingSystem osVersion = System.Environment.OSVersion;
            // The struct's size field is set from its marshaled size before the struct is passed
            // by reference to the native call. The ProductType tested below comes from this
            // struct, not from OperatingSystem.
            NativeMethods.OsVersionInfo versionInfo = new NativeMethods.OsVersionInfo();
            versionInfo.OsVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.OsVersionInfo));
            NativeMethods.GetOsVersionInfo(ref versionInfo);
            // Start from a default table entry. Any platform or version that no case below
            // matches, such as NT major 7 or 10 or NT 5.3, returns this default unchanged.
            string name = ResourceStrings.StringLookup.GetString2(15954);
            switch (osVersion.Platform)
            {
                case System.PlatformID.Win32NT:
                    // On NT the major version picks the branch, and the minor version plus the
                    // native details refine it. Major 6 with minor 4 or higher also keeps the
                    // default.
                    switch (osVersion.Version.Major)
                    {
                        case 3:
                            name = ResourceStrings.StringLookup.GetString2(16112);
                            break;
                        case 4:
                            name = ResourceStrings.StringLookup.GetString2(16146);
                            break;
                        case 5:
                            if (osVersion.Version.Minor == 0)
                                name = ResourceStrings.StringLookup.GetString2(16178);
                            else if (osVersion.Version.Minor == 1)
                                name = ResourceStrings.StringLookup.GetString2(16206);
                            else if (osVersion.Version.Minor == 2)
                            {
                                // For 5.2, the system metric result chooses between two names, and
                                // a product type of 1 then overrides whichever one it chose.
                                if (StringUtilities.GetSystemMetrics(89) == 0)
                                    name = ResourceStrings.StringLookup.GetString2(16278);
                                else
                                    name = ResourceStrings.StringLookup.GetString2(16230);
                                if (versionInfo.ProductType == 1)
                                    name = ResourceStrings.StringLookup.GetString2(16320);
                            }
                            break;
                        case 6:
                            // Major 6 is split by product type first: type 1 uses one set of four
                            // names by minor 0 to 3, and any other type uses a second set. For
                            // example, 6.1 with type 1 yields entry 16400, while 6.1 with type 3
                            // yields entry 16512.
                            if (versionInfo.ProductType == 1)
                            {
                                switch (osVersion.Version.Minor)
                                {
                                    case 0:
                                        name = ResourceStrings.StringLookup.GetString2(16370);
                                        break;
                                    case 1:
                                        name = ResourceStrings.StringLookup.GetString2(16400);
                                        break;
                                    case 2:
                                        name = ResourceStrings.StringLookup.GetString2(16422);
                                        break;
                                    case 3:
                                        name = ResourceStrings.StringLookup.GetString2(16444);
                                        break;
                                }
                            }
                            else
                            {
                                switch (osVersion.Version.Minor)
                                {
                                    case 0:
                                        name = ResourceStrings.StringLookup.GetString2(16470);
                                        break;
                                    case 1:
                                        name = ResourceStrings.StringLookup.GetString2(16512);
                                        break;
                                    case 2:
                                        name = ResourceStrings.StringLookup.GetString2(16560);
                                        break;
                                    case 3:
                                        name = ResourceStrings.StringLookup.GetString2(16602);
                                        break;
                                }
                            }
                            break;
                    }
                    break;
                case System.PlatformID.Win32Windows:
                    // Win32Windows versions are told apart by the minor version alone. Only 0, 10
                    // and 90 have entries; any other minor keeps the default.
                    switch (osVersion.Version.Minor)
                    {
                        case 0:
                            name = ResourceStrings.StringLookup.GetString2(15972);
                            break;
                        case 10:
                            // Minor 10 compares the revision's decimal text with a table string to
                            // choose between two names.
                            if (osVersion.Version.Revision.ToString() == ResourceStrings.StringLookup.GetString2(15996))
                                name = ResourceStrings.StringLookup.GetString2(16010);
                            else
                                name = ResourceStrings.StringLookup.GetString2(16064);
                            break;
                        case 90:
                            name = ResourceStrings.StringLookup.GetString2(16088);
                            break;
                    }
                    break;
                // MacOSX and Unix each map to one fixed name, with no version detail.
                case System.PlatformID.MacOSX:
                    name = ResourceStrings.StringLookup.GetString2(16650);
                    break;
                case System.PlatformID.Unix:
                    name = ResourceStrings.StringLookup.GetString2(16668);
                    break;
            }
            return name;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string BuildPlatformDescription()
        {
            string osName = default(string), details = default(string), servicePack = default(string), description = default(string);
            servicePack = System.Environment.OSVersion.ServicePack;
            osName = GetOperatingSystemName();
            // On non-NT hosts the probe returns an empty string here, so only the name and the
            // service pack can appear.
            details = environmentSource.GetAuthorName();
            description = osName;
            // Each optional part is appended with the same separator only when it is non-empty,
            // which avoids dangling separators. For example, name N, empty source text and service
            // pack S give N, separator, S.
            if (!string.IsNullOrEmpty(details))
            {
                description += ResourceStrings.StringLookup.GetString2(876) + details;
            }
            if (!string.IsNullOrEmpty(servicePack))
            {
                description += ResourceStrings.StringLookup.GetString2(876) + servicePack;
            }
            return description;
        }
        /// <summary>
        /// This and the forwarders below return whatever the source chosen at startup returns. On
        /// non-NT hosts that means false, empty lists, empty strings, the local clock, or a fixed
        /// label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool HasEnabledFlag()
        {
            return environmentSource.IsEnabled();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetVersionLabel()
        {
            return environmentSource.GetVersionText();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static List<string> GetFileNames()
        {
            return environmentSource.GetFileList();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static List<ItemRecord> GetItemRecordList()
        {
            return environmentSource.GetItemRecords();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static List<NetworkAdapterConfig> GetServiceEntryList()
        {
            return environmentSource.GetServiceEntries();
        }
        /// <summary>
        /// Time comes from the source rather than from DateTime directly; the probe supplies the
        /// local clock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static DateTime GetCurrentTime()
        {
            return environmentSource.GetTimestamp();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool IsUpdateAvailable()
        {
            return environmentSource.HasUpdate();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetPackageLabelText()
        {
            return environmentSource.GetPackageLabel();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetPackageTitleText()
        {
            return environmentSource.GetPackageTitle();
        }
    }
}
