using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// Lists the dovecot stand-in's mailboxes as the source accounts in the installed Mail.config for
	/// the tests of one class (no provider can list a TCP server's accounts); the shipped file is put
	/// back afterwards.
	/// </summary>
	public class MailAccountsConfig : IDisposable
	{
		public static readonly string Config = Path.Combine(Migrmng.Pmm, "Platforms", "MailMsgMigrator", "Mail.config");
		private static readonly string Shipped = Path.Combine(Migrmng.Root, "MailMsgMigratorPlatform", "Mail.config");

		public MailAccountsConfig()
		{
			File.WriteAllText(Config, File.ReadAllText(Shipped).Replace("</MailMigrator>",
				"<Accounts>" +
				"<Account Name=\"anna@mailone.test\" Pwd=\"anna-pw\" MailAlias=\"a.smith\" ArEnable=\"true\" ArSubject=\"Away\" ArBody=\"Back on Monday.\" />" +
				"<Account Name=\"ben@mailone.test\" Pwd=\"wrong-pw\" />" +
				"<Account Name=\"carl@mailtwo.test\" Pwd=\"carl-pw\" />" +
				"<Account Name=\"bulk@mailtwo.test\" Pwd=\"bulk-pw\" />" +
				"</Accounts></MailMigrator>"));
		}

		public void Dispose()
		{
			File.Copy(Shipped, Config, true);
		}
	}

	/// <summary>
	/// The mail jobs, run in place against the dovecot stand-in (source, and target of the smart
	/// restore on 127.0.0.1:143) and the panel stand-in.
	/// </summary>
	public class MailJobTests : IClassFixture<MailAccountsConfig>
	{
		internal const string MailPlatform = "{10FB3A3D-BBCC-4270-9B67-28024D279180}";
		private readonly string m_dir = Migrmng.NewDumpDirectory();

		internal static string Run(string dir, int expected, params string[] args)
		{
			return Migrmng.RunIn(dir, expected, args);
		}

		private string run(params string[] args)
		{
			return Run(m_dir, 0, args);
		}

		internal static void SelectMailPlatform(string dir)
		{
			Run(dir, 0, "--deploy-scout", "--host=127.0.0.1", "--system-type=inplace");
			Run(dir, 0, "--select-platform", "--platform=" + MailPlatform);
		}

		private string dumped(string file)
		{
			string[] found = Directory.GetFiles(m_dir, file, SearchOption.AllDirectories);
			Assert.True(found.Length > 0, file + " not in " + m_dir);
			return found[0];
		}

		internal static string Log()
		{
			return File.ReadAllText(Path.Combine(Migrmng.Pmm, "logs", "Migration.log"));
		}

		/// <summary>
		/// Runs SQL on the panel database of the stand-in; rows come back tab-separated.
		/// </summary>
		internal static string Sql(string statements)
		{
			return Migrmng.PanelSql(statements).Trim();
		}

		/// <summary>
		/// Mail platform selected, the configured accounts read, one domain selected, and the
		/// panel client for the restore chosen.
		/// </summary>
		private void prepare(string domain)
		{
			SelectMailPlatform(m_dir);
			run("--getmaildomains");
			run("--selectmaildomains", "--domains=" + domain);
			run("--selectclient=mailclient");
		}

		/// <summary>
		/// Removes the messages after the first count ones of a stand-in folder: the restore APPENDs
		/// to the source mailboxes, which the tests put back as they were.
		/// </summary>
		private static void trim(string user, string password, string folder, int count)
		{
			MailProviderTests.Imap(user, password, "SELECT " + folder, "STORE " + (count + 1) + ":* +FLAGS.SILENT (\\Deleted)", "EXPUNGE");
		}

		/// <summary>"* n EXISTS" of a folder of a stand-in mailbox.</summary>
		private static int exists(string user, string password, string folder)
		{
			string answer = MailProviderTests.Imap(user, password, "SELECT " + folder);
			int end = answer.IndexOf(" EXISTS");
			return int.Parse(answer.Substring(answer.LastIndexOf("* ", end) + 2, end - answer.LastIndexOf("* ", end) - 2));
		}

		[Fact]
		public void GetMailDomainsCountsTheConfiguredAccountsPerDomain()
		{
			SelectMailPlatform(m_dir);
			XmlDocument domains = new XmlDocument();
			domains.LoadXml(run("--getmaildomains").Trim());
			Assert.Equal("2", domains.SelectSingleNode("/Accounts/domain[@name='mailone.test']/@count").Value);
			Assert.Equal("2", domains.SelectSingleNode("/Accounts/domain[@name='mailtwo.test']/@count").Value);
		}

		[Fact]
		public void BackupMailDumpsTheSelectedDomainsAndSkipsAWrongPassword()
		{
			SelectMailPlatform(m_dir);
			run("--getmaildomains");
			run("--selectmaildomains", "--domains=mailone.test");
			int messages = exists("anna@mailone.test", "anna-pw", "INBOX") + exists("anna@mailone.test", "anna-pw", "Projects");
			run("--backupmail");
			XmlDocument index = new XmlDocument();
			index.Load(dumped("MailMigrator.xml"));
			Assert.Equal(messages, index.SelectNodes("/Accounts/Account[@Name='anna@mailone.test']/MessageFile").Count);
			// ben's password is wrong: the provider's own error is logged and the account skipped.
			Assert.Equal(0, index.SelectNodes("/Accounts/Account[@Name='ben@mailone.test']/MessageFile").Count);
			Assert.Contains("The mail server 127.0.0.1:143 refused the login of mail account ben@mailone.test.", Log());
			Assert.Null(index.SelectSingleNode("/Accounts/Account[@Name='carl@mailtwo.test']"));
		}

		[Fact]
		public void RestoreMailPutsAccountsAliasesAndRespondersIntoThePanel()
		{
			prepare("mailone.test");
			int inbox = exists("anna@mailone.test", "anna-pw", "INBOX");
			int projects = exists("anna@mailone.test", "anna-pw", "Projects");
			run("--backupmail");
			try
			{
				run("--restoremail");
			}
			finally
			{
				trim("anna@mailone.test", "anna-pw", "INBOX", inbox);
				trim("anna@mailone.test", "anna-pw", "Projects", projects);
			}
			string mail = "FROM mail m JOIN domains d ON d.id = m.dom_id JOIN clients c ON c.id = d.cl_id WHERE d.name = 'mailone.test' AND c.login = 'mailclient'";
			Assert.Equal("anna\nben", Sql("SELECT m.mail_name " + mail + " ORDER BY m.mail_name"));
			Assert.Equal("anna-pw", Sql("SELECT a.password FROM accounts a JOIN mail m ON m.account_id = a.id JOIN domains d ON d.id = m.dom_id WHERE d.name = 'mailone.test' AND m.mail_name = 'anna'"));
			Assert.Equal("a.smith", Sql("SELECT a.alias FROM mail_aliases a WHERE a.mn_id = (SELECT m.id " + mail + " AND m.mail_name = 'anna')"));
			Assert.Equal("true\tAway\tBack on Monday.", Sql("SELECT r.resp_on, r.subject, r.text FROM mail_resp r WHERE r.mn_id = (SELECT m.id " + mail + " AND m.mail_name = 'anna')"));
		}

		[Fact]
		public void MigrateMailDeliversTheMessagesWithTheirFlags()
		{
			prepare("mailone.test");
			int inbox = exists("anna@mailone.test", "anna-pw", "INBOX");
			int projects = exists("anna@mailone.test", "anna-pw", "Projects");
			try
			{
				run("--migratemail");
				// The stand-in is source and target: the restore APPENDs every dumped message again.
				Assert.Equal(2 * inbox, exists("anna@mailone.test", "anna-pw", "INBOX"));
				Assert.Equal(2 * projects, exists("anna@mailone.test", "anna-pw", "Projects"));
				string flags = MailProviderTests.Imap("anna@mailone.test", "anna-pw", "SELECT Projects", "FETCH " + (projects + 1) + " (FLAGS)");
				Assert.Contains("FLAGS (\\Answered \\Seen", flags);
			}
			finally
			{
				trim("anna@mailone.test", "anna-pw", "INBOX", inbox);
				trim("anna@mailone.test", "anna-pw", "Projects", projects);
			}
		}

		[Fact]
		public void StopMigrateMailFromASecondProcessStopsARunningMigration()
		{
			prepare("mailtwo.test");
			int carl = exists("carl@mailtwo.test", "carl-pw", "INBOX");
			int bulk = exists("bulk@mailtwo.test", "bulk-pw", "INBOX");
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Migrmng.Pmm, "migrmng.exe") + "\" --migratemail \"--dump-directory=" + m_dir + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Migrmng.Root, "out", "registry");
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			string output;
			using (Process migrate = Process.Start(info))
			{
				try
				{
					// bulk@mailtwo.test has 300 messages: stop once the backup is under way.
					DateTime until = DateTime.Now.AddSeconds(60);
					while (Directory.GetFiles(m_dir, "*.msg", SearchOption.AllDirectories).Length < 20 && !migrate.HasExited && DateTime.Now < until)
						Thread.Sleep(200);
					run("--stopmigratemail");
					Assert.True(migrate.WaitForExit(60000));
					output = migrate.StandardOutput.ReadToEnd();
				}
				finally
				{
					if (!migrate.HasExited)
						migrate.Kill();
					// The stop stays set for every process that runs while it is set (the test host too).
					File.Delete(Path.Combine(Path.GetTempPath(), "mailmigrmngfinishevent"));
					trim("carl@mailtwo.test", "carl-pw", "INBOX", carl);
					trim("bulk@mailtwo.test", "bulk-pw", "INBOX", bulk);
				}
			}
			int count = Directory.GetFiles(m_dir, "*.msg", SearchOption.AllDirectories).Length;
			Assert.True(count >= 20 && count < carl + bulk, count + " messages dumped: " + output);
			Assert.Contains("The mail migration was stopped by the user.", Log());
		}
	}

	/// <summary>
	/// The mail jobs that take their accounts from elsewhere than Mail.config: the panel, and the
	/// transformed structure of another platform.
	/// </summary>
	public class MailPanelJobTests
	{
		private readonly string m_dir = Migrmng.NewDumpDirectory();

		[Fact]
		public void GetMailDomainsFromZalnotorReadsTheClientsMailboxes()
		{
			// A panel client with one mailbox; the stand-in's providers cannot list accounts, so
			// the remote source gives none.
			MailJobTests.Sql("INSERT INTO clients (login) SELECT 'mailpanel' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM clients WHERE login = 'mailpanel');" +
				"INSERT INTO domains (name, cl_id) SELECT 'mailpanel.test', id FROM clients WHERE login = 'mailpanel' AND NOT EXISTS (SELECT 1 FROM domains WHERE name = 'mailpanel.test');" +
				"INSERT INTO accounts (type, password) SELECT 'plain', 'dora-pw' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM mail m JOIN domains d ON d.id = m.dom_id WHERE d.name = 'mailpanel.test');" +
				"INSERT INTO mail (mail_name, postbox, dom_id, account_id) SELECT 'dora', 'true', d.id, LAST_INSERT_ID() FROM domains d WHERE d.name = 'mailpanel.test' AND NOT EXISTS (SELECT 1 FROM mail m WHERE m.dom_id = d.id);");
			MailJobTests.SelectMailPlatform(m_dir);
			MailJobTests.Run(m_dir, 0, "--selectclient=mailpanel");
			Assert.Equal("<Accounts client=\"mailpanel\"></Accounts>", MailJobTests.Run(m_dir, 0, "--getmaildomains", "--getfrom=remote").Trim());
			Assert.Equal("<Accounts client=\"mailpanel\"><domain name=\"mailpanel.test\" count=\"1\" /></Accounts>", MailJobTests.Run(m_dir, 0, "--getmaildomains", "--getfrom=zalnotor").Trim());
		}

		[Fact]
		public void MailDataFromDumpWritesTheMailObjectsOfTheTransformedStructure()
		{
			MailJobTests.Run(m_dir, 0, "--deploy-scout", "--host=127.0.0.1", "--system-type=inplace");
			MailJobTests.Run(m_dir, 0, "--select-platform", "--platform={63ABF3F1-DFE5-481b-9B37-1F9EA8515DF7}");
			MailJobTests.Run(m_dir, 0, "--backup");
			// The IIS sites carry no mail: give the first transformed domain a mailbox.
			string tgz = Directory.GetFiles(m_dir, "structure.tgz", SearchOption.AllDirectories).First(f => f.Replace('\\', '/').Contains("/ZalnotorDump/"));
			string dir = Path.Combine(m_dir, "structure");
			Directory.CreateDirectory(dir);
			tar("xzf \"" + tgz + "\" -C \"" + dir + "\"");
			XmlDocument structure = new XmlDocument();
			structure.Load(Path.Combine(dir, "structure.xml"));
			XmlElement domain = (XmlElement)structure.SelectSingleNode("//Domain");
			XmlDocumentFragment box = structure.CreateDocumentFragment();
			box.InnerXml = "<MailBox mail_name=\"dora\" postbox=\"true\"><Account password=\"dora-pw\" /><MailAlias alias=\"d\" /></MailBox>";
			domain.AppendChild(box);
			structure.Save(Path.Combine(dir, "structure.xml"));
			tar("czf \"" + tgz + "\" -C \"" + dir + "\" structure.xml");

			string accounts = Path.Combine(Migrmng.Pmm, "Platforms", "MailMsgMigrator", "accounts." + DateTime.Now.ToString("yyyyMMdd") + ".xml");
			try
			{
				MailJobTests.Run(m_dir, 0, "--maildatafromdump");
				XmlDocument written = new XmlDocument();
				written.Load(accounts);
				XmlElement account = (XmlElement)written.SelectSingleNode("/Accounts/Account");
				Assert.Equal("dora", account.GetAttribute("Name"));
				Assert.Equal(domain.GetAttribute("dom_name"), account.GetAttribute("Domain"));
				Assert.Equal("dora-pw", account.GetAttribute("Pwd"));
				Assert.Equal("d", account.GetAttribute("MailAlias"));
			}
			finally
			{
				File.Delete(accounts);
			}
		}

		private static void tar(string args)
		{
			string output;
			Migrmng.Exec("tar", args, out output);
		}
	}
}
