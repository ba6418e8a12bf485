#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.DummyVirtualDir
{
	/// <summary>
	/// The nodes with an empty KeyType under a site or directory.
	/// </summary>
	public interface IISDummyVirtualDirs : IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
	}
}
