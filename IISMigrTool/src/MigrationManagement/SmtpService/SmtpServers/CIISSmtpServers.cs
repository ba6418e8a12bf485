/*
 * Lists the IIsSmtpServer children of an SMTP service path and wraps each as a CIISSmtpServer.
 * This happens both by filtered index and through the hiding Current used in enumeration.
 */
using System.Collections;

namespace IISMigrTool.MigrationManagement.SmtpService.SmtpServers
{
	/// <summary>
	/// Summary description for CIISSmtpServers.
	/// </summary>
	public class CIISSmtpServers : BaseObjects.CIISContainer, MigrationCore.ManagerCore.SmtpCore.SmtpServers.IISSmtpServers
	{
		private const string SMTP_SERVER_KEY_TYPE = "IIsSmtpServer";

		public CIISSmtpServers(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path, SMTP_SERVER_KEY_TYPE)
		{
		}

		public MigrationCore.ManagerCore.SmtpCore.SmtpServers.IISSmtpServer GetSmtpServer(int index)
		{
			// base.GetObject applies the key-type filter, so index 0 is the first SMTP server even
			// when other child types come before it.
			MigrationCore.BaseCore.IISObject serverSmtp = (MigrationCore.BaseCore.IISObject)base.GetObject(index);
			return new CIISSmtpServer(serverSmtp.Provider, serverSmtp.Path);
		}

		#region IEnumerator Members

		public new object Current
		{
			get
			{
				MigrationCore.BaseCore.IISObject serverSmtp = (MigrationCore.BaseCore.IISObject)base.Current;
                return new CIISSmtpServer(serverSmtp.Provider, serverSmtp.Path);
			}
		}

		#endregion
	}
}
