using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BackgroundLoading;
using DataPaths;
using MediaMallTechnologies.Plugin;
using MediaMallTechnologies.PlayOn.Plugin;
using Options.Credentials;
using PluginConfiguration;
using PluginServiceLocatorsB;
using ScriptPlugins;
using Settings.Provider;
using SettingsDialogs;
using Xunit;
using static ChannelPackager.Tests.TestSupport;

namespace ChannelPackager.Tests
{
    public class ScriptTests
    {
        /// <summary>
        /// Lua long strings ([[...]]) hold the bodies of the three hooks. optionsform reads
        /// UserName from the channel's options.
        /// </summary>
        private const string Hooks = "name = 'Hooked'\nid = 'hooked.channel'\nversion = '1.0'\n" +
            "verifylogin = [[return username == 'bob' and password == 'pw']]\n" +
            "updateuri = [[return 'http://example.com/update']]\n" +
            "optionsform = [[local box = TextBox.__new() box.Text = options['UserName'] return box]]\n";

        private readonly List<string> log = new List<string>();

        public ScriptTests()
        {
            SecondaryServiceLocator.Initialize();
            // Loader messages are collected in this list instead of the default log.
            AsyncLoader<ScriptPlugin>.Log = log.Add;
        }

        private static string Write(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Callers read the state right after StartLoader, so these tests need loading to have
        /// ended by then.
        /// </summary>
        private static ScriptPlugin Load(string path)
        {
            ScriptPlugin script = new ScriptPlugin(path);
            AsyncLoader<ScriptPlugin>.StartLoader(script);
            return script;
        }

        [Fact]
        public void ScriptEndsDisabledSkippedOrFailed()
        {
            string folder = NewFolder();
            // enabled = false gives Disabled and a syntax error gives Failed. The skip setting is
            // keyed by the script's path: set it for Skipped, clear it to load the script again.
            Assert.Equal(LoadState.Disabled, Load(Write(folder, "off.lua", "name = 'Off'\nid = 'off'\nenabled = false\n")).GetState());
            Assert.Equal(LoadState.Failed, Load(Write(folder, "broken.lua", "name = = 'x'")).GetState());
            string skipped = Write(folder, "skipped.lua", "name = 'Skipped'\nid = 'skipped'\n");
            DataPathProvider.Instance().WriteBoolSetting(skipped, true);
            Assert.Equal(LoadState.Skipped, Load(skipped).GetState());
            DataPathProvider.Instance().WriteBoolSetting(skipped, false);
            Assert.Equal(LoadState.Loaded, Load(skipped).GetState());
        }

        [Fact]
        public void ScriptHooksRunTheirLua()
        {
            PluginConfig config = new PluginConfig(Write(NewFolder(), "hooked.lua", Hooks));
            // Options are set before OptionsForm is built, so the script's text box shows "bob".
            config.Info.Options = new CredentialOptions(new NameValueCollection { { "UserName", "bob" } });

            Assert.True(config.VerifyLoginCredentials("bob", "pw"));
            Assert.False(config.VerifyLoginCredentials("bob", "wrong"));
            Assert.Equal(new Uri("http://example.com/update"), config.GetAvailableUpdateUri());
            ConfirmDialog dialog = (ConfirmDialog)config.OptionsForm;
            Assert.Equal("Hooked Settings", dialog.Text);
            Assert.Equal("bob", dialog.Controls[0].Text);
            dialog.Show();
            // Finishing the work closes the dialog with OK.
            dialog.OnWorkFinished(null, EventArgs.Empty);
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
        }

        [Fact]
        public void ScriptWithoutHooksAnswersNo()
        {
            // A script without hooks refuses every login and offers no update.
            PluginConfig config = new PluginConfig(Write(NewFolder(), "plain.lua", "name = 'Plain'\nid = 'plain'\n"));
            Assert.False(config.VerifyLoginCredentials("bob", "pw"));
            Assert.Null(config.GetAvailableUpdateUri());
        }

        /// <summary>
        /// Older settings interface: its Click handler calls onFinished, so clicking the button
        /// ends the dialog.
        /// </summary>
        private class Legacy : IPlayOnProviderSettings
        {
            public string ID { get { return "legacy"; } }
            public string Name { get { return "Legacy"; } }
            public string Description { get { return null; } }
            public string Link { get { return null; } }
            public Image Image { get { return null; } }
            public bool TestLogin(string username, string password) { return password == "pw"; }
            public string CheckForUpdate() { return "http://example.com/legacy"; }
            public Control ConfigureOptions(NameValueCollection options, EventHandler onFinished)
            {
                Button button = new Button();
                button.Text = options["UserName"];
                button.Click += onFinished;
                return button;
            }
        }

        [Fact]
        public void LegacyHooksGoThroughItsSettings()
        {
            Plugins.Registry.RegistryOptionsPlugin info = new Plugins.Registry.RegistryOptionsPlugin(new Legacy(),
                SecondaryServiceLocator.Instance.Create("legacy", "Legacy"), "legacy.plugin", "1.0");
            ProviderPluginSettings settings = new ProviderPluginSettings(new Legacy());
            // Initialize ties the settings to info, so the options set next reach
            // ConfigureOptions.
            settings.Initialize(info);
            info.Options = new CredentialOptions(new NameValueCollection { { "UserName", "ann" } });

            Assert.True(settings.VerifyLoginCredentials("ann", "pw"));
            Assert.Equal(new Uri("http://example.com/legacy"), settings.GetAvailableUpdateUri());
            ConfirmDialog dialog = (ConfirmDialog)settings.OptionsForm;
            Assert.Equal("Legacy Settings", dialog.Text);
            dialog.Show();
            ((Button)dialog.Controls[0]).PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
        }

        [Fact]
        public void BatchWaitsForItsScriptsAfterAnEarlierLoad()
        {
            string folder = NewFolder();
            Assert.Equal(LoadState.Loaded, Load(Write(folder, "quick.lua", "name = 'Quick'\nid = 'quick'\n")).GetState());
            ScriptPlugin slow = new ScriptPlugin(Write(folder, "slow.lua",
                "local x = 0\nfor i = 1, 1000000 do x = x + i end\nname = 'Slow'\nid = 'slow'\n"));

            AsyncLoader<ScriptPlugin>.LoadBatch(new List<AsyncLoader<ScriptPlugin>> { slow }, 30);

            Assert.Equal(LoadState.Loaded, slow.GetState());
        }

        [Fact]
        public void LoadAllLoadsEveryScriptOfTheDataFolder()
        {
            DataPathProvider.Instance().EnsureDataFolder();
            string folder = DataPathProvider.Instance().GetDataFolder();
            // The data folder is shared, so it is emptied first and only these three scripts
            // report.
            foreach (string old in Directory.GetFiles(folder))
                File.Delete(old);
            Write(folder, "one.lua", "name = 'One'\nid = 'one'\n");
            Write(folder, "two.lua", "name = 'Two'\nid = 'two'\nenabled = false\n");
            Write(folder, "three.lua", "name = ");
            Dictionary<string, LoadState> states = new Dictionary<string, LoadState>();
            List<string> results = new List<string>();

            ScriptPlugin.LoadAll(30, delegate(AsyncLoader<ScriptPlugin> loader, Exception e)
            {
                ScriptPlugin script = (ScriptPlugin)loader;
                // Callbacks are recorded under a lock. Only the loaded script produces a result.
                lock (states)
                {
                    states[Path.GetFileName(script.GetFilePath())] = loader.GetState();
                    if (script.GetResult() != null)
                        results.Add((string)script.GetResult());
                }
            }, new ScriptPlugin.ScriptCallback(config => "ready " + config.Info.Name));

            Assert.Equal(LoadState.Loaded, states["one.lua"]);
            Assert.Equal(LoadState.Disabled, states["two.lua"]);
            Assert.Equal(LoadState.Failed, states["three.lua"]);
            Assert.Equal(new[] { "ready One" }, results);
        }
    }
}
