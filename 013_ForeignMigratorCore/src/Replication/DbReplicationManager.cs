/*
 * Backs up and restores a whole database by picking a MySqlReplicator or MsSqlReplicator from the
 * database type and handing it the same ReplicatorParams object. The private properties read and
 * write straight through to that object, so a redirected backupFileName, a rewritten dbHostName or
 * a dataBaseName taken from the backup file name are all seen by the replicator. For an MS SQL
 * server on another machine, getBackupDirs points the backup at "temp.bak" on that machine. After
 * the replicator runs, copyBackupFromRemoteMachine moves the file to the requested path, and
 * archiveBackup restores the original name and can pack the file into a .tgz. Failures in backup
 * and restore go to Msc.HandleException.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using System.IO;

using ForeignMigratorCore.Logger;

using Microsoft.Win32;



namespace ForeignMigratorCore.Replication
{
    /// <summary>
    /// This class provides functions to transfer complete databases from source
    /// host to target host.
    /// </summary>
    public class DbReplicationManager 
    {
        public DbReplicationManager(ReplicatorParams rps)
        {
            // The params object is stored first because the credential properties read by
            // mapHostName go through it.
            m_replicatorParams = rps;
            
            // For a restore, this type is later overwritten from the backup file's extension in
            // createDataBaseObject.
            m_dataBaseType = rps.dataBaseType;
            m_sourceHost   = rps.sourceHost;
            m_customParameters = rps.customParameters;

            // Runs after m_sourceHost is set, since the mapping compares the database host against
            // the source host.
            mapHostName();
        }

        /// <summary>
        /// Like the properties below, this forwards to the shared ReplicatorParams, so a set here
        /// changes what the replicator later reads.
        /// </summary>
        private string hostName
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
        private string dataBaseName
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

        private string backupFileName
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

        private string sourceHostAdminLogin    
        {
            get
            {
                return m_replicatorParams.sourceHostAdminLogin;
            }
            set
            {
                m_replicatorParams.sourceHostAdminLogin = value;
            }
        }
        private string sourceHostAdminPassword 
        {
            get
            {
                return m_replicatorParams.sourceHostAdminPassword;
            }
            set
            {
                m_replicatorParams.sourceHostAdminPassword = value;
            }
        }
        private string dbServerHostAdminLogin  
        {
            get
            {
                return m_replicatorParams.dbServerHostAdminLogin;
            }
            set
            {
                m_replicatorParams.dbServerHostAdminLogin = value;
            }
        }
        private string dbServerHostAdminPassword
        {
            get
            {
                return m_replicatorParams.dbServerHostAdminPassword;
            }
            set
            {
                m_replicatorParams.dbServerHostAdminPassword = value;
            }
        }
        
        
            
        /// <summary>
        /// The replicator itself is always called with false; connectToNetworkResource only affects
        /// the share connection opened in getBackupDirs and closed in copyBackupFromRemoteMachine.
        /// </summary>
        public void BackupDataBase(bool archive,bool connectToNetworkResource)
        {
            FileLog.AddLog("Try backup database "+m_replicatorParams.dataBaseName+" type:"+m_replicatorParams.dataBaseType);
            RemoteHostFile      dbRemoteHostFile       = null;
            RemoteHostDirectory dbRemoteHostDirectory  = null;
            RemoteHostFile      remoteHostFile         = null;
            // Keeps the requested path, because getBackupDirs may replace backupFileName with a
            // temporary file on the database machine.
            string             storeBackupFileName    = backupFileName;

            try
            {
                // Only MS SQL needs the redirect: its BACKUP statement writes on the server's
                // machine, while mysqldump writes the result file from this process.
                if (m_dataBaseType=="mssql")
                {
                    getBackupDirs(connectToNetworkResource,
                                  out dbRemoteHostFile, 
                                  out dbRemoteHostDirectory, 
                                  out remoteHostFile);
                }

                // With forBackup true, createDataBaseObject is skipped, so the type from the
                // params is kept.
                Initialize(true);

                try
                {
                    m_dbReplicator.BackupDataBase(false);
                }
                catch (Exception exc)
                {
                    // The failure is tolerated only when the file exists, the type is mysql and
                    // the wrapped message contains the 1049 "Unknown database" text for this
                    // database name. The error is then logged and the backup goes on to the copy
                    // and archive steps; every other case is rethrown to the outer handler.
                    if (File.Exists(backupFileName)) // MySQL only case
                    {
                        if (m_dataBaseType=="mysql")
                        {
                            string errorStr = string.Format(m_mySqlDumpError1049,dataBaseName);
                            if (exc.Message.IndexOf(errorStr)!=-1)
                            {
                                FileLog.AddRawLog(errorStr);
                                Logger.Logger.Error(CoreLocalization.GetString("ERR_EMPTY_MYSQL_DB_CREATED",dataBaseName));
                                Logger.Logger.Admin(CoreLocalization.GetString("ERR_EMPTY_MYSQL_DB_CREATED", dataBaseName));
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

                // This is non-null only for MS SQL when getBackupDirs found the server on a
                // machine other than this one.
                if (dbRemoteHostFile != null)
                {
                    copyBackupFromRemoteMachine(storeBackupFileName,
                                                dbRemoteHostFile,
                                                dbRemoteHostDirectory,
                                                remoteHostFile,
                                                connectToNetworkResource);
                }

                // This is called even when archive is false, because it also puts backupFileName
                // back to the requested path.
                archiveBackup(storeBackupFileName,archive);
            }
            catch (Exception e)
            {
                // The exception is not rethrown; after the handler returns, a localized backup
                // error naming the database and type is logged.
                Msc.HandleException(e, false, true);
                Logger.Logger.Error(CoreLocalization.GetString("ERR_DB_BACKUP_ERROR", dataBaseName, m_dataBaseType));
            }
         }

        /// <summary>
        /// Example: backupFileName "D:/bk/x.bak", database "shop", type "mssql" gives
        /// "D:/bk/shop_mssql.tgz". The plain backup file is deleted once it is archived.
        /// </summary>
        private void archiveBackup(string storeBackupFileName, bool archive)
        {
            backupFileName = storeBackupFileName;

            if (archive)
            {
                string archiveFileName = Path.Combine(Path.GetDirectoryName(backupFileName), dataBaseName + "_" + m_dataBaseType + ".tgz");
                TgzArchive tgzArchive = new TgzArchive();
                tgzArchive.CreateTgzArchiveFromSingleFile(archiveFileName, backupFileName, false);
                File.Delete(backupFileName);
            }
        }

        /// <summary>
        /// The temp file written on the database machine is copied to the requested path and then
        /// deleted there. The network connection is cancelled under the same condition that
        /// getBackupDirs used to open it.
        /// </summary>
        private void copyBackupFromRemoteMachine(string storeBackupFileName,
                                                 RemoteHostFile      dbRemoteHostFile,
                                                 RemoteHostDirectory dbRemoteHostDirectory,
                                                 RemoteHostFile      remoteHostFile,
                                                 bool  connectToNetworkResource)
        {
            // If backup file was copyed to temp file , 
            // We need to copy file from db host machine to target(source) host

            if ( backupFileName != storeBackupFileName )
            {
               dbRemoteHostFile.Copy(backupFileName, storeBackupFileName, true);
               dbRemoteHostFile.Delete(backupFileName);
            }                

            if ( ! dbRemoteHostDirectory.HostName.Equals(remoteHostFile.HostName)||
                   connectToNetworkResource
                  )
            {
                dbRemoteHostFile.CancelNetworkConnection();
            }
        }

        /// <summary>
        /// The database machine comes from the part of hostName before '/' or '\'. When that
        /// machine is this one, dbRemoteHostFile is returned null and nothing is redirected.
        /// Otherwise backupFileName becomes temp.bak at a root that exists on the database machine.
        /// </summary>
        private void getBackupDirs(bool connectToNetworkResource,
                                    out RemoteHostFile dbRemoteHostFile,
                                    out RemoteHostDirectory dbRemoteHostDirectory,
                                    out RemoteHostFile remoteHostFile)
        {
            dbRemoteHostDirectory = null;
            remoteHostFile = null;

            string machineName;
            string dataBaseServerName;
            string delimeter;
             
            splitDataBaseServerName(hostName,
                                    out machineName,
                                    out dataBaseServerName,
                                    out delimeter);

            

            // This uses the database server host's admin credentials, because the copy and delete
            // later run against that machine.
            dbRemoteHostFile = new RemoteHostFile(machineName,
                                                  dbServerHostAdminLogin,
                                                  dbServerHostAdminPassword);


            // If SQL server work not in local machine


            if (!dbRemoteHostFile.WorkInLocalMachine)
            {

                // check root directory of backup file if null - use temp directory on remote machine

                string rootPath = Path.GetPathRoot(backupFileName);

                dbRemoteHostDirectory = new RemoteHostDirectory(
                                                    machineName,
                                                    dbServerHostAdminLogin,
                                                    dbServerHostAdminPassword);

                    remoteHostFile = new RemoteHostFile(
                                                    m_sourceHost,
                                                    sourceHostAdminLogin,
                                                    sourceHostAdminPassword);

                    // A network resource is opened when the database machine differs from the
                    // source host or when the caller asks for it.
                    if (! dbRemoteHostDirectory.HostName.Equals(remoteHostFile.HostName) ||
                          connectToNetworkResource
                          )
                    {
                        dbRemoteHostDirectory.ConnectToNetworkResource();
                    }

                    // If the backup path has no root, or that root is missing on the database
                    // machine, the backup falls back to "c:/".
                    if (rootPath==null || (! dbRemoteHostDirectory.Exists(rootPath) ) )
                    {
                        rootPath = "c:/";
                    }

                 // Example: "E:\backups\crm.bak" with E:\ present on the server gives
                 // "E:\temp.bak"; without E:\ it gives "c:/temp.bak".
                 backupFileName  = Path.Combine(rootPath,"temp.bak");
           
            }
            else // Database server work locally on source machine
            {
                dbRemoteHostFile = null;
            }
        }

        /// <summary>
        /// Initialize(false) first fills the database name and type from the backup file name, so
        /// for a restore that file name decides which replicator is used.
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
        /// Initialize 
        /// </summary>
        /// <param name="forBackup">true if backup and false if restore</param>
        public void Initialize(bool forBackup)
        {
            // Only a restore derives the name and type from the backup file; a backup relies on
            // the values from the constructor.
            if ( ! forBackup )
            {
                createDataBaseObject();
            }

            try
            {
                switch (m_dataBaseType)
                {
                    case "mysql":
                        {
                            string path="";
                            // The MySQL tools folder is the "MySqlBinDir" custom parameter when
                            // present, otherwise WorkDirectory/ExternalUtilities.
                            if (m_customParameters!=null)
                            {
                                if (m_customParameters.ContainsKey("MySqlBinDir"))
                                {
                                    path = (string)m_customParameters["MySqlBinDir"];        
                                }
                                else
                                {
                                    path = Path.Combine(MigratorConfig.WorkDirectory, "ExternalUtilities");
                                }
                            }
                            else
                            {
                                path = Path.Combine(MigratorConfig.WorkDirectory, "ExternalUtilities");
                            }

                            m_dbReplicator = new MySqlReplicator(m_replicatorParams,path);

                            break;
                        }
                    case "mssql":
                        {
                            // The connection goes through the "master" database rather than the
                            // one being backed up or restored.
                            m_dbReplicator = new MsSqlReplicator(m_replicatorParams,"master");
                            break;
                        }
                    default:
                        {
                            // An unsupported type goes to the same handler as any other failure in
                            // this method.
                            throw new Exception("Unsupported type of a database: " + m_dataBaseType);
                        }
                }
            }
            catch (Exception e)
            {
                Msc.HandleException(e, true, true);
            }
        }

        public void Deinitialize()
        {
        }

        #region private stuff

        /// <summary>
        /// {0} is filled with the database name and searched for inside the failure message from
        /// mysqldump.
        /// </summary>
        const string m_mySqlDumpError1049 = "mysqldump.exe: Got error: 1049: Unknown database '{0}' when selecting the database";
        readonly string m_sourceHost;
        string m_dataBaseType;
        /// <summary>
        /// Replaced by each Initialize call; BackupDataBase and RestoreDataBase use the instance
        /// just created.
        /// </summary>
        DbReplicator m_dbReplicator;
        ReplicatorParams m_replicatorParams;
        System.Collections.Hashtable m_customParameters;

        /// <summary>
        /// The backup file name must contain at least one dot, or reading the second token throws.
        /// Example: "crm.mssql.bak" gives type "mssql" and, when no database name was given, name
        /// "crm".
        /// </summary>
        void createDataBaseObject()
        {
            string[] fileNameTokens = Path.GetFileName(backupFileName).Split(".".ToCharArray());

            if (dataBaseName == null || dataBaseName == string.Empty)
            {
                dataBaseName = fileNameTokens[0];
            }

            m_dataBaseType = fileNameTokens[1];

        }

        /// <summary>
        /// If the source host is the machine running this program, dbHostName is left as is.
        /// Otherwise the database machine name is checked the same way. If that check also reports
        /// the local machine, the name is rewritten relative to the source host while the instance
        /// part is kept. Example: with source host "srcbox", "localhost\SQLEXPRESS" becomes
        /// "srcbox\SQLEXPRESS".
        /// </summary>
        void mapHostName()
        {
            string machineName;
            string dataBaseServerName;
            string delimeter;

            RemoteHostFile ifsr = new RemoteHostFile(
                                                            m_sourceHost,
                                                            sourceHostAdminLogin,
                                                            sourceHostAdminPassword);
                      
            if (ifsr.WorkInLocalMachine)
            {
                return; // No mapping required as source host is the same machine as this program is running on
            }
                        
            splitDataBaseServerName(hostName,
                                    out machineName,
                                    out dataBaseServerName,
                                    out delimeter);
     
            ifsr.HostName = machineName;

            // If db server in local machine on source databse host

            if (ifsr.WorkInLocalMachine)
            {
                if (dataBaseServerName != null)
                {
                    hostName = m_sourceHost + delimeter + dataBaseServerName;
                }
                else
                {
                    hostName = m_sourceHost;
                }
            }
        }

        /// <summary>
        /// '/' is tried before '\', and only the first two segments are used. Examples: "db01/INST"
        /// gives ("db01", "INST", "/"), "db01\INST" gives ("db01", "INST", "\"), and "db01" gives
        /// ("db01", null, null).
        /// </summary>
        void splitDataBaseServerName(string composedName , 
                                     out string machineName,
                                     out string dataBaseServerName,
                                     out string delimeter)
        {
            char[] sep1 = new char[1];
            sep1[0]='/';
            
            char[] sep2 = new char[1];
            sep2[0]='\\';

            string[] slashSplit = composedName.Split(sep1);
            string[] backSplit = composedName.Split(sep2);

            if (slashSplit.Length > 1)
            {
                machineName = slashSplit[0];
                dataBaseServerName = slashSplit[1];
                delimeter = "/";
                return;
            }

            if (backSplit.Length > 1)
            {
                machineName = backSplit[0];
                dataBaseServerName = backSplit[1];
                delimeter = "\\";
                return;
            }
            
            machineName = composedName;
            dataBaseServerName = null;
            delimeter = null;           
        }
        #endregion
    }
}
