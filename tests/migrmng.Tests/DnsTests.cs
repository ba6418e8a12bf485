using System;
using System.IO;
using DNSMigrMng;
using DNSMigrMng.DnsRecords;
using Xunit;

namespace migrmng.Tests
{
	public class DnsTests
	{
		/// <summary>
		/// Each line as DnsRecord.ToDnsString writes it: parsing and writing again gives it back.
		/// </summary>
		[Theory]
		[InlineData("www 3600 IN A 10.0.0.1")]
		[InlineData("www  A 10.0.0.1")]
		[InlineData("h  AAAA 2001:db8::1")]
		[InlineData("h  AFSDB 1 afs.example.com.")]
		[InlineData("www 300 IN CNAME host.example.com.")]
		[InlineData("h  HINFO \"PC Intel\" \"Linux 6\"")]
		[InlineData("h  ISDN 150862028003217 004")]
		[InlineData("h  KEY 256 3 5 AQPSKmynfzW4kyBv015MUG2DeIQ3 Cbl+BBZH4b/0PY1kxkmvHjcZc8no")]
		[InlineData("h 60  MB mail.example.com.")]
		[InlineData("h  MINFO rm.example.com. em.example.com.")]
		[InlineData("@ IN MX 10 mx.example.com.")]
		[InlineData("h  NXT next.example.com. A MX NXT")]
		[InlineData("1 3600 IN PTR host.example.com.")]
		[InlineData("h  RP admin.example.com. txt.example.com.")]
		[InlineData("h  RT 10 relay.example.com.")]
		[InlineData("h  SIG A 1 3 86400 20240101000000 20231201000000 2143 example.com. MxFcby9k/yvedMfQgKzhH5er0Mu/vILz45I kskceFGgiWCn/GxHhai6VAuHAoNUz4YoU1t")]
		[InlineData("example.com. IN SOA ns1.example.com. h.example.com. ( 5 3600 600 86400 300 )")]
		[InlineData("_sip._tcp.example.com. 3600 IN SRV 0 5 5060 sip.example.com.")]
		[InlineData("@ IN TXT \"v=spf1 mx -all\" \"second; string\"")]
		[InlineData("h IN WKS 10.0.0.2 tcp smtp ftp telnet")]
		[InlineData("h  X25 311061700956")]
		public void RecordsReadBackWhatToDnsStringWrites(string line)
		{
			// Compared modulo whitespace, since an empty TTL or class leaves a run of spaces in
			// the written line.
			DnsRecord record = DnsStringReader.DnsRecordFromStdString(line);
			Assert.Equal(normalize(line), normalize(record.ToDnsString()));
			// Writing is stable: what is written, read again and written gives the very same
			// string.
			Assert.Equal(record.ToDnsString(), DnsStringReader.DnsRecordFromStdString(record.ToDnsString()).ToDnsString());
		}

		[Fact]
		public void RecordFieldsAndTimeUnitsAreRead()
		{
			// The mailbox of SOA is read as an address: the first unescaped dot becomes "@", the
			// escaped one stays as "\." and the final dot is dropped.
			SOARecord soa = (SOARecord)DnsStringReader.DnsRecordFromStdString("example.com. IN SOA ns1.example.com. h\\.m.example.com. ( 5 3h 15m 1w 1d )");
			Assert.Equal(5, soa.SerialNumber);
			// 3h = 3 * 3600 = 10800; 1w = 7 * 86400 = 604800.
			Assert.Equal(10800, soa.Refresh.Seconds);
			Assert.Equal(604800, soa.Expire.Seconds);
			Assert.Equal("h\\.m@example.com", soa.HostMasterMailAddress);
			// A 0x prefix reads the number as hex: 0x1F = 31.
			MXRecord mx = (MXRecord)DnsStringReader.DnsRecordFromStdString("@ MX 0x1F mx.example.com.");
			Assert.Equal(31, mx.Preference);
			// Units add up: 1h30m = 3600 + 1800 = 5400.
			Assert.Equal(5400, new TTLValue("1h30m").Seconds);
			// A unit with no number before it is rejected.
			Assert.Throws<FormatException>(() => new TTLValue("h"));
			// A line that ends before its type and data is rejected as well.
			Assert.Throws<FormatException>(() => DnsStringReader.DnsRecordFromStdString("www 3600 IN"));
		}

		[Fact]
		public void ZoneFileRulesGiveAbsoluteRecords()
		{
			// Names without a final dot get the origin, "@" is the origin, and a line starting
			// with a blank keeps the previous owner. Parentheses span lines, and ";" starts a
			// comment except inside quotes. The class may come before the TTL, and $ORIGIN changes
			// the origin for the lines after it.
			string zoneFile = string.Join("\n",
				"$TTL 1h",
				"@ IN SOA ns1 hostmaster ( 7 ; serial",
				"   3h 15m 1w 1d ) ; timers",
				"  IN NS ns1",
				"  IN MX 10 mail.other.example.",
				"ns1 300 IN A 192.0.2.1",
				"www IN 600 CNAME @",
				"@ TXT \"a; b\"",
				"_sip._tcp SRV 0 5 5060 sip",
				"$ORIGIN sub.zone.example.",
				"app A 192.0.2.30",
				"  A 192.0.2.31");
			DnsZone zone = new DnsZone("zone.example");
			BindDnsProvider.ZoneFileReader.Read(new StringReader(zoneFile), zone);

			string[] expected = {
				"zone.example. IN SOA ns1.zone.example. hostmaster.zone.example. ( 7 10800 900 604800 86400 )",
				"zone.example. 3600 IN NS ns1.zone.example.",
				"zone.example. IN MX 10 mail.other.example.",
				"ns1.zone.example. 300 IN A 192.0.2.1",
				"www.zone.example. 600 IN CNAME zone.example.",
				"zone.example. TXT \"a; b\"",
				"_sip._tcp.zone.example. 3600 SRV 0 5 5060 sip.zone.example.",
				"app.sub.zone.example. 3600 A 192.0.2.30",
				"app.sub.zone.example. 3600 A 192.0.2.31" };
			// The count is checked first, so a lost or extra record fails here rather than on a
			// shifted index.
			Assert.Equal(expected.Length, zone.RecordsCount);
			for (int i = 0; i < expected.Length; i++)
				Assert.Equal(normalize(expected[i]), normalize(zone.GetDnsRecord(i).ToDnsString()));
		}

		[Fact]
		public void ZoneNamesAndIpMap()
		{
			DnsZone reverse = new DnsZone("1.168.192.in-addr.arpa");
			Assert.True(reverse.IsReverseZone);
			Assert.Equal("192.168.1.5", ((PTRRecord)DnsStringReader.DnsRecordFromStdString("5.1.168.192.in-addr.arpa PTR h.")).GetAddresStringFromZoneName(reverse));
			// A relative owner is completed with the reverse zone's name first, which gives the
			// same address.
			Assert.Equal("192.168.1.5", ((PTRRecord)DnsStringReader.DnsRecordFromStdString("5 PTR h.")).GetAddresStringFromZoneName(reverse));

			DnsZone zone = new DnsZone("zone.example");
			Assert.False(zone.IsReverseZone);
			// "@" is the zone itself, a relative name gets the zone appended, and a name with a
			// final dot is kept as it is.
			Assert.Equal("zone.example.", DnsZone.NameToFDQN("@", zone));
			Assert.Equal("www.zone.example.", DnsZone.NameToFDQN("www", zone));
			Assert.Equal("a.other.", DnsZone.NameToFDQN("a.other.", zone));

			zone.AddDnsRecord(DnsStringReader.DnsRecordFromStdString("a A 192.0.2.1"));
			zone.AddDnsRecord(DnsStringReader.DnsRecordFromStdString("b A 192.0.2.2"));
			System.Collections.Specialized.StringDictionary map = new System.Collections.Specialized.StringDictionary();
			map["192.0.2.1"] = "10.1.1.1";
			zone.ApplyIpMap(map);
			Assert.Equal("10.1.1.1", ((ARecord)zone.GetDnsRecord(0)).IPAddress.ToString());
			Assert.Equal("192.0.2.2", ((ARecord)zone.GetDnsRecord(1)).IPAddress.ToString());
		}

		/// <summary>
		/// A zone with no records is written as an empty element (its backup failed, say): it is
		/// read alone, and the next zone keeps its own records.
		/// </summary>
		[Fact]
		public void EmptyZoneInTheDumpIsReadApartFromTheNext()
		{
			ForeignMigratorCore.DumpDescription desc = new ForeignMigratorCore.DumpDescription();
			// Both directories are the same, so the restore reads exactly what the dump wrote.
			desc.m_RemoteNativeDumpDirectory = desc.m_LocalTransformedDumpDirectory = Migrmng.NewDumpDirectory();
			DnsZone full = new DnsZone("full.example");
			full.AddDnsRecord(DnsStringReader.DnsRecordFromStdString("www.full.example. 3600 IN A 192.0.2.1"));
			DnsDumper dumper = new DnsDumper(desc);
			dumper.BeginDump(true);
			// The empty zone comes first, where its reading could take the next zone's records as
			// its own.
			dumper.DumpDnsZone(new DnsZone("empty.example"));
			dumper.DumpDnsZone(full);
			dumper.EndDump();

			dumper.BeginRestore();
			DnsZone first = dumper.NextDnsZone();
			DnsZone second = dumper.NextDnsZone();
			// Null marks the end of the dump.
			Assert.Null(dumper.NextDnsZone());
			dumper.EndRestore();
			Assert.Equal("empty.example", first.Name);
			Assert.Equal(0, first.RecordsCount);
			Assert.Equal("full.example", second.Name);
			Assert.Equal(1, second.RecordsCount);
		}

		private static string normalize(string line)
		{
			return string.Join(" ", line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
