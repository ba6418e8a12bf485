/*
 * Restores mail from a backup dump by reading accounts and messages through a CDumperReader and
 * passing each message to a mail server provider, either the configured one or one chosen from the
 * registered restore providers. The public entry points first check that the dump's parameters
 * record a mail backup. ProcessXmlCommand then opens the reader, applies the provider and account
 * choices from the XML command, and can recreate accounts before messages are restored. The
 * reader, account selection and provider are shared state, and can only be replaced while no
 * restore is running in this instance and the global MailMigratorMng allows a new process.
 * ProcessRestore, ProcessRestoreAccounts and the Zalnotor restore methods release the provider and
 * reader in their finally blocks.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using ForeignMigratorCore;
using MailMigratorCommon;
using MailLogger = MailMsgMigrMng.MailLogger;
using Translator = MailMsgMigrMng.Translator;
using MailMigratorMng = MailMsgMigrMng.MailMigratorMng;

namespace MailMigratorRestore
{
	public class CMailRestoreMng : IMailRestoreMng, IMailRestoreAccount
	{
		/// <summary>
		/// Runs once before any instance is used, so the provider lookups below see the registered
		/// providers.
		/// </summary>
		static CMailRestoreMng()
		{
			MailSrvProvider.LoadMailProviders (null, false);
		}

		/// <summary>
		/// Null until CreateDumperReader or the setter supplies one; RestoreAccountsMessages throws
		/// ArgumentNullException while it is still null.
		/// </summary>
		private CDumperReader m_dumperReader;
		/// <summary>
		/// Account selection: when empty, every account in the dump is restored, otherwise only
		/// dump accounts equal to an entry.
		/// </summary>
		private CAccountMng   m_accountMng = null;
		/// <summary>
		/// Null means each account falls back to the registered restore providers.
		/// </summary>
		private MailSrvProvider m_mailProvider;
		/// <summary>
		/// True between startRestore and endRestore; CheckForPendingOperations reads it so the
		/// setters refuse changes mid-restore.
		/// </summary>
		private bool m_restoreStarted = false;
		/// <summary>
		/// Set by the Accounts element's Restore attribute or SetDoRestoreAccountsFlag, and kept
		/// across calls; ProcessXmlCommand recreates accounts only when this is true and
		/// ExecuteCommands is set.
		/// </summary>
		private bool m_doRestoreAccounts = false;

		public CMailRestoreMng ()
		{
			m_accountMng = new CAccountMng ();
			m_dumperReader = null;
		}

		public CAccountMng AccountMng
		{
			get
			{
				return m_accountMng;
			}
			// Assigning null clears the current manager in place instead of storing null, so
			// AccountMng stays non-null after construction.
			set
			{
				CheckForPendingOperations ();
				if ( null == value )
				{
					AccountMng.Clear ();
				}
				else
				{
					m_accountMng = value;
				}
			}
		}

		public MailSrvProvider MailProvider
		{
			get
			{
				return m_mailProvider;
			}
			set
			{
				CheckForPendingOperations ();
				m_mailProvider = value;
			}
		}

		public CDumperReader DumperReader
		{
			get
			{
				return m_dumperReader;
			}
			set
			{
				CheckForPendingOperations ();
				m_dumperReader = value;
			}
		}

		/// <summary>
		/// With a configured provider only that provider recreates the accounts; otherwise every
		/// registered restore provider reporting CanRestoreAccounts receives the whole list.
		/// </summary>
		public void RestoreAccounts (DumpDescription dumpDesc, CAccountMng AccountMng)
		{
			if (MailProvider != null)
			{
				MailProvider.RestoreAccounts (AccountMng);
			}
			else
			{
				string[] mailSrvProviders = MailSrvProvider.GetMailSrvRestoreProviders ();
				for (int i = 0; i < mailSrvProviders.Length; ++i)
				{
					if (MailSrvProvider.GetMailSrvProvider (mailSrvProviders[i]).CanRestoreAccounts)
					{
						MailSrvProvider.GetMailSrvProvider (mailSrvProviders[i]).RestoreAccounts (AccountMng);
					}
				}
			}
		}

		public void RestoreAccountsMessages ()
		{
			if ( null == m_dumperReader )
			{
				throw new ArgumentNullException ( "DumperReader" );
			}

			int failedCount = 0;
			int restoredCount = 0;

			// Called before the try, so a start refused by CheckForPendingOperations never reaches
			// endRestore.
			startRestore ();
			CMailAccount mailAccount;
			try
			{
				if ( AccountMng.Count > 0 )
				{
					MailLogger.Admin ( Translator.Format ( "RESTORE_FOR_ACCOUNTS_STARTED", AccountMng.Count ) );
				}
				else
				{
					MailLogger.Admin ( Translator.GetString ( "RESTORE_ACCOUNT_FROM_RESTORE_STARTED") );
				}

				m_dumperReader.BeginRestore ();
				while ( null != (mailAccount = m_dumperReader.NextAccount ()) )
				{
					// The matching selection entry replaces the account read from the dump, so
					// that entry's instance is what gets restored.
					if ( AccountMng.Count > 0 )
					{//restore selected account only
						bool isAccountSelected = false;
						for ( int i = 0; i < AccountMng.Count; ++i )
						{
							if ( AccountMng[i].Equals ( mailAccount ) )
							{
								mailAccount = AccountMng[i];
								isAccountSelected = true;
								break;
							}
						}
						if ( !isAccountSelected )
						{
							MailLogger.Admin ( Translator.Format ( "RESTORE_ACCOUNT_NOT_FOUND", mailAccount.UserName ) );
							mailAccount = null;
						}
					}

					if ( null != mailAccount && !DumperReader.CanProcessAccount ( mailAccount ) )
					{
						MailLogger.Warning ( String.Format ( "Can not process account {0}",
							mailAccount.DisplayName ) );
						mailAccount = null;
					}

					if ( null != mailAccount )
					{
						MailLogger.Admin ( Translator.Format ( "RESTORE_ACCOUNT_STARTED", mailAccount.UserName ) );
						// Counts accounts attempted, including those whose restore then fails.
						restoredCount++;
						try
						{
							DoRestoreAccountMessages ( mailAccount );
						}
						catch ( Exception error )
						{
							failedCount += 1;
							MailLogger.RegisterError ( error );
							MailLogger.Error ( "CMailRestoreMng::RestoreAccountsMessages", error.Message );
							// Without a configured provider canContinueRestore is always true, so
							// the walk moves on to the next account.
							if ( !canContinueRestore ( error ) )
							{
								MailLogger.Admin ( "ERR_CANNOT_CONTINUE_RESTORE", error.Message );
								break;
							}
						}
						MailLogger.Admin ( Translator.Format ( "RESTORE_ACCOUNT_FINISHED", mailAccount.UserName ) );
					}
				}
			}
			catch ( Exception error )
			{
				// Reached by failures outside a single account's restore, such as BeginRestore or
				// NextAccount; they stop the walk and count as one failure.
				MailLogger.RegisterError ( error );
				MailLogger.Error ( "CMailRestoreMng::RestoreAccountsMessages", error.Message );
				failedCount += 1;
			}
			finally
			{
				// Runs even after a break or exception: it clears the running flag, closes
				// provider and reader, and ends the global process.
				endRestore ();

				if ( AccountMng.Count > 0 )
				{
					// With a selection the reported total becomes the selection size, not the
					// number found: 3 selected, 2 present in the dump, 1 failing gives 1 failure
					// out of 3.
					restoredCount = AccountMng.Count;
				}
			}
			if ( failedCount > 0 )
			{
				MailLogger.Admin ( Translator.Format ( "ERR_RESTORE_ACCOUNTS_HAS_ERRORS", failedCount, restoredCount ) );
				throw new MigratorException ( Translator.Format ( "ERR_RESTORE_ACCOUNTS_HAS_ERRORS", failedCount, restoredCount ) );
			}
			MailLogger.Admin ( Translator.Format ( "RESTORE_FINISHED", restoredCount ) );
		}

		/// <summary>
		/// Restores every dump account whose UserName matches, without startRestore or a pending
		/// check; a failure stops the walk and surfaces as a MigratorException reporting 1 failure
		/// of 1.
		/// </summary>
		public void RestoreAccountMessages ( CMailAccount MailAccount )
		{
			CMailAccount mailAccount;
			try
			{
				m_dumperReader.BeginRestore ();
				while ( null != (mailAccount = m_dumperReader.NextAccount ()) )
				{
					if ( mailAccount.UserName == MailAccount.UserName )
					{
						MailLogger.Admin ( Translator.Format ( "RESTORE_ACCOUNT_STARTED", mailAccount.UserName ) );
						try
						{
							DoRestoreAccountMessages ( mailAccount );
						}
						catch ( Exception error )
						{
							MailLogger.RegisterError ( error );
							throw error;
						}
						MailLogger.Admin ( Translator.Format ( "RESTORE_ACCOUNT_FINISHED", mailAccount.UserName ) );
					}
				}
			}
			catch ( Exception error )
			{
				MailLogger.Error ( "CMailRestoreMng::RestoreAccount", error.Message );
				throw new MigratorException (
					Translator.Format ( "ERR_RESTORE_ACCOUNTS_HAS_ERRORS", 1, 1 ) );
			}
		}

		/// <summary>
		/// Pulls messages from the reader after NextAccount has positioned it on this account,
		/// until NextMessage returns null; throws MigratorException if any message failed so the
		/// caller counts the account as failed.
		/// </summary>
		protected void DoRestoreAccountMessages ( CMailAccount MailAccount )
		{
			if ( !DumperReader.CanProcessAccount ( MailAccount ) )
			{
				MailLogger.Warning ( String.Format ( "Can not process account {0}",
					MailAccount.DisplayName ) );
				return;
			}

			CMailMessage mailMessage;
			int processed = 0;
			int failed = 0;
			MailSrvProvider mailSrvProdiver = MailProvider;

			string[] mailSrvProviders = null;
			// Uses the first registered restore provider that can check accounts and accepts this
			// one; if none does, mailSrvProdiver stays null and the per-message fallback below
			// uses mailSrvProviders.
			if ( null == mailSrvProdiver )
			{
				MailLogger.Warning ( "MailSrvProdiver is null. Try registed providers." );
				mailSrvProviders = MailSrvProvider.GetMailSrvRestoreProviders ();
				for ( int i = 0; i < mailSrvProviders.Length; ++i )
				{
					mailSrvProdiver = MailSrvProvider.GetMailSrvProvider ( mailSrvProviders[i] );
					if ( mailSrvProdiver.CanCheckAccount && mailSrvProdiver.CheckAccount ( MailAccount ) )
					{
						break;
					}
					mailSrvProdiver = null;
				}
			}

			try
			{
				while ( null != ( mailMessage = m_dumperReader.NextMessage ()) )
				{
					// Called before each message; anything it throws bypasses the per-message
					// catch and reaches the outer one.
					MailSrvProvider.CheckBreak ();
					processed++;
					try
					{
						MailLogger.Info ( String.Format ( "Restore message {0} from account {1} has started",
							processed, MailAccount.UserName ) );
						// Tries only providers that cannot check accounts, in registration order.
						// One that throws is logged and the next is tried. The first that succeeds
						// stays in mailSrvProdiver, so later messages go straight to it.
						if ( null == mailSrvProdiver )
						{
							bool restoreProcessedFlag = false;
							for ( int i = 0; ( i < mailSrvProviders.Length ) && !restoreProcessedFlag; ++i )
							{
								mailSrvProdiver = MailSrvProvider.GetMailSrvProvider ( mailSrvProviders[i] );
								try
								{
									if ( !mailSrvProdiver.CanCheckAccount )
									{
										mailSrvProdiver.RestoreMessage ( MailAccount, mailMessage );
										restoreProcessedFlag = true;
									}
									else
									{
										mailSrvProdiver = null;
									}
								}
								catch ( Exception e )
								{
									MailLogger.Error ( String.Format ( "Try restore on {0} provider failed", mailSrvProdiver.DisplayName ),
										e.Message );
									mailSrvProdiver = null;
								}
							}
							if ( !restoreProcessedFlag )
							{
								// Caught below; if continuing is allowed it ends this account's
								// message loop, since no provider took the message.
								throw new MailSrvProviderAccounException (
									String.Format ( "Can not restore account {0}. Provider not found!",
								MailAccount.DisplayName ) );
							}
						}
						else
						{
							mailSrvProdiver.RestoreMessage ( MailAccount, mailMessage );
						}
						MailLogger.Info ( String.Format ( "Restore message {0} from account {1} has finished",
							processed, MailAccount.UserName ) );
					}
					catch ( Exception e )
					{
						MailLogger.Info ( String.Format ( "Message {0} from account {1} has errors",
							processed, MailAccount.UserName ) );
						failed++;
						MailLogger.Error ( "DoRestoreAccountMessages", e.Message );
						// Order matters: a non-continuable error is rethrown first, a
						// provider-not-found error ends the account, and any other error skips
						// just this message. For example, 10 messages with 2 ordinary failures
						// gives failed = 2 and then the exception at the end.
						if ( !canContinueRestore ( e ) )
						{
							throw e;
						}
						if ( e is MailSrvProviderAccounException )
						{
							MailLogger.Admin ( Translator.Format ( "ERR_CANNOT_CONTINUE_RESTORE_ACCOUNT",
								MailAccount.DisplayName ), e.Message );
							break;
						}
					}
				}
			}
			catch ( Exception error )
			{
				// Handles reader and CheckBreak failures: they are rethrown if the provider
				// forbids continuing, otherwise they end the loop as one failure.
				if ( !canContinueRestore ( error ) )
				{
					throw;
				}
				MailLogger.Info ( String.Format ( "Can not read message {0} for account {1}",
					processed, MailAccount.UserName ) );
				failed++;
				MailLogger.Error ( "DoRestoreAccountMessages", error.Message );
			}
			if ( failed > 0 )
			{
				MailLogger.Admin ( Translator.Format ( "ERR_RESTORE_ACCOUNT_HAS_ERRORS",
					MailAccount.UserName, failed ) );
				throw new MigratorException ( Translator.Format ( "ERR_RESTORE_ACCOUNT_HAS_ERRORS",
					MailAccount.UserName, failed ) );
			}
		}

		private bool canContinueRestore ( Exception e )
		{
			// With no configured provider every error is treated as continuable.
			return ( null == MailProvider || MailProvider.CanCotinueWork ( e ) );
		}

		private void startRestore ()
		{
			// Locking makes the pending check and the flag set atomic with respect to endRestore
			// on the same instance.
			lock ( this )
			{
				CheckForPendingOperations ();
				m_restoreStarted = true;
				MailMigratorMng.StartProcess ();
			}
		}
		private void endRestore ()
		{
			lock ( this )
			{
				m_restoreStarted = false;
				closeObjects ();
				MailMigratorMng.EndProcess ();
			}
		}

		private void closeObjects ()
		{
			if ( null != MailProvider )
			{
				MailProvider.CloseObjects ();
			}
			if ( null != DumperReader )
			{
				DumperReader.Close ();
			}
		}

		protected void CheckForPendingOperations ()
		{
			// Refuses when this instance is restoring or the global manager will not start another
			// process; the setters and startRestore rely on it.
			if ( m_restoreStarted || !MailMigratorMng.CanStartProcess () )
			{
				throw new MigratorException ( Translator.GetString ( "ERR_PENDING_OPERATION" ) );
			}
		}

		/// <summary>
		/// Goes through the DumperReader setter, so a pending operation throws. A missing backup
		/// file is logged and returns false, and other exceptions propagate.
		/// </summary>
		protected bool CreateDumperReader (DumpDescription dumpDesc)
		{
			try
			{
				DumperReader = new CDumperReader ( dumpDesc );
				return true;
			}
			catch ( FileNotFoundException )
			{
				MailLogger.Admin ( Translator.GetString ( "WRN_BACKUP_FILE_DOES_NOT_EXIST" ) );
				return false;
			}
		}

		protected void CheckMailProviders ()
		{
			if ( !MailSrvProvider.HasRestoreProviders )
			{
				throw new MigratorException ( Translator.GetString ( "ERR_NO_PROVIDERS_FOR_RESTORE" ) );
			}
		}

		protected bool ProcessXmlCommand ( DumpDescription dumpDesc, string XmlCommand, bool ExecuteCommands )
		{
			if (!CreateDumperReader ( dumpDesc ))
				return false;

			CheckMailProviders ();

			MailSrvProvider mailSrvProvider = null;
			if ( null != XmlCommand && String.Empty != XmlCommand )
			{
				StringReader stringReader = new StringReader(XmlCommand);
				XmlTextReader xmlTextReader = new XmlTextReader(stringReader);
				// With no resolver, external resources referenced by the command XML are not
				// fetched.
				xmlTextReader.XmlResolver = null;

				// ReadOuterXml already leaves the reader on the node after the Accounts element,
				// so the next pass must inspect that node without calling Read or a sibling would
				// be skipped.
				bool noReadFalg = false;
				while ( noReadFalg || xmlTextReader.Read ())
				{
					noReadFalg = false;

					if (MailSrvProvider.IsMailSrvProviderNode ( xmlTextReader ))
					{
						mailSrvProvider = MailSrvProvider.ReadMailSrvProvider ( xmlTextReader );
					}
					else if ( "Accounts" == xmlTextReader.Name )
					{
						// An Accounts element with a Restore attribute only sets the flag;
						// bool.Parse throws on values other than true or false. Without the
						// attribute the element's XML becomes the new selection.
						if ( xmlTextReader.MoveToAttribute ( "Restore" ) )
						{
							m_doRestoreAccounts = bool.Parse(xmlTextReader.GetAttribute ( "Restore" ));
						}
						else
						{
							AccountMng.Clear ();
							AccountMng.LoadFrom ( xmlTextReader.ReadOuterXml () );
							noReadFalg = true;
						}
					}

				}
			}

			// The provider is replaced only when the command named one; if several appear, the
			// last wins.
			if ( null != mailSrvProvider )
			{
				MailProvider = mailSrvProvider;
			}

			if (ExecuteCommands)
			{
				if ( m_doRestoreAccounts && DumperReader != null )
				{
					// Recreates every account listed in the dump, not just the selection.
					CAccountMng dumpAccounts = new CAccountMng ();
					dumpAccounts.LoadFrom ( DumperReader.GetAccountList () );
					RestoreAccounts ( dumpDesc, dumpAccounts );
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true when the dump has no mail backup, and false when the backup file is missing
		/// or any step fails. The selection is replaced by the dump's full account list before
		/// recreating.
		/// </summary>
		public bool ProcessRestoreAccounts ( DumpDescription dumpDesc, string XmlCommand )
		{
			if ( !wasMailBackup ( dumpDesc ) )
				return true;

			try
			{
				if (!ProcessXmlCommand ( dumpDesc, XmlCommand, false ))
					return false;

				AccountMng.Clear ();
				AccountMng.LoadFrom ( DumperReader.GetAccountList () );
				RestoreAccounts ( dumpDesc, AccountMng );
				return true;
			}
			catch ( Exception error )
			{
				MailLogger.RegisterError ( error );
				MailLogger.Error ( "CMailRestoreMng::ProcessRestore", error.Message );
				MailLogger.Admin ( Translator.GetString ( "ERR_RESTORE_HAS_ERRORS" ), error.Message );
				return false;
			}
			finally
			{
				closeObjects ();
			}
		}

		private void loadAccountsInfo ()
		{
			AccountMng.Clear ();
			AccountMng.LoadFrom ( DumperReader.GetAccountList () );
		}

		/// <summary>
		/// Fills AccountMng with the dump's accounts; unlike the restore entry points it leaves the
		/// reader open.
		/// </summary>
		public void LoadAccountsFromDump ( DumpDescription dumpDesc )
		{
			if ( !wasMailBackup ( dumpDesc ) )
				return;

			MailLogger.Debug ( "CMailRestoreMng::LoadAccountsFromDump" );
			if (!ProcessXmlCommand ( dumpDesc, null, false ))
				return;
			loadAccountsInfo ();
		}

		private bool wasMailBackup ( DumpDescription dumpDesc )
		{
			// A null description is treated as a dump containing a mail backup.
			if ( dumpDesc == null )
				return true;
			if (!MailMigratorParameters.GetMailMigratorParameters ( dumpDesc ).MailBackupDone )
			{
				MailLogger.Debug ( "Mail backup was not done.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false when the backup file is missing or the restore throws, for example when
		/// any account failed.
		/// </summary>
		public bool ProcessRestore ( DumpDescription dumpDesc, string XmlCommand )
		{
			if ( !wasMailBackup ( dumpDesc ) )
				return true;

			try
			{
				if (!ProcessXmlCommand ( dumpDesc, XmlCommand, true ))
					return false;
				RestoreAccountsMessages ();
				return true;
			}
			catch ( Exception error )
			{
				MailLogger.RegisterError ( error );
				MailLogger.Error ( "CMailRestoreMng::ProcessRestore", error.Message );
				MailLogger.Admin ( Translator.GetString ( "ERR_RESTORE_HAS_ERRORS" ), error.Message );
				return false;
			}
			finally
			{
				closeObjects ();
			}
		}

		/// <summary>
		/// Errors are logged and swallowed, so callers get no indication of failure.
		/// </summary>
		public void RestoreToZalnotor ( DumpDescription dumpDesc, string XmlCommand )
		{
			if ( !wasMailBackup ( dumpDesc ) )
				return;

			try
			{
				if (!ProcessXmlCommand(dumpDesc, XmlCommand, true))
					return;
				MailAccountRestoreEngine.GetMailAccountRestoreEngine().RestoreMailAccounts ( dumpDesc, AccountMng, this );
			}
			catch ( Exception error )
			{
				MailLogger.RegisterError ( error );
				MailLogger.Error ( "CMailRestoreMng::RestoreToZalnotor", error.Message );
				MailLogger.Admin ( Translator.GetString ( "ERR_RESTORE_HAS_ERRORS" ), error.Message );
			}
			finally
			{
				closeObjects ();
			}
		}

		public void RestoreMessagesToZalnotor ( DumpDescription dumpDesc, string XmlCommand )
		{
			MailLogger.Debug ( "CMailRestoreMng::RestoreMessagesToZalnotor start" );
			if ( !wasMailBackup ( dumpDesc ) )
				return;

			try
			{
				if (!ProcessXmlCommand ( dumpDesc, XmlCommand, true ))
					return;
				// Passes this instance as the IMailRestoreAccount callback, so the engine can
				// request message restore per account.
				MailAccountRestoreEngine.GetMailAccountRestoreEngine().RestoreMailMessages ( AccountMng, this );
			}
			catch ( Exception error )
			{
				MailLogger.RegisterError ( error );
				MailLogger.Error ( "CMailRestoreMng::RestoreMessagesToZalnotor", error.Message );
				MailLogger.Admin ( Translator.GetString ( "ERR_RESTORE_HAS_ERRORS" ), error.Message );
			}
			finally
			{
				closeObjects ();
			}
		}

		public string GetAccountInfoFromZalnotor ( string ClientAccount )
		{
			return MailAccountRestoreEngine.GetMailAccountRestoreEngine().GetMailAccountsFromZalnotor ( ClientAccount );
		}

		public void ClearDomainsBeforeRestoreToZalnotor ( DumpDescription dumpDesc, string XmlCommand )
		{
			// When the dump has no mail backup this returns early, and the domains come from
			// whatever AccountMng already holds.
			LoadAccountsFromDump ( dumpDesc );
			DomainInfo[] domainList = AccountMng.GetDomainList ();
			ArrayList domainArray = new ArrayList ();
			for ( int i = 0; i < domainList.Length; ++i )
			{
				domainArray.Add ( domainList[i].DomainName );
			}
			ClearDomainsBeforeRestoreToZalnotor ( dumpDesc, (string[])domainArray.ToArray(typeof ( string )) );
		}

		public void ClearDomainsBeforeRestoreToZalnotor ( DumpDescription dumpDesc, string[] domains )
		{
			MailAccountRestoreEngine.GetMailAccountRestoreEngine ().ClearDomainsBeforeRestoreToZalnotor ( dumpDesc, domains );
		}

		public string GetIpMapFromDomainInfo ( DumpDescription dumpDesc, string DomainInfo )
		{
			try
			{
				return MailAccountRestoreEngine.GetMailAccountRestoreEngine().GetIpMapFromDomainInfo ( dumpDesc, DomainInfo );
			}
			catch ( Exception e)
			{
				MailLogger.IgnoreError ( e );
				// Any failure falls back to an empty map built for the same domain information.
				return MailAccountRestoreEngine.GetEmptyIpMapFromDomainInfo ( dumpDesc, DomainInfo );
			}
		}

		public void SetAccountInfo(string AccountInfo)
		{
			MailLogger.Debug ( "CMailRestoreMng::SetAccountInfo", AccountInfo );
			// A null argument leaves the selection empty, which means all dump accounts are
			// restored.
			AccountMng.Clear();
			if (null != AccountInfo)
			{
				AccountMng.LoadFrom(AccountInfo);
			}
		}

		public void SetMailProviderInfo(string ProviderName, string[] ParameterNames, string[] ParameterValues)
		{
			MailLogger.Debug ( "CMailRestoreMng::SetMailProviderInfo", ProviderName );
			// Cleared first, so an unknown name or a provider that cannot restore messages leaves
			// null and the registered fallback applies; both assignments throw during a pending
			// restore.
			MailProvider = null;
			MailSrvProvider mailProvider = MailSrvProvider.GetMailSrvProvider(ProviderName);
			if ( null != mailProvider && mailProvider.CanRestoreMessages )
			{
				mailProvider.LoadParameters(ParameterNames, ParameterValues);
				MailProvider = mailProvider;
			}
			else
			{
				MailLogger.Error(String.Format("Unknown restore provider '{0}'.", ProviderName));
			}
		}

		public void SetDoRestoreAccountsFlag ( bool Value )
		{
			MailLogger.Debug ( "CMailRestoreMng::SetDoRestoreAccountsFlag", Value.ToString () );
			// Unlike the property setters this does not check for a pending operation.
			m_doRestoreAccounts = Value;
		}

		void IMailRestoreAccount.RestoreMessages(CMailAccount MailAccount)
		{
			MailLogger.Debug ( "CMailRestoreMng::RestoreMessages" );
			// Engine callback: restores only the named account from the current reader.
			RestoreAccountMessages(MailAccount);
		}
	}
}
