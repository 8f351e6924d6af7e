/*
 * Loads a plugin assembly from a file's raw bytes, works out which of its types supply settings, a
 * provider and a director, and creates and initializes the objects the requested load kind needs.
 * With an empty mode name it scans every concrete class, trying attribute-marked types before
 * types that implement the older PlayOn interfaces. With a mode name it resolves that one named
 * type. Settings are built before any provider or director, and those are then initialized with
 * them. The results and the assembly's key, key token and name are left in public fields for the
 * caller to read.
 */
using System;
using System.IO;
using System.Reflection;
using MediaMallTechnologies.Plugin;
using MediaMallTechnologies.PlayOn.Plugin;
using PluginHostFactories;
using Plugins.Registry;
using Settings.Provider;
using SharedMediaProviders;
using LoadKind = PluginHosting.LoadMode.LoadKind;

namespace PluginLoading {
    internal class PluginLoader : MarshalByRefObject {
        /// <summary>
        /// Filled from the loaded assembly's name near the end of LoadPlugin.
        /// </summary>
        public byte[] PublicKey;
        public byte[] PublicKeyToken;
        public string AssemblyTitle;
        /// <summary>
        /// These hold simple type names in discovery mode, but hold the caller's mode name as given
        /// in named mode.
        /// </summary>
        public string ProviderTypeName;
        public string SettingsTypeName;
        public string DirectorClassName;

        /// <summary>
        /// Results of LoadPlugin; only the ones that match the load kind are set, and the rest stay
        /// null.
        /// </summary>
        public PluginProvider Provider;
        public PluginSettings Settings;
        public PluginDirector Director;

        #region public methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadPlugin(String path, PluginHosting.LoadMode mode, PluginHostFactory hostFactory) {
            bool isLegacy = false;
            Type providerType = null;
            Type settingsType = null;
            Type directorType = null;
            ProviderAttribute providerAttribute = null;
            SettingsAttribute settingsAttribute = null;
            DirectorAttribute directorAttribute = null;
            Assembly assembly;

            // The whole file is read into memory and loaded from bytes, so the file is not held
            // open once the stream closes; the Int32 cast limits this to files under 2 GB.
            using (FileStream stream = File.OpenRead(path)) {
                using (BinaryReader reader = new BinaryReader(stream)) {
                    assembly = Assembly.Load(reader.ReadBytes((Int32)reader.BaseStream.Length));
                }
            }

            // An empty mode name selects discovery mode, which scans the whole assembly; otherwise
            // the name picks one type for the kind given by the mode.
            if (String.IsNullOrEmpty(mode.Name)) {
                Type[] types = assembly.GetTypes();
                for (Int32 i = 0; i < types.Length; i++) {
                    Type type = types[i];
                    // Interfaces, structs and abstract classes cannot be instantiated, so they are
                    // skipped.
                    if (!type.IsClass || type.IsAbstract)
                        continue;

                    // Checks run in a fixed order and each match ends the checks for that type, so
                    // a type with both a provider and a settings attribute counts only as a
                    // provider. If several types fit one role, the last one wins.
                    Object[] attributes = type.GetCustomAttributes(typeof(ProviderAttribute), false);
                    if (attributes.Length != 0) {
                        providerAttribute = attributes[0] as ProviderAttribute;
                        providerType = type;
                        continue;
                    }

                    attributes = type.GetCustomAttributes(typeof(SettingsAttribute), false);
                    if (attributes.Length != 0) {
                        settingsAttribute = attributes[0] as SettingsAttribute;
                        settingsType = type;
                        continue;
                    }

                    attributes = type.GetCustomAttributes(typeof(DirectorAttribute), false);
                    if (attributes.Length != 0) {
                        directorAttribute = attributes[0] as DirectorAttribute;
                        directorType = type;
                        continue;
                    }

                    // GetInterface matches on the interface's full name with case ignored. A
                    // provider or settings type found this way sets isLegacy for the whole load,
                    // even if other roles were found by attribute.
                    if (type.GetInterface(typeof(IPlayOnProvider).FullName, true) != null) {
                        isLegacy = true;
                        providerType = type;
                        continue;
                    }

                    if (type.GetInterface(typeof(IPlayOnProviderSettings).FullName, true) != null) {
                        isLegacy = true;
                        settingsType = type;
                    }
                }

                // Provider and settings types are both required, whether found by attribute or by
                // interface; a director is optional.
                if (providerType == null || settingsType == null)
                    throw new Exception(String.Format(ResourceStrings.StringLookup.GetString2(19890), Path.GetFileName(path)));

                this.ProviderTypeName = providerType.Name;
                this.SettingsTypeName = settingsType.Name;
                if (directorType != null)
                    this.DirectorClassName = directorType.Name;
            } else {
                // Only the role named by the mode is resolved here, so the other types and
                // attributes stay null. The name is passed to assembly.GetType as given.
                switch (mode.GetKind()) {
                    case LoadKind.Settings:
                        this.SettingsTypeName = mode.Name;
                        settingsType = assembly.GetType(SettingsTypeName);
                        settingsAttribute = SettingsAttribute.Create(settingsType);
                        break;
                    case LoadKind.Provider:
                        this.ProviderTypeName = mode.Name;
                        providerType = assembly.GetType(ProviderTypeName);
                        providerAttribute = ProviderAttribute.Create(providerType);
                        break;
                    case LoadKind.Director:
                        this.DirectorClassName = mode.Name;
                        directorType = assembly.GetType(DirectorClassName);
                        directorAttribute = DirectorAttribute.Create(directorType);
                        break;
                }
            }

            AssemblyName assemblyName = assembly.GetName();
            this.PublicKey = assemblyName.GetPublicKey();
            this.PublicKeyToken = assemblyName.GetPublicKeyToken();
            // The version string is used only by the legacy path below.
            String version = assemblyName.Version.ToString();
            this.AssemblyTitle = assemblyName.Name;

            // On the legacy path the settings object is created and wrapped for every kind, but a
            // provider is only created when the kind is Provider. Both returns come before the
            // last line, so Info.Module is not assigned on this path.
            if (isLegacy) {
                IPlayOnProviderSettings legacySettings = Activator.CreateInstance(settingsType) as IPlayOnProviderSettings;
                PluginHost host = hostFactory.Create(legacySettings.ID, legacySettings.Name);
                PluginInfo info = new RegistryOptionsPlugin(legacySettings, host, path, version);
                Settings = new ProviderPluginSettings(legacySettings);
                Settings.Initialize(info);

                if (mode.GetKind() != LoadKind.Provider)
                    return;

                // The provider is created by its full type name through the assembly, then wrapped
                // so it can be used as a PluginProvider.
                IPlayOnProvider legacyProvider = assembly.CreateInstance(providerType.FullName) as IPlayOnProvider;
                Provider = new SharedMediaProvider(legacyProvider);
                Provider.Initialize(Settings);
                return;
            }

            // For Provider and Director kinds the settings type comes from that attribute's
            // SettingsType, not from the scan. A settings type found by the scan is used only when
            // the kind is Settings.
            switch (mode.GetKind()) {
                case LoadKind.Settings:
                    Settings = CreateSettings(hostFactory, path, assembly, settingsType, settingsAttribute);
                    break;
                case LoadKind.Provider:
                    Settings = CreateSettings(hostFactory, path, assembly, providerAttribute.SettingsType);
                    Provider = Activator.CreateInstance(providerType) as PluginProvider;
                    Provider.Initialize(Settings);
                    break;
                case LoadKind.Director:
                    Settings = CreateSettings(hostFactory, path, assembly, directorAttribute.SettingsType);
                    Director = Activator.CreateInstance(directorType) as PluginDirector;
                    Director.Initialize(Settings);
                    break;
            }

            // Records the plugin's file path on the settings' info once loading has succeeded.
            Settings.Info.Module = path;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static PluginSettings CreateSettings(Object hostFactory, Object path, Object assembly, Type settingsType) {
            // Builds the settings attribute from the type itself, for callers that only have the
            // type.
            return CreateSettings(hostFactory, path, assembly, settingsType, SettingsAttribute.Create(settingsType));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static PluginSettings CreateSettings(Object hostFactory, Object path, Object assembly, Type settingsType, Object attribute) {
            SettingsAttribute settingsAttribute = (SettingsAttribute)attribute;
            PluginHost host = ((PluginHostFactory)hostFactory).Create(settingsAttribute.ID, settingsAttribute.Name);
            PluginInfo info = new PluginInfo(host, (String)path, (Assembly)assembly, settingsAttribute);
            PluginSettings settings = Activator.CreateInstance(settingsType) as PluginSettings;
            settings.Initialize(info);
            return settings;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object InitializeLifetimeService() {
            return null;
        }

        #endregion public methods
    }
}
