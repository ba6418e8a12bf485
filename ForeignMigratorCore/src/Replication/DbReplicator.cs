/*
 * Abstract base for the MySQL and MS SQL replicators that DbReplicationManager.Initialize creates;
 * the manager then calls BackupDataBase or RestoreDataBase on the result. It holds the
 * ReplicatorParams given to the constructor, and its protected properties read and write straight
 * through to that object's fields. A value that one subclass method sets is therefore what the
 * other properties and later commands see.
 */
namespace ForeignMigratorCore.Replication
{
	/// <summary>
	/// Базовый класс резервного копирования и восстановления базы данных.
	/// </summary>
	internal abstract class DbReplicator
	{
        /// <summary>
        /// Subclasses also use this field directly, as MySqlReplicator's constructor does to
        /// shorten the login.
        /// </summary>
        protected ReplicatorParams m_replicatorParams;

		/// <summary>Backup  the database </summary>
		public abstract void BackupDataBase(bool connectToNetworkResource);

		/// <summary>Restore  the database </summary>
		public abstract void RestoreDataBase();

		/// <summary> Some database initializations </summary>
		/// <param name="forBackup">Will a database be backupped</param>
		public abstract void Initialize(bool forBackup);

		/// <summary> Some database deinitializations </summary>
		public abstract void Deinitialize();

        protected string HostName
        {
            get => m_replicatorParams.dbHostName;
            set => m_replicatorParams.dbHostName = value;
        }
        protected string ConnectionPort
        {
            get => m_replicatorParams.dbConnectionPort;
            set => m_replicatorParams.dbConnectionPort = value;
        }
        protected string DataBaseName
        {
            get => m_replicatorParams.dataBaseName;
            set => m_replicatorParams.dataBaseName = value;
        }
        protected string UserLogin
        {
            get => m_replicatorParams.dbUserLogin;
            set => m_replicatorParams.dbUserLogin = value;
        }
        protected string UserPassword
        {
            get => m_replicatorParams.dbUserPassword;
            set => m_replicatorParams.dbUserPassword = value;
        }
        protected string BackupFileName
        {
            get => m_replicatorParams.backupFileName;
            set => m_replicatorParams.backupFileName = value;
        }
        /// <summary>
        /// An unset restore name (null or empty) falls back to DataBaseName, so a restore targets
        /// the backed-up name unless another is given. Assigning null or empty brings the fallback
        /// back.
        /// </summary>
        protected string DataBaseNameForRestore
        {
            get 
            { 
                if (m_replicatorParams.dataBaseNameForRestore == null || m_replicatorParams.dataBaseNameForRestore == string.Empty) 
                    return DataBaseName;
                return m_replicatorParams.dataBaseNameForRestore; 
            }
            set => m_replicatorParams.dataBaseNameForRestore = value;
        }
        public DbReplicator(ReplicatorParams replicatorParams)
        {
            this.m_replicatorParams = replicatorParams;
        }
	}
}
