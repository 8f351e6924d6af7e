using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PluginPackager;
using Xunit;
using static ChannelPackager.Tests.TestSupport;

namespace ChannelPackager.Tests
{
    public class ChannelLoadTests : IDisposable
    {
        private const string Channel = @"
using System.Reflection;
using MediaMallTechnologies.PlayOn.Plugin;
[assembly: AssemblyVersion(""2.3.4.5"")]
namespace Demo
{
    [Settings(""Demo Channel"", ""demo.channel"", ""A demo channel"", ""res://Demo.logo.png"", ""www.example.com"", true, null)]
    public class DemoSettings : PluginSettings { }
    PROVIDER
}";

        /// <summary>
        /// This is a channel built on the interface API instead of the attribute-based classes.
        /// </summary>
        private const string Legacy = @"
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MediaMallTechnologies.Plugin;
[assembly: AssemblyVersion(""1.5.0.0"")]
public class OldProvider : IPlayOnProvider { }
public class OldSettings : IPlayOnProviderSettings
{
    public string ID { get { return ""old.channel""; } }
    public string Name { get { return ""Old Channel""; } }
    public string Description { get { return ""A legacy channel""; } }
    public string Link { get { return ""http://old.example.com/""; } }
    public Image Image { get { Bitmap b = new Bitmap(4, 4); b.SetPixel(0, 0, Color.Blue); return b; } }
    public bool TestLogin(string username, string password) { return false; }
    public string CheckForUpdate() { return null; }
    public Control ConfigureOptions(NameValueCollection options, EventHandler onFinished) { return null; }
}";

        private readonly PluginPackagerForm form = new PluginPackagerForm();
        private readonly string temp = NewFolder();

        public ChannelLoadTests()
        {
            // The manifest folder is made up front, because the logo is expected at
            // temp/manifest/logo.png.
            Directory.CreateDirectory(Path.Combine(temp, "manifest"));
            // The form is pointed at this test's own temp folder through its private field.
            SetField(form, "tempDirectory", temp);
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private string Text(string field)
        {
            return Field<TextBox>(form, field).Text;
        }

        [Fact]
        public void CompiledChannelFillsTheFieldsThroughTheSandbox()
        {
            string folder = NewFolder();
            string logo = Path.Combine(NewFolder(), "Demo.logo.png");
            WritePng(logo, Color.Green);
            string path = CompileChannel(folder, "Demo.plugin", Channel.Replace("PROVIDER",
                "[Provider(typeof(DemoSettings), null)] public class DemoProvider : PluginProvider { }"), logo);

            Call(form, "LoadPluginInfo", path);

            Assert.Equal("Demo Channel", Text("nameTextBox"));
            Assert.Equal("2.3.4.5", Text("versionTextBox"));
            Assert.Equal("A demo channel", Text("descriptionTextBox"));
            Assert.Equal("http://www.example.com", Text("linkTextBox"));
            Assert.Equal(temp + "/manifest/logo.png", Text("imagePathTextBox"));
            using (Bitmap saved = new Bitmap(Text("imagePathTextBox")))
                Assert.Equal(Color.Green.ToArgb(), saved.GetPixel(1, 1).ToArgb());
            Assert.NotNull(Field<PictureBox>(form, "imagePictureBox").Image);
        }

        [Fact]
        public void ChannelWithoutProviderIsNotAChannel()
        {
            string path = CompileChannel(NewFolder(), "NoProvider.plugin", Channel.Replace("PROVIDER", ""));
            Exception error = Assert.ThrowsAny<Exception>(() => Call(form, "LoadPluginInfo", path));
            Assert.Equal("'NoProvider.plugin' is not a valid PlayOn plugin file.", error.Message);
            // A failed load must leave the fields empty.
            Assert.Equal("", Text("nameTextBox"));
        }

        [Fact]
        public void LegacyChannelFillsTheFields()
        {
            string path = CompileChannel(NewFolder(), "Old.plugin", Legacy);

            Call(form, "LoadPluginInfo", path);

            Assert.Equal("Old Channel", Text("nameTextBox"));
            Assert.Equal("1.5.0.0", Text("versionTextBox"));
            Assert.Equal("A legacy channel", Text("descriptionTextBox"));
            // A link that already has a scheme is expected unchanged.
            Assert.Equal("http://old.example.com/", Text("linkTextBox"));
            Assert.True(File.Exists(Text("imagePathTextBox")));
        }

        [Fact]
        public void ScriptChannelFillsTheFields()
        {
            string folder = NewFolder();
            // The script's image path is relative to the script's own folder.
            WritePng(Path.Combine(folder, "logo.png"), Color.Red);
            string path = Path.Combine(folder, "demo.lua");
            File.WriteAllText(path, "name = 'Script Channel'\nid = 'script.channel'\nversion = '0.9'\n" +
                "description = 'Made in Lua'\nlink = 'script.example.com'\nimage = 'logo.png'\n");

            Call(form, "LoadPluginInfo", path);

            Assert.Equal("Script Channel", Text("nameTextBox"));
            Assert.Equal("0.9", Text("versionTextBox"));
            Assert.Equal("Made in Lua", Text("descriptionTextBox"));
            Assert.Equal("http://script.example.com", Text("linkTextBox"));
            Assert.True(File.Exists(Text("imagePathTextBox")));
        }
    }
}
