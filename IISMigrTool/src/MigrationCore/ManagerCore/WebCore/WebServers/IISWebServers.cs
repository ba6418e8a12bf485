/*
 * Container of web sites with typed access to each site by index.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers
{
	public interface IISWebServers : IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISWebServer GetWebServer(int index);
	}
}
