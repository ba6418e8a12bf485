using System;
using System.Collections;

namespace ForeignMigratorCore
{
	/// <summary>
	/// ѕараметры мигратора баз данных
	/// </summary>
	[Serializable()]
	public class DatabaseMigratorParameters
	{
		// Name of object in MigrationParameters that stores parameters
		private const string DB_MIGRATOR_PARS = "DatabaseMigratorParameters";

		// Database Type
		public string DbType					= null; 
		// Database Address
		public string Address					= null; 
		// Database user login
		public string Login						= null;
		// Database user password
		public string Password					= null; 
		// Databases to backup (restore).
		// If user backup all databases, then Databases contains '*'
		// If user select databases, then Databases looks like 'dbname1;dbname2;dbname3'
		public string Databases					= null;
		// System administrator login of the target database server
		public string SysAdminLogin				= null;
		// System administrator password of the target database server
		public string SysAdminPassword			= null;
		// Restore database version. Ex: 'MSSQL2000', 'MYSQL5', 'MYSQL4'
		public string RestoreDbVersion			= null;
		// Backup database version. Ex: 'MSSQL2000', 'MYSQL5', 'MYSQL4'
		public string BackupDbVersion			= null;
		// System administrator login of the source database server
		public string BackupSysAdminLogin		= null;
		// System administrator password of the source database server
		public string BackupSysAdminPassword	= null;
		// System administrator login of the target database server
		public string RestoreSysAdminLogin		= null;
		// System administrator password of the target database server
		public string RestoreSysAdminPassword	= null;
		// Check database connection deuring backup.
		// True - backup task will stoped if connection to database will
		// failed during backup.
		public bool CheckDatabaseConnection		= false;

		/// <summary>
		/// Prepare parameters before use in backup process
		/// </summary>
		public void PrepareForBackup( DumpDescription dumpDesc )
		{
			// The backup-side admin credentials take priority; if no login was given, the login
			// and password both come from the dump connection settings.
			SysAdminLogin = BackupSysAdminLogin;
			SysAdminPassword = BackupSysAdminPassword;
			if( SysAdminLogin == null )
			{
				SysAdminLogin = dumpDesc.m_ConnectionParameters.m_AdminLogin;
				SysAdminPassword = dumpDesc.m_ConnectionParameters.m_AdminPassword;
			}
		}
		/// <summary>
		/// Prepare parameters before use in restore process
		/// </summary>
		public void PrepareForRestore( DumpDescription dumpDesc )
		{
			// Same fallback as PrepareForBackup, but using the restore-side credentials.
			SysAdminLogin = RestoreSysAdminLogin;
			SysAdminPassword = RestoreSysAdminPassword;
			if( SysAdminLogin == null )
			{
				SysAdminLogin = dumpDesc.m_ConnectionParameters.m_AdminLogin;
				SysAdminPassword = dumpDesc.m_ConnectionParameters.m_AdminPassword;
			}
		}

		/// <summary>
		/// Retruns DatabaseMigratorParameters object for specified dump description.
		/// Creates DatabaseMigratorParameters object en put it into dump descripion 
		/// migration parameters if not exist.
		/// </summary>
		/// <param name="dumpDesc">Dump description</param>
		/// <returns>DatabaseMigratorParameters object</returns>
		public static DatabaseMigratorParameters GetDatabaseMigratorParameters( DumpDescription dumpDesc )
		{
			if( dumpDesc == null )
			{
				throw new ArgumentNullException( "dumpDesc" );
			}

			return GetDatabaseMigratorParameters( dumpDesc.m_MigrationParameters );
		}

		/// <summary>
		/// Retruns DatabaseMigratorParameters object for specified migration parameters.
		/// Creates DatabaseMigratorParameters object en put it into migration parameters
		/// if not exist.
		/// </summary>
		/// <param name="migrPars">Migration parameters</param>
		/// <returns>DatabaseMigratorParameters object</returns>
		public static DatabaseMigratorParameters GetDatabaseMigratorParameters( MigrationParameters migrPars )
		{
			if( migrPars == null )
			{
				throw new ArgumentNullException( "migrPars" );
			}

			// The object is created on first use and stored, so later calls on the same parameters
			// return the same shared instance.
			if( !migrPars.m_Parameters.ContainsKey(DB_MIGRATOR_PARS) )
			{
				migrPars.m_Parameters[ DB_MIGRATOR_PARS ] = new DatabaseMigratorParameters();
			}

			return (DatabaseMigratorParameters) migrPars.m_Parameters[ DB_MIGRATOR_PARS ];
		}

		private Hashtable m_dbMap = null;

		/// <summary>
		/// Set database mapping table.
		/// It is hashtable with database name - domain name pairs.
		/// </summary>
		/// <param name="map">Hashtable.</param>
		public void SetDbMap( Hashtable map )
		{
			// A copy is kept, so later changes to the caller's table do not change the mapping.
			m_dbMap = map == null ? null : (Hashtable) map.Clone();

			if( map == null || map.Count == 0 )
			{
				Logger.Logger.Debug( "DbMap is empty" );
			}
			else
			{
				foreach( string db in map.Keys )
				{
					Logger.Logger.Debug( string.Format( "Db {0} mapped to domain {1}", db, map[ db ] ) );
				}
			}
		}

		/// <summary>
		/// Returns databases to backup/restore in array form
		/// </summary>
		/// <returns>Array of database names</returns>
		public string[] GetDatabases()
		{
			ArrayList dbList = new ArrayList();

			if( m_dbMap != null )
			{
                // A "*" key means every database is mapped, so the list comes from the Databases
                // setting instead of the map keys.
                if (m_dbMap.Contains("*"))
                {
                    FileLog.AddLog("m_dbMap contains *");
                    if (this.Databases != null)
                        dbList.AddRange(this.Databases.Split(';'));
                }
                else
                {
                    // Without "*" the map keys are the list. Names in Databases whose lowercase
                    // form equals a key replace that key, which restores their original case.
                    dbList.AddRange(m_dbMap.Keys);

                    // Databases must not be null on this path, or Split throws.
                    foreach (string db in this.Databases.Split(';'))
                    {
                        int index = dbList.IndexOf(db.ToLower());
                        if (index >= 0)
                        {
                            dbList[index] = db;
                        }
                    }
                }
			}
			else
			{
				// With no map set, an empty array is returned.
				FileLog.AddLog("m_dbMap is null");
			}
			return (string[]) dbList.ToArray( typeof(string) );
		}

		/// <summary>
		/// Returns database domain by database name.
		/// Database domain defines bye database mapping.
		/// </summary>
		/// <param name="Database">Database name</param>
		/// <returns>Returns database domain</returns>
		public string GetDatabaseDomain( string Database )
		{
			if( Database == null )
			{
				throw new ArgumentNullException( "Database" );
			}
			if( Database == string.Empty )
			{
				throw new ArgumentException( "Database" );
			}

			// Lookups use the lowercase name, so map keys are expected in lowercase.
			Database = Database.ToLower();

			if( m_dbMap != null )
			{
				if( m_dbMap.ContainsKey( Database ) )
				{
					return (string) m_dbMap[ Database ];
				}
				else if( m_dbMap.ContainsKey( "*" ) )
				{
					return (string) m_dbMap[ "*" ];
				}
			}

			Logger.Logger.Debug( string.Format( "Mapping for database '{0}' not found.", Database ) );

			// A null return means no mapping exists; the caller has to handle it.
			return null;
		}
	}
}
