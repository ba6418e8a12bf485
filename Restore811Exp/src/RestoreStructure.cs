/*
 * Adapts the 8.0 restore structure for 8.1.1. It sets the database name limits, carries each
 * database's server id into the backup record, and forwards the current database server to the
 * engine after the base code picks it, so engine lookups follow that server.
 */
using ForeignMigratorCore.Logger;
using ForeignMigratorCore.ZalnotorData;
using psabackup;
using MigrModels76;
using DataBase = MigrModels76.DataBase;
using Restore76Exp;
using RestoreCommon;
using Restore80Exp;

namespace Restore811Exp
{
	public class RestoreStructure : Restore80Exp.RestoreStructure
	{
		private const int c_maxMSSQLDatabaseNameLength = 64;
		private const int c_maxMSSQLDatabaseUserNameLength = 128;
		private const int c_maxMySQLDatabaseNameLength = 64;

		protected IMigrationEngine811 m_migrationEngine;

		public RestoreStructure( string clientLogin, string backupDirectory,
			MigrationEngine migrationEngine, IDatabaseMappingManager databaseMappingManager )
			:
			base( clientLogin, backupDirectory, migrationEngine, databaseMappingManager )
		{
			// The engine passed in must implement IMigrationEngine811, or this cast throws
			// InvalidCastException.
			m_migrationEngine = (IMigrationEngine811)migrationEngine;
		}

		override protected int maxMSSQLDatabaseName
		{
			get
			{
				return c_maxMSSQLDatabaseNameLength;
			}
		}

		override protected int maxMSSQLDatabaseUserName
		{
			get
			{
				return c_maxMSSQLDatabaseUserNameLength;
			}
		}

		override protected int maxMySQLDatabaseName
		{
			get
			{
				return c_maxMySQLDatabaseNameLength;
			}
		}

		#region prepare data
		
		override protected psabackup.data_base getPsaBackupDatabase( DataBase dataBase )
		{
			psabackup.data_base psaBackupDataBase = base.getPsaBackupDatabase( dataBase );
			// Keeping the source server id means the engine's AddDataBase only fills it in when it
			// is empty or "0".
			psaBackupDataBase.m_db_server_id = dataBase.db_server_id;
			return psaBackupDataBase;
		}

		override protected void setDBServerInfo()
		{
			base.setDBServerInfo();
			m_migrationEngine.SetDatabaseServer( m_currentDBServer );
		}

		#endregion
	}
}
