/*
 * Gives path providers a shared install-folder rule and on/off settings kept under
 * HKEY_LOCAL_MACHINE, in a subkey that each subclass names through GetRegistrySubKey.
 */
using System;
using System.IO;

namespace PathSettings
{
    abstract class BasePathProvider
    {
        protected abstract string GetRegistrySubKey();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual string GetInstallFolder()
        {
            string folder = System.Windows.Forms.Application.StartupPath;

            // The startup folder is kept only when it ends with a separator followed by the
            // looked-up folder name. Otherwise the path falls back to that name under Program
            // Files.
            if (!folder.EndsWith(System.IO.Path.DirectorySeparatorChar + ResourceStrings.StringLookup.GetString2(170)))
                folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), ResourceStrings.StringLookup.GetString2(170));
            return folder;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ReadBoolSetting(string name)
        {
            bool value = false;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GetRegistrySubKey());
            if (key == null)
                return value;
            // A missing value yields a looked-up default string. A stored value that is not a
            // string makes the cast throw.
            string text = (string)key.GetValue(name, ResourceStrings.StringLookup.GetString2(628));
            key.Close();

            // TryParse sets value to false when the text does not parse, so anything but a boolean
            // string reads as false.
            bool.TryParse(text, out value);

            return value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteBoolSetting(string name, bool value)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(GetRegistrySubKey());

            if (value)
            {
                key.SetValue(name, ResourceStrings.StringLookup.GetString2(642));
            }
            else
            {
                // Off is stored by removing the value, with no error if it is already absent, so
                // later reads fall back to the default string.
                key.DeleteValue(name, false);
            }

            key.Close();
        }
    }
}
