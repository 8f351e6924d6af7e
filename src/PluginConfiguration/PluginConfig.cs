/*
 * Builds plugin settings from a Lua script file and runs the script snippets it declares for the
 * login check, the update lookup and the options form. The constructor executes the file once on a
 * long-lived bridge, reads its globals into fields and a PluginStub, then passes that stub to
 * Initialize. The other hooks each create a fresh bridge, seed globals, execute the stored script
 * text and convert the first return value. Any exception in a hook becomes false or null.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using MediaMallTechnologies.PlayOn.Plugin;
using System.Runtime.CompilerServices;

namespace PluginConfiguration
{
    internal class PluginConfig : MediaMallTechnologies.PlayOn.Plugin.PluginSettings
    {
        /// <summary>
        /// These hold script source text read from string globals; a global holding a Lua function
        /// or any other non-string value becomes null.
        /// </summary>
        private string verifyCredentialsFunction, updateUriFunction, optionsFormFunction, helpUrl, supportUrl;
        private ScriptBridge.LuaBridge sessionHost;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PluginConfig(string path)
        {
            // Messages from this bridge are passed to Log only while base.Info is non-null;
            // otherwise they are discarded.
            sessionHost = new ScriptBridge.LuaBridge(delegate(string message) { if (base.Info != null) base.Log(message); });
            ScriptBridge.LuaBridge.LuaState state = sessionHost.GetLuaState();
            // The whole file runs before any global is read, and a missing file or a script error
            // throws out of the constructor.
            state.DoString(System.IO.File.ReadAllText(path));
            verifyCredentialsFunction = state["verifylogin"] as string;
            updateUriFunction = state["updateuri"] as string;
            optionsFormFunction = state["optionsform"] as string;
            helpUrl = state["helpurl"] as string;
            supportUrl = state["supporturl"] as string;
            PluginStubs.PluginStub info = new PluginStubs.PluginStub();
            info.ID = state["id"] as string;
            info.Name = state[ResourceStrings.StringLookup.GetString2(1046)] as string;
            info.Version = state[ResourceStrings.StringLookup.GetString2(1092)] as string;
            info.Description = state[ResourceStrings.StringLookup.GetString2(1066)] as string;
            info.Link = state["link"] as string;
            // Enabled unless the global is exactly the boolean false. A missing global (null),
            // true, or a string such as "no" all give true.
            info.Enabled = !false.Equals(state["enabled"]);
            info.Module = path;
            string image = state["image"] as string;
            // The image name is resolved against the script file's own directory, so the script
            // names a file relative to itself.
            if (!string.IsNullOrEmpty(image))
                using (System.Drawing.Image logo = System.Drawing.Image.FromFile(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), image)))
                    info.Image = logo;
            // Create takes both ID and Name, so the host is built only after both have been read
            // from the script.
            info.Host = PluginServiceLocatorsB.SecondaryServiceLocator.Instance.Create(info.ID, info.Name);
            Initialize(info);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScriptBridge.LuaBridge GetSessionHost()
        {
            return sessionHost;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool VerifyLoginCredentials(string userName, string password)
        {
            try
            {
                if (!string.IsNullOrEmpty(verifyCredentialsFunction))
                {
                    // A new bridge per call means the user name and password are never placed in
                    // sessionHost. The first return value must be a boolean; anything else throws,
                    // is caught, and yields false.
                    ScriptBridge.LuaBridge bridge = new ScriptBridge.LuaBridge(new ScriptBridge.LuaBridge.LogHandler(base.Log));
                    bridge.GetLuaState()[ResourceStrings.StringLookup.GetString2(7308)] = userName;
                    bridge.GetLuaState()[ResourceStrings.StringLookup.GetString2(7328)] = password;
                    try
                    {
                        return (bool)bridge.GetLuaState().DoString(verifyCredentialsFunction)[0];
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // The finally block clears both globals even when the script throws.
                        bridge.GetLuaState()[ResourceStrings.StringLookup.GetString2(7308)] = null;
                        bridge.GetLuaState()[ResourceStrings.StringLookup.GetString2(7328)] = null;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Uri GetAvailableUpdateUri()
        {
            try
            {
                if (!string.IsNullOrEmpty(updateUriFunction))
                {
                    ScriptBridge.LuaBridge bridge = new ScriptBridge.LuaBridge(new ScriptBridge.LuaBridge.LogHandler(base.Log));
                    // A non-string or empty first result gives null. A string that is not an
                    // absolute URI makes the Uri constructor throw, which is caught and also gives
                    // null.
                    string updateUri = bridge.GetLuaState().DoString(updateUriFunction)[0] as string;
                    if (!string.IsNullOrEmpty(updateUri))
                    {
                        return new Uri(updateUri);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Form GetOptionsForm()
        {
            try
            {
                SettingsDialogs.ConfirmDialog dialog = new SettingsDialogs.ConfirmDialog(base.Info.Name + ResourceStrings.StringLookup.GetString2(7348));
                ScriptBridge.LuaBridge bridge = new ScriptBridge.LuaBridge(new ScriptBridge.LuaBridge.LogHandler(base.Log));
                // The cast assumes the options are CredentialOptions; if they are not, the
                // exception is caught and no form is returned.
                NameValueCollection values = ((Options.Credentials.CredentialOptions)base.Info.Options).Values;
                bridge.GetLuaState()[ResourceStrings.StringLookup.GetString2(16916)] = values;
                EventHandler finishedHandler = new EventHandler(dialog.OnWorkFinished);
                // The script receives the option values and the dialog's OnWorkFinished handler as
                // globals. Its first return value must be a Control, which the dialog then hosts.
                bridge.GetLuaState()[ResourceStrings.StringLookup.GetString2(16956)] = finishedHandler;
                Control control = (Control)bridge.GetLuaState().DoString(optionsFormFunction)[0];
                dialog.HostControl(control);
                return dialog;
            }
            catch
            {
            }
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetHelpUrl()
        {
            return helpUrl;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSupportUrl()
        {
            return supportUrl;
        }
    }
}
