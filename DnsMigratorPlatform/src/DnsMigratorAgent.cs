using System;
using System.Collections;
using System.IO;
using System.Xml;
using DNSMigrMng;
using DNSMigrMng.DnsRecords;
using ForeignMigratorCore;

namespace DnsMigratorPlatform
{
	/// <summary>
	/// Agent of the DNS platform: the quick info is the comma-separated list of zones, the dump is
	/// DnsMigrator/DnsMigrator.xml written by DnsMigrMng.
	/// </summary>
	public class DnsMigratorAgent : IAgent
	{
		private AgentStatus m_status = AgentStatus.None;

		public DnsMigratorAgent()
		{
			DnsMigrMng.ReloadProviders();
		}

		public string PlatformID
		{
			get { return DnsMigratorConfigs.DnsMigratorPlatformID; }
		}

		public Version AgentVersion
		{
			get { return GetType().Assembly.GetName().Version; }
		}

		public AgentStatus Status
		{
			get { return m_status; }
		}

		public bool Initialize(MigrationParameters param)
		{
			m_status = AgentStatus.Initialized;
			return true;
		}

		public DumpDescription InitializeDump(DumpDescription dumpDesc)
		{
			dumpDesc.m_FormatID = "{0F34DC20-1EB5-454d-8A99-F70392C240D1}";
			dumpDesc.m_FormatVersion = new Version(1, 0);
			return dumpDesc;
		}

		public string GetQuickInfoXml()
		{
			DnsMigrMng mng = new DnsMigrMng();
			mng.BackupZonesList();
			return String.Join(",", mng.GetDnsZones(true));
		}

		/// <summary>
		/// The addresses of the A records of the selected zones (all zones when none is given), as
		/// sources of the IP map with empty destinations.
		/// </summary>
		public string GetIPAddressesXml(string selectedAccounts)
		{
			if (selectedAccounts == null || selectedAccounts == String.Empty)
			{
				selectedAccounts = GetQuickInfoXml();
			}
			ArrayList addresses = new ArrayList();
			DnsMigrMng mng = new DnsMigrMng();
			foreach (string name in selectedAccounts.Split(','))
			{
				DnsZone zone = mng.ReadDnsZone(name);
				for (int i = 0; i < zone.RecordsCount; i++)
				{
					ARecord record = zone.GetDnsRecord(i) as ARecord;
					if (record != null && !addresses.Contains(record.IPAddress.ToString()))
						addresses.Add(record.IPAddress.ToString());
				}
			}

			StringWriter sw = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(sw);
			w.WriteStartElement("map");
			w.WriteStartElement("shared");
			foreach (string address in addresses)
			{
				w.WriteStartElement("ip");
				w.WriteElementString("source", address);
				w.WriteElementString("destination", String.Empty);
				w.WriteEndElement();
			}
			w.WriteEndElement();
			w.WriteEndElement();
			w.Close();
			return sw.ToString();
		}

		/// <summary>
		/// Backs up the selected zones (all zones the provider lists when none is given).
		/// </summary>
		public DumpDescription PrepareDump(DumpDescription dumpDesc, string selectedAccounts)
		{
			m_status = AgentStatus.Dumping;
			DnsMigrMng mng = new DnsMigrMng();
			if (selectedAccounts != null && selectedAccounts != String.Empty)
				mng.SetDnsZones(selectedAccounts.Split(','));
			else
				mng.BackupZonesList();
			mng.BackupDnsZones(dumpDesc);
			m_status = AgentStatus.Dumped;
			return dumpDesc;
		}
	}
}
