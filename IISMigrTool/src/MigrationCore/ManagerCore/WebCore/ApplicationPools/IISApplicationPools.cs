/*
 * Container of application pools with typed access to each pool by index.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.ApplicationPools
{
	public interface IISApplicationPools : IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISApplicationPool GetApplicationPool(int index);
	}
}
