/*
 * Holds a fixed list of metabase providers, Directory Services first and ADSI second, and hands
 * them out by index.
 */
using System;

using IISMigrTool.MigrationCore.ProviderCore;
using IISMigrTool.MetabaseProviders.ADSIProvider;
using IISMigrTool.MetabaseProviders.DSProvider;

namespace IISMigrTool.MetabaseProviders
{
	public class CIISProviderManager : IISProviderManager
	{
		private IISProvider[] m_providers = {
										new IISMigrTool.MetabaseProviders.DSProvider.DSProvider(),
										new IISMigrTool.MetabaseProviders.ADSIProvider.ADSIProvider()
										};

		public CIISProviderManager()
		{
		
		}

		public int GetCount()
		{
			return m_providers.Length;
		}

		public IISProvider GetProvider(int index)
		{
			if(index < 0 || index >= GetCount())
			{
				throw new ArgumentOutOfRangeException("index");
			}

			return m_providers[index];
		}

		public IISProvider GetDefaultProvider()
		{
			// The default is index 0, the DSProvider instance; reordering the array changes the
			// default for all callers.
			return m_providers[0];
		}
	}
}
