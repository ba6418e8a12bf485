/*
 * Treats a directory node as a container and exposes the web virtual directory and web directory
 * collections, both built on its own provider and path. It passes string.Empty rather than null as
 * the child key type. The base class therefore takes its KeyType-filtered branch for counting,
 * indexing and enumeration.
 */
namespace IISMigrTool.MigrationManagement.WebService.DummyVirtualDir
{
	/// <summary>
	/// Summary description for CIISDummyVirtualDir.
	/// </summary>
	public class CIISDummyVirtualDir : MigrationManagement.BaseObjects.CIISContainer, IISMigrTool.MigrationCore.ManagerCore.WebCore.DummyVirtualDir.IISDummyVirtualDir
	{
		public CIISDummyVirtualDir(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path, string.Empty)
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

		#region IISVirtualDir Members

		public MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDirs GetWebVirtualDirs()
		{
			return new IISMigrTool.MigrationManagement.WebService.VirtualDirs.CIISWebVirtualDirs(this.Provider, this.Path);
		}
		public MigrationCore.ManagerCore.WebCore.WebDirectory.IISWebDirectories GetWebDirectories()
		{
			return new IISMigrTool.MigrationManagement.WebService.WebDirectory.CIISWebDirectories(this.Provider, this.Path);
		}

		#endregion
	}
}
