using System;
using System.Collections;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Mail migrator parameters
	/// </summary>
	[Serializable()]
	public class MailMigratorParameters
	{
		// Name of object in MigrationParameters that stores parameters
		private const string MAIL_MIGRATOR_PARS = "MailMigratorParameters";

		// Selected client account
		// Used only in service provider	
		public string ClientAccount				= null;
		// Selected items
		public string SelectedDomains			= null; 
		// Provider parameters in form 'param1=value1;param2=value2;...'. 
		public string MailSrvProviderParams		= null;

		// Backup command
		public string BackupCommand				= null;
		// Restore ccommand
		public string RestoreCommand			= null;
		// Mailboxes in xml form
		public string MailAccounts				= null;
		// Domain information
		public string DomainInfo				= null;
		// Indicates whether mail backup process succsessfully finished
		public bool	  MailBackupDone			= false;

		/// <summary>
		/// Excluded domains are stored trimmed and in lowercase.
		/// </summary>
		private ArrayList m_ExcludedDomains = null;
		/// <summary>
		/// Maps an old login to its new login.
		/// </summary>
		private Hashtable m_RenamedUsers	= null;

		// Indicated how to load mailboxes before create backup/restore scripts
		public MailMigratorAccountLoadType MailMigratorAccountLoadType = MailMigratorAccountLoadType.LoadFromLocal;

		/// <summary>
		/// Retruns MailMigratorParameters object for specified dump description.
		/// Creates MailMigratorParameters object en put it into dump descripion 
		/// migration parameters if not exist.
		/// </summary>
		/// <param name="dumpDesc">Dump description</param>
		/// <returns>MailMigratorParameters object</returns>
		public static MailMigratorParameters GetMailMigratorParameters( DumpDescription dumpDesc )
		{
			if( dumpDesc == null )
			{
				throw new ArgumentNullException( "dumpDesc" );
			}
			return GetMailMigratorParameters( dumpDesc.m_MigrationParameters );
		}


		/// <summary>
		/// Retruns MailMigratorParameters object for specified migoration parameters.
		/// Creates MailMigratorParameters object en put it into migration parameters object
		/// if not exist.
		/// </summary>
		/// <param name="migrPars">Migration parameters</param>
		/// <returns>MailMigratorParameters object</returns>
		public static MailMigratorParameters GetMailMigratorParameters( MigrationParameters migrPars )
		{
			if( migrPars == null )
			{
				throw new ArgumentNullException( "migrPars" );
			}
			if( !migrPars.m_Parameters.ContainsKey(MAIL_MIGRATOR_PARS) )
			{
				migrPars.m_Parameters[ MAIL_MIGRATOR_PARS ] = new MailMigratorParameters();
			}
			return (MailMigratorParameters) migrPars.m_Parameters[ MAIL_MIGRATOR_PARS ];
		}

		/// <summary>
		/// Exludes domain DomainName from list of proccessed domains
		/// </summary>
		/// <param name="DomainName">Domains to exlude</param>
		public void ExludeDomain( string DomainName )
		{
			// Null and empty names are ignored, and a name already excluded is not added again.
			if( DomainName != null && DomainName != string.Empty )
			{
				if( !IsDomainExcluded( DomainName ) )
				{
					if( m_ExcludedDomains == null ) 
						m_ExcludedDomains = new ArrayList();

					m_ExcludedDomains.Add( DomainName.ToLower().Trim() );
				}
			}
		}

		/// <summary>
		/// Clears exldded domains
		/// </summary>
		public void ClearExcludeDomains()
		{
			m_ExcludedDomains = null;
		}

		/// <summary>
		/// Returns True if domain DomainName excluded from process sequence
		/// </summary>
		/// <param name="DomainName">Domain name to check</param>
		/// <returns>True if domain excluded</returns>
		public bool IsDomainExcluded( string DomainName )
		{
			// A null name throws here.
			DomainName = DomainName.ToLower().Trim();

			if( m_ExcludedDomains != null )
			{
				if( m_ExcludedDomains.IndexOf( DomainName ) >= 0 )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds mail account to list of users whose logins were smth changed
		/// </summary>
		/// <param name="newUserName">Mail account whose login is changed</param>
		public void AddRenamedUser( string oldUserName, string newUserName )
		{
			if( m_RenamedUsers == null )
				m_RenamedUsers = new Hashtable();

			// Only the first rename of a login is kept. CheckRenamedUser rewrites the local copy
			// of oldUserName, but it is not used when the login is already present.
			if( !CheckRenamedUser( ref oldUserName ) )
				m_RenamedUsers.Add( oldUserName, newUserName );
		}

		/// <summary>
		/// Checks whether user login is changed
		/// </summary>
		/// <param name="UserName">User name</param>
		/// <returns>True if user login is renamed, false otherwse</returns>
		public bool CheckRenamedUser( ref string UserName )
		{
			// The match is case-sensitive, unlike the domain checks.
			if( m_RenamedUsers != null && m_RenamedUsers.ContainsKey( UserName ) )
			{
				UserName = (string) m_RenamedUsers[ UserName ];
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns True if domain can be proccessed
		/// </summary>
		/// <param name="DomainName">Domain to check</param>
		/// <returns>True - domain can be processed, false otherwise</returns>
		public bool CanProcessDomain( string DomainName )
		{
			DomainName = DomainName.ToLower();

			// Check whether domain excluded
			if( IsDomainExcluded( DomainName ) )
				return false;

			// With no selection, every domain that is not excluded can be processed.
			if( SelectedDomains == null || SelectedDomains == string.Empty )
			{
				return true;
			}

			// The selection is split on commas and is not trimmed, so "a.com, b.com" does not
			// match "b.com".
			string [] arSelectedDomains = SelectedDomains.ToLower().Split(',');

			foreach( string Selectedomain in arSelectedDomains )
			{
				if( DomainName == Selectedomain )
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
