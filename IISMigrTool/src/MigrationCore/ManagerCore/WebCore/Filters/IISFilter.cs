#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.Filters
{
	/// <summary>
	/// One ISAPI filter.
	/// </summary>
	public interface IISFilter : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
	}
}
