using System;
using System.Collections;
using System.IO;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The rules the restore rests on, through the panel engine (Restore76Exp.InplaceRestoreEngine)
	/// against the panel database of the stand-in. The engine reads the panel's settings from the
	/// stand-in registry, so it runs in an application domain of its own based in out/PMM (a fresh
	/// registry store there reads MONO_REGISTRY_PATH), loading the test assembly from its own folder
	/// and not from the test runner's shadow copy.
	/// </summary>
	public class RestoreEngineTests
	{
		private static Hashtable run(string method, params object[] args)
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Migrmng.Root, "out", "registry"));
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = Migrmng.Pmm;
			setup.ConfigurationFile = Path.Combine(Migrmng.Pmm, "migrmng.exe.config");
			AppDomain domain = AppDomain.CreateDomain("restore-engine", null, setup);
			try
			{
				RestoreEngineRunner runner = (RestoreEngineRunner)domain.CreateInstanceFromAndUnwrap(new Uri(typeof(RestoreEngineRunner).Assembly.CodeBase).LocalPath, typeof(RestoreEngineRunner).FullName);
				return runner.Run(method, args);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static string unique()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		[Fact]
		public void LoaderPicksTheRestoreManagerOfThePanelVersion()
		{
			Hashtable seen = run("PickRestoreManagers");

			Assert.Equal("Restore76Exp.RestoreManager", seen["7.6"]);
			Assert.Equal("Restore80Exp.RestoreManager80", seen["8.0"]);
			Assert.Equal("Restore811Exp.RestoreManager", seen["8.1.1"]);
			Assert.Equal("Restore82Exp.RestoreManager", seen["8.2"]);
			Assert.Equal("SolveTo.ZalnotorMigratorRestoreMng", seen["panel"]);
		}

		[Fact]
		public void CommittedDomainGetsItsRowsDnsFoldersAndTheUtilitiesOnceInOrder()
		{
			string name = unique();
			Hashtable seen = run("CommitHostedDomain", "r7" + name, "r7" + name + ".example", "O'Neil\\Shop " + name);

			Assert.Equal("1", seen["domainOfClient"]);
			Assert.Equal("127.0.0.1", seen["dnsA"]);
			Assert.Equal("True", seen["httpdocs"]);
			// Quote and backslash in the name searched are escaped, not taken as SQL.
			Assert.Equal("r7" + name, seen["clientByDisplayName"]);
			Assert.Null(seen["clientByInjection"]);
			// DNS, web server, FTP, then the mail check, each once for the committed domain.
			Assert.Equal("dnsmng UPDATE r7" + name + ".example|websrvmng --reconfigure-vhosts|ftpmng --reconfigure-vhost --vhost-name=r7" + name + ".example|mchk --domains", seen["utilities"]);
		}

		[Fact]
		public void StructureIsRestoredParentFirstWithTheIpMapAndTheNameLimits()
		{
			string name = unique();
			Hashtable seen = run("RestoreSmallDump", name, Migrmng.NewDumpDirectory());

			Assert.Equal("r8" + name + ".example", seen["migrated"]);
			// The site's address and its A record go to the panel address of the IP map.
			Assert.Equal("127.0.0.1", seen["hostingIp"]);
			Assert.Equal("127.0.0.1", seen["dnsA"]);
			// A subdomain comes after the hosting it needs; a dotted name is not one the panel 7.6 takes.
			Assert.Equal("shop", seen["subdomains"]);
			// The database name is cut to 32 characters; the dump name is kept for its content.
			string longName = "db" + name + "_with_a_name_longer_than_the_panel_takes";
			Assert.Equal(longName.Substring(0, 32), seen["database"]);
			Assert.Equal(longName, seen["databaseInDump"]);
			Assert.Equal("u" + name, seen["databaseUser"]);
		}

		[Fact]
		public void RolledBackTransactionLeavesNoRowAndNoUtility()
		{
			string name = unique();
			Hashtable seen = run("RollBackDomain", "r7" + name, "r7" + name + ".example");

			Assert.Equal("0", seen["clients"]);
			Assert.Equal("0", seen["domains"]);
			Assert.Equal("", seen["utilities"]);
		}

		[Fact]
		public void ExistingLoginIsMappedAndItsLimitsGoToOneList()
		{
			string name = unique();
			Hashtable seen = run("MapExistingClient", "r7" + name);

			Assert.Equal("1", seen["clients"]);
			Assert.Equal("Tester " + name, seen["pname"]);
			Assert.Equal("max_box=5;max_dom=2", seen["limits"]);
			Assert.Equal("True", seen["mailClientFound"]);
			Assert.Equal("False", seen["unknownMailClientFound"]);
		}
	}
}
