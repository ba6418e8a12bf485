using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The FTP jobs through the program, from the FTP sites of the IIS stand-in (out/iis,
	/// stubs/iis: example.test anonymous with two virtual folders, sample.test with the isolated
	/// users alice and bob) into two panel domains of the stand-in.
	/// </summary>
	public class FtpTests
	{
		private const string Platform = "{DD37DDBC-F30D-4114-88E8-CEB4E5C35CDA}";
		private static readonly string Vhosts = Path.Combine(Migrmng.Root, "out", "panel", "vhosts");

		[Fact]
		public void ListedDomainsMigrateToTheMappedPanelDomains()
		{
			string dump = start();
			try
			{
				string output;
				Assert.Equal(0, Migrmng.Run(out output, "--getftpdomains", "--dump-directory=" + dump));
				Assert.Contains("<Accounts client=\"\"><domain name=\"example.test\" count=\"1\" /><domain name=\"sample.test\" count=\"2\" /></Accounts>", output);
				setMap(dump, "<Domain srcName=\"example.test\" destName=\"ftpone.test\"/><Domain srcName=\"*\" destName=\"ftptwo.test\"/>");
				Assert.Equal(0, Migrmng.Run(out output, "--migrate", "--dump-directory=" + dump));

				// The anonymous site is the anonymous FTP of its domain: the root and the two
				// virtual folders under anon_ftp/pub.
				Assert.Equal("true\tfalse\n", sql("SELECT status, incoming FROM anon_ftp WHERE dom_id = " + domainId("ftpone.test")));
				Assert.Equal("FTP file list of example.test\n", read("ftpone.test", "anon_ftp/pub/pub/files/list.txt"));
				Assert.Equal("uploaded to example.test\n", read("ftpone.test", "anon_ftp/pub/incoming/upload.txt"));
				Assert.True(File.Exists(Path.Combine(Vhosts, "ftpone.test", "anon_ftp", "pub", "pub.txt")));
				// The isolated users are FTP users of the other domain, their homes under ftp_users.
				Assert.Equal("alice\t" + Path.Combine(Vhosts, "ftptwo.test", "ftp_users", "alice") + "\t3\nbob\t" + Path.Combine(Vhosts, "ftptwo.test", "ftp_users", "bob") + "\t3\n", users("ftptwo.test"));
				Assert.Equal("alice's report\n", read("ftptwo.test", "ftp_users/alice/reports/q1.txt"));
				Assert.Equal("bob's notes\n", read("ftptwo.test", "ftp_users/bob/notes.txt"));
			}
			finally
			{
				cleanup();
			}
		}

		/// <summary>
		/// --backup then --restore of sample.test only, into a panel where alice is an FTP user of
		/// the other domain: as MergeExistingUsers says, she keeps her account and home and gets this
		/// domain too; her file already there is kept (ExistingContent Skip).
		/// </summary>
		[Fact]
		public void RestoreMergesAUserOfAnotherDomain()
		{
			string dump = start();
			try
			{
				string home = Path.Combine(Vhosts, "ftpone.test", "ftp_users", "alice");
				Directory.CreateDirectory(Path.Combine(home, "reports"));
				File.WriteAllText(Path.Combine(home, "reports", "q1.txt"), "kept\n");
				sql("INSERT INTO accounts (type, password) VALUES ('plain', 'alice-pw'); " +
					"INSERT INTO sys_users (login, account_id, home) SELECT 'alice', MAX(id), '" + home + "' FROM accounts; " +
					"INSERT INTO ftp_users (dom_id, sys_user_id, permission) SELECT " + domainId("ftpone.test") + ", MAX(id), '1' FROM sys_users;");
				string output;
				setMap(dump, "<Domain srcName=\"sample.test\" destName=\"ftptwo.test\"/>");
				Assert.Equal(0, Migrmng.Run(out output, "--backup", "--dump-directory=" + dump));
				Assert.Equal(0, Migrmng.Run(out output, "--restore", "--dump-directory=" + dump));

				Assert.Equal("alice\t" + home + "\t1\nalice\t" + home + "\t3\nbob\t" + Path.Combine(Vhosts, "ftptwo.test", "ftp_users", "bob") + "\t3\n",
					users("ftpone.test") + users("ftptwo.test"));
				Assert.Equal("alice-pw\n", sql("SELECT a.password FROM accounts a JOIN sys_users s ON s.account_id = a.id WHERE s.login = 'alice'"));
				Assert.Equal("kept\n", File.ReadAllText(Path.Combine(home, "reports", "q1.txt")));
				Assert.Equal("bob's notes\n", read("ftptwo.test", "ftp_users/bob/notes.txt"));
				Assert.Equal("0\n", sql("SELECT COUNT(*) FROM anon_ftp WHERE dom_id = " + domainId("ftpone.test")));
			}
			finally
			{
				cleanup();
			}
		}

		/// <summary>
		/// A domain with no users is written as an empty element: the restore reads it alone and
		/// goes on with the next domain and its user.
		/// </summary>
		[Fact]
		public void DumpReadsAnEmptyDomainApartFromTheNext()
		{
			ForeignMigratorCore.DumpDescription desc = new ForeignMigratorCore.DumpDescription();
			desc.m_RemoteNativeDumpDirectory = desc.m_LocalTransformedDumpDirectory = Migrmng.NewDumpDirectory();
			FTPMigrMng.FtpDumper dumper = new FTPMigrMng.FtpDumper(desc);
			dumper.BeginDump(true);
			foreach (string name in new string[] { "empty.test", "full.test" })
			{
				FTPMigrMng.FtpDomain domain = new FTPMigrMng.FtpDomain(name);
				if (name == "full.test")
					domain.FtpUsers.Add(new FTPMigrMng.FtpUser("carol", "carol-pw"));
				dumper.BeginBackupDomain(domain);
				dumper.EndBackupDomain(domain, false);
			}
			dumper.EndDump();

			dumper.BeginRestore();
			FTPMigrMng.FtpDomain first = dumper.NextDomain();
			FTPMigrMng.FtpDomain second = dumper.NextDomain();
			Assert.Null(dumper.NextDomain());
			dumper.EndRestore();
			Assert.Equal("empty.test", first.DomainName);
			Assert.Equal(0, first.FtpUsers.Count);
			Assert.Equal("full.test", second.DomainName);
			Assert.Equal("carol", second.FtpUsers[0].Name);
		}

		private static string start()
		{
			cleanup();
			sql("INSERT INTO clients (login) VALUES ('ftpmigrclient'); " +
				"INSERT INTO domains (name, cl_id) SELECT 'ftpone.test', id FROM clients WHERE login = 'ftpmigrclient'; " +
				"INSERT INTO domains (name, cl_id) SELECT 'ftptwo.test', id FROM clients WHERE login = 'ftpmigrclient';");
			string dump = Migrmng.NewDumpDirectory();
			string output;
			Assert.Equal(0, Migrmng.Run(out output, "--deploy-scout", "--system-type=inplace", "--dump-directory=" + dump));
			Assert.Equal(0, Migrmng.Run(out output, "--select-platform", "--platform=" + Platform, "--dump-directory=" + dump));
			return dump;
		}

		private static void setMap(string dump, string domains)
		{
			string map = Path.Combine(dump, "ftpmap.xml");
			File.WriteAllText(map, "<Domains>" + domains + "</Domains>");
			string output;
			Assert.Equal(0, Migrmng.Run(out output, "--setftpmap", "--map-file=" + map, "--dump-directory=" + dump));
		}

		/// <summary>
		/// Login, home and permission of the domain's FTP users, by login.
		/// </summary>
		private static string users(string domain)
		{
			return sql("SELECT s.login, s.home, f.permission FROM ftp_users f JOIN sys_users s ON s.id = f.sys_user_id WHERE f.dom_id = " + domainId(domain) + " ORDER BY s.login");
		}

		private static string domainId(string domain)
		{
			return sql("SELECT id FROM domains WHERE name = '" + domain + "'").Trim();
		}

		private static string read(string domain, string path)
		{
			return File.ReadAllText(Path.Combine(Vhosts, domain, path));
		}

		/// <summary>
		/// Removes the two panel domains, their FTP rows and their folders.
		/// </summary>
		private static void cleanup()
		{
			sql("DELETE a FROM accounts a JOIN sys_users s ON s.account_id = a.id WHERE s.home LIKE '" + Vhosts + "/ftpone.test/%' OR s.home LIKE '" + Vhosts + "/ftptwo.test/%'; " +
				"DELETE FROM sys_users WHERE home LIKE '" + Vhosts + "/ftpone.test/%' OR home LIKE '" + Vhosts + "/ftptwo.test/%'; " +
				"DELETE f FROM ftp_users f JOIN domains d ON d.id = f.dom_id WHERE d.name IN ('ftpone.test', 'ftptwo.test'); " +
				"DELETE f FROM anon_ftp f JOIN domains d ON d.id = f.dom_id WHERE d.name IN ('ftpone.test', 'ftptwo.test'); " +
				"DELETE FROM domains WHERE name IN ('ftpone.test', 'ftptwo.test'); DELETE FROM clients WHERE login = 'ftpmigrclient';");
			foreach (string domain in new string[] { "ftpone.test", "ftptwo.test" })
			{
				if (Directory.Exists(Path.Combine(Vhosts, domain)))
					Directory.Delete(Path.Combine(Vhosts, domain), true);
			}
		}

		/// <summary>
		/// Runs SQL on the panel database of the stand-in; rows come back tab-separated.
		/// </summary>
		private static string sql(string statements)
		{
			return Migrmng.PanelSql(statements);
		}
	}
}
