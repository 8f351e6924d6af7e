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
            string unix = StringLookup.GetString2(16668);
            Assert.NotEqual(StringLookup.GetString2(15954), unix);
            Assert.Equal(unix, PlatformDetector.GetOperatingSystemName());
            Assert.Equal(unix, PlatformDetector.BuildPlatformDescription());
        }
    }
}
