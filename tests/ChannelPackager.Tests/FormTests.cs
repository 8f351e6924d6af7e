using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PluginPackager;
using Xunit;
using static ChannelPackager.Tests.TestSupport;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChannelPackager.Tests
{
    /// <summary>
    /// Tests share the form's temp folder, the process-wide PATH variable and
    /// Application.OpenForms, so the assembly turns off parallel test runs.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own form, which
        /// Dispose releases.
        /// </summary>
        private readonly PluginPackagerForm form = new PluginPackagerForm();

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Failures reach the user as lines in this private text box rather than as exceptions, so
        /// the tests read it.
        /// </summary>
        private string Log
        {
            get { return Field<TextBox>(form, "logTextBox").Text; }
        }

        [Fact]
        public void MainOpensTheWindowWithItsTextsAndIcon()
        {
            PluginPackagerForm shown = null;
            List<string> texts = new List<string>();
            EventHandler idle = null;
            // Main does not return while its window is open, so the checks run from Idle, which
            // fires once the window is up. The handler unhooks itself first so it runs only once,
            // and closing the window lets Main return.
            idle = delegate
            {
                Application.Idle -= idle;
                shown = (PluginPackagerForm)Application.OpenForms[0];
                // Collects the text of every private label, button and group box; there are 16 of
                // them and none may be blank.
                foreach (FieldInfo field in typeof(PluginPackagerForm).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                    if (field.FieldType == typeof(Label) || field.FieldType == typeof(Button) || field.FieldType == typeof(GroupBox))
                        texts.Add(((Control)field.GetValue(shown)).Text);
                shown.Close();
            };
            Application.Idle += idle;
            // Main is static and non-public, so it is reached by reflection.
            typeof(Launcher.Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

            Assert.Equal("PlayOn Channel Packager", shown.Text);
            Assert.NotNull(shown.Icon);
            Assert.Equal(16, texts.Count);
            Assert.DoesNotContain(texts, string.IsNullOrEmpty);
            Assert.Contains("Browse...", texts);
        }

        [Fact]
        public void PackageIsEnabledOnlyWhileEveryRequiredFieldHoldsText()
        {
            Button package = Field<Button>(form, "packageButton");
            // The button follows the text of these seven boxes: all seven set to "x" enables it,
            // and clearing any one disables it again.
            List<TextBox> required = Field<List<TextBox>>(form, "requiredTextBoxes");
            Assert.Equal(7, required.Count);
            Assert.False(package.Enabled);
            foreach (TextBox box in required)
                box.Text = "x";
            Assert.True(package.Enabled);
            Field<TextBox>(form, "outputFolderTextBox").Text = "";
            Assert.False(package.Enabled);
        }

        /// <summary>
        /// Fills every field with valid input. tempDirectory is swapped for a fresh folder that
        /// already holds a manifest subfolder, and the description contains angle brackets so the
        /// XML escaping is exercised.
        /// </summary>
        private string FillForPackage(string output)
        {
            string temp = NewFolder();
            Directory.CreateDirectory(Path.Combine(temp, "manifest"));
            SetField(form, "tempDirectory", temp);
            string channel = NewFolder();
            File.WriteAllText(Path.Combine(channel, "a.txt"), "alpha");
            Directory.CreateDirectory(Path.Combine(channel, "sub"));
            File.WriteAllText(Path.Combine(channel, "sub", "b.txt"), "beta");
            string logo = Path.Combine(NewFolder(), "logo.png");
            WritePng(logo, System.Drawing.Color.Red);
            Field<TextBox>(form, "nameTextBox").Text = "Demo";
            Field<TextBox>(form, "versionTextBox").Text = "1.2.3";
            Field<TextBox>(form, "descriptionTextBox").Text = "About <Demo>";
            Field<TextBox>(form, "linkTextBox").Text = "http://example.com/";
            Field<TextBox>(form, "imagePathTextBox").Text = logo;
            Field<TextBox>(form, "pluginFolderTextBox").Text = channel;
            Field<TextBox>(form, "outputFolderTextBox").Text = output;
            return temp;
        }

        [Fact]
        public void PackageWritesHeaderThenZipWithManifestAndChannelFiles()
        {
            string output = NewFolder();
            FillForPackage(output);
            Call(form, "PackageClick", null, EventArgs.Empty);

            // The file name is Name_Version.pkg, so "Demo" and "1.2.3" give Demo_1.2.3.pkg.
            string package = Path.Combine(output, "Demo_1.2.3.pkg");
            Assert.Contains("Package created: " + package, Log);
            byte[] bytes = File.ReadAllBytes(package);
            // The package begins with a 512-byte header of zeros, and the zip archive starts right
            // after it at offset 512.
            Assert.All(bytes.Take(512), b => Assert.Equal(0, b));
            using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes, 512, bytes.Length - 512)))
            {
                // Directory entries end in "/" and are dropped. An ordinal sort puts manifest/
                // before plugin/, and the sub folder keeps its relative path.
                string[] names = zip.Entries.Select(e => e.FullName).Where(n => !n.EndsWith("/")).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { "manifest/info.xml", "manifest/logo.png", "plugin/a.txt", "plugin/sub/b.txt" }, names);
                XmlDocument manifest = new XmlDocument();
                manifest.Load(zip.GetEntry("manifest/info.xml").Open());
                XmlElement root = manifest.DocumentElement;
                Assert.Equal("pluginmanifest", root.Name);
                Assert.Equal("1", root.GetAttribute("version"));
                Assert.Equal("Demo", root["displayname"].InnerText);
                // The description goes in a CDATA section, so "<Demo>" comes back literally.
                Assert.IsType<XmlCDataSection>(root["description"].FirstChild);
                Assert.Equal("About <Demo>", root["description"].InnerText);
                Assert.Equal("1.2.3", root["version"].InnerText);
                Assert.Equal("http://example.com/", root["link"].InnerText);
                Assert.Equal("0", root["requireslogin"].InnerText);
            }
        }

        [Theory]
        [InlineData("linkTextBox", "not a link", "Invalid URI")]
        [InlineData("versionTextBox", "one", "Version")]
        [InlineData("imagePathTextBox", "/no/such/logo.png", "Image missing: /no/such/logo.png")]
        [InlineData("imagePathTextBox", "JPG", "The image must be a PNG file: ")]
        [InlineData("outputFolderTextBox", "/no/such/output", "Output directory not found: /no/such/output")]
        [InlineData("pluginFolderTextBox", "/no/such/channel", "Plugin directory not found: /no/such/channel")]
        public void BadInputIsLoggedAndNothingIsWritten(string field, string value, string message)
        {
            string output = NewFolder();
            FillForPackage(output);
            // "JPG" is only a marker. It is replaced by a real PNG file named .jpg, so the
            // rejection must come from the extension and not the content. The expected message
            // ends at ": " because the path differs on every run.
            if (value == "JPG")
            {
                value = Path.Combine(NewFolder(), "logo.jpg");
                WritePng(value, System.Drawing.Color.Blue);
            }
            Field<TextBox>(form, field).Text = value;
            Call(form, "PackageClick", null, EventArgs.Empty);

            Assert.Contains("Error: ", Log);
            Assert.Contains(message, Log);
            // A missing output folder can receive nothing, so for that case the temp folder is
            // searched instead.
            Assert.Empty(Directory.GetFiles(field == "outputFolderTextBox" ? Path.GetTempPath() : output, "Demo_*"));
        }

        /// <summary>
        /// The browse handlers show a modal dialog and block. A WinForms timer still ticks inside
        /// the modal loop, polling every 100 ms for the dialog; it stops once the dialog is found,
        /// then answers it. It must be armed before the call that opens the dialog.
        /// </summary>
        private static void WhenDialogOpens(Action<Form> answer)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "DialogForm");
                if (dialog == null)
                    return;
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
        }

        private static void Choose(Form dialog, string file)
        {
            // Depends on the dialog's control order: the second combo box takes the file name.
            dialog.Controls.OfType<ComboBox>().ElementAt(1).Text = file;
            dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
        }

        [Fact]
        public void ChosenLogoIsShownAndAFileThatIsNoImageIsLogged()
        {
            string logo = Path.Combine(NewFolder(), "logo.png");
            WritePng(logo, System.Drawing.Color.Red);
            WhenDialogOpens(dialog => Choose(dialog, logo));
            Call(form, "BrowseImageClick", null, EventArgs.Empty);
            Assert.Equal(logo, Field<TextBox>(form, "imagePathTextBox").Text);
            Assert.NotNull(Field<PictureBox>(form, "imagePictureBox").Image);

            // A file named .png that holds text must be refused by its content. The field keeps
            // the earlier logo.
            string text = Path.Combine(NewFolder(), "notes.png");
            File.WriteAllText(text, "not an image");
            WhenDialogOpens(dialog => Choose(dialog, text));
            Call(form, "BrowseImageClick", null, EventArgs.Empty);
            Assert.Equal(logo, Field<TextBox>(form, "imagePathTextBox").Text);
            // The successful pick logs nothing, so the log begins with this error.
            Assert.StartsWith("Error: ", Log);
        }

        [Fact]
        public void ChosenOutputFolderGoesIntoItsField()
        {
            WhenDialogOpens(delegate(Form dialog)
            {
                TreeView tree = dialog.Controls.OfType<TreeView>().First();
                // Picks the "Personal" node under the first root node, which must match
                // Environment.SpecialFolder.Personal.
                tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Personal");
                dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            Call(form, "BrowseOutputClick", null, EventArgs.Empty);
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Field<TextBox>(form, "outputFolderTextBox").Text);
        }

        [Fact]
        public void HelpThatNoBrowserCanOpenIsLogged()
        {
            // An empty folder as PATH leaves no browser to start. PATH is process-wide, so it is
            // restored in finally even if the call throws.
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", NewFolder());
            try
            {
                Call(form, "HelpClick", null, EventArgs.Empty);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.Contains("Can't launch http://www.playon.tv/channelpackager/help", Log);
        }

        [Fact]
        public void ClosingTheWindowRemovesTheTempFolder()
        {
            // The folder holds a file, so closing must remove it recursively.
            string temp = NewFolder();
            File.WriteAllText(Path.Combine(temp, "x.txt"), "x");
            SetField(form, "tempDirectory", temp);
            form.Show();
            form.Close();
            Assert.False(Directory.Exists(temp));
        }
    }
}
