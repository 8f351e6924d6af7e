using System.Runtime.InteropServices;

namespace nxuQPcqiLNIK4kkWiR2
{
    internal static class StringUtilities
    {
        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        internal static extern int cU4rb283Vh(int index);
    }
}
