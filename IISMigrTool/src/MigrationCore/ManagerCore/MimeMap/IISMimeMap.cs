#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.MimeMap
{
	/// <summary>
	/// The service-wide MIME map (W3SVC/MimeMap).
	/// </summary>
	public interface IISMimeMap : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
	}
}
