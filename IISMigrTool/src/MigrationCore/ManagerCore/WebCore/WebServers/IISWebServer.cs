/*
 * Web site: a controllable object exposing its root, virtual directories, filters, domain name and
 * aliases. IISWrappers matches GetDomainName and walks GetWebVirtualDirs.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.Filters;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers
{
	public interface IISWebServer : IISControl, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISWebVirtualDirs GetWebVirtualDirs();

		IISWebVirtualDir GetRoot();

		IISFilters GetFilters();

		string GetDomainName();

		string[] GetDomainAliases();
	}
}
