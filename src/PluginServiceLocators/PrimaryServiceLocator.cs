/*
 * Factory for ServicesPluginHostOne hosts that registers a RegistryStorageA instance as the
 * registry service. Initialize must run before any ServicesPluginHostOne reads its Services,
 * because that getter goes through Instance.
 */
using System.ComponentModel.Design;
using System.Deployment.Application;
using System.Drawing.Printing;
using System.Media;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Security;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

using MediaMallTechnologies.PlayOn.Plugin;


namespace PluginServiceLocators
{
	class PrimaryServiceLocator : PluginServiceFactories.ServiceHostFactory<PluginServicesA.ServicesPluginHostOne>
	{
		#region Properties (1) 

		/// <summary>
		/// Set only by Initialize, and null until then; each call replaces it with a new locator
		/// and a new collection.
		/// </summary>
		public static PrimaryServiceLocator Instance;
		#endregion Properties 

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Initialize()
		{
			PrimaryServiceLocator locator;

			locator = new PrimaryServiceLocator();
			locator.Register(typeof(MediaMallTechnologies.PlayOn.Plugin.RegistryService), new PluginRegistryStorageA.RegistryStorageA());
			Instance = locator;
		}
	}
}
