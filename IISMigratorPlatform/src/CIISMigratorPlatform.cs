/*
 * Presents IIS to the migration framework as a source platform. Name and detection come from a new
 * CIISMigrationTool on each read, and agent work goes to a new Agent on each call. The in-place
 * check reads the agent's quick-info XML, and the platform config string goes to IISAgentConfig.
 */
using System;
using System.Xml;
using ForeignMigratorCore;
using IISMigrTool;
using IISAgent;
using Logger = ForeignMigratorCore.Logger;

namespace IISMigratorPlatform
{
	public class CIISMigratorPlatform : IMigratorPlatform, IInplaceMigratorPlatform, ILocalMigratorPlatform, IConfigurablePlatform
	{
		public CIISMigratorPlatform()
		{
		}

		#region IMigratorPlatform Members

		public string PlatformID
		{
			get
			{
				return "{63ABF3F1-DFE5-481b-9B37-1F9EA8515DF7}";
			}
		}

		public string PlatformName
		{
			get
			{
				CIISMigrationTool migrationTool = new CIISMigrationTool();
				// The tool is queried on every read, so the name shows "IIS " followed by whatever
				// version it reports at that moment.
				return String.Format("IIS {0}", migrationTool.GetIISVersion());
			}
		}

		public string PlatformDescription
		{
			get
			{
				return String.Format("Migration from {0}", PlatformName);
			}
		}

		public bool PlatformDetected
		{
			get
			{
				CIISMigrationTool migrationTool = new CIISMigrationTool();
				return migrationTool.IISDetected();
			}
		}

		public Version AgentVersion
		{
			get
			{
				return typeof(Agent).Assembly.GetName().Version;
			}
		}

		/// <summary>
		/// The session key is ignored, and each call returns a fresh Agent.
		/// </summary>
		public ForeignMigratorCore.IAgent GetAgent(Guid sessionKey)
		{
			return new Agent();
		}

		#endregion

		#region IInplaceMigratorPlatform Members

		public InplaceMigrationInfo InplaceMigrationInfo
		{
			get
			{
				return InplaceMigrationInfo.IIS;
			}
		}

		public bool HasInplaceMigration
		{
			get
			{
				try
				{
					Logger.Logger.Debug("CIISMigratorPlatform::HasInplaceMigration start");

					// Guid.Empty is enough here because GetAgent does not use the key.
					string quickInfo = GetAgent(Guid.Empty).GetQuickInfoXml();

					Logger.Logger.Debug("CIISMigratorPlatform::HasInplaceMigration GetQuickInfoXml:",quickInfo);

					XmlDomAssistant infoXml = new XmlDomAssistant(quickInfo, false);
					XmlNodeList dmList = infoXml.SelectNodes("/accountslist/account/domain");

					// For example, one account with one domain node gives true, and accounts with
					// no domain nodes give false.
					return (dmList.Count > 0);
				}
				catch (Exception e)
				{
					// Any failure in the agent or the XML parsing is logged and handled here, then
					// control falls through to return false.
					Logger.Logger.Error("CIISMigratorPlatform::HasInplaceMigration",e.Message);
					Msc.HandleException(e, false, true);
				}
				return false;
			}
		}

		public void UnInstall()
		{
			throw new NotSupportedException();
		}

		public DumpDescription PrepareInplaceMigration(DumpDescription dumpDesc)
		{
			Logger.Logger.Debug("CIISMigratorPlatform::PrepareInplaceMigration");
			// Only logs; dumpDesc is not used and null is returned.
			return null;
		}

		public DumpDescription AfterSuccessfulBackup(DumpDescription dumpDesc)
		{
			Logger.Logger.Debug("CIISMigratorPlatform::AfterSuccessufulBackup");

			// do nothing

			return null;
		}

		public DumpDescription BeforeRestoreToZalnotor(DumpDescription dumpDesc)
		{
			Logger.Logger.Debug("CIISMigratorPlatform::BeforeRestoreToZalnotor");
			Agent agent = new Agent();
			// Clears IIS settings using the dump description before the restore, then returns null
			// like the other hooks.
			agent.ClearIISSettings(dumpDesc);
						
			return null;
		}

		#endregion

		#region IConfigurablePlatform Members

		public void SetPlatformConfig(Guid sessionKey, string platformConfig)
		{
			// The session key is unused; the config goes to a static initializer, so it is not
			// scoped per session.
			IISAgentConfig.Initialize(platformConfig);
		}

		#endregion
	}
}
