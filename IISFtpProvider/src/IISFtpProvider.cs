using System;
using System.IO;
using FTPMigrMng;
using ForeignMigratorCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs;
using IISMigrTool.MigrationManagement;
using Microsoft.Win32;

namespace IISFtpProvider
{
	/// <summary>
	/// The FTP sites of the IIS metabase, one domain each (named as the IIS platform names its
	/// sites). An anonymous site gives the anonymous user with the site's root and virtual folders;
	/// a site that isolates its users (UserIsolationMode 1) gives one Windows user per folder
	/// LocalUser/&lt;user&gt; under its root, the anonymous user having LocalUser/Public.
	/// </summary>
	public class IISFtpProvider : FtpProvider
	{
		private const string LOCAL_USER = "LocalUser";
		private const string PUBLIC_USER = "Public";

		public IISFtpProvider() : base(FTPProviderFlags.CanDomainList | FTPProviderFlags.CanBackup | FTPProviderFlags.CanCheckDomain)
		{
			// IISMigrTool lies with the IIS platform; the core's resolver serves it once loaded.
			if (MigratorConfig.PlatformsDirectory != null)
				AssemblyLoader.LoadAssembly(Path.Combine(Path.Combine(MigratorConfig.PlatformsDirectory, "IIS"), "IISMigrTool.dll"));
		}

		public override string ProviderName
		{
			get { return IIS_FTPPROVIDER; }
		}

		/// <summary>
		/// The IIS FTP service is installed.
		/// </summary>
		public override bool Available
		{
			get
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MSFTPSVC"))
				{
					return key != null;
				}
			}
		}

		public override int Priority
		{
			get { return NORMAL_PRIORITY; }
		}

		protected override void doGetDomainsList(FtpDomains domains)
		{
			IISFtpServers servers = getFtpServers();
			for (int i = 0; i < servers.GetCount(); i++)
			{
				IISFtpServer server = servers.GetFtpServer(i);
				if (NameRules.IsCorrectDomainName(server.GetDomainName()) && domains.Find(server.GetDomainName()) == null)
					readUsers(server, domains.Add(server.GetDomainName()));
			}
		}

		protected override bool doHasDomain(string DomainName)
		{
			return findServer(DomainName) != null;
		}

		protected override void doBackupDomain(FtpDomain domain, string BackupPath)
		{
			IISFtpServer server = findServer(domain.DomainName);
			if (server == null)
				throw new FtpProviderDomainException(string.Format("FTP site '{0}' not found.", domain.DomainName));
			readUsers(server, domain);
			backupFtpDomainContent(domain, BackupPath);
		}

		private static IISFtpServers getFtpServers()
		{
			return new CIISManager("localhost").GetFtpService().GetFtpServers();
		}

		private static IISFtpServer findServer(string domainName)
		{
			IISFtpServers servers = getFtpServers();
			for (int i = 0; i < servers.GetCount(); i++)
			{
				IISFtpServer server = servers.GetFtpServer(i);
				if (string.Compare(server.GetDomainName(), domainName, true) == 0)
					return server;
			}
			return null;
		}

		/// <summary>
		/// The users of the site with their folders; the folders' dump paths are the source paths
		/// until backupFtpDomainContent copies them.
		/// </summary>
		private static void readUsers(IISFtpServer server, FtpDomain domain)
		{
			IISFtpVirtualDir root = null;
			IISFtpVirtualDirs dirs = server.GetFtpVirtualDirs();
			for (int i = 0; i < dirs.GetCount(); i++)
			{
				if (dirs.GetFtpVirtualDir(i).Name.ToUpper() == "ROOT")
					root = dirs.GetFtpVirtualDir(i);
			}
			if (root == null)
				return;

			bool isolated = server.IsPropertyExists("UserIsolationMode") && (int)server.GetPropertyValue("UserIsolationMode", 0) == 1;
			if (server.AllowAnonymous)
			{
				FtpUser anonymous = domain.FtpUsers.AddAnonymous();
				if (isolated)
					anonymous.AddFtpVirtuaFolder(new FtpVirtuaFolder(string.Empty, Path.Combine(Path.Combine(root.DataPath, LOCAL_USER), PUBLIC_USER), access(root)));
				else
					addFolders(anonymous, root, string.Empty);
			}

			string localUsers = Path.Combine(root.DataPath, LOCAL_USER);
			if (isolated && Directory.Exists(localUsers))
			{
				foreach (string home in FileUtils.GetDirectories(localUsers))
				{
					if (string.Compare(Path.GetFileName(home), PUBLIC_USER, true) != 0)
						domain.FtpUsers.AddWindowsUser(Path.GetFileName(home)).AddFtpVirtuaFolder(new FtpVirtuaFolder(string.Empty, home, access(root)));
				}
			}
		}

		/// <summary>
		/// The folder under the virtual name, then its virtual folders under theirs (a/b).
		/// </summary>
		private static void addFolders(FtpUser user, IISFtpVirtualDir dir, string virtualName)
		{
			user.AddFtpVirtuaFolder(new FtpVirtuaFolder(virtualName, dir.DataPath, access(dir)));
			for (int i = 0; i < dir.GetCount(); i++)
			{
				IISFtpVirtualDir child = dir.GetFtpVirtualDir(i);
				addFolders(user, child, virtualName == string.Empty ? child.Name : virtualName + "/" + child.Name);
			}
		}

		private static FtpVirtuaFolderAccess access(IISFtpVirtualDir dir)
		{
			FtpVirtuaFolderAccess access = FtpVirtuaFolderAccess.InheritSubDirs;
			if (dir.AccessRead)
				access |= FtpVirtuaFolderAccess.ReadFile | FtpVirtuaFolderAccess.ListDir;
			if (dir.AccessWrite)
				access |= FtpVirtuaFolderAccess.WriteFile | FtpVirtuaFolderAccess.AppendFile | FtpVirtuaFolderAccess.DeleteFile | FtpVirtuaFolderAccess.CreateDir | FtpVirtuaFolderAccess.DeleteDir;
			return access;
		}
	}
}
