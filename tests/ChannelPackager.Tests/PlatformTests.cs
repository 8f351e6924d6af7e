using System;
using Microsoft.Win32;
using PlatformDetection;
using PlatformInfo;
using ResourceStrings;
using Xunit;

namespace ChannelPackager.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void DescribesThisUnixMachine()
        {
            // The two looked-up strings must differ, and both the operating system name and the
            // full description must equal the first one.
            string unix = StringLookup.GetString2(16668);
            Assert.NotEqual(StringLookup.GetString2(15954), unix);
            Assert.Equal(unix, PlatformDetector.GetOperatingSystemName());
            Assert.Equal(unix, PlatformDetector.BuildPlatformDescription());
        }

        [Fact]
        public void FindsAProgramOfTheMachineHiveWhenTheUserHiveHasNoUninstallKey()
        {
            string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\cp-test-" + Guid.NewGuid().ToString("N");
            // Precondition: the user hive has no Uninstall key, so the lookup has to fall back to
            // the machine hive. The name is matched ignoring case.
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"));
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(key))
                entry.SetValue("DisplayName", "Channel Packager Test");
            try
            {
                Assert.True(PlatformInfo2.IsProgramInstalled("channel packager test"));
            }
            finally
            {
                // The machine-hive key is removed even when the assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }
    }
}
