using System.Runtime.CompilerServices;
using MediaMallTechnologies.Plugin;
using MediaMallTechnologies.PlayOn.Plugin;

namespace SharedMediaProviders
{
    internal class SharedMediaProvider : PluginProvider
    {
        private readonly IPlayOnProvider provider;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SharedMediaProvider(IPlayOnProvider provider)
        {
            this.provider = provider;
        }
    }
}
