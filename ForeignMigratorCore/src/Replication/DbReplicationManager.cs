using System;
using System.IO;

namespace ForeignMigratorCore.Replication
{
	/// <summary>
	/// Класс ответственный за резервное копирование и восстановление баз данных для разных субд:
	/// Microsoft Sql server and Mysql.
	/// </summary>
	public class DbReplicationManager
	{
		/// <summary>
		/// Matched as a substring of the thrown message, so the text must stay identical to what
		/// mysqldump writes to stderr, with the database name formatted in.
		/// </summary>
		private const string m_mySqlDumpError1049 = "mysqldump.exe: Got error: 1049: Unknown database '{0}' when selecting the database";
		readonly string m_sourceHost;
		//MySQL & Ms SQL
		string m_dataBaseType = null;
		DbReplicator m_dbReplicator=null;
		//MySQL custom parameter
		System.Collections.Hashtable m_customParameters; 
		#region get & set
		/// <summary>
		/// These accessors read and write the shared ReplicatorParams, so a change here is seen by
		/// the replicator built from the same object.
		/// </summary>
		string hostName
		{
			get => m_replicatorParams.dbHostName;
			set => m_replicatorParams.dbHostName = value;
		}
		string dataBaseName
		{
			get => m_replicatorParams.dataBaseName;
			set => m_replicatorParams.dataBaseName = value;
		}
		string backupFileName
		{
			get => m_replicatorParams.backupFileName;
			set => m_replicatorParams.backupFileName = value;
		}
		string sourceHostAdminLogin
		{
			get => m_replicatorParams.sourceHostAdminLogin;
			set => m_replicatorParams.sourceHostAdminLogin = value;
		}
		string sourceHostAdminPassword
		{
			get => m_replicatorParams.sourceHostAdminPassword;
			set => m_replicatorParams.sourceHostAdminPassword = value;
		}
		string dbServerHostAdminLogin
		{
			get => m_replicatorParams.dbServerHostAdminLogin;
			set => m_replicatorParams.dbServerHostAdminLogin = value;
		}
		string dbServerHostAdminPassword
		{
			get => m_replicatorParams.dbServerHostAdminPassword;
			set => m_replicatorParams.dbServerHostAdminPassword = value;
		}
		#endregion get & set
		ReplicatorParams m_replicatorParams;
		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="rps">The replicator's params</param>
		public DbReplicationManager(ReplicatorParams rps)
		{
			m_replicatorParams=rps;
			m_dataBaseType=rps.dataBaseType;
			m_sourceHost=rps.sourceHost;
			m_customParameters = rps.customParameters;
			// Runs once at construction, so hostName is already rewritten before any backup or
			// restore builds a connection string or command line.
			mapHostName();
		}

		/// <summary>
		/// Backup a database
		/// </summary>
		/// <param name="archive">Archive after backup</param>
		/// <param name="connectToNetworkResource">should be connected to network resource</param>
		public void BackupDataBase(bool archive, bool connectToNetworkResource)
		{
			FileLog.AddLog("Try backup database "+m_replicatorParams.dataBaseName+" type:"+m_replicatorParams.dataBaseType);

			//если backup делается для mssql то все что связано с remoteHostDirectory е нужно или нет
			RemoteHostFile dbRemoteHostFile = null;
			RemoteHostDirectory dbRemoteHostDirectory = null;
			RemoteHostFile remoteHostFile = null;

			// Kept before getBackupDirs, which may repoint backupFileName at a temporary file on
			// the database host; the stored name is where the result must end up.
			var storeBackupFileName = this.backupFileName;
			try
			{
				if (m_dataBaseType == "mssql")
				{
					// Only MS SQL writes its backup on the database server itself; mysqldump
					// writes through the local result file, so it needs no remote directory.
					getBackupDirs(connectToNetworkResource, out dbRemoteHostFile, out dbRemoteHostDirectory, out remoteHostFile);
				}

                // The argument is forBackup, so this always builds the replicator for backup.
                Initialize(true);
                try
                {
                    m_dbReplicator.BackupDataBase(false);
                }
                catch (Exception e)
                {
                    // A backup file exists even though mysqldump failed, which happens when the
                    // database is unknown. Only that case, matched by the 1049 message, is logged
                    // as an empty database and the run goes on; any other MySQL error is rethrown.
                    if (File.Exists(this.backupFileName)) //создался пустой файл - создана база данных без данных
                    {
                        // For MS SQL the exception is rethrown even when a file exists.
                        if (m_dataBaseType == "mysql")
                        {
                            var m_mySqlDumpError1049_ = string.Format(m_mySqlDumpError1049, dataBaseName);
                            if (e.Message.IndexOf(m_mySqlDumpError1049_) != -1)
                            {
                                FileLog.AddRawLog(m_mySqlDumpError1049_);
                                Logger.Logger.Error(CoreLocalization.GetString("ERR_EMPTY_MYSQL_DB_CREATED", dataBaseName));
                                Logger.Logger.Admin(CoreLocalization.GetString("ERR_EMPTY_MYSQL_DB_CREATED", dataBaseName));
                            }
                            else throw;
                        }
                        else throw;
                    }
                    else
                    {
                        throw;
                    }
                }

                // Non-null only when getBackupDirs found the database on a remote machine.
                if (dbRemoteHostFile != null)
				{
					this.copyBackupFromRemoteMachine(storeBackupFileName, dbRemoteHostFile, dbRemoteHostDirectory, remoteHostFile, connectToNetworkResource);
				}

				this.archiveBackup(storeBackupFileName, archive);
			}
			catch (Exception e)
			{
                // Errors are logged and not rethrown, so callers cannot tell a failed backup from
                // a successful one.
                Msc.HandleException(e, false, true);
				Logger.Logger.Error(CoreLocalization.GetString("ERR_DB_BACKUP_ERROR", dataBaseName, m_dataBaseType));
			}
		}

		/// <summary>
		/// Restore a database
		/// </summary>
		public void RestoreDataBase()
		{
			try
			{
				Initialize(false);
				m_dbReplicator.RestoreDataBase();
			}
			catch (Exception e)
			{
                Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Initialize the replication managers.
		/// </summary>
		/// <param name="forBackup">Prepare for backup</param>
		public void Initialize(bool forBackup)
		{
			// A restore reads the name and type from the backup file name, so it must run before
			// the switch below picks the replicator.
			if (!forBackup)
			{
				createDataBaseObject();
			}

			try
			{
				switch (m_dataBaseType)
				{
					case "mysql":
                        string m_mySqlFolderPath;
					    // MySqlBinDir overrides where mysqldump.exe and mysql.exe are looked for;
					    // otherwise the ExternalUtilities folder under the work directory is used.
					    if (m_customParameters != null && m_customParameters.ContainsKey("MySqlBinDir"))
                        {
                            m_mySqlFolderPath = (string)m_customParameters["MySqlBinDir"];
                        }
                        else
                        {
                            m_mySqlFolderPath = Path.Combine(MigratorConfig.WorkDirectory, "ExternalUtilities");
                        }
						m_dbReplicator = new MySqlReplicator(m_replicatorParams, m_mySqlFolderPath);
						break;
					case"mssql":
						m_dbReplicator = new MsSqlReplicator(m_replicatorParams, "master");
						break;
					default:
						throw new Exception("Unsupported type of a database: "+m_dataBaseType);
				}
			}
			catch (Exception e)
			{
                Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Deinitialize replicators
		/// </summary>
		public void Deinitialize()
		{
		}

        /// <summary>
        /// Restores backupFileName to the caller's path first, because getBackupDirs may have left
        /// it pointing at the remote temporary file.
        /// </summary>
        private void archiveBackup(string storeBackupFileName, bool archive)
        {
            //связать имя файла с возможно скопированным с удаленной машины backup-ом
            this.backupFileName = storeBackupFileName;
            //if we need backup file archiving we archive this backup into a .tgz archive
            //and delete the raw backup
            if (archive)
            {
                // The archive is named after the database and type, for example "shop" and "mysql"
                // give shop_mysql.tgz in the backup's folder; the raw backup is deleted
                // afterwards.
                var arcFile = Path.Combine(Path.GetDirectoryName(this.backupFileName), this.dataBaseName + "_" + m_dataBaseType + ".tgz");
                var archiver = new TgzArchive();
                archiver.CreateTgzArchiveFromSingleFile(arcFile, this.backupFileName, false);
                File.Delete(this.backupFileName);
            }
        }

		private void copyBackupFromRemoteMachine(string storeBackupFileName, RemoteHostFile dbRemoteHostFile, RemoteHostDirectory dbRemoteHostDirectory, RemoteHostFile remoteHostFile, bool connectToNetworkResource)
		{
			// The names differ only when the backup was written to a temporary file on the
			// database host. It is then copied to the wanted path and removed from the remote
			// host.
			if (this.backupFileName != storeBackupFileName)//возможно это не локальная копия (из дб
			{
				dbRemoteHostFile.Copy(this.backupFileName, storeBackupFileName, true);
				dbRemoteHostFile.Delete(this.backupFileName);
			}

			// Drops the connection only in the cases where getBackupDirs opened one, with the same
			// condition.
			if (!dbRemoteHostDirectory.HostName.Equals(remoteHostFile.HostName) ||
				connectToNetworkResource)
				dbRemoteHostFile.CancelNetworkConnection();
		}

		private void getBackupDirs(bool connectToNetworkResource, out RemoteHostFile dbRemoteHostFile, out RemoteHostDirectory dbRemoteHostDirectory, out RemoteHostFile remoteHostFile)
        {
            dbRemoteHostDirectory = null;
            remoteHostFile = null;
            string machineName;
            string dnName;
            string delimeter;

            splitDataBaseServerName(hostName, out machineName, out dnName, out delimeter);
            dbRemoteHostFile = new RemoteHostFile(machineName, dbServerHostAdminLogin, dbServerHostAdminPassword);
            if (!dbRemoteHostFile.WorkInLocalMachine) //необходимо создать резервную копию БД на удаленном сервере
            {
                //получаем диск к которому есть доступ или создаем его
                //проверяем возможные варианты создания совпадающей папки
                string dbMachineDirectory = Path.GetPathRoot(this.backupFileName);

                dbRemoteHostDirectory = new RemoteHostDirectory(machineName, dbServerHostAdminLogin, dbServerHostAdminPassword);
                remoteHostFile = new RemoteHostFile(m_sourceHost, sourceHostAdminLogin, sourceHostAdminPassword);

                if(!dbRemoteHostDirectory.HostName.Equals(remoteHostFile.HostName) || connectToNetworkResource)
                    dbRemoteHostDirectory.ConnectToNetworkResource();

                // Falls back to the c:/ root when the drive of the wanted path does not exist on
                // the database host. For example, D:\bak\x.bak becomes c:/temp.bak if the host has
                // no D: drive.
                if (dbMachineDirectory == null || !dbRemoteHostDirectory.Exists(dbMachineDirectory))
					dbMachineDirectory = "c:/";
				this.backupFileName = Path.Combine(dbMachineDirectory, "temp.bak");
            }
            else
			{
				// On the local machine the backup is written directly to backupFileName, and a
				// null here tells the caller that no copy is needed.
				dbRemoteHostFile = null;
			}
		}

		/// <summary>
		/// Create db object
		/// </summary>
		void createDataBaseObject()
		{
			// Expects a name like "name.type.ext", for example shop.mysql.sql gives database shop
			// and type mysql. A name with no dot makes sA[1] throw.
			string[] sA = Path.GetFileName(this.backupFileName).Split(".".ToCharArray());			
			// An explicitly given database name is kept; only the type is always taken from the
			// file name.
			if (this.dataBaseName == null || this.dataBaseName == string.Empty)
				this.dataBaseName = sA[0];
			m_dataBaseType = sA[1];
			
		}

		/// <summary>
		/// Задача сводится к тому, чтобы бекап-утилита могла найти указанный 
		/// сервер баз данных. Достаточно ли преобразовать - если действительно 
		/// нужно - только имя машины?
		/// </summary>
		void mapHostName()
		{
			string machineName;
			string dataBaseServerName;
			string delimeter;
            // Nothing is remapped when the source host itself is the local machine.
            var remoteHostFile = new RemoteHostFile(m_sourceHost, sourceHostAdminLogin, sourceHostAdminPassword);
			if (remoteHostFile.WorkInLocalMachine)
				return;

			splitDataBaseServerName(hostName, out machineName, out dataBaseServerName, out delimeter);

			// The same object is reused to ask whether the database machine is local, by changing
			// its HostName.
			remoteHostFile.HostName = machineName;
			if (remoteHostFile.WorkInLocalMachine)
                this.hostName = (dataBaseServerName != null?
                    							m_sourceHost + delimeter + dataBaseServerName:
                    							m_sourceHost);
		}

		/// <summary>
		/// Определим имя машины и имя сервера базы данных
		/// </summary>
		/// <param name="composedName">Комбинированное имя машины и приложения</param>
		/// <param name="machineName">Имя машины</param>
		/// <param name="dataBaseServerName">Имя сервера</param>
		/// <param name="delimeter">Разделитель между двумя именами</param>
		void splitDataBaseServerName(string composedName, out string machineName, out string dataBaseServerName, out string delimeter)
		{
			// "/" is tried before "\\". Only the first two segments are used, so "a/b/c" gives
			// machine a and server b.
			string[] first =	composedName.Split("/".ToCharArray());
			string[] second =	composedName.Split("\\".ToCharArray());

			if (first.Length>1)
			{
				machineName = first[0];
				dataBaseServerName = first[1];
				delimeter = "/";
			}
			else if (second.Length>1)
			{
				machineName = second[0];
				dataBaseServerName = second[1];
				delimeter = "\\";
			}
			else
			{
				machineName = composedName;
				dataBaseServerName = null;
				delimeter = null;
			}
		}
	}
}
