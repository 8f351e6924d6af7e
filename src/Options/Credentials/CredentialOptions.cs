/*
 * Presents a name-value collection as plugin options, mapping Username and Password onto its
 * "UserName" and "Password" entries. The collection is held by reference, so Values, the implicit
 * conversion and these properties all share one instance.
 */
using MediaMallTechnologies.PlayOn.Plugin;
using MediaMallTechnologies.Plugin;
using System.Collections.Specialized;

namespace Options.Credentials
{
    class CredentialOptions : PluginOptions
    {
        private NameValueCollection Options_;

        public CredentialOptions(NameValueCollection options)
        {
            Options_ = options;
        }

        public NameValueCollection Values
        {
            get
            {
                return Options_;
            }
        }

        public override string Username
        {
            get
            {
                // The indexer returns null when the key is absent; the setter replaces any
                // existing values under that key.
                return Options_["UserName"];
            }

            set
            {
                Options_["UserName"] = value;
            }
        }


        public override string Password
        {
            get
            {
                return Options_["Password"];
            }

            set
            {
                Options_["Password"] = value;
            }
        }

        /// <summary>
        /// Hands out the wrapped collection itself, not a copy.
        /// </summary>
        public static implicit operator NameValueCollection(CredentialOptions c)
        {
            return c.Options_;
        }



    }
}
