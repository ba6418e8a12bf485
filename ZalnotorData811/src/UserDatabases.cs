/*
 * Lists database servers and database user logins of one server type from the panel's MySQL
 * tables. GetDbServersList looks up the default server id in the misc table, then reads each
 * matching server row and marks the row whose id equals that default. GetDBUsersList fills a join
 * query with the lowercase type name and hands it to the inherited getDBUsersList.
 */
using System.Collections.Specialized;
using ForeignMigratorCore.ZalnotorData;
using psaobsolete;

namespace ZalnotorData811
{
	public class UserDatabases : DraraNix.UserDatabases
	{
		/// <summary>
		/// {0} gets the enum name exactly as ToString gives it, for example "MySQL", with no
		/// lowercasing.
		/// </summary>
		private const string c_sqlSelectDBServersByType =
			"SELECT "+
			"`id`, "+
			"`host`, "+
			"`port`, "+
			"`type`, "+
			"`admin_login`, "+
			"`admin_password` "+
			"FROM `DatabaseServers` WHERE `type` = '{0}'";
		private const string c_sqlSelectDefaultMSSQLServer = "SELECT `val` FROM misc WHERE `param` = 'default_server_mssql'";
		private const string c_sqlSelectDefaultMySQLServer = "SELECT `val` FROM misc WHERE `param` = 'default_server_mysql'";
		/// <summary>
		/// Returns logins of all users on databases hosted by any server of the given type; {0}
		/// gets the lowercase type name.
		/// </summary>
		private const string m_sqlSelectDBUsersByDbId =
			"SELECT db_users.`login` "+
			"FROM (data_bases INNER JOIN db_users ON data_bases.`id` = db_users.db_id) INNER JOIN DatabaseServers ON data_bases.db_server_id = DatabaseServers.`id` "+
			"WHERE DatabaseServers.type='{0}'";

		public UserDatabases(PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory)
			: base(db, zalnotorObjectFactory)
		{ }

		public override ZalnotorDBServerInfo[] GetDbServersList(ZalnotorDBServerType dbServerType)
		{
			// Fetched first so each row can be compared; for types other than MSSQL and MySQL it
			// is null, so no row gets the default flag.
			string defaultDBServerId = getDefaultDBServerId(dbServerType);
			System.Collections.ArrayList dbServerInfoList = new System.Collections.ArrayList();
			using(PSAMySQLRecordSet rs = Db.query(string.Format(c_sqlSelectDBServersByType, dbServerType)))
			{
				while (rs.next())
				{
					ZalnotorDBServerInfo dbServerInfo = new ZalnotorDBServerInfo();
					// Columns are read by position in the SELECT list's order, so reordering that
					// list shifts every field.
					dbServerInfo.Id = rs[0];
					dbServerInfo.Host = rs[1];
					dbServerInfo.Port = rs[2];
					dbServerInfo.Type = rs[3];
					dbServerInfo.User = rs[4];
					dbServerInfo.Password = rs[5];
					dbServerInfo.IsDefualt = rs[0].Equals(defaultDBServerId);

					dbServerInfoList.Add(dbServerInfo);
				}
			}
			return (ZalnotorDBServerInfo[])dbServerInfoList.ToArray(typeof(ZalnotorDBServerInfo));
		}

		public override StringCollection GetDBUsersList(ZalnotorDBServerType dbServerType)
		{
			// For example MSSQL becomes "mssql" before it goes into the WHERE clause.
			string dbUsersSql = string.Format(m_sqlSelectDBUsersByDbId, dbServerType.ToString().ToLower());
			return getDBUsersList(dbUsersSql);
		}

		private string getDefaultDBServerId(ZalnotorDBServerType dbServerType)
		{
			string sqlSelectDefaultServer = null;
			switch (dbServerType)
			{
				case ZalnotorDBServerType.MSSQL:
					sqlSelectDefaultServer = c_sqlSelectDefaultMSSQLServer;
					break;
				case ZalnotorDBServerType.MySQL:
					sqlSelectDefaultServer = c_sqlSelectDefaultMySQLServer;
					break;
				default:
					return null;
			}
			using(PSAMySQLRecordSet rs = Db.query(sqlSelectDefaultServer))
			{
				// Only the first row is used; null when the misc setting is absent.
				return rs.next() ? rs[0] : null;
			}
		}
	}
}
