/*
 * Root of the web side of the object model, giving access to the sites, application pools, filters
 * and version information. IISWrappers walks GetWebServers to find a site by its domain name.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.ApplicationPools;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.Filters;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebInfo;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore
{
	public interface IISWebService : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISWebServers GetWebServers();
		IISApplicationPools GetApplicationPools();
		IISFilters GetFilters();
		IISWebInfo GetWebInfo();
	}
}
