using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PlatformInfo
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Field order and sizes must match the native structure exactly. Sequential layout and the
        /// 128-character inline string are what keep the offsets aligned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OsVersionInfo
        {
            public int OsVersionInfoSize;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CSDVersion;
            public short ServicePackMajor;
            public short ServicePackMinor;
            public short SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetVersionExW")]
        private static extern bool GetVersionEx(ref OsVersionInfo versionInfo);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetOsVersionInfo(ref OsVersionInfo versionInfo)
        {
            // The guard keeps the kernel32 call off non-NT platforms, where callers get false
            // instead. Callers must set OsVersionInfoSize to the marshalled size first, or the
            // native call fails.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }
            return GetVersionEx(ref versionInfo);
        }
    }
}
