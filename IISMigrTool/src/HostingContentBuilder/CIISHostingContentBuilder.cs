/*
 * Wraps a content composer chosen by migration version and forwards content preparation and the
 * resulting mapping data to it. The constructor picks the composer, PrepareContent runs it, and
 * the three mapping properties read what that composer exposes.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.HostingContentBuilder.ContentComposer75;

namespace IISMigrTool.HostingContentBuilder 
{
	public class CIISHostingContentBuilder 
	{
		MigrationVersion m_migrationVersion;
		IISManager m_iisManager;
		ArrayList m_selectedDomains;
		IContentComposer m_inner;
		bool m_migrateClientOnly;

		public string MappingFileName 
		{
			get 
			{
				if(m_inner == null)
					throw new NotImplementedException();
                return m_inner.MappingFileName;
			}
		}

		public Hashtable DirectoryMapping 
		{
			get 
			{
				if(m_inner == null)
					throw new NotImplementedException();
				return m_inner.DirectoryMapping;
			}
		}

		public StringDictionary CustomErrorsMapping
		{
			get 
			{
				if(m_inner == null) 
					throw new NotImplementedException();
				return m_inner.CustomErrorsMapping;
			}
		}

		public CIISHostingContentBuilder(IISManager iisManager, ArrayList selectedDomains, MigrationVersion migrationVersion, bool migrateClientOnly)
		{
			m_migrateClientOnly = migrateClientOnly;
			m_migrationVersion = migrationVersion;
			m_iisManager = iisManager;
			m_selectedDomains = selectedDomains;

			// Only MigrationVersion.Native gets a composer. For any other value m_inner stays
			// null, so every property and PrepareContent throws NotImplementedException.
			switch(m_migrationVersion)
			{
				case MigrationVersion.Native:
					m_inner = new NativeContentComposer(m_iisManager, m_selectedDomains, migrateClientOnly);
					break;
			}
		}

		public void PrepareContent(string backupFolder) 
		{
			if(m_inner == null) 
				throw new NotImplementedException();
			m_inner.PrepareContent(backupFolder);
		}

	}
}
