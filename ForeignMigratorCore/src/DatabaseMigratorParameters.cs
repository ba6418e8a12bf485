/*
 * Holds database migration settings kept inside a MigrationParameters table. Separate backup and
 * restore connection data are copied into the active Address, Login, Password and SysAdmin fields
 * by PrepareForBackup or PrepareForRestore before a step runs. A database-to-domain map, set
 * through SetDbMap, decides which databases are listed and which domain each one goes to. Fields
 * marked NonSerialized come back null after deserialization.
 */
using System;
using System.Collections;

namespace ForeignMigratorCore
{
	[Serializable]
	public class DatabaseMigratorParameters
	{
		public string DbType = null;
		public string Databases = null;
		public string RestoreDbVersion = null;
		public string BackupDbVersion = null;

		[NonSerialized]
		public string SelectedDatabasesForRestore = null;
		
		[NonSerialized]
		public ArrayList SelectedDomainList = null;

		public string Address = null;
		public string Login = null;
		public string Password = null;
		public string SysAdminLogin = null;
		public string SysAdminPassword = null;

		public string BackupSysAdminLogin = null;
		public string BackupSysAdminPassword = null;
		public string BackupDbAddress = null;
		public string BackupDbLogin = null;
		public string BackupDbPassword = null;

		public string RestoreSysAdminLogin = null;
		public string RestoreSysAdminPassword = null;
		public string RestoreDbAddress = null;
		public string RestoreDbLogin = null;
		public string RestoreDbPassword = null;

		public bool CheckDatabaseConnection = false;


		private const string DB_MIGRATOR_PARS = "DatabaseMigratorParameters";

		public static string ExtractAddress (string Address)
		{
			if (null != Address)
			{
				// Cuts at the last colon, so "db.host:1433" gives "db.host"; an address with no
				// colon is returned unchanged.
				int index = Address.LastIndexOf (':');
				if (0 <= index)
					Address = Address.Substring (0, index);
			}
			return Address;
		}
		public static string ExtractPort	(string Address)
		{
			if (null != Address)
			{
				// Returns the text after the last colon, so "db.host:1433" gives "1433";
				// "db.host:0", "db.host:" or an address with no colon gives null.
				int index = Address.LastIndexOf (':');
				if (0 <= index)
				{
					Address = Address.Substring (index + 1).Trim ();
					if (Address == "0" || Address == String.Empty)
						Address = null;
				}
				else
					Address = null;
			}
			return Address;
		}

		
		
		public void		PrepareForBackup ( DumpDescription dumpDesc )
		{
			SysAdminLogin		= BackupSysAdminLogin;
			SysAdminPassword	= BackupSysAdminPassword;
			Address				= BackupDbAddress;
			Login				= BackupDbLogin;
			Password			= BackupDbPassword;
			// When there is no dedicated sysadmin login, both login and password fall back to the
			// admin credentials of the dump's connection, so dumpDesc must then be non-null.
			if (null == SysAdminLogin)
			{
				SysAdminLogin = dumpDesc.m_ConnectionParameters.m_AdminLogin;
				SysAdminPassword = dumpDesc.m_ConnectionParameters.m_AdminPassword;
			}
		}

		public void		PrepareForRestore ( DumpDescription dumpDesc )
		{
			SysAdminLogin		= RestoreSysAdminLogin;
			SysAdminPassword	= RestoreSysAdminPassword;
			Address				= RestoreDbAddress;
			Login				= RestoreDbLogin;
			Password			= RestoreDbPassword;
			// Uses the same fallback to the dump's admin credentials as PrepareForBackup.
			if (null == SysAdminLogin)
			{
				SysAdminLogin = dumpDesc.m_ConnectionParameters.m_AdminLogin;
				SysAdminPassword = dumpDesc.m_ConnectionParameters.m_AdminPassword;
			}
		}

		public static DatabaseMigratorParameters GetDatabaseMigratorParameters( DumpDescription dumpDesc ) 
		{
			if ( null == dumpDesc)
				throw new ArgumentNullException ("dumpDesc");

			return GetDatabaseMigratorParameters (dumpDesc.m_MigrationParameters);
		}

		public static DatabaseMigratorParameters GetDatabaseMigratorParameters( MigrationParameters migrPars ) 
		{
			if ( null == migrPars )
				throw new ArgumentNullException ("migrPars");

			// Created on the first request and stored in the shared table, so every later call for
			// the same MigrationParameters returns this same instance.
			if (!migrPars.m_Parameters.ContainsKey (DB_MIGRATOR_PARS))
				migrPars.m_Parameters[DB_MIGRATOR_PARS] = new DatabaseMigratorParameters();

			return (DatabaseMigratorParameters) migrPars.m_Parameters[DB_MIGRATOR_PARS];
		}

		public void SetDbMap(Hashtable map) 
		{
			if ( null == map )
				throw new ArgumentNullException ("map");

			// Keeps a shallow copy, so later changes to the caller's table do not reach this map.
			m_dbMap = (Hashtable) map.Clone();
		}

		public string[] GetDatabases() 
		{
			ArrayList retval = new ArrayList();

			if (null != m_dbMap)
			{
				// A "*" key means the list comes only from Databases, split on semicolons.
				bool isAll = m_dbMap.Contains("*");
				if (isAll) 
				{
					if (null != Databases)
						retval.AddRange(Databases.Split(';'));
				}
				else 
				{
					// A key equal to the lowercased form of a name in Databases is replaced by
					// that name's spelling; for example, keys "sales" and "hr" with Databases
					// "Sales" give "Sales" and "hr". Names in Databases that match no key are not
					// added.
					retval.AddRange(m_dbMap.Keys);

					if (null != Databases)
					{
						string[] selectedDbs = Databases.Split(';');
						foreach (string selectedDb in selectedDbs)
						{
							int index = retval.IndexOf(selectedDb.ToLower());
							if (0 <= index)
								retval[index] = selectedDb;
						}
					}
				}
			}

			// If no map has been set, the result is an empty array.
			return (string[]) retval.ToArray(typeof(string));
		}

		public string GetDatabaseDomain(string Database) 
		{
			if (null == Database)
				throw new ArgumentNullException("Database");
			if (Database == String.Empty)
				throw new ArgumentException("Database");

			// The name is lowercased before lookup, so map keys must be lowercase to match. The
			// "*" entry is the default, and null means there is no mapping.
			Database = Database.ToLower();
			if (null != m_dbMap)
			{
				if (m_dbMap.ContainsKey(Database))
					return (string) m_dbMap[Database];

				if (m_dbMap.ContainsKey("*"))
					return (string) m_dbMap["*"];
			}

			return null;
		}

		public bool CanRestoreToDomain(string DomainName) 
		{
			if (null == DomainName)
				throw new ArgumentNullException("DomainName");

			// With no domain list selected, every domain may receive restores; otherwise the match
			// ignores case.
			if (null == SelectedDomainList) return true;

			foreach (string s in SelectedDomainList)
				if (String.Compare(s, DomainName, true) == 0) return true;

			return false;
		}

		private Hashtable m_dbMap = null;
	}
}
