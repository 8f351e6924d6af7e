using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.ITunes;
using PropertyBag;
using Xunit;

namespace ChannelPackager.Tests
{
    /// <summary>
    /// Each test builds its own folder with a library plist and a prefs plist that points to it;
    /// Dispose deletes the folder.
    /// </summary>
    public class ITunesTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "itunes" + Guid.NewGuid().ToString("N"));
        private readonly string library;
        private readonly string prefs;

        public ITunesTests()
        {
            Directory.CreateDirectory(dir);
            library = Path.Combine(dir, "library.xml");
            prefs = Path.Combine(dir, "prefs.xml");
            // On Linux a "file://localhost/" location needs the absolute path after it ("file://localhost//" + "/tmp/...").
            File.WriteAllText(library, Plist("<key>Music Folder</key><string>file://localhost//" + dir + "/My%20Music/</string><key>Tracks</key><dict>"
                + "<key>1</key><dict><key>Track ID</key><integer>1</integer><key>Location</key><string>file://localhost//" + dir + "/a%20b.mp3</string></dict>"
                + "<key>2</key><dict><key>Location</key><string>file://" + dir + "/C.mp3</string></dict></dict>"));
            // The prefs file gives the library path as base64 of its UTF-16 bytes under "iTunes
            // Library XML Location:1". This is how the locator finds the library.
            File.WriteAllText(prefs, Plist("<key>User Preferences</key><dict><key>iTunes Library XML Location:1</key><data>"
                + Convert.ToBase64String(Encoding.Unicode.GetBytes(library)) + "</data></dict>"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static string Plist(string dict)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" + dict + "</dict></plist>";
        }

        [Fact]
        public void ReadsMusicFolderAndTracksThroughPrefs()
        {
            Assert.Equal(dir + "/My Music/", ITunesLocator.GetLocationFromFile(prefs));
            Assert.Equal(new[] { (dir + "/a b.mp3").ToLower(), (dir + "/c.mp3").ToLower() }, ITunesLocator.GetTrackLocationsFromFile(prefs));
            // A missing prefs file gives an empty string, not an exception.
            Assert.Equal(string.Empty, ITunesLocator.GetLocationFromFile(Path.Combine(dir, "missing.xml")));
        }

        [Fact]
        public void ReadsLibraryHeldOpenByTheMusicApplication()
        {
            // Reading must still work while another handle holds write access and shares only
            // reads.
            using (new FileStream(library, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                Assert.Equal(dir + "/My Music/", ITunesLocator.GetLocationFromFile(prefs));
        }

        [Fact]
        public void BagLookupOfAnotherTypeIsNotFound()
        {
            // Typed lookups succeed only when the stored value has that type.
            PropertyBag2 bag = (PropertyBag2)Assert.Single(ITunesLocator.ReadPlist(library, null));
            PropertyBag2 tracks;
            List<object> list;
            string text;
            Assert.True(bag.TryGetBag("Tracks", out tracks));
            Assert.False(bag.TryGetBag("Music Folder", out tracks));
            Assert.False(bag.TryGetList("Tracks", out list));
            Assert.False(bag.TryGetString("Tracks", out text));
            Assert.True(bag.TryGetString("Music Folder", out text));
        }

        [Fact]
        public void KeyFilterKeepsOnlyMatchingKey()
        {
            // The key filter ignores case ("tracks" keeps "Tracks"); a key that matches nothing
            // leaves an empty bag.
            Assert.Empty((PropertyBag2)Assert.Single(ITunesLocator.ReadPlist(library, "No Such Key")));
            Assert.Equal(new[] { "Tracks" }, ((PropertyBag2)Assert.Single(ITunesLocator.ReadPlist(library, "tracks"))).Keys);
        }

        [Theory]
        [InlineData("file://localhost///tmp/x/a%20b.mp3", "/tmp/x/a b.mp3")]
        [InlineData("file:///tmp/x/a%20b.mp3", "/tmp/x/a b.mp3")]
        [InlineData("file://localhost/tmp/x/a.mp3", "")]
        [InlineData("file://localhost///tmp/x/a+b%2541.mp3", "/tmp/x/a+b%41.mp3")]
        [InlineData("file://localhost/C:/Music/Simon%20+%20Garfunkel/50%25%20Off.mp3", "C:\\Music\\Simon + Garfunkel\\50% Off.mp3")]
        public void ToLocalFilePath(string location, string expected)
        {
            Assert.Equal(expected, ITunesLocator.ToLocalFilePath(location));
        }

        [Fact]
        public void ITunesIsAbsent()
        {
            Assert.Equal(false, ITunesLocator.QueryItunesAvailable());
            Assert.False(ITunesLocator.HasSupportedItunes());
        }
    }
}
