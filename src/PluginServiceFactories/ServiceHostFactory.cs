/*
 * Generic factory that holds one service collection and builds hosts of type H by reflection.
 * Services are added with Register and handed out by GetServices, and Create calls H's two-string
 * constructor with the plugin id and name.
 */
using System;
using System.ComponentModel.Design;
using System.Deployment.Application;
using System.Drawing.Printing;
using System.Media;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Security;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

using MediaMallTechnologies.PlayOn.Plugin;

namespace PluginServiceFactories
{
	abstract class ServiceHostFactory<H> : PluginHostFactories.PluginHostFactory where H : PluginHost
	{
		private ServiceCollection mServiceCollection = new ServiceCollection();

		#region Methods (2) 

		// Public Methods (2) 

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Register(Type type, object instance)
		{
			// Writers lock on the collection itself, but GetServices returns the same object
			// without taking the lock, so callers see its live contents.
			lock (mServiceCollection)
			{
				mServiceCollection.Add(type, instance);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ServiceCollection GetServices()
		{
			return mServiceCollection;
		}
		#endregion Methods 

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override PluginHost Create(string pluginId, string pluginName)
		{
			Type type = typeof(H);
			// H must declare a public constructor that takes exactly two strings, in the order
			// plugin id then plugin name.
			System.Reflection.ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(string), typeof(string) });
			return (PluginHost)ci.Invoke(new object[] { pluginId, pluginName });
		}
	}
}
