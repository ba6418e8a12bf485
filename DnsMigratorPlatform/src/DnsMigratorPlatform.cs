using System;
using DNSMigrMng;
using ForeignMigratorCore;

namespace DnsMigratorPlatform
{
	/// <summary>
	/// Source platform for DNS zones: the zones the DNS providers of Platforms/DnsMigrator see on
	/// this host.
	/// </summary>
	public class DnsMigratorPlatform : IMigratorPlatform, ILocalMigratorPlatform, IConfigurablePlatform
	{
		public string PlatformID
		{
			get { return DnsMigratorConfigs.DnsMigratorPlatformID; }
		}

		public string PlatformName
		{
			get { return "DNS"; }
		}

		public string PlatformDescription
		{
			get { return "Migration of DNS zones"; }
		}

		/// <summary>
		/// True when an available provider can back up zones.
		/// </summary>
		public bool PlatformDetected
		{
			get
			{
				DnsMigrMng.ReloadProviders();
				return DnsMigrMng.HasInformationForBackup;
			}
		}

		public Version AgentVersion
		{
			get { return typeof(DnsMigratorAgent).Assembly.GetName().Version; }
		}

		public IAgent GetAgent(Guid sessionKey)
		{
			return new DnsMigratorAgent();
		}

		/// <summary>
		/// The platform's &lt;Platform&gt; settings (DNS.config form); providers are created again so
		/// that they take their parameters from it.
		/// </summary>
		public void SetPlatformConfig(Guid sessionKey, string platformConfig)
		{
			if (platformConfig != null)
			{
				DnsMigratorConfig.ReadConfig(platformConfig);
			}
			DnsMigrMng.ReloadProviders();
		}
	}
}
