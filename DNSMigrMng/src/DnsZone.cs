using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using DNSMigrMng.DnsRecords;

namespace DNSMigrMng
{
	/// <summary>
	/// Record types; each name but Unknown matches a class DNSMigrMng.DnsRecords.{name}Record.
	/// </summary>
	public enum DnsRecordType
	{
		Unknown, A, AAAA, AFSDB, CNAME, HINFO, ISDN, KEY, MB, MD, MF, MG, MINFO, MR, MX, NS, NXT, PTR, RP, RT, SIG, SOA, SRV, TXT, WKS, X25
	}

	[Flags]
	public enum DNSProviderFlags
	{
		CanBackup = 1,
		CanRestore = 2,
		CanGetZonesList = 4,
		CanCheckZone = 8,
		CanRestoreSecondaryRecords = 16
	}

	public enum DnsZoneType
	{
		Primary,
		Secondary,
		Unsupported
	}

	/// <summary>
	/// A time value in seconds. Reads plain seconds or BIND units (1w2d3h4m5s, any case) and
	/// writes plain seconds, so ToString reads back to the same value.
	/// </summary>
	public class TTLValue
	{
		private int m_seconds;

		public TTLValue(string Value)
		{
			if (Value == null)
				throw new ArgumentNullException("Value");
			string text = Value.Trim().ToLower();
			int number = -1;
			foreach (char c in text)
			{
				if (Char.IsDigit(c))
				{
					number = (number < 0 ? 0 : number * 10) + (c - '0');
					continue;
				}
				int unit = "smhdw".IndexOf(c);
				if (unit < 0 || number < 0)
					throw new FormatException(String.Format("Bad time value '{0}'", Value));
				m_seconds += number * new int[] { 1, 60, 3600, 86400, 604800 }[unit];
				number = -1;
			}
			if (number >= 0)
				m_seconds += number;
			else if (text.Length == 0)
				throw new FormatException(String.Format("Bad time value '{0}'", Value));
		}

		public int Seconds
		{
			get { return m_seconds; }
		}

		public override string ToString()
		{
			return m_seconds.ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A zone with its records in the order they were added.
	/// </summary>
	public class DnsZone
	{
		private const string ReverseZoneSuffix = ".in-addr.arpa";
		private string m_name;
		private ArrayList m_records = new ArrayList();

		public DnsZone(string Name)
		{
			m_name = Name;
		}

		public string Name
		{
			get { return m_name; }
		}

		public int RecordsCount
		{
			get { return m_records.Count; }
		}

		public DnsRecord GetDnsRecord(int Index)
		{
			return (DnsRecord)m_records[Index];
		}

		public void AddDnsRecord(DnsRecord Record)
		{
			m_records.Add(Record);
		}

		public bool IsReverseZone
		{
			get { return m_name != null && m_name.TrimEnd('.').ToLower().EndsWith(ReverseZoneSuffix); }
		}

		/// <summary>
		/// "1.168.192.in-addr.arpa" gives "1.168.192".
		/// </summary>
		public string GetReverseZoneName()
		{
			string name = m_name.TrimEnd('.');
			return IsReverseZone ? name.Substring(0, name.Length - ReverseZoneSuffix.Length) : name;
		}

		/// <summary>
		/// "1.168.192.in-addr.arpa" gives the network "192.168.1".
		/// </summary>
		public string GetExplicitReverseZoneName()
		{
			string[] parts = GetReverseZoneName().Split('.');
			Array.Reverse(parts);
			return String.Join(".", parts);
		}

		/// <summary>
		/// Maps the address of every A record found in ipMap (source address to destination
		/// address). With DnsMigratorConfig.AllIpAdressesToDomainIpAddress, every A record takes
		/// the address mapped to the zone name.
		/// </summary>
		public void ApplyIpMap(StringDictionary ipMap)
		{
			string domainIp = DnsMigratorConfig.AllIpAdressesToDomainIpAddress ? ipMap[m_name] : null;
			foreach (DnsRecord record in m_records)
			{
				ARecord a = record as ARecord;
				if (a == null || a.IPAddress == null)
					continue;
				string mapped = domainIp != null ? domainIp : ipMap[a.IPAddress.ToString()];
				if (mapped != null && mapped != String.Empty)
					a.IPAddress = System.Net.IPAddress.Parse(mapped);
			}
		}

		/// <summary>
		/// "@" or an empty name is the zone itself, a name ending in a dot is already absolute,
		/// any other name is relative to the zone: "www" in example.com gives "www.example.com.".
		/// </summary>
		public static string NameToFDQN(string name, DnsZone zone)
		{
			if (zone == null || (name != null && name.EndsWith(".")))
				return name;
			string zoneName = zone.Name.TrimEnd('.') + ".";
			if (name == null || name == String.Empty || name == "@")
				return zoneName;
			return name + "." + zoneName;
		}
	}

	public class DnsZones
	{
		private ArrayList m_zones = new ArrayList();

		public void Add(DnsZone zone)
		{
			m_zones.Add(zone);
		}

		public void Clear()
		{
			m_zones.Clear();
		}

		public int Count
		{
			get { return m_zones.Count; }
		}

		public DnsZone this[int index]
		{
			get { return (DnsZone)m_zones[index]; }
		}
	}

	[Serializable]
	public class DnsProviderConnectException : DnsProviderException
	{
		public DnsProviderConnectException(string Message) : base(Message)
		{
		}

		protected DnsProviderConnectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

	[Serializable]
	public class DnsProviderServerException : DnsProviderException
	{
		public DnsProviderServerException(string Message) : base(Message)
		{
		}

		protected DnsProviderServerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
