/*
 * Adapts a provider's IPlayOnProviderSettings to PluginSettings. It passes login tests and update
 * checks through to the provider. It also builds the options dialog around a control that the
 * provider supplies.
 */
using MediaMallTechnologies.Plugin;
using System;
using System.Windows.Forms;
using MediaMallTechnologies.PlayOn.Plugin;
using System.Drawing.Imaging;
using Options.Credentials;
using SettingsDialogs;
namespace Settings.Provider
{
    class ProviderPluginSettings : PluginSettings
    {
        private IPlayOnProviderSettings settings;

        public ProviderPluginSettings(IPlayOnProviderSettings settings)
        {
            this.settings = settings;
        }

        public override bool VerifyLoginCredentials(string username, string password)
        {
            return this.settings.TestLogin(username, password);
        }
        public override Uri GetAvailableUpdateUri()
        {
            // Null or empty means no update and gives null; other text must be an absolute URI,
            // otherwise the Uri constructor throws.
            string downloadUri = this.settings.CheckForUpdate();
            if (!string.IsNullOrEmpty(downloadUri))
            {
                return new Uri(downloadUri);
            }
            
            return null;
        }
  
        protected override System.Windows.Forms.Form GetOptionsForm()
        {
            
                var configForm = new ConfirmDialog(this.Info.Name + " Settings");
                // The provider control edits this same collection, so changes land directly in
                // Info.Options.
                var options = (Info.Options as CredentialOptions);

                // The dialog's OnWorkFinished is passed so the provider control can signal that
                // editing is done.
                var userControl = settings.ConfigureOptions(options.Values, new EventHandler(configForm.OnWorkFinished));
                configForm.HostControl(userControl);

                return configForm;
         
        }
	}
}
