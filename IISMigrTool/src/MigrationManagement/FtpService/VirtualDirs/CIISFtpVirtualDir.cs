/*
 * Reads an FTP virtual directory's physical path, access flags and UNC credentials. As a container
 * it enumerates its nested IIsFtpVirtualDir children, wrapping each as another CIISFtpVirtualDir.
 * Every property reads element 0 of the named property and casts it, so a value of another type
 * throws InvalidCastException.
 */
namespace IISMigrTool.MigrationManagement.FtpService.VirtualDirs
{
	/// <summary>
	/// Summary description for CIISFtpVirtualDir.
	/// </summary>
	public class CIISFtpVirtualDir : MigrationManagement.BaseObjects.CIISContainer, IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs.IISFtpVirtualDir
	{
		private const string FTP_DIR_KEY_TYPE = "IIsFtpVirtualDir";

		private const string m_Path				= "Path";
		private const string m_accessFlags		= "AccessFlags";
		private const string m_uncPassword		= "UNCPassword";
		private const string m_uncUserName		= "UNCUserName";

		/// <summary>
		/// Bit masks tested against AccessFlags: AccessFlags 3 gives both read and write, and 1
		/// gives read only.
		/// </summary>
		private const uint m_bmAccessWrite		= 0x00000002;
		private const uint m_bmAccessRead		= 0x00000001;

		public CIISFtpVirtualDir(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path, FTP_DIR_KEY_TYPE)
		{
		}

	#region IEnumerator Members

		public new object Current
		{
			get
			{
				MigrationCore.BaseCore.IISObject serverFtp = (MigrationCore.BaseCore.IISObject)base.Current;
				return new CIISFtpVirtualDir(serverFtp.Provider, serverFtp.Path);
			}
		}

	#endregion

		#region CIISFtpVirtualDir Members

		public string DataPath
		{
			get
			{
				return (string)GetPropertyValue(m_Path, 0);
			}
		}

		public int AccessFlags
		{
			get
			{
				return (int)GetPropertyValue(m_accessFlags, 0);
			}
		}

		public bool AccessRead
		{
			get
			{
				// int & uint is evaluated as long, so the mask test holds for any AccessFlags
				// value, negative ones included.
				return ((AccessFlags & m_bmAccessRead) != 0);
			}
		}

		public bool AccessWrite
		{
			get
			{
				return ((AccessFlags & m_bmAccessWrite) != 0);
			}
		}

		public string UNCPassword
		{
			get
			{
				return (string)GetPropertyValue(m_uncPassword, 0);
			}
		}

		public string UNCUserName
		{
			get
			{
				return (string)GetPropertyValue(m_uncUserName, 0);
			}
		}
        #endregion

        #region IISFtpVirtualDir Members

        public MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs.IISFtpVirtualDir GetFtpVirtualDir(int index)
        {
            // The index counts only IIsFtpVirtualDir children, because that key type is passed to
            // the base constructor.
            MigrationCore.BaseCore.IISObject serverFtp = (MigrationCore.BaseCore.IISObject)base.GetObject(index);
            return new CIISFtpVirtualDir(serverFtp.Provider, serverFtp.Path);
        }

        #endregion
    }
}
