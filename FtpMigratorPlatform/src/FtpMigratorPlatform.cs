using System;
using FTPMigrMng;
using ForeignMigratorCore;

namespace FtpMigratorPlatform
{
	/// <summary>
	/// Source platform for FTP domains: the domains the FTP providers of Platforms/FtpMigrator see
	/// on this host.
	/// </summary>
	public class FtpMigratorPlatform : IMigratorPlatform, ILocalMigratorPlatform, IConfigurablePlatform
	{
		public string PlatformID
		{
			get { return FtpMigratorConfigs.FtpMigratorPlatformID; }
		}

		public string PlatformName
		{
			get { return "FTP"; }
		}

		public string PlatformDescription
		{
			get { return "Migration of FTP domains, their users and content"; }
		}

		/// <summary>
		/// True when an available provider can back up domains.
		/// </summary>
		public bool PlatformDetected
		{
			get
			{
				FtpMigrMng.ReloadProviders();
				return FtpMigrMng.HasInformationForBackup;
			}
		}

		public Version AgentVersion
		{
			get { return typeof(FtpMigratorAgent).Assembly.GetName().Version; }
		}

		public IAgent GetAgent(Guid sessionKey)
		{
			return new FtpMigratorAgent();
		}

		/// <summary>
		/// The platform's &lt;Platform&gt; settings (FTP.config form); providers are created again so
		/// that they take their parameters from it.
		/// </summary>
		public void SetPlatformConfig(Guid sessionKey, string platformConfig)
		{
			if (platformConfig != null)
			{
				FtpMigratorConfig.ReadConfig(platformConfig);
			}
			FtpMigrMng.ReloadProviders();
		}
	}
}
