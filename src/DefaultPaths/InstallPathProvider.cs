/*
 * Supplies install-location settings under its own registry subkey and names a settings file in
 * the install folder. It is built the same way as DataPathProvider: startup initialisation in the
 * static constructor, then one shared instance.
 */
using System.IO;

namespace DefaultPaths
{
    class InstallPathProvider : PathSettings.BasePathProvider
    {
        private static readonly InstallPathProvider instance;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static InstallPathProvider()
        {
            AppStartup.Bootstrap.Initialize();
            instance = new InstallPathProvider();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static InstallPathProvider Instance()
        {
            return instance;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override string GetRegistrySubKey()
        {
            return ResourceStrings.StringLookup.GetString2(654);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetSettingsFile()
        {
            // Uses the base GetInstallFolder, which this class does not override, with the same
            // lookup index 732 that DataPathProvider appends as its subfolder name.
            return System.IO.Path.Combine(GetInstallFolder(), ResourceStrings.StringLookup.GetString2(732));
        }
    }
}
