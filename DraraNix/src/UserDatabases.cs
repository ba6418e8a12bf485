using System;
using System.Collections;
using System.Collections.Specialized;
using ForeignMigratorCore;
using ForeignMigratorCore.ZalnotorData;
using ForeignMigratorCore.Logger;
using PMMPsaTasks;
using psaobsolete;

namespace DraraNix
{
	public class UserDatabases : ZalnotorDbObjects, IUserDatabases
	{
		// High level database queries
		private const string m_sqlSelectDatabaseByDomainName = "select data_bases.id from domains, data_bases where domains.name='{0}' and data_bases.dom_id=domains.id";
		private const string m_sqlSelectDatabaseByDomainId = "select data_bases.id from domains, data_bases where domains.id={0} and data_bases.dom_id=domains.id";
		private const string m_sqlSelectDatabaseByDbId = "select id from data_bases where id={0}";
		/// <summary>
		/// Lists the login of every user attached to any database of the given type. A login whose
		/// user belongs to several such databases appears once per database.
		/// </summary>
		private const string m_sqlSelectDBUsersByDbId = "select `login` from `db_users` inner join `data_bases` on `db_users`.`db_id` = `data_bases`.`id` where `data_bases`.`type`='{0}'";
		
		/// <summary>
		/// Initializes a new instance of the <see cref="UserDatabases"/> class.
		/// </summary>
		/// <param name="db">PSAMySQLDatabase object</param>
		/// <param name="zalnotorObjectFactory">IZalnotorObjectFactory object</param>
		protected internal UserDatabases(PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory) : base(db, zalnotorObjectFactory) {}

		/// <summary>
		/// Escapes a value for use inside a quoted MySQL string literal.
		/// </summary>
		/// <param name="value">Value to escape</param>
		/// <returns>Escaped value</returns>
		private static string escapeSqlString(string value)
		{
			if (value == null)
			{
				return null;
			}
			// Backslashes are doubled before quotes are escaped. If the order were reversed, the
			// backslash added for a quote would itself be doubled, and the quote would end the
			// literal. For example, O'Neil becomes O\'Neil.
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Returns all domain databases by the domain name.
		/// </summary>
		/// <param name="DomainName">Domain name</param>
		/// <returns>IUserDatabase[]</returns>
		public IUserDatabase[] GetDomainDatabases(string DomainName)
		{
			ArrayList dbs = new ArrayList();
			// The domain name is escaped because it is placed inside a quoted literal. Numeric IDs
			// in the other queries are formatted from int and need no escaping.
			using (PSAMySQLRecordSet recordSet = Db.query(string.Format(m_sqlSelectDatabaseByDomainName, escapeSqlString(DomainName))))
			{
				while (recordSet.next()) 
				{
					dbs.Add(new UserDatabase(int.Parse(recordSet[0]), Db, m_zalnotorObjectFactory));
				}
			}

			// An empty result gives an empty array, not null.
			return (UserDatabase[])dbs.ToArray(typeof(UserDatabase));
		}
		/// <summary>
		/// Returns all domain databases by the domain ID.
		/// </summary>
		/// <param name="DomainId">Domain ID</param>
		/// <returns>IUserDatabase[]</returns>
		public IUserDatabase[] GetDomainDatabases(int DomainId)
		{
			ArrayList dbs = new ArrayList();
			using (PSAMySQLRecordSet recordSet = Db.query(string.Format(m_sqlSelectDatabaseByDomainId, DomainId)))
			{
				while (recordSet.next()) 
				{
					dbs.Add(new UserDatabase(int.Parse(recordSet[0]), Db, m_zalnotorObjectFactory));
				}
			}

			return (UserDatabase[])dbs.ToArray(typeof(UserDatabase));
		}
		/// <summary>
		/// Gets IUserDatabase object by the database ID.
		/// </summary>
		/// <param name="DatabaseId">Database ID</param>
		/// <returns>IUserDatabase object</returns>
		public IUserDatabase GetDataBase(int DatabaseId)
		{
			using (PSAMySQLRecordSet recordSet = Db.query(string.Format(m_sqlSelectDatabaseByDbId, DatabaseId)))
			{
				// Only the first row is used. Since id is matched exactly, at most one database is
				// expected.
				if (recordSet.next()) 
				{
					return new UserDatabase(int.Parse(recordSet[0]), Db, m_zalnotorObjectFactory);
				}
			}

			// An unknown database ID returns null rather than throwing.
			return null;
		}

		/// <summary>
		/// Gets default connection parameters for a type of the database.
		/// </summary>
		/// <param name="dbType">Type of the database</param>
		/// <param name="hostName">database host name</param>
		/// <param name="userLogin">user login</param>
		/// <param name="userPassword">user password</param>
		/// <param name="connectionPort">database connection port</param>
		/// <exception cref="Exception">if dbType is not supported</exception>
		private void getConnectionParameters(string dbType, out string hostName, out string userLogin, out string userPassword, out string connectionPort)
		{
			// Only the exact lowercase strings "mysql" and "mssql" are accepted. The resulting
			// index 0 or 1 selects the matching slot in every Msc parameter array below, so those
			// arrays must keep MySQL first and MS SQL second.
			int index = dbType == "mysql" ? 0 : dbType == "mssql" ? 1 :-1;

			if (index == -1) 
			{
				throw new Exception("Unsupported type of a database: " + dbType);
			}
			
			hostName = Db.getParam(Msc.miscParamHostConst[index]);
			userLogin = Db.getParam(Msc.miscParamLoginConst[index]);
			userPassword = Db.getParam(Msc.miscParamPasswordConst[index]);
			connectionPort = Db.getParam(Msc.miscParamPortConst[index]);

			// The password is always logged masked.
			Logger.Debug(string.Format("GetConnectionParameters: index = {0}, DB type = {1}, hostName = {2}, userLogin = {3}, userPassword = {4}, connectionPort = {5}", 
				index, dbType, hostName, userLogin, "******", connectionPort));
			
			// Empty or missing panel settings fall back to defaults per type. MySQL gets login
			// "root" and port "3306". MS SQL gets an empty login and a null port. A null password
			// becomes "", but an empty stored password is kept as is.
			hostName = (hostName == null || hostName == "") ? Msc.defaultHostNameConst[index] : hostName;
			// root need to need overriden on Linux/MySQL systems
			userLogin = (userLogin == null || userLogin == "") ? ((index == 0) ? "root" : "") : userLogin;
			userPassword = (userPassword == null) ? "" : userPassword;
			connectionPort = (connectionPort == null || connectionPort == "") ? (index == 0 ? "3306" : null) : connectionPort;
			
			Logger.Debug(string.Format("getConnectionParameters 2: index = {0}, DB type = {1}, hostName = {2}, userLogin = {3}, userPassword = {4}, connectionPort = {5}", 
				index, dbType, hostName, userLogin, "******", connectionPort));
		}

		/// <summary>
		/// Gets the list of available database severs.
		/// </summary>
		/// <param name="dbServerType">Database server type.</param>
		/// <returns>List of available database severs.</returns>
		public virtual ZalnotorDBServerInfo[] GetDbServersList(ZalnotorDBServerType dbServerType)
		{
			// Chenge for 7.0.0. Now we have only one database server which is stored in the DB.
			string hostName, userLogin, userPassword, connectionPort;
			string dbType = null;
			
		    // Any server type other than MSSQL or MySQL leaves dbType null, and
		    // getConnectionParameters then throws "Unsupported type of a database".
		    switch (dbServerType)
			{
				case ZalnotorDBServerType.MSSQL:
				{
					dbType = "mssql";
					break;
				}
				case ZalnotorDBServerType.MySQL:
				{
					dbType = "mysql";
					break;
				}
            }

			getConnectionParameters(dbType, out hostName, out userLogin, out userPassword, out connectionPort);
			ZalnotorDBServerInfo defaultServerInfo = new ZalnotorDBServerInfo();
			defaultServerInfo.Host = hostName;
			defaultServerInfo.User = userLogin;
			defaultServerInfo.Password = userPassword;
			defaultServerInfo.Port = connectionPort;
			defaultServerInfo.Type = dbType;
			defaultServerInfo.IsDefualt = true;

			// Only one server is ever returned, built from the panel's stored parameters and
			// marked as the default.
			return new ZalnotorDBServerInfo[]{defaultServerInfo};
		}

		/// <summary>
		/// Gets the list of database users.
		/// </summary>
		/// <param name="dbServerType">Database server type.</param>
		/// <returns>Database user collection.</returns>
		public virtual StringCollection GetDBUsersList(ZalnotorDBServerType dbServerType)
		{
			// The enum name is lowercased to match data_bases.type, so ZalnotorDBServerType.MySQL
			// becomes 'mysql' and MSSQL becomes 'mssql'. Renaming an enum member changes the value
			// queried.
			string sqlQuery = string.Format(m_sqlSelectDBUsersByDbId, dbServerType.ToString().ToLower());
			return getDBUsersList(sqlQuery);
		}
		
		/// <summary>
		/// Gets the list of database users.  
		/// </summary>
		/// <param name="sqlQuery">SQL query.</param>
		/// <returns>Database user collection.</returns>
		protected StringCollection getDBUsersList(string sqlQuery)
		{
			// Guards the protected entry point that derived classes can call with their own query.
			if (sqlQuery == null || sqlQuery == string.Empty)
			{
				throw new ArgumentException("sqlQuery");
			}
			
			using (PSAMySQLRecordSet recordSet = Db.query(sqlQuery))
			{
				StringCollection dbUsers = new StringCollection();

				// Loop thru all users and add each user to the collection
				while (recordSet.next()) 
				{
					dbUsers.Add(recordSet[0]);
				}
				
				return dbUsers;
			}
		}
	}
}
