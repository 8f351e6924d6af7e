/*
 * File-logging host whose services come from the secondary locator, so every instance shares the
 * collection that SecondaryServiceLocator.Initialize filled.
 */
using System.ComponentModel.Design;
using System.Deployment.Application;
using System.Drawing.Printing;
using System.Media;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Security;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

using MediaMallTechnologies.PlayOn.Plugin;

namespace PluginServicesB
{
	class ServicesPluginHostTwo : PluginFileLogging.FileLoggingPluginHost
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ServicesPluginHostTwo(string pluginId, string pluginName)
			: base(pluginId, pluginName)
		{
		}

		#region Properties (1) 

		public override ServiceCollection Services
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Instance is read on every access, so a later Initialize call changes what
				// existing hosts see.
				return PluginServiceLocatorsB.SecondaryServiceLocator.Instance.GetServices();
			}
		}
		#endregion Properties 
	}
}
