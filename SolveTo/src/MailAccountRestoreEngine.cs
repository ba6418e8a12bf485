/*
 * Defines the common base for version-specific mail restore engines, keeps one lazily found
 * instance of it, and gives subclasses shared helpers. The static constructor runs once, before
 * any member of the class is first used. It loads the mail platform configuration and the mail
 * providers first. GetMailAccountRestoreEngine searches plugin DLLs for a concrete subclass and
 * caches the first it creates. Callers use the public wrappers, which forward to the abstract do*
 * methods and send exceptions to Msc.HandleException. Subclasses use the Check* helpers to
 * sanitize names and passwords and the Log* helpers to report each change to the admin log.
 */
using System;

using ForeignMigratorCore;
using ForeignMigratorCore.RestoreManager;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using RestoreCommon;
using MailMsgMigrMng;


namespace SolveTo
{

	//Base class for all mail accounts engines
	public abstract class MailAccountRestoreEngine
	{
		private const string MailAccountRestoreEngineFilePrefix = "MailAccountRestorer";

		private static MailAccountRestoreEngine m_MailAccountRestoreEngine = null;

		static MailAccountRestoreEngine()
		{
			// Reads the configuration stored under the mail platform ID and logs it. It is applied
			// only when present, so a missing entry leaves MailMigratorConfig at its defaults.
			string cfg = ForeignMigratorEngineCore.Configuration.PlatformsConfig.GetConfig("{10FB3A3D-BBCC-4270-9B67-28024D279180}");
			MailLogger.Info("MailAccountRestoreEngine.SetPlatformConfig", cfg);
			if (null != cfg)
			{
				MailMigratorConfig.ReadConfig(cfg);
			}

			// Providers are loaded after the configuration is read, so they see any values it set.
			MailSrvProvider.LoadMailProviders(null, true); 
		}
		
		public RestoreResults RestoreMailAccounts(DumpDescription dumpDesc)
		{
			try
			{
				return doRestoreMailAccounts(dumpDesc);
			}
			catch(Exception ex)
			{
				// The error is reported and then rethrown, so callers of RestoreMailAccounts still
				// see the failure.
				Msc.HandleException(ex, false, true);
				throw ex;
			}
		}
		
		public void RestoreMailMessages(DumpDescription dumpDesc)
		{
			try
			{
				doRestoreMailMessages(dumpDesc);
			}
			catch(Exception ex)
			{
				// Unlike RestoreMailAccounts, the exception is not rethrown, so a failed message
				// restore does not stop the caller.
				Msc.HandleException(ex, true, true);
			}
		}

		public string GetMailAccountsFromZalnotor(string ClientAccount)
		{
			try
			{
				return doGetMailAccountsFromZalnotor(ClientAccount);
			}
			catch (Exception e)
			{
				Msc.HandleException(e, false, true);
			}
			// Reached only when the engine throws, so null means the lookup failed.
			return null;
		}

		public void ClearDomainsBeforeRestoreToZalnotor(DumpDescription dumpDesc)
		{
			try
			{
				doClearDomainsBeforeRestoreToZalnotor(dumpDesc);
			}
			catch(Exception ex)
			{
				Msc.HandleException(ex, false, true);
			}
		}

		public void ConfigureMailRestoreToZalnotor(DumpDescription dumpDesc)
		{
			try
			{
				doConfigureMailRestoreToZalnotor(dumpDesc);
			}
			catch(Exception ex)
			{
				Msc.HandleException(ex, false, true);
			}
		}

		//this function finds the production MailAccountRestoreEngine and creates its instance
		public static MailAccountRestoreEngine GetMailAccountRestoreEngine()
		{
			// The instance is created once and reused by every later call.
			if (null == m_MailAccountRestoreEngine)
			{
				// The mask joins the prefix with the major and minor version digits. For version
				// 4.5 it is "MailAccountRestorer45*.dll".
				Version ZalnotorVersion = MigratorConfig.DefaultZalnotorVersion;
				// ищем production-библиотеку
				string FileNameMask = String.Format("{0}{1}{2}*.dll", MailAccountRestoreEngineFilePrefix, ZalnotorVersion.Major, ZalnotorVersion.Minor);
				string[] Files = System.IO.Directory.GetFiles(MailMigratorConfig.PMMDirectory, FileNameMask);
				foreach (string aFile in Files)
				{
					try
					{
						// грузим обнаруженные библиотеки в поисках реализации почтового движка для данной версии Zalnotor'а
						Assembly LibraryAssembly = AssemblyLoader.LoadAssembly(aFile);
						Type[] ExportedTypes = LibraryAssembly.GetTypes();
						foreach(Type t in ExportedTypes)
						{
							if (t.IsAbstract)
							{
								// Abstract types cannot be instantiated, so they are skipped and
								// only concrete subclasses are chosen.
								continue;
							}
							if (t.IsSubclassOf(typeof(MailAccountRestoreEngine)))
							{
								m_MailAccountRestoreEngine = (MailAccountRestoreEngine)Activator.CreateInstance(t);
								// This break leaves only the type loop. Later files matching the
								// mask are still loaded, and a match in one of them replaces the
								// cached instance.
								break;
							}
						}
					}
					catch (Exception e)
					{
						// A file that fails to load or list its types is logged and skipped, and
						// the search goes on with the next file.
						MailMsgMigrMng.MailLogger.Debug("GetMailAccountRestoreEngine", e.Message);
					}
				}
			}

			if (null == m_MailAccountRestoreEngine)
			{
				// Raised when no file produced an engine, for example when PMMDirectory has no
				// matching DLL.
				throw new MigratorException(MailMsgMigrMng.Translator.GetString("ERR_NO_RESTORE_ENGINE"));
			}

			return m_MailAccountRestoreEngine;
		}

		protected abstract RestoreResults doRestoreMailAccounts(DumpDescription dumpDesc);
		protected abstract void doRestoreMailMessages(DumpDescription dumpDesc);

		protected abstract string doGetMailAccountsFromZalnotor(string ClientAccount);

		protected abstract void doClearDomainsBeforeRestoreToZalnotor(DumpDescription dumpDesc);

		protected abstract void doConfigureMailRestoreToZalnotor(DumpDescription dumpDesc);

		/// <summary>
		/// These characters are deleted from account names, aliases and forwards.
		/// </summary>
		private static char[] MailAccountNameinvalidChars = {' ', '<', '>', ',', '[', ']', ':', ';', '{', '}', '(', ')', '\"', '\'', '+', '=', '|', '*'};

		/// <summary>
		/// First normalizes the name through CMailAccount.CheckEmail. Then it deletes every
		/// character in the invalid list and trims the ends. For example, after CheckEmail, "a
		/// b(c)" becomes "abc".
		/// </summary>
		protected string CheckMailAccountName(string AccountName)
		{
			AccountName = MailMsgMigrMng.CMailAccount.CheckEmail(AccountName);
			for(int n = 0; n < MailAccountNameinvalidChars.Length; n++)
			{
				AccountName = AccountName.Replace(new string(MailAccountNameinvalidChars[n],1), string.Empty);
			}
			AccountName = AccountName.Trim();
			return AccountName;
		}
		protected string CheckMailAlias(MailMsgMigrMng.CMailAccount MailAccount, string MailAlias)
		{
			string aliasname = MailAlias;
			// Only the local part before the first '@' is kept, so "sales team@host" is sanitized
			// as "sales team".
			int pos = aliasname.IndexOf('@');
			if (pos >= 0)
			{
				aliasname = aliasname.Substring(0, pos);
			}
			aliasname = CheckMailAccountName(aliasname);
			// The result is compared with the full original text, so dropping a domain part alone
			// is logged as a change.
			if (aliasname != MailAlias)
			{
				LogMailAliasChanged(MailAccount, MailAlias, aliasname);
			}
			return aliasname;
		}
		protected string CheckMailForward(MailMsgMigrMng.CMailAccount MailAccount, string MailForward)
		{
			// The whole forward value, including any domain part, is sanitized. It is not split at
			// '@'.
			string AccountNameNoDomain = CheckMailAccountName(MailForward);
			if (AccountNameNoDomain != MailForward)
			{
				LogMailForwardChanged(MailAccount, MailForward, AccountNameNoDomain);
			}
			return AccountNameNoDomain;
		}

		protected void CheckMailAccountPassword(MailMsgMigrMng.CMailAccount MailAccount)
		{
			// An empty password is replaced by a random 12-character one, which is written to the
			// admin log.
			if (MailAccount.UserPassword == string.Empty)
			{
				MailAccount.UserPassword = GenerateAccountPassword();
				LogUnknownPassword(MailAccount, MailAccount.UserPassword);
				return;
			}
			// Passwords longer than 14 characters are cut to their first 14, and the old value is
			// logged. Shorter non-empty passwords are left as they are.
			if (MailAccount.UserPassword.Length > 14)
			{
				string oldpassword = MailAccount.UserPassword;
				MailAccount.UserPassword = MailAccount.UserPassword.Substring(0, 14);
				LogPasswordChanged(MailAccount, oldpassword);
				return;
			}
		}

		protected static string GenerateAccountPassword()
		{
			const string PasswordChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			StringBuilder result = new StringBuilder();
			byte[] buffer = new byte[1];
			using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				while (result.Length < 12)
				{
					rng.GetBytes(buffer);
					// Bytes from 248 to 255 are discarded. 248 is 62 times 4, so each of the 62
					// characters is equally likely. For example, byte 200 gives 200 % 62 = 14,
					// which is 'o'.
					if (buffer[0] < 248)
					{
						result.Append(PasswordChars[buffer[0] % PasswordChars.Length]);
					}
				}
			}
			return result.ToString();
		}



		/// <summary>
		/// Each Log* helper formats a translated message by key and writes it to the admin log.
		/// Some messages include the account password in plain text.
		/// </summary>
		protected void LogNewClient(string ClientName, string Password)
		{
			MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.Format("CREATE_NEW_CLIENT", ClientName, Password));
		}

		protected void LogNewDomain(string DomainName)
		{
			MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.Format("CREATE_NEW_DOMAIN", DomainName));
		}

		protected void LogNewAccount(MailMsgMigrMng.CMailAccount MailAccount)
		{
			MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.Format("CREATE_NEW_ACCOUNT", MailAccount.DisplayName, MailAccount.UserPassword));
		}

		protected void LogNewMailList(MailMsgMigrMng.CMailAccount MailAccount)
		{
			MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.Format("CREATE_NEW_MAILLIST", MailAccount.DisplayName));
		}

		protected void LogUnknownPassword(MailMsgMigrMng.CMailAccount MailAccount, string DefPassword)
		{
			MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.Format("UNKNOWN_PASSWORD_ACCOUNT", MailAccount.DisplayName, DefPassword));
		}

		protected void LogPasswordChanged(MailMsgMigrMng.CMailAccount MailAccount, string OldPassword)
		{
			MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.Format("CHANGE_PASSWORD_ACCOUNT", MailAccount.DisplayName, OldPassword, MailAccount.UserPassword));
		}

		protected void LogMailAliasChanged(MailMsgMigrMng.CMailAccount MailAccount, string OldAlias, string NewAlias)
		{
			MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.Format("MAIL_ALIAS_RENAMED", OldAlias, MailAccount.DisplayName, NewAlias));
		}

		protected void LogMailForwardChanged(MailMsgMigrMng.CMailAccount MailAccount, string OldForward, string NewForward)
		{
			MailMsgMigrMng.MailLogger.Admin(MailMsgMigrMng.Translator.Format("MAIL_REDIRECT_RENAMED", OldForward, MailAccount.DisplayName, NewForward));
		}
	}
}
