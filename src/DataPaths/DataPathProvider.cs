/*
 * Resolves the data and cache folders under an install subfolder and creates them on demand. The
 * static constructor runs the shared startup initialisation before it builds the one instance that
 * Instance returns. Every folder path starts from the base class's GetInstallFolder and passes
 * through this class's override, so the data and cache folders always sit inside that subfolder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DataPaths
{
    class DataPathProvider : PathSettings.BasePathProvider
    {
        private static readonly DataPathProvider instance;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static DataPathProvider()
        {
            AppStartup.Bootstrap.Initialize();
            instance = new DataPathProvider();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static DataPathProvider Instance()
        {
            return instance;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override string GetRegistrySubKey()
        {
            return ResourceStrings.StringLookup.GetString2(750);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetInstallFolder()
        {
            return System.IO.Path.Combine(base.GetInstallFolder(), ResourceStrings.StringLookup.GetString2(732));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetDataFolder()
        {
            return System.IO.Path.Combine(GetInstallFolder(), ResourceStrings.StringLookup.GetString2(844));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetCacheFolder()
        {
            return System.IO.Path.Combine(GetInstallFolder(), ResourceStrings.StringLookup.GetString2(862));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string NormalizePath(string path)
        {
            // Lowercases the path using the current culture, then replaces two different looked-up
            // substrings with the same replacement, so both forms compare equal afterwards. A null
            // path throws from ToLower.
            return path.ToLower().Replace(ResourceStrings.StringLookup.GetString2(876), ResourceStrings.StringLookup.GetString2(882)).Replace(ResourceStrings.StringLookup.GetString2(888), ResourceStrings.StringLookup.GetString2(882));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EnsureFolder(string path)
        {
            // Any exception from the check or the creation is discarded, so the Ensure methods
            // return normally whether or not the folder exists afterwards.
            try
            {
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
            }
            catch { }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void EnsureDataFolder()
        {
            EnsureFolder(GetDataFolder());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void EnsureCacheFolder()
        {
            EnsureFolder(GetCacheFolder());
        }
    }
}
