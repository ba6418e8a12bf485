/*
 * Collects the IIsFtpVirtualDir children of an FTP server path and returns them as
 * CIISFtpVirtualDir wrappers. They come either by filtered index in GetFtpVirtualDir or through
 * the hiding Current during enumeration.
 */
namespace IISMigrTool.MigrationManagement.FtpService.VirtualDirs
{
	public class CIISFtpVirtualDirs : MigrationManagement.BaseObjects.CIISContainer, IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs.IISFtpVirtualDirs
	{
		private const string FTP_DIR_KEY_TYPE = "IIsFtpVirtualDir";

		public CIISFtpVirtualDirs(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path, FTP_DIR_KEY_TYPE)
		{
		}

		public MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs.IISFtpVirtualDir GetFtpVirtualDir(int index)
		{
			MigrationCore.BaseCore.IISObject serverFtp = (MigrationCore.BaseCore.IISObject)base.GetObject(index);
			return new CIISFtpVirtualDir(serverFtp.Provider, serverFtp.Path);
		}

		#region IEnumerator Members

		public new object Current
		{
			get
			{
				// A new wrapper is built on each read, so two reads of Current give distinct
				// objects for the same path.
				MigrationCore.BaseCore.IISObject serverFtp = (MigrationCore.BaseCore.IISObject)base.Current;
				return new CIISFtpVirtualDir(serverFtp.Provider, serverFtp.Path);
			}
		}

		#endregion
	}
}
