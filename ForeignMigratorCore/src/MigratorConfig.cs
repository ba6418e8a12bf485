/*
 * Holds process-wide settings as static state: fixed names for folders, services and installer
 * files, plus optional overrides set by callers. Directory properties resolve to an override, else
 * to a fixed subfolder of WorkDirectory, else null, so WorkDirectory must be set before they are
 * read unless each one is set directly. Service and installer names fall back to constants
 * instead. The product version and install folders are read lazily from the local-machine registry
 * and cached once found.
 */
using System;
using System.Reflection;
using System.IO;
using System.Management;

using Microsoft.Win32;

namespace ForeignMigratorCore
{
	public class MigratorConfig
	{
		public const string AssemblyCompany				= "ValneRex";
		public const string AssemblyCopyright			= "Copyright © ValneRex 2007";
		public const string AssemblyProduct				= "Zalnotor for Windows";
		public const string AssemblyVersion				= "1.10.*";

		// const
		public const string MigratorPlatformsDirectory		= "Platforms";
		public const string MigratorTransformersDirectory	= "Transformers";
		public const string MigratorConvertersDirectory		= "Converters";
		public const string MigratorConfigsDirectory		= "Store";
		public const string MigratorLocaleDirectory			= "locale";
		public const string MigratorServiceDirectory		= "Service";

		// Destination agent (win32 service parameters)
		public const string MigratorWinAgentInstallServiceDisplayName	= "Zalnotor Migration Install Service";
		public const string MigratorWinAgentInstallServiceName			= "ZalnotorMigrInstallService";
		public const string MigratorWinAgentInstallServiceExecutableFile= "WinAgentInstallService.exe";
		
		public const string MigratorWinAgentServiceDisplayName			= "Zalnotor Migration Service";
		public const string MigratorWinAgentServiceName					= "ZalnotorMigrService";
		public const string MigratorWinAgentServiceMsiName				= "ZalnotorMigrService.msi";
		public const string MigratorDumpName	= "Main";

		public static readonly Version	ZalnotorNetVersion					= new Version(9, 0);


		// stored data
		private static string m_workDirectory							= null;
		private static string m_platformsDirectory						= null;
		private static string m_transformersDirectory					= null;
		private static string m_convertersDirectory						= null;
		private static string m_configsDirectory						= null;
		private static string m_localeDirectory							= null;
		private static string m_dumpName								= null;
		private static string m_serviceDirectory						= null;

		private static string m_winAgentServiceName						= null;
		private static string m_winAgentServiceDisplayName				= null;
		private static string m_winAgentServiceMsiName					= null;

		private static string m_winAgentInstallServiceName				= null;
		private static string m_winAgentInstallServiceDisplayName		= null;
		private static string m_winAgentInstallServiceExecutableFile	= null;

		/// <summary>
		/// Three states: null means not yet resolved or nothing found (the next read tries again),
		/// String.Empty means the resolved folder was missing and is remembered as absent, and any
		/// other value is the cached path.
		/// </summary>
		private static string m_pmmInstallDir							= null;

		// Zalnotor registry values
		private static string			m_zalnotorInstallDir;
		/// <summary>
		/// Stays null until a version is found, so reads that find no registry data repeat the
		/// lookup on the next call.
		/// </summary>
		private static Version			m_zalnotorVersion = null;

		/// <summary>
		/// Base work directory.
		/// </summary>
		public static string WorkDirectory
		{
			get	{ return m_workDirectory;	}
			set	{ m_workDirectory = value;	}
		}

		/// <summary>
		/// Platforms directory.
		/// </summary>
		public static string PlatformsDirectory
		{
			// Example: with no override and WorkDirectory set to C:\Mig this returns
			// C:\Mig\Platforms, and with neither set it returns null. The other directory
			// properties follow the same pattern with their own subfolder constant.
			get
			{
				if (m_platformsDirectory != null)
				{
					return m_platformsDirectory;
				}
				else if (m_workDirectory != null)
				{
					return Path.Combine(m_workDirectory, MigratorConfig.MigratorPlatformsDirectory);
				}
				
				return null;
			}
			set
			{
				m_platformsDirectory = value;
			}
		}

		/// <summary>
		/// Converters directory.
		/// </summary>
		public static string ConvertersDirectory
		{
			get
			{
				if (m_convertersDirectory != null)
				{
					return m_convertersDirectory;
				}
				else if (m_workDirectory != null)
				{
					return Path.Combine(m_workDirectory, MigratorConfig.MigratorConvertersDirectory);
				}
				
				return null;
			}
			set
			{
				m_convertersDirectory = value;
			}
		}

		/// <summary>
		/// Handlers directory.
		/// </summary>
		public static string TransformersDirectory
		{
			get
			{
				if (m_transformersDirectory != null)
				{
					return m_transformersDirectory;
				}
				else if (m_workDirectory != null)
				{
					return Path.Combine(m_workDirectory, MigratorConfig.MigratorTransformersDirectory);
				}
				
				return null;
			}
			set
			{
				m_transformersDirectory = value;
			}
		}

		/// <summary>
		/// Data directory
		/// </summary>
		public static string ConfigsDirectory
		{
			get
			{
				if (m_configsDirectory != null)
				{
					return m_configsDirectory;
				}
				else if (m_workDirectory != null)
				{
					return Path.Combine(m_workDirectory, MigratorConfig.MigratorConfigsDirectory);
				}
				
				return null;
			}
			set
			{
				m_configsDirectory = value;
			}
		}

		/// <summary>
		/// Locale files directory
		/// </summary>
		public static string LocaleDirectory
		{
			get
			{
				if (m_localeDirectory != null)
				{
					return m_localeDirectory;
				}
				else if (m_workDirectory != null)
				{
					return Path.Combine(m_workDirectory, MigratorConfig.MigratorLocaleDirectory);
				}
				
				return null;
			}
			set
			{
				m_localeDirectory = value;
			}
		}

		/// <summary>
		/// dump name
		/// </summary>
		public static string DumpName
		{
			get
			{
				// No fallback here: an unset value reads as null rather than the MigratorDumpName
				// constant.
				return m_dumpName;
			}
			set
			{
				m_dumpName = value;
			}
		}

		public static string ServiceDirectory
		{
			get
			{
				if (m_serviceDirectory != null)
				{
					return m_serviceDirectory;
				}
				else if (m_workDirectory != null)
				{
					return Path.Combine(m_workDirectory, MigratorConfig.MigratorServiceDirectory);
				}
				
				return null;
			}
			set
			{
				m_serviceDirectory = value;
			}
		}

		public static string WinAgentServiceName
		{
			get
			{
				// A non-null override wins, even an empty string; otherwise the built-in name is
				// used. The next five properties work the same way.
				if (m_winAgentServiceName != null)
				{
					return m_winAgentServiceName;
				}
				else
				{
					return MigratorConfig.MigratorWinAgentServiceName;
				}
			}
			set
			{
				m_winAgentServiceName = value;
			}
		}

		public static string WinAgentServiceDisplayName
		{
			get
			{
				if (m_winAgentServiceDisplayName != null)
				{
					return m_winAgentServiceDisplayName;
				}
				else
				{
					return MigratorConfig.MigratorWinAgentServiceDisplayName;
				}
			}
			set
			{
				m_winAgentServiceDisplayName = value;
			}
		}

		public static string WinAgentServiceMsiName
		{
			get
			{
				if (m_winAgentServiceMsiName != null)
				{
					return m_winAgentServiceMsiName;
				}
				else
				{
					return MigratorConfig.MigratorWinAgentServiceMsiName;
				}
			}
			set
			{
				m_winAgentServiceMsiName = value;
			}
		}

		public static string WinAgentInstallServiceName
		{
			get
			{
				if (m_winAgentInstallServiceName != null)
				{
					return m_winAgentInstallServiceName;
				}
				else
				{
					return MigratorConfig.MigratorWinAgentInstallServiceName;
				}
			}
			set
			{
				m_winAgentInstallServiceName = value;
			}
		}

		public static string WinAgentInstallServiceDisplayName
		{
			get
			{
				if (m_winAgentInstallServiceDisplayName != null)
				{
					return m_winAgentInstallServiceDisplayName;
				}
				else
				{
					return MigratorConfig.MigratorWinAgentInstallServiceDisplayName;
				}
			}
			set
			{
				m_winAgentInstallServiceDisplayName = value;
			}
		}

		public static string WinAgentInstallServiceExecutableFile
		{
			get
			{
				if (m_winAgentInstallServiceExecutableFile != null)
				{
					return m_winAgentInstallServiceExecutableFile;
				}
				else
				{
					return MigratorConfig.MigratorWinAgentInstallServiceExecutableFile;
				}
			}
			set
			{
				m_winAgentInstallServiceExecutableFile = value;
			}
		}

		public static Version ZalnotorVersion
		{
			get
			{
				// The first successful lookup is cached, and later reads skip the registry
				// entirely.
				if(m_zalnotorVersion == null)
				{
					// detecting ZalnotorNet
					m_zalnotorVersion = detectZalnotorNetVersion();
					// When the key probe succeeds, the product-version value below is never read.
					if(m_zalnotorVersion != null)
						return m_zalnotorVersion;
					
					using(RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ZALNOTOR\\PSA Config\\Config"))
					{            
						if (key == null)
						{
							// A missing key returns null without caching, so the lookup runs again
							// on the next read.
							return null;
						}

						try
						{
							// The cast throws if the value is stored as a non-string type, which
							// lands in the catch below.
							string ProductVersion = (string)key.GetValue("PRODUCT_VERSION");
							if(ProductVersion != null)
							{
								// The Version constructor throws on a string it cannot parse,
								// leaving the field null.
								m_zalnotorVersion = new Version((string)key.GetValue("PRODUCT_VERSION"));
								// it's a bug in Zalnotor6.5.2
								if (m_zalnotorVersion.Major == 8 && m_zalnotorVersion.Minor == 1 && m_zalnotorVersion.Build == 0)
									m_zalnotorVersion = new Version(8, 0);
							}
							else
								return null;
						}
						catch (Exception e)
						{
							// Errors are logged and swallowed; the getter then returns the cached
							// field, which is null when parsing failed.
							Logger.Logger.Error("MigratorConfig.ZalnotorVersion", e);
						}
					}
				}

				return m_zalnotorVersion;
			}
		}

		public static Version DefaultZalnotorVersion
		{
			get
			{
				// Callers that need a non-null version get 7.5 when detection finds nothing.
				Version ver = ZalnotorVersion;
				if (ver == null)
				{
					ver	= new Version(7, 5);
				}

				return ver;

			}
		}

		public static string PMMSafeInstallDir
		{
			get{
				// Resolution runs only while the field is null; once a missing subfolder has been
				// recorded as String.Empty, the lookup is not retried.
				if (m_pmmInstallDir == null) {
					using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey ("SOFTWARE\\ZALNOTOR\\Installer\\ForeignMigrator")){
						if (rkey != null) {
							m_pmmInstallDir = rkey.GetValue ("INSTALLDIR") as string;
							// A registry path whose folder no longer exists is discarded, so the
							// fallback below can be tried.
							if (m_pmmInstallDir != null && !Directory.Exists(m_pmmInstallDir))
								m_pmmInstallDir = null;
						}
					}

					// if PMM was not installed OR installed dir removed
					// try to detect this dir by path to Zalnotor
					if (m_pmmInstallDir == null) {
						// Falls back to the install root property further down, which may itself
						// be null.
						m_pmmInstallDir = ZalnotorInstallDir;
					}
					if (m_pmmInstallDir != null) {
						// Both sources get the PMM subfolder appended, so INSTALLDIR is treated as
						// a parent folder; for example, C:\Prog becomes C:\Prog\PMM.
						m_pmmInstallDir = Path.Combine (m_pmmInstallDir, "PMM");
						// A missing subfolder is recorded as String.Empty rather than null, so the
						// registry is not read again.
						if (!Directory.Exists(m_pmmInstallDir))
							m_pmmInstallDir = String.Empty;
					}
				}

				// Turns the empty marker back into null for callers.
				if (m_pmmInstallDir == String.Empty)
					return null;

				return m_pmmInstallDir;
			}
		}

		public static string PMMInstallDir{
			get {
				// Same lookup as the safe variant, but a missing folder becomes an
				// ApplicationException.
				string path = PMMSafeInstallDir;
				if (path == null) {
					throw new ApplicationException ("Can not determine PMM install dir. Please reinstall Zalnotor Migration Manager!");
				}
				return path;
			}
		}

		public static string ZalnotorInstallDir{
			get{
				// Cached only once a value is found. A missing key, or a non-string value that the
				// as cast turns into null, leaves the field null, and the registry is read again
				// next time.
				if (m_zalnotorInstallDir == null) {
					using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey ("SOFTWARE\\ZALNOTOR\\PSA Config\\Config")){
						if (rkey != null) {
							m_zalnotorInstallDir = rkey.GetValue ("PRODUCT_ROOT_D") as string;
						}
					}
				}

				return m_zalnotorInstallDir;
			}
		}

		public static string ZalnotorBinDir{
			get {
				string path = ZalnotorInstallDir;
				// Example: the root C:\Prod gives C:\Prod\admin\bin, and a null root stays null.
				if (path != null) {
					path = Path.Combine (path, @"admin");
					path = Path.Combine (path, @"bin");
				}
				return path;
			}
		}

		private static Version detectZalnotorNetVersion()
		{
			// Only the existence of this key matters; none of its values are read.
			using(RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ValneRex\\Zalnotor.NET"))
			{
				if (key != null)
				{
					return new Version(9, 0);
				}
			}
			return null;
		}
	}
}
