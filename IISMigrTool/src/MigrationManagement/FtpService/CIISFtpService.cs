/*
 * Represents the FTP service node. Each GetFtpServers call builds a new CIISFtpServers on the same
 * provider and path, which lists that node's IIsFtpServer children.
 */
namespace IISMigrTool.MigrationManagement.FtpService
{
	/// <summary>
	/// Summary description for CIISFtpService.
	/// </summary>
	public class CIISFtpService : BaseObjects.CIISObject, MigrationCore.ManagerCore.FtpCore.IISFtpService
	{
		public CIISFtpService(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path)
		{
		}

		public MigrationCore.ManagerCore.FtpCore.FtpServers.IISFtpServers GetFtpServers()
		{
			return new MigrationManagement.FtpService.FtpServers.CIISFtpServers(this.Provider, this.Path);
		}
	}
}
