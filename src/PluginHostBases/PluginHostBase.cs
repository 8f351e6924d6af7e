/*
 * Supplies default host properties: an empty options collection, and a quality level chosen from a
 * version band read through the registry settings.
 */
using System.ComponentModel.Design;
using System.Deployment.Application;
using System.Drawing.Printing;
using System.Media;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Security;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

using MediaMallTechnologies.PlayOn.Plugin;

namespace PluginHostBases
{
	abstract class PluginHostBase : PluginHost
	{
		#region Properties (2) 

		public override System.Collections.Specialized.NameValueCollection Options
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// A new empty collection is built on each read, so changes a caller makes to it
				// are not kept.
				return new System.Collections.Specialized.NameValueCollection();
			}
		}

		public override Quality Quality
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				Quality q;

				try
				{
					new RegistryPermission(PermissionState.Unrestricted).Assert();

					// Only the exact bands 500, 850, 1300 and 2300 map to a level, and any other
					// value, including 0, gives Off. For example, a band of 850 gives Medium.
					switch (SystemConfig.RegistrySettings.DetectVersionBand())
					{
						case 500:
							q = Quality.Low;
							break;

						case 850:
							q = Quality.Medium;
							break;

						case 1300:
							q = Quality.High;
							break;

						case 2300:
							q = Quality.Max;
							break;

						// 0 and else
						default:
							q = Quality.Off;
							break;
					}
				}
				finally
				{
					// Reverts the registry assert even when band detection throws.
					System.Security.CodeAccessPermission.RevertAssert();
				}

				return q;
			}
		}
		#endregion Properties 
	}
}
