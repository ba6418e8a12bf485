/*
 * Keeps DNS migration choices in one instance per MigrationParameters table: the zones picked for
 * migration and the zones to migrate as secondary. Zone lists arrive as comma-separated strings.
 * They are held in hashtables keyed by lowercase name, with the original spelling as the value.
 */
using System;
using System.Collections;

namespace ForeignMigratorCore
{
	[Serializable]
	public class DnsMigratorParameters
	{
		private const string DNS_MIGRATOR_PARS = "DnsMigratorParameters";
		
		public static DnsMigratorParameters GetDnsMigratorParameters( DumpDescription dumpDesc ) 
		{
			if ( null == dumpDesc)
				throw new ArgumentNullException ("dumpDesc");

			return GetDnsMigratorParameters (dumpDesc.m_MigrationParameters);
		}
		public static DnsMigratorParameters GetDnsMigratorParameters( MigrationParameters migrPars ) 
		{
			if ( null == migrPars )
				throw new ArgumentNullException ("migrPars");

			if (!migrPars.m_Parameters.ContainsKey (DNS_MIGRATOR_PARS))
				migrPars.m_Parameters[DNS_MIGRATOR_PARS] = new DnsMigratorParameters();

			return (DnsMigratorParameters) migrPars.m_Parameters[DNS_MIGRATOR_PARS];
		}

		private Hashtable m_selectedZones = new Hashtable();
		private Hashtable m_secondaryZones = new Hashtable();

		private void addZonesToTable(Hashtable hashtable, string zones)
		{
			// Replaces the previous contents and skips blank items; when names differ only in
			// case, the first spelling wins, so "Ex.com,ex.com,,b.net" keeps Ex.com and b.net.
			hashtable.Clear();
			if(zones != null && zones != String.Empty) 
			{
				foreach(string item in zones.Split(',')) 
				{
					if(item.Trim() != String.Empty && !hashtable.ContainsKey(item.ToLower()))
						hashtable.Add(item.ToLower(), item);
				}
			}
		}
		public void SetSelectedZones(string zonenames)
		{
			addZonesToTable(m_selectedZones, zonenames);
		}
		public void SetSecondaryZones(string zonenames)
		{
			addZonesToTable(m_secondaryZones, zonenames);
		}

		public bool IsDomainSelected(string DomainName) 
		{
			if (null == DomainName)
				throw new ArgumentNullException("DomainName");
			DomainName = DomainName.ToLower();
			// An empty selection selects every domain, and secondary zones count as selected too.
			if(m_selectedZones.Count == 0)
				return true;
			return m_selectedZones.ContainsKey(DomainName) || m_secondaryZones.ContainsKey(DomainName);
		}

		public bool IsMigrateAsSecondary(string DomainName) 
		{
			if (null == DomainName)
				throw new ArgumentNullException("DomainName");
			return m_secondaryZones.ContainsKey(DomainName.ToLower());
		}
		public string GetSelectedDomains()
		{
			if(m_selectedZones != null && m_selectedZones.Count > 0) 
			{
				string retval = String.Empty;
				// Joins the original spellings with commas in hashtable order, which need not
				// match the input order; returns null when nothing is selected.
				foreach(string item in m_selectedZones.Keys) 
				{
					if(retval != String.Empty) retval += ',';
					retval += (string) m_selectedZones[item];
				}
				return retval;
			}
			return null;
		}

	}
}
