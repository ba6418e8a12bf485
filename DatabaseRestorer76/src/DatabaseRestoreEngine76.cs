using System;
using DbMigrMng;
using ForeignMigratorCore;
using psaobsolete;
using Translator = DbMigrMng.Translator;

namespace DatabaseRestorer76
{
	/// <summary>
	/// Restores the selected databases of a database dump into the panel's database server and
	/// records each one, with its users, under the domain the database map gives it.
	/// </summary>
	public class DatabaseRestoreEngine76 : SolveTo.DatabaseRestoreEngine
	{
		/// <summary>
		/// Databases is a ';' list; null or empty means every database in the dump. A database
		/// without a mapped domain, with a domain not selected or not in the panel, or whose name
		/// the panel already has, is skipped.
		/// </summary>
		protected override void doRestoreDatabase(DumpDescription dumpDesc, string Databases)
		{
			DatabaseMigratorParameters dbParams = DatabaseMigratorParameters.GetDatabaseMigratorParameters(dumpDesc);
			DbMigrMng.DbMigrMng mng = new DbMigrMng.DbMigrMng();
			mng.LoadParemeters(dbParams);
			CDumper dumper = new CDumper(dumpDesc);
			if (Databases == null || Databases == String.Empty)
				Databases = dumper.GetDatabaseNamesFromDump();
			PSAMySQLDatabase psaDb = new PSAMySQLDatabase();

			foreach (string name in Databases.Split(';'))
			{
				if (name == String.Empty)
					continue;
				string domain = dbParams.GetDatabaseDomain(name);
				if (domain == null || !dbParams.CanRestoreToDomain(domain))
				{
					DbLogger.Warning(String.Format("Database '{0}' is not mapped to a selected domain and is not restored.", name));
					continue;
				}
				string domainId = selectValue(psaDb, "id", "domains", "name", domain, null, null);
				if (domainId == null)
				{
					DbLogger.Error(String.Format("Domain '{0}' of database '{1}' is not in the panel.", domain, name));
					continue;
				}

				dumper.BeginRestoreDatabase(name);
				string type = dumper.DatabaseType.ToString().ToLower();
				DbUsers dumpUsers = dumper.GetDatabaseUsers();
				dumper.EndRestoreDatabase();
				if (selectValue(psaDb, "id", "data_bases", "name", name, "type", type) != null)
				{
					DbLogger.Admin(Translator.Format("ERR_DB_ALREADY_EXISTS", name, domain));
					DbLogger.RegisterError(new MigratorException(Translator.Format("ERR_DB_ALREADY_EXISTS", name, domain)));
					continue;
				}

				DbUsers users = new DbUsers();
				for (int i = 0; i < dumpUsers.Count; i++)
				{
					string userName = dumpUsers[i].UserName;
					string userPassword = dumpUsers[i].Password;
					checkDbUser(ref userName, ref userPassword);
					users.Add(userName, userPassword);
				}
				mng.RestoreDatabase(dumpDesc, name, users);
				if (Array.IndexOf(mng.GetDatabases(), name) < 0)
				{
					DbLogger.Admin(Translator.Format("ROLLBACK_DOMAIN_DATABASE", name, domain));
					continue;
				}
				recordDatabase(psaDb, name, type, domainId, domain, users);
			}
		}

		private static void recordDatabase(PSAMySQLDatabase psaDb, string name, string type, string domainId, string domain, DbUsers users)
		{
			DbLogger.Admin(Translator.Format("PROCESS_DBDOMAIN_IN_ZALNOTOR", name, domain));
			psaDb.beginTrans();
			try
			{
				QueryBuilder database = new QueryBuilder(psaDb);
				database.add("name", name, true);
				database.add("type", type, true);
				database.add("dom_id", domainId, false);
				long dbId = database.execInsert("data_bases");
				for (int i = 0; i < users.Count; i++)
				{
					QueryBuilder user = new QueryBuilder(psaDb);
					user.add("login", users[i].UserName, true);
					user.add("passwd", users[i].Password, true);
					user.add("db_id", dbId.ToString(), false);
					user.execInsert("db_users");
				}
				psaDb.commitTrans();
			}
			catch (Exception e)
			{
				psaDb.rollbackTrans();
				DbLogger.Admin(Translator.Format("ROLLBACK_DOMAIN_DATABASE", name, domain), e.Message);
				DbLogger.RegisterError(e);
			}
		}

		/// <summary>
		/// The column of the first row of table whose columns equal the values (the second pair
		/// only when given), or null.
		/// </summary>
		private static string selectValue(PSAMySQLDatabase psaDb, string what, string table, string column, string value, string column2, string value2)
		{
			QueryBuilder query = new QueryBuilder(psaDb);
			query.add(column, value, true);
			if (column2 != null)
				query.add(column2, value2, true);
			using (PSAMySQLRecordSet rs = query.query(what, table))
			{
				return rs.next() ? rs[0] : null;
			}
		}
	}
}
