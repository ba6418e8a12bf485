using System;
using ForeignMigratorCore;
using IISMigrTool;
using Logger = ForeignMigratorCore.Logger;

namespace IISAgent
{
	/// <summary>
	/// The IIS platform's agent: each call hands on to a new CIISMigrationTool on this machine.
	/// </summary>
	public class Agent : IAgent
	{
		private AgentStatus m_status = AgentStatus.None;

		public Agent()
		{
		}

		#region IAgent Members

		public string PlatformID
		{
			get
			{
				// A new platform object is created on every read; nothing is cached.
				return new IISMigratorPlatform.CIISMigratorPlatform().PlatformID;
			}
		}

		public Version AgentVersion
		{
			get
			{
				return this.GetType().Assembly.GetName().Version;
			}
		}

		public AgentStatus Status
		{
			get
			{
				return m_status;
			}
		}

		public bool Initialize(MigrationParameters param)
		{
			// The parameters are not read, and initialization always reports success.
			m_status = AgentStatus.Initialized;
			return true;
		}

		public string GetQuickInfoXml()
		{
			return new CIISMigrationTool().GetQuickInfo();
		}

		public string GetIPAddressesXml(string selectedAccounts)
		{
			return new CIISMigrationTool().GetIPAddressesInfo(selectedAccounts);
		}

		public DumpDescription InitializeDump(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("dumpDesc");

			// Every dump gets this same format ID and version 1.0.
			dumpDesc.m_FormatID = "{7ADEA586-78CA-48c0-BC7E-74C6AEF7EBAE}";
			dumpDesc.m_FormatVersion = new Version(1, 0);
			Logger.Logger.Debug(String.Format("IISAgent::InitializeDump. FormatID ({0}), FormatVersion ({1})", dumpDesc.m_FormatID, dumpDesc.m_FormatVersion));
			return dumpDesc;
		}

		public DumpDescription PrepareDump(DumpDescription dumpDesc, string selectedAccounts)
		{
			// If PrepareDump throws, Status stays Dumping.
			m_status = AgentStatus.Dumping;
			// Unlike InitializeDump, a null dumpDesc is not checked here.
			dumpDesc = new CIISMigrationTool().PrepareDump(dumpDesc, selectedAccounts);
			m_status = AgentStatus.Dumped;
			return dumpDesc;
		}

		#endregion

		public void ClearIISSettings(DumpDescription dumpDesc)
		{
			new CIISMigrationTool().ClearIISSettings(dumpDesc);
		}
	}
}
