using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The restore jobs as a user runs them: the site example.test of the IIS stand-in into the
	/// panel stand-in (its database, its vhosts folder, its utilities' log). Each test removes
	/// what the restore put into the panel, before and after.
	/// </summary>
	public class RestoreJobTests : IDisposable
	{
		private const string Iis = "{63ABF3F1-DFE5-481b-9B37-1F9EA8515DF7}";
		private const string Site = "example.test";
		private const string Owner = "r8owner";

		private readonly string m_dir = Migrmng.NewDumpDirectory();
		private readonly string m_vhost = Path.Combine(Migrmng.Root, "out", "panel", "vhosts", Site);
		private readonly string m_utilitiesLog = Path.Combine(Migrmng.Root, "out", "panel", "admin", "logs", "utilities.log");

		public RestoreJobTests()
		{
			removeSite();
		}

		public void Dispose()
		{
			removeSite();
		}

		private void removeSite()
		{
			sql("DELETE r FROM dns_recs r JOIN domains d ON r.dns_zone_id = d.dns_zone_id WHERE d.name = '" + Site + "';" +
				"DELETE z FROM dns_zone z JOIN domains d ON z.id = d.dns_zone_id WHERE d.name = '" + Site + "';" +
				"DELETE h FROM hosting h JOIN domains d ON h.dom_id = d.id WHERE d.name = '" + Site + "';" +
				"DELETE FROM sys_users WHERE login = '" + Site + "';" +
				"DELETE FROM domains WHERE name = '" + Site + "';" +
				"DELETE FROM clients WHERE login IN ('IISDomains', '" + Owner + "') AND id NOT IN (SELECT cl_id FROM domains);");
			if (Directory.Exists(m_vhost))
				Directory.Delete(m_vhost, true);
		}

		private static string sql(string statements)
		{
			return Migrmng.PanelSql(statements).Trim();
		}

		private string run(params string[] args)
		{
			return Migrmng.RunIn(m_dir, 0, args);
		}

		/// <summary>
		/// Scout, platform, the one site, and the IP map that puts it on the panel's 127.0.0.1.
		/// </summary>
		private void prepare()
		{
			run("--deploy-scout", "--host=127.0.0.1", "--system-type=inplace");
			run("--select-platform", "--platform=" + Iis);
			run("--select-accounts", "--domains=" + Site);
			string map = Path.Combine(m_dir, "ipmap.xml");
			File.WriteAllText(map, "<map><shared><ip><source>127.0.0.1</source><destination>127.0.0.1</destination></ip></shared></map>");
			run("--set-ip-map", "--map-file=" + map);
		}

		private long logLength()
		{
			return File.Exists(m_utilitiesLog) ? new FileInfo(m_utilitiesLog).Length : 0;
		}

		private string logSince(long start)
		{
			using (FileStream stream = File.OpenRead(m_utilitiesLog))
			{
				stream.Seek(start, SeekOrigin.Begin);
				return new StreamReader(stream).ReadToEnd();
			}
		}

		[Fact]
		public void MigrateRestoresTheSiteAndASecondRestoreSkipsIt()
		{
			prepare();
			long start = logLength();
			run("--migrate");

			Assert.Equal("IISDomains\tvrt_hst\t127.0.0.1", sql("SELECT c.login, d.htype, ip.ip_address FROM domains d JOIN clients c ON c.id = d.cl_id JOIN hosting h ON h.dom_id = d.id JOIN ip_addresses ip ON ip.id = h.ip_address_id WHERE d.name = '" + Site + "'"));
			Assert.Equal("127.0.0.1", sql("SELECT r.val FROM dns_recs r JOIN domains d ON r.dns_zone_id = d.dns_zone_id WHERE d.name = '" + Site + "' AND r.type = 'A' AND r.host = '" + Site + ".'"));
			Assert.True(File.Exists(Path.Combine(m_vhost, "httpdocs", "index.html")));
			string utilities = logSince(start);
			Assert.Contains("websrvmng --add-vdir --vhost-name=" + Site + " --parent-vdir=/ --vdir-config=<vdir name=\"docs\"", utilities);
			Assert.Contains("dnsmng UPDATE " + Site, utilities);
			Assert.Contains("ftpmng --reconfigure-vhost --vhost-name=" + Site, utilities);
			string history = File.ReadAllText(Path.Combine(Migrmng.Pmm, "logs", "restorehistory.log"));
			Assert.Contains("<domain name=\"" + Site + "\">", history);

			// The domain is the panel's now: the code skips it and the panel keeps one.
			run("--restore");
			Assert.Equal("1", sql("SELECT COUNT(*) FROM domains WHERE name = '" + Site + "'"));
			Assert.Contains("status=\"failed\"", File.ReadAllText(Path.Combine(Migrmng.Pmm, "logs", "restorehistory.log")));
		}

		/// <summary>
		/// In place: the before-restore command clears the site from the IIS stand-in (saved and
		/// laid back here), the restore puts it into the panel, then the platform is configured.
		/// </summary>
		[Fact]
		public void InplaceRestoreAfterTheBeforeRestoreCommand()
		{
			string iis = Path.Combine(Migrmng.Root, "out", "iis");
			string saved = Migrmng.NewDumpDirectory();
			ForeignMigratorCore.FileUtils.CopyDirectory(iis, saved, true);
			try
			{
				prepare();
				run("--backup", "--preserve-dump");
				run(Migrmng.BeforeRestoreCommand);
				Assert.DoesNotContain("\"/LM/W3SVC/2\"", File.ReadAllText(Path.Combine(iis, "inetsrv", "MetaBase.xml")));
				run("--restore");
				run("--configure-platform-in-zalnotor");

				Assert.Equal("IISDomains", sql("SELECT c.login FROM domains d JOIN clients c ON c.id = d.cl_id WHERE d.name = '" + Site + "'"));
				Assert.True(File.Exists(Path.Combine(m_vhost, "httpdocs", "index.html")));
			}
			finally
			{
				Directory.Delete(iis, true);
				ForeignMigratorCore.FileUtils.CopyDirectory(saved, iis, true);
			}
		}


		[Fact]
		public void StepsRestoreIntoTheGivenClient()
		{
			sql("INSERT INTO clients (login, pname) VALUES ('" + Owner + "', 'Site owner')");
			prepare();
			run("--backup", "--nodownload");
			run("--download");
			run("--transform");
			run("--restore", "--use-client=" + Owner);

			Assert.Equal(Owner, sql("SELECT c.login FROM domains d JOIN clients c ON c.id = d.cl_id WHERE d.name = '" + Site + "'"));
			Assert.Equal("0", sql("SELECT COUNT(*) FROM clients WHERE login = 'IISDomains'"));
			Assert.True(File.Exists(Path.Combine(m_vhost, "httpdocs", "index.html")));
		}
	}
}
