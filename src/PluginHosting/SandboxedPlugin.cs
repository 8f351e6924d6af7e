using System;
using System.Runtime.CompilerServices;
using BackgroundLoading;
using MediaMallTechnologies.PlayOn.Plugin;
using PluginLoading;
using PluginServiceLocators;
using Sandbox;
using StrongNames;

namespace PluginHosting
{
    internal class SandboxedPlugin : AsyncLoader<SandboxedPlugin>
    {
        private readonly string path;
        private readonly AppDomainSandbox.TrustLevel trustLevel;
        private readonly LoadMode mode;
        private PluginSettings settings;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SandboxedPlugin(string path, AppDomainSandbox.TrustLevel trustLevel, LoadMode mode)
        {
            this.path = path;
            this.trustLevel = trustLevel;
            this.mode = mode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PluginSettings GetSettings()
        {
            return settings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Load()
        {
            AppDomain domain = null;
            try
            {
                // The level returned by the check, not the one requested, decides the sandbox's
                // permissions.
                AppDomainSandbox.TrustLevel level = new StrongNameChecker().CheckTrustLevel(path, trustLevel);
                domain = AppDomainSandbox.CreateSandbox(path, level);
                // The loader is created inside the sandbox, and calls on it are proxied across the
                // domain boundary.
                PluginLoader loader = (PluginLoader)domain.CreateInstanceFromAndUnwrap(typeof(PluginLoader).Assembly.Location, typeof(PluginLoader).FullName);
                loader.LoadPlugin(path, mode, PrimaryServiceLocator.Instance);
                settings = loader.Settings;
                FinishLoad(LoadState.Loaded, null);
            }
            catch (Exception ex)
            {
                // Domain is null if checking or creation threw, so only a domain that exists is
                // unloaded. FinishLoad runs before the rethrow so the Failed state is recorded
                // either way.
                if (domain != null)
                    AppDomainSandbox.UnloadSandbox(domain.FriendlyName);
                FinishLoad(LoadState.Failed, ex);
                throw;
            }
        }
    }
}
