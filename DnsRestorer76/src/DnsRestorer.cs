using System;
using System.Collections.Specialized;
using DNSMigrMng;
using ForeignMigratorCore;
using ForeignMigratorCore.RestoreManager;
using RestoreCommon;

namespace DnsRestorer76
{
	/// <summary>
	/// Restores the zones of the dump into the panel through its DNS provider (zalnotordnsprovider,
	/// in the work directory), with the dump's IP map applied to the A records.
	/// </summary>
	public class DnsRestorer : SolveTo.DnsRestoreEngine
	{
		protected override RestoreResults doRestoreDns(DumpDescription dumpDesc, string SelectedDomains)
		{
			DNSProvider.LoadProviders(MigratorConfig.WorkDirectory, false);
			StringDictionary ipMap = new StringDictionary();
			IpAddressMapping.PrepareIpAddressesPairs(ipMap, dumpDesc.m_IPAddressesInfo);
			new DnsMigrMng().RestoreDnsZonesFromDump(dumpDesc, SelectedDomains == null ? null : SelectedDomains.Split(','), ipMap);
			return new RestoreResults();
		}
	}
}
