using System.Runtime.InteropServices;
using System.Text;

namespace IniFiles
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The explicit W entry points together with CharSet.Unicode marshal every string as
        /// UTF-16.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "WritePrivateProfileStringW")]
        internal static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileStringW")]
        internal static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
    }
}
