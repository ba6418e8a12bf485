using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace ForeignMigratorCore.Replication
{
	/// <summary>
	/// Класс ответственный за резервное копирование и восстановление баз данных для Microsoft Sql server.
	/// </summary>
	internal class MsSqlReplicator : DbReplicator
	{
		const string c_sqlServerStandardPort = "1433";
        private string m_connectionDataBaseName;
        private string m_msSQLDataPath;
		private SqlConnection m_sqlConnection;

		/// <summary>
		/// Конструктор.
		/// </summary>
		public MsSqlReplicator(ReplicatorParams replicatorParams, string connectionDataBaseName):base(replicatorParams)
		{
            m_connectionDataBaseName = connectionDataBaseName;
		}

		/// <summary>
		/// Создание резервной копии базы данных средствами Microsoft SQL Server
		/// </summary>
		public override void BackupDataBase(bool connectToNetworkResource)
		{
			try
			{
				//хороший вариант би если вторая машина является дочерней для первой - примонтировать директорию и пересохранить
				Initialize(true);
				var location = m_msSQLDataPath == null
					? BackupFileName
					: Path.Combine(m_msSQLDataPath, Path.GetFileName(BackupFileName));

				var backCommand =
					new SqlCommand("BACKUP DATABASE [" + escapeName(DataBaseName) + "] TO DISK='" + escapeLiteral(location) + "'", m_sqlConnection) { CommandTimeout = 36000 };
				backCommand.ExecuteNonQuery();

                if (location != BackupFileName)
                    FileUtils.MoveFile(location, BackupFileName);
			}
			catch (Exception e)
			{
				throw new Exception("Unable to create backup file for MS SQL database "+DataBaseName+": "+e.Message, e);
			}
			finally
			{
				// Always closes the connection, even when Initialize failed half-way.
				Deinitialize();
			}
		}

		/// <summary>
		/// Восстановление базы данных средствами Microsoft SQL Server.
		/// </summary>
		public override void RestoreDataBase()
		{
			try
			{
                //если бекапа нет, то и не стоит создавать пустую БД, 
                //не нужно это даже на тестовой площадке
                if (!File.Exists(BackupFileName))
                {
                    Logger.Logger.RegisterError(
                        new InvalidOperationException(
                            CoreLocalization.GetString("ERR_DATABASE_CONTENT_SKIPPED", DataBaseNameForRestore)));

                    string text = CoreLocalization.GetString("ERR_BACKUP_FILE_NOT_FOUND", BackupFileName,
                        DataBaseNameForRestore, "Microsoft SQL");
                    Logger.Logger.Admin(text);
                    Logger.Logger.Error("MsSqlReplicator.RestoreDataBase ", text);
                    return;

                }
                
                Initialize(false);

				string restoreDataString = null;

			    var c = m_sqlConnection.CreateCommand();
                c.CommandType = CommandType.Text;
                c.CommandText = "RESTORE FILELISTONLY FROM DISK='" + escapeLiteral(BackupFileName) + "'";
                using (var rdr = c.ExecuteReader())
                {
			        var nameOrdinal = rdr.GetOrdinal("LogicalName");
                    var physicalNameOrdinal = rdr.GetOrdinal("PhysicalName");

                    while (rdr.Read())
                    {
                        // Builds one MOVE per file listed in the backup, naming each after its
                        // logical name with its old extension, inside this server's data folder.
                        // For example, logical name Shop_log and physical name X:\old\shop_log.ldf
                        // give <data>\Shop_log.ldf.
                        // Without a known data folder the file stays in its old folder.
                        if (restoreDataString != null) restoreDataString += ", ";
                        var logicalName = rdr.GetString(nameOrdinal);
                        var physicalName = rdr.GetString(physicalNameOrdinal);
                        var newPhysicalName = Path.Combine(m_msSQLDataPath ?? Path.GetDirectoryName(physicalName), logicalName + Path.GetExtension(physicalName));
                        restoreDataString = restoreDataString +
                                            "MOVE '" + escapeLiteral(logicalName) + "' TO '" + escapeLiteral(newPhysicalName) + "'";
                    }
                }
			    // If the backup lists no files, restoreDataString stays null and the command ends
			    // in a bare "WITH".
			    c.CommandText = "RESTORE DATABASE [" + escapeName(DataBaseNameForRestore) + "] FROM DISK='" + escapeLiteral(BackupFileName) + "' WITH " +
			                           restoreDataString;

                Logger.Logger.Debug("MsSqlReplicator::RestoreDataBase", c.CommandText);
			    c.CommandTimeout = 36000;
			    c.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				throw new Exception("Can't restore MS SQL database "+DataBaseNameForRestore+": "+e.Message, e);
			}
			finally
			{
				Deinitialize();
			}
		}

		/// <summary>
		/// Инициализация параметров файлов-источников/получателей данных
		/// </summary>
		/// <param name="forBackup">True- базы данных будет создаваться резервная копия</param>
		public override void Initialize(bool forBackup)
		{
			string connectionString;
			try
			{
				var connectionStringHostName = HostName;

				// A port is added only when it is set and is neither 0 nor 1433, using the form
				// "tcp:host, port".
				if (!String.IsNullOrEmpty(ConnectionPort) && ConnectionPort != "0" && ConnectionPort != c_sqlServerStandardPort)
				{
					connectionStringHostName = "tcp:" + HostName + ", " + ConnectionPort;
				}
                try
                {
                    // SQL login is tried first; any failure, not only a login failure, falls back
                    // to Windows authentication.
                    connectionString = "SERVER=" + connectionStringHostName + ";database=" + m_connectionDataBaseName + ";UID=" + UserLogin +
                                       ";PWD=" +
                                       UserPassword + ";";
                    m_sqlConnection = new SqlConnection(connectionString);
                    m_sqlConnection.Open();
                }
                catch 
                {
                    connectionString = "SERVER="+connectionStringHostName+";database="+m_connectionDataBaseName+";Integrated Security=SSPI;";
                    m_sqlConnection = new SqlConnection(connectionString);
                    m_sqlConnection.Open();
                }
			}
			catch (Exception e)
			{
				throw new Exception("Unable to connect MS SQL database "+m_connectionDataBaseName+": "+e.Message, e);
			}

			// GetDataLocations uses this instance name to find the data folder that backup and
			// restore use.
			var msSQLInstanceName = MSSQLServerHelper.GetInstanceName(m_sqlConnection);

			string msSQLLogPath = null;
			MSSQLServerHelper.GetDataLocations(msSQLInstanceName, ref m_msSQLDataPath, ref msSQLLogPath);
		}

		/// <summary>
		/// Закрывает соединение с сервером баз данных.
		/// </summary>
		public override void Deinitialize()
		{
			if (m_sqlConnection!=null)
			{
				m_sqlConnection.Dispose();
				m_sqlConnection = null;
			}
		}

		private static string escapeName(string name)
		{
			return name == null ? null : name.Replace("]", "]]");
		}

		private static string escapeLiteral(string text)
		{
			return text == null ? null : text.Replace("'", "''");
		}
	}
}
