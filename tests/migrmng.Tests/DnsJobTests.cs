using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The DNS jobs through the program, from the BIND stand-in (out/dns, stubs/dns/setup.part)
	/// into the panel database.
	/// </summary>
	public class DnsJobTests
	{
		private const string Platform = "{6DAC333E-0198-48ad-B3AB-D7B0E2F05F8C}";
		/// <summary>
		/// Records are deleted before their zones because they point at them through dns_zone_id.
		/// Only the .example zones are touched, so other zones of the panel stay.
		/// </summary>
		private const string Cleanup = "DELETE r FROM dns_recs r JOIN dns_zone z ON r.dns_zone_id = z.id WHERE z.name LIKE '%.example'; DELETE FROM dns_zone WHERE name LIKE '%.example';";

		[Fact]
		public void ListedZonesMigrateAsSelectedPrimaryAndSecondary()
		{
			// start() also clears first, in case an earlier run stopped before its finally.
			string dump = start();
			try
			{
				string output;
				Assert.Equal(0, Migrmng.Run(out output, "--getdnsdomains", "--dump-directory=" + dump));
				Assert.Contains("<Accounts client=\"DNSOwnerClient\"><domain name=\"alpha.example\" /><domain name=\"beta.example\" /><domain name=\"gamma.example\" /></Accounts>", output);
				// alpha.example goes as primary and gamma.example as secondary, while beta.example
				// is left out, so it has no row below.
				Assert.Equal(0, Migrmng.Run(out output, "--selectdnsdomains", "--domains=alpha.example", "--secondary=gamma.example", "--dump-directory=" + dump));
				Assert.Equal(0, Migrmng.Run(out output, "--migrate", "--dump-directory=" + dump));

				// Only alpha and gamma appear. The secondary keeps its own email and timers,
				// distinct from the primary's.
				Assert.Equal("alpha.example\tmaster\thostmaster@alpha.example\t10800\t900\t604800\t86400\ngamma.example\tslave\troot@gamma.example\t3600\t900\t604800\t3600\n",
					sql("SELECT name, type, email, refresh, retry, expire, minimum FROM dns_zone WHERE name LIKE '%.example' ORDER BY name"));
				Assert.Equal(
					"A\tapp.dev.alpha.example.\t192.0.2.30\t\n" +
					"A\tmail.alpha.example.\t192.0.2.10\t\n" +
					"A\tns1.alpha.example.\t192.0.2.1\t\n" +
					"A\tns2.alpha.example.\t192.0.2.2\t\n" +
					"A\tsip.alpha.example.\t192.0.2.20\t\n" +
					"CNAME\tftp.alpha.example.\twww.alpha.example.\t\n" +
					"CNAME\twww.alpha.example.\talpha.example.\t\n" +
					"MX\talpha.example.\tmail.alpha.example.\t10\n" +
					"NS\talpha.example.\tns1.alpha.example.\t\n" +
					"NS\talpha.example.\tns2.alpha.example.\t\n" +
					"SRV\t_sip._tcp.alpha.example.\tsip.alpha.example.\t0 5 5060\n" +
					"TXT\talpha.example.\tv=spf1 mx -all\t\n",
					sql("SELECT r.type, r.host, r.val, r.opt FROM dns_recs r JOIN dns_zone z ON r.dns_zone_id = z.id WHERE z.name = 'alpha.example' ORDER BY r.type, r.host"));
				// The secondary zone is created without records of its own.
				Assert.Equal("0\n", sql("SELECT COUNT(*) FROM dns_recs r JOIN dns_zone z ON r.dns_zone_id = z.id WHERE z.name = 'gamma.example'"));
			}
			finally
			{
				// Runs even when an assert fails, so no .example zone is left for the next test.
				sql(Cleanup);
			}
		}

		/// <summary>
		/// --all, then --backup and --restore with an IP map, into a panel that already has one of
		/// the zones: its records are merged, an existing record is kept (OverwriteExistingRecords
		/// is false).
		/// </summary>
		[Fact]
		public void AllZonesRestoreWithIpMapAndMergeAnExistingZone()
		{
			string dump = start();
			try
			{
				// beta.example already exists with a www record that the dump does not carry. The
				// restore must keep this zone row and its record.
				sql("INSERT INTO dns_zone (name, type) VALUES ('beta.example', 'master'); " +
					"INSERT INTO dns_recs (dns_zone_id, type, host, val) SELECT id, 'A', 'www.beta.example.', '10.9.9.9' FROM dns_zone WHERE name = 'beta.example';");
				string map = Path.Combine(dump, "ipmap.xml");
				File.WriteAllText(map, "<map><shared><ip><source>192.0.2.40</source><destination>10.0.0.40</destination></ip></shared></map>");
				string output;
				Assert.Equal(0, Migrmng.Run(out output, "--selectdnsdomains", "--all", "--dump-directory=" + dump));
				Assert.Equal(0, Migrmng.Run(out output, "--set-ip-map", "--map-file=" + map, "--dump-directory=" + dump));
				Assert.Equal(0, Migrmng.Run(out output, "--backup", "--dump-directory=" + dump));
				Assert.Equal(0, Migrmng.Run(out output, "--restore", "--dump-directory=" + dump));

				// With --all every zone is restored as master, gamma too, unlike the secondary
				// selection above.
				Assert.Equal("alpha.example\tmaster\nbeta.example\tmaster\ngamma.example\tmaster\n",
					sql("SELECT name, type FROM dns_zone WHERE name LIKE '%.example' ORDER BY name"));
				// Still one beta zone: the existing www record is kept beside the dumped A, MX and
				// NS records.
				Assert.Equal("A\tbeta.example.\t10.0.0.40\nA\twww.beta.example.\t10.9.9.9\nMX\tbeta.example.\tmail.alpha.example.\nNS\tbeta.example.\tns1.alpha.example.\n",
					sql("SELECT r.type, r.host, r.val FROM dns_recs r JOIN dns_zone z ON r.dns_zone_id = z.id WHERE z.name = 'beta.example' ORDER BY r.type, r.host"));
			}
			finally
			{
				sql(Cleanup);
			}
		}

		private static string start()
		{
			// Leftovers from a run that stopped before its finally are removed first.
			sql(Cleanup);
			string dump = Migrmng.NewDumpDirectory();
			string output;
			Assert.Equal(0, Migrmng.Run(out output, "--deploy-scout", "--system-type=inplace", "--dump-directory=" + dump));
			Assert.Equal(0, Migrmng.Run(out output, "--select-platform", "--platform=" + Platform, "--dump-directory=" + dump));
			return dump;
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
