using System;
using FTPMigrMng;
using ForeignMigratorCore;

namespace FtpMigratorPlatform
{
	/// <summary>
	/// Agent of the FTP platform: the quick info is the FTP domains XML, the dump is
	/// FtpMigrator/FtpMigrator.xml and the content folders written by FtpMigrMng.
	/// </summary>
	public class FtpMigratorAgent : IAgent
	{
		private AgentStatus m_status = AgentStatus.None;

		public FtpMigratorAgent()
		{
			FtpMigrMng.ReloadProviders();
		}

		public string PlatformID
		{
			get { return FtpMigratorConfigs.FtpMigratorPlatformID; }
		}

		public Version AgentVersion
		{
			get { return GetType().Assembly.GetName().Version; }
		}

		public AgentStatus Status
		{
			get { return m_status; }
		}

		public bool Initialize(MigrationParameters param)
		{
			m_status = AgentStatus.Initialized;
			return true;
		}

		public DumpDescription InitializeDump(DumpDescription dumpDesc)
		{
			dumpDesc.m_FormatID = "{0F34DC20-1EB5-454d-8A99-F70392C240D1}";
			dumpDesc.m_FormatVersion = new Version(1, 0);
			return dumpDesc;
		}

		public string GetQuickInfoXml()
		{
			FtpMigrMng mng = new FtpMigrMng();
			mng.BackupDomainsList();
			return mng.GetDomainsListAsXml();
		}

		public string GetIPAddressesXml(string selectedAccounts)
		{
			return String.Empty;
		}

		/// <summary>
		/// Backs up the selected domains (a ',' list; all domains the providers list when none is
		/// given).
		/// </summary>
		public DumpDescription PrepareDump(DumpDescription dumpDesc, string selectedAccounts)
		{
			m_status = AgentStatus.Dumping;
			FtpMigrMng mng = new FtpMigrMng();
			string[] domains;
			if (selectedAccounts != null && selectedAccounts != String.Empty)
			{
				domains = selectedAccounts.Split(',');
			}
			else
			{
				mng.BackupDomainsList();
				domains = mng.GetDomainsList();
			}
			mng.BackupFtpDomains(dumpDesc, domains);
			m_status = AgentStatus.Dumped;
			return dumpDesc;
		}
	}
}
