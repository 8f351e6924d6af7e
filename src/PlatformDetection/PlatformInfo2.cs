/*
 * Answers questions about the host Windows machine: folder paths built from special folders,
 * environment variables and looked-up name segments, whether a display name appears under three
 * registry locations, the installed version read from the registry, the OS version, and whether
 * the native processor is AMD64. Several label builders join looked-up strings with an optional
 * x64 suffix and the OS major.minor. FetchRemoteText caches its result in a static field and falls
 * back to GetWindowsProductLabel on any exception. The static constructor calls
 * AppStartup.Bootstrap.Initialize before it sets the two static fields.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PlatformDetection
{
	internal class PlatformInfo2
	{
		/// <summary>
		/// Sequential layout matching the Win32 SYSTEM_INFO structure that GetNativeSystemInfo
		/// fills by reference, so field order and sizes must not change; only ProcessorArchitecture
		/// is read here.
		/// </summary>
		internal struct NativeSystemInfo
		{
			public ushort ProcessorArchitecture;

			public ushort Reserved;

			public uint PageSize;

			public IntPtr MinimumApplicationAddress;

			public IntPtr MaximumApplicationAddress;

			public UIntPtr ActiveProcessorMask;

			public uint NumberOfProcessors;

			public uint ProcessorType;

			public uint AllocationGranularity;

			public ushort ProcessorLevel;

			public ushort ProcessorRevision;
		}

		/// <summary>
		/// CSIDL folder id passed to SHGetFolderPath as the last fallback in
		/// GetCommonProgramFilesPath.
		/// </summary>
		private const int CsidlProgramFilesCommonX86 = 44;

		private const int PlatformNotSupportedResult = -2146233031;

		/// <summary>
		/// Win32 PROCESSOR_ARCHITECTURE_AMD64 value compared in IsX64Processor.
		/// </summary>
		private const ushort ProcessorArchitectureAmd64 = 9;

		private static DateTime epochStart;

		private static string remoteText;

		[DllImport("kernel32.dll", EntryPoint = ("GetNativeSystemInfo"))]
		internal static extern void GetNativeSystemInfo(ref NativeSystemInfo systemInfo);

		[DllImport("shfolder.dll", BestFitMapping = (false), CharSet = (CharSet.Auto), EntryPoint = ("SHGetFolderPath"))]
		private static extern int SHGetFolderPath(IntPtr owner, int folder, IntPtr token, int flags, StringBuilder path);

		/// <summary>
		/// If the startup folder already ends with a separator plus the looked-up folder name it is
		/// kept; otherwise the path is rebuilt under Program Files, taken from an environment
		/// variable, then the special folder, then a looked-up fallback string.
		/// </summary>
		internal static string GetProgramFilesPath()
		{
			string text = Application.StartupPath;
			if (!text.EndsWith(Path.DirectorySeparatorChar + ResourceStrings.StringLookup.GetString2(170)))
			{
				string programFiles = Environment.GetEnvironmentVariable(ResourceStrings.StringLookup.GetString2(23540));
				if (String.IsNullOrEmpty(programFiles))
				{
					programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				}
				if (String.IsNullOrEmpty(programFiles))
				{
					programFiles = ResourceStrings.StringLookup.GetString2(17316);
				}
				text = string.Concat(programFiles, Path.DirectorySeparatorChar, ResourceStrings.StringLookup.GetString2(170), Path.DirectorySeparatorChar);
			}
			// The rebuilt branch already ends with a separator, so this only adds one to a kept
			// startup path; callers can rely on a trailing separator either way.
			if (!text.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				text = text + Path.DirectorySeparatorChar;
			}
			return text;
		}

		/// <summary>
		/// A 32-bit process returns the CommonProgramFiles special folder at once; a 64-bit one
		/// tries an environment variable, the special folder, then SHGetFolderPath into a
		/// 260-character buffer.
		/// </summary>
		internal static string GetCommonProgramFilesPath()
		{
			if (IntPtr.Size == 4)
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			}
			string text = Environment.GetEnvironmentVariable(ResourceStrings.StringLookup.GetString2(23578));
			if (!String.IsNullOrEmpty(text))
			{
				return text;
			}
			text = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			if (!String.IsNullOrEmpty(text))
			{
				return text;
			}
			StringBuilder stringBuilder = new StringBuilder(260);
			int result = SHGetFolderPath(IntPtr.Zero, CsidlProgramFilesCommonX86, IntPtr.Zero, 0, stringBuilder);
			// Only this one negative result throws; any other failure returns whatever the buffer
			// holds, possibly an empty string.
			if (result < 0 && result == PlatformNotSupportedResult)
			{
				throw new PlatformNotSupportedException();
			}
			return stringBuilder.ToString();
		}

		internal static string GetCommonProgramFilesSubDirectory()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), ResourceStrings.StringLookup.GetString2(23628)) + Path.DirectorySeparatorChar;
		}

		internal static string GetCommonAppDataDirectory()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourceStrings.StringLookup.GetString2(170)) + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Nests inside GetCommonAppDataDirectory's result; Path.Combine accepts its trailing
		/// separator, and a separator is appended again so the result also ends with one.
		/// </summary>
		internal static string GetCommonAppDataSubDirectory()
		{
			return Path.Combine(GetCommonAppDataDirectory(), ResourceStrings.StringLookup.GetString2(23650)) + Path.DirectorySeparatorChar;
		}

		internal static string GetSystemSubDirectory()
		{
			return Path.Combine(Environment.SystemDirectory, ResourceStrings.StringLookup.GetString2(23664) + Path.DirectorySeparatorChar + ResourceStrings.StringLookup.GetString2(23684) + Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Scans subkeys under one path in HKCU, the same path in HKLM, then a second HKLM path,
		/// returning true on the first subkey whose looked-up value equals displayName ordinally
		/// ignoring case. A missing key yields an empty name list. A null or non-string
		/// displayName, or a subkey that cannot be opened, throws inside the per-subkey try and is
		/// skipped, so the method then returns false.
		/// </summary>
		internal static bool IsProgramInstalled(object displayName)
		{
			try
			{
				RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(ResourceStrings.StringLookup.GetString2(23698));
				foreach (string name in registryKey == null ? new string[0] : registryKey.GetSubKeyNames())
				{
					try
					{
						using (RegistryKey subKey = registryKey.OpenSubKey(name))
						{
							string text = subKey.GetValue(ResourceStrings.StringLookup.GetString2(23804)) as string;
							if (((string)displayName).Equals(text, StringComparison.OrdinalIgnoreCase))
							{
								return true;
							}
						}
					}
					catch
					{
					}
				}
				registryKey = Registry.LocalMachine.OpenSubKey(ResourceStrings.StringLookup.GetString2(23698));
				foreach (string name in registryKey == null ? new string[0] : registryKey.GetSubKeyNames())
				{
					try
					{
						using (RegistryKey subKey = registryKey.OpenSubKey(name))
						{
							string text = subKey.GetValue(ResourceStrings.StringLookup.GetString2(23804)) as string;
							if (((string)displayName).Equals(text, StringComparison.OrdinalIgnoreCase))
							{
								return true;
							}
						}
					}
					catch
					{
					}
				}
				registryKey = Registry.LocalMachine.OpenSubKey(ResourceStrings.StringLookup.GetString2(23830));
				foreach (string name in registryKey == null ? new string[0] : registryKey.GetSubKeyNames())
				{
					try
					{
						using (RegistryKey subKey = registryKey.OpenSubKey(name))
						{
							string text = subKey.GetValue(ResourceStrings.StringLookup.GetString2(23804)) as string;
							if (((string)displayName).Equals(text, StringComparison.OrdinalIgnoreCase))
							{
								return true;
							}
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// The cast makes a non-string argument throw InvalidCastException, and Regex.IsMatch
		/// throws ArgumentNullException on null; neither is caught.
		/// </summary>
		internal static bool MatchesPattern(object value)
		{
			return Regex.IsMatch((string)value, ResourceStrings.StringLookup.GetString2(23960));
		}

		/// <summary>
		/// Reads one registry value and, when it is missing or empty, a second one, then parses it.
		/// A missing key, non-string value or unparsable text is swallowed and yields 0.0. Example:
		/// "10.0.1" gives Major 10, so IsVersion10OrHigher is true and IsVersion11OrHigher false.
		/// </summary>
		internal static Version GetInstalledVersion()
		{
			try
			{
				RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(ResourceStrings.StringLookup.GetString2(24168), false);
				string text = (string)registryKey.GetValue(ResourceStrings.StringLookup.GetString2(24244), null);
				if (String.IsNullOrEmpty(text))
				{
					text = (string)registryKey.GetValue(ResourceStrings.StringLookup.GetString2(6438), null);
				}
				registryKey.Close();
				return new Version(text);
			}
			catch
			{
			}
			return new Version();
		}

		/// <summary>
		/// Build and revision are dropped, so comparisons against this result ignore them.
		/// </summary>
		internal static Version GetOsVersion()
		{
			return new Version(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
		}

		/// <summary>
		/// Each of these checks reads the registry again on every call; an unreadable value becomes
		/// 0.0 and makes them false.
		/// </summary>
		internal static bool IsVersion9OrHigher()
		{
			if (GetInstalledVersion().Major >= 9)
			{
				return true;
			}
			return false;
		}

		internal static bool IsVersion10OrHigher()
		{
			if (GetInstalledVersion().Major >= 10)
			{
				return true;
			}
			return false;
		}

		internal static bool IsVersion11OrHigher()
		{
			if (GetInstalledVersion().Major >= 11)
			{
				return true;
			}
			return false;
		}

		internal static bool IsWindowsServer2003()
		{
			OperatingSystem operatingSystem = Environment.OSVersion;
			if (operatingSystem.Platform != PlatformID.Win32NT)
			{
				return false;
			}
			if (operatingSystem.Version.Major != 5)
			{
				return false;
			}
			return operatingSystem.Version.Minor == 2;
		}

		internal static bool IsWindowsXp()
		{
			OperatingSystem operatingSystem = Environment.OSVersion;
			if (operatingSystem.Platform != PlatformID.Win32NT)
			{
				return false;
			}
			if (operatingSystem.Version.Major != 5)
			{
				return false;
			}
			return operatingSystem.Version.Minor == 1;
		}

		/// <summary>
		/// Unlike the neighbouring checks, the platform is not tested here.
		/// </summary>
		internal static bool IsWindowsVistaOrNewer()
		{
			return Environment.OSVersion.Version.Major >= 6;
		}

		internal static bool IsWindows7()
		{
			OperatingSystem operatingSystem = Environment.OSVersion;
			if (operatingSystem.Platform != PlatformID.Win32NT)
			{
				return false;
			}
			if (operatingSystem.Version.Major != 6)
			{
				return false;
			}
			return operatingSystem.Version.Minor == 1;
		}

		/// <summary>
		/// Example: 10.0 returns true through the first major test, 6.2 returns true, and 6.1
		/// returns false.
		/// </summary>
		internal static bool IsWindows8OrNewer()
		{
			OperatingSystem operatingSystem = Environment.OSVersion;
			if (operatingSystem.Platform != PlatformID.Win32NT)
			{
				return false;
			}
			if (operatingSystem.Version.Major > 6)
			{
				return true;
			}
			if (operatingSystem.Version.Major != 6)
			{
				return false;
			}
			return operatingSystem.Version.Minor >= 2;
		}

		/// <summary>
		/// GetNativeSystemInfo reports the machine's architecture even for a 32-bit process running
		/// under WOW64.
		/// </summary>
		internal static bool IsX64Processor()
		{
			NativeSystemInfo p = default(NativeSystemInfo);
			GetNativeSystemInfo(ref p);
			return p.ProcessorArchitecture == ProcessorArchitectureAmd64;
		}

		/// <summary>
		/// Holds 1970-01-01 midnight with Unspecified kind, set in the static constructor.
		/// </summary>
		internal static DateTime GetEpochStart()
		{
			return epochStart;
		}

		/// <summary>
		/// Example on 6.1 with an x64 CPU: base text, x64 suffix, separator segment, "6", dot
		/// string, "1", closing segment, then the tail; before 6.1 a fixed segment replaces the
		/// version part.
		/// </summary>
		internal static string GetWindowsVersionLabel()
		{
			string text = ResourceStrings.StringLookup.GetString2(24268);
			if (IsX64Processor())
			{
				text += ResourceStrings.StringLookup.GetString2(24298);
			}
			OperatingSystem operatingSystem = Environment.OSVersion;
			if (operatingSystem.Version.Major > 6 || (operatingSystem.Version.Major == 6 && operatingSystem.Version.Minor >= 1))
			{
				text = string.Concat(new object[]
				{
					text,
					ResourceStrings.StringLookup.GetString2(24316),
					operatingSystem.Version.Major,
					ResourceStrings.StringLookup.GetString2(17316),
					operatingSystem.Version.Minor,
					ResourceStrings.StringLookup.GetString2(24342)
				});
			}
			else
			{
				text += ResourceStrings.StringLookup.GetString2(24350);
			}
			text += ResourceStrings.StringLookup.GetString2(24364);
			return text;
		}

		internal static string GetWindowsProductLabel()
		{
			string text = ResourceStrings.StringLookup.GetString2(24432);
			if (IsX64Processor())
			{
				text += ResourceStrings.StringLookup.GetString2(24298);
			}
			OperatingSystem operatingSystem = Environment.OSVersion;
			// Takes the version branch only for minor 1 or 2 with major at least 6, so 10.0 and
			// 6.0 fall to the else branch.
			if (operatingSystem.Version.Major >= 6 && operatingSystem.Version.Minor >= 1 && operatingSystem.Version.Minor <= 2)
			{
				text = string.Concat(new object[]
				{
					text,
					ResourceStrings.StringLookup.GetString2(24316),
					operatingSystem.Version.Major,
					ResourceStrings.StringLookup.GetString2(17316),
					operatingSystem.Version.Minor,
					ResourceStrings.StringLookup.GetString2(24342)
				});
			}
			else
			{
				text += ResourceStrings.StringLookup.GetString2(24350);
			}
			text += ResourceStrings.StringLookup.GetString2(24508);
			return text;
		}

		internal static string GetWindowsDisplayName()
		{
			string text = ResourceStrings.StringLookup.GetString2(24536);
			if (IsX64Processor())
			{
				text += ResourceStrings.StringLookup.GetString2(24298);
			}
			OperatingSystem operatingSystem = Environment.OSVersion;
			text += ResourceStrings.StringLookup.GetString2(24316);
			// Takes the version branch for minor 0 or 1 with major at least 6, so 6.0, 6.1 and
			// 10.0 show the version and 6.2 does not; the separator segment is added in both
			// cases.
			if (operatingSystem.Version.Major >= 6 && operatingSystem.Version.Minor <= 1)
			{
				text = string.Concat(new object[]
				{
					text,
					operatingSystem.Version.Major,
					ResourceStrings.StringLookup.GetString2(17316),
					operatingSystem.Version.Minor,
					ResourceStrings.StringLookup.GetString2(24342)
				});
			}
			else
			{
				text += ResourceStrings.StringLookup.GetString2(24350);
			}
			text += ResourceStrings.StringLookup.GetString2(24610);
			return text;
		}

		internal static string GetArchitectureLabel()
		{
			string text = ResourceStrings.StringLookup.GetString2(24638);
			if (IsX64Processor())
			{
				text += ResourceStrings.StringLookup.GetString2(24298);
			}
			text += ResourceStrings.StringLookup.GetString2(24712);
			return text;
		}

		/// <summary>
		/// Returns the cached text when non-empty. Otherwise it loads a looked-up URL in a
		/// WebBrowser, writes a looked-up prefix into the document, invokes a named script, and
		/// keeps the document text after the prefix length. Any exception, including the
		/// ThreadStateException a non-STA thread raises or a document shorter than the prefix,
		/// returns GetWindowsProductLabel uncached, so the next call tries again.
		/// </summary>
		internal static string FetchRemoteText()
		{
			if (!String.IsNullOrEmpty(remoteText))
			{
				return remoteText;
			}
			string result;
			try
			{
				string text = ResourceStrings.StringLookup.GetString2(24772);
				using (WebBrowser webBrowser = new WebBrowser())
				{
					webBrowser.Url = new Uri(ResourceStrings.StringLookup.GetString2(24976));
					webBrowser.Document.Write(text);
					webBrowser.Document.InvokeScript(ResourceStrings.StringLookup.GetString2(25002));
					result = webBrowser.DocumentText.Substring(text.Length);
				}
				// An empty result is stored but still counts as not fetched by the IsNullOrEmpty
				// check above.
				remoteText = result;
			}
			catch
			{
				result = GetWindowsProductLabel();
			}
			return result;
		}

		/// <summary>
		/// A static constructor to initialize internal fields and variables.
		/// </summary>
		static PlatformInfo2()
		{
			// Runs before the fields below are assigned; remoteText starting empty is what
			// FetchRemoteText reads as nothing cached yet.
			AppStartup.Bootstrap.Initialize();
			epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
			remoteText = String.Empty;
		}
	}
}
