/*
 * Controllable application pool that can also list the applications assigned to it.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.ApplicationPools
{
	public interface IISApplicationPool : IISControl, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		string[] EnumAppsInPool();
	}
}
