/*
 * Defines the base class for database providers and the DataBaseType values that select them. The
 * static constructor scans the config directory for *DbsProvider.dll assemblies and keeps one
 * instance of each concrete DbProvider subclass it finds, which GetDbProviders hands out by type.
 * Each public operation wraps an abstract do* hook: it logs, checks the connection and calls the
 * hook. Most operations log and register failures instead of throwing. Backup and restore drive a
 * CDumper session, and m_databasename is set only while such a call runs, so CDumper and the log
 * messages can read DatabaseName.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.Win32;
using System.Reflection;
using ForeignMigratorCore;

namespace DbMigrMng
{
	/// <summary>
	/// Enum names are written to the manifest's Type attribute and used as directory names in the
	/// dump, restore and existing-database backup paths.
	/// </summary>
	public enum DataBaseType
	{
		None = 0,
		MsSQL = 1,
		MySQL = 2,
        ODBC = 3
	}

	public delegate void GetConnectionParameters(DatabaseMigratorParameters dbParams,string DatabaseType, DbConnectionParams Params);
	
	public abstract class DbProvider
	{
		private DbConnectionParams m_dbparams = null;
		/// <summary>
		/// Static and filled once by the static constructor. Instances are shared, so the
		/// connection state of one provider is seen by every caller that gets it from
		/// GetDbProviders.
		/// </summary>
		private static ArrayList m_providers = new ArrayList();
		/// <summary>
		/// Set only during BackupDatabase and RestoreDatabase, and reset to null in their finally
		/// blocks.
		/// </summary>
		private string m_databasename = null;
		#region Public methods

		/// <summary>
		/// Runs before the class is first used. A failure to list the directory is logged, leaving
		/// the list empty, so GetDbProviders then throws for every type.
		/// </summary>
		static DbProvider()
		{
			loadDbProviders();
		}

		/// <summary>
		/// Never returns null: before Connect or after Disconnect it returns a new default object,
		/// so DisplayName still works.
		/// </summary>
		public DbConnectionParams ConnectionParams
		{
			get
			{
				if (m_dbparams==null) return new DbConnectionParams();
				return m_dbparams;
			}
		}

		public string DatabaseName
		{
			get
			{
				return m_databasename;
			}
		}

		/// <summary>
		/// When Connected is false, returns false or throws DbProviderConnectException, depending
		/// on throwExcept.
		/// </summary>
		protected bool checkConnected(bool throwExcept)
		{
			if (!Connected)
			{
				if (throwExcept)
				{
					throw new DbProviderConnectException(Translator.GetString("ERR_DB_NOT_CONNECTED"));
				}
				else return false;
			}
			return true;
		}

		/// <summary>
		/// Failures are caught here, only logged and registered, including a hook that leaves
		/// Connected false. Callers must therefore check Connected afterwards.
		/// </summary>
		public void Connect(DbConnectionParams ConnectionParams)
		{
			try
			{
				if (Connected)
				{
					// Tearing down the old connection also clears m_dbparams before the new
					// parameters are stored.
					Disconnect();
				}
				
				DbLogger.Debug("Connect started on "+this.DisplayName);
				// Stored before doConnect so the hook can read them through ConnectionParams.
				m_dbparams = ConnectionParams;
				DbLogger.Info(Translator.Format("CONNECTING_TO_DBSERVER",DisplayName,ConnectionParams.AdminLogin, "********"));
				doConnect();
				if (Connected)
                {
                    DbLogger.Info(Translator.Format("CONNECTED_TO_DBSERVER", DisplayName));
                }
                else
                {
                    DbLogger.Info(Translator.Format("ERR_CANNOT_CONNECT_TO_DB", DisplayName));
                    throw new MigratorException(Translator.Format("ERR_CANNOT_CONNECT_TO_DB", DisplayName));
                }
			}
			catch(Exception ex)
			{
                DbLogger.HandleException(ex, false, true);
				DbLogger.Error("DbProvider::Connect",ex.Message);
                DbLogger.RegisterError(new MigratorException(Translator.Format("ERR_CANNOT_CONNECT_TO_DB", DisplayName),ex));
            }
        }

        /// <summary>
        /// Hook errors are logged and swallowed, and the parameters are cleared even when the hook
        /// fails.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (Connected)
                {
                    DbLogger.Debug("Disconnect started on " + this.DisplayName);
                    doDisconnect();
                }
            }
            catch (Exception e)
            {
                DbLogger.Error("DbProvider::Disconnect", e.Message);
            }
            m_dbparams = null;
        }

        /// <summary>
        /// Returns an empty array when the provider is not connected or the hook fails.
        /// </summary>
        public string[] GetDatabases()
        {
            try
            {
                DbLogger.Debug("GetDatabases started on " + this.DisplayName);
                checkConnected(true);
                return doGetDatabases();
            }
            catch (Exception e)
            {
                DbLogger.Error("DbProvider::Disconnect", e.Message);
            }
            return new string[0];
        }

        /// <summary>
        /// Example: server address db01 with DBType MySQL gives db01(MySQL).
        /// </summary>
        public virtual string DisplayName
        {
            get { return string.Format("{0}({1})", ConnectionParams.DatabaseServerAddress, DBType.ToString()); }
        }

		/// <summary>
		/// Order matters here. DatabaseName is set before BeginBackupDatabase because the dumper
		/// reads it for the node's Name. The dump directory is created before the hook writes into
		/// it. On failure, EndBackupDatabase(true) drops this database's node while still saving
		/// the manifest.
		/// </summary>
		public void BackupDatabase(CDumper Dumper,string Database)
		{
			DbLogger.Admin(Translator.Format("START_DB_BACKUP",Database,DisplayName));
			try
			{
				DbLogger.Debug("BackupDatabase started on "+this.DisplayName);
				m_databasename = Database;
				// A missing connection throws before any dumper session opens, so the outer catch
				// only logs it.
				checkConnected(true);
				Dumper.BeginBackupDatabase(this);
				try
				{
					string dir = Dumper.GetDatabaseDumpDir();
					Directory.CreateDirectory(dir);
					doBackupDatabase(Dumper);
					Dumper.EndBackupDatabase(false);
					DbLogger.Admin(Translator.Format("DB_BACKUP_SUCCESSFULL",Database, DisplayName));
				}
				catch(Exception e)
				{
					DbLogger.HandleException(e, false, true);
					DbLogger.RegisterError(new MigratorException(Translator.Format("ERR_DB_BACKUP",DatabaseName,DisplayName),e));
					DbLogger.Admin(Translator.Format("ERR_DB_BACKUP",DatabaseName,DisplayName), e.Message);
					Dumper.EndBackupDatabase(true);
				}
			}
			catch(Exception ex)
			{
				DbLogger.Error("DbProvider::BackupDatabase",ex.Message);
            }
            finally
            {
                m_databasename = null;
            }
        }

        /// <summary>
        /// The dumper must already hold an open restore session, because RestoreDatabaseName falls
        /// back to the node's name. Unless the configuration skips it, the existing target database
        /// is first backed up to BackupUniqueDir\&lt;DBType&gt;\&lt;name&gt;, e.g. ...\MsSQL\Sales,
        /// and then the hook restores. All failures are logged and registered, not thrown.
        /// </summary>
        public void RestoreDatabase(CDumper Dumper, DbUsers users)
        {
            try
            {
                DbLogger.Debug("RestoreDatabase started on " + this.DisplayName);
                m_databasename = Dumper.RestoreDatabaseName;
                DbLogger.Admin(Translator.Format("START_DB_RESTORE", m_databasename, DisplayName));
                checkConnected(true);

                if (DbMigratorConfig.SkipBackupExistingDb == false)
                {
                    DbLogger.Debug("Backup existing database start");
                    string path = DbMigratorConfig.BackupUniqueDir;
                    path = Path.Combine(path, this.DBType.ToString());
                    path = Path.Combine(path, this.DatabaseName);
                    doBackupExistingDatabase(path);
                }
                else
                {
                    DbLogger.Warning("Backup existing database skipped due to user settings!");
                }
                doRestoreDatabase(Dumper, users);
                DbLogger.Admin(Translator.Format("DB_RESTORE_SUCCESSFULL", Dumper.RestoreDatabaseName, DisplayName));
            }
            catch (Exception e)
            {
                DbLogger.HandleException(e, false, true);
                DbLogger.Error("DbProvider::RestoreDatabase", e.Message);
                DbLogger.Admin(Translator.Format("ERR_DB_RESTORE", m_databasename, DisplayName), e.Message);
                DbLogger.RegisterError(new MigratorException(Translator.Format("ERR_DB_RESTORE", m_databasename, DisplayName), e));
            }
            finally
            {
                m_databasename = null;
            }
        }
        /// <summary>
        /// Returns an empty DbUsers collection; a missing connection is logged and registered.
        /// </summary>
        public DbUsers GetUsers()
        {
            DbUsers users = new DbUsers();
            try
            {
                DbLogger.Debug("GetUsers started on " + this.DisplayName);
                checkConnected(true);
            }
            catch (Exception e)
            {
                DbLogger.HandleException(e, false, true);
                DbLogger.Error("DbProvider::RestoreDatabase", e.Message);
                DbLogger.Admin(Translator.Format("ERR_DB_RESTORE", m_databasename, DisplayName), e.Message);
                DbLogger.RegisterError(new MigratorException(Translator.Format("ERR_DB_RESTORE", m_databasename, DisplayName), e));
            }
            return users;
        }
        /// <summary>
        /// A null version throws to the caller before the try block. Any other failure, including a
        /// missing connection, gives false.
        /// </summary>
        public bool CanRestoreToVersion(string version)
        {
            if (version == null) throw new ArgumentNullException("version");
            try
            {
                checkConnected(true);
                return doCanRestoreToVersion(version);
            }
            catch (Exception ex)
            {
                DbLogger.HandleException(ex, false, true);
            }
            return false;
        }

		/// <summary>
		/// Unlike the other wrappers, it logs and then passes the exception on, so callers see
		/// whatever the connection check or the hook threw.
		/// </summary>
		public void CheckAdditionalInfo()
		{
			try
			{				
				checkConnected(true);
				doCheckAdditionalInfo();
			}
			catch(Exception e)
			{
				DbLogger.HandleException(e, false, true);
				throw e;
			}
		}
		#endregion
		#region Protected functions

		/// <summary>
		/// Masks the password in the log line; only the user name, database and DisplayName appear.
		/// </summary>
		protected void logDbUser(DbUser user, string Database)
		{
            DbLogger.Info(String.Format("Repair Zalnotor database user '{0}', password '{1}' on database '{2}', server '{3}'.", user.UserName, "********", Database, DisplayName));
		}

		/// <summary>
		/// Reads DatabaseName, which is set only while BackupDatabase or RestoreDatabase runs, for
		/// example inside doBackupExistingDatabase.
		/// </summary>
		protected void logBackupExistingDb(string Path)
		{
			DbLogger.Admin(Translator.Format("BACKUP_EXISTING_DATABASE",DatabaseName,DisplayName,Path));			
		}
		#endregion
		#region Private functions
		/// <summary>
		/// A file that fails to load, or whose types cannot be created, is logged and skipped, and
		/// the remaining files are still loaded. Activator.CreateInstance needs a public
		/// parameterless constructor on each concrete subclass.
		/// </summary>
		private static void loadDbProviders()
		{
            try
            {
                string[] files =
                    Directory.GetFiles(DbMigratorConfig.DbMigratorConfigDirectory, "*DbsProvider.dll");
                foreach (string aFile in files)
                {
                    DbLogger.Debug(string.Format("LoadDbProviders from file {0}", aFile));
                    try
                    {
                        Assembly ass = AssemblyLoader.LoadAssembly(aFile);
                        if (ass != null)
                        {
                            foreach (Type type in ass.GetTypes())
                            {
                                if (!type.IsAbstract)
                                {
                                    if (type.IsSubclassOf(typeof (DbProvider)))
                                    {
                                        DbProvider provider = (DbProvider)Activator.CreateInstance(type);
                                        m_providers.Add(provider);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DbLogger.Error(string.Format("LoadDbProviders from file {0} failed", aFile), ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DbLogger.HandleException(ex, false, true);
            }
        }

		/// <summary>
		/// Returns the first loaded provider whose DBType matches, or throws
		/// DbProviderConnectException when none was loaded for that type.
		/// </summary>
		public static DbProvider GetDbProviders(DataBaseType DataBaseType)
		{			
			for (int i=0; i<m_providers.Count; i++)
			{
				DbProvider provider = (DbProvider)m_providers[i];
				if (provider.DBType==DataBaseType) return provider;
			}
            throw new DbProviderConnectException(String.Format("Could not find provider of type '{0}'.", DataBaseType.ToString()));
		}
		#endregion

		#region Abstract methods
		/// <summary>
		/// Read by checkConnected, and read after doConnect to decide whether connecting succeeded.
		/// </summary>
		public abstract bool Connected{get;}
		public abstract DataBaseType DBType{get;}
		public abstract string Version{get;}

		/// <summary>
		/// doConnect runs with the new parameters already stored, doDisconnect runs only while
		/// Connected, and the other hooks run only after checkConnected has passed.
		/// </summary>
		protected abstract void doConnect();
		protected abstract void doDisconnect();
		protected abstract string[] doGetDatabases();
		protected abstract void doBackupDatabase(CDumper Dumper);
		protected abstract void doRestoreDatabase(CDumper Dumper, DbUsers users);
		protected abstract void doBackupExistingDatabase(string backupDir);
		protected abstract bool doCanRestoreToVersion(string version);
		protected abstract void doCheckAdditionalInfo();
		#endregion
	}
}
