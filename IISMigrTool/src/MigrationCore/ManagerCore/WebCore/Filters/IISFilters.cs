/*
 * Container of filters with typed access to each filter by index.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.Filters
{
	public interface IISFilters : IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISFilter GetFilter(int index);
	}
}
