/*
 * Reads and writes single section/key values in the file named by filePath through native
 * profile-string calls.
 */
using System.Text;

namespace IniFiles
{
    class IniFile
    {
        /// <summary>
        /// Both methods pass this on unchanged as the target file, so it must be set before either
        /// is called.
        /// </summary>
        public string filePath;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteValue(string section, string key, string val)
        {
            NativeMethods.WritePrivateProfileString(section, key, val, this.filePath);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string ReadValue(string section, string key)
        {
            StringBuilder RetVal = new StringBuilder(255);
            // A missing key yields the empty-string default, and 255 matches the builder's
            // capacity.
            NativeMethods.GetPrivateProfileString(section, key, string.Empty, RetVal, 255, this.filePath);
            return RetVal.ToString();
        }
    }
}
