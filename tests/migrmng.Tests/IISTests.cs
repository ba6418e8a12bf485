using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The IIS source platform over the metabase stand-in (out/iis, laid out by stubs/iis/setup.part):
	/// sites 1 main.test (the default site), 2 example.test (FTP site 2 too), 3 sample.test.
	/// </summary>
	public class IISTests
	{
		private const string PlatformId = "{63ABF3F1-DFE5-481b-9B37-1F9EA8515DF7}";
		private static readonly string IisDir = Path.Combine(Migrmng.Root, "out", "iis");

		/// <summary>
		/// A fresh dump directory with the scout deployed and the IIS platform selected.
		/// </summary>
		private static string session(string host)
		{
			string dump = Migrmng.NewDumpDirectory();
			string output;
			Assert.Equal(0, Migrmng.Run(out output, "--deploy-scout", host == null ? "--system-type=inplace" : "--host=" + host, "--dump-directory=" + dump));
			Assert.Equal(0, Migrmng.Run(out output, "--select-platform", "--platform=" + PlatformId, "--dump-directory=" + dump));
			return dump;
		}

		private static string run(int expected, string dump, params string[] args)
		{
			return Migrmng.RunIn(dump, expected, args);
		}

		private static string tar(string options, string archive)
		{
			string output;
			Assert.Equal(0, Migrmng.Exec("tar", options + " \"" + archive + "\"", out output));
			return output;
		}

		[Fact]
		public void PlatformIsListedAndDetected()
		{
			string output;
			Assert.Equal(0, Migrmng.Run(out output, "--get-platforms", "--dump-directory=" + Migrmng.NewDumpDirectory()));
			Assert.Contains("<id>" + PlatformId + "</id><name>IIS 6.0</name>", output);
			string dump = Migrmng.NewDumpDirectory();
			run(0, dump, "--deploy-scout", "--system-type=inplace");
			Assert.Contains("<panel name=\"IIS 6.0\" id=\"" + PlatformId + "\"", run(0, dump, "--get-host-info"));
		}

		[Fact]
		public void GetAccountsGivesOneDomainPerNamedSite()
		{
			string accounts = run(0, session(null), "--get-accounts");
			Assert.Contains("<domain name=\"example.test\"", accounts);
			Assert.Contains("<domain name=\"sample.test\"", accounts);
			Assert.Contains("<domain name=\"main.test\"", accounts);
		}

		[Fact]
		public void SelectAccountsByDomainsAndByFile()
		{
			string dump = session(null);
			run(0, dump, "--select-accounts", "--domains=example.test");
			string file = Path.Combine(dump, "accounts.xml");
			File.WriteAllText(file, "<accountslist><account name=\"IISDomains\"><domain name=\"sample.test\"/></account></accountslist>");
			run(0, dump, "--select-accounts", "--accounts-file=" + file);
			// A site the metabase lacks fails the selection.
			File.WriteAllText(file, "<accountslist><account name=\"IISDomains\"><domain name=\"nosuch.test\"/></account></accountslist>");
			Assert.Contains("An unknown error occurred", run(255, dump, "--select-accounts", "--accounts-file=" + file));
		}

		[Fact]
		public void SelectingMoreSitesThanTheLicenceAllowsIsReported()
		{
			string dump = session("127.0.0.1");
			string log = Path.Combine(Migrmng.Pmm, "logs", "Migration.log");
			long start = new FileInfo(log).Length;
			run(0, dump, "--select-accounts", "--domains=example.test,sample.test");
			using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Seek(start, SeekOrigin.Begin);
				Assert.Contains("The license key allows 1 domains", new StreamReader(stream).ReadToEnd());
			}
		}

		[Fact]
		public void IpMapIsGivenAndSet()
		{
			string dump = session(null);
			run(0, dump, "--select-accounts", "--domains=example.test");
			string map = run(0, dump, "--get-ip-map");
			Assert.Contains("<source>127.0.0.1</source><destination />", Regex.Replace(map, ">\\s+<", "><"));
			string file = Path.Combine(dump, "map.xml");
			File.WriteAllText(file, map.Replace("<destination />", "<destination>192.0.2.7</destination>"));
			run(0, dump, "--set-ip-map", "--map-file=" + file);
			Assert.Contains("<destination>192.0.2.7</destination>", run(0, dump, "--get-ip-map"));
		}

		[Fact]
		public void BackupHoldsStructureMappingAndOneArchivePerSite()
		{
			string dump = session(null);
			run(0, dump, "--select-accounts", "--domains=example.test,sample.test");
			run(0, dump, "--backup", "--preserve-dump");
			string native = Path.Combine(dump, "Main", "NativeDump");
			Assert.Contains("structure.xml", tar("tzf", Path.Combine(native, "objects", "structure.tgz")));
			// Each site's virtual directories point into its own folder of the archive, also when
			// another site follows it.
			Assert.Contains("DataPath=\"example.test/ROOT/docs\"", tar("xzOf", Path.Combine(native, "objects", "structure.tgz")));
			// The mapping names the folder the site's archive really holds.
			Assert.Contains("<domain_httpdocs>example.test/ROOT</domain_httpdocs>", tar("xzOf", Path.Combine(native, "hosting service", "mapping.tgz")));
			string site = tar("tzf", Path.Combine(native, "hosting service", "example.test.tgz"));
			Assert.Contains("example.test/ROOT/index.html", site);
			Assert.Contains("example.test/ROOT/docs/readme.txt", site);
			Assert.Contains("sample.test/ROOT/index.html", tar("tzf", Path.Combine(native, "hosting service", "sample.test.tgz")));
		}

		[Fact]
		public void BackupWithoutDownloadThenDownload()
		{
			string dump = session(null);
			run(0, dump, "--select-accounts", "--domains=sample.test");
			run(0, dump, "--backup", "--nodownload", "--preserve-dump");
			run(0, dump, "--download", "--preserve-dump");
			Assert.Contains("sample.test/ROOT/index.html", tar("tzf", Path.Combine(dump, "Main", "NativeDump", "hosting service", "sample.test.tgz")));
			// The selection reaches the agent through the transformer: the one site alone is dumped.
			XmlDocument structure = new XmlDocument();
			structure.LoadXml(tar("xzOf", Path.Combine(dump, "Main", "NativeDump", "objects", "structure.tgz")));
			XmlNodeList dumped = structure.SelectNodes("//IISWebService/IISWebServer/@Name");
			Assert.Equal(1, dumped.Count);
			Assert.Equal("sample.test", dumped[0].Value);
		}

		[Fact]
		public void InplaceStepsAroundTheBackup()
		{
			string dump = session(null);
			run(0, dump, "--select-accounts", "--domains=sample.test");
			run(0, dump, "--prepare-inplace-migration");
			run(0, dump, "--afterbackupsuccess");
			// The IIS platform cannot be uninstalled.
			Assert.Contains("Unable to uninstall the platform", run(255, dump, "--uninstallplatform"));
		}

		/// <summary>
		/// The before-restore command removes the migrated sites (web and FTP), their content and the
		/// pool they emptied from the stand-in, and keeps the default site 1 and the others. Only the platform's effect is checked: the exit code depends on the
		/// restore manager that runs after it.
		/// </summary>
		[Fact]
		public void BeforeRestoreRemovesTheMigratedSitesButKeepsSiteOne()
		{
			string saved = Migrmng.NewDumpDirectory();
			ForeignMigratorCore.FileUtils.CopyDirectory(IisDir, saved, true);
			try
			{
				string dump = session(null);
				run(0, dump, "--select-accounts", "--domains=main.test,example.test");
				run(0, dump, "--backup", "--nodownload", "--preserve-dump");
				string output;
				Migrmng.Run(out output, Migrmng.BeforeRestoreCommand, "--dump-directory=" + dump);
				string metabase = File.ReadAllText(Path.Combine(IisDir, "inetsrv", "MetaBase.xml"));
				Assert.DoesNotContain("\"/LM/W3SVC/2\"", metabase);
				Assert.DoesNotContain("\"/LM/MSFTPSVC/2\"", metabase);
				Assert.DoesNotContain("ExamplePool", metabase);
				Assert.Contains("\"/LM/W3SVC/1\"", metabase);
				Assert.Contains("\"/LM/W3SVC/3\"", metabase);
				Assert.False(Directory.Exists(Path.Combine(IisDir, "content", "sites", "example.test", "wwwroot")));
				Assert.True(File.Exists(Path.Combine(IisDir, "content", "wwwroot", "iisstart.htm")));
				Assert.True(File.Exists(Path.Combine(IisDir, "content", "sites", "sample.test", "wwwroot", "index.html")));
			}
			finally
			{
				Directory.Delete(IisDir, true);
				ForeignMigratorCore.FileUtils.CopyDirectory(saved, IisDir, true);
			}
		}

	}
}
