/*
 * Extends the 7.5 validator for 7.6 dumps by gathering DNS records that appear before any DnsZone
 * element of their domain or alias, and writing them out as generated zones. While reading, a
 * DnsZone tag sets flags. Records read while the matching flag is unset are collected into a
 * DnsZone in m_defaultDnsZones, keyed by domain or alias name, and SOA records fill the zone's
 * timing fields. When a domain or alias ends, its collected zone is dropped if the dump carried
 * its own DnsZone. When writing, a collected zone is emitted at the end of its domain or alias
 * element, and a www CNAME record is added where the domain needs one.
 */
using System;
using System.Collections;
using MigrModels76;
using TransformSup;

namespace TransformSup76
{
	public class ZalnotorDumpValidator76 : ZalnotorDumpValidator75
	{
		private const string c_dnsZoneNodeName = "DnsZone";
		private const string c_dnsZoneNameAttr = "name";
		private const string c_dnsZoneDisplayNameAttr = "displayName";
		
		private const string c_soaDsnType = "SOA";


		/// <summary>
		/// Zones built from loose records, keyed by domain or alias name; an entry remains only for
		/// names that have no DnsZone element of their own.
		/// </summary>
		private Hashtable m_defaultDnsZones;
		/// <summary>
		/// Name of the DnsZone element being written, set at its start tag and cleared by
		/// writeEndDNSZone; null means no zone is open.
		/// </summary>
		private string m_currentDomainDnsZoneName;

		/// <summary>
		/// The "current" flags tell readStartDnsRecord whether a DnsZone has been seen so far; the
		/// "custom" flags decide at read end whether the collected zone is discarded. Both pairs
		/// are always set together.
		/// </summary>
		private bool m_currentDomainDnsZoneExists;
		private bool m_currentDomainAliasDnsZoneExists;

		private bool m_customDomainDnsZoneExists;
		private bool m_customDomainAliasDnsZoneExists;



		public ZalnotorDumpValidator76(string fileToValidation) : base(fileToValidation)
		{
			m_defaultDnsZones = new Hashtable();
			m_objectsNamespace		= "MigrModels76.{0},MigrModels76";

			m_currentDomainDnsZoneExists = false;
			m_customDomainDnsZoneExists = false;
		}

		#region IDumpValidator Members

		protected override void readStartDomainAlias()
		{
			base.readStartDomainAlias ();
			// Reset for each alias so one alias's DnsZone does not suppress collection for the
			// next.
			m_customDomainAliasDnsZoneExists = false;
			m_currentDomainAliasDnsZoneExists = false;
		}

		protected override void readEndDomainAlias()
		{
			base.readEndDomainAlias ();
			if (m_customDomainAliasDnsZoneExists)
			{
				// An alias with its own DnsZone keeps it; the zone built from loose records is
				// removed so writeEndDomainAlias emits no second zone.
				m_defaultDnsZones.Remove(m_currentAliasName);
			}
		}

		protected override void readStartDomain()
		{
			base.readStartDomain ();
			m_customDomainDnsZoneExists = false;
			m_currentDomainDnsZoneExists = false;
		}

		protected override void readEndDomain()
		{
			base.readEndDomain ();

			if (m_customDomainDnsZoneExists)
			{
				m_defaultDnsZones.Remove(m_currentDomainName);
			}
		}

		protected override void readStartDnsRecord()
		{
			base.readStartDnsRecord();

			// Inside an alias the alias flag is tested, otherwise the domain flag; only records
			// read before the element's DnsZone tag are collected.
			if ((m_currentAliasName == null) ? !m_currentDomainDnsZoneExists : !m_currentDomainAliasDnsZoneExists)
			{
				DnsRecord dnsRecord = (DnsRecord)readObject();
				string dnsZoneName = (m_currentAliasName == null) ? m_currentDomainName : m_currentAliasName;
				DnsZone dnsZone = (DnsZone)m_defaultDnsZones[dnsZoneName];
				if (dnsZone == null)
				{
					string displayName;
					if(m_currentAliasName == null)
					{
						// The domain must be present in m_domains or the cast result is null;
						// alias display names are converted from IDNA form instead.
						displayName = ((DomainInfo)m_domains[m_currentDomainName]).DisplayName;
					}
					else
					{
						displayName = IDNA.ToUnicode(dnsZoneName);
					}
					dnsZone = new DnsZone(dnsZoneName, displayName);
					m_defaultDnsZones.Add(dnsZoneName, dnsZone);
				}
				// SOA records both set zone timing fields and stay in the record list.
				if (dnsRecord.type.ToUpper() == c_soaDsnType)
				{
					setDnsZoneParam(dnsZone, dnsRecord);
				}
				dnsZone.DnsRecords.Add(dnsRecord);
			}
		}

		#endregion

		#region readNode and writeNode implementation

		protected override void defaultReadStartElement()
		{
			switch (m_originalXmlReader.Name)
			{
				case c_dnsZoneNodeName:
					// A DnsZone tag is not passed to the base reader; it only marks that the
					// domain or alias has its own zone, and the end tag below does the same.
					if (m_currentAliasName != null)
					{
						m_currentDomainAliasDnsZoneExists = true;
						m_customDomainAliasDnsZoneExists = true;
					}
					else
					{
						m_currentDomainDnsZoneExists = true;
						m_customDomainDnsZoneExists = true;
					}
					break;
				default:
					base.defaultReadStartElement();
					break;
			}
		}

		protected override void defaultReadEndElement()
		{
			switch (m_originalXmlReader.Name)
			{
				case c_dnsZoneNodeName:
					if (m_currentAliasName != null)
					{
						m_currentDomainAliasDnsZoneExists = true;
						m_customDomainAliasDnsZoneExists = true;
					}
					else
					{
						m_currentDomainDnsZoneExists = true;
						m_customDomainDnsZoneExists = true;
					}
					break;
				default:
					base.defaultReadEndElement();
					break;
			}
		}

		protected override void writeEndDomain()
		{
			// The generated zone is written just before the domain element closes, so it becomes
			// the domain's last child.
			if (m_defaultDnsZones.ContainsKey(m_currentDomainName))
			{
				writeDefaultDNSZone((DnsZone)m_defaultDnsZones[m_currentDomainName]);
			}
			m_validatedXmlWriter.WriteEndElement();
		}

		#region dnsZone processings

		protected override bool writeStartDnsRecord()
		{
			// Outside any open DnsZone the record goes to readElementXml and false is returned
			// instead of starting an element.
			if (m_currentDomainDnsZoneName == null)
			{
				readElementXml();
				return false;
			}
			else
			{
				// Records in the domain's own zone use base handling; records in any other zone,
				// such as an alias zone, are copied with their attributes.
				if (m_currentDomainDnsZoneName == m_currentDomainName)
				{
					return base.writeStartDnsRecord();
				}
				else
				{
					base.writeStartElementWithAttributes();
					//Если DnsZone для домена или Алиса в действительности не присутствует
					//(например содержит один элемент), то необходимо сгенерировать символ закрытия тега.
					if(m_originalXmlReader.IsEmptyElement)
					{
						defaultWriteEndElement();
					}
					return false;
				}
			}
		}

		protected override void defaultWriteStartElement()
		{
			switch (m_originalXmlReader.Name)
			{
				case c_dnsZoneNodeName:
					// The zone name comes from the name or displayName attribute and is later
					// compared with the domain name to tell the domain's zone from an alias zone.
					m_currentDomainDnsZoneName = getObjectName(c_dnsZoneNameAttr, c_dnsZoneDisplayNameAttr);
					base.defaultWriteStartElement();
					break;
				default:
					base.defaultWriteStartElement();
					break;
			}
		}

		protected override void defaultWriteEndElement()
		{
			switch (m_originalXmlReader.Name)
			{
				case c_dnsZoneNodeName:
					writeEndDNSZone();
					break;
				default:
					base.defaultWriteEndElement();
					break;
			}
		}

		protected virtual void writeEndDNSZone()
		{
			// The www CNAME is appended only to the domain's own zone, when WWW is set and the
			// name lacks the www prefix; clearing the name sends later stray records to
			// readElementXml.
			if ((m_currentDomainDnsZoneName == m_currentDomainName
				&& ((DomainInfo)m_domains[m_currentDomainName]).WWW
				&& !m_currentDomainContainsWWWPrefix))
			{
				writeWWWCNameDNSRecord();
			}
			m_currentDomainDnsZoneName = null;
			base.defaultWriteEndElement();
		}

		protected override void writeEndDomainAlias()
		{
			// Returns early when no alias is current.
			if (m_currentAliasName == null && m_currentAliasName != string.Empty)
			{
				return;
			}

			// Aliases listed in m_deletingDomains get no generated zone.
			if (m_defaultDnsZones.ContainsKey(m_currentAliasName) 
				&& !m_deletingDomains.Contains(m_currentAliasName))
			{
				writeDefaultDNSZone((DnsZone)m_defaultDnsZones[m_currentAliasName]);
			}
			base.writeEndDomainAlias();
		}

		protected override void writeDefaultClientLimits()
		{
			ClientLimit clientLimit = new ClientLimit();
			base.writeObject(clientLimit, true);
		}

		protected override void writeDefaultDomainLimits()
		{
			DomainLimit domainLimit = new DomainLimit();
			base.writeObject(domainLimit, true);
		}

		#endregion

		#endregion

		#region private methods for work with DnsZone

		private void setDnsZoneParam(DnsZone dnsZone, DnsRecord dnsRecord)
		{
			if (dnsZone == null)
			{
				throw new ArgumentNullException("dnsZone");
			}

			if (dnsRecord == null)
			{
				throw new ArgumentNullException("dnsRecord");
			}

			// The host names the SOA field and is matched case-insensitively, so host "refresh"
			// sets refresh from ip_val; any other host leaves the zone unchanged.
			switch(dnsRecord.host.ToUpper())
			{
				case "TTL":
					dnsZone.ttl = dnsRecord.ip_val;
					break;
				case "REFRESH":
					dnsZone.refresh = dnsRecord.ip_val;
					break;
				case "RETRY":
					dnsZone.retry = dnsRecord.ip_val;
					break;
				case "MINIMUM":
					dnsZone.minimum = dnsRecord.ip_val;
					break;
				case "EXPIRE":
					dnsZone.expire = dnsRecord.ip_val;
					break;
			}
		}

		private void writeDefaultDNSZone(DnsZone dnsZone)
		{
			bool isNeedWriteWWWCNameRecord = false;
			// Written with false and closed by the WriteEndElement at the end, so the records
			// written in between land inside the zone element.
			base.writeObject(dnsZone, false);
			foreach (DnsRecord dnsRecord in dnsZone.DnsRecords)
			{
				base.writeObject(dnsRecord, true);

				// Отслеживание необходимости генерации CNAME записи для 
				// домена с приставкой www.* (если в DnsZone содержатся записи с этим именем)
				if (dnsRecord.type == "CNAME" 
					&& dnsRecord.host.TrimEnd(new char[] { '.' }) == m_currentDomainNameWithWWW)
				{
					isNeedWriteWWWCNameRecord = true;
				}
			}

			// Генерирация записи для обеспечения совместимости со старыми версиями Zalnotor-а
			if (!isNeedWriteWWWCNameRecord
				&& dnsZone.name == m_currentDomainName
				&& ((DomainInfo)m_domains[m_currentDomainName]).WWW
				&& !m_currentDomainContainsWWWPrefix)
			{
				writeWWWCNameDNSRecord();
			}

			m_validatedXmlWriter.WriteEndElement();
		}

		private void writeWWWCNameDNSRecord()
		{
			DnsRecord dnsRecord = new DnsRecord();
			dnsRecord.type = "CNAME";
			dnsRecord.host = m_currentDomainNameWithWWW + ".";
			dnsRecord.ip_val = m_currentDomainName + ".";

			base.writeObject(dnsRecord, true);
		}
		#endregion
	}
}
