using System;
using ForeignMigratorCore;
using MailMsgMigrMng;
using MailMsgMigratorAgent;

namespace MailMsgMigratorPlatform
{
	/// <summary>
	/// The mail source platform: the mail server providers in this folder (*mailsrvprovider.dll)
	/// read the source server, and MailMsgMigratorAgentImpl packs their accounts and messages.
	/// </summary>
	public class MailMsgMigratorPlatform : IMigratorPlatform, ILocalMigratorPlatform
	{
		public MailMsgMigratorPlatform()
		{
		}

		public string PlatformID
		{
			get { return MailMigratorConfigs.MailMigratorPlatformID; }
		}

		public string PlatformName
		{
			get { return "Mail server"; }
		}

		public string PlatformDescription
		{
			get { return "Migration of mail accounts and messages from a mail server"; }
		}

		public bool PlatformDetected
		{
			get
			{
				MailMigratorMng.ReloadProviders();
				for (int i = 0; i < MailSrvProvider.ProvidersCount; i++)
				{
					if (MailSrvProvider.GetProvider(i, true) != null)
						return true;
				}
				return false;
			}
		}

		public Version AgentVersion
		{
			get { return typeof(MailMsgMigratorAgentImpl).Assembly.GetName().Version; }
		}

		public IAgent GetAgent(Guid sessionKey)
		{
			MailMigratorMng.ReloadProviders();
			return new MailMsgMigratorAgentImpl();
		}
	}
}
