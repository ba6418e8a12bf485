using System;
using DNSMigrMng;
using DNSMigrMng.DnsRecords;
using ForeignMigratorCore;
using MySql.Data.MySqlClient;

namespace ZalnotorDnsProvider
{
	/// <summary>
	/// Restore provider of the target panel: a zone goes to the panel's dns_zone table (SOA
	/// timers in seconds), its records to dns_recs with absolute names. The panel database is the
	/// one its settings (psa config PSA_DB_*) name.
	/// </summary>
	public class ZalnotorDnsProvider : DNSProvider
	{
		public const string ZALNOTOR_DNSPROVIDER = "Zalnotor";
		private MySqlConnection m_connection;
		/// <summary>
		/// Highest dns_recs id before the current zone's records were written: only the rows up to
		/// it count as existing, so a zone's own records (several NS, MX...) do not hide each other.
		/// </summary>
		private long m_lastExistingRecord;

		public ZalnotorDnsProvider() : base(DNSProviderFlags.CanRestore)
		{
		}

		public override string ProviderName
		{
			get { return ZALNOTOR_DNSPROVIDER; }
		}

		public override bool Available
		{
			get { return psaobsolete.psa.getInstance()["PSA_DB_NAME"] != null; }
		}

		public override int Priority
		{
			get { return NORMAL_PRIORITY; }
		}

		private object scalar(string sql, params object[] values)
		{
			if (m_connection == null)
			{
				psaobsolete.psa config = psaobsolete.psa.getInstance();
				MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
				builder.Server = config["PSA_DB_HOST"];
				builder.Port = uint.Parse(config["PSA_DB_PORT"]);
				builder.Database = config["PSA_DB_NAME"];
				builder.UserID = config["PSA_DB_USER"];
				builder.Password = config["PSA_DB_PASSWD"];
				builder.CharacterSet = "utf8";
				m_connection = new MySqlConnection(builder.ConnectionString);
				m_connection.Open();
			}
			using (MySqlCommand command = new MySqlCommand(sql, m_connection))
			{
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				return command.ExecuteScalar();
			}
		}

		private string zoneId(DnsZone zone)
		{
			object id = scalar("SELECT id FROM dns_zone WHERE name = @p0", zone.Name.TrimEnd('.'));
			return id == null ? null : id.ToString();
		}

		/// <summary>
		/// An existing zone must have the same type; a new one takes its timers and mail address
		/// from the zone's SOA record.
		/// </summary>
		protected override void createDnsZone(DnsZone zone, DnsZoneType zoneType, out bool isNew)
		{
			string type = zoneType == DnsZoneType.Secondary ? "slave" : "master";
			object existing = scalar("SELECT type FROM dns_zone WHERE name = @p0", zone.Name.TrimEnd('.'));
			isNew = existing == null;
			m_lastExistingRecord = Convert.ToInt64(scalar("SELECT COALESCE(MAX(id), 0) FROM dns_recs"));
			if (!isNew)
			{
				checkDnsZoneType(existing.ToString() == "slave" ? DnsZoneType.Secondary : DnsZoneType.Primary, zoneType);
				return;
			}
			SOARecord soa = null;
			for (int i = 0; i < zone.RecordsCount && soa == null; i++)
				soa = zone.GetDnsRecord(i) as SOARecord;
			if (soa == null)
				throw new DnsProviderZoneException(String.Format("Zone '{0}' has no SOA record.", zone.Name));
			scalar("INSERT INTO dns_zone (name, displayName, email, type, status, ttl, ttl_unit, refresh, refresh_unit, retry, retry_unit, expire, expire_unit, minimum, minimum_unit) " +
				"VALUES (@p0, @p0, @p1, @p2, 0, @p3, 1, @p4, 1, @p5, 1, @p6, 1, @p3, 1)",
				zone.Name.TrimEnd('.'), soa.HostMasterMailAddress, type, soa.DefaultTTL.Seconds, soa.Refresh.Seconds, soa.Retry.Seconds, soa.Expire.Seconds);
		}

		protected override bool findExistingRecord(DnsZone zone, DnsRecord record)
		{
			return Convert.ToInt32(scalar("SELECT COUNT(*) FROM dns_recs WHERE dns_zone_id = @p0 AND type = @p1 AND host = @p2 AND id <= @p3",
				zoneId(zone), record.RecordType.ToString(), record.GetNameToFDQN(zone), m_lastExistingRecord)) > 0;
		}

		/// <summary>
		/// Writes one record; the existing ones of the same type and host are replaced. The SOA record is
		/// the zone's own row.
		/// </summary>
		protected override void createRecord(DnsZone zone, DnsRecord record, bool Exist)
		{
			string val;
			string opt = String.Empty;
			switch (record.RecordType)
			{
				case DnsRecordType.SOA:
					return;
				case DnsRecordType.A:
					val = ((ARecord)record).IPAddress.ToString();
					break;
				case DnsRecordType.NS:
				case DnsRecordType.CNAME:
				case DnsRecordType.PTR:
					val = DnsZone.NameToFDQN(((DefaultDNSRecord)record).Host, zone);
					break;
				case DnsRecordType.MX:
					val = DnsZone.NameToFDQN(((MXRecord)record).MailServer, zone);
					opt = ((MXRecord)record).Preference.ToString();
					break;
				case DnsRecordType.TXT:
					val = Parser.UnQuoteString(((TXTRecord)record).Text);
					break;
				case DnsRecordType.SRV:
					SRVRecord srv = (SRVRecord)record;
					val = DnsZone.NameToFDQN(srv.Target, zone);
					opt = String.Format("{0} {1} {2}", srv.Priority, srv.Weight, srv.Port);
					break;
				default:
					notSupportedRecord(record);
					return;
			}
			string id = zoneId(zone);
			string host = record.GetNameToFDQN(zone);
			if (Exist)
				scalar("DELETE FROM dns_recs WHERE dns_zone_id = @p0 AND type = @p1 AND host = @p2 AND id <= @p3", id, record.RecordType.ToString(), host, m_lastExistingRecord);
			scalar("INSERT INTO dns_recs (dns_zone_id, type, host, val, opt, displayHost, displayVal, time_stamp) VALUES (@p0, @p1, @p2, @p3, @p4, @p2, @p3, NOW())",
				id, record.RecordType.ToString(), host, val, opt);
		}

		protected override void doAfterRestoreDone()
		{
			if (m_connection != null)
				m_connection.Close();
			m_connection = null;
		}
	}
}
