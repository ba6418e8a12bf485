/*
 * Runs mail backups by holding the account list, the server provider and the dumper, filling them
 * from setters or an XML command, and then dumping each account through a provider into the
 * dumper. startDump and endDump bracket every run, and a second run or a property change during a
 * run raises ERR_PENDING_OPERATION. endDump and the Process* entry points close and clear the
 * provider and dumper, so both must be supplied again before the next run. The static constructor
 * loads the provider registry before any instance is used.
 */
using System;

using MailMsgMigrMng;

using MailMigratorCommon;

using System.Xml;
using ForeignMigratorCore;
using System.IO;

namespace MailMigratorBackup
{
	public class CMailBackupMng: IMailBackupMng
	{
		static CMailBackupMng()
		{
			MailSrvProvider.LoadMailProviders(null, false);
		}

		private CAccountMng m_accountMng = null;
		private CDumper m_dumper = null;
		private MailSrvProvider m_mailProvider = null;
		private bool m_dumpStarted = false;
		private string m_dumperType = null;
		private bool m_doBackupAccounts = false;

		public CMailBackupMng() : base()
		{
			m_accountMng = new CAccountMng();
		}

		/// <summary>
		/// Assigning null empties the current list instead of storing null, so after construction
		/// the getter never returns null.
		/// </summary>
		public CAccountMng AccountMng
		{
			get {return m_accountMng;}
			set
			{
				CheckForPendingOperations();
				if (value == null)
				{
					AccountMng.Clear();
				}
				else
				{
					m_accountMng = value;
				}
			}
		}

		public CDumper Dumper
		{
			get {return m_dumper;}
			set
			{
				CheckForPendingOperations();
				m_dumper = value;
			}
		}

		public MailSrvProvider MailProvider
		{
			get {return m_mailProvider;}
			set
			{
				CheckForPendingOperations();
				m_mailProvider = value;
			}
		}

		/// <summary>
		/// Each account is dumped in its own try, so a failure is logged and counted while the loop
		/// goes on. endDump runs in finally even after a break, and the summary exception is thrown
		/// only after that cleanup.
		/// </summary>
		public void DumpAccounts()
		{
			int FailedAccounts = 0;

			startDump();

			try
			{
					MailLogger.Admin(Translator.Format("MAIL_ACCOUNTS_DUMP_STARTED", AccountMng.Count));
				
				for (int i = 0; i < AccountMng.Count; i++)
				{
					try
					{
						DoDumpAccount(AccountMng[i]);
					}
					catch (Exception e)
					{
						FailedAccounts ++;
						MailLogger.Admin(Translator.Format("ERR_ACOUNT_HAS_ERROR", AccountMng [i].UserName),
										 e.Message);

						MailLogger.Error("CMailBackupMng::DumpAccounts()", e);

						// Stop backup if the provider cannot continue after the error
						if (!CanContinueDump (e))
						{
							MailLogger.Admin("ERR_CANNOT_CONTINUE_BACKUP", e.Message);
							// When the provider cannot go on, every account counts as failed. For
							// example, with 10 accounts and a second failure, 2 + (10 - 2) gives
							// 10.
							FailedAccounts += (AccountMng.Count - FailedAccounts);
							break;
						}
					}
				}
			}
			finally
			{
				endDump();
				MailLogger.Admin(Translator.GetString("MAIL_ACCOUNTS_DUMP_FINISHED"));
			}

			if (FailedAccounts > 0)
			{
				MailLogger.Admin(Translator.Format("ERR_MAIL_MIGRATION_HAS_ERRORS", FailedAccounts, AccountMng.Count));
				throw new MigratorException(Translator.Format("ERR_MAIL_MIGRATION_HAS_ERRORS", FailedAccounts, AccountMng.Count));
			}
		}

		public void DumpAccount(CMailAccount MailAccount)
		{
			startDump();
			try
			{
				DoDumpAccount(MailAccount);
			}
			finally
			{
				endDump();
			}
		}

		/// <summary>
		/// Accounts that the dumper rejects, or whose domain name fails NameRules, are skipped with
		/// no dump entry. Past that point the finally always pairs BeginDumpAccount with
		/// EndDumpAccount, even for groups, which return early and leave an account entry with no
		/// messages.
		/// </summary>
		protected void DoDumpAccount (CMailAccount MailAccount)
		{
			MailSrvProvider.CheckBreak();

			if (Dumper == null)
			{
				throw new ArgumentNullException("Dumper");
			}
			
			if (!Dumper.CanProcessAccount(MailAccount))
			{
				MailLogger.Debug(string.Format("Cannot process mail account {0}.", MailAccount.DisplayName));
				return;
			}

			if (!NameRules.IsCorrectDomainName(MailAccount.DomainName))
			{
				MailLogger.Warning(string.Format("Cannot backup mail account {0}. Domain name is invalid for Zalnotor.", MailAccount.DisplayName));
				return;
			}

			MailSrvProvider mailProvider = MailProvider;
			string[] MailSrvNames = null;
			Dumper.BeginDumpAccount(MailAccount);
			try
			{
				if (MailAccount.IsGroup)
				{
					MailLogger.Warning(string.Format("Cannot backup mail account {0}. Account is a group", MailAccount.DisplayName));
					return;
				}

				// With no provider set, registered providers are tried in two passes. The first
				// uses providers that can check the account, takes the first one that accepts it,
				// and lets its errors propagate. The second tries providers that cannot check,
				// logs each failure and stops at the first success. If neither pass succeeds, the
				// account fails.
				if (mailProvider == null)
				{
					MailLogger.Warning("MailSrvProdiver is null. Try registed providers.");

					bool processed = false;
					if (MailSrvNames == null)
					{
						MailSrvNames = MailSrvProvider.GetMailSrvBackupProviders();
					}
					for (int i = 0; (i < MailSrvNames.Length) && (!processed); i ++)
					{
						mailProvider = MailSrvProvider.GetMailSrvProvider(MailSrvNames [i]);

						if ((mailProvider.CanCheckAccount) && mailProvider.CheckAccount(MailAccount))
						{
							mailProvider.BackupMessages (MailAccount, Dumper);
							processed = true;
						}
					}

					if (!processed)
					{
						for (int i = 0; (i < MailSrvNames.Length) && (!processed); i ++)
						{
							mailProvider = MailSrvProvider.GetMailSrvProvider(MailSrvNames [i]);
							if (!mailProvider.CanCheckAccount)
							{
								try
								{
									mailProvider.BackupMessages (MailAccount, Dumper);
									processed = true;
								}
								catch 	(Exception e) 
								{
									MailLogger.Error(string.Format("Try backup on {0} provider failed", mailProvider.DisplayName), e.Message);
								}
							}
						}								
					}

					if (!processed)
					{
						throw new MailSrvProviderAccounException(string.Format("Can not backup account {0}. Provider not found!", MailAccount.DisplayName));
					}
				}
				else
				{
					mailProvider.BackupMessages (MailAccount, Dumper);
				}
			}
			finally
			{
				Dumper.EndDumpAccount();
			}
		}

		/// <summary>
		/// Fills the list from the set provider, or from every registered provider that supports
		/// account backup, and then runs KillDuplicates over the merged list.
		/// </summary>
		public void BackupAccounts(CAccountMng AccountMng)
		{
			if (MailProvider != null)
			{
				MailProvider.BackupAccounts(AccountMng);
			}
			else
			{
				string[] MailSrvNames = MailSrvProvider.GetMailSrvBackupProviders();
				for (int i = 0; i < MailSrvNames.Length; i++)
				{
					if (MailSrvProvider.GetMailSrvProvider(MailSrvNames[i]).CanBackupAccounts)
					{
						MailSrvProvider.GetMailSrvProvider(MailSrvNames[i]).BackupAccounts(AccountMng);
					}
				}
			}

			AccountMng.KillDuplicates();
		}

		private void startDump()
		{
			// The check and the flag set happen under one lock, so two callers on this instance
			// cannot both pass CheckForPendingOperations.
			lock (this)
			{
				CheckForPendingOperations();
				m_dumpStarted = true;
				MailMigratorMng.StartProcess();
			}
		}

		private void endDump()
		{
			lock (this)
			{
				// The flag is cleared before closeObjects because it goes through the MailProvider
				// setter, which calls CheckForPendingOperations and would throw while the flag is
				// set.
				m_dumpStarted = false;
				closeObjects();
				MailMigratorMng.EndProcess();
			}
		}

		private void closeObjects()
		{
			if (MailProvider != null)
			{
				MailProvider.CloseObjects();
			}
			if (m_dumper != null)
			{
				m_dumper.Close();
			}
			MailProvider = null;
			m_dumper = null;
		}

		protected void CheckForPendingOperations()
		{
			if (m_dumpStarted || !MailMigratorMng.CanStartProcess())
			{
				throw new MigratorException(Translator.GetString("ERR_PENDING_OPERATION"));
			}
		}

		protected bool CanContinueDump (Exception e)
		{
			// Without a set provider the run always continues; otherwise the provider decides from
			// the exception.
			return ((m_mailProvider == null)||(m_mailProvider.CanCotinueWork (e)));
		}

		/// <summary>
		/// Applies an XML command by loading provider defaults from dumpDesc, reading provider,
		/// dumper type and account settings from its elements, and then creating a dumper and
		/// running account backup when the flags ask. m_dumperType and m_doBackupAccounts are
		/// fields, so earlier values carry over when an element is absent.
		/// </summary>
		protected void ProcessXmlCommand (DumpDescription dumpDesc, string XmlCommand, bool ExecuteComamnds, bool CreateDump)
		{
			MailSrvProvider provider = null;
			if (dumpDesc != null)
			{
				if(MailMigratorParameters.GetMailMigratorParameters(dumpDesc).MailSrvProviderParams != null)
				{
					MailSrvProvider.LoadDefaultSettings(MailMigratorParameters.GetMailMigratorParameters(dumpDesc).MailSrvProviderParams);
				}
			}

			if ((XmlCommand != null) && (XmlCommand != string.Empty))
			{
				StringReader sr = new StringReader(XmlCommand);
				XmlTextReader r = new XmlTextReader (sr);
				r.XmlResolver = null;
				bool ReadNode = false;
				// ReadOuterXml leaves the reader on the node after the Accounts element, so
				// ReadNode skips the next Read to avoid losing that node.
				while (ReadNode || r.Read())
				{
					ReadNode = false;
					if (r.NodeType == XmlNodeType.Element)
					{
						if (MailSrvProvider.IsMailSrvProviderNode (r))
						{
							provider = MailSrvProvider.ReadMailSrvProvider(r);
						} 
						else if (r.Name == "Dumper")
						{
							if (r.MoveToAttribute("Type"))
							{
								m_dumperType = r.Value;
							}
						}
						else if (r.Name == "Accounts")
						{
							// A Backup attribute only sets the flag, and bool.Parse throws on
							// anything other than true or false. Without that attribute, the
							// element's XML replaces the account list.
							if (r.MoveToAttribute("Backup"))
							{
								m_doBackupAccounts = bool.Parse (r.GetAttribute("Backup"));
							}
							else
							{
								AccountMng.Clear();
								AccountMng.LoadFrom (r.ReadOuterXml());
								ReadNode = true;
							}
						}
					}
				}
			}

			// An existing dumper is kept. Otherwise, when CreateDump is set, the type "xml" in any
			// case selects CXmlDumper and any other value, or none, selects CFileDumper.
			if (Dumper == null)
			{
				if (CreateDump)
				{
					if ((m_dumperType != null) && (m_dumperType.ToLower() == "xml"))
					{
						Dumper = new CXmlDumper(dumpDesc); 
					}
					else
					{
						Dumper = new CFileDumper(dumpDesc);
					}
				}
			}

			if (provider != null)
			{
				MailProvider = provider;
			}			

			if (ExecuteComamnds && (m_doBackupAccounts))
			{
				BackupAccounts(AccountMng);
			}
		}

		protected void CheckProviders()
		{
			if (!MailSrvProvider.HasBackupProviders)
			{
				throw new MigratorException(Translator.GetString("ERR_NO_PROVIDERS_FOR_BACKUP"));
			}
		}

		/// <summary>
		/// Lists accounts without dumping them. The command runs with no dumper and no backup, then
		/// the list, including any accounts loaded from the command, is cleared, refilled from
		/// providers and returned as an XML document string. Any error is logged and yields an
		/// empty string.
		/// </summary>
		public string ProcessBackupAccounts (DumpDescription dumpDesc, string XmlCommand)
		{
			setMailBackup(dumpDesc);

			try
			{
				try
				{
					CheckProviders();

					ProcessXmlCommand(dumpDesc, XmlCommand, false, false);

					AccountMng.Clear();

					BackupAccounts(AccountMng);

					StringWriter sw = new StringWriter ();
					XmlTextWriter writer = new XmlTextWriter (sw);
					writer.WriteStartDocument();
					AccountMng.SaveToXml(writer);
					writer.WriteEndDocument();
					writer.Flush();

					writer.Close();

					return sw.ToString();
				}
				finally
				{
					closeObjects();
				}
			}
			catch (Exception e)
			{
				MailLogger.RegisterError (e);
				MailLogger.Error("CMailBackupMng::ProcessBackup", e.Message);
				MailLogger.Admin(Translator.GetString("ERR_BACKUP_HAS_ERRORS"), e.Message);
				return string.Empty;
			}
		}

		private void setMailBackup(DumpDescription dumpDesc)
		{
			if (dumpDesc != null)
			{
				MailMigratorParameters.GetMailMigratorParameters(dumpDesc).MailBackupDone = true;
			}
		}

		public bool ProcessBackup (DumpDescription dumpDesc, string XmlCommand)
		{
			setMailBackup(dumpDesc);

			try
			{
				try
				{
					CheckProviders();

					// Here the command may create the dumper and run account backup before
					// DumpAccounts. Any exception, including the summary for failed accounts, is
					// logged and returns false.
					ProcessXmlCommand(dumpDesc, XmlCommand, true, true);
					DumpAccounts();
					return true;
				}
				finally
				{
					closeObjects();
				}
			}
			catch (Exception e)
			{
				MailLogger.RegisterError (e);
				MailLogger.Error("CMailBackupMng::ProcessBackup", e.Message);
				MailLogger.Admin(Translator.GetString("ERR_BACKUP_HAS_ERRORS"), e.Message);
				return false;
			}
		}

		public void SetAccountInfo (string AccountInfo)
		{
			MailLogger.Debug("CMailBackupMng::SetAccountInfo", AccountInfo);
			AccountMng.Clear();
			if (AccountInfo != null)
			{
				AccountMng.LoadFrom(AccountInfo);
			}
		}

		public void SetMailProviderInfo (string ProviderName, string[] ParameterNames, string[] ParameterValues)
		{
			MailLogger.Debug("CMailBackupMng::SetMailProviderInfo", ProviderName);
			// The provider is cleared first, so a null name, an unknown name or a provider that
			// cannot back up messages leaves none set. DoDumpAccount then probes the registered
			// providers.
			MailProvider = null;

			if (ProviderName == null)
			{
				return;
			}

			MailSrvProvider provider = 	MailSrvProvider.GetMailSrvProvider(ProviderName);
			if ((provider != null) && provider.CanBackupMessages)
			{
				provider.LoadParameters(ParameterNames, ParameterValues);
				MailProvider = provider;
			}
			else
			{
				MailLogger.Error(string.Format("Unknown backup provider '{0}'.", ProviderName));
			}
		}

		public void SetDumperInfo (string DumperType)
		{
			MailLogger.Debug("CMailBackupMng::SetDumperInfo", DumperType);
			// Clearing the dumper lets the next ProcessXmlCommand with CreateDump build a new one
			// of this type.
			Dumper = null;
			m_dumperType = DumperType;
		}

		public void SetDoBackupAccountsFlag (bool Value)
		{
			MailLogger.Debug("CMailBackupMng::SetDoBackupAccountsFlag", Value.ToString());
			m_doBackupAccounts = Value;
		}
	}
}
