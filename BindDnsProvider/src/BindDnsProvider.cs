using System;
using System.Collections;
using System.IO;
using DNSMigrMng;
using ForeignMigratorCore;

namespace BindDnsProvider
{
	/// <summary>
	/// Source provider for a BIND server: the zone list comes from named.conf (read with
	/// DnsParser), the records from each zone's master file (ZoneFileReader).
	/// </summary>
	public class BindDnsProvider : DNSProvider
	{
		/// <summary>
		/// Path of named.conf, set from the provider's parameters in DNS.config. A relative path is
		/// taken from the DNS migrator's folder.
		/// </summary>
		public string NamedConf = "/etc/bind/named.conf";

		public BindDnsProvider() : base(DNSProviderFlags.CanBackup | DNSProviderFlags.CanGetZonesList | DNSProviderFlags.CanCheckZone)
		{
		}

		public override string ProviderName
		{
			get { return BINDDNS_DNSPROVIDER; }
		}

		public override bool Available
		{
			get { return File.Exists(namedConfPath); }
		}

		public override int Priority
		{
			get { return NORMAL_PRIORITY; }
		}

		private string namedConfPath
		{
			get { return Path.GetFullPath(Path.Combine(DnsMigratorConfig.DnsMigratorConfigDirectory, NamedConf)); }
		}

		protected override void doGetDnsZones(DnsZones zones)
		{
			foreach (string name in readZoneFiles().Keys)
			{
				zones.Add(new DnsZone(name));
			}
		}

		protected override bool doHasDnsZone(DnsZone zone)
		{
			return readZoneFiles().Contains(zone.Name.TrimEnd('.'));
		}

		protected override void doBackupDnsZone(DnsZone zone)
		{
			string file = (string)readZoneFiles()[zone.Name.TrimEnd('.')];
			if (file == null)
				throw new DnsProviderZoneNotFoundException(zone.Name);
			ZoneFileReader.Read(file, zone);
		}

		/// <summary>
		/// Master and slave zones of named.conf, name to full path of the zone file, in file order
		/// (names compared ignoring case). Zone file paths are taken from options' "directory".
		/// </summary>
		private IDictionary readZoneFiles()
		{
			string directory = Path.GetDirectoryName(namedConfPath);
			using (DnsParser options = new DnsParser(namedConfPath, true))
			{
				if (options.ReadToBindDNSWord("options") && options.NextWord() == "{")
				{
					string[] words = options.ReadBindConfigData().Split('\n');
					int i = Array.IndexOf(words, "directory");
					if (i >= 0 && i + 1 < words.Length)
						directory = Path.Combine(directory, Parser.UnQuoteString(words[i + 1]));
				}
			}

			IDictionary zones = new System.Collections.Specialized.ListDictionary(StringComparer.OrdinalIgnoreCase);
			using (DnsParser parser = new DnsParser(namedConfPath, true))
			{
				while (parser.ReadToBindDNSWord("zone"))
				{
					string name = Parser.UnQuoteString(parser.NextWord()).TrimEnd('.');
					if (!parser.ReadToWord("{"))
						break;
					string[] words = parser.ReadBindConfigData().Split('\n');
					int type = Array.IndexOf(words, "type");
					int file = Array.IndexOf(words, "file");
					if (type < 0 || file < 0 || name == String.Empty)
						continue;
					string zoneType = words[type + 1].ToLower();
					if ((zoneType == "master" || zoneType == "primary" || zoneType == "slave" || zoneType == "secondary") && !zones.Contains(name))
						zones.Add(name, Path.Combine(directory, Parser.UnQuoteString(words[file + 1])));
				}
			}
			return zones;
		}
	}
}
