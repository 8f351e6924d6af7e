using System;
using System.Collections.Specialized;
using System.IO;
using MediaMallTechnologies.PlayOn.Plugin;
using Microsoft.Win32;
using Options.Credentials;
using Plugins.Registry;
using PluginServiceLocators;
using Xunit;

namespace ChannelPackager.Tests
{
    /// <summary>
    /// Each test uses a host with a fresh id, so its log files and registry keys never collide with
    /// another run.
    /// </summary>
    public class HostTests
    {
        private readonly PluginHost host;
        private readonly string id = "host.test." + Guid.NewGuid().ToString("N");

        public HostTests()
        {
            PrimaryServiceLocator.Initialize();
            host = PrimaryServiceLocator.Instance.Create(id, "Host Test");
        }

        /// <summary>
        /// The channel's own log is &lt;id&gt;.log in the temp folder.
        /// </summary>
        private string LogPath
        {
            get { return Path.Combine(Path.GetTempPath(), id + ".log"); }
        }

        [Fact]
        public void LogWritesTheChannelsOwnFileAndTheProgramLog()
        {
            host.Log("first line");
            Assert.Contains("=> first line", File.ReadAllText(LogPath));
            // The same line also goes to the program log, prefixed with the host's display name.
            Assert.Contains("Host Test => first line", File.ReadAllText(Diagnostics.Logger.LogFilePath));
        }

        [Fact]
        public void LogRotatesAt32Kilobytes()
        {
            // A log that has reached 32 KiB (32768 single-byte characters) is renamed to
            // <id>.old.log before the next write. The new file then holds only the new line, under
            // 200 characters.
            File.WriteAllText(LogPath, new string('x', 32 * 1024));
            host.Log("after rotation");
            string rotated = Path.Combine(Path.GetTempPath(), id + ".old.log");
            Assert.True(new FileInfo(rotated).Length >= 32 * 1024);
            string current = File.ReadAllText(LogPath);
            Assert.Contains("after rotation", current);
            Assert.True(current.Length < 200);
        }

        [Theory]
        [InlineData(0, Quality.Off)]
        [InlineData(500, Quality.Low)]
        [InlineData(850, Quality.Medium)]
        [InlineData(1300, Quality.High)]
        [InlineData(2300, Quality.Max)]
        [InlineData(777, Quality.Off)]
        public void QualityComesFromTheStoredBandwidth(int bandwidth, Quality quality)
        {
            // Writes the shared PlayOn key under the current user. Only the five exact values map
            // to a quality; anything else, such as 777, gives Off.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MediaMall\PlayOn"))
                key.SetValue("Bandwidth", bandwidth);
            Assert.Equal(quality, host.Quality);
            Assert.Empty(host.Options);
        }

        private RegistryOptionsPlugin Info()
        {
            RegistryOptionsPlugin info = new RegistryOptionsPlugin();
            info.ID = id;
            info.Host = host;
            return info;
        }

        [Fact]
        public void StoredValuesRoundTripAndCertificateIsEncrypted()
        {
            // Plain values are stored as written. "Certificate" is stored as bytes yet reads back
            // as the original text. Read of a deleted value gives null.
            RegistryService registry = host.GetService<RegistryService>();
            RegistryOptionsPlugin info = Info();
            registry.Write(info, "Plain", "value");
            registry.Write(info, "Certificate", "secret certificate");

            Assert.Equal("value", registry.Read(info, "Plain"));
            Assert.Equal("secret certificate", registry.Read(info, "Certificate"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MediaMall\PlayOn\" + id))
                Assert.IsType<byte[]>(key.GetValue("Certificate"));

            registry.Delete(info, "Plain");
            Assert.Null(registry.Read(info, "Plain"));
        }

        [Fact]
        public void OptionsRoundTripAsXmlAndKeysWithSpacesAreSkipped()
        {
            // Each Info() call builds a new object, so the loaded values come from storage. A key
            // containing a space is dropped with a log line.
            NameValueCollection values = new NameValueCollection();
            values["UserName"] = "bob";
            values["Password"] = "pw";
            values["bad key"] = "dropped";
            Info().Options = new CredentialOptions(values);

            CredentialOptions loaded = (CredentialOptions)Info().Options;
            Assert.Equal("bob", loaded.Username);
            Assert.Equal("pw", loaded.Password);
            Assert.Null(loaded.Values["bad key"]);
            Assert.Contains("Skipping the option with key 'bad key'", File.ReadAllText(LogPath));
        }
    }
}
