/*
 * Base of the per-engine backup and restore classes. It keeps the ReplicatorParams it is given and
 * exposes its fields through protected properties that read and write that same object. A subclass
 * change, such as shortening the login, is therefore seen by every holder of the object.
 * Subclasses supply Backup, Restore, Initialize and Deinitialize.
 */
namespace ForeignMigratorCore.Replication
{
    #region DbReplicator
    /// <summary>
    /// Base class for database backup and restore operations
    /// </summary>
    internal abstract class DbReplicator
    {
        public DbReplicator(ReplicatorParams replicatorParams)
        {
            m_replicatorParams = replicatorParams;
        }        


        public abstract void BackupDataBase(bool connectToNetworkResource);

        public abstract void RestoreDataBase();

        public abstract void Initialize(bool forBackup);

        public abstract void Deinitialize();


        #region protected stuff
        /// <summary>
        /// This object is shared with DbReplicationManager, which may have rewritten the host name
        /// and backup path before the subclass reads them.
        /// </summary>
        protected ReplicatorParams m_replicatorParams;
        protected string HostName
        {
            get
            {
                return m_replicatorParams.dbHostName;
            }
            set
            {
                m_replicatorParams.dbHostName = value;
            }
        }
        protected string ConnectionPort
        {
            get
            {
                return m_replicatorParams.dbConnectionPort;
            }
            set
            {
                m_replicatorParams.dbConnectionPort = value;
            }
        }

        protected string DataBaseName
        {
            get
            {
                return m_replicatorParams.dataBaseName;
            }
            set
            {
                m_replicatorParams.dataBaseName = value;
            }
        }

        protected string UserLogin
        {
            get
            {
                return m_replicatorParams.dbUserLogin;
            }
            set
            {
                m_replicatorParams.dbUserLogin = value;
            }
        }
        protected string UserPassword
        {
            get
            {
                return m_replicatorParams.dbUserPassword;
            }
            set
            {
                m_replicatorParams.dbUserPassword = value;
            }
        }

        protected string BackupFileName
        {
            get
            {
                return m_replicatorParams.backupFileName;
            }
            set
            {
                m_replicatorParams.backupFileName = value;
            }
        }

        /// <summary>
        /// An empty or null restore name falls back to the source name: with dataBaseName "shop",
        /// "" gives "shop" and "shop_copy" gives "shop_copy". The setter stores the raw value, so
        /// setting an empty string keeps the fallback.
        /// </summary>
        protected string DataBaseNameForRestore
        {
            get
            {
                if (m_replicatorParams.dataBaseNameForRestore==null || m_replicatorParams.dataBaseNameForRestore==string.Empty) 
                    return m_replicatorParams.dataBaseName;
                else
                    return m_replicatorParams.dataBaseNameForRestore;
            }
            set
            {
                m_replicatorParams.dataBaseNameForRestore = value;
            }
        }
        #endregion
    }
    #endregion
}
