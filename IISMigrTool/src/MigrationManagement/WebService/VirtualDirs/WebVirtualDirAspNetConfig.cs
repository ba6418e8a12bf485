/*
 * Builds paths to ASP.NET configuration files: a per-directory web.config and the machine.config
 * of a given framework version. The framework root is read from the InstallRoot registry value
 * each time it is needed. A missing value throws InvalidOperationException.
 */
namespace IISMigrTool.MigrationManagement.WebService.VirtualDirs
{
	using System;
	using System.IO;
	using System.Collections;
	using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;
	using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;


	public class WebVirtualDirAspNetConfig
	{
		private IISWebVirtualDir m_iisWebVirtualDir;
		/// <summary>
		/// Static, so one table is shared by every instance in the process.
		/// </summary>
		private static Hashtable m_xmlConfigs = new Hashtable();

		public WebVirtualDirAspNetConfig(IISWebVirtualDir iisWebVirtualDir)
		{
			m_iisWebVirtualDir = iisWebVirtualDir;
		}

		private static string FrameworkRootPath
		{
			get
			{
				object installRoot = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework").GetValue("InstallRoot");
				if ( installRoot == null )
				{
					throw new InvalidOperationException("Can't retrive .NET framework root path");
				}
				return (string)installRoot;
			}
		}

		private static string getFrameworkVerPath(Version version)
		{
			// Only Major, Minor and Build are used; Version 1.1.4322.573 gives the folder
			// v1.1.4322 under the root.
			return Path.Combine(FrameworkRootPath, String.Format("v{0}.{1}.{2}", version.Major, version.Minor, version.Build));
		}

		private static string getLocalConfigFilePath(string path)
		{
			return Path.Combine(path, "web.config");
		}

		private static string getMachineConfigFilePath(Version version)
		{
			// Continuing that example, this yields the root, then v1.1.4322, then
			// config\machine.config.
			return Path.Combine(getFrameworkVerPath(version), @"config\machine.config");
		}
	}
}
