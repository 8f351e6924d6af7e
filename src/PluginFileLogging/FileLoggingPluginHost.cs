/*
 * Appends timestamped lines to a per-plugin log file in the temp folder and also sends each
 * message to the shared diagnostics logger. When the file reaches 32 KB it is copied to a side
 * file and restarted. The constructor fixes both paths from the plugin id, and Log opens, checks
 * size, writes and closes the file on every call.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel.Design;
using System.Deployment.Application;
using System.Drawing.Printing;
using System.IO;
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

namespace PluginFileLogging
{
	abstract class FileLoggingPluginHost : PluginHostBases.PluginHostBase
	{
		private string mDescription;
		/// <summary>
		/// Temp-folder path joined with the plugin id, with no extension; the live log path and the
		/// name of the copy are both built from it.
		/// </summary>
		private string logFileStem;
		private string logFilePath;
		/// <summary>
		/// Serializes the size recheck and roll-over among callers on this instance, so two threads
		/// do not both copy and truncate the file.
		/// </summary>
		private object lockObject;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected FileLoggingPluginHost(string pluginId, string pluginName)
		{
			mDescription = pluginName;
			logFileStem = Path.Combine(Path.GetTempPath(), pluginId);
			logFilePath = logFileStem + ".log";
			lockObject = new object();
		}

		#region Methods (1) 

		// Public Methods (1) 

		[MethodImpl(MethodImplOptions.NoInlining), SecurityTreatAsSafe, SecurityCritical]
		public override void Log(string message)
		{
			// The assert gives file access for the rest of this call and is reverted at the end of
			// the method.
			new FileIOPermission(PermissionState.Unrestricted).Assert();

			try
			{
				FileStream fs = new FileStream(logFilePath, FileMode.Append, System.Security.AccessControl.FileSystemRights.AppendData, FileShare.ReadWrite, 4096, FileOptions.None);
				try
				{
					StreamWriter sw = new StreamWriter(fs, UTF8Encoding.UTF8);
					try
					{
						// The stream length is checked first without locking. It is then re-read
						// through FileInfo inside the lock, because another caller may already
						// have rolled the file. Example: a 33,000-byte file meets the 32,768-byte
						// threshold and is rolled.
						if (sw.BaseStream.Length >= (1024 * 32))
						{
							lock (lockObject)
							{
								FileInfo fi = new FileInfo(logFilePath);
								if (fi.Length >= (1024 * 32))
								{
									sw.WriteLine("---------------------------------");
									// Both streams are closed and nulled before the copy so the
									// copy includes the closing separator, and so the finally
									// blocks skip streams that are already disposed.
									sw.Close();
									sw.Dispose();
									sw = null;
									fs.Close();
									fs.Dispose();
									fs = null;

									try
									{
										File.Copy(logFilePath, logFileStem + ResourceStrings.StringLookup.GetString2(248), true);

										// FileMode.Create truncates the live log, so after the
										// copy it starts with only the separator line.
										fs = new FileStream(logFilePath, FileMode.Create, System.Security.AccessControl.FileSystemRights.AppendData, FileShare.ReadWrite, 4096, FileOptions.None);
										sw = new StreamWriter(fs, UTF8Encoding.UTF8);
										sw.WriteLine("---------------------------------");
										sw.Flush();
									}
									catch
									{
										// If the copy or the reopen fails, whichever stream is
										// missing is reopened for append, so the current message
										// is still written.
										if (fs == null)
											fs = new FileStream(logFilePath, FileMode.Append, System.Security.AccessControl.FileSystemRights.AppendData, FileShare.ReadWrite, 4096, FileOptions.None);
										if (sw == null)
											sw = new StreamWriter(fs, UTF8Encoding.UTF8);
									}
								}
							}
						}

						// The timestamp uses a 12-hour clock with an AM/PM marker.
						sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt") + " => " + message);
					}
					finally
					{
						if (sw != null)
						{
							sw.Close();
							sw.Dispose();
						}
					}
				}
				finally
				{
					if (fs != null)
					{
						fs.Close();
						fs.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure writing the file is reported to the diagnostics logger and not
				// rethrown.
				Diagnostics.Logger.Log("PlayOnPluginHost.Log => " + ex.Message);
			}

			// This runs whether or not the file write succeeded.
			Diagnostics.Logger.Log("PlayOnPluginHost.Log => " + mDescription + " => " + message);
			System.Security.CodeAccessPermission.RevertAssert();
		}
		#endregion Methods 
	}
}
