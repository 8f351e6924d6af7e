/*
 * Holds descriptive metadata for a package as mutable fields: text such as title, author, license
 * and contact details, a System.Version, enabled and hidden flags, a TargetPlatform and a
 * FileKind. Each value is read and written through a Get/Set method pair, except Description,
 * which is a property. No setter checks or converts its input, so null and empty strings are
 * stored exactly as given. A new instance holds null for every string and for the version, false
 * for both flags, and the type's default for the platform and channel values.
 */
using System;
using ArchiveExtraction;

namespace Configuration
{
    public class PackageInfo
    {

        private TargetPlatform platform;
        private string title;
        private string author;
        private string homepage;
        private bool isEnabled;
        /// <summary>
        /// The channel uses the FileKind type, which is why the ArchiveExtraction namespace is
        /// imported.
        /// </summary>
        private FileKind channel;
        private bool isHidden;
        /// <summary>
        /// Version is a reference type and is stored without copying, so the getter returns the
        /// same object the setter received; because System.Version is immutable, callers cannot
        /// alter the stored version through that reference.
        /// </summary>
        private Version version;
        private string packageName;
        private string copyright;
        private string description;
        private string license;
        private string website;
        private string supportEmail;
        public TargetPlatform GetPlatform()
        {
            return platform;
        }

        public void SetPlatform(TargetPlatform value)
        {
            platform = value;
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;
        }

        public string GetAuthor()
        {
            return author;
        }

        public void SetAuthor(string value)
        {
            author = value;
        }

        public string GetHomepage()
        {
            return homepage;
        }

        public void SetHomepage(string value)
        {
            homepage = value;
        }

        public bool GetIsEnabled()
        {
            return isEnabled;
        }

        public void SetIsEnabled(bool value)
        {
            isEnabled = value;
        }

        public FileKind GetChannel()
        {
            return channel;
        }

        public void SetChannel(FileKind value)
        {
            channel = value;
        }

        public bool GetIsHidden()
        {
            return isHidden;
        }

        public void SetIsHidden(bool value)
        {
            isHidden = value;
        }

        public Version GetVersion()
        {
            return version;
        }

        public void SetVersion(Version value)
        {
            version = value;
        }

        public string GetPackageName()
        {
            return packageName;
        }

        public void SetPackageName(string value)
        {
            packageName = value;
        }

        public string GetCopyright()
        {
            return copyright;
        }

        public void SetCopyright(string value)
        {
            copyright = value;
        }

        /// <summary>
        /// Unlike every other value here, the description is exposed as a property, so callers
        /// assign it directly instead of calling a setter method.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string GetLicense()
        {
            return license;
        }

        public void SetLicense(string value)
        {
            license = value;
        }

        public string GetWebsite()
        {
            return website;
        }

        public void SetWebsite(string value)
        {
            website = value;
        }

        public string GetSupportEmail()
        {
            return supportEmail;
        }

        public void SetSupportEmail(string value)
        {
            supportEmail = value;
        }
    }
}
