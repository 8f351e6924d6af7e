using System.Runtime.InteropServices;

namespace PlatformInfo
{
    internal static class StringUtilities
    {
        /// <summary>
        /// Direct import of the Win32 metric query; index selects which metric is returned.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(int index);
    }
}
