/*
 * Restores client databases from per-database tgz backups and recreates their users on MS SQL
 * Server and MySQL. RestoreDataBase extracts one archive into a working directory and passes the
 * extracted file to DbReplicationManager. It does this only when the server host passes the
 * local-host check. MS SQL role memberships are carried over in two steps on the same instance.
 * PrepareForMSSQLUsersRestoring records the roles of renamed, unmapped users into m_userRoles and
 * drops those users. FixMSSQLUsersRights later adds the recorded memberships and empties the list.
 * The user-restore methods remember the logins they handled, so a login shared by several
 * databases is created only once per instance.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using ForeignMigratorCore;
using ForeignMigratorCore.ZalnotorData;
using ForeignMigratorCore.Replication;
using MigrModels76;
using MySql.Data.MySqlClient;
using psabackup;
using MigratorZalnotorDataManager=ForeignMigratorCore.MigratorZalnotorDataManager;
using Logger = ForeignMigratorCore.Logger;
using RestoreCommon;

namespace Restore76Exp
{
	public class RestoreClientsDatabases : BaseDatabaseWoker
	{
		private readonly string m_backupDirectory;
		private readonly string m_mySQLBackupDirectory;
		/// <summary>
		/// Working directory for extracting "mssql" dumps. It starts as the backup directory and
		/// the constructor replaces it with the server's data location when that lookup succeeds.
		/// </summary>
		private readonly string m_msSQLBackupDirectory;
		private readonly IUserDatabases m_userDatabases;
		readonly DatabaseRestoreHelper m_databaseRestoreHelper;

		/// <summary>
		/// Logins already processed by this instance. RestoreMsSqlUser and RestoreMySqlUser consult
		/// them before creating a server-level login.
		/// </summary>
		private StringCollection m_msSqlUsers;
		private StringCollection m_mySqlUsers;
		/// <summary>
		/// Pairs of (new user name, role name) recorded by PrepareForMSSQLUsersRestoring and
		/// consumed, then cleared, by FixMSSQLUsersRights.
		/// </summary>
		readonly ArrayList m_userRoles;

		public RestoreClientsDatabases(string backupDirectory, ZalnotorDBServerInfo dbServerInfo, IUserDatabases userDatabases)
			: base(dbServerInfo)
		{
			m_msSqlUsers = new StringCollection();
			m_mySqlUsers = new StringCollection();
			m_userRoles = new ArrayList();

			m_backupDirectory = backupDirectory;
			m_mySQLBackupDirectory = backupDirectory;
			m_msSQLBackupDirectory = backupDirectory;
			m_userDatabases = userDatabases;
			m_databaseRestoreHelper = new DatabaseRestoreHelper(m_dbServerInfo, m_userDatabases);

			try
			{
				// The data-location lookup runs only for MS SQL servers. Any failure here is
				// swallowed, leaving the backup directory as the working directory.
				if (dbServerInfo.Type.ToLower() == ZalnotorDBServerType.MSSQL.ToString().ToLower())
				{
					using (SqlConnection msSqlConnection = openMsSqlConnection("master"))
					{
						string msSqlInstanceName = MSSQLServerHelper.GetInstanceName(msSqlConnection);
						string unused = null;
						// Only the first location is kept. The second output is discarded.
						MSSQLServerHelper.GetDataLocations(msSqlInstanceName, ref m_msSQLBackupDirectory, ref unused);
						if (m_msSQLBackupDirectory == null)
							m_msSQLBackupDirectory = backupDirectory;
					}
				}
			}
			catch (Exception e)
			{
				Logger.Logger.IgnoreError(e);
			}
		}

		public bool RestoreDataBase(DataBase dataBase, string originalDbName)
		{
			if (dataBase == null)
				throw new ArgumentNullException("dataBase");

			// With no original name, the archive and the extracted file are looked up under the
			// database's current name.
			if (originalDbName == null || originalDbName == string.Empty)
				originalDbName = dataBase.db_name;

			string sqlBackupDataFile = null;

			string sqlAlientBackupDataFile = null;

			try
			{
				// Example: original name "shop" and db_type "mysql" give "shop_mysql.tgz" in the
				// backup directory. The archive is expected to yield "shop.mysql" in the working
				// directory.
				sqlBackupDataFile = originalDbName + "_" + dataBase.db_type + ".tgz";
				sqlBackupDataFile = Path.Combine(m_backupDirectory, sqlBackupDataFile);
				// A missing archive is not an exception. It is logged as a skipped database and
				// the method returns false.
				if (!File.Exists(sqlBackupDataFile))
				{
					string dbServerType = getDbServerType(dataBase);

					Logger.Logger.RegisterError(
						new InvalidOperationException(
							RL.GetString("LOG_DATABASE_CONTENT_SKIPPED",
										 dbServerType,
										 dataBase.db_name)
							)
						);

					string message = RL.GetString("ERR_BACKUP_FILE_NOT_FOUND", sqlBackupDataFile, dataBase.db_name, dbServerType);
					Logger.Logger.Admin(message);
					Logger.Logger.Warning(message);
					return false;
				}

				// Only db_type "mssql" uses the MS SQL data location. Every other type extracts
				// into the backup directory.
				string dataBaseTempDirectory = dataBase.db_type == "mssql" ? m_msSQLBackupDirectory : m_mySQLBackupDirectory;

				sqlAlientBackupDataFile = originalDbName + "." + dataBase.db_type;
				sqlAlientBackupDataFile = Path.Combine(dataBaseTempDirectory, sqlAlientBackupDataFile);

				TgzArchive tgzArchive = new TgzArchive();
				tgzArchive.ExtractTgzArchiveContents(sqlBackupDataFile, dataBaseTempDirectory);

				// A host that fails this check is reported as remote. The database is skipped and
				// false is returned.
				if (!DatabaseUtilities.IsLocalhostMSSQL(m_dbServerInfo.Host))
				{
					string dbServerType = getDbServerType(dataBase);
					string message = RL.GetString("ERR_DB_SERVER_ON_REMOTE_HOST", dbServerType, dataBase.db_name);
					Logger.Logger.Error(message);
					Logger.Logger.Admin(message);

					Logger.Logger.RegisterError(
						new InvalidOperationException(
							RL.GetString("LOG_DATABASE_CONTENT_SKIPPED",
										 dbServerType,
										 dataBase.db_name)
							)
						);

					return false;
				}

				// The data comes from the extracted file alone, so the source-host and admin
				// credentials stay null. The dump of originalDbName is restored under
				// dataBase.db_name.
				ReplicatorParams replicatorParams = new ReplicatorParams();
				replicatorParams.sourceHost = null;
				replicatorParams.sourceHostAdminLogin = null;
				replicatorParams.sourceHostAdminPassword = null;
				replicatorParams.dbHostName = m_dbServerInfo.Host;
				replicatorParams.dbConnectionPort = m_dbServerInfo.Port;
				replicatorParams.dataBaseName = originalDbName;
				replicatorParams.dataBaseNameForRestore = dataBase.db_name;
				replicatorParams.dataBaseType = null;
				replicatorParams.dbUserLogin = m_dbServerInfo.User;
				replicatorParams.dbUserPassword = m_dbServerInfo.Password;
				replicatorParams.backupFileName = sqlAlientBackupDataFile;
				replicatorParams.dbServerHostAdminLogin = null;
				replicatorParams.dbServerHostAdminPassword = null;

				replicatorParams.customParameters = new Hashtable();

				// The panel's MySQL bin directory reaches the replication code as the custom
				// parameter "MySqlBinDir".
				replicatorParams.customParameters.Add("MySqlBinDir", MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().MySqlBinDirectory);

				DbReplicationManager drm = new DbReplicationManager(replicatorParams);
				drm.RestoreDataBase();

				// After success only the extracted file is removed. The tgz archive stays in the
				// backup directory.
				File.Delete(sqlAlientBackupDataFile);

				FileLog.AddFormattedEntry("Database {0} was migrated", dataBase.db_name);
			}
			catch (Exception e)
			{
				// Any failure removes the extracted file if it exists, registers the error and
				// returns false. Callers learn of it only through the return value.
				if (sqlAlientBackupDataFile != null && File.Exists(sqlAlientBackupDataFile))
					File.Delete(sqlAlientBackupDataFile);

				if (sqlBackupDataFile != null)
					FileLog.AddFormattedEntry("Migration of the database from the file {0} failed", sqlBackupDataFile);

				Logger.Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}

		private string getDbServerType(DataBase database)
		{
			return DatabaseUtilities.GetFullDbTypeName(database.db_type);
		}

		public void PrepareForMSSQLUsersRestoring(DataBase dataBase, Hashtable renamedUsers)
		{
			// With no rename map the method does nothing, and m_userRoles keeps whatever an
			// earlier call left.
			if (renamedUsers == null)
				return;

			m_userRoles.Clear();

			using (SqlConnection connection = openMsSqlConnection(dataBase.db_name))
			{
				connection.ChangeDatabase(dataBase.db_name);

				SqlCommand sqlCommand = connection.CreateCommand();
				sqlCommand.CommandType = CommandType.StoredProcedure;
				// sp_helpuser returns one row per user and role membership, so the same user can
				// appear in several rows.
				sqlCommand.CommandText = "sp_helpuser";

				SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
				DataTable dt = new DataTable();
				da.Fill(dt);
				// The command is switched to text so it can be reused below for the "exec
				// sp_dropuser" statements.
				sqlCommand.CommandType = CommandType.Text;

				StringCollection dataBaseUsersList = new StringCollection();
				foreach (DataRow dataRow in dt.Rows)
				{
					string userName = (string)dataRow["UserName"];
					// Only users with no server login mapped and a key in the rename map are
					// handled. Each of their rows records one (new name, role) pair. Each user is
					// listed once for dropping.
					if ((dataRow.IsNull("LoginName"))&&(renamedUsers.ContainsKey(userName)))
					{
						Logger.Logger.Debug("Process MsSql user", userName);

						m_userRoles.Add(
							new DictionaryEntry(renamedUsers[userName], dataRow["GroupName"]));
						if (!dataBaseUsersList.Contains(userName))
							dataBaseUsersList.Add(userName);
					}
				}

				foreach (string dataBaseUserName in dataBaseUsersList)
				{
					sqlCommand.CommandText = "exec sp_dropuser @userName";
					sqlCommand.Parameters.Clear();
					sqlCommand.Parameters.AddWithValue("@userName", dataBaseUserName);

					// A failed drop is ignored so the remaining users are still dropped.
					try
					{
						sqlCommand.ExecuteNonQuery();
					}
					catch (Exception e)
					{
						Logger.Logger.IgnoreError(e);
					}
				}
			}
		}

		public void FixMSSQLUsersRights(DataBase dataBase)
		{
			if (dataBase == null)
				throw new ArgumentNullException("dataBase");

			using (SqlConnection connection = openMsSqlConnection(dataBase.db_name))
			{
				connection.ChangeDatabase(dataBase.db_name);

				SqlCommand sqlCommand = connection.CreateCommand();
				sqlCommand.CommandType = CommandType.StoredProcedure;
				sqlCommand.CommandText = "sp_addrolemember";
				sqlCommand.Parameters.Add("@rolename", SqlDbType.NVarChar, 128);
				sqlCommand.Parameters.Add("@membername", SqlDbType.NVarChar, 128);

				// The key is the new user name, passed as @membername, and the value is the role,
				// passed as @rolename. A failure for one pair does not stop the rest.
				foreach (DictionaryEntry roleUser in m_userRoles)
				{
					try
					{
						sqlCommand.Parameters[0].Value = roleUser.Value;
						sqlCommand.Parameters[1].Value = roleUser.Key;
						sqlCommand.ExecuteNonQuery();
					}
					catch (Exception e)
					{
						Logger.Logger.IgnoreError(e);
					}
				}
			}
			// Clearing makes a second call a no-op until PrepareForMSSQLUsersRestoring runs again.
			m_userRoles.Clear();
		}

		public void RestoreMsSqlUser(string dbName, DBUser dbUser)
		{
			string login = dbUser.login;

			try
			{
				using (SqlConnection connection = openMsSqlConnection(dbName))
				{
					connection.ChangeDatabase(dbName);

					try
					{
						// The login is created only if this instance has not handled it and the
						// server does not already have it.
						if ((!m_msSqlUsers.Contains(login)) && (!m_databaseRestoreHelper.IsMSSQLLoginExists(login)))
						{
							// sp_addlogin sets dbName as the default database. sp_adduser then
							// adds a user with the same name as the login, and the deny roles are
							// removed from that user.
							SqlCommand cmd = new SqlCommand(@"exec sp_addlogin @login, @password, @dbName", connection);
							cmd.Parameters.AddWithValue("@login", login ?? string.Empty);
							cmd.Parameters.AddWithValue("@password", dbUser.passwd ?? string.Empty);
							cmd.Parameters.AddWithValue("@dbName", dbName ?? string.Empty);
							cmd.ExecuteNonQuery();

							cmd.CommandText = @"exec sp_adduser @login, @login";
							cmd.ExecuteNonQuery();

							cmd.CommandText = @"exec sp_droprolemember 'db_denydatawriter', @login";
							cmd.ExecuteNonQuery();
							cmd.CommandText = @"exec sp_droprolemember 'db_denydatareader', @login";
							cmd.ExecuteNonQuery();
						}
					}
					catch (SqlException e)
					{
						Logger.Logger.IgnoreError(e);
					}

					// This runs on every call, even for an existing login. It links the database
					// user named after the login to the server login of the same name.
					SqlCommand changeUsersLoginCommand = new SqlCommand(@"sp_change_users_login 'Update_One', @login, @login", connection);
					changeUsersLoginCommand.Parameters.AddWithValue("@login", login ?? string.Empty);
					changeUsersLoginCommand.ExecuteNonQuery();
					m_msSqlUsers.Add(login);
				}
			}
			catch (Exception e)
			{
				if (login != null)
					FileLog.AddFormattedEntry("Can't add database user {0}", login);

				Msc.HandleException(e, false, true);
			}
		}

		public void RestoreMySqlUser(string dbName, DBUser dbUser)
		{
			string login = dbUser.login;

			try
			{
				using (MySqlConnection connection = openMySqlConnection())
				{
					MySqlCommand cmd = connection.CreateCommand();
					// The three parameters are bound once and reused by every command below.
					cmd.Parameters.AddWithValue("@login", login ?? string.Empty);
					cmd.Parameters.AddWithValue("@password", dbUser.passwd ?? string.Empty);
					cmd.Parameters.AddWithValue("@dbName", dbName ?? string.Empty);

					// The mysql.user row is inserted only the first time this instance sees the
					// login.
					if (!m_mySqlUsers.Contains(login))
					{
						cmd.CommandText = "SELECT VERSION()";
						string version = (string) cmd.ExecuteScalar();
						Logger.Logger.Debug("RestoreClientsDatabases.RestoreMySqlUser", version);
						// Example: "4.1.22-log" gives major 4 and minor 1, so the OLD_Password
						// branch is taken. "4.0.27" gives minor 0, so Password() is used. Any 5.x
						// also takes OLD_Password.
						string[] s = version.Split('.');
						int major = Int32.Parse(s[0]), minor = Int32.Parse(s[1]);

						if (major > 4 || (major == 4 && minor >= 1))
						{
							// The global row allows access from any host ('%') and sets every
							// listed global privilege to 'N'.
							cmd.CommandText = @"INSERT INTO mysql.user (Host, User, Password, " +
								@"Select_priv, Insert_priv, Update_priv, Delete_priv, Create_priv, Drop_priv, " +
								@"Reload_priv, Shutdown_priv, Process_priv, File_priv, Grant_priv, References_priv, Index_priv, Alter_priv, " +
								@"Lock_tables_priv) VALUES ('%', @login, OLD_Password(@password), 'N', 'N'," +
								@" 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N')";
						}
						else
						{
							cmd.CommandText = @"INSERT INTO mysql.user (Host, User, Password, " +
								@"Select_priv, Insert_priv, Update_priv, Delete_priv, Create_priv, Drop_priv, " +
								@"Reload_priv, Shutdown_priv, Process_priv, File_priv, Grant_priv, References_priv, Index_priv, Alter_priv, " +
								@"Lock_tables_priv) VALUES ('%', @login, Password(@password), 'N', 'N'," +
								@" 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N')";
						}

						cmd.ExecuteNonQuery();
					}

					// The per-database row is inserted on every call, one per database. It sets
					// each listed privilege to 'Y' except Grant_priv, which is 'N'.
					cmd.CommandText = @"INSERT INTO mysql.db (Host, Db, User, Select_priv, Insert_priv" +
						@", Update_priv, Delete_priv, Create_priv, Drop_priv, Grant_priv, References_priv" +
						@", Index_priv, Alter_priv, Lock_tables_priv) VALUES ('%', @dbName, @login" +
						@", 'Y', 'Y', 'Y', 'Y', 'Y', 'Y', 'N', 'Y', 'Y', 'Y', 'Y')";
					cmd.ExecuteNonQuery();
					// Direct edits to the grant tables take effect only after the privileges are
					// reloaded.
					cmd.CommandText = "FLUSH PRIVILEGES";
					cmd.ExecuteNonQuery();
				}
				// The login is recorded only after every statement above has succeeded.
				m_mySqlUsers.Add(login);
			}
			catch (Exception e)
			{
				if (login != null)
					FileLog.AddFormattedEntry("Can't add database user {0}", login);

				Msc.HandleException(e, false, true);
			}
		}
	}
}
