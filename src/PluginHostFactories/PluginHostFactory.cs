/*
 * Abstract factory, reachable across application domains, that produces plugin hosts from a plugin
 * id and a display name.
 */
using System;
using System.Reflection.Emit;
using System.ComponentModel.Design;
using System.Deployment.Application;
using System.Drawing.Printing;
using System.Media;
using System.Resources;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

using MediaMallTechnologies.PlayOn.Plugin;

namespace PluginHostFactories
{
	abstract class PluginHostFactory : MarshalByRefObject
	{
		#region Methods (2) 
		// Public Methods (2) 

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override object InitializeLifetimeService()
		{
			// Returning null gives the remoting lease no expiry, so a remote reference to the
			// factory does not time out.
			return null;
		}

		public abstract PluginHost Create(string pluginId, string pluginName);
		#endregion Methods 
	}
}
