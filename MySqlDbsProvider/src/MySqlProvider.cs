using System;
using System.Collections;
using System.IO;
using ForeignMigratorCore;
using ForeignMigratorCore.Replication;
using DbMigrMng;
using MySql.Data.MySqlClient;
using Translator = DbMigrMng.Translator;

namespace MySqlDbsProvider
{
	/// <summary>
	/// MySQL provider: the connection, version and lists go through MySql.Data; the database
	/// content is dumped and loaded by mysqldump and mysql through the core's DbReplicationManager.
	/// </summary>
	public class MySqlProvider : DbProvider
	{
		private const string m_sqlSelectDatabaseUsers = "SELECT DISTINCT u.User, u.Password FROM mysql.db d JOIN mysql.user u ON u.User = d.User AND u.Host = d.Host WHERE d.Db = @db";
		private const string m_sqlSelectGlobalSelect = "SELECT COUNT(*) FROM information_schema.USER_PRIVILEGES WHERE PRIVILEGE_TYPE = 'SELECT'";
		private const string m_sqlSelectDatabase = "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @db";
		private const string m_sqlSelectUser = "SELECT COUNT(*) FROM mysql.user WHERE User = @user";

		private static readonly string[] m_systemDatabases = new string[] { "information_schema", "mysql", "performance_schema", "sys" };

		private MySqlConnection m_connection = null;

		public override bool Connected
		{
			get { return m_connection != null && m_connection.State == System.Data.ConnectionState.Open; }
		}

		public override DataBaseType DBType
		{
			get { return DataBaseType.MySQL; }
		}

		public override string Version
		{
			get
			{
				checkConnected(true);
				return m_connection.ServerVersion;
			}
		}

		/// <summary>
		/// The folder of mysqldump and mysql: the core's default (ExternalUtilities) on Windows,
		/// /usr/bin elsewhere.
		/// </summary>
		private static string MySqlBinDir
		{
			get
			{
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
					return DbMigratorConfig.DbMigratorExternalUtilsDirectory;
				return "/usr/bin";
			}
		}

		private ushort port
		{
			get { return ConnectionParams.Port > 0 ? ConnectionParams.Port : (ushort)3306; }
		}

		protected override void doConnect()
		{
			MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
			builder.Server = ConnectionParams.DatabaseServer;
			builder.Port = port;
			builder.UserID = ConnectionParams.AdminLogin;
			builder.Password = ConnectionParams.AdminPassword;
			MySqlConnection connection = new MySqlConnection(builder.ConnectionString);
			connection.Open();
			m_connection = connection;
		}

		protected override void doDisconnect()
		{
			m_connection.Close();
			m_connection = null;
		}

		protected override string[] doGetDatabases()
		{
			ArrayList databases = new ArrayList();
			using (MySqlCommand command = new MySqlCommand("SHOW DATABASES", m_connection))
			using (MySqlDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					string name = reader.GetString(0);
					if (Array.IndexOf(m_systemDatabases, name.ToLower()) < 0)
						databases.Add(name);
				}
			}
			return (string[])databases.ToArray(typeof(string));
		}

		/// <summary>
		/// Dumps the database to &lt;name&gt;.mysql.sql (the name and type DbReplicationManager reads
		/// back on restore), archives it into the dump and registers the users that have rights
		/// on it, with their password hashes.
		/// </summary>
		protected override void doBackupDatabase(CDumper Dumper)
		{
			string file = Path.Combine(Dumper.GetDatabaseDumpDir(), DatabaseName + ".mysql.sql");
			createReplicationManager(DatabaseName, null, file).BackupDataBase(false, false);
			if (!File.Exists(file))
				throw new DbProviderDatabaseNotFoundException(Translator.Format("ERR_FILE_BACKUP", file, DatabaseName));
			Dumper.AddFile(file);
			File.Delete(file);

			if (!DbMigratorConfig.MigrateMySQLLogins)
				return;
			Hashtable registered = new Hashtable();
			using (MySqlCommand command = new MySqlCommand(m_sqlSelectDatabaseUsers, m_connection))
			{
				command.Parameters.AddWithValue("@db", DatabaseName);
				using (MySqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						string user = reader.GetString(0);
						if (user == String.Empty || registered.ContainsKey(user))
							continue;
						registered[user] = user;
						Dumper.RegisterDatabaseUser(user, reader.IsDBNull(1) ? null : reader.GetString(1));
					}
				}
			}
		}

		/// <summary>
		/// Unpacks the dump files, loads them under the restore name and gives the users (the
		/// ones passed in, else the dump's) all rights on the database. A password in MySQL hash
		/// form is set as the hash.
		/// </summary>
		protected override void doRestoreDatabase(CDumper Dumper, DbUsers users)
		{
			string dir = Dumper.GetDatabaseRestoreDir();
			foreach (string file in Dumper.GetDatabaseFiles())
			{
				Dumper.RestoreFile(file, dir);
			}
			string sqlFile = Path.Combine(dir, Dumper.DatabaseName + ".mysql.sql");
			if (!File.Exists(sqlFile))
				throw new FileNotFoundException(Translator.Format("ERR_FILE_RESTORE", sqlFile, Dumper.DatabaseName), sqlFile);
			createReplicationManager(Dumper.DatabaseName, Dumper.RestoreDatabaseName, sqlFile).RestoreDataBase();

			if (users == null)
				users = Dumper.GetDatabaseUsers();
			for (int i = 0; i < users.Count; i++)
			{
				DbUser user = users[i];
				logDbUser(user, Dumper.RestoreDatabaseName);
				if (scalar(m_sqlSelectUser, "@user", user.UserName) == 0)
				{
					bool hash = user.Password.Length == 41 && user.Password.StartsWith("*");
					execute("CREATE USER @user IDENTIFIED BY " + (hash ? "PASSWORD " : "") + "@pwd", user.UserName, user.Password);
					DbLogger.Info(Translator.Format("NEW_DBUSER_CREATED", user.UserName, Dumper.RestoreDatabaseName));
				}
				else
				{
					DbLogger.Warning(Translator.Format("WRN_DBUSER_MAPPED", user.UserName, Dumper.RestoreDatabaseName));
				}
				execute("GRANT ALL PRIVILEGES ON " + quoteName(Dumper.RestoreDatabaseName) + ".* TO @user", user.UserName, null);
			}
		}

		/// <summary>
		/// Dumps a database of that name that already exists on the server into backupDir before
		/// the restore overwrites it.
		/// </summary>
		protected override void doBackupExistingDatabase(string backupDir)
		{
			if (scalar(m_sqlSelectDatabase, "@db", DatabaseName) == 0)
				return;
			Directory.CreateDirectory(backupDir);
			logBackupExistingDb(backupDir);
			createReplicationManager(DatabaseName, null, Path.Combine(backupDir, DatabaseName + ".mysql.sql")).BackupDataBase(false, false);
		}

		/// <summary>
		/// A dump loads into a server of the same or a later major.minor version.
		/// </summary>
		protected override bool doCanRestoreToVersion(string version)
		{
			return majorMinor(version) >= majorMinor(Version);
		}

		/// <summary>
		/// Backup and restore read every database and the user tables: a login without the global
		/// SELECT privilege cannot do it, and an administrator login is asked for.
		/// </summary>
		protected override void doCheckAdditionalInfo()
		{
			using (MySqlCommand command = new MySqlCommand(m_sqlSelectGlobalSelect, m_connection))
			{
				if (Convert.ToInt32(command.ExecuteScalar()) == 0)
					throw new DbProviderDatabaseAdditionalInfoRequiredException(Translator.Format("ERR_MYSQL_ADMIN_LOGIN_REQUIRED", ConnectionParams.AdminLogin, DisplayName));
			}
		}

		private DbReplicationManager createReplicationManager(string database, string restoreDatabase, string file)
		{
			ReplicatorParams replicatorParams = new ReplicatorParams();
			replicatorParams.dataBaseName = database;
			replicatorParams.dataBaseNameForRestore = restoreDatabase;
			replicatorParams.dataBaseType = "mysql";
			replicatorParams.dbHostName = ConnectionParams.DatabaseServer;
			replicatorParams.dbConnectionPort = port.ToString();
			replicatorParams.dbUserLogin = ConnectionParams.AdminLogin;
			replicatorParams.dbUserPassword = ConnectionParams.AdminPassword;
			replicatorParams.backupFileName = file;
			replicatorParams.customParameters = new Hashtable();
			replicatorParams.customParameters["MySqlBinDir"] = MySqlBinDir;
			return new DbReplicationManager(replicatorParams);
		}

		private int scalar(string sql, string name, string value)
		{
			using (MySqlCommand command = new MySqlCommand(sql, m_connection))
			{
				command.Parameters.AddWithValue(name, value);
				return Convert.ToInt32(command.ExecuteScalar());
			}
		}

		private void execute(string sql, string user, string password)
		{
			using (MySqlCommand command = new MySqlCommand(sql, m_connection))
			{
				command.Parameters.AddWithValue("@user", user);
				if (password != null)
					command.Parameters.AddWithValue("@pwd", password);
				command.ExecuteNonQuery();
			}
		}

		private static string quoteName(string name)
		{
			return "`" + name.Replace("`", "``") + "`";
		}

		private static System.Version majorMinor(string version)
		{
			string[] parts = version.Split('.', '-');
			return new System.Version(int.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 0);
		}
	}
}
