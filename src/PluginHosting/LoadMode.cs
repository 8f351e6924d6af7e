using System;
using System.Runtime.CompilerServices;

namespace PluginHosting
{
    /// <summary>
    /// Serializable so it can be passed by value into the sandbox domain's loader.
    /// </summary>
    [Serializable]
    internal class LoadMode
    {
        internal enum LoadKind
        {
            Settings,
            Provider,
            Director
        }

        /// <summary>
        /// A null name makes the loader scan the assembly for its types instead of loading one
        /// named type.
        /// </summary>
        public static readonly LoadMode Normal = new LoadMode(null, LoadKind.Settings);

        private readonly string name;
        private readonly LoadKind kind;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoadMode(string name, LoadKind kind)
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
        public LoadKind GetKind()
        {
            return kind;
        }
    }
}
