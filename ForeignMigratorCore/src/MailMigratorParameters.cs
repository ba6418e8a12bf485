/*
 * Holds mail migration choices for one MigrationParameters table. The load type, selected domains
 * and account data survive serialization; the excluded domains and renamed users do not.
 * CanProcessDomain combines the exclusion list with the comma-separated SelectedDomains to decide
 * whether a domain is migrated.
 */
using System;
using System.Collections;

namespace ForeignMigratorCore
{
	[Serializable]
	public class MailMigratorParameters
	{
		[NonSerialized]
		private ArrayList m_ExcludedDomains = null;
		[NonSerialized]
		private Hashtable m_RenamedUsers = null;

		public MailMigratorAccountLoadType MailMigratorAccountLoadType = ForeignMigratorCore.MailMigratorAccountLoadType.LoadFromLocal;
		public string SelectedDomains = null;
		public string MailAccounts = null;
		public string DomainInfo = null;
		public bool MailBackupDone = false;
		public string MailSrvProviderParams = null;

		

		private const string MAIL_MIGRATOR_PARS = "MailMigratorParameters";
		
		public static MailMigratorParameters GetMailMigratorParameters( DumpDescription dumpDesc ) 
		{
			if ( null == dumpDesc)
				throw new ArgumentNullException ("dumpDesc");

			return GetMailMigratorParameters (dumpDesc.m_MigrationParameters);
		}

		public static MailMigratorParameters GetMailMigratorParameters( MigrationParameters migrPars ) 
		{
			if ( null == migrPars )
				throw new ArgumentNullException ("migrPars");

			if (!migrPars.m_Parameters.ContainsKey (MAIL_MIGRATOR_PARS))
				migrPars.m_Parameters[MAIL_MIGRATOR_PARS] = new MailMigratorParameters();

            return  (MailMigratorParameters) migrPars.m_Parameters[MAIL_MIGRATOR_PARS];
		}
		
		public void ExludeDomain( string DomainName ) 
		{
			if ( null != DomainName && DomainName != String.Empty && !IsDomainExcluded( DomainName ) ) 
			{
				if ( null == m_ExcludedDomains ) 
				{
					m_ExcludedDomains =	new ArrayList();
				}
				// Names are stored lowercased and trimmed, and IsDomainExcluded normalizes its
				// argument the same way; duplicates and empty names are ignored.
				m_ExcludedDomains.Add( DomainName.ToLower().Trim() );
			}
		}
		
		public void ClearExcludeDomains() 
		{
			m_ExcludedDomains = null;
		}

		public bool IsDomainExcluded( string DomainName ) 
		{
			DomainName = DomainName.ToLower().Trim();
			return ( null != m_ExcludedDomains && 0 <= m_ExcludedDomains.IndexOf( DomainName ) );
		}

		public void AddRenamedUser (string oldUserName, string newUserName)
		{
			if (null == m_RenamedUsers)
				m_RenamedUsers = new Hashtable ();
			// Only the first new name given for an old name is kept; later calls for that old name
			// change nothing.
			if (!CheckRenamedUser(ref oldUserName))
				m_RenamedUsers.Add (oldUserName, newUserName);
		}

		public bool CheckRenamedUser (ref string UserName)
		{
			if (null != m_RenamedUsers && m_RenamedUsers.ContainsKey (UserName)) {
				// Replaces the caller's variable with the new name and returns true; an unknown
				// name is left untouched.
				UserName = (string) m_RenamedUsers[UserName];
				return true;
			}
			return false;
		}

		public bool CanProcessDomain(string DomainName)
		{
			if (null == DomainName) throw new ArgumentNullException("DomainName");

			DomainName = DomainName.ToLower();

			// Exclusion wins over selection; after that, an empty SelectedDomains allows every
			// domain.
			if(IsDomainExcluded(DomainName)) return false;

			if(null == this.SelectedDomains || SelectedDomains == String.Empty)	return true;

			string selectedDomains = this.SelectedDomains.ToLower();
			// Items are matched exactly after lowercasing, without trimming, so "a.com,b.com"
			// matches b.com but "a.com, b.com" does not.
			foreach (string item in selectedDomains.Split(',')) 
			{
				if(item == DomainName) return true;
			}
			
			return false;
		}

		public string[] GetSelectedDomains () 
		{
			if(null == SelectedDomains)
				return new string[]{};
			// Unlike in CanProcessDomain, the items keep their original case here.
			return SelectedDomains.Split(',');
		}
	}

}
