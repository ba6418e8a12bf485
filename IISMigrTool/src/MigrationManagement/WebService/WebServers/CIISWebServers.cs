/*
 * Lists the web sites under a path by giving CIISContainer the IIsWebServer key type. Indexed
 * lookup and enumeration both take the generic child from the base and rewrap it as a
 * CIISWebServer with the same provider and path, so each access makes a new wrapper.
 */
namespace IISMigrTool.MigrationManagement.WebService.WebServers
{
  using System;
  using IISMigrTool.MigrationCore.BaseCore;
  using IISMigrTool.MigrationCore.ProviderCore;
  using IISMigrTool.MigrationManagement.BaseObjects;
  using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;

	public  class CIISWebServers:CIISContainer, IISWebServers
  { 
		private const  string WEB_SERVER_KEY_TYPE = "IIsWebServer";
		public CIISWebServers(IISProvider provider, String path):base(provider, path, WEB_SERVER_KEY_TYPE) {}
    
        public IISWebServer GetWebServer( int index)
		{ 
			IISObject iisObj = GetObject( index );
			return new CIISWebServer( iisObj.Provider, iisObj.Path );
		}
        public object Current
        {
	        get 
	        {
	 	        IISObject iisObj = (IISObject) base.Current;
	 	        return new CIISWebServer( iisObj.Provider, iisObj.Path );
	         }
		}
	}
}
