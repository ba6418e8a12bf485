/*
 * Holds the FTP domain map for one MigrationParameters table, reached through the shared, lazily
 * created instance. The map sends each source domain to a target domain, with an optional "*"
 * entry as the default.
 */
using System;
using System.Collections;

namespace ForeignMigratorCore
{
	[Serializable]
	public class FtpMigratorParameters
	{
		private const string FTP_MIGRATOR_PARS = "FtpMigratorParameters";

		public static FtpMigratorParameters GetFtpMigratorParameters( DumpDescription dumpDesc ) 
		{
			if ( null == dumpDesc)
				throw new ArgumentNullException ("dumpDesc");

			return GetFtpMigratorParameters (dumpDesc.m_MigrationParameters);
		}

		public static FtpMigratorParameters GetFtpMigratorParameters( MigrationParameters migrPars ) 
		{
			if ( null == migrPars )
				throw new ArgumentNullException ("migrPars");

			if (!migrPars.m_Parameters.ContainsKey (FTP_MIGRATOR_PARS))
				migrPars.m_Parameters[FTP_MIGRATOR_PARS] = new FtpMigratorParameters();

			return (FtpMigratorParameters) migrPars.m_Parameters[FTP_MIGRATOR_PARS];
		}


		private Hashtable m_ftpMap = new Hashtable();

		public void SetFtpMap(Hashtable map) 
		{
            if (null == map)
                throw new ArgumentNullException("map");

			m_ftpMap = (Hashtable) map.Clone();
		}

		public string[] GetDomains() 
		{
			ArrayList retval = new ArrayList();

			foreach (string key in m_ftpMap.Keys) 
			{
				// The "*" default and empty keys are left out of the domain list.
				if (key != "*" && key.Length > 0)
					retval.Add(key);
			}

			return (string[]) retval.ToArray(typeof(string));
		}

		public string GetTargetDomain(string FtpDomain) 
		{
			if (null == FtpDomain)
				throw new ArgumentNullException("FtpDomain");
			if (FtpDomain == String.Empty)
				throw new ArgumentException("FtpDomain");

			// Unlike the database map, the name is not lowercased before lookup. Without a match
			// the "*" target is used, and null means there is no mapping.
			if (m_ftpMap.ContainsKey(FtpDomain))
				return (string) m_ftpMap[FtpDomain];

			if (m_ftpMap.ContainsKey("*"))
				return (string) m_ftpMap["*"];

			return null;
		}
	}
}
