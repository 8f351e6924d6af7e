/*
 * A separate subclass of the registry storage with no behaviour of its own; the secondary locator
 * registers an instance of it.
 */
using System.ComponentModel.Design;
using System.Drawing.Printing;
using System.Media;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

using MediaMallTechnologies.PlayOn.Plugin;

namespace PluginRegistryStorageB
{
	class RegistryStorageB : PluginRegistryStorage.RegistryStorage
	{
	}
}
