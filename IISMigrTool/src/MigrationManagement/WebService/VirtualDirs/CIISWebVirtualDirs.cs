/*
 * Lists the virtual directories under a path by giving CIISContainer the IIsWebVirtualDir key
 * type. Indexed lookup and enumeration both take the generic child from the base and rewrap it as
 * a CIISWebVirtualDir with the same provider and path.
 */
namespace IISMigrTool.MigrationManagement.WebService.VirtualDirs
{
  using System;
  using IISMigrTool.MigrationCore.BaseCore;
  using IISMigrTool.MigrationCore.ProviderCore;
  using IISMigrTool.MigrationManagement.BaseObjects;
  using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

	public  class CIISWebVirtualDirs: CIISContainer, IISWebVirtualDirs
  { 
    private const  string WEB_DIR_KEY_TYPE = "IIsWebVirtualDir";
    public CIISWebVirtualDirs(IISProvider provider, String path):base(provider, path, WEB_DIR_KEY_TYPE) {}
        public IISWebVirtualDir GetWebVirtualDir( int index)
		{ 
			IISObject iisObj = GetObject( index );
			return new CIISWebVirtualDir( iisObj.Provider, iisObj.Path );
		}
		public object Current 
		 { get {
		 	// The cast throws InvalidCastException if the base enumerator's current item is not an
		 	// IISObject.
		 	IISObject iisObj = (IISObject)base.Current;
		 	return 	new CIISWebVirtualDir(iisObj.Provider,iisObj.Path);
		 }
		}
  }
}
