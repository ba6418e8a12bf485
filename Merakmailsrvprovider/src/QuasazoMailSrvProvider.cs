/*
 * Backs up and restores accounts, mailing lists and messages of a mail server for the migration
 * framework by driving the server's COM API through late-bound reflection and reading or writing
 * its mailbox files directly. DoBackupAccounts walks every domain with a find cursor, turns
 * ordinary accounts into CMailAccount entries and list accounts into mail-list accounts whose
 * members come from domain queries, a list file or an ODBC source. Message backup and restore both
 * find the account folder from the install directory in the registry plus the account's mailbox
 * path property. Backup recurses through that folder, reading .tmp and .imap files and applying
 * flags from imapindex.dat. Restore writes each message as a new file named from its UID or from
 * the date and a static counter. The COM types are resolved once in the constructor, and only
 * Installed checks them for null.
 */
using MailMsgMigrMng;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Data.Odbc;



namespace Merakmailsrvprovider
{
	/// <summary>
	/// Quasazo mail server backup solution.
	/// </summary>
	public class QuasazoMailSrvProvider : MailSrvProvider
	{
		/// <summary>
		/// Shared by every instance and never reset; it is the unique part of generated message
		/// file names and DoRestoreMessage only increments it when a candidate name already exists
		/// on disk.
		/// </summary>
		static int m_messageCount = 1;
		/// <summary>
		/// Registry key under HKEY_LOCAL_MACHINE that getVersion and getInstallDir reopen on every
		/// call.
		/// </summary>
		private const string QUASAZO_PATH = @"SOFTWARE\IceWarp\Quasazo Mail Server";
		/// <summary>
		/// These three hold late-bound COM types, so every call goes through InvokeMember and
		/// method and property names are matched only at run time; each is null when its ProgID is
		/// not registered.
		/// </summary>
		Type apiClass;
		Type accountClass;
		Type domainClass;

		/// <summary>
		/// QuasazoMailSrvProvider constructor. MailSrvProvider options are specified.
		/// </summary>
		public QuasazoMailSrvProvider() : base( 
			MailSrvProviderFlags.BackupMessages | 
			MailSrvProviderFlags.BackupAccounts | 
			MailSrvProviderFlags.RestoreMessages |
			MailSrvProviderFlags.RestoreAccounts |
			MailSrvProviderFlags.CheckAccount )
		{
			// Resolving the ProgIDs here lets the provider be built on a machine without the
			// server; Installed then reports false instead of the constructor failing.
			apiClass = Type.GetTypeFromProgID( "QuasazoCOM.APIObject" );
			accountClass = Type.GetTypeFromProgID( "QuasazoCOM.AccountObject" );
			domainClass = Type.GetTypeFromProgID("QuasazoCOM.DomainObject"); 

		}

		/// <summary>
		/// Returns the Version value, or null when the key is absent; a missing value also yields
		/// null, and a non-string value makes the cast throw, which Installed catches.
		/// </summary>
		static private string getVersion()
		{
			using ( RegistryKey subKey = Registry.LocalMachine.OpenSubKey( QUASAZO_PATH ) )
			{
				if ( subKey != null )
				{
					return (string)subKey.GetValue("Version");
				}
				return null;
			}
		}
		/// <summary>
		/// Returns the install directory, or null without the key; callers that pass this straight
		/// to Path.Combine get an ArgumentNullException on a null result.
		/// </summary>
		static private string getInstallDir()
		{
			using ( RegistryKey subKey = Registry.LocalMachine.OpenSubKey( QUASAZO_PATH ) )
			{
				if ( subKey != null )
				{
					return (string)subKey.GetValue("InstallDir");
				}
				return null;
			}
		}

		/// <summary>
		/// Checks if Quasazo is installed.
		/// </summary>
		public override bool Installed 
		{ 
			get
            {
				try
				{
					// Installed needs all three COM types and a readable Version value in the
					// registry; any exception is logged at debug level and reported as not
					// installed.
					if ( apiClass == null ||  accountClass == null ||  domainClass == null )
					{
						// COM objects not registered
						return false;
					}
					return ( getVersion() != null );
				}
				catch ( Exception e )
				{
					MailLogger.Debug( "QuasazoMailSrvProvider::Installed", e.Message );
				}
				return false;
			}
		}

		/// <summary> 
		/// Returns string with constant ID of mailserver.
		/// </summary>
		public override string IdString
		{
			get { return "QuasazoMailServer"; }
		}

		/// <summary>
		/// Returns string with actual version of Quasazo, if Quasazo not installed on that computer, returns null.
		/// </summary>
		public override string Version
		{
			get
            {
				// Read from the registry on each access, so it is null when the server is not
				// installed.
				return getVersion();
			}
		}

		/// <summary>
		/// Returns display name (IdString + Version).
		/// </summary>
		public override string DisplayName
		{
			// For version "10.1" this gives the id followed by " v.10.1"; a null version leaves
			// nothing after "v.".
			get { return string.Format("{0} v.{1}", IdString, Version); }
		}

		/// <summary>
		/// Returns integer representing priority of this provider - at autodetect when more than one provider is installed, provider with highest priority is selected.
		/// </summary>
		public override int Priotity
		{
			get { return 30; }
		}

		/// <summary>
		/// Checks installed mail server.
		/// Backups privateroots, MailAccounts and Messages.
		/// </summary>
		/// <param name="AccountMng">AccountMng object</param>
		protected override void DoBackupAccounts(CAccountMng AccountMng)
		{
			// A failure from the COM enumeration or from the list branch ends the whole backup
			// with MailSrvProviderException, while a failure inside one mailbox is logged and the
			// walk goes on.
			try
			{
				// create object
				object meApiObj = System.Activator.CreateInstance( apiClass );
				object meAcctObj = System.Activator.CreateInstance( accountClass );

				// Domains are addressed by index from 0 to GetDomainCount - 1, and GetDomain
				// returns the domain name for each index.
				int dCount = (int)apiClass.InvokeMember(
					"GetDomainCount",
					BindingFlags.InvokeMethod,
					null, 
					meApiObj,
					null );
						
						
				for ( int i = 0; i < dCount; i++ )
				{
					object dObj = apiClass.InvokeMember(
						"GetDomain",
						BindingFlags.InvokeMethod,
						null,
						meApiObj,
						new object[] { i } );

					if ( dObj == null )
					{
						continue;
					}
					string domName = (string)dObj;

					// This one hard-coded domain is never backed up; the compare ignores case.
					if ( String.Compare( domName, "merakdemo.com", true ) == 0 )
					{
						MailLogger.Debug( "Domain merakdemo.com skipped!" );
						continue;
					}
					// FindInit, FindNext and FindDone form a cursor on the single account object,
					// which is reused for every domain; each successful FindNext makes GetProperty
					// read the current account, and a false FindInit skips the domain without a
					// log entry.
					if ( (bool)accountClass.InvokeMember( 
						"FindInit", 
						BindingFlags.InvokeMethod,
						null,
						meAcctObj,
						new object[] { domName } ) )
					{
						
						while ( (bool)accountClass.InvokeMember( 
							"FindNext",
							BindingFlags.InvokeMethod,
							null,
							meAcctObj,
							null ) )
						{
							// Type 0 is backed up as a mailbox and type 1 as a list; accounts of
							// any other type are skipped.
							int type = (int)accountClass.InvokeMember( 
								"GetProperty",
								BindingFlags.InvokeMethod,
								null,
								meAcctObj,
								new object[] { "U_Type" } );

							if ( type == 0 )
							{
								try
								{
									backupMailBox( AccountMng, meAcctObj, domName );								
								}
								catch (Exception e)
								{
									MailLogger.Error("QuasazoMailSrvProvider::DoBackupAccounts", e.Message );
								}
							}
							else if ( type == 1 )
							{
								// list
								backupMailList( AccountMng, meAcctObj ,domName );
							}
						}
						accountClass.InvokeMember( 
							"FindDone", 
							BindingFlags.InvokeMethod,
							null,
							meAcctObj,
							null );
					}
				}
			}
			catch (Exception ex)
			{
				MailLogger.Error("QuasazoMailSrvProvider::DoBackupAccounts", ex.Message );
				throw new MailSrvProviderException("QuasazoMailSrvProvider::DoBackupAccounts failed", ex );				
			}
		}

		/// <summary>
		/// Reads the account the cursor currently points at; the entry is added to AccountMng
		/// before its other fields are read, so an exception thrown before the responder block
		/// still leaves a partly filled account behind.
		/// </summary>
		private void backupMailBox( CAccountMng AccountMng, object account, string domname )
		{
			string userName = (string)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "U_MailBox" } );
									
			string password = (string)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "u_password" } );

			CMailAccount mAcct = AccountMng.Add( userName, password, domname );
			// A password of "*" is not the real secret, so it is cleared and a warning is logged
			// rather than restoring that literal value.
			if ( password == "*" )
			{
				mAcct.UserPassword = string.Empty;
				MailLogger.Warning( string.Format("Can not get password for account {0}.", mAcct.DisplayName) );
			}
												
			mAcct.MailAlias = (string)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "U_Alias" } );

			// An alias equal to the mailbox name, ignoring case, adds nothing: mailbox "sales"
			// with alias "Sales" ends with a null alias.
			if ( mAcct.MailAlias != null && mAcct.MailAlias.ToLower() == mAcct.UserNameWithoutDomain.ToLower() )
			{
				mAcct.MailAlias = null;
			}

			// forwarding
			int bForward = (int)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "U_UseRemoteAddress" } );

			// With U_UseRemoteAddress equal to 1 the forward target is U_RemoteAddress, otherwise
			// U_ForwardTo is used.
			if ( bForward == 1)
			{
				mAcct.Forward = (string)accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					account,
					new object[] { "U_RemoteAddress" } );
			}
			else
			{
				mAcct.Forward = (string)accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					account,
					new object[] { "U_ForwardTo" } );
							
			}
			// Forwarding counts as enabled whenever the chosen property returned a non-null value.
			if ( mAcct.Forward != null )
			{
				mAcct.ForwardEnabled = true;
			}

			// quota
			int bQuota = (int)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "U_MaxBox" } );
			// The quota size is read only when U_MaxBox is 1; otherwise MailQuota keeps whatever
			// AccountMng.Add gave it.
			if ( bQuota == 1 )
			{
				mAcct.MailQuota = (int)accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					account,
					new object[] { "U_MaxBoxSize" } );
			}
							
			// autoresder
			int iResponder = (int)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "U_Respond" } );

			// Any non-zero U_Respond enables the responder, and the value 2 additionally limits it
			// to one reply per day.
			mAcct.Responder.Enable = ( iResponder != 0);
			if ( iResponder == 2 )
			{
				mAcct.Responder.DayLimit = 1;
			}

			// Failures while reading responder details are logged silently and the account keeps
			// everything set before this block.
			try
			{
				// Autoreply parameters are loaded only for information
				string ReplyFrom = accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					account,
					new object[] { "U_ReplyFrom" } ) as string;

				if (ReplyFrom != null && ReplyFrom != string.Empty )
				{
					mAcct.Responder.ReplyTo = ReplyFrom;
				}
		
				string file = accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					account,
					new object[] { "U_RespondWith" } ) as string;
				
				if ( file != null && file != string.Empty )
				{
					// A relative name is resolved under the install directory; "away.txt" for
					// domain "example.com" becomes
					// InstallDir\config\example.com\autoresp\away.txt, and a null install
					// directory throws into the catch below.
					if ( !Path.IsPathRooted( file ) )
					{
						// Autoresponder attachments are in  ...\Quasazo8\config\domain.name\autoresp\
						file = Path.Combine( Path.Combine( Path.Combine( Path.Combine( getInstallDir(), @"config" ), domname ), @"autoresp" ), file );
					}
					// A missing responder file is logged as an error but does not stop the backup
					// of this account.
					if ( File.Exists( file ) )
					{
						using ( StreamReader r = new StreamReader( file ) )
						{
							mAcct.Responder.TextBody = r.ReadToEnd();
						}
					}
					else
					{
						MailLogger.Error( string.Format("Cannot find autoresponder file '{0}' for account '{1}'.", file, 
							mAcct.DisplayName) );
					}
				}
			}
			catch ( Exception e )
			{
				MailLogger.HandleException( e, 
					false, 	// trace
					true );	// silent (do not display msgbox)
			}
		}

		// Quasazo stores list info same way like accounts.

		// A list is a special mailbox, a mail message received in such a mailbox is “exploded” and sent to all the recipients of a mailing list. 
		// From a serveradministrator’s viewpoint this account is actually a normal mailbox that can be easily customized like other mailboxes. 
		// The key element of this configuration is the subscriber list. The extent of the list of subscribers that are click “Send” 
		// to receive messages addressed to the list depends on the inserted option. 
		// - Administrators  Domain administrator accounts and system administrator. 
		// - All  All the accounts existing on the given server. 
		// - Whole domain  Accounts belonging to the specified domain, if other list name assigned, members of this list
		// - Domain administrators  This specially selected domain administrators. 
		// - Database  A file specified explicitly in the next parameter field will be used as a subscriber list, 
		// - File  content of the specified database file will be used, one record per line. 
		// - ODBC

		private void backupMailList( CAccountMng AccountMng, object account, string domname )
		{
			// The list account is named from U_Alias, not from U_MailBox as ordinary mailboxes
			// are.
			string userName = (string)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "U_Alias" } );

			string adminEmail = (string)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "M_OwnerAddress" } );

			// M_SendAllLists picks the member source that the switch below maps onto
			// QuasazoListSource.
			int source = (int)accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "M_SendAllLists" } );

			adminEmail = checkEmail( adminEmail );
		
			// The list account is added with an empty password before any members are loaded, so
			// it survives even if member loading fails and is only logged.
			CMailAccount mListAcct = AccountMng.Add( userName, string.Empty, domname );	
			mListAcct.MailListEnabled = true;
			mListAcct.SetMailListAdminMail( adminEmail );

			// Both the list file and the ODBC string are read whatever the source; "as string"
			// turns a non-string result into null.
			string list = accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "M_ListFile" } ) as string;

			string odbc = accountClass.InvokeMember( 
				"GetProperty",
				BindingFlags.InvokeMethod,
				null,
				account,
				new object[] { "M_ODBC" } ) as string;

			try
			{
				// A source value not in QuasazoListSource adds no members, but the list account is
				// still created.
				switch ( (QuasazoListSource)source )
				{
					case QuasazoListSource.Admins:
						loadListMembersFromDomain( mListAcct, null, "u_admin='1'");
						break;
					case QuasazoListSource.All:
						loadListMembersFromDomain( mListAcct, null, null );
						break;
					case QuasazoListSource.Domain:
						loadListMembersFromDomain( mListAcct, domname, null );
						break;
					case QuasazoListSource.DomainAdmins:
						loadListMembersFromDomain( mListAcct, domname, "u_domainadmin='1'" );
						break;
					case QuasazoListSource.ListFile:
						loadListMembersFromFile( mListAcct, list );
						break;
					case QuasazoListSource.ODBC:
						loadListMembersFromODBC( mListAcct, odbc );
						break;
				}
			}
			catch ( Exception e )
			{
				MailLogger.Error( string.Format( "Error while reading list members for {0}", mListAcct.DisplayName ),  e.ToString() );
			}
		}

		/// <summary>
		/// A relative name is joined to InstallDir\mail when the install directory is known and is
		/// otherwise resolved against the process's current directory; each line, blank ones
		/// included, goes through checkEmail and is added as a member.
		/// </summary>
		private void loadListMembersFromFile( CMailAccount account, string fileName )
		{
			if ( !Path.IsPathRooted( fileName ) )
			{
				if ( getInstallDir() != null )
				{
					fileName = Path.Combine( Path.Combine( getInstallDir(), @"mail" ), fileName );
				}
			}
			if ( File.Exists( fileName ) )
			{
				try
				{
					using ( TextReader r = new StreamReader( fileName ) )
					{
						string address;
						while ( ( address = r.ReadLine() ) != null )
						{
							account.AddMailListAddress( checkEmail( address ) );
						}
					}
				}
				catch ( Exception e)
				{
					// Addresses read before a read error stay in the list; the error is only a
					// warning.
					MailLogger.Warning( string.Format( "Error while reading list file '{0}' for maillist {1}",
                        fileName, account.UserNameWithDomain ), e.Message );
				}
			}
			else
			{
				MailLogger.Warning( string.Format( "Can not find list file '{0}' for maillist {1}", 
					fileName, account.UserNameWithDomain ) );
			}
		}


		/// <summary>
		/// A null domain means every domain: the method calls itself once per domain name with the
		/// same query, so the Admins case searches all domains with u_admin='1'.
		/// </summary>
		private void loadListMembersFromDomain( CMailAccount account, string domain, string query )
		{
			if ( domain == null )
			{
				// all domains
				object meApiObj = System.Activator.CreateInstance( apiClass );
				int dCount = (int)apiClass.InvokeMember(
					"GetDomainCount",
					BindingFlags.InvokeMethod,
					null, 
					meApiObj,
					null );
						
						
				for ( int i = 0; i < dCount; i++ )
				{
					object dObj = apiClass.InvokeMember(
						"GetDomain",
						BindingFlags.InvokeMethod,
						null,
						meApiObj,
						new object[] { i } );

					if ( dObj != null && dObj is string )
					{
						loadListMembersFromDomain( account, (string)dObj,  query );
					}
				}
				return;
			}

			// specific doamin
			object meAcctObj = System.Activator.CreateInstance( accountClass );
			// Without a query the plain FindInit cursor is used; with one, FindInitQuery filters
			// the accounts on the server side.
			if ( query == null )
			{
				if ( ! (bool)accountClass.InvokeMember( 
					"FindInit", 
					BindingFlags.InvokeMethod,
					null,
					meAcctObj,
					new object[] { domain } ) )
				{
					// A failed cursor adds nothing for this domain; when called for all domains,
					// the remaining domains are still processed.
					MailLogger.Error( string.Format( "FindInit failed for account{0}, domain {1}",  account.DisplayName, domain ) );	
					return;
				}
			}
			else
			{
				if ( ! (bool)accountClass.InvokeMember( 
					"FindInitQuery", 
					BindingFlags.InvokeMethod,
					null,
					meAcctObj,
					new object[] { domain, query } ) )
				{
					MailLogger.Error( string.Format( "FindInitQuery failed for account{0}, domain {1}, query={2}", 
						account.DisplayName, domain, query ) );	
					return;
				}
			}
			while ( (bool)accountClass.InvokeMember( 
					"FindNext",
					BindingFlags.InvokeMethod,
					null,
					meAcctObj,
					null ) )
			{
				string userName = (string)accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					meAcctObj,
					new object[] { "U_MailBox" } );
				int type = (int)accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					meAcctObj,
					new object[] { "U_Type" } );
				// Only type 0 accounts whose U_NoMailList is 0 become members; lists and opted-out
				// accounts are left out.
				if ( type == 0 )
				{
					// normal account
					int accountDisabled = (int)accountClass.InvokeMember( 
						"GetProperty",
						BindingFlags.InvokeMethod,
						null,
						meAcctObj,
						new object[] { "U_NoMailList" } );

					if ( accountDisabled == 0 )
					{
						if ( userName.IndexOf('@') < 0 )
						{
							userName = userName + '@' + domain;
						}
						account.AddMailListAddress( userName );
					}
				}
			}
		}
				
		/// <summary>
		/// The string is cut at the first '|' found after position 0 and then split on commas into
		/// DSN, user, password and query; for example "Lists,sa,,SELECT addr FROM m|x" connects
		/// with "DSN=Lists;USER=sa" and runs "SELECT addr FROM m".
		/// </summary>
		private void loadListMembersFromODBC( CMailAccount account, string ODBCstr )
		{
			if ( ODBCstr != null && ODBCstr != string.Empty  )
			{
				int pos = ODBCstr.IndexOf( '|' );
				if ( pos > 0 )
				{
					ODBCstr = ODBCstr.Substring( 0, pos );
				}
				// Only the DSN part is logged, so the user name and password stay out of the log.
				MailLogger.Debug( string.Format("loadListMembersFromODBC for {0}, dsn={1}",  account.DisplayName, ODBCstr.Split(',')[0] ) );	
				// QUASAZO ODBC string as DSN,User,Pass,Query ...
				string[] odbcElem = ODBCstr.Split(',');

				string connectionString = "DSN="+odbcElem[0];

				// Empty user or password parts are left out of the connection string instead of
				// being sent as empty keys.
				if (odbcElem[1] != string.Empty)
					connectionString = connectionString + ";USER=" + odbcElem[1];
				if (odbcElem[2] != string.Empty)
					connectionString = connectionString + ";PWD=" + odbcElem[2];
				OdbcConnection odbcConnection = new OdbcConnection( connectionString );
			
				odbcConnection.Open();

				OdbcCommand odbcCommand = new OdbcCommand(odbcElem[3],odbcConnection);
				OdbcDataReader odbcDataReader = odbcCommand.ExecuteReader();
				
				while (odbcDataReader.Read())
				{
					// The first column of every row is added as a member as returned, without
					// going through checkEmail; exceptions reach backupMailList, which logs them.
					account.AddMailListAddress( odbcDataReader.GetString(0) );
				}
			}
			else
			{
				MailLogger.Debug( string.Format( "loadListMembersFromODBC for {0} failed because odbc string is empty",  
					account.DisplayName, ODBCstr ) );	
			}
		}
		
		/// <summary>
		/// Every list address that passes through here is normalised by CMailAccount.CheckEmail;
		/// the same rule applies to the list admin address.
		/// </summary>
		private string checkEmail( string address )
		{
			return CMailAccount.CheckEmail( address );
		}

		/// <summary>
		/// Checks existance of specified mail account.
		/// </summary>
		/// <param name="MailAccount">Specifies account to be checked</param>
		/// <returns>Returns TRUE if account exists, else returns FALSE.</returns>
		protected override bool DoCheckAccount( CMailAccount MailAccount )
		{
			// An account exists exactly when OpenAccount finds it by any of its lookups.
			return OpenAccount( MailAccount ) != null;
		}

		/// <summary>
		/// Opens Quasazo mailbox mailDomain object.
		/// </summary>
		/// <param name="domainname">Specifies domain name</param>
		/// <returns>Returns object representing Quasazo mailDomain.</returns>
		protected object OpenDomain( string domainname )
		{
			// A new domain object is created on each call; a false result from Open is turned into
			// null so callers only need a null check.
			object mail_domain = null;
			mail_domain = System.Activator.CreateInstance( domainClass );
			if ( !(bool)domainClass.InvokeMember( 
				"Open", 
				BindingFlags.InvokeMethod,
				null,
				mail_domain,
				new object[] {domainname } ) )
			{
				mail_domain = null;
			}
			return mail_domain;	
		}

		/// <summary>
		/// Opens  Quasazo mailbox object.
		/// </summary>
		/// <param name="MailAccount">Specifies mailbox account.</param> 
		/// <returns>Returns object representing Quasazo mailbox.</returns>
		protected object OpenAccount( CMailAccount MailAccount )
		{
			object mailbox = null;
			// When the account's own domain opens, the mailbox is looked up by its bare name first
			// and then by its full address.
			object domain = OpenDomain( MailAccount.DomainName );
			if ( domain != null )
			{
				mailbox = domainClass.InvokeMember( 
					"OpenAccount", 
					BindingFlags.InvokeMethod,
					null,
					domain,
					new object[] { MailAccount.UserNameWithoutDomain } );

				if ( mailbox == null )
				{
					mailbox = domainClass.InvokeMember( 
						"OpenAccount", 
						BindingFlags.InvokeMethod,
						null,
						domain,
						new object[] { MailAccount.UserNameWithDomain  } );
				}
			}
			else
			{
				// found starts true so that a successful direct Open returns this account object
				// unchanged.
				bool found = true;
				mailbox = System.Activator.CreateInstance( accountClass );
				if ( !(bool)accountClass.InvokeMember( 
					"Open", 
					BindingFlags.InvokeMethod,
					null,
					mailbox,
					new object[] { MailAccount.UserName } ) )
				{
					found = false;
					object meApiObj = System.Activator.CreateInstance( apiClass );
					int dCount = (int)apiClass.InvokeMember(
						"GetDomainCount",
						BindingFlags.InvokeMethod,
						null, 
						meApiObj,
						null );
						
						
					// Fallback search: every domain is opened in turn and asked for the full user
					// name, and the loop stops at the first non-null result.
					for ( int i = 0; i < dCount && !found; i++ )
					{
						object dObj = apiClass.InvokeMember(
							"GetDomain",
							BindingFlags.InvokeMethod,
							null,
							meApiObj,
							new object[] { i } );

						if ( dObj != null )
						{
							string domName = (string)dObj;
							domain = OpenDomain( domName );
							if ( domain != null )
							{
								mailbox = domainClass.InvokeMember( 
									"OpenAccount", 
									BindingFlags.InvokeMethod,
									null,
									domain,
									new object[] { MailAccount.UserName } );
							}
							if ( mailbox != null )
							{
								found = true;
							}
						}
					}
				}
				// Clears the account object created above when neither the direct open nor the
				// domain search found the account.
				if ( !found )
				{
					mailbox = null;
				}
			}

			return mailbox;	
		}

		private string  getMailAccountFolder( CMailAccount MailAccount, out bool IsIMap )
		{
			IsIMap = false;
			// The folder is InstallDir\mail joined with U_MailBoxPath unless that path is rooted;
			// install dir C:\Srv with "example.com\info\" gives C:\Srv\mail\example.com\info\.
			string mailFolderName = getInstallDir();
			if ( mailFolderName == null || mailFolderName == string.Empty  ||
				! Directory.Exists( mailFolderName ) )
			{
				throw new MailSrvProviderAccounException(string.Format( "Can not find mailbox path (IntstallDir) for account {0} on {1}", 
					MailAccount.DisplayName, DisplayName ) );
			}
			mailFolderName = Path.Combine( mailFolderName, @"mail" );
			object acct = OpenAccount( MailAccount );
			// U_MailBoxPath = Z:\webgw\mail
			string pathSuffix = string.Empty;

			// If the account cannot be opened the suffix stays empty, so the method throws below
			// and IsIMap stays false.
			if ( acct != null )
			{
				pathSuffix = (string)accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					acct,
					new object[] { "U_MailBoxPath" } );

				int AccountType = (int)accountClass.InvokeMember( 
					"GetProperty",
					BindingFlags.InvokeMethod,
					null,
					acct,
					new object[] { "U_AccountType" } );

				IsIMap = AccountType == 2 || AccountType == 1 ; // 0=pop3, 1=IMAP, 2=IMAP (imap default folder only)
			}

			if ( pathSuffix == null || pathSuffix == string.Empty )
			{
				mailFolderName = null;
			}
			else
			{
				if ( Path.IsPathRooted( pathSuffix ) )
				{
					mailFolderName = pathSuffix;
				}
				else
				{
					mailFolderName = Path.Combine( mailFolderName, pathSuffix );
				}
			}

			// Both failure paths throw MailSrvProviderAccounException, so callers never receive a
			// null folder.
			if ( mailFolderName == null || mailFolderName == string.Empty )
			{
				throw new  MailSrvProviderAccounException(string.Format( "Can not find mailbox path for account {0} on {1}", 
					MailAccount.DisplayName, DisplayName ) );
			}
			return mailFolderName;
		}

		/// <summary>
		/// Fills CDumper object (representing dump stream) with messages of mail account.
		/// </summary>
		/// <param name="MailAccount">Mail account.</param>
		/// <param name="Dumper">Dump stream.</param>
		protected override void DoBackupMessages( CMailAccount MailAccount, CDumper Dumper)
		{
			bool IsIMap;
			string root = getMailAccountFolder( MailAccount, out IsIMap );
			int msgCount = 0;     
			int errCount = 0;
			// A folder that does not exist is logged as zero messages rather than treated as an
			// error.
			if ( Directory.Exists( root ) )
			{
				doBackupMessages( root, null, ref msgCount, ref errCount, MailAccount, Dumper );
			}

			LogMessageCount( msgCount, MailAccount );
			// Every readable message is dumped first; only afterwards does any failed file make
			// the account fail.
			if ( errCount > 0 )
			{
				throw new MailSrvProviderException( Translator.Format("ERR_ACOUNT_HAS_ERROR", MailAccount ) );
			}
		}

		/// <summary>
		/// Each line of imapindex.dat is split on commas; the first field, lowercased, is the key
		/// and the third field is the flag value, so "abc,x,6" maps "abc" to 6.
		/// </summary>
		private Hashtable doLoadImapFlags( string path )
		{
			Hashtable imapFlags = new Hashtable();
			path = Path.Combine( path, "imapindex.dat" );
			if ( File.Exists( path ) )
			{
				try
				{
					using( StreamReader r = new StreamReader( path ) )
					{
						string metaS;
						while ( (metaS=r.ReadLine() ) != null )
						{
							string[] items = metaS.Split(',');
							if ( items.Length >= 3 )
							{
								// Only the first line for a given key is kept; later lines with
								// that key are ignored.
								if (! imapFlags.Contains( items[0].ToLower() ) )
								{
									try
									{
										imapFlags.Add( items[0].ToLower(), int.Parse( items[2] ) );
									}
									catch ( Exception e )
									{
										// A third field that is not a number is skipped without
										// logging; other errors are logged silently.
										if (!(e is System.FormatException ) )
										{
											MailLogger.HandleException( e, false, true );
										}
									}
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					MailLogger.HandleException( e, false, true );
				}
			}
			return imapFlags;
		}

		/// <summary>
		/// Backs up .tmp files and then .imap files in this folder, using this folder's flag index,
		/// and then recurses into each subfolder.
		/// </summary>
		private void doBackupMessages( string root, string imapPath, ref int msgCount, ref int errCount, 
			CMailAccount MailAccount, CDumper Dumper)
		{
			MailLogger.Debug( string.Format("backup folder '{0}'", root ) );
			Hashtable imapFlags = doLoadImapFlags( root );

			string[] files = Directory.GetFiles( root, "*.tmp" );
			if ( files.Length > 0 )
			{
				doBackupMessages( files, imapPath, imapFlags, ref msgCount, ref errCount, MailAccount, Dumper );
			}
			files = Directory.GetFiles( root, "*.imap" );
			if ( files.Length > 0 )
			{
				doBackupMessages( files, imapPath, imapFlags, ref msgCount, ref errCount, MailAccount, Dumper );
			}
			string[] dirs = Directory.GetDirectories( root );
			
			foreach( string folder in dirs )
			{
				// The top folder has no IMAP folder name; its child "Archive" is named "Archive"
				// and that folder's child "Old" becomes "Archive\Old".
				if ( imapPath == null )
				{
					doBackupMessages( folder, Path.GetFileName( folder ), ref msgCount, ref errCount, MailAccount, Dumper );
				}
				else
				{
					doBackupMessages( folder, Path.Combine( imapPath, Path.GetFileName( folder ) ), ref msgCount, ref errCount, MailAccount, Dumper );
				}
			}
		}

		private CIMAP4MailMessageFlags  mailMessageFlagsFromInt( int value )
		{
			// Only bits 2, 4 and 16 are mapped, and every other bit (8 is recent, which cannot be
			// restored) is ignored. For example, 6 gives Seen | Flagged.
			CIMAP4MailMessageFlags flgs = 0;
			// read
			if ( (value & 2 ) != 0 ) 
			{
				flgs |= CIMAP4MailMessageFlags.Seen;
			}
			// flagged
			if( (value & 4 ) != 0 ) 
			{
				flgs |= CIMAP4MailMessageFlags.Flagged;
			}
			// answered
			if ( (value & 16 ) != 0 ) 
			{
				flgs |= CIMAP4MailMessageFlags.Answered;
			}
			return flgs;
		}

		private void doBackupMessages( string[] files, string imapPath, Hashtable imapFlags, ref int msgCount, ref int errCount, 
			CMailAccount MailAccount, CDumper Dumper )
		{
			// File.Exists is checked again for each name, and CheckBreak runs before every message
			// is read.
			foreach ( string msgFile in files )
			{
				if ( File.Exists(msgFile ) )
				{
					CheckBreak();
					// The counter goes up before reading, so failed files are numbered and counted
					// as well, and errCount tracks how many of them failed.
					msgCount++;
					try
					{
						using( FileStream sourceStrem = new FileStream( msgFile, FileMode.Open ) )
						{
							string uidl = Path.GetFileNameWithoutExtension(msgFile);
							CIMAP4MailMessage message = new CIMAP4MailMessage(uidl);
							if ( imapPath != null )
							{
								message.SetFolderName( imapPath );
							}
							// IMAP4 message flags

                            string filename = Path.GetFileNameWithoutExtension(msgFile).ToLower();
							// The flag key is the lowercased name up to the first '-' found after
							// position 0: "ABC-00000000.imap" is looked up as "abc".
							int i = filename.IndexOf('-');
							if ( i > 0)
							{
								filename = filename.Substring(0, i);
							}
							
							if ( imapFlags.ContainsKey( filename ) )
							{
								message.MailMessageFlags = mailMessageFlagsFromInt( (int)imapFlags[ filename ] );
							}

							sourceStrem.Position = 0;
							ArrayList exceededHeader = new ArrayList(256);
							byte b=0;
							// Reads the first line byte by byte up to the LF; the byte just before
							// the LF, the CR of a CRLF line, is dropped when the line is turned
							// into a string.
							while( sourceStrem.Position < sourceStrem.Length && (b = (byte)sourceStrem.ReadByte() ) !=  0x0a )
							{
								exceededHeader.Add(b);
							}
							if ( b == 0x0a )
							{
								// read first line, 

								string senderHeader = new string( System.Text.Encoding.ASCII.GetChars( (byte[])exceededHeader.ToArray(typeof(byte)), 0, Math.Max( exceededHeader.Count - 1, 0 ) ) );

                                // trim zeroes from begining of the line
                                
                                while ( senderHeader.StartsWith("0") )
                                {
                                    // Leading zeros are stripped, so a first line of "000123"
                                    // compares as "123".
                                    senderHeader = senderHeader.Substring( 1, senderHeader.Length - 1 );
                                }

								// ignore the line if it does not represent number in the first line 

								if ( senderHeader == string.Empty || (! uidl.EndsWith( senderHeader ) ) )
								{
									// The first line is skipped only when it is a number that ends
									// the file's own name; "msg123.tmp" starting with "000123" is
									// loaded from its second line, and any other first line
									// rewinds to the start.
									sourceStrem.Position = 0;
								}
							}
							// LoadBodyFromStream reads headers, imap4 flags and sets other properties from headers
							message.LoadBodyFromStream( sourceStrem );
							Dumper.DumpMessage( message );
							LogMessageReaded( msgCount, MailAccount );
					
						}
					}
					catch ( Exception e )
					{
						// A failing file is logged and counted without stopping the remaining
						// messages or folders.
						MailLogger.Error( e.Message );
						LogReadMessageFailed( msgCount, MailAccount );
						errCount++;
					}
				}
			}

		}

		/// <summary>
		/// Restores MailMessage MailMessage for Account MailAccount.
		/// </summary>
		/// <param name="MailAccount">Mail account.</param> 
		/// <param name="MailMessage">Mail message.</param>
		protected override void DoRestoreMessage( CMailAccount MailAccount, CMailMessage MailMessage)
		{
			bool IsIMap;
			string mailFolderName = getMailAccountFolder( MailAccount, out IsIMap );

			// IMAP accounts get messages in an "inbox" subfolder as .imap files, while POP3
			// accounts get .tmp files in the account folder itself.
			if ( IsIMap )
			{
				mailFolderName = Path.Combine( mailFolderName, "inbox" );
			}

			Directory.CreateDirectory( mailFolderName );
			
			string mailMsgName = null;

			if ( MailMessage.HasUID )
			{
				mailMsgName = Path.Combine( mailFolderName, MailMessage.GetValidFileNameUID() );
				if ( IsIMap )
				{
					mailMsgName += ".imap";
				}
				else
				{
					mailMsgName += ".tmp";
				}
				// A file with the same UID name whose content CompareMessages accepts is logged as
				// a duplicate and nothing is written.
				if ( MailMessage.CompareMessages( mailMsgName ) )
				{
					MailMessage.LogDuplicateMessage( MailAccount );
					return;
				}
			}
			if ( mailMsgName == null )
			{
				mailMsgName = Path.Combine( mailFolderName, getMessageFileName( IsIMap ) );
			}
			// A taken name, including a UID name whose existing content differs, falls back to
			// counter names; the static counter is bumped until a free one is found.
			while ( File.Exists( mailMsgName ) )
			{
				m_messageCount ++;
				mailMsgName = Path.Combine( mailFolderName, getMessageFileName( IsIMap ) );
			}
			// CreateNew throws instead of overwriting if the file appears after the existence
			// check.
			using ( FileStream mailMessageFile = new FileStream( mailMsgName, FileMode.CreateNew ) )
			{
				byte[] arr = MailMessage.AsRfc822;
				mailMessageFile.Write( arr, 0, arr.Length );
			}
		}


		/// <summary>
		/// Left-pads with '0' up to len and returns longer strings unchanged: ("1A", 5) gives
		/// "0001A".
		/// </summary>
		private string getString( string s, int len )
		{
			while ( s.Length < len )
			{
				s = '0' + s;
			}
			return s;
		}

		private string getMessageFileName( bool isImap )
		{
			// File name format maintained:
			//
			// YYYYMMDD  UUUUUUUU  IIIII     RRR
			//
			// YYYY = Year
			// MM = Month
			// DD = Day
			// UUUUUUUU = unique number for the message file within given day
			// IIIII = UID (only for imap)
			// RRR = file extension

			string x = DateTime.Today.ToString( "yyyyMMdd" );
			if ( isImap )
			{
				// The IMAP counter is hexadecimal and the .tmp counter decimal: a counter of 26
				// gives today's date followed by "0001A-00000000.imap" or by "00000026.tmp".
				x = x + getString( m_messageCount.ToString("X"), 5) + "-00000000.imap";
			}
			else
			{
				x = x + getString( m_messageCount.ToString(), 8) + ".tmp";
			}
			return x;
		}


		/// <summary>
		/// Restores mail accounts from specified AccountMng object.
		/// </summary>
		/// <param name="AccountMng">Account manager.</param>
		protected override void DoRestoreAccounts(CAccountMng AccountMng)
		{
			// Every account is handled on its own: any exception is logged and the loop moves on,
			// so this method does not throw.
			for ( int i=0; i<AccountMng.Count; i++ )
			{
				try
				{
					if ( ! DoCheckAccount(AccountMng[i]) )
					{
						// The domain object only checks that the domain can be opened; the mailbox
						// itself is created through a new account object.
						object domain = this.OpenDomain( AccountMng[i].DomainName );
						if ( domain != null )
						{
							// create account
							object mailbox = System.Activator.CreateInstance( accountClass );
							accountClass.InvokeMember(
								"New", 
								BindingFlags.InvokeMethod,
								null, 
								mailbox,
								new object[] { AccountMng[i].UserName } );
							accountClass.InvokeMember(
								"SetProperty", 
								BindingFlags.InvokeMethod,
								null, 
								mailbox,
								new object[] { "u_password", AccountMng[i].UserPassword } );
							accountClass.InvokeMember(
								"SetProperty", 
								BindingFlags.InvokeMethod,
								null, 
								mailbox,
								new object[] { "u_type", 0 } );
							accountClass.InvokeMember(
								"SetProperty", 
								BindingFlags.InvokeMethod,
								null, 
								mailbox,
								new object[] { "u_mailbox", AccountMng[i].UserName } );
							// A false result from Save becomes an exception, which the catch below
							// logs for this account only.
							if ( ! (bool)accountClass.InvokeMember( 
								"Save", 
								BindingFlags.InvokeMethod,
								null,
								mailbox,
								null ) )
							{
								throw new MailSrvProviderException( string.Format( "Failed to create {0} mailbox", 
									AccountMng[i].DisplayName ) );
							}
							MailLogger.Info( string.Format("Mailbox {0} was created", AccountMng[i].DisplayName ) );
						}
						else
						{
							throw new MailSrvProviderException( string.Format( "Failed to create {0} mailbox. Can not open domain {1}.",  
								AccountMng[i].DisplayName, AccountMng[i].DomainName ) );
						}
					}
					else
					{
						// Existing accounts are left unchanged; only missing ones are created.
						MailLogger.Info( string.Format( "Mailbox {0} already exists",  AccountMng[i].DisplayName ) );
					}
				}
				catch ( Exception e )
				{
					MailLogger.Error("MailEnableSrvProvider::DoRestoreAccounts", e.Message );
				}
			}
		}

		/// <summary>
		/// Releases all COM objects from using in provider.
		/// </summary>
		public override void CloseObjects()
		{
		}

		protected override void doStopMailServer()
		{
			// Stops the five server services in this order through the base class helper.
			stopMailServerService("Quasazo Mail Server SMTP");
			stopMailServerService("Quasazo Mail Server POP3 / IMAP");
			stopMailServerService("Quasazo Instant Messaging Server");
			stopMailServerService("Quasazo GroupWare Server");
			stopMailServerService("Quasazo Mail Server Web / Control");
		}
	}
}
