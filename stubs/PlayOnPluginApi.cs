// Stand-in for the PlayOn plugin API (the host's MediaMallTechnologies.PlayOn.Plugin / MediaMallTechnologies.Plugin
// assemblies): only the members Channel Packager calls. Channels compile against ChannelPackager.exe for these types.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace MediaMallTechnologies.Plugin
{
    public interface IPlayOnProvider
    {
    }

    public interface IPlayOnProviderSettings
    {
        string ID { get; }
        string Name { get; }
        string Description { get; }
        string Link { get; }
        Image Image { get; }
        bool TestLogin(string username, string password);
        string CheckForUpdate();
        Control ConfigureOptions(NameValueCollection options, EventHandler onFinished);
    }
}

namespace MediaMallTechnologies.PlayOn.Plugin
{
    public enum Quality
    {
        Off,
        Low,
        Medium,
        High,
        Max
    }

    public class ServiceCollection : Dictionary<Type, object>
    {
    }

    public abstract class PluginHost : MarshalByRefObject
    {
        public abstract NameValueCollection Options { get; }
        public abstract Quality Quality { get; }
        public abstract ServiceCollection Services { get; }
        public abstract void Log(string message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetService<T>()
        {
            return (T)Services[typeof(T)];
        }
    }

    public abstract class RegistryService : MarshalByRefObject
    {
        public abstract object Read(PluginInfo pluginInfo, string name);
        public abstract void Write(PluginInfo pluginInfo, string name, object val);
        public abstract void Delete(PluginInfo pluginInfo, string name);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public abstract class PluginOptions : MarshalByRefObject
    {
        public abstract string Username { get; set; }
        public abstract string Password { get; set; }
    }

    [Serializable]
    public class PluginInfo
    {
        private PluginOptions options;
        private byte[] image;

        public PluginHost Host { get; internal set; }
        public string ID { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public string Link { get; internal set; }
        public string Version { get; internal set; }
        public object Image
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return image == null ? null : new Bitmap(new System.IO.MemoryStream(image)); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                if (value != null)
                    ((Image)value).Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                image = value == null ? null : stream.ToArray();
            }
        }
        public bool Enabled { get; internal set; }
        public string Module { get; set; }

        protected PluginInfo()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected PluginInfo(PluginHost host, string path, string id, string name, string description, string link, object image,
            bool enabled, string version)
        {
            Host = host;
            Module = path;
            ID = id;
            Name = name;
            Description = description;
            Link = link;
            Image = image;
            Enabled = enabled;
            Version = version;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PluginInfo(PluginHost host, string path, Assembly assembly, SettingsAttribute settingsAttribute)
            : this(host, path, settingsAttribute.ID, settingsAttribute.Name, settingsAttribute.Description, settingsAttribute.Link,
                  LoadImage(assembly, settingsAttribute.Image), settingsAttribute.Enabled, assembly.GetName().Version.ToString())
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Image LoadImage(Assembly assembly, string image)
        {
            if (image == null || !image.StartsWith("res://"))
                return null;
            System.IO.Stream stream = assembly.GetManifestResourceStream(image.Substring("res://".Length));
            return stream == null ? null : System.Drawing.Image.FromStream(stream);
        }

        public PluginOptions Options
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (options == null)
                    options = LoadOptions();
                return options;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                StoreOptions(value);
                options = CopyOptions(value);
            }
        }

        internal virtual PluginOptions LoadOptions()
        {
            return null;
        }

        internal virtual void StoreOptions(PluginOptions options)
        {
        }

        internal virtual PluginOptions CopyOptions(PluginOptions options)
        {
            return options;
        }
    }

    public abstract class Plugin : MarshalByRefObject
    {
        public PluginInfo Info { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(PluginInfo info)
        {
            Info = info;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Log(string message)
        {
            Info.Host.Log(message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public abstract class PluginSettings : Plugin
    {
        public virtual bool VerifyLoginCredentials(string userName, string password)
        {
            return false;
        }

        public virtual Uri GetAvailableUpdateUri()
        {
            return null;
        }

        protected virtual Form GetOptionsForm()
        {
            return null;
        }

        public Form OptionsForm
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetOptionsForm(); }
        }
    }

    public abstract class PluginProvider : Plugin
    {
        public PluginSettings Settings { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Initialize(PluginSettings settings)
        {
            Settings = settings;
            Initialize(settings.Info);
        }
    }

    public abstract class PluginDirector : Plugin
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Initialize(PluginSettings settings)
        {
            Initialize(settings.Info);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SettingsAttribute : Attribute
    {
        public string Name { get; private set; }
        public string ID { get; private set; }
        public string Description { get; private set; }
        public string Image { get; private set; }
        public string Link { get; private set; }
        public bool Enabled { get; private set; }
        public Type OptionsType { get; private set; }

        protected SettingsAttribute()
        {
        }

        public SettingsAttribute(string name, string id, string description, string image, string link, bool enabled, Type optionsType)
        {
            Name = name;
            ID = id;
            Description = description;
            Image = image;
            Link = link;
            Enabled = enabled;
            OptionsType = optionsType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SettingsAttribute Create(Type type)
        {
            return (SettingsAttribute)GetCustomAttribute(type, typeof(SettingsAttribute));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ProviderAttribute : Attribute
    {
        public Type SettingsType { get; private set; }
        public Type DirectorType { get; private set; }

        public ProviderAttribute(Type settingsType, Type directorType)
        {
            SettingsType = settingsType;
            DirectorType = directorType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProviderAttribute Create(Type type)
        {
            return (ProviderAttribute)GetCustomAttribute(type, typeof(ProviderAttribute));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DirectorAttribute : Attribute
    {
        public Type SettingsType { get; private set; }

        public DirectorAttribute(Type settingsType)
        {
            SettingsType = settingsType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DirectorAttribute Create(Type type)
        {
            return (DirectorAttribute)GetCustomAttribute(type, typeof(DirectorAttribute));
        }
    }
}
