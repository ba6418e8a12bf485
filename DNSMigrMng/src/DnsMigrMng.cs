/*
 * Coordinates DNS zone migration by keeping a working list of zones, choosing a loaded DNSProvider
 * either by name or by walking the provider list in priority order, and driving backup into a
 * DnsDumper and restore out of one. Each backup path opens the dumper with BeginDump, passes zones
 * to backupDnsZone, which fills a zone from a provider and then writes it, and closes with EndDump
 * in a finally block. Restore picks a single provider, optionally backs up the server, reads zones
 * until NextDnsZone returns null, filters them by name and by migration parameters, applies the IP
 * map and restores each one before calling AfterRestoreDone. Errors for a single zone are logged
 * and registered and the run continues, except for a DnsProviderServerException during restore.
 */
using System;
using System.IO;
using System.Collections;
using System.Net;
using System.Collections.Specialized;
using ForeignMigratorCore;
using System.Xml;

namespace DNSMigrMng
{
	/// <summary>
    /// Summary description for DnsMigrMng
	/// </summary>
	public class DnsMigrMng
	{
		/// <summary>
		/// Current zones list
		/// </summary>
		private DnsZones m_Zones = new DnsZones();

#region Static members

		static DnsMigrMng()
		{
		}

		/// <summary>
		/// Reload all DNS providers
		/// </summary>
		public static void ReloadProviders()
		{
			// Passing null selects the configured provider directory, and true drops the current
			// list before scanning, so every provider is created again rather than kept.
			DNSProvider.LoadProviders(null, true);
		}

		/// <summary>
		/// Check available provider and return information about possibility backup
		/// </summary>
		public static bool HasInformationForBackup
		{
			get
			{
				for(int i = 0; i < DNSProvider.ProviderCount; i++)
				{
					// Passing true makes GetProvider return null for a provider whose Available is
					// false, so the null check skips unavailable providers.
					DNSProvider prov = DNSProvider.GetProvider(i, true);
					if (prov != null && prov.CanBackup)
						return true;
				}
				return false;
			}
		}

#endregion

		public DnsMigrMng()
		{
		}

		/// <summary>
		/// Set List of Dns zones
		/// </summary>
		/// <param name="zonename"></param>
		public void SetDnsZones(string[] zonename)
		{
			// A null array clears the list, while a non-null array is appended to whatever the
			// list already holds rather than replacing it.
			if (zonename == null)
			{
				m_Zones.Clear();
				return;
			}

			foreach(string name in zonename)
			{
				m_Zones.Add(new DnsZone(name));
			}
		}

		/// <summary>
		/// Add zone to list
		/// </summary>
		/// <param name="Zone"></param>
		public void AddDnsZone(string Zone)
		{
			if (Zone != null && Zone != string.Empty)
				m_Zones.Add(new DnsZone(Zone));
		}

		/// <summary>
		/// Returns current zones list
		/// </summary>
		public string[] GetDnsZones(bool IncludeReverseZones)
		{
			ArrayList zonelist = new ArrayList();
			for(int i = 0; i < m_Zones.Count; i++)
			{
				// Reverse zones are dropped only when IncludeReverseZones is false, and the result
				// keeps the order of m_Zones.
				if (IncludeReverseZones || !m_Zones[i].IsReverseZone)
					zonelist.Add(m_Zones[i].Name);
			}
			return (string[])zonelist.ToArray(typeof(String));
		}

		/// <summary>
		/// Backup zone list
		/// </summary>
		public void BackupZonesList()
		{
			BackupZonesList(DnsMigratorConfig.DefaultBackupProvider);
		}

		/// <summary>
		/// Backup zone list using specified provider
		/// </summary>
		/// <param name="DnsProvideridString"></param>
		public void BackupZonesList(string DnsProvideridString)
		{
			// The list is cleared first, so an unknown, unavailable or failing provider leaves it
			// empty.
			m_Zones.Clear();
			try
			{
				if (DnsProvideridString != null)
				{
					// Because the lookup passes true, an unavailable provider also yields null and
					// takes the exception branch, which the catch below logs.
					DNSProvider prov = DNSProvider.GetProvider(DnsProvideridString, true);
					if (prov == null)
					{
						throw new MigratorException(string.Format("Unknown provider '{0}'", DnsProvideridString));
					}
					else if (prov.Available)
					{
						if (prov.CanGetZonesList)
							prov.GetDnsZones(m_Zones);
						else
							DnsLogger.Warning( string.Format("Provider '{0}' can not load zones list. Cannot backup zones list.", DnsProvideridString));
					}
					else
					{
						DnsLogger.Warning( string.Format("Provider '{0}' is not available. Cannot backup zones list.", DnsProvideridString ));
					}
				}
				else
				{
					// With no provider named, every available provider that can list zones appends
					// to the same m_Zones, in priority order.
					for(int i = 0; i < DNSProvider.ProviderCount; i++)
					{
						DNSProvider prov = DNSProvider.GetProvider(i, true);
						if (prov != null && prov.CanGetZonesList)
							prov.GetDnsZones(m_Zones);
					}
				}
			}
			catch(Exception ex)
			{
				DnsLogger.HandleException(ex, false, true); 
			}
		}

		/// <summary>
		/// Backup dns zone and write it to dump
		/// </summary>
		/// <param name="zone"></param>
		protected void backupDnsZone(DnsDumper Dumper, string DnsProvider, DnsZone zone)
		{
			// A null Dumper, as passed by ReadDnsZone, skips both the CanProcessZone filter and
			// the final dump write.
			if (Dumper != null && !Dumper.CanProcessZone(zone))
			{
				DnsLogger.Debug(string.Format("Cannot process dns zone {0}.", zone.Name));
				return;
			}

			try
			{
				DNSProvider prov = null;
                if (DnsProvider != null && DnsProvider != string.Empty)
				{
					prov = DNSProvider.GetProvider(DnsProvider, true);
                    if (prov == null)
					{
						DnsLogger.Warning("Unknown provider", DnsProvider);
					}
				}
				// Without a usable named provider, the first pass takes the first provider in
				// priority order that can check zones and reports having this one. The second pass
				// tries providers that cannot check, stopping at the first whose BackupDnsZone
				// does not throw.
				if (prov == null)
				{
					bool oneProcessed = false;
					DnsLogger.Debug( "DNSProvider is null. Try registed providers." );
					for(int i = 0; (i < DNSProvider.ProviderCount) && (!oneProcessed); i++)
					{
						prov = DNSProvider.GetProvider(i, true);
						if (prov != null && prov.CanCheckZone && prov.HasDnsZone(zone))
						{
							prov.BackupDnsZone(zone);
							oneProcessed = true;
						}
					}
					if (!oneProcessed)
					{
						for(int i = 0; (i < DNSProvider.ProviderCount) && (!oneProcessed); i++)
						{
							prov = DNSProvider.GetProvider(i, true);
							if (prov != null && !prov.CanCheckZone)
							{
								try
								{
									prov.BackupDnsZone(zone);
									oneProcessed = true;
								}
								catch(Exception ex)
								{
									DnsLogger.Debug( string.Format("Try backup on {0} provider failed", prov.DisplayName), ex.Message);
								}
							}
						}

					}
					
					// This exception is caught below, logged and registered, so callers of
					// backupDnsZone see no exception when no provider processed the zone.
					if (!oneProcessed)
						throw new MigratorException( string.Format("Cannot backup zone {0}. Provider not found!", zone.Name) );
				}
				else
				{
					prov.BackupDnsZone(zone);
				}
				// The zone is written to the dump only after a provider has filled it.
				if (Dumper != null)
				{
					Dumper.DumpDnsZone( zone );
				}
			}
			catch(Exception ex)
			{
				DnsLogger.HandleException( ex, false, true);
				DnsLogger.RegisterError(ex);
			}
		}

		/// <summary>
		/// Read dns zone information from dns server
		/// </summary>
		/// <param name="ZoneName"></param>
		public void BackupDnsZone(DumpDescription dumpDesc, string ZoneName)
		{
			BackupDnsZone(dumpDesc, DnsMigratorConfig.DefaultBackupProvider, ZoneName);
		}
        
		/// <summary>
		/// Read dns zone using default backup provider
		/// </summary>
		/// <param name="ZoneName"></param>
		public DnsZone ReadDnsZone(string ZoneName)
		{
			DnsZone zone = new DnsZone(ZoneName);
			// The zone is only filled in memory and returned; if the backup fails, the error is
			// logged and the zone holds whatever was read.
			backupDnsZone(null, DnsMigratorConfig.DefaultBackupProvider, zone);
			return zone;
		}

		/// <summary>
		/// Read dns zone using specified provider
		/// </summary>
		/// <param name="ZoneName"></param>
		/// <param name="Provider"></param>
		public DnsZone ReadDnsZone(string ZoneName, string Provider)
		{
			DnsZone zone = new DnsZone(ZoneName);
			backupDnsZone(null, Provider, zone);
			return zone;
		}

		/// <summary>
		/// Backup dns zone to dump
		/// </summary>
		/// <param name="ZoneName"></param>
		public void BackupDnsZone(DumpDescription dumpDesc, string DnsProvider, string ZoneName)
		{
			DnsDumper Dumper = new DnsDumper( dumpDesc );
			// The finally block makes EndDump run even if the backup throws, so every BeginDump is
			// paired with an EndDump.
			Dumper.BeginDump(false);
			try
			{
				backupDnsZone(Dumper, DnsProvider, new DnsZone(ZoneName));
			}
			finally
			{
				Dumper.EndDump();
			}
		}

		/// <summary>
		/// Backup dns zones 
		/// </summary>
		public void BackupDnsZones(DumpDescription dumpDesc)
		{
			BackupDnsZones(dumpDesc, DnsMigratorConfig.DefaultBackupProvider);
		}

		/// <summary>
		/// Backup Dns zones 
		/// </summary>
		/// <param name="ZoneNames">Names of zones</param>
		public void BackupDnsZones(DumpDescription dumpDesc, string DnsProvider, string[] ZoneNames)
		{
			DnsDumper Dumper = new DnsDumper( dumpDesc );
			Dumper.BeginDump(false);
			try
			{
				// Each zone is wrapped separately so that one failure does not stop the rest. A
				// null ZoneNames throws before any zone is processed, but EndDump still runs.
				foreach (string ZoneName in ZoneNames)
				{
					try
					{
						backupDnsZone(Dumper, DnsProvider, new DnsZone(ZoneName));
					}
					catch(Exception eEx)
					{
						DnsLogger.HandleException( eEx, false, true);
					}
				}
			}
			finally
			{
				Dumper.EndDump();
			}
		}

		/// <summary>
		/// Backup dns zones from list
		/// </summary>
		public void BackupDnsZones(DumpDescription dumpDesc, string DnsProvider)
		{
			DnsDumper Dumper = new DnsDumper( dumpDesc );
			Dumper.BeginDump(false);
			try
			{
				// Works from m_Zones as filled by SetDnsZones, AddDnsZone or BackupZonesList.
				for (int i = 0; i < m_Zones.Count; i++)
				{
					backupDnsZone(Dumper, DnsProvider, m_Zones[i]);
				}
			}
			finally
			{
				Dumper.EndDump();
			}
		}


		/// <summary>
		/// Used for migrate zones migrate direct.
		/// </summary>
		/// <param name="dumpDesc"></param>
		/// <param name="zones"></param>
		public void WriteZonesToDump( DumpDescription dumpDesc, DnsZones zones )
		{
			if (zones == null)
				throw new ArgumentNullException("zones");
			DnsDumper Dumper = new DnsDumper( dumpDesc );
			Dumper.BeginDump(false);
			try
			{
				for(int i=0; i < zones.Count; ++i)
					Dumper.DumpDnsZone( zones[i] );
			}
			finally
			{
				Dumper.EndDump();
			}
		}

		/// <summary>
		/// Archivate dump xml file
		/// </summary>
		public void ArchivateDump(DumpDescription dumpDesc)
		{
			DnsDumper Dumper = new DnsDumper( dumpDesc );
			Dumper.ZipDumpFile(false);
		}

		/// <summary>
		/// Simple converts comma separated domains list to Xml data.
		/// </summary>
		/// <param name="Domains"></param>
		public static string DomainInfoToDnsDomainsInfo(string Domains, DumpDescription dumpDesc)
		{
			string clientAccount;
			// Uses the account from the dump description when it is set and non-empty, and
			// otherwise the fixed fallback name.
			if (dumpDesc != null && dumpDesc.m_ClientAccountToRestore != null && dumpDesc.m_ClientAccountToRestore != string.Empty)
				clientAccount = dumpDesc.m_ClientAccountToRestore;
			else
				clientAccount = "DNSOwnerClient";

			StringWriter sw = new StringWriter();
			XmlTextWriter xml = new XmlTextWriter( sw );
			xml.WriteStartDocument();
			xml.WriteStartElement("Accounts");
			xml.WriteAttributeString("client", clientAccount);
			if (Domains != null && Domains != string.Empty)
			{
                // Splits on commas without trimming. For "a.com,b.com" this gives two domain
                // elements named a.com and b.com inside Accounts, while "a.com, b.com" keeps a
                // leading space on the second name.
                foreach(string d in Domains.Split(','))
				{
					xml.WriteStartElement("domain");
					xml.WriteAttributeString("name", d);
					xml.WriteEndElement();
				}
			}
			xml.WriteEndElement();
			xml.Flush();
			// The declaration written by WriteStartDocument takes the StringWriter's encoding,
			// which is UTF-16.
			xml.Close();
			return sw.ToString();
		}


		/// <summary>
		/// Restore Dns Zones from dump
		/// </summary>
		/// <param name="zonesName"></param>
		/// <param name="ipMapping"></param>
		public void RestoreDnsZonesFromDump(DumpDescription dumpDesc, string[] zonesName, StringDictionary ipMapping)
		{
			RestoreDnsZonesFromDump(dumpDesc, DnsMigratorConfig.DefaultRestoreProvider, zonesName, ipMapping);
		}

		/// <summary>
		/// Restore dns zones on dns server
		/// </summary>
		/// <param name="dnsProviderIdString"></param>
		/// <param name="zonesName"></param>
		/// <param name="ipMapping"></param>
		public void RestoreDnsZonesFromDump(DumpDescription dumpDesc, string dnsProviderIdString, string[] zonesName, StringDictionary ipMapping)
		{
			DnsLogger.Debug("RestoreDnsZonesFromDump started");
			DNSProvider prov = null;
			if (dnsProviderIdString != null && dnsProviderIdString != string.Empty)
			{
				// This lookup passes false, so an unknown name and an unavailable provider are
				// reported with different messages.
				prov = DNSProvider.GetProvider(dnsProviderIdString, false);
				if (prov == null)
				{
					throw new MigratorException(string.Format("Cannot restore find DNS provider '{0}'. Restore failed.!", dnsProviderIdString));
				}
				else if (!prov.Available)
				{
					throw new MigratorException(string.Format("DNS provider '{0}' not available!. Restore failed.!", dnsProviderIdString));
				}
			}

			if (prov == null)
			{
				DnsLogger.Debug( "DNSProvider is null. Try registed providers." );
				// Without a named provider, the first available provider with CanRestore, in
				// priority order, is chosen, and that one provider restores every zone.
				for(int i = 0; i < DNSProvider.ProviderCount; i++)
				{
					prov = DNSProvider.GetProvider(i, true);
					if (prov != null && prov.CanRestore)
						break;
					else
						prov = null;
				}
			}
			if (prov == null)
			{
				throw new MigratorException("Cannot restore dns zones. Provider for restore not found!");
			}


			// Create and open dumper
			DnsDumper Dumper = new DnsDumper( dumpDesc );
			Dumper.BeginRestore();
			try
			{
				// A null folder skips the server backup and is passed on as null, which makes the
				// default restore skip backing up existing zones. A failed server backup throws
				// and aborts the restore before any zone is read, while EndRestore still runs.
				string backupDir = DnsMigratorConfig.BackupUniqueFolder;
				if (backupDir != null)
				{
					DnsLogger.Debug("BackupDNSServerBeforeRestore", backupDir);
					prov.BackupDNSServerBeforeRestore(backupDir);
				}
				DnsZone zone;
                while ((zone = Dumper.NextDnsZone()) != null)
				{
					bool zoneIsSelected = true;
					// A null zonesName selects every zone in the dump; otherwise a zone needs a
					// case-insensitive match.
					if (zonesName != null)
					{
						zoneIsSelected = false;
						foreach(string name in zonesName)
						{
							if ( string.Compare(zone.Name, name, true) == 0)
							{
								zoneIsSelected = true;
								break;
							}
						}
					}

					if (zoneIsSelected)
					{
						try
						{
							// Type is getting from separate dump field
							DnsZoneType zoneType = DnsZoneType.Primary;
							// When a dump description is given, its migration parameters decide: a
							// zone matched by name can still be deselected here, or be restored as
							// Secondary.
							if (dumpDesc != null)
							{
								zoneIsSelected = DnsMigratorParameters.GetDnsMigratorParameters(dumpDesc).IsDomainSelected(zone.Name);
                                if (DnsMigratorParameters.GetDnsMigratorParameters(dumpDesc).IsMigrateAsSecondary(zone.Name))
									zoneType = DnsZoneType.Secondary;
							}

							if (zoneIsSelected)
							{
								// The IP map is applied to the in-memory zone before it is
								// restored.
								if (ipMapping != null)
									zone.ApplyIpMap(ipMapping);

								prov.RestoreDNSZone(zone, zoneType, backupDir);
							}
						}
						catch(Exception e)
						{
							DnsLogger.HandleException(e, false, true);
							DnsLogger.RegisterError(e);
							// Only DnsProviderServerException aborts the loop; any other error is
							// logged and registered, and the next zone is read.
							if (e is DnsProviderServerException)
								throw e;
							continue;
						}
					}
				}
				DnsLogger.Debug("AfterRestoreDone");
				// Runs only when the loop finishes; it throws DnsProviderZoneException on failure,
				// which reaches the caller after EndRestore.
				prov.AfterRestoreDone();
			}
			finally
			{
				Dumper.EndRestore();
				DnsLogger.Debug("RestoreDnsZonesFromDump finished");
			}
		}
	}
}
