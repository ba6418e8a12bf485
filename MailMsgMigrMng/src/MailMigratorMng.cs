using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Xml;
using ForeignMigratorCore;
using ICSharpCode.SharpZipLib.Zip;
using Legacy;
using System.Threading;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Drives account and message backup and restore; per run it keeps the providers it used so
	/// they can be closed when the run ends.
	/// </summary>
	public class MailMigratorMng
	{
		private ArrayList m_usedProviders = new ArrayList();
		private	CAccountMng	m_accountMng = new CAccountMng();
		private MailSrvProvider m_imapProvider = null;

		public OnRestoreMailAccountContent m_OnRestoreMailAccountContent;
		private static ManualResetEvent m_event;
		private const string FinishEventName = "mailmigrmngfinishevent";

		static MailMigratorMng()
		{
			try
			{
				// Named event that another process can signal to ask for a stop; if creation
				// fails, WantBreakProcess always returns false.
				m_event = WinAPI.CreateManualResetEvent(FinishEventName, false);
			}
			catch (Exception e)
			{
				MailLogger.HandleException(e, false, true);
			}
		}

		/// <summary>
		/// Reloads all mail migration providers.
		/// </summary>
		public static void ReloadProviders()
		{
			MailSrvProvider.LoadMailProviders(null, true);
		}

		/// <summary>
		/// Determinates is there any informations.
		/// <see cref="MailSrvProvider.CanBackupMessages"/>
		///	<see cref="MailSrvProvider.CanBackupAccounts"/>
		/// </summary>
		public static bool HasInformationForBackup
		{
			get
			{
				for (int i = 0; i < MailSrvProvider.ProvidersCount; i++)
				{
					MailSrvProvider provider = MailSrvProvider.GetProvider(i, true/*checkAvailable*/);
					if (provider != null && 
						(provider.CanBackupAccounts || provider.CanBackupMessages))
						return true;
				}
				return false;
			}
		}


		/// <summary>
		/// Determinates is there any providers that can backup accounts.
		/// <see cref="MailSrvProvider.CanBackupAccounts"/>
		/// </summary>
		public static bool HasBackupProvidersWithBackupAccount
		{
			get
			{
				for (int i = 0; i < MailSrvProvider.ProvidersCount; i++)
				{
					MailSrvProvider provider = MailSrvProvider.GetProvider(i, true/*checkAvailable*/);
					if (provider != null && provider.CanBackupAccounts)
						return true;
				}
				return false;
			}
		}


		/// <summary>
		/// Clear mail account list.
		/// </summary>
		public void Clear()
		{
			m_accountMng.Clear();
		}


		/// <summary>
		/// Append mail account (and single domain nams) to account list.
		/// </summary>
		/// <param name="Name">Mail account name. UserName@domainname.</param>
		/// <param name="Password">Mail account password.</param>
		public void AddMailAccount(string Name, string Password)
		{
			m_accountMng.Add(Name, Password, null);
		}


		/// <summary>
		/// Append mail account to account list.
		/// </summary>
		/// <param name="Name">Mail account name. If DomainName is null or empty UserName@domainname</param>
		/// <param name="Password">Mail account password.</param>
		/// <param name="DomainName">Domainname where mail account exists.</param>
		public void AddMailAccount(string Name, string Password, string DomainName)
		{
			m_accountMng.Add(Name, Password, DomainName);
		}


		/// <summary>
		/// Load mail account list as xml string
		/// </summary>
		/// <param name="AccountsXml">Loaded xml.</param>
		public void SetMailAccounts(string AccountsXml)
		{
			if (AccountsXml == null)
				m_accountMng.Clear();
			else
				m_accountMng.LoadFrom(AccountsXml);
		}


		/// <summary>
		/// Gets mail account list.
		/// </summary>
		/// <returns>Mail acount list as Xml string.</returns>
		public string GetMailAccounts()
		{
			return m_accountMng.SaveToString();
		}


		/// <summary>
		/// Backup accounts with all providers (all that has method: CanBackupAccount -> true.) 
		/// </summary>
		/// <example>BackupMailAccounts()</example>
		/// <example><see cref="CFileMailProvider.BackupAccounts"/></example>
		public void BackupMailAccounts()
		{
			BackupMailAccounts(null);
		}


		/// <summary>
		/// Backup accounts with specified provider.
		/// </summary>
		/// <param name="ProviderIdString">Provider Id, <see cref="MailSrvProvider.IdString"/>.</param>
		/// <example>BackupAccounts("PUI9.x");</example>
		/// <example>BackupAccounts("Qmail4.x"); <EM>// Backup some account inforamtion from qmail quotasize file</EM></example>
		/// <example><see cref="MailSrvProvider.BackupAccounts"/></example>
		/// <see cref="HasInformationForBackup"/>
		public void BackupMailAccounts(string ProviderIdString)
		{
			doBackupMailAccounts(m_accountMng, ProviderIdString);
		}

		/// <summary>
		/// Adds mail accounts information from Zalnotor dump file (using emailnames.xml)
		/// </summary>
		/// <param name="DumpFile"></param>
		/// <returns></returns>
		public void AddMailAccountInfoFromZalnotorDump(string DumpFile)
		{
			m_accountMng.AddFromZalnotorDump(DumpFile);
		}

		/// <summary>
		/// Save accounts information to file 'accounts.YYYYMMDD.xml' in mail migrator configuration directory
		/// </summary>
		/// <returns></returns>
		public bool SaveCurrentMailAccountInfoAsBackupCommand()
		{
			// One file per day: a second save on the same date overwrites the earlier one.
			string fileName = Path.Combine(MailMigratorConfig.MailMigratorConfigDirectory, String.Format("accounts.{0}.xml", DateTime.Now.ToString("yyyyMMdd")));
			using (StreamWriter sw = new StreamWriter(fileName))
				sw.Write(m_accountMng.SaveToString());
			MailLogger.Info(String.Format("Mail accounts info saved to file '{0}'.", fileName));
			return true;
		}

	
		/// <summary>
		/// Stops mail servers (like Microsoft SMTP service or Qmail smtp)
		/// </summary>
		public static void StopMailServers()
		{
			MailSrvProvider.StopRegistedMailServers();
		}



		/// <summary>
		///  Get domain properties collected by providers (exlude p4downgrade provider)
		/// </summary>
		/// <returns>Accounts as Xml string. Accounts info as string</returns>
		public string GetDomainsInfo()
		{
			// Returns null, not an empty string, when no domains are known; otherwise names are
			// comma-joined, e.g. "a.com,b.com".
			string info = null;

			DomainInfo[] domains = m_accountMng.GetDomainList();
			foreach (DomainInfo domain in domains)
			{
				if (info != null)
					info += ',' + domain.DomainName;
				else
					info = domain.DomainName;
			}
			return info;
		}


		/// <summary>
		///  Get domain properties collected by providers (exlude p4downgrade provider)
		/// </summary>
		/// <returns>Accounts as Xml string.</returns>
		public string GetDomainsInfoAsXml()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(sw);
			writer.WriteStartDocument();
			writer.WriteStartElement("Accounts");
			writer.WriteAttributeString("client", String.Empty);

			// Returns null when no domain was written; the writer is left open in that case.
			if (m_accountMng.WriteDomainInfo(writer) <= 0)
				return null;

			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			writer.Close();

			return sw.ToString();
		}


		/// <summary>
		/// Adds client domain parameter to Domain list XML info
		/// </summary>
		/// <param name="DomainInfo">Domain info Xml string</param>
		/// <param name="ClientAccount">Client admin login</param>
		/// <returns></returns>
		public static string AddClientToDomainsInfo(string DomainInfo, string ClientAccount)
		{
			if (ClientAccount == null)
				ClientAccount = String.Empty;
			if (DomainInfo == null)
				DomainInfo = String.Empty;

			// Only the contents of every Accounts element are kept, so any client attribute in the
			// input is replaced by ClientAccount.
			if (DomainInfo != String.Empty)
			{
				StringReader sr = new StringReader(DomainInfo);
				DomainInfo = String.Empty;

				XmlTextReader tr = new XmlTextReader(sr);
				tr.XmlResolver = null;
				while (tr.Read())
				{
					if (tr.NodeType == XmlNodeType.Element && tr.Name == "Accounts")
						DomainInfo += tr.ReadInnerXml();
				}
			}

			// ClientAccount is inserted without XML escaping, so quotes or angle brackets in it
			// produce invalid XML.
			return String.Format("<{0} client=\"{1}\">{2}</{0}>", "Accounts", ClientAccount, DomainInfo);
		}

		/// <summary>
		/// Sets provider configuration parameters.
		/// </summary>
		/// <remarks>MailSrvProvider.GetProvider(ProviderName, false).LoadParameters</remarks>
		/// <param name="ProviderName">Provider name</param>
		/// <param name="ParameterNames">Parameter names array</param>
		/// <param name="ParameterValues">Parameter values array</param>
		/// <returns></returns>
		public static bool SetMailProviderParameters(string ProviderName, string[] ParameterNames, 
			string[] ParameterValues)
		{
			MailSrvProvider provider = MailSrvProvider.GetProvider(ProviderName, false); 
			if (provider != null)
			{
				provider.LoadParameters(ParameterNames, ParameterValues);
				return true;
			}
			
			// no such provider name!!!
			MailLogger.Error(
				String.Format("Cannot SetMailProviderParameters. Unknown provider '{0}'.", ProviderName));
			return false;
		}


		/// <summary>
		/// Include only selected domains.
		/// </summary>
		/// <param name="Domains">Domain list.</param>
		public void SelectDomains(string[] Domains)
		{
			// A null or empty list keeps every domain rather than excluding all.
			if (Domains == null || Domains.Length == 0)
				return;

			foreach (DomainInfo domain in m_accountMng.GetDomainList())
			{
				// "found" here means the domain was not matched in Domains and must be removed.
				bool found = true;
				foreach (string selectedDomainName in Domains)
				{
					if (0 == string.Compare(selectedDomainName, domain.DomainName, true))
					{
						found = false;
						break;
					}
				}
				if (found)
				{
					MailLogger.Debug(string.Format("Domain '{0}' does not selected for migraion. Excluded.", domain.DomainName));
					// Removal goes through m_accountMng, not domain, so indexing domain while
					// removing relies on domain being a separate list from GetDomainList.
					for (int p = 0; p < domain.Count; p++)
						m_accountMng.Remove(domain[p]);
				}
			}
		}


		/// <summary>
		/// Backup mail accounts messages to file. 
		/// </summary>
		/// <param name="dumpDesc"> See CDumpDescription</param>
		public void BackupMessages(DumpDescription dumpDesc)
		{
			BackupMessages(dumpDesc, MailMigratorConfig.DefaultBackupProvider);
		}


		/// <summary>
		/// Backup mail accounts messages to file using specified provider. If provider cannot 
		/// backup account it will be ignored... 
		/// </summary>
		/// <param name="dumpDesc">See <see cref="CDumpDescription"/></param>
		/// <param name="ProviderIdString"> Provider Id. See MailSrvProvider.ProviderId</param>
		/// <see cref="HasInformationForBackup"/>
		/// <example>BackupMessages("PUI9.x"); </example>
		/// <example><see cref="MailSrvProvider.BackupMessages"/></example>
		public void BackupMessages(DumpDescription dumpDesc, string ProviderIdString)
		{			
			doBackupMessages(dumpDesc, m_accountMng, ProviderIdString);
		}



		/// <summary>
		/// Restore account messages from file 
		/// (uses PMM compiled provider selection feature: 
		/// CAccountMailMessagesProvider.AccountHasInformationInDump(MailAccount)
		/// </summary>
		/// <param name="dumpDesc">See <see cref="CDumpDescription"/></param>
		/// <example>RestoreMessages("file://C:/dump");</example>
		public void RestoreMessages(DumpDescription dumpDesc)
		{
			RestoreMessages(dumpDesc, MailMigratorConfig.DefaultRestoreProvider);
		}

		/// <summary>
		/// Restore account messages from file using concreate provider (can be null - then uses 
		/// CAccountMailMessagesProvider.AccountHasInformationInDump(MailAccount)). 
		/// </summary>
		/// <param name="dumpDesc">See <see cref="CDumpDescription"/></param>
		/// <param name="ProviderIdString">Provider Id</param>
		/// <example>RestoreMessages("file:///c:/dump", "Kerio5.x");</example>
		/// <example><see cref="MailSrvProvider.RestoreMessages"/></example>
		public void RestoreMessages(DumpDescription dumpDesc, string ProviderIdString)
		{
			doRestoreMessages(dumpDesc, m_accountMng, ProviderIdString);
		}


		/// <summary>
		/// Restore account messages from file using concreate provider (can be null - then uses 
		/// CAccountMailMessagesProvider.AccountHasInformationInDump(MailAccount)). For all accounts
		/// from AccountMng or for all accounts in dump if (AccountMng==null)
		/// </summary>
		/// <param name="dumpDesc">See <see cref="CDumpDescription"/></param>
		/// <param name="AccountMng">Acounts accounts should be restored. If null or empty all accounts from dump.</param>
		/// <param name="ProviderIdString">Provider Id</param>
		/// <example>RestoreMessages("file:///c:/dump", "Kerio5.x");</example>
		/// <example><see cref="MailSrvProvider.RestoreMessages"/></example>
		public void RestoreMessages(DumpDescription dumpDesc, CAccountMng AccountMng, 
			string ProviderIdString)
		{
			if (AccountMng == null)
				throw new ArgumentNullException("AccountMng");

			doRestoreMessages(dumpDesc, AccountMng, ProviderIdString);
		}


		/// <summary>
		/// Breaks backup or restore process. 
		/// </summary>
		/// <see cref="MailSrvProvider.CheckBreak"/>.
		public static bool WantBreakProcess()
		{
			// Zero timeout: polls the stop event without blocking.
			return m_event != null && (m_event.WaitOne(0, true) || WinAPI.IsEventFileSet(FinishEventName));
		}

		/// <summary>
		/// Asks a running backup or restore, in this or another process, to stop.
		/// </summary>
		public static void StopProcess()
		{
			if (m_event != null)
				m_event.Set();
			WinAPI.SetEventFile(FinishEventName);
		}


		/// <summary>
		/// Backup mail accounts
		/// </summary>
		/// <param name="accountMng">Accounts</param>
		/// <param name="ProviderIdString">Provider</param>
		public void doBackupMailAccounts(CAccountMng accountMng, string ProviderIdString)
		{
			try
			{
				if (ProviderIdString != null && ProviderIdString != String.Empty)
				{
					MailSrvProvider provider = getProviderByIdString(ProviderIdString);

					// An explicit provider that is not available only logs a warning; it does not
					// throw.
					if (provider.Available)
					{
						if (provider.CanBackupAccounts)
						{
							try
							{
								addUsedProviders(provider);
								provider.BackupAccounts(accountMng);
							}
							catch (Exception e)
							{
								MailLogger.HandleException(e, false, true);
							}
						}
						else
							MailLogger.Warning(String.Format("Provider '{0}' cannot backup account list.", ProviderIdString));
					}
					else
						MailLogger.Warning(String.Format("Provider '{0}' is not available. Cannot backup accounts.", ProviderIdString));
				}
				else
				{									
					// Without a provider id every available provider that can back up accounts
					// contributes, and one failing provider does not stop the rest.
					for (int i = 0; i < MailSrvProvider.ProvidersCount; i++)
					{
						MailSrvProvider provider = MailSrvProvider.GetProvider(i, true /*checkAvailable*/);
						if (provider != null && provider.CanBackupAccounts)
						{
							try
							{
								provider.BackupAccounts(accountMng);
							}
							catch (Exception e)
							{
								MailLogger.HandleException(e, false, true);
							}
						}
					}

				}

			}
			finally
			{
				closeUsedProviders();
			}
			// Several providers may add the same account, so duplicates are removed after all of
			// them have run.
			accountMng.KillDuplicates();
		}



		/// <summary>
		/// Backup messages
		/// </summary>
		/// <param name="dumpDesc">Destination</param>
		/// <param name="AccountMng">Accounts</param>
		/// <param name="ProviderIdString">Provider</param>
		protected void doBackupMessages(DumpDescription dumpDesc, CAccountMng AccountMng, 
			string ProviderIdString)
		{
			int error_num = 0;

			try
			{
				MailLogger.Admin(Translator.Format("MAIL_ACCOUNTS_DUMP_STARTED", AccountMng.Count));
				CDumper dumper;
				// Only "xml" (any case) picks the XML dumper; every other value, including
				// "script", uses the file dumper.
				if (String.Compare(MailMigratorConfig.DumperType, "xml", true) == 0)
					dumper = new CXmlDumper(dumpDesc);
				else
					dumper = new CFileDumper(dumpDesc);

				if (!Directory.Exists(dumper.DumpFolder))
					Directory.CreateDirectory(dumper.DumpFolder);

				dumper.BeginDump(false);
				try
				{
					for (int i = 0; i < AccountMng.Count; i++)
					{
						try
						{
                            // Checking before each account lets a stop request end the run between
                            // accounts; the user-break exception stops the loop through
                            // canContinueDump.
                            MailSrvProvider.CheckBreak();
							doDumpAccount(dumper, AccountMng[i], ProviderIdString);
						}
						catch (Exception e)
						{
							error_num++;
							MailLogger.Admin(Translator.Format("ERR_ACOUNT_HAS_ERROR", AccountMng[i].UserName), e.Message);
							MailLogger.HandleException(e, false, true);
							if (!canContinueDump(null, e))
							{
								MailLogger.Admin("ERR_CANNOT_CONTINUE_BACKUP", e.Message);
								// On abort, the total is raised so the final report counts
								// unprocessed accounts as failed, e.g. 2 failures out of 10 at
								// abort gives 10 errors.
								error_num += (AccountMng.Count - error_num);	// put unprocessed as errors
								break;
							}
						}
					}
				}
				finally
				{
					dumper.EndDump();
				}
			}
			finally
			{
				MailLogger.Admin(Translator.GetString("MAIL_ACCOUNTS_DUMP_FINISHED"));
				closeUsedProviders();
			}

			if (error_num > 0)
				MailLogger.Admin(Translator.Format("ERR_MAIL_MIGRATION_HAS_ERRORS", error_num, AccountMng.Count));
		}


		/// <summary>
		/// Dump account
		/// </summary>
		/// <param name="dumper">Destinatioin</param>
		/// <param name="MailAccount">Account to dump</param>
		/// <param name="ProviderIdString">Provider</param>
		protected void doDumpAccount(CDumper dumper, CMailAccount MailAccount, string ProviderIdString)
		{
			// EndDumpAccount in the finally block pairs with this call even when the account is
			// skipped or throws.
			dumper.BeginDumpAccount(MailAccount);

			try
			{
				if (!dumper.CanProcessAccount(MailAccount))
				{
					MailLogger.Debug(String.Format("Cannot process mail account {0}.", MailAccount.DisplayName));
					return;
				}
				
				if (!NameRules.IsCorrectDomainName(MailAccount.DomainName))
				{
					MailLogger.Warning(String.Format("Cannot backup mail account {0}. Domain name is invalid for Zalnotor.", 
						MailAccount.DisplayName));
					return;
				}
				
				if (MailAccount.IsGroup)
				{
					MailLogger.Warning(String.Format("Cannot backup mail account {0}. Account is a group", 
						MailAccount.DisplayName)); 
					return;
				}

				if (!MailMigratorConfig.SkipBackupMailMessages)
				{
					if (ProviderIdString != null && ProviderIdString != String.Empty)
					{
						MailSrvProvider provider = getProviderByIdString(ProviderIdString);
						if (provider.Available)
						{
							if (provider.CanBackupMessages)
							{
								provider.BackupMessages(MailAccount, dumper);
								addUsedProviders(provider);
							}
							else
								MailLogger.Warning(String.Format("Provider '{0}' cannot backup mail mesages.", ProviderIdString));
						}
						else
							MailLogger.Warning(String.Format("Provider '{0}' is not available. Cannot backup messages.", ProviderIdString));
					}
					else
					{
						bool found = false;
						// First pass: the first provider whose CheckAccount confirms that it owns
						// the account wins; exceptions from it propagate to the caller.
						for (int i = 0; i < MailSrvProvider.ProvidersCount && !found; i++) 
						{
							MailSrvProvider provider = MailSrvProvider.GetProvider(i, true /*checkAvailable*/);
							if (provider != null && provider.CanCheckAccount && provider.CheckAccount(MailAccount))
							{
								provider.BackupMessages(MailAccount, dumper);
								addUsedProviders(provider);
								found = true;
							}
						}
						if (!found)
						{
							// try to find backup provider without check
							for (int i = 0; i < MailSrvProvider.ProvidersCount  && !found; i++) 
							{
								MailSrvProvider provider = MailSrvProvider.GetProvider(i, true /*checkAvailable*/);
								if (provider != null && !provider.CanCheckAccount && provider.CanBackupMessages)
								{
									try
									{
										provider.BackupMessages(MailAccount, dumper);
										addUsedProviders(provider);
										found = true;
									}
									catch (Exception e)
									{
										MailLogger.Error(String.Format("Try backup on {0} provider failed", provider.DisplayName), e.Message);
									}
								}
							}
						}
						// Counted as an account error by doBackupMessages, which continues with
						// the next account.
						if (!found)
							throw new MailSrvProviderAccounException(String.Format(
								"Cannot backup account {0}. Provider not found!", MailAccount.DisplayName));
					}
				}
				else
				{
					MailLogger.Debug("Backup of messages is skipped by configuraion value");
				}

			}
			finally 
			{
				dumper.EndDumpAccount();
			}

		}


		/// <summary>
		/// Restoring accounts
		/// </summary>
		/// <param name="AccountMng"></param>
		/// <param name="ProviderIdString"></param>
		protected void doRestoreAccounts(CAccountMng AccountMng, string ProviderIdString)
		{
			try
			{
				MailSrvProvider restoreProvider = null;
				if (ProviderIdString != null && ProviderIdString != String.Empty)
				{
					restoreProvider = getProviderByIdString(ProviderIdString);
					if (!restoreProvider.Available)
						throw new MailSrvProviderServerException(String.Format("Provider '{0}' is not available. Cannot restore accounts.", 
							ProviderIdString));

					if (!restoreProvider.CanRestoreAccounts)
						throw new MailSrvProviderServerException(String.Format("Provider '{0}'cannot restore accounts!", ProviderIdString));
				}
				else
				{
					// Picks the first available provider able to restore accounts; the else branch
					// clears the variable so a rejected last provider is not used.
					for (int i = 0; i < MailSrvProvider.ProvidersCount; i++)
					{
						restoreProvider = MailSrvProvider.GetProvider(i, true /*checkAvailable*/);
						if (restoreProvider != null && restoreProvider.CanRestoreAccounts)
							break;
						else
							restoreProvider = null; // provider found, but it cannot be used for restore accounts
					}
				}
				if ( restoreProvider != null)
				{
					restoreProvider.RestoreAccounts(AccountMng);
					addUsedProviders(restoreProvider);
				}
				else
					throw new MailSrvProviderServerException(String.Format("Cannot restore accounts! Thare are no providers!"));
			}
			finally
			{
				closeUsedProviders();
			}
		}


		/// <summary>
		/// Restoring messages
		/// </summary>
		/// <param name="dumpDesc">from</param>
		/// <param name="AccountMng">accounts</param>
		/// <param name="ProviderIdString">provider</param>
		protected void doRestoreMessages(DumpDescription dumpDesc, CAccountMng AccountMng, string ProviderIdString)
		{
			int error_num = 0;
			int accountsProcessed = 0;

			try
			{
				// Fresh list, so providers still recorded from an earlier run are not closed by
				// this one.
				m_usedProviders = new ArrayList();

				DumperReader reader = new DumperReader(dumpDesc);

				reader.BeginRestore();
				try
				{
					if (AccountMng.Count > 0)
					{
						MailLogger.Admin(Translator.Format("RESTORE_FOR_ACCOUNTS_STARTED", AccountMng.Count));
					}
					else
					{
						MailLogger.Admin(Translator.GetString("RESTORE_ACCOUNT_FROM_RESTORE_STARTED"));
					}
					ArrayList selectedAccounts = new ArrayList();
					CMailAccount MailAccount;
					while ((MailAccount = reader.NextAccount()) != null)
					{
						// A non-empty AccountMng acts as a filter over the dump; an empty one
						// restores every account found in the dump.
						if (AccountMng.Count > 0)
						{
							bool selected = false;
							for (int i = 0; i < AccountMng.Count; i++)
							{
								if (AccountMng[i].Equals(MailAccount))
								{
									// Uses the caller's account object instead of the one read
									// from the dump, so its parameters are the ones applied.
									MailAccount = AccountMng[i]; // to ensure that account parameters has deeper check
									selected = true;
									selectedAccounts.Add(MailAccount);
									break;
								}
							}
							if (!selected)
								MailAccount = null;
						}

						// check again for name rules
						if (MailAccount != null && !reader.CanProcessAccount(MailAccount))
						{
							MailLogger.Warning(String.Format("Cannot process account {0}", MailAccount.DisplayName));
							MailAccount = null;
						}

						if (MailAccount != null)
						{
							MailLogger.Admin(Translator.Format("RESTORE_ACCOUNT_STARTED", MailAccount.DisplayName));
							accountsProcessed++;
							try
							{
								doRestoreAccountMessages(reader, MailAccount, ProviderIdString);
							}
							catch(Exception e)
							{
								error_num++;
								MailLogger.HandleException(e, false, true);
								MailLogger.RegisterError(e);
								
								if (!canContinueRestore(null, e))
								{
									MailLogger.Admin("ERR_CANNOT_CONTINUE_RESTORE", e.Message);
									break;
								}
							}
							MailLogger.Admin(Translator.Format("RESTORE_ACCOUNT_FINISHED", MailAccount.DisplayName));
						} 
					}
					// Reports selected accounts that never appeared in the dump.
					if (AccountMng.Count > 0 && selectedAccounts.Count != AccountMng.Count)
					{
						// not all selected accounts was processed
						for (int i = 0; i < AccountMng.Count; i++)
							if (!selectedAccounts.Contains(AccountMng[i]))
								MailLogger.Admin(Translator.Format("RESTORE_ACCOUNT_NOT_FOUND", AccountMng[i].DisplayName));
					}
				}
				catch(Exception e)
				{
					MailLogger.RegisterError(e);
					MailLogger.Error("CMailRestoreMng::RestoreAccountsMessages", e.Message);
					error_num++;
				}
				finally
				{
					reader.EndRestore();
				}
			}
			finally
			{
				if (AccountMng.Count > 0)
					accountsProcessed = AccountMng.Count;

				closeUsedProviders();
			}
			
			if (error_num > 0)
				MailLogger.Admin(Translator.Format("ERR_RESTORE_ACCOUNTS_HAS_ERRORS", error_num, accountsProcessed));
			else
				MailLogger.Admin(Translator.Format("RESTORE_FINISHED", accountsProcessed));
		}


		/// <summary>
		/// Restore account
		/// </summary>
		/// <param name="DumperReader">from</param>
		/// <param name="MailAccount">account</param>
		/// <param name="ProviderIdString">provider</param>
		protected void doRestoreAccountMessages(DumperReader DumperReader, CMailAccount MailAccount, string ProviderIdString)
		{
			if (!DumperReader.CanProcessAccount(MailAccount))
			{
				MailLogger.Warning(String.Format("Cannot process account {0}", MailAccount.DisplayName));
				return;
			}

			if (m_OnRestoreMailAccountContent != null)
				m_OnRestoreMailAccountContent(this, MailAccount);

			MailSrvProvider provider = null;
			if (ProviderIdString != null && ProviderIdString != String.Empty)
			{
				provider = getProviderByIdString(ProviderIdString);
				if (!provider.Available)
					throw new MailSrvProviderServerException(String.Format("Provider '{0}' is not available. Cannot restore messages.", 
						ProviderIdString));

				if (!provider.CanRestoreMessages)
					throw new MailSrvProviderServerException(String.Format("Provider '{0}'cannot restore messages!", ProviderIdString));
			}
			else
			{
				for (int i = 0; i < MailSrvProvider.ProvidersCount; i++) 
				{
					provider = MailSrvProvider.GetProvider(i, true /*checkAvailable*/);
					if (provider != null && provider.CanCheckAccount && provider.CheckAccount(MailAccount))
						break;
					else
						provider = null;
				}
			}

			CMailMessage msg;
			int msg_num = 0;
			int error_num = 0;
            // When the chosen provider is IMAP itself, the extra local-IMAP attempt is skipped.
            bool imapSkipped = provider != null && provider.IdString == "IMAP4";
			try
			{
				while ((msg = DumperReader.NextMessage()) != null)
				{
                    MailSrvProvider.CheckBreak();
					// try to smart restore messages using IMAP if possible
					if (MailMigratorConfig.SmartRestore && !imapSkipped)
					{
						try
						{
							if (restoreUsingImap(MailAccount, msg))
								continue;
							imapSkipped = true;
						}
						catch (Exception e)
						{
							// we try to restore message using concreate provider if imap acceccing find mailbox for this account... otherwise we try again.
							MailLogger.IgnoreError(e);

							if (e is MailSrvProviderConnectException || e is MailSrvProviderAccounException)
							{
								imapSkipped = true;
							}
						}
					}

					// Reached when IMAP is off or failed; the message then goes through the
					// selected provider.
					msg_num++;
					try
					{
						MailLogger.Info(String.Format("Restore message {0} for account {1} has started", msg_num, MailAccount.DisplayName));
						if (provider == null)
						{
							// Without a checked provider, the first non-checking provider that
							// accepts a message is kept for the account's remaining messages.
							bool found = false;
							for (int i = 0; i < MailSrvProvider.ProvidersCount  && !found; i++) 
							{
								provider = MailSrvProvider.GetProvider(i, true /*checkAvailable*/);
								if (provider != null && !provider.CanCheckAccount)
								{
									try
									{
										provider.RestoreMessage(MailAccount, msg);
										found = true;
									}
									catch (Exception e)
									{
										MailLogger.Error(String.Format("Try restore on {0} provider failed", provider.DisplayName), e.Message);
										provider = null;
									}
								}
								else
									provider = null;
							}
							if (!found)
								throw new MailSrvProviderAccounException(String.Format(
									"Cannot restore account {0}. Provider not found!", MailAccount.DisplayName));
						}
						else	
							provider.RestoreMessage(MailAccount, msg);

						MailLogger.Info(String.Format("Restore message {0} for account {1} has finished", msg_num, MailAccount.DisplayName));
					}
					catch (Exception e)
					{
						MailLogger.HandleException(e, false, true);
						MailLogger.Info(String.Format("Message {0} from account {1} has errors", msg_num, MailAccount.DisplayName));
						error_num++;
						// Provider or user-break errors rethrow to the outer catch, ending this
						// account; account errors skip the remaining messages; other errors
						// continue with the next message.
						if (!canContinueRestore(provider, e))
							throw e;
						if (e is MailSrvProviderAccounException)
						{
							MailLogger.Admin(Translator.Format("ERR_CANNOT_CONTINUE_RESTORE_ACCOUNT", MailAccount.DisplayName), e.Message);
							break; //cannot restore account. skip further processing.
						}
					}

				}
			}
			catch (Exception e)
			{
				MailLogger.HandleException(e, false, true);
				MailLogger.Info(String.Format("Cannot restore messages (from {0}) for account {1}", msg_num, MailAccount.DisplayName));
				error_num++;
				if (e is MailSrvProviderUserBreakException)
					throw;
			}
			finally
			{
				if (provider != null)
				{
					addUsedProviders(provider);
				}
			}

			// Any failed message fails the account as a whole, so doRestoreMessages counts it as
			// an error.
			if (error_num > 0)
			{
				MailLogger.Admin(Translator.Format("ERR_RESTORE_ACCOUNT_HAS_ERRORS", MailAccount.DisplayName, error_num));
				throw new MigratorException(Translator.Format("ERR_RESTORE_ACCOUNT_HAS_ERRORS", MailAccount.DisplayName, error_num));
			}
		}

		/// <summary>
		/// Returns false only when no IMAP provider is registered or installed; delivery failures
		/// are thrown to the caller.
		/// </summary>
		private bool restoreUsingImap(CMailAccount MailAccount, CMailMessage message)
		{
			if (m_imapProvider == null)
			{
				MailSrvProvider imapProvider = MailSrvProvider.GetProvider("IMAP4", false);
				if (imapProvider != null)
				{
					m_imapProvider = (MailSrvProvider) Activator.CreateInstance(imapProvider.GetType());
					m_imapProvider.LoadParameters(new string[] {"Address", "Port", "ProtocolLog", "Timeout"}, 
						new string[] {"127.0.0.1", "143", 
										 imapProvider.GetType().InvokeMember("LogginOn", 
											 System.Reflection.BindingFlags.GetProperty, 
											 null, imapProvider, null).ToString(),
										 ((int)imapProvider.GetType().InvokeMember("TimeOut", 
											 System.Reflection.BindingFlags.GetProperty, 
											 null, imapProvider, null) / 1000).ToString()});
				}
			}

			if (m_imapProvider != null && m_imapProvider.Installed)
			{
				m_imapProvider.RestoreMessage(MailAccount, message);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A null provider means only the user-break check applies.
		/// </summary>
		private bool canContinueRestore(MailSrvProvider provider, Exception e)
		{				
			// if (provider == null) - we do not known about provider on this step

			// if provider says we can not continue restore: return false
			if (provider != null && !provider.CanCotinueWork(e))
				return false;

			// if generic erorr 
			if (e is MailSrvProviderUserBreakException)
				return false;

			return true;
		}


		/// <summary>
		/// Gets provider by id (or throws exception)
		/// </summary>
		/// <param name="ProvideridString">Provider ID</param>
		protected MailSrvProvider getProviderByIdString(string ProvideridString)
		{
			// Looks up by id regardless of availability; callers check Available themselves.
			MailSrvProvider provider = MailSrvProvider.GetProvider(ProvideridString, false); //false == do not check availability
			if (provider == null)
			{
				throw new Exception(String.Format("Unknown provider '{0}'", ProvideridString));
			}

			return provider;
		}



		protected bool canContinueDump(MailSrvProvider provider, Exception e)
		{				
			// if (provider == null) - we do not known about provider on this step

			// if provider says we can not continue restore: return false
			if (provider != null && !provider.CanCotinueWork(e))
				return false;

			// if generic erorr 
			if (e is MailSrvProviderUserBreakException)
				return false;

			return true;
		}


		/// <summary>
		/// Closed and destroy used providers.
		/// </summary>
		private void closeUsedProviders()
		{
			// Close errors are ignored so every provider gets closed, and the list is always
			// emptied for the next run.
			try
			{
				foreach (MailSrvProvider provider in m_usedProviders)
				{
					try
					{
						provider.CloseObjects();
					}
					catch (Exception ex)
					{
						MailLogger.IgnoreError(ex);
					}
				}
			}
			finally
			{
				m_usedProviders.Clear();
			}
		}


		private void addUsedProviders(MailSrvProvider provider)
		{
			// Prevents closing the same provider twice when it serves several accounts.
			if (provider != null && !m_usedProviders.Contains(provider))
				m_usedProviders.Add(provider);
		}

	}
}
