using System;
using System.Runtime.CompilerServices;

namespace PluginHosting
{
    [Serializable]
    internal class LoadMode
    {
        internal enum LxYyeofa3KWYVHikGaE
        {
            Settings,
            Provider,
            Director
        }

        public static readonly LoadMode Normal = new LoadMode(null, LxYyeofa3KWYVHikGaE.Settings);

        private readonly string name;
        private readonly LxYyeofa3KWYVHikGaE kind;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoadMode(string name, LxYyeofa3KWYVHikGaE kind)
        {
            this.name = name;
            this.kind = kind;
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return name; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LxYyeofa3KWYVHikGaE GovaeVq8qS()
        {
            return kind;
        }
    }
}
