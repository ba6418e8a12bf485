/*
 * Opens administrative connections to a Microsoft SQL Server or MySQL host described by a
 * ZalnotorDBServerInfo, and uses them to check whether databases or logins exist and to pick a
 * free login name for a restored database user. BaseDatabaseWoker builds the connections and
 * DatabaseRestoreHelper issues the queries. FixDbUser is the main path: it trims the login and
 * loads the server's logins into m_existingUsersTable. It then loads the known users from
 * IUserDatabases, asks fixDbUserName for a name found in neither, and adds the chosen name to that
 * list. m_dbType and m_existingUsersTable are set by FixDbUser before fixDbUserName and
 * isUserExists read them, and the table is dropped at the end of each call.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

using MySql.Data.MySqlClient;

using MigrModels76;

using RestoreCommon;

using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using ForeignMigratorCore.ZalnotorData;

namespace Restore76Exp
{
    #region BaseDatabaseWoker
    /// <summary>
    /// Summary description for BaseDatabaseWoker.
    /// </summary>
    public class BaseDatabaseWoker
    {
        #region Private constants

        /// <summary>
        /// Port value treated as the default; when Port equals it, openMsSqlConnection leaves the
        /// host without a port suffix.
        /// </summary>
        private const string	c_sqlServerStandardPort		= "1433";
        
        #endregion

        #region Protected members

        /// <summary>
        /// Host, port and credentials shared by every connection opened here and in
        /// DatabaseRestoreHelper.
        /// </summary>
        protected readonly ZalnotorDBServerInfo	m_dbServerInfo;

        #endregion

        #region Constructor and destructor
		
        public BaseDatabaseWoker(ZalnotorDBServerInfo dbServerInfo)
        {
            m_dbServerInfo			= dbServerInfo;
        } 
		
        #endregion

        #region Protected methods

        /// <summary>
        /// Opens a connection to master, first with the stored login and password and, if anything
        /// in that attempt throws, again with Windows integrated security. An exception from the
        /// second Open reaches the caller, and the caller must dispose the returned connection.
        /// </summary>
        protected SqlConnection openMsSqlConnection(string databaseName)
        {
            SqlConnection           conn;
            string                  host;
            string                  connStr;
            string                  alterConnStr;

            host = m_dbServerInfo.Host;
            // A port is appended only when it is set and is neither "0" nor the default; e.g. Host
            // "db1" with Port "1500" gives "db1,1500;Network Library=DBMSSOCN", which also adds
            // the TCP network library keyword to the connection string.
            if (m_dbServerInfo.Port != null && m_dbServerInfo.Port != string.Empty && m_dbServerInfo.Port != "0" && 
                m_dbServerInfo.Port != c_sqlServerStandardPort)
            {
                host                        = m_dbServerInfo.Host + "," + m_dbServerInfo.Port + ";Network Library=DBMSSOCN";
            }

            try
            {
                connStr                     =   "SERVER=" + host +
                                                ";database=master;UID=" + m_dbServerInfo.User +
                                                ";PWD=" + m_dbServerInfo.Password + ";";
                // Logs the same string as connStr but with the password replaced by asterisks.
                LogMng.AddEntry(LogType.TraceLog, "connectionString: " + "SERVER=" + host +
                                                ";database=master;UID=" + m_dbServerInfo.User + ";PWD=*****;");
                conn                        = new SqlConnection(connStr);
                conn.Open();		
            }
            catch
            {
                // Fallback used after any failure of the credential-based attempt, including a
                // failed Open; it holds no password, so it is logged as is.
                alterConnStr                =   "SERVER=" + host +
                                                ";database=master;Integrated Security=SSPI;";
                LogMng.AddEntry(LogType.TraceLog, "connectionString: " + alterConnStr);
                conn                        = new SqlConnection(alterConnStr);
                conn.Open();
            }

            return conn;
        }

        /// <summary>
        /// Connects to the mysql system database with the stored host, port and credentials;
        /// int.Parse throws when Port is null, empty or not numeric, so this path has no default
        /// port.
        /// </summary>
        protected MySqlConnection openMySqlConnection()
        {
            string                  connStr;
            MySqlConnection         conn;

            connStr = string.Format("SERVER={0};PORT={1};UID={2};PASSWORD={3};Database={4}", 
                m_dbServerInfo.Host, int.Parse(m_dbServerInfo.Port),
                m_dbServerInfo.User, m_dbServerInfo.Password, "mysql");
            conn = new MySqlConnection(connStr);
            conn.Open();
		
            return conn;
        }        
        #endregion
    }
    #endregion
    /// <summary>
    /// Summary description for DatabaseRestoreHelper.
    /// </summary>
    public class DatabaseRestoreHelper : BaseDatabaseWoker
    {
        #region Private constants
		
        /// <summary>
        /// mysql.user has one row per user and host pair, so DISTINCT is what lets User serve as
        /// the primary key in getMySqlExistingUsers.
        /// </summary>
        private const string	c_sqlSelectMySqlUsers		= "SELECT DISTINCT User FROM mysql.user";

        #endregion

        #region Private members

        /// <summary>
        /// Names already taken on the SQL Server side as reported by IUserDatabases; reloaded on
        /// each mssql FixDbUser call and extended with the chosen name.
        /// </summary>
        private StringCollection	m_msSqlUsers;
        /// <summary>
        /// MySQL counterpart of m_msSqlUsers, reloaded and extended the same way on each mysql
        /// call.
        /// </summary>
        private StringCollection	m_mySqlUsers;
        /// <summary>
        /// Server logins keyed by name; valid only inside FixDbUser, which fills it before any name
        /// check and drops it afterwards.
        /// </summary>
        private DataTable			m_existingUsersTable			= null;
        /// <summary>
        /// Database type of the current FixDbUser call; isUserExists uses it to choose which list
        /// to search.
        /// </summary>
        private string				m_dbType						= null;

        private IUserDatabases              m_userDatabases;

        #endregion
		
        #region Constructor and destructor

        public DatabaseRestoreHelper(ZalnotorDBServerInfo dbServerInfo, IUserDatabases userDatabases)
            :
            base(dbServerInfo)
        {
            if(userDatabases == null)
                throw new ArgumentNullException("userDatabases");
            m_userDatabases             = userDatabases;
        }
		
        #endregion

        #region Public methods

        /// <summary>
        /// Runs sp_databases and compares each DATABASE_NAME with databaseName by exact,
        /// case-sensitive string equality, stopping at the first match.
        /// </summary>
        public bool IsMsSqlDatabaseExists(string databaseName)
        {
            using (SqlConnection conn = openMsSqlConnection("master"))
            {
                bool                res             = false;
                SqlCommand          sqlCommand      = conn.CreateCommand();
                sqlCommand.CommandType              = CommandType.StoredProcedure;
                sqlCommand.CommandText              = "sp_databases";
                using (SqlDataReader reader         = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    int         ind                 = reader.GetOrdinal("DATABASE_NAME");
                    while (reader.Read())
                    {
                        if (reader.GetString(ind) == databaseName)
                        {
                            res                     = true;
                            break;
                        }
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Same search as IsMsSqlDatabaseExists, using SHOW DATABASES on a MySQL connection and its
        /// Database column.
        /// </summary>
        public bool IsMySqlDatabaseExists(string databaseName)
        {
            using (MySqlConnection conn = openMySqlConnection())
            {
                bool                res             = false;
                MySqlCommand        sqlCommand      = conn.CreateCommand();
                sqlCommand.CommandType              = CommandType.Text;
                sqlCommand.CommandText              = "SHOW DATABASES";
                using (MySqlDataReader reader       = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    int         ind                 = reader.GetOrdinal("Database");
                    while (reader.Read())
                    {
                        if (reader.GetString(ind) == databaseName)
                        {
                            res                     = true;
                            break;
                        }
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Changes dbUser.login in place to a name that fits dbUserMaxLength and is absent from the
        /// server logins and the known users of that type, warning when the name changes. A null
        /// dbUser or dbType is reported to Logger and the method returns without change.
        /// </summary>
        public void FixDbUser(DBUser dbUser, string dbName, string dbType, int dbUserMaxLength)
        {
            if (dbUser == null)
            {
                Logger.RegisterError(new ArgumentNullException("dbUser"));
                return;
            }

            if (dbType == null)
            {
                Logger.RegisterError(new ArgumentNullException("dbType"));
                return;
            }

            // Must be set before fixDbUserName runs, because isUserExists reads it.
            m_dbType						= dbType;
            string  origLogin				= dbUser.login;
			// Example: login "webadministrator" with dbUserMaxLength 10 becomes "webadminis"
			// before any collision check.
			if (dbUser.login.Length > dbUserMaxLength)
            {
                // Резко длинные логины обрезаем до длины, доступмой в данном типе базы
                dbUser.login				= dbUser.login.Substring(0, dbUserMaxLength);
            }

			switch (dbType)
			{
                case "mssql":
					// Server logins and known users must both be loaded before fixDbUserName runs;
					// the chosen name is added afterwards so later calls treat it as taken.
					m_existingUsersTable	= getMsSqlExistingLogins();
                    m_msSqlUsers            = m_userDatabases.GetDBUsersList(ZalnotorDBServerType.MSSQL);
					dbUser.login			= fixDbUserName(dbUser.login);
					m_msSqlUsers.Add(dbUser.login);
					break;
				case "mysql":
					m_existingUsersTable	= getMySqlExistingUsers();
                    m_mySqlUsers            = m_userDatabases.GetDBUsersList(ZalnotorDBServerType.MySQL);
					dbUser.login			= fixDbUserName(dbUser.login);
					m_mySqlUsers.Add(dbUser.login);
					break;
				// For any other type the login is only trimmed, and the error is registered
				// without throwing.
				default:
					Logger.RegisterError(new InvalidOperationException(RL.GetString("ERR_UNKNOWN_DATABASE_TYPE") + dbType));
					break;
			}

			// True when the login was trimmed, renamed or both; the message carries the original
			// and the new name to both the admin and warning logs.
			if (origLogin != dbUser.login)
			{
				string  message				= RL.GetString("WRG_FIX_DB_USER_NAME", 
													dbName, DatabaseUtilities.GetFullDbTypeName(dbType), origLogin, dbUser.login);
				Logger.Admin(message);
				Logger.Warning(message);
			}
			// Drops the loaded login rows so they are not kept between calls; the next call
			// reloads them from the server.
			if (m_existingUsersTable != null)
				m_existingUsersTable.Clear();
			m_existingUsersTable		= null;
        }

		/// <summary>
		/// Queries the server's logins afresh on every call and looks loginName up by the LoginName
		/// key; a null or empty name throws ArgumentException.
		/// </summary>
		public bool IsMSSQLLoginExists(string loginName)
		{
			if (loginName == null || loginName == String.Empty)
				throw new ArgumentException("loginName");
			return (getMsSqlExistingLogins().Rows.Find(loginName) != null);
		}        
        #endregion

        #region Private methods

		/// <summary>
		/// Returns originalName when free; otherwise, for i = 1, 2, ..., drops i trailing
		/// characters and appends numbers from (i-1)*10 to i*10-1. Example: if "bob" is taken it
		/// tries "bo0" to "bo9", then "b10" to "b19", and returns the first name isUserExists
		/// rejects, or null when every candidate is taken.
		/// </summary>
		private string fixDbUserName(string originalName)
		{
			if (!isUserExists(originalName))
			{
                return originalName;
			}

			int			originalLen		= originalName.Length;
			for (short i = 1; i < originalLen; i++)
			{
				string  newUserName		= originalName.Substring(0, originalLen - i);
				for ( decimal j = (i - 1)*(decimal)10; j < (i*(decimal)10); j++ )
				{
					string tmpUserName	 = newUserName + j.ToString();
                    if (!isUserExists(tmpUserName))
                    {
                        return tmpUserName;
                    }
				}
			}
			return null;
		}
        
		/// <summary>
		/// Checks the server logins first, then the known users list for m_dbType, where any type
		/// other than "mssql" uses the MySQL list. Rows.Find follows the DataTable's case rules,
		/// which by default ignore case, while StringCollection.Contains is case-sensitive.
		/// </summary>
		private bool isUserExists(string userName)
		{
			if (m_existingUsersTable.Rows.Find(userName) != null)
				return true;
			if (m_dbType == "mssql")
				return (m_msSqlUsers.Contains(userName));
			else
				return (m_mySqlUsers.Contains(userName));
		}

        /// <summary>
        /// Runs sp_helplogins into a DataSet and takes whichever result set has a SID column as the
        /// login list, falling back to the second set when the first lacks it.
        /// </summary>
        private DataTable getMsSqlExistingLogins()
        {
            DataSet	    ds				= new DataSet();
            using (SqlConnection  conn  = openMsSqlConnection("master"))
            {
                SqlCommand  sc			= conn.CreateCommand();
                sc.CommandType			= CommandType.StoredProcedure;
                sc.CommandText			= "sp_helplogins";
                SqlDataAdapter da		= new SqlDataAdapter(sc);
                da.Fill(ds);
            }
			DataTable	dt				= ds.Tables[0].Columns.Contains("SID") ? ds.Tables[0] : ds.Tables[1];
			// Removing the table first keeps its rows when ds.Clear empties the remaining tables.
			ds.Tables.Remove(dt);
			ds.Clear();
			// Keying on LoginName enables Rows.Find; setting the key throws if the column holds
			// duplicate names.
			dt.PrimaryKey				= new DataColumn[] { dt.Columns["LoginName"] };
			return dt;
		}

		private DataTable getMySqlExistingUsers()
		{
			DataTable	dt				= new DataTable();
			using (MySqlConnection conn = openMySqlConnection())
			{
				MySqlCommand cmd		= conn.CreateCommand();
				cmd.CommandType			= CommandType.Text;
				cmd.CommandText			= c_sqlSelectMySqlUsers;
				MySqlDataAdapter da		= new MySqlDataAdapter(cmd);
				da.Fill(dt);
			}
			// Keys on the single User column, which the DISTINCT query keeps unique.
			dt.PrimaryKey				= new DataColumn[] { dt.Columns[0] };
			return dt;
		}
		
        #endregion
    }
}
