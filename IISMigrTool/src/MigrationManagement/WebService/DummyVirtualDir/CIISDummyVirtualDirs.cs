/*
 * A container of directory nodes that passes string.Empty, not null, as the child key type. It
 * wraps each enumerated child as a CIISDummyVirtualDir built from that child's provider and path.
 */
namespace IISMigrTool.MigrationManagement.WebService.DummyVirtualDir
{
	/// <summary>
	/// Summary description for CIISDummyVirtualDirs.
	/// </summary>
	public class CIISDummyVirtualDirs : MigrationManagement.BaseObjects.CIISContainer, MigrationCore.ManagerCore.WebCore.DummyVirtualDir.IISDummyVirtualDirs
	{
		public CIISDummyVirtualDirs(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path, string.Empty)
		{
		}

		#region IEnumerator Members

		public new object Current
		{
			get
			{
				MigrationCore.BaseCore.IISObject virtualDir = (MigrationCore.BaseCore.IISObject)base.Current;
				return new CIISDummyVirtualDir(virtualDir.Provider, virtualDir.Path);
			}
		}

		#endregion
	}
}
