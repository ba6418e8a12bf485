/*
 * Backs up and restores SQL Server databases by running BACKUP DATABASE and RESTORE statements
 * over a SqlConnection to the connection database given to the constructor. Each public operation
 * opens its own connection through Initialize and closes it in finally through Deinitialize. A
 * restore first reads the backup's file list, then moves every file into the data directory from
 * this machine's registry with RESTORE ... WITH MOVE.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;

using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore.Replication
{
    #region MsSqlReplicator

	/// <summary>
	/// MS SQL server backup and restore class
	/// </summary>
	internal class MsSqlReplicator : DbReplicator
	{
		public MsSqlReplicator(ReplicatorParams replicatorParams, string connectionDataBaseName): base(replicatorParams)
        {
            m_connectionDataBaseName = connectionDataBaseName;
        }


        public override void BackupDataBase(bool connectToNetworkResource)
        {
            try
            {
                Initialize(true);
                // The name is escaped for the bracketed identifier and the path for the quoted
                // literal. The server interprets the path on its own machine, which is why the
                // manager may have redirected it to a temp file there.
                SqlCommand cmd = new SqlCommand("BACKUP DATABASE [" + escapeIdentifier(DataBaseName) + "] TO DISK='" + escapeLiteral(BackupFileName) + "'", m_sqlConnection);
                // The timeout is in seconds: 36000 is ten hours.
                cmd.CommandTimeout = 36000;
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create backup file for MS SQL database " + DataBaseName + ": " + e.Message, e);
            }
            finally
            {
                Deinitialize();
            }
        }

        public override void RestoreDataBase()
        {
            try
            {
                // File.Exists checks the path from this machine. A missing file is logged as
                // skipped content, and the method returns without throwing or connecting; finally
                // still runs Deinitialize, which is harmless with no connection.
                if (!File.Exists(BackupFileName))
                {
                    Logger.Logger.RegisterError(new InvalidOperationException(CoreLocalization.GetString("ERR_DATABASE_CONTENT_SKIPPED", DataBaseNameForRestore)));
                    string errMessage = CoreLocalization.GetString("ERR_BACKUP_FILE_NOT_FOUND", BackupFileName, DataBaseNameForRestore, "Microsoft SQL");
                    Logger.Logger.Admin( errMessage );
                    Logger.Logger.Error("MsSqlReplicator.RestoreDataBase ", errMessage);
                    return;
                }
                Initialize(false);

                // Obtain Physical and Logical names
                string moveToClause = null;
               
                
                SqlCommand cmdGetFileNames = m_sqlConnection.CreateCommand();
                cmdGetFileNames.CommandType = System.Data.CommandType.Text;
                cmdGetFileNames.CommandText = "RESTORE FILELISTONLY FROM DISK='" + escapeLiteral(BackupFileName) + "'";

                string logicalName;
                string physicalName;
                string pathWhereDataStored;
                    

                // Each row of the file list adds a "MOVE 'logical' TO 'path'" entry. The separator
                // is added only once moveToClause is non-null, so there is no leading comma.
                using (SqlDataReader ssqlReader = cmdGetFileNames.ExecuteReader())
                {
                    int logicalNameIndex = ssqlReader.GetOrdinal("LogicalName");
                    int physicalNameIndex = ssqlReader.GetOrdinal("PhysicalName");

                    while (ssqlReader.Read())
                    {
                        if (moveToClause != null)
                            moveToClause += ", ";
                                              
                        logicalName = ssqlReader.GetString(logicalNameIndex);
                        physicalName = ssqlReader.GetString(physicalNameIndex);

                        // Data file is placed to the server data directory, named after its logical name
                        pathWhereDataStored = Path.Combine(msSQLSetupPath, logicalName + Path.GetExtension(physicalName));

                        moveToClause += "MOVE '" + escapeLiteral(logicalName) + "' TO '" + escapeLiteral(pathWhereDataStored) + "'";

                    } //while (ssqlReader.Read())
                    
                } // using (SqlDataReader ssqlReader = cmdGetFileNames.ExecuteReader())


                                                      
                // The command is reused only after the using block has closed the reader, because
                // the connection cannot run the restore while that reader is still open.
                SqlCommand cmd = cmdGetFileNames;
                cmd.CommandText = "RESTORE DATABASE [" + escapeIdentifier(DataBaseNameForRestore) + "] FROM DISK='" + escapeLiteral(BackupFileName) + "' WITH " + moveToClause;
                Logger.Logger.Debug("MsSqlReplicator::RestoreDataBase", cmd.CommandText);
                cmd.CommandTimeout = 36000;
                cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                throw new Exception("Can't restore MS SQL database " + DataBaseNameForRestore + ": " + e.Message, e);
            }
            finally
            {
                Deinitialize();
            }
        }

        public override void Initialize(bool forBackup)
        {
            try
            {
				// When a port is set, the server name becomes "tcp:db01, 1433" for host "db01" and
				// port "1433".
				string fullHostName = HostName;
				if(ConnectionPort != null)
					fullHostName = "tcp:" + HostName + ", " + ConnectionPort;

                // try with autentification parameters
                try
                {
                    // SQL login credentials are tried first; any failure to open falls back to
                    // Windows integrated security. If that also fails, the outer catch reports it.
                    string connString = "SERVER=" + fullHostName + ";" +
                                         "database=" + m_connectionDataBaseName + ";" +
                                        "UID=" + UserLogin + ";" +
                                        "PWD=" + UserPassword + ";";
                    m_sqlConnection = new SqlConnection(connString);
                    m_sqlConnection.Open();
                }
                catch
                {
                    // or try integrated security account

                    string connString = "SERVER=" + fullHostName +                                         
                                         ";database=" + m_connectionDataBaseName + ";Integrated Security=SSPI;";
                    m_sqlConnection = new SqlConnection(connString);
                    m_sqlConnection.Open();
                }

                
            }
            catch (Exception e)
            {
                throw new Exception("Unable to connect MS SQL database " + m_connectionDataBaseName + ": " + e.Message, e);
            }
        }
        /// <summary>
        /// The field is reset to null, so calling this again, or from a finally after a failed
        /// connect, does nothing.
        /// </summary>
        public override void Deinitialize()
        {
            if (m_sqlConnection != null)
            {
                m_sqlConnection.Dispose();
                m_sqlConnection = null;
            }
        }

        #region private stuff 
        string m_connectionDataBaseName;
        SqlConnection m_sqlConnection = null;

        /// <summary>
        /// Reads SQLDataRoot from HKLM\SOFTWARE\Microsoft\MSSQLServer\Setup on the machine running
        /// this code and appends "Data". A missing key raises an exception.
        /// </summary>
        string msSQLSetupPath
        {
            get
            {
                // reading registry value for path of MSSQL server installation 
                RegistryKey setupKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSSQLServer\Setup");

                string path = null;
                if (setupKey != null)
                    path = Path.Combine((string)setupKey.GetValue("SQLDataRoot"), "Data");

                if (path == null)
                    throw new Exception("Unable to obtain MSSQL Data path.");

                return path;
            }
        }

        /// <summary>
        /// Doubles single quotes for T-SQL string literals, e.g. "O'Brien" becomes "O''Brien"; null
        /// passes through.
        /// </summary>
        static string escapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets for bracketed identifiers, e.g. "a]b" becomes "a]]b".
        /// </summary>
        static string escapeIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }
        #endregion
	}
	#endregion
}
