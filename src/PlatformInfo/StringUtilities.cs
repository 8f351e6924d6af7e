using System.Runtime.InteropServices;

namespace PlatformInfo
{
    internal static class StringUtilities
    {
        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        internal static extern int cU4rb283Vh(int index);
    }
}
