/*
 * Exposes one object for building an IIS dump of the selected domains. The constructor keeps the
 * IIS manager, domain list, migration version and client-only flag, and creates a single
 * DumpComposer from them. Preparing a dump and reading domain names back from a backup both go to
 * that composer. Each quick-info and IP-address request creates a new composer of its own.
 */
using System.Collections;
using System.Collections.Specialized;

using IISMigrTool.MigrationCore.ManagerCore;

using IISMigrTool.DumpBuilder.DumpComposer75;


namespace IISMigrTool.DumpBuilder
{
	/// <summary>
	/// Summary description for IISDumpBuilder.
	/// </summary>
	
	public class CIISDumpBuilder
	{
		IISManager m_iisManager;
		ArrayList m_selectedDomains;
		MigrationVersion m_migrationVersion;
		DumpComposer		m_dumpComposer;
		bool		m_migrateClientOnly;
	
		public CIISDumpBuilder(IISManager iisManager, ArrayList selectedDomains, MigrationVersion migrationVersion, bool migrateClientOnly)
		{
			m_iisManager = iisManager;
			m_selectedDomains = selectedDomains;
			m_migrationVersion = migrationVersion;
			m_migrateClientOnly = migrateClientOnly;

			// Created once here, so every PrepareDump and GetDomainsFromBackup call on this
			// builder goes to the same composer and shares its state.
			m_dumpComposer = new DumpComposer(m_iisManager, m_selectedDomains, m_migrationVersion, migrateClientOnly);
		}


		public string GetQuickInfo()
		{
			QuickInfoComposer quickInfoComposer = new QuickInfoComposer(m_iisManager);
			return quickInfoComposer.GetQuickInfo();
		}

		public string GetIPAddressesInfo(string selectedAccounts)
		{
			IpInfoComposer ipInfoComposer = new IpInfoComposer(m_iisManager);
			return ipInfoComposer.GetIPAddressesInfo(selectedAccounts);
		}

		public void PrepareDump(string backupFolder)
		{
			// Passes empty directory and custom-error tables, so the composer runs with no
			// mappings.
			PrepareDump(backupFolder, new Hashtable(), new StringDictionary());
		}

		public void PrepareDump(string backupFolder, Hashtable directoryMapping, StringDictionary customErrorsMapping)
		{
			m_dumpComposer.PrepareDump(backupFolder, directoryMapping, customErrorsMapping);
		}
		
        public string[] GetDomainsFromBackup(string backupFolder)
        {
            return m_dumpComposer.GetDomainsFromBackup(backupFolder);
        }
	}
}
