using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace AppStartup
{
    internal static class Bootstrap
    {
        private static volatile bool initialized;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            // Repeat calls do nothing. Concurrent first calls may both assign the same path.
            if (initialized)
                return;
            Diagnostics.Logger.LogFilePath = Path.Combine(Path.GetTempPath(), "ChannelPackager.log");
            initialized = true;
        }
    }
}
