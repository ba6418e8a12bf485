using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;
using IISMigrTool.MigrationManagement;
using IISMigrTool.MigrationManagement.WebService.VirtualDirs;
using IISMigrTool.MigrationManagement.WebService.WebServers;
using ForeignMigratorCore;

namespace IISMigrTool
{
	public class IISWrappers
	{
		public static StringDictionary GetSiteTopLevelWebVirtualDirectoriesTarget(string machine, string siteId)
		{
			if (machine == null || machine == string.Empty)
			{
				throw new ArgumentException("machine");
			}

			if (siteId == null || siteId == string.Empty)
			{
				throw new ArgumentException("siteId");
			}

			string rootPath = String.Format("IIS://{0}/W3SVC/{1}/ROOT", machine, siteId);

			IISManager iisManager = new CIISManager(machine);
			IISWebVirtualDirs webVirtualDirs = new CIISWebVirtualDirs(iisManager.GetCurrentProvider(), rootPath);
			StringDictionary virtualDirsdata = new StringDictionary();
			foreach (IISWebVirtualDir iisDir in webVirtualDirs)
			{
				virtualDirsdata.Add(iisDir.Name, iisDir.DataPath);
			}

			return virtualDirsdata;
		}


		/// <summary>
		/// An unknown domain gives an empty dictionary rather than an error; otherwise every nested
		/// virtual directory is added, keyed by its path relative to the site.
		/// </summary>
		public static StringDictionary GetWebViertualDirsPhysicalPath(string machine, string domainName)
		{
			if (machine == null || machine == string.Empty)
			{
				throw new ArgumentException("machine");
			}

			if (domainName == null || domainName == string.Empty)
			{
				throw new ArgumentException("domainName");
			}

			StringDictionary virtualDirsdata = new StringDictionary();
			IISManager iisManager = new CIISManager(machine);
			string siteId = getSiteId(iisManager, domainName);
			if (siteId == null)
			{
				return virtualDirsdata;
			}

			string rootPath = String.Format("IIS://{0}/W3SVC/{1}", machine, siteId);
			IISWebServer iisWebserver = new CIISWebServer(iisManager.GetCurrentProvider(), rootPath);

			getVirtualDirsPath(iisWebserver.GetWebVirtualDirs(),
								 virtualDirsdata,
								 rootPath);
			return virtualDirsdata;
		}


		/// <summary>
		/// Reverse of the method above: groups virtual directory names by normalized physical path,
		/// so several directories that share one folder end up in one collection.
		/// </summary>
		public static Hashtable GetPhysicalPathWebViertualDirs(string machine, string domainName)
		{
			if (machine == null || machine == string.Empty)
			{
				throw new ArgumentException("machine");
			}

			if (domainName == null || domainName == string.Empty)
			{
				throw new ArgumentException("domainName");
			}

			Hashtable virtualDirs = new Hashtable();
			IISManager iisManager = new CIISManager(machine);
			string siteId = getSiteId(iisManager, domainName);
			if (siteId == null)
			{
				return virtualDirs;
			}

			string rootPath = String.Format("IIS://{0}/W3SVC/{1}", machine, siteId);
			IISWebServer iisWebserver = new CIISWebServer(iisManager.GetCurrentProvider(), rootPath);

			getPhysicalPathWebDirs(iisWebserver.GetWebVirtualDirs(),
								 virtualDirs,
								 rootPath);
			return virtualDirs;
		}

		// Utilities

		private static void getPhysicalPathWebDirs(IISWebVirtualDirs iisWebVirtualDirs,
												   Hashtable virtualDirs,
												   string rootPath)
		{
			if (iisWebVirtualDirs == null)
			{
				throw new ArgumentNullException("iisWebVirtualDirs");
			}

			if (virtualDirs == null)
			{
				throw new ArgumentNullException("virtualDirs");
			}

			if (rootPath == null || rootPath == string.Empty)
			{
				throw new ArgumentException("rootPath");
			}

			foreach (IISWebVirtualDir iisDir in iisWebVirtualDirs)
			{
				// Lowercases the path, turns forward slashes into the platform separator and trims
				// separators at both ends, so on Windows C:/Inetpub/wwwroot/ and
				// c:\inetpub\wwwroot share the key c:\inetpub\wwwroot.
				string physPath = iisDir.DataPath.ToLower().Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar);
				if (!virtualDirs.ContainsKey(physPath))
				{
					virtualDirs.Add(physPath, new StringCollection());
				}
				string vdirName = FileUtils.ReletivePath(rootPath, iisDir.Path);
				string lowercasedVdirName = vdirName.ToLower();
				// The site root adds no name, though its folder keeps an entry; other names lose
				// five leading characters when they start with root, so ROOT/app becomes app.
				if (lowercasedVdirName != "root")
				{
					if(lowercasedVdirName.StartsWith("root"))
					{
						vdirName = vdirName.Substring(5);
					}

					((StringCollection)virtualDirs[physPath]).Add(vdirName);
				}

				// Recursion covers nested virtual directories, all keyed relative to the same site
				// path.
				getPhysicalPathWebDirs(iisDir.GetWebVirtualDirs(), virtualDirs, rootPath);
			}
		}

		/// <summary>
		/// Returns the Name of the first web server whose domain name equals domainName exactly,
		/// case-sensitive, or null when none does; that name serves as the site id in IIS paths.
		/// </summary>
		private static string getSiteId(IISManager iisManager, string domainName)
		{
			if (iisManager == null)
			{
				throw new ArgumentException("iisManager");
			}

			if (domainName == null || domainName == string.Empty)
			{
				throw new ArgumentException("domainName");
			}

			foreach (IISWebServer iisWebServer in iisManager.GetWebService().GetWebServers())
			{
				if (iisWebServer.GetDomainName() == domainName)
				{
					return iisWebServer.Name;
				}
			}
			return null;
		}


		/// <summary>
		/// Depth-first: each directory is added before its children. Relative paths that repeat,
		/// compared without case, make StringDictionary.Add throw.
		/// </summary>
		private static void getVirtualDirsPath(IISWebVirtualDirs iisWebVirtualDirs,
											   StringDictionary virtualDirs,
											   string rootPath)
		{
			if (iisWebVirtualDirs == null)
			{
				throw new ArgumentNullException("iisWebVirtualDirs");
			}

			if (virtualDirs == null)
			{
				throw new ArgumentNullException("virtualDirs");
			}

			if (rootPath == null || rootPath == string.Empty)
			{
				throw new ArgumentException("rootPath");
			}

			foreach (IISWebVirtualDir iisDir in iisWebVirtualDirs)
			{
				virtualDirs.Add(FileUtils.ReletivePath(rootPath, iisDir.Path),
								  iisDir.DataPath);
				getVirtualDirsPath(iisDir.GetWebVirtualDirs(),
									 virtualDirs,
									 rootPath);
			}

		}
	}
}
