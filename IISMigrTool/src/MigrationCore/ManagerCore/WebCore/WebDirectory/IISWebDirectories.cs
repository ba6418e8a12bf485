#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory
{
	/// <summary>
	/// The plain folders (IIsWebDirectory) under a site or directory.
	/// </summary>
	public interface IISWebDirectories : IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
	}
}
