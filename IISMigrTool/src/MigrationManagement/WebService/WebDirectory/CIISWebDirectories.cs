/*
 * Lists the web directories under a path by giving CIISContainer the IIsWebDirectory key type.
 * Enumeration rewraps each current child as a CIISWebDirectory. Unlike the virtual directory list,
 * it has no indexed getter.
 */
namespace IISMigrTool.MigrationManagement.WebService.WebDirectory
{
  using System;
  using IISMigrTool.MigrationCore.BaseCore;
  using IISMigrTool.MigrationCore.ProviderCore;
  using IISMigrTool.MigrationManagement.BaseObjects;
  using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;

	public  class CIISWebDirectories: CIISContainer, IISWebDirectories
  { 
		private const 	string 	c_iisWebDirectory 		= "IIsWebDirectory";

    public CIISWebDirectories(IISProvider provider, String path):
    		base(provider, path, c_iisWebDirectory)
	{
	}
	
	public object Current 
	 { get {
	 	IISObject iisObj = (IISObject)base.Current;
	 	return 	new CIISWebDirectory(iisObj.Provider,iisObj.Path);
	 }
	}	
	}
}
