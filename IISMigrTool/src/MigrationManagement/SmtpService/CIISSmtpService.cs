/*
 * Represents the SMTP service node. GetSmtpServers builds a new CIISSmtpServers on the same
 * provider and path, listing its IIsSmtpServer children.
 */
namespace IISMigrTool.MigrationManagement.SmtpService
{
	/// <summary>
	/// Summary description for CIISSmtpService.
	/// </summary>
	public class CIISSmtpService : BaseObjects.CIISObject, MigrationCore.ManagerCore.SmtpCore.IISSmtpService
	{
		public CIISSmtpService(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path)
		{
		}

		public MigrationCore.ManagerCore.SmtpCore.SmtpServers.IISSmtpServers GetSmtpServers()
		{
			return new MigrationManagement.SmtpService.SmtpServers.CIISSmtpServers(this.Provider, this.Path);
		}
	}
}
