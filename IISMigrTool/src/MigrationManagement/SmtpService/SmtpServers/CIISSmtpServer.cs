/*
 * Adds nothing to CIISControl, so start, stop, pause, continue and recycle calls go straight to
 * the provider's control object.
 */
namespace IISMigrTool.MigrationManagement.SmtpService.SmtpServers
{
	/// <summary>
	/// Summary description for CIISSmtpServer.
	/// </summary>
	public class CIISSmtpServer : BaseObjects.CIISControl, MigrationCore.ManagerCore.SmtpCore.SmtpServers.IISSmtpServer
	{
		public CIISSmtpServer(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path)
		{
		}
	}
}
