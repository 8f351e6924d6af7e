/*
 * Persists credential options as a small XML document stored through the host's RegistryService
 * under the name "Options". LoadOptions parses the stored XML back into a name-value collection.
 * StoreOptions serializes the collection, skipping some keys. CopyOptions duplicates the
 * collection.
 */
using System;
using MediaMallTechnologies.PlayOn.Plugin;
using MediaMallTechnologies.Plugin;
using System.Collections.Specialized;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using Options.Credentials;
using ResourceStrings;
namespace Plugins.Registry
{
    [Serializable]
    class RegistryOptionsPlugin : PluginInfo
    {
        public RegistryOptionsPlugin()
        {
        }

        public RegistryOptionsPlugin(IPlayOnProviderSettings settings, PluginHost host, string path, string version)
            : base(host, path, settings.ID, settings.Name, settings.Description, settings.Link, settings.Image, true, version)
        {
        }

        internal override PluginOptions LoadOptions()
        {
			NameValueCollection opts = new NameValueCollection();
			try
			{
				string buf = Host.GetService< RegistryService>().Read(this, "Options") as string;
				if (!String.IsNullOrEmpty(buf))
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(buf);
					// Each child element of any options element becomes one entry, named by its
					// tag, with its inner text as the value.
					foreach (XmlNode node in doc.SelectNodes("//options/*"))
					{
						// Add appends rather than replaces, so repeated tags give one key with
						// several values.
						opts.Add(node.Name, node.InnerText);
					}
				}
			}
			catch (Exception e)
			{
				// After a read or parse failure, the options returned hold only the entries
				// collected before the error.
				Host.Log("ChannelPackager LoadOptions exception: " + e);
			}
            // Missing or empty stored text yields empty options rather than null.
            return new CredentialOptions(opts);
        }

        internal override void StoreOptions(PluginOptions c)
        {
            try
            {
                CredentialOptions options = c as CredentialOptions;
                using (StringWriter sw = new StringWriter())
                {
                    using (XmlTextWriter writer = new XmlTextWriter(sw))
                    {
                        writer.WriteStartElement("options");
                        for (int i = 0; i < options.Values.Count; i++)
                        {
                            string key = options.Values.GetKey(i);
                            // Keys containing this looked-up substring are logged and left out of
                            // the XML, so they are not restored on the next load.
                            if (key.IndexOf(StringLookup.GetString2(876)) != -1)
                            {
                                Host.Log(StringLookup.GetString2(7114) + key + StringLookup.GetString2(7180));
                                continue;
                            }
                            writer.WriteStartElement(key);
                            // Get(i) joins multiple values with commas, so they come back as one
                            // value when reloaded.
                            writer.WriteString(options.Values.Get(i));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.Flush();
						Host.GetService<RegistryService>().Write(this, "Options", sw.ToString());

                    }
                }
            }
            catch {}
        }

		internal override PluginOptions CopyOptions(PluginOptions c)
		{
			CredentialOptions options = c as CredentialOptions;
			// The new collection copies the entries, so edits to the copy leave the original
			// options unchanged.
			return new CredentialOptions(new NameValueCollection(options.Values));
		}
    }
}
