/*
 * Wraps one web service node, reached through an IISProvider at a path, and hands out wrappers for
 * its parts. Each getter builds a new wrapper on every call from the Provider and Path kept by
 * CIISObject, so nothing is cached and no call order is needed. Web servers sit at the service
 * path itself, while pools, filters and info sit at fixed sub-paths.
 */
namespace IISMigrTool.MigrationManagement.WebService
{
  using System;
  using IISMigrTool.MigrationCore.ProviderCore;
  using IISMigrTool.MigrationCore.ManagerCore.WebCore;
  using IISMigrTool.MigrationManagement.BaseObjects;
  using IISMigrTool.MigrationManagement.WebService.WebInfo;
  using IISMigrTool.MigrationManagement.WebService.Filters;
  using IISMigrTool.MigrationManagement.WebService.WebServers;
  using IISMigrTool.MigrationManagement.WebService.ApplicationPools;

	public  class CIISWebService: CIISObject, IISWebService
  {
    /// <summary>
    /// These suffixes are appended to Path with no separator added, so Path should not end in a
    /// slash; a Path of /LM/W3SVC gives /LM/W3SVC/AppPools.
    /// </summary>
    private const string APP_POOLS_PATH = "/AppPools";
    private const string FILTERS_PATH = "/Filters";
    private const string WEB_INFO_PATH = "/Info";

    public CIISWebService(IISProvider provider, String path):base(provider, path)
	{
	}
	/// <summary>
	/// Uses the service path unchanged; the returned container picks out its IIsWebServer children
	/// by key type.
	/// </summary>
	public IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServers GetWebServers ()
	{
		return new  IISMigrTool.MigrationManagement.WebService.WebServers.CIISWebServers( Provider, Path );
	}
	public IISMigrTool.MigrationCore.ManagerCore.WebCore.ApplicationPools.IISApplicationPools GetApplicationPools ()
	{
		return new  IISMigrTool.MigrationManagement.WebService.ApplicationPools.CIISApplicationPools( Provider, Path + APP_POOLS_PATH );
	}
	public IISMigrTool.MigrationCore.ManagerCore.WebCore.Filters.IISFilters GetFilters ()
	{
		return new  IISMigrTool.MigrationManagement.WebService.Filters.CIISFilters( Provider, Path + FILTERS_PATH );
	}
	public IISMigrTool.MigrationCore.ManagerCore.WebCore.WebInfo.IISWebInfo GetWebInfo ( )
	{
		return new  IISMigrTool.MigrationManagement.WebService.WebInfo.CIISWebInfo( Provider, Path + WEB_INFO_PATH);
	}
  }
}
