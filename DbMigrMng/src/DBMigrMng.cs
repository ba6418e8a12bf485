/*
 * Provides the database side of a migration: a logging facade over the core logger, settings read
 * from a DB.config XML file, a list of database users, connection parameters, and the DbMigrMng
 * class that drives providers. DbMigrMng stores one DataBaseType and one DbConnectionParams. Each
 * operation gets a DbProvider for that type, connects with the stored parameters, does its work
 * and disconnects in a finally block. Setting DataBaseType wipes the connection parameters, so the
 * type must be set before the address and credentials. Backup and restore errors are logged and
 * registered rather than rethrown, while the Check*Connection methods rethrow them wrapped in
 * localized MigratorExceptions.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using System.Xml;
using System.Reflection;

namespace DbMigrMng
{

	/// <summary>
	/// Static facade that forwards every call to ForeignMigratorCore.Logger.Logger or to Msc, so
	/// the rest of the module depends on one logging entry point.
	/// </summary>
	public class DbLogger
	{
        /// <summary>
        /// Writes to both the admin log and the debug log, so admin messages also show up in the
        /// debug trace in order with the debug entries.
        /// </summary>
        public static void Admin(string message)
        {
            ForeignMigratorCore.Logger.Logger.Admin(message);
			ForeignMigratorCore.Logger.Logger.Debug(message);
        }

        public static void Admin(string message, string detail)
        {
            ForeignMigratorCore.Logger.Logger.Admin(message, detail);
			ForeignMigratorCore.Logger.Logger.Debug(message, detail);
        }

        /// <summary>
        /// Looks up localized text by message id through Translator before logging it as an admin
        /// message.
        /// </summary>
        public static void AdminString (string messageId)
        {
            DbLogger.Admin(Translator.GetString(messageId));
        }

        /// <summary>
        /// Formats the localized template for messageId with the given arguments, then logs the
        /// result as an admin message.
        /// </summary>
        public static void AdminString (string messageId, object[] o)
        {
            DbLogger.Admin(Translator.Format(messageId, o));
        }

        public static void Debug(string message)
        {
            ForeignMigratorCore.Logger.Logger.Debug(message);
        }

		public static void Debug(string message, string detail)
		{
			ForeignMigratorCore.Logger.Logger.Debug(message, detail);
		}

		public static void Error(string message)
		{
			ForeignMigratorCore.Logger.Logger.Error(message);
		}

        /// <summary>
        /// Only e.Message is logged; the exception type and stack trace are not passed on.
        /// </summary>
        public static void Error(Exception e)
        {
            ForeignMigratorCore.Logger.Logger.Error(e.Message);
        }

        /// <summary>
        /// The caller's text becomes the main message and the exception message becomes the detail.
        /// </summary>
        public static void Error(string message, Exception e)
        {
            ForeignMigratorCore.Logger.Logger.Error(message, e.Message);
        }

		public static void Error(string message, string detail)
		{
            ForeignMigratorCore.Logger.Logger.Error(message, detail);
		}

        public static void Warning(string message)
        {
            ForeignMigratorCore.Logger.Logger.Warning(message);
        }

        public static void Warning(string message, string detail)
        {
            ForeignMigratorCore.Logger.Logger.Warning(message, detail);
        }

		public static void Info(string message)
		{
			ForeignMigratorCore.Logger.Logger.Info(message);
		}

		public static void Info(string message, string detail)
		{
			ForeignMigratorCore.Logger.Logger.Info(message, detail);
		}

        /// <summary>
        /// Backup and restore methods below call this after HandleException so the core logger can
        /// count the failure.
        /// </summary>
        public static void RegisterError(Exception e)
        {
            ForeignMigratorCore.Logger.Logger.RegisterError(e);
        }

        public static void IgnoreError(Exception e)
        {
            ForeignMigratorCore.Logger.Logger.IgnoreError(e);
        }

        /// <summary>
        /// Callers in this class pass throwFurther false and writeLog true, so the exception is
        /// logged here and the caller decides whether to rethrow.
        /// </summary>
        public static void HandleException(Exception e, bool throwFurther, bool writeLog)
        {
            ForeignMigratorCore.Msc.HandleException(e, throwFurther, writeLog);
        }
    }

    /// <summary>
    /// Static settings for the database migrator: the field initializers hold the defaults, and the
    /// static constructor overwrites them from DB.config when that file exists.
    /// </summary>
    public class DbMigratorConfig
    {
        private const string DbMigratorDirectory = "DbMigrator";

        /// <summary>
        /// Picks the first configured location: PlatformsDirectory\DbMigrator, else
        /// ServiceDirectory\DbMigrator, else the folder of the calling assembly. For example, a
        /// PlatformsDirectory of D:\Plat gives D:\Plat\DbMigrator.
        /// </summary>
        public static string DbMigratorConfigDirectory
        {
			get 
			{
                if (MigratorConfig.PlatformsDirectory != null)
                    return Path.Combine(MigratorConfig.PlatformsDirectory, DbMigratorDirectory);
                else if (MigratorConfig.ServiceDirectory != null)
					return Path.Combine(MigratorConfig.ServiceDirectory, DbMigratorDirectory);
				else
					return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
			}
        }

        /// <summary>
        /// Uses the core WorkDirectory when set, and otherwise falls back to the config directory.
        /// </summary>
        public static string PMMDirectory
		{
			get 
			{
				if (MigratorConfig.WorkDirectory != null)
					return MigratorConfig.WorkDirectory;
				else
					return DbMigratorConfigDirectory;
			}
		}

        /// <summary>
        /// Uses the core LocaleDirectory when set, and otherwise a "locale" subfolder next to the
        /// calling assembly.
        /// </summary>
        public static string DbMigratorLocaleDirectory
        {
            get
            {
                string locale = ForeignMigratorCore.MigratorConfig.LocaleDirectory;
                if(locale == null)
                    locale = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "locale");
                return locale;
            }
        }

        public static string DbMigratorExternalUtilsDirectory
        {
            get
            {
                return Path.Combine(PMMDirectory,"ExternalUtilities");
            }
        }

        /// <summary>
        /// File name looked up in DbMigratorConfigDirectory by the static constructor.
        /// </summary>
        private static readonly String m_configFileName = "DB.config";

        /// <summary>
        /// The ODBC, existing-database and login fields keep these defaults when DB.config is
        /// absent or lacks the matching attribute.
        /// </summary>
        private static bool m_copyODBCDatabaseFiles = true;
        private static string m_ODBCDatabaseDir = @"C:\ODBCDb";
        private static bool m_checkODBCFileExists = false;
        
        private static bool m_skipBackupExistsingDb = false;
        private static string m_backupExistingDbDir =@"C:\OldBackups";
        /// <summary>
        /// Cache for BackupUniqueDir; it stays null until that property is first read and is never
        /// reset afterward.
        /// </summary>
        private static string m_backupDir = null;
        private static bool m_killProcess = true;

        private static bool m_migrateMSSQLLogins = true;
        private static bool m_migrateMySQLLogins = true;

        /// <summary>
        /// Runs once, before the first use of any member. It reads MigratorConfig paths, so those
        /// must be set before this class is first touched, or the file is looked for elsewhere. A
        /// missing file leaves every default in place.
        /// </summary>
        static DbMigratorConfig()
        {
            string configFilePath = Path.Combine(DbMigratorConfigDirectory, m_configFileName);
            if (File.Exists(configFilePath))
            {
                DbLogger.Debug("Read config file", configFilePath);
                using (StreamReader sr = new StreamReader(configFilePath))
                    ReadConfig(sr.ReadToEnd());
            }
        }

        /// <summary>
        /// Overwrites only the settings whose attributes are present. A Boolean attribute that is
        /// not "true" or "false" (in any case) throws, and the catch then skips every setting after
        /// it while keeping the ones already applied.
        /// </summary>
        public static void ReadConfig(string configString)
        {
            try 
            {
                XmlDomAssistant config = new XmlDomAssistant(configString, false);
               
                
                // Reads DatabaseDir, CopyDatabaseFiles and CheckFileExists from the ODBC element.
                XmlNode odbcConfigNode = config.SelectNode("/Platform/ODBC");
                if (odbcConfigNode != null)
                {
                    XmlAttribute attr = (XmlAttribute)odbcConfigNode.Attributes["DatabaseDir"];
                    if (attr != null)
                        m_ODBCDatabaseDir = attr.Value;
                    attr = (XmlAttribute)odbcConfigNode.Attributes["CopyDatabaseFiles"];
                    if(attr != null)
						m_copyODBCDatabaseFiles = Boolean.Parse(attr.Value);
                    attr = (XmlAttribute)odbcConfigNode.Attributes["CheckFileExists"];
                    if(attr != null)
                        m_checkODBCFileExists = Boolean.Parse(attr.Value);
                }
                
                // Reads BackupDir, SkipBackup and KillProcess from the ExistingDb element.
                XmlNode existingDbNode = config.SelectNode("/Platform/ExistingDb");
                if (existingDbNode != null)
                {
                    XmlAttribute attr = (XmlAttribute)existingDbNode.Attributes["BackupDir"];
                    if (attr != null)
                        m_backupExistingDbDir = attr.Value;
                    attr = (XmlAttribute)existingDbNode.Attributes["SkipBackup"];
                    if(attr != null)
                        m_skipBackupExistsingDb = Boolean.Parse(attr.Value);
                    attr = (XmlAttribute)existingDbNode.Attributes["KillProcess"];
                    if(attr != null)
                        m_killProcess = Boolean.Parse(attr.Value);
                }
                
                // Each database platform has its own element, so MSSQL and MySQL login migration
                // can be switched off separately.
                XmlNode mssqlConfigNode = config.SelectNode("/Platform/MSSQL");
                if (mssqlConfigNode != null)
                {
                    XmlAttribute attr = (XmlAttribute)mssqlConfigNode.Attributes["MigrateLogins"];
                    if (attr != null)
                        m_migrateMSSQLLogins = Boolean.Parse(attr.Value);
                }
                
                XmlNode mysqlConfigNode = config.SelectNode("/Platform/MySQL");
                if (mysqlConfigNode != null)
                {
                    XmlAttribute attr = (XmlAttribute)mysqlConfigNode.Attributes["MigrateLogins"];
                    if (attr != null)
                        m_migrateMySQLLogins = Boolean.Parse(attr.Value);
                }            
            } 
            catch(Exception e) 
            {
                // Parse failures are logged as ignored so that a bad config file never stops the
                // type from initializing.
                ForeignMigratorCore.Logger.Logger.IgnoreError(e);
            }
        }

        public static bool CopyODBCDatabaseFiles
        {
            get
            {
                return m_copyODBCDatabaseFiles;
            }
        }

        public static string ODBCDatabaseDir
        {
            get
            {
                return m_ODBCDatabaseDir;
            }
        }

        public static bool CheckODBCFileExists
        {
            get
            {
                return m_checkODBCFileExists;
            }
        }

        public static bool SkipBackupExistingDb
		{
			get
			{
                return m_skipBackupExistsingDb;
            }
		}

        public static string ExistingDbBackupDir
		{
			get
			{
				return m_backupExistingDbDir;
            }
		}

        public static bool ExistingDbKillProcess
		{
			get
			{
				return m_killProcess;
            }
		}

        public static bool MigrateMSSQLLogins
		{
			get
			{
                return m_migrateMSSQLLogins;
			}
		}

        public static bool MigrateMySQLLogins
		{
			get
			{
                return m_migrateMySQLLogins;
			}
		}

        /// <summary>
        /// Computes a backup folder once and caches it for the process. The name is
        /// ExistingDbBackupDir plus a timestamp in the form yyyy-MM-dd.hh.mm. Because hh is a
        /// 12-hour value with no AM/PM marker, morning and evening runs at the same clock time
        /// share a name. The directory is not created here.
        /// </summary>
        public static string BackupUniqueDir
        {
            get
            {
                if (m_backupDir == null)
                {
                    string dir = Path.Combine(ExistingDbBackupDir, DateTime.Now.ToString("yyyy-MM-dd.hh.mm"));
                    string baseDir = dir;
                    int i = 0;
                    // The numbered candidates are nested inside the taken folder rather than
                    // placed beside it: if <backup>\<stamp> exists, the next tries are
                    // <backup>\<stamp>\[1], then <backup>\<stamp>\[2], and so on.
                    while (Directory.Exists(dir))
                    {
                        dir = Path.Combine(baseDir, String.Format("[{0}]", ++i));
                    }
                    m_backupDir = dir;
                }
                return m_backupDir;
            }
        }
    }
    
    /// <summary>
    /// A database login: the user name must be non-empty, and a null password reads as an empty
    /// string.
    /// </summary>
    public class DbUser
    {
        private string m_username;
        private string m_password;

        /// <summary>
        /// Assigns through the property setters so the user name checks also apply during
        /// construction.
        /// </summary>
        public DbUser(string userName, string userPwd)
        {
            UserName = userName;
            Password = userPwd;
        }

        public string UserName
        {
            get
            {
                return m_username;
            }
            set
            {
                // A null name throws ArgumentNullException and an empty name throws
                // ArgumentException, both with the parameter name "value".
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value == String.Empty)
                    throw new ArgumentException("value");
                m_username = value;
            }
        }

        public string Password
        {
            get
            {
                // Null is stored as given but returned as an empty string, so callers never
                // receive null.
                if (m_password == null)
                    return String.Empty;
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }
    }

    /// <summary>
    /// Ordered list of DbUser objects backed by an ArrayList. Duplicates are allowed, and an index
    /// out of range makes ArrayList throw ArgumentOutOfRangeException.
    /// </summary>
    public class DbUsers
    {
        public DbUser this[int Index]
        {
            get
            {
                return (DbUser)m_users[Index];
            }
        }

        public void Clear()
        {
            m_users.Clear();
        }

        public void Delete(int index)
        {
            m_users.RemoveAt(index);
        }

        /// <summary>
        /// DbUser does not override Equals, so this removes the first entry that is the same
        /// instance; if there is none, nothing happens.
        /// </summary>
        public void Remove(DbUser user)
        {
            m_users.Remove(user);
        }

        public void Add(DbUser DbUser)
        {
            // Null users are rejected so that the indexer's cast never returns null.
            if(DbUser==null)
                throw new ArgumentNullException("DbUser");
            m_users.Add(DbUser);
        }

        /// <summary>
        /// Constructing the DbUser can throw on a bad name, and in that case nothing is added to
        /// the list.
        /// </summary>
        public DbUser Add(string userName, string userPwd)
        {
            DbUser dbUsr = new DbUser (userName, userPwd);
            this.Add(dbUsr);
            return dbUsr;
        }

        public int Count
        {
            get
            {
                return m_users.Count;
            }	
        }

        private ArrayList m_users = new ArrayList();
    }

    /// <summary>
    /// Server, port and credentials for a provider connection. The server and admin getters map
    /// null to an empty string, but the SysAdmin getters return null as stored.
    /// </summary>
    public class DbConnectionParams
    {
        private string m_server = null;
        /// <summary>
        /// A value of 0 means no explicit port, and DatabaseServerAddress then omits it.
        /// </summary>
        private ushort m_port = 0;
        private string m_dbadminlogin = null;
        private string m_dbadminpwd = null;

        private string m_sysadminlogin = null;
        private string m_sysadminpwd = null;

        public string DatabaseServer 
        {
            get 
            {
                if(m_server == null)
                    return String.Empty;

                return m_server;
            }
            set 
            {
                m_server = value;
            }
        }

        public ushort Port 
        {
            get 
            {
                return m_port;
            }
            set 
            {
                m_port = value;
            }
        }

        public string AdminLogin
        {
            get 
            {
                if(m_dbadminlogin == null)
                    return String.Empty;
                return m_dbadminlogin;
            }
            set 
            {
                m_dbadminlogin = value;
            }
        }
        
        public string AdminPassword
        {
            get
            {
                if(m_dbadminpwd == null)
                    return String.Empty;
                return m_dbadminpwd;
            }
            set 
            {
                m_dbadminpwd = value;
            }
        }

        /// <summary>
        /// Joins server and port when a port is set: "db1" with port 3306 gives "db1:3306", and
        /// with port 0 gives "db1".
        /// </summary>
        public string DatabaseServerAddress
        {
            get 
            {
                if(Port>0)
                    return String.Format("{0}:{1}", DatabaseServer, Port);
                return DatabaseServer;
            }
            // Null or empty becomes "localhost". The text is split at the last colon, so
            // "db1:1433" sets server db1 and port 1433, and "a:b:5" gives server "a:b" and port 5.
            // Without a colon, Port is left as it was, which keeps a default such as 3306.
            set 
            {
                if (value == null)
                    value = String.Empty;
                if (value == String.Empty)
                    value = "localhost";

                int colonsPos = value.LastIndexOf(':');
                if(colonsPos >= 0 ) 
                {
                    try 
                    {
                        // Non-numeric or out-of-range text such as "db1:abc" or "db1:" fails here;
                        // the error is ignored, Port keeps its previous value, and the server part
                        // is still stored.
                        Port = ushort.Parse(value.Substring(colonsPos+1));
                    }
                    catch(Exception e) 
                    {
                        ForeignMigratorCore.Logger.Logger.IgnoreError(e);
                    }
                    value = value.Substring(0, colonsPos);
                    DatabaseServer = value;
                }
                else 
                {
                    DatabaseServer = value;
                }
            }
        }

        public string SysAdminLogin
        {
            get 
            {
                return m_sysadminlogin;
            }
            set 
            {
                m_sysadminlogin = value;
            }
        }
        
        public string SysAdminPassword
        {
            get
            {
                return m_sysadminpwd;
            }
            set 
            {
                m_sysadminpwd = value;
            }
        }

		/// <summary>
		/// Called when the database type changes; it clears the server, port and admin credentials,
		/// but the SysAdmin login and password survive.
		/// </summary>
		internal void resetParams()
		{
			m_server = "localhost";
			m_port = 0;
			m_dbadminlogin = null;
			m_dbadminpwd = null;
		}
    }

    /// <summary>
    /// Runs connection checks, database listing, backups and restores for one configured database
    /// server through the DbProvider chosen for the current DataBaseType.
    /// </summary>
    public class DbMigrMng
    {
        private DataBaseType m_databasetype = DataBaseType.None;
        private DbConnectionParams m_dbparams = new DbConnectionParams();

        /// <summary>
        /// The setter resets all database info first, so assigning a type discards any address or
        /// credentials already set. MySQL gets the default port 3306, which an explicit port in a
        /// later address overrides.
        /// </summary>
        public DataBaseType DataBaseType 
        {
            get 
            {
                return m_databasetype;
            }
            set 
            {
                ResetDatabaseInfo();
                m_databasetype = value;
                if (value == DataBaseType.MySQL)
                    ConnectionParams.Port = 3306; 
            }
        }

        /// <summary>
        /// For example, server db1 with port 3306 and type MySQL gives "db1:3306(MySQL)".
        /// </summary>
        public string DisplayName
        {
            get
            {
                return String.Format("{0}({1})", ConnectionParams.DatabaseServerAddress, DataBaseType);
            }
        }

        public DbConnectionParams ConnectionParams
        {
            get 
            {
                return m_dbparams;
            }
        }

        public void ResetDatabaseInfo()
        {
            m_databasetype = DataBaseType.None;
            m_dbparams.resetParams();
        }

		/// <summary>
		/// Guard used before choosing a provider, since no provider can be chosen for
		/// DataBaseType.None.
		/// </summary>
		private void checkDatabaseType()
		{
			if(m_databasetype == DataBaseType.None)
				throw new ArgumentException("DataBaseType is not setted!");
		}

        /// <summary>
        /// The type name is parsed without regard to case, so "mysql" matches MySQL. It is set
        /// before the address because the type setter clears the address. If parsing throws,
        /// nothing is assigned and the error is only logged, so a later checkDatabaseType call
        /// reports the missing type.
        /// </summary>
        public void LoadParemeters(DatabaseMigratorParameters dbParams)
		{
			try
			{
				DataBaseType = (DataBaseType)Enum.Parse (typeof(DataBaseType), dbParams.DbType, true);
				ConnectionParams.DatabaseServerAddress = dbParams.Address;
				ConnectionParams.AdminLogin = dbParams.Login;
				ConnectionParams.AdminPassword = dbParams.Password;
				ConnectionParams.SysAdminLogin = dbParams.SysAdminLogin;
				ConnectionParams.SysAdminPassword = dbParams.SysAdminPassword;
			}
			catch(Exception e) 
			{
                DbLogger.HandleException(e, false, true);
			}
		}
      
        /// <summary>
        /// Connects only to test reachability. Disconnect runs even when the connection failed, and
        /// any error is logged and then rethrown unchanged to the caller.
        /// </summary>
        public void ConnectToDatabase()
        {
			try
			{
                checkDatabaseType();
                
                DbProvider provider = DbProvider.GetDbProviders (DataBaseType);
                provider.Connect (ConnectionParams);
                try
                {
                    if(provider.Connected == false)
                        throw new MigratorException( Translator.Format("ERR_CANNOT_CONNECT_TO_DB", provider.DisplayName) );
                }
                finally
                {
                    provider.Disconnect();
                }
			}
			catch(Exception e) 
			{
                DbLogger.HandleException(e, false, true);
                throw;
			}
        }

        /// <summary>
        /// Any failure is logged and turned into an empty array, so callers cannot tell an error
        /// apart from a server with no databases.
        /// </summary>
        public string[] GetDatabases()
        {
			try
			{
                checkDatabaseType();
				DbProvider provider = DbProvider.GetDbProviders (DataBaseType);
				provider.Connect (ConnectionParams);
				try
				{
					return provider.GetDatabases ();
				}
				finally
				{
					provider.Disconnect();
				}
			}
			catch(Exception e) 
			{
                DbLogger.HandleException(e, false, true);
				return new string[0];
			}
        }

        /// <summary>
        /// Joins names with ';', so {"a","b"} gives "a;b". An empty first name adds no separator
        /// ({"", "b"} gives "b"), while an empty name in the middle does ({"a", "", "c"} gives
        /// "a;;c").
        /// </summary>
        public static string DatabasesToString(string[] databases)
        {
            String retVal = String.Empty;
            foreach (string db in databases)
            {
                if (retVal != String.Empty)
                    retVal += ';';
                retVal += db;
            }
            return retVal;
        }

        /// <summary>
        /// Builds a Databases element with one Database element and Name attribute per name. Names
        /// that are empty or only whitespace are skipped.
        /// </summary>
        public static string DatabasesToXml(string[] databases)
        {
            XmlDomAssistant assistant = new XmlDomAssistant("Databases");
            foreach (string db in databases)
            {
                if (db.Trim() != String.Empty)
                {
                    XmlNode childNode = assistant.CreateNode(
                        "Database",
                        assistant.GetRoot());

                    assistant.AddAttribute(childNode, "Name", db);
                }
            }
            return assistant.GetOuterXml();
        }

        /// <summary>
        /// Passing null for the domains means no domain filter, so every entry in the map file is
        /// loaded.
        /// </summary>
        public static void LoadDbMap(string dbMapFile, DatabaseMigratorParameters dbParams )
        {
            LoadDbMap(dbMapFile, dbParams, null);
        }

        /// <summary>
        /// Reads Databases/Database entries into a Hashtable that maps the lower-cased name to its
        /// domain, keeping only domains listed in selectedDomains (compared without regard to
        /// case). The result is stored on dbParams only if the whole file is read without error.
        /// </summary>
        public static void LoadDbMap(string dbMapFile, DatabaseMigratorParameters dbParams, ArrayList selectedDomains)
        {
            try
            {
                XmlDomAssistant assistant = new XmlDomAssistant(dbMapFile, true);
                DbLogger.Debug("DbMap", assistant.GetOuterXml());
                
                Hashtable dbMap = new Hashtable();
                XmlNodeList nodes = assistant.SelectNodes("Databases/Database");
                if( nodes != null )
                {
                    for( int i = 0; i < nodes.Count; i++ )
                    {
                        XmlNode node = nodes[i];

                        // A missing Name or Domain attribute throws here, and that aborts the
                        // whole load, so SetDbMap is never called.
                        string dbName = ((XmlAttribute)(node.Attributes["Name"])).Value;
                        string dbDomain = ((XmlAttribute)(node.Attributes["Domain"])).Value;

                        bool doAdd = false;
                        if (selectedDomains == null)
                            doAdd = true;
                        else
                        {
                            // The !doAdd condition stops the scan at the first matching domain.
                            for (int j = 0; j < selectedDomains.Count && !doAdd; j++)
                            {
                                doAdd = (String.Compare((string)selectedDomains[j], dbDomain, true) == 0);
                            }
                        }

                        if (doAdd)
                            dbMap.Add(dbName.ToLower(), dbDomain);
                    }
                }
                dbParams.SetDbMap(dbMap);
            }
		    catch(Exception e) 
		    {
                DbLogger.HandleException(e, false, true);
            }
        }

        /// <summary>
        /// Creates the dumper from the description, connects, and lets the provider write the
        /// backup. Failures are logged and registered but not rethrown, so a batch caller continues
        /// with the next database.
        /// </summary>
        public void BackupDatabase(DumpDescription dumpDesc, string DatabaseName)
        {
			try
			{
                checkDatabaseType();
                
                DbProvider provider = DbProvider.GetDbProviders (DataBaseType);
                CDumper Dumper = new CDumper (dumpDesc);
                
                provider.Connect (ConnectionParams);
                try
                {
                    provider.BackupDatabase(Dumper, DatabaseName);

                }
                finally
                {
                    provider.Disconnect();
                }
			}
			catch(Exception e) 
			{
                DbLogger.HandleException(e, false, true);
                DbLogger.RegisterError(e);
			}
        }

        /// <summary>
        /// Splits the list on ';' without trimming, so an empty list or "a;;b" passes an empty name
        /// to BackupDatabase. Since BackupDatabase catches its own errors, the inner catch only
        /// sees exceptions that escape it.
        /// </summary>
        public void BackupDatabases (DumpDescription dumpDesc, string Databases)
        {
            try
            {
                if (Databases == null)
                    Databases = String.Empty;

                string[] backDBs = Databases.Split(';');

                foreach (string db in backDBs)
                {
				    try 
				    {
                        this.BackupDatabase(dumpDesc, db);
                    }
				    catch (Exception e) 
				    {
                        DbLogger.Error(String.Format("Error while backup database '{0}'", db), e.Message);
					    DbLogger.HandleException (e, false, true);
					    DbLogger.RegisterError (e);
				    }
                }
            }
			catch(Exception e) 
			{
                DbLogger.HandleException(e, false, true);
                DbLogger.RegisterError(e);
			}
        }

        /// <summary>
        /// Argument checks throw to the caller before any work starts. The description's dump
        /// directory is temporarily pointed at &lt;root&gt;\&lt;StartFolderInDump&gt;\BackupN, and
        /// the finally block restores the caller's value.
        /// </summary>
        public void BackupDatabasesToUniqueDumpFolder(DumpDescription dumpDesc, string StartFolderInDump, string Databases, Hashtable dbmap)
        {
            if (dumpDesc == null)
                throw new ArgumentNullException("dumpDesc");
            if (dumpDesc.m_RemoteNativeDumpDirectory == null)
                throw new ArgumentNullException("dumpDesc.m_RemoteNativeDumpDirectory");

            if (!Directory.Exists(dumpDesc.m_RemoteNativeDumpDirectory))
                throw new DirectoryNotFoundException(dumpDesc.m_RemoteNativeDumpDirectory);
            if (StartFolderInDump == null)
                throw new ArgumentNullException("StartFolderInDump");
            if (StartFolderInDump == String.Empty)
                throw new ArgumentException("StartFolderInDump");
            if (dbmap == null)
                throw new ArgumentNullException("dbmap");

            String tempDir = dumpDesc.m_RemoteNativeDumpDirectory;
            try
            {
                dumpDesc.m_RemoteNativeDumpDirectory = Path.Combine(dumpDesc.m_RemoteNativeDumpDirectory, StartFolderInDump);
                FileUtils.CreateDirectory(dumpDesc.m_RemoteNativeDumpDirectory);
                // The loop below has an empty body: it tries Backup1, Backup2 and so on, and stops
                // at the first name that does not exist yet.
                int i = 1;
                String dirName;

                while (Directory.Exists(dirName = Path.Combine(dumpDesc.m_RemoteNativeDumpDirectory, "Backup" + (i++).ToString())));
                dumpDesc.m_RemoteNativeDumpDirectory = Path.Combine(dumpDesc.m_RemoteNativeDumpDirectory, dirName);

                FileUtils.CreateDirectory(dumpDesc.m_RemoteNativeDumpDirectory);
                // Backup errors are logged inside BackupDatabases, so dbmap.xml is still written
                // when some databases fail.
                BackupDatabases(dumpDesc, Databases);

                // Writes the same Databases/Database shape with Name and Domain attributes that
                // LoadDbMap reads. Entries come out in Hashtable order, which is unspecified.
                String dbmapFile = Path.Combine(dumpDesc.m_RemoteNativeDumpDirectory, "dbmap.xml");
                XmlTextWriter writer = new XmlTextWriter(dbmapFile, Encoding.UTF8);
                try
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Databases");
                    foreach (String dbname in dbmap.Keys)
                    {
                        writer.WriteStartElement("Database");
                        writer.WriteAttributeString("Name", dbname);
                        writer.WriteAttributeString("Domain", (string)dbmap[dbname]);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                finally
                {
                    // Flushing and closing in finally releases the file even when writing throws.
                    writer.Flush();
                    writer.Close();
                }
            }
            finally
            {
                dumpDesc.m_RemoteNativeDumpDirectory = tempDir;
            }
        }

        /// <summary>
        /// BeginRestoreDatabase and EndRestoreDatabase bracket the restore, and the end call runs
        /// in finally even if the restore fails.
        /// </summary>
        public void RestoreDatabase(DumpDescription dumpDesc, string Databasename, DbUsers ZalnotorDbUsers)
        {
			try
			{
				CDumper Dumper = new CDumper (dumpDesc);
                Dumper.BeginRestoreDatabase(Databasename);
                try
                {
				    RestoreDatabase (Dumper, ZalnotorDbUsers);
                }
                finally
                {
                    Dumper.EndRestoreDatabase();
                }
			}
			catch(Exception e) 
			{
                DbLogger.HandleException( e, false, true );
				DbLogger.RegisterError (e);
			}
        }

        /// <summary>
        /// Connect sits inside the try so that Disconnect also runs when connecting throws. Errors
        /// are logged and registered, not rethrown.
        /// </summary>
        public void RestoreDatabase(CDumper Dumper, DbUsers users)
        {
			try
			{
                checkDatabaseType();   
                
                DbProvider provider = DbProvider.GetDbProviders (DataBaseType);

				try 
				{
					provider.Connect(ConnectionParams);
					provider.RestoreDatabase(Dumper, users);
				}
				finally
				{
					provider.Disconnect(); 
				}
			}
			catch(Exception e)
			{
                DbLogger.HandleException(e, false, true);
				DbLogger.RegisterError (e);
			}
        }

        /// <summary>
        /// Resets state, loads dbParams, connects and stores the server version in
        /// RestoreDbVersion. CheckBackupConnection later compares against that value, so this check
        /// should run first.
        /// </summary>
        public void CheckRestoreConnection(DatabaseMigratorParameters dbParams)
        {
			try
			{
                DbLogger.Debug("CheckRestoreConnection start");
                ResetDatabaseInfo();
                LoadParemeters(dbParams);
               
                checkDatabaseType();
                
                DbProvider provider = DbProvider.GetDbProviders (DataBaseType);
				
				provider.Connect (ConnectionParams);
                try
                {
                    if(provider.Connected == false)
                        throw new DbProviderConnectException( Translator.GetString("ERR_DB_NOT_CONNECTED") );

                    dbParams.RestoreDbVersion = provider.Version;

                    DbLogger.Debug(String.Format("CheckRestoreConnection RestoreDbVersion='{0}' on '{1}'", dbParams.RestoreDbVersion, provider.DisplayName));
                    provider.CheckAdditionalInfo();
                }
                finally
                {
                    provider.Disconnect();
                }
			}
			catch(Exception e)
			{
                // Errors that ask for more information are rethrown with a localized message
                // naming this server, keeping the original as the inner exception. Other
                // MigratorExceptions pass through, and anything else is wrapped with a connection
                // error message.
                Msc.HandleException(e, false, true);
				if( e is DbProviderDatabaseAdditionalInfoRequiredException )
					throw new DbProviderDatabaseAdditionalInfoRequiredException( Translator.Format("ERR_ADDINFO_FOR_RESTORE", DisplayName, e.Message), e  );
                else if(e is MigratorException)
                        throw e;
        		else
					throw new MigratorException( Translator.Format("ERR_CANNOT_CONNECT_TO_DB_ON_ZALNOTOR", this.DisplayName), e );
			}
        }

        /// <summary>
        /// Same sequence as CheckRestoreConnection, but stores BackupDbVersion and also checks that
        /// this server's backups can be restored to RestoreDbVersion.
        /// </summary>
        public void CheckBackupConnection (DatabaseMigratorParameters dbParams)
        {
			try
			{
                DbLogger.Debug("CheckBackupConnection start");
                ResetDatabaseInfo();
                LoadParemeters(dbParams);
               
                checkDatabaseType();
                
                DbProvider provider = DbProvider.GetDbProviders (DataBaseType);
				
				provider.Connect (ConnectionParams);
                try
                {
                    if(provider.Connected == false)
                        throw new DbProviderConnectException( Translator.GetString("ERR_DB_NOT_CONNECTED") );

                    dbParams.BackupDbVersion = provider.Version;

                    DbLogger.Debug(String.Format("CheckBackupConnection RestoreDbVersion='{0}', BackupDbVersion='{1}' on '{2}'", dbParams.RestoreDbVersion, dbParams.BackupDbVersion, provider.DisplayName));

                    // When no restore check has set RestoreDbVersion, the version compatibility
                    // test is skipped.
                    if (dbParams.RestoreDbVersion != null)
                    {
                        if (!provider.CanRestoreToVersion(dbParams.RestoreDbVersion))
                            throw new MigratorException(Translator.Format("ERR_DB_VERSION", provider.DisplayName, dbParams.BackupDbVersion, dbParams.RestoreDbVersion));
                    }

                    provider.CheckAdditionalInfo();
                }
                finally
                {
                	provider.Disconnect();
                }
			}
			catch (Exception e)
			{
                Msc.HandleException(e, false, true);
				if( e is DbProviderDatabaseAdditionalInfoRequiredException )
					throw new DbProviderDatabaseAdditionalInfoRequiredException( Translator.Format("ERR_ADDINFO_FOR_BACKUP", DisplayName, e.Message), e  );
				else if(e is MigratorException)
					throw e;
				else
					throw new MigratorException( Translator.Format("ERR_CANNOT_CONNECT_TO_DB", this.DisplayName), e );
			}
        }
    }
}
