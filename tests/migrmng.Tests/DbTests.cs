using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The database jobs through the program, against the MariaDB of the stand-ins: the source
	/// database srcshop (stubs/db/setup.part) is moved into the panel on the same server, under the
	/// panel domain dbmigr.example that the tests add.
	/// </summary>
	public class DbTests
	{
		private const string Platform = "{945DB96E-1E5D-4495-B717-23225A31483F}";
		private const string Domain = "dbmigr.example";

		[Fact]
		public void SetDbConnectChecksBothServersAndSetsTheBitOfTheSide()
		{
			string dir = connect();
			string output;
			Assert.Equal(255, run(out output, dir, "--setdbconnect", "--dbtype=mysql", "--backupaddress=127.0.0.1", "--backupdblogin=srcadmin", "--backupdbpwd=wrong"));
			Assert.Contains("Cannot connect to the database server 127.0.0.1:3306(MySQL)", output);
			// A login that sees only its own database is asked to be replaced: bit 1 (remote side).
			Assert.Equal(1, run(out output, dir, "--setdbconnect", "--dbtype=mysql", "--backupaddress=127.0.0.1", "--backupdblogin=srcshopuser", "--backupdbpwd=srcshop-pw", "--printerrorcode"));
			Assert.StartsWith("ExitCode=1;", output.Trim());
			Assert.Contains("no global SELECT privilege", output);
		}

		[Fact]
		public void GetDatabasesListsTheSourceAndSetDbMapTakesTheMap()
		{
			string dir = connect();
			string output;
			Assert.Equal(0, run(out output, dir, "--getdatabases"));
			Assert.Contains("<Database Name=\"srcshop\" />", output);
			Assert.DoesNotContain("information_schema", output);
			Assert.Equal(0, run(out output, dir, "--setdbmap", "--map-file=" + map(dir)));
		}

		[Fact]
		public void BackupThenRestoreRecreatesTheDatabaseAndRecordsItOnce()
		{
			string dir = connect();
			string output;
			try
			{
				Assert.Equal(0, run(out output, dir, "--setdbmap", "--map-file=" + map(dir)));
				Assert.Equal(0, run(out output, dir, "--backupdb", "--database=srcshop"));
				string index = File.ReadAllText(Directory.GetFiles(dir, "DbMigrator.xml", SearchOption.AllDirectories)[0]);
				Assert.Contains("<File Name=\"srcshop.mysql.sql.tgz\" />", index);
				Assert.Contains("<User Name=\"srcshopuser\"", index);

				sql("DROP DATABASE srcshop; DROP USER 'srcshopuser'@'%';");
				Assert.Equal(0, run(out output, dir, "--restoredb"));
				assertMigrated();

				// Once the panel has the name, the database is not restored again.
				Assert.Equal(0, run(out output, dir, "--restoredb"));
				Assert.Equal("1", sql("SELECT COUNT(*) FROM psa.data_bases WHERE name = 'srcshop'"));
			}
			finally
			{
				restoreSource();
			}
		}

		[Fact]
		public void MigrateDbMovesTheDatabaseInOneStep()
		{
			string dir = connect();
			string output;
			try
			{
				Assert.Equal(0, run(out output, dir, "--setdbmap", "--map-file=" + map(dir)));
				Assert.Equal(0, run(out output, dir, "--migratedb"));
				assertMigrated();
			}
			finally
			{
				restoreSource();
			}
		}

		/// <summary>
		/// A restore under a longer name than the dumped one: the dump's CREATE DATABASE and USE
		/// statements grow to fit the name, and the copy holds every row.
		/// </summary>
		[Fact]
		public void RestoreUnderALongerNameKeepsTheDumpWhole()
		{
			ForeignMigratorCore.Replication.ReplicatorParams replicatorParams = new ForeignMigratorCore.Replication.ReplicatorParams();
			replicatorParams.dataBaseName = "srcshop";
			replicatorParams.dataBaseType = "mysql";
			replicatorParams.dbHostName = "127.0.0.1";
			replicatorParams.dbConnectionPort = "3306";
			replicatorParams.dbUserLogin = "srcadmin";
			replicatorParams.dbUserPassword = "srcadmin-pw";
			replicatorParams.backupFileName = Path.Combine(Migrmng.NewDumpDirectory(), "srcshop.mysql.sql");
			replicatorParams.customParameters = new System.Collections.Hashtable();
			replicatorParams.customParameters["MySqlBinDir"] = "/usr/bin";
			try
			{
				new ForeignMigratorCore.Replication.DbReplicationManager(replicatorParams).BackupDataBase(false, false);
				replicatorParams.dataBaseNameForRestore = "srcshop_restored";
				new ForeignMigratorCore.Replication.DbReplicationManager(replicatorParams).RestoreDataBase();
				Assert.Equal("3", sql("SELECT COUNT(*) FROM srcshop_restored.orders"));
			}
			finally
			{
				sql("DROP DATABASE IF EXISTS srcshop_restored");
				restoreSource();
			}
		}

		/// <summary>
		/// The rows and the user (with its own password) are on the server, and the panel has the
		/// database with its user under the mapped domain.
		/// </summary>
		private static void assertMigrated()
		{
			Assert.Equal("3", sql("SELECT COUNT(*) FROM srcshop.orders"));
			Assert.Equal("2", mysql("-h127.0.0.1 -usrcshopuser -psrcshop-pw -N -e \"SELECT COUNT(*) FROM srcshop.customers\""));
			Assert.Equal("srcshopuser", sql("SELECT u.login FROM psa.db_users u JOIN psa.data_bases d ON d.id = u.db_id JOIN psa.domains m ON m.id = d.dom_id WHERE d.name = 'srcshop' AND d.type = 'mysql' AND m.name = '" + Domain + "'"));
		}

		/// <summary>
		/// A fresh configuration with the scout in place, the database platform selected and both
		/// connections checked; the panel has the test domain and no record of srcshop.
		/// </summary>
		private static string connect()
		{
			sql("INSERT IGNORE INTO psa.clients (login) VALUES ('dbmigrclient'); " +
				"INSERT IGNORE INTO psa.domains (name, cl_id) SELECT '" + Domain + "', id FROM psa.clients WHERE login = 'dbmigrclient'; " +
				"DELETE u FROM psa.db_users u JOIN psa.data_bases d ON d.id = u.db_id WHERE d.name = 'srcshop'; " +
				"DELETE FROM psa.data_bases WHERE name = 'srcshop';");
			string dir = Migrmng.NewDumpDirectory();
			string output;
			Assert.Equal(0, run(out output, dir, "--deploy-scout", "--host=127.0.0.1", "--login=scout", "--password=scout", "--system-type=inplace"));
			Assert.Equal(0, run(out output, dir, "--select-platform", "--platform=" + Platform));
			Assert.Equal(0, run(out output, dir, "--setdbconnect", "--dbtype=mysql", "--backupaddress=127.0.0.1", "--backupdblogin=srcadmin", "--backupdbpwd=srcadmin-pw", "--checkrestoreconnection", "--restoreaddress=127.0.0.1"));
			return dir;
		}

		private static string map(string dir)
		{
			string file = Path.Combine(dir, "dbmap.xml");
			File.WriteAllText(file, "<Databases><Database Name=\"srcshop\" Domain=\"" + Domain + "\" /></Databases>");
			return file;
		}

		private static int run(out string output, string dir, params string[] args)
		{
			string[] all = new string[args.Length + 1];
			args.CopyTo(all, 0);
			all[args.Length] = "--dump-directory=" + dir;
			return Migrmng.Run(out output, all);
		}

		/// <summary>
		/// Puts the source database back as the setup leaves it, whatever the test did to it.
		/// </summary>
		private static void restoreSource()
		{
			using (Process process = Process.Start(new ProcessStartInfo("bash", "-c \". stubs/db/setup.part\"") { WorkingDirectory = Migrmng.Root, UseShellExecute = false }))
			{
				process.WaitForExit();
			}
		}

		private static string sql(string statements)
		{
			return mysql("-uroot -N psa -e \"" + statements + "\"");
		}

		private static string mysql(string args)
		{
			string output;
			Migrmng.Exec("mysql", args, out output);
			return output.Trim();
		}
	}
}
