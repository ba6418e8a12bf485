using System;
using System.IO;
using FTPMigrMng;
using ForeignMigratorCore;
using ForeignMigratorCore.RestoreManager;
using psaobsolete;
using Translator = FTPMigrMng.Translator;

namespace FtpRestorer76
{
	/// <summary>
	/// Restores the FTP domains of the dump into the panel domains the FTP map gives them: each
	/// user becomes an FTP user of the domain (account, system user with its home under
	/// FtpUsersPath, FTP user row) and gets its folders' content; the anonymous user becomes the
	/// domain's anonymous FTP or an FTP user, as FTP.config says.
	/// </summary>
	public class FtpRestorer : SolveTo.FtpRestoreEngine
	{
		/// <summary>
		/// SelectedDomains is a ',' list of source domains; null means every domain in the dump.
		/// A domain without a target, or whose target the panel does not have, is not restored.
		/// </summary>
		protected override RestoreResults doRestoreFtp(DumpDescription dumpDesc, string SelectedDomains)
		{
			FtpMigratorParameters ftpParams = FtpMigratorParameters.GetFtpMigratorParameters(dumpDesc);
			RestoreResults results = new RestoreResults();
			PSAMySQLDatabase psaDb = new PSAMySQLDatabase();
			FtpDumper dumper = new FtpDumper(dumpDesc);
			dumper.BeginRestore();
			try
			{
				FtpDomain domain;
				while ((domain = dumper.NextDomain()) != null)
				{
					if (SelectedDomains != null && Array.IndexOf(SelectedDomains.Split(','), domain.DomainName) < 0)
						continue;
					string target = ftpParams.GetTargetDomain(domain.DomainName);
					if (target == null)
						continue;
					FtpLogger.Admin(Translator.Format("PROCESS_DOMAIN", domain.DomainName, target));
					string domainId = value(psaDb, "id", "domains", "name", target);
					if (domainId == null)
					{
						FtpLogger.Admin(Translator.Format("MIGRATION_DOMAIN_FAILED", domain.DomainName, target, "the domain is not in the panel"));
						FtpLogger.RegisterError(new MigratorException(Translator.Format("MIGRATION_DOMAIN_FAILED", domain.DomainName, target, "the domain is not in the panel")));
						continue;
					}

					psaDb.beginTrans();
					try
					{
						restoreDomain(psaDb, domain, target, domainId, Path.Combine(dumper.RestoreFolder, domain.DumpFolder));
						psaDb.commitTrans();
						results.DomainsMigrated(1);
					}
					catch (Exception e)
					{
						psaDb.rollbackTrans();
						FtpLogger.HandleException(e, false, true);
						FtpLogger.Admin(Translator.Format("MIGRATION_DOMAIN_FAILED", domain.DomainName, target, e.Message));
						FtpLogger.RegisterError(e);
					}
				}
			}
			finally
			{
				dumper.EndRestore();
			}
			FtpLogger.Admin(Translator.Format("FINISH_WORK", results.DomainsMigrated(0)));
			return results;
		}

		private static void restoreDomain(PSAMySQLDatabase psaDb, FtpDomain domain, string target, string domainId, string contentDir)
		{
			string domainDir = Path.Combine(psa.getInstance()["HTTPD_VHOSTS_D"], target);
			for (int i = 0; i < domain.FtpUsers.Count; i++)
			{
				FtpUser user = domain.FtpUsers[i];
				if (user.IsAnonymous && !FtpMigratorConfig.DoMigrateAnonymous)
				{
					FtpLogger.Admin(Translator.Format("WRN_ANONYMOUS_SKIPPED", target));
				}
				else if (user.IsAnonymous && FtpMigratorConfig.AnonymousFTP == AnonymousFTPMigration.Migrate)
				{
					if (value(psaDb, "id", "anon_ftp", "dom_id", domainId) == null)
					{
						QueryBuilder anonFtp = new QueryBuilder(psaDb);
						anonFtp.add("dom_id", domainId, false);
						anonFtp.add("status", "true", true);
						anonFtp.add("incoming", ((user.GetRootFolderAccess() & FtpVirtuaFolderAccess.WriteFile) != 0).ToString().ToLower(), true);
						anonFtp.execInsert("anon_ftp");
					}
					restoreContent(user, Path.Combine(Path.Combine(domainDir, "anon_ftp"), "pub"), contentDir, target);
					FtpLogger.Admin(Translator.Format("ANONYNOUS_FOR_DOMAIN", target));
				}
				else
				{
					string home = restoreUser(psaDb, user, target, domainId, domainDir);
					restoreContent(user, home, contentDir, target);
				}
			}
		}

		/// <summary>
		/// Creates the FTP user of the domain and returns its home. A login the domain has already
		/// is taken as it is; a login of another domain is given this domain too
		/// (MergeExistingUsers) or the user gets the first free login name&lt;n&gt;.
		/// </summary>
		private static string restoreUser(PSAMySQLDatabase psaDb, FtpUser user, string target, string domainId, string domainDir)
		{
			string login = user.Name;
			string sysUserId = value(psaDb, "id", "sys_users", "login", login);
			if (sysUserId != null && value(psaDb, "sys_user_id", "ftp_users", "sys_user_id", sysUserId, "dom_id", domainId) != null)
				return value(psaDb, "home", "sys_users", "id", sysUserId);

			string permission = (((user.GetRootFolderAccess() & FtpVirtuaFolderAccess.ReadFile) != 0 ? 1 : 0) + ((user.GetRootFolderAccess() & FtpVirtuaFolderAccess.WriteFile) != 0 ? 2 : 0)).ToString();
			if (sysUserId != null && !FtpMigratorConfig.MergeExistingUsers)
			{
				int index = 1;
				while (value(psaDb, "id", "sys_users", "login", login = user.Name + index) != null)
					index++;
				sysUserId = null;
			}
			if (sysUserId != null)
			{
				FtpLogger.Admin(Translator.Format("USEREXIST_IN_OTHERDOMAIN", user.Name, target, login));
				addFtpUser(psaDb, domainId, sysUserId, permission);
				return value(psaDb, "home", "sys_users", "id", sysUserId);
			}
			if (login != user.Name)
				FtpLogger.Admin(Translator.Format("USEREXIST_IN_OTHERDOMAIN", user.Name, target, login));

			string password = user.Password;
			if (password == null)
			{
				password = Guid.NewGuid().ToString("N").Substring(0, 12);
				FtpLogger.Admin(Translator.Format("UNKNOWN_PASSWORD", login, target));
			}
			QueryBuilder account = new QueryBuilder(psaDb);
			account.add("type", "plain", true);
			account.add("password", password, true);
			long accountId = account.execInsert("accounts");

			string home = Path.Combine(Path.Combine(domainDir, FtpMigratorConfig.FtpUsersDir), login);
			QueryBuilder sysUser = new QueryBuilder(psaDb);
			sysUser.add("login", login, true);
			sysUser.add("account_id", accountId.ToString(), false);
			sysUser.add("home", home, true);
			sysUser.add("shell", "/bin/false", true);
			sysUser.add("quota", user.DiskQuota.ToString(), false);
			addFtpUser(psaDb, domainId, sysUser.execInsert("sys_users").ToString(), permission);
			FtpLogger.Admin(Translator.Format(user.IsAnonymous ? "ANONYMOUS_CREATED" : "FTP_USER_CREATED", login, target));
			return home;
		}

		private static void addFtpUser(PSAMySQLDatabase psaDb, string domainId, string sysUserId, string permission)
		{
			QueryBuilder ftpUser = new QueryBuilder(psaDb);
			ftpUser.add("dom_id", domainId, false);
			ftpUser.add("sys_user_id", sysUserId, false);
			ftpUser.add("permission", permission, true);
			ftpUser.execInsert("ftp_users");
		}

		/// <summary>
		/// Each folder of the user that has content in the dump goes to home (the root folder) or
		/// home/&lt;virtual name&gt;; what is there already is handled as ExistingContent says.
		/// </summary>
		private static void restoreContent(FtpUser user, string home, string contentDir, string target)
		{
			for (int i = 0; i < user.GetVirtualFolderCount(); i++)
			{
				FtpVirtuaFolder folder = user.GetFtpVirtuaFolder(i);
				if (folder.m_DumpPath == null)
					continue;
				try
				{
					string destination = folder.IsRoot ? home : Path.Combine(home, folder.m_VirtualName);
					if (FtpMigratorConfig.ExistingContent == ExistingContentMigration.NewFolderName && FileUtils.IsDirectoryExists(destination)
						&& (FileUtils.GetFiles(destination).Length > 0 || FileUtils.GetDirectories(destination).Length > 0))
					{
						string renamed = freeName(destination);
						FtpLogger.Admin(Translator.Format("MIGRATION_FOLDER_RENAMED", destination, renamed));
						destination = renamed;
					}
					copyContent(Path.Combine(contentDir, folder.m_DumpPath), destination);
				}
				catch (Exception e)
				{
					FtpLogger.HandleException(e, false, true);
					FtpLogger.Admin(Translator.Format("MIGRATION_CONTENT_ERROR", user.Name, target, e.Message));
					FtpLogger.RegisterError(e);
				}
			}
		}

		private static void copyContent(string source, string destination)
		{
			FileUtils.CreateDirectory(destination);
			foreach (string file in FileUtils.GetFiles(source))
			{
				string copy = Path.Combine(destination, Path.GetFileName(file));
				if (File.Exists(copy) && FtpMigratorConfig.ExistingContent == ExistingContentMigration.Skip)
				{
					FtpLogger.Admin(Translator.Format("MIGRATION_FILE_SKIPPED", copy));
					continue;
				}
				if (File.Exists(copy) && FtpMigratorConfig.ExistingContent == ExistingContentMigration.NewFileName)
				{
					string renamed = freeName(copy);
					FtpLogger.Admin(Translator.Format("MIGRATION_FILE_RENAMED", copy, renamed));
					copy = renamed;
				}
				File.Copy(file, copy, true);
			}
			foreach (string folder in FileUtils.GetDirectories(source))
			{
				copyContent(folder, Path.Combine(destination, Path.GetFileName(folder)));
			}
		}

		/// <summary>
		/// The first of name(1).ext, name(2).ext, ... that does not exist.
		/// </summary>
		private static string freeName(string path)
		{
			string name;
			int index = 1;
			while (File.Exists(name = Path.Combine(Path.GetDirectoryName(path), string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(path), index, Path.GetExtension(path)))) || Directory.Exists(name))
				index++;
			return name;
		}

		/// <summary>
		/// The column of the first row of table whose columns equal the values (pairs of column and
		/// value), or null.
		/// </summary>
		private static string value(PSAMySQLDatabase psaDb, string what, string table, params string[] pairs)
		{
			QueryBuilder query = new QueryBuilder(psaDb);
			for (int i = 0; i < pairs.Length; i += 2)
				query.add(pairs[i], pairs[i + 1], true);
			using (PSAMySQLRecordSet rs = query.query(what, table))
			{
				return rs.next() ? rs[0] : null;
			}
		}
	}
}
