using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ForeignMigratorCore;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The migration manager (MigrMng75) over the panel stand-in: the state jobs, its state checks,
	/// the elevation path and the licence key limits check.
	/// </summary>
	public class ManagerTests
	{
		// The database platform: always detected, so a scout in place can select it.
		private const string DbPlatform = "{945DB96E-1E5D-4495-B717-23225A31483F}";

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own dump directory.
		/// </summary>
		private readonly string m_dir = Migrmng.NewDumpDirectory();

		private string run(int expected, params string[] args)
		{
			string output;
			// The dump directory is always the last argument, after the caller's own arguments.
			Assert.Equal(expected, Migrmng.Run(out output, append(args, "--dump-directory=" + m_dir)));
			return output;
		}

		private static string[] append(string[] args, string arg)
		{
			string[] all = new string[args.Length + 1];
			args.CopyTo(all, 0);
			all[args.Length] = arg;
			return all;
		}

		private string mainDir
		{
			get { return Path.Combine(m_dir, "Main"); }
		}

		private DumpDescription savedDump()
		{
			// With no --dump-name, the state lives in the Main folder. A named dump uses a folder
			// of that name, as the scout removal test shows.
			using (Stream stream = File.OpenRead(Path.Combine(mainDir, "dump.data")))
			{
				return (DumpDescription)new BinaryFormatter().Deserialize(stream);
			}
		}

		private void deployAndSelectPlatform()
		{
			run(0, "--deploy-scout", "--system-type=inplace");
			run(0, "--select-platform", "--platform=" + DbPlatform);
		}

		[Fact]
		public void GetMigrationStateFollowsTheSteps()
		{
			// The state prints as flag names joined by ", ", for example
			// "ConnectionParametersInitialized, DumpDescriptionInitialized".
			Assert.Equal("UnInitialized", run(0, "--getmigrationstate"));
			run(0, "--deploy-scout", "--system-type=inplace");
			Assert.Equal("ConnectionParametersInitialized", run(0, "--getmigrationstate"));
			run(0, "--select-platform", "--platform=" + DbPlatform);
			Assert.Equal("ConnectionParametersInitialized, DumpDescriptionInitialized", run(0, "--getmigrationstate"));
		}

		[Fact]
		public void SelectedClientAndMigrationParametersAreKeptInTheDump()
		{
			deployAndSelectPlatform();
			run(0, "--selectclient=client1");
			run(0, "--set-migration-parameter", "--parameter=Overwrite", "--value=all");
			DumpDescription dump = savedDump();
			Assert.Equal("client1", dump.m_ClientAccountToRestore);
			Assert.Equal("all", dump.m_MigrationParameters.m_Parameters["Overwrite"]);
			// An empty client clears the selection to null, not to an empty string.
			run(0, "--selectclient=");
			Assert.Null(savedDump().m_ClientAccountToRestore);
		}

		[Fact]
		public void RemoveScoutKeepsTheStateAndClearFilesDeletesThatOfItsDumpName()
		{
			deployAndSelectPlatform();
			run(0, "--remove-scout");
			// Without --clear-files the saved state stays.
			Assert.True(File.Exists(Path.Combine(mainDir, "dump.data")));
			run(0, "--deploy-scout", "--system-type=inplace", "--dump-name=second");
			run(0, "--remove-scout", "--clear-files", "--dump-name=second");
			// Only the named dump's folder is removed; Main is left untouched.
			Assert.False(Directory.Exists(Path.Combine(m_dir, "second")));
			Assert.True(File.Exists(Path.Combine(mainDir, "dump.data")));
			run(0, "--remove-scout", "--clear-files");
			Assert.False(Directory.Exists(mainDir));
			// Once Main is gone, the manager is back at the first state.
			Assert.Equal("UnInitialized", run(0, "--getmigrationstate"));
		}

		[Fact]
		public void CommandsInTheWrongStateGiveTheManagersErrors()
		{
			Assert.Contains("The scout is not deployed", run(255, "--remove-scout"));
			Assert.Contains("The scout is not deployed", run(255, "--get-host-info"));
			// No check of its own: the manager has no dump description yet.
			Assert.Contains("An unknown error occurred", run(255, "--selectclient=client1"));
			run(0, "--deploy-scout", "--system-type=inplace");
			Assert.Contains("No platform is selected", run(255, "--get-accounts"));
			run(0, "--select-platform", "--platform=" + DbPlatform);
			Assert.Contains("A platform is already selected", run(255, "--select-platform", "--platform=" + DbPlatform));
			Assert.Contains("The dump is not prepared", run(255, "--restore"));
		}

		[Fact]
		public void ANonAdminIsRelaunchedThroughThePanelTaskOnlyForTheCommandsThatNeedIt()
		{
			string tasks = Path.Combine(Migrmng.Root, "out", "panel", "admin", "logs", "tasks.log");
			// The tasks log is shared across runs, so only the bytes added after this point count.
			long before = File.Exists(tasks) ? new FileInfo(tasks).Length : 0;
			// The relaunched process is the one that works: it writes the logs and the dump folder.
			chmod("777", m_dir, Path.Combine(Migrmng.Pmm, "logs"), Path.GetDirectoryName(tasks));
			foreach (string log in Directory.GetFiles(Path.Combine(Migrmng.Pmm, "logs")))
				chmod("666", log);

			string output;
			// Run as nobody, the command still reports the manager's own error.
			Assert.Equal(255, runAsNobody(out output, "--remove-scout"));
			Assert.Contains("The scout is not deployed", output);
			// This command needs no relaunch, and it answers as usual.
			Assert.Equal(0, runAsNobody(out output, "--getmigrationstate"));
			Assert.Equal("UnInitialized", output);
			Assert.Equal(255, Migrmng.Run(out output, "--remove-scout", "--dump-directory=" + m_dir));

			string added = File.ReadAllText(tasks).Substring((int)before);
			// Each task line ends with '\n', so the number of newlines is the number of lines
			// added. For example, "x\n" splits into 2 parts, which is 1 line.
			Assert.Equal(1, added.Split('\n').Length - 1);
			Assert.Contains("migrmng.exe --remove-scout --dump-directory=" + m_dir + " --run-under-admin-account", added);
		}

		private int runAsNobody(out string output, params string[] args)
		{
			string command = "env MONO_IOMAP=all MONO_REGISTRY_PATH=\"" + Path.Combine(Migrmng.Root, "out", "registry") + "\" mono \"" + Path.Combine(Migrmng.Pmm, "migrmng.exe") + "\" " + string.Join(" ", args) + " --dump-directory=" + m_dir;
			return Migrmng.Exec("runuser", "-u nobody -- " + command, out output);
		}

		private static void chmod(string mode, params string[] paths)
		{
			string output;
			foreach (string path in paths)
				Assert.Equal(0, Migrmng.Exec("chmod", mode + " \"" + path + "\"", out output));
		}

		private static int panelCount(string table)
		{
			// Under -N -B the answer is the bare count plus a newline.
			return int.Parse(Migrmng.PanelSql("SELECT COUNT(*) FROM " + table).Trim());
		}

		private const string AccountsInfo =
			"<accountslist>" +
			"<account name=\"c1\"><domain name=\"one.test\" mail_names_count=\"2\" web_users_count=\"1\"/><domain name=\"two.test\" mail_names_count=\"1\"/></account>" +
			"<account name=\"c2\"><domain name=\"three.test\" mail_names_count=\"4\" web_users_count=\"3\"/></account>" +
			"</accountslist>";

		/// <summary>
		/// A scout on 127.0.0.1 (not in place) whose accounts are already known, as left by
		/// --get-accounts.
		/// </summary>
		private void writeStateWithAccounts()
		{
			Directory.CreateDirectory(mainDir);
			ConnectionParameters connection = new ConnectionParameters();
			connection.m_HostName = "127.0.0.1";
			connection.m_SystemType = ConnectionParameters.SystemType.Windows;
			DumpDescription dump = new DumpDescription(DbPlatform, new MigrationParameters());
			dump.m_ConnectionParameters = connection;
			dump.m_AccountsInfo = AccountsInfo;
			using (Stream stream = File.Create(Path.Combine(mainDir, "dump.data")))
				new BinaryFormatter().Serialize(stream, dump);
		}

		/// <summary>
		/// Runs the selection and returns what it added to the migration log.
		/// </summary>
		private string selectAndReadLog(params string[] args)
		{
			string log = Path.Combine(Migrmng.Pmm, "logs", "Migration.log");
			long before = File.Exists(log) ? new FileInfo(log).Length : 0;
			run(0, args);
			string text = File.ReadAllText(log);
			// If the log is now shorter than it was, the whole file counts as new.
			return text.Length >= before ? text.Substring((int)before) : text;
		}

		private static void assertLimit(string log, string name, int count)
		{
			// Every limit of the stand-in panel (no licence key) is 1.
			string message = "The license key allows 1 " + name + "; after the migration there would be " + count + ", " + (count - 1) + " more than allowed.";
			// At or below the limit of 1, no message for that name may appear.
			if (count > 1)
				Assert.Contains(message, log);
			else
				Assert.DoesNotContain("The license key allows 1 " + name, log);
		}

		[Fact]
		public void KeyLimitsCountThePanelAndTheSelection()
		{
			writeStateWithAccounts();
			// Subdomains count against the domain limit together with domains.
			int clients = panelCount("clients"), domains = panelCount("domains") + panelCount("subdomains");
			int webUsers = panelCount("web_users"), mailNames = panelCount("mail");

			// Selected accounts count as clients with all their domains.
			string log = selectAndReadLog("--select-accounts", "--accounts=c2");
			// c2 has three.test only, with 4 mail names and 3 web users.
			assertLimit(log, "clients", clients + 1);
			assertLimit(log, "domains", domains + 1);
			assertLimit(log, "web users", webUsers + 3);
			assertLimit(log, "mail names", mailNames + 4);

			// Selected domains alone add no client.
			log = selectAndReadLog("--select-accounts", "--domains=one.test,three.test");
			assertLimit(log, "clients", clients);
			// one.test has 1 web user and 2 mail names, and three.test has 3 and 4. That makes 2
			// domains, 4 web users and 6 mail names.
			assertLimit(log, "domains", domains + 2);
			assertLimit(log, "web users", webUsers + 4);
			assertLimit(log, "mail names", mailNames + 6);

			// An accounts file counts only the domains it selects under the accounts it selects
			// (on accounts not selected before: the file adds to the kept selection).
			writeStateWithAccounts();
			string file = Path.Combine(m_dir, "accounts.xml");
			File.WriteAllText(file, "<accountslist><account name=\"c1\"><domain name=\"two.test\"/></account></accountslist>");
			log = selectAndReadLog("--select-accounts", "--accounts-file=" + file);
			assertLimit(log, "clients", clients + 1);
			// two.test alone adds 1 domain and 1 mail name. It has no web users.
			assertLimit(log, "domains", domains + 1);
			assertLimit(log, "web users", webUsers);
			assertLimit(log, "mail names", mailNames + 1);
		}
	}
}
