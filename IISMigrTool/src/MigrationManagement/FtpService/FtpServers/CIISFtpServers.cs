/*
 * Lists the children of an FTP service path whose KeyType is IIsFtpServer. It hands each out as a
 * new CIISFtpServer made from the child's provider and path.
 */
namespace IISMigrTool.MigrationManagement.FtpService.FtpServers
{
	/// <summary>
	/// Summary description for CIISFtpServers.
	/// </summary>
	public class CIISFtpServers : MigrationManagement.BaseObjects.CIISContainer, IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers.IISFtpServers
	{
		private const string FTP_SERVER_KEY_TYPE = "IIsFtpServer";

		public CIISFtpServers(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path, FTP_SERVER_KEY_TYPE)
		{
		}

		public MigrationCore.ManagerCore.FtpCore.FtpServers.IISFtpServer GetFtpServer(int index)
		{
			MigrationCore.BaseCore.IISObject serverFtp = (MigrationCore.BaseCore.IISObject)base.GetObject(index);
			return new CIISFtpServer(serverFtp.Provider, serverFtp.Path);
		}

		#region IEnumerator Members

		/// <summary>
		/// Hides the base Current with a wrapping version. The base MoveNext still tests the raw
		/// item, and each read allocates a fresh wrapper.
		/// </summary>
		public new object Current
		{
			get
			{
				MigrationCore.BaseCore.IISObject serverFtp = (MigrationCore.BaseCore.IISObject)base.Current;
				return new CIISFtpServer(serverFtp.Provider, serverFtp.Path);
			}
		}

		#endregion
	}
}
