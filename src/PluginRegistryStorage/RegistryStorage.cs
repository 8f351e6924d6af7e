/*
 * Reads, writes and deletes per-plugin values under a registry key built from a looked-up prefix,
 * the mSubKey segment and the lowercased plugin id. A string written under the name "Certificate"
 * is encrypted and stored as bytes, and those bytes are decrypted back to a string on read. Every
 * other value passes through unchanged. Each call asserts registry access only around the registry
 * call itself.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Printing;
using System.Media;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

using MediaMallTechnologies.PlayOn.Plugin;

namespace PluginRegistryStorage
{
    class RegistryStorage : RegistryService
    {
		/// <summary>
		/// Sits between the looked-up prefix and the plugin id in every key path; no code here
		/// assigns it.
		/// </summary>
		string mSubKey;

		#region RegistryService Members
		[MethodImpl(MethodImplOptions.NoInlining), SecurityTreatAsSafe, SecurityCritical]
		public override object Read(PluginInfo pluginInfo, string name)
		{
			new RegistryPermission(RegistryPermissionAccess.AllAccess, @"HKEY_CURRENT_USER\Software\MediaMallTechnologies\PlayOn").Assert();
			// The id is lowercased, so ids that differ only in case share one key; a missing value
			// comes back as null.
			object val = SystemConfig.RegistrySettings.ReadRegistryValue<object>(ResourceStrings.StringLookup.GetString2(114) + mSubKey + pluginInfo.ID.ToLower(), name, null);
			System.Security.CodeAccessPermission.RevertAssert();

			if (val != null)
			{
				// Only a byte array stored under "Certificate" is decrypted; any other name or
				// type is returned exactly as read.
				if (val is byte[])
				{
					if (name == "Certificate")
					{
						// The cipher works on Base64 text, so the raw bytes are encoded first,
						// which mirrors Write decoding the cipher's Base64 output into bytes.
						string stringVal = Convert.ToBase64String(val as byte[]);
						return App.Security.RijndaelCipher.DecryptStringDefault(stringVal);
					}
				}
			}

			return val;
		}

		[MethodImpl(MethodImplOptions.NoInlining), SecurityTreatAsSafe, SecurityCritical]
		public override void Write(PluginInfo pluginInfo, string name, object val)
		{
			// A certificate value that is not a string is stored without encryption.
			if ((name == "Certificate") && (val is String))
			{
				val = Convert.FromBase64String(App.Security.RijndaelCipher.EncryptStringDefault(val as String));
			}

			new RegistryPermission(RegistryPermissionAccess.AllAccess, @"HKEY_CURRENT_USER\Software\MediaMallTechnologies\PlayOn").Assert();
			SystemConfig.RegistrySettings.WriteRegistryValue<object>(ResourceStrings.StringLookup.GetString2(114) + mSubKey + pluginInfo.ID.ToLower(), name, val);
			System.Security.CodeAccessPermission.RevertAssert();
		}

		[MethodImpl(MethodImplOptions.NoInlining), SecurityTreatAsSafe, SecurityCritical]
		public override void Delete(PluginInfo pluginInfo, string name)
		{
			new RegistryPermission(RegistryPermissionAccess.AllAccess, @"HKEY_CURRENT_USER\Software\MediaMallTechnologies\PlayOn").Assert();
			SystemConfig.RegistrySettings.DeleteRegistryValue(ResourceStrings.StringLookup.GetString2(114) + mSubKey + pluginInfo.ID.ToLower(), name);
			System.Security.CodeAccessPermission.RevertAssert();
		}

		#endregion
	}
}
