/*
 * Web service node that reports the IIS version, either from the object model or from the
 * registry.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.WebInfo
{
	public interface IISWebInfo : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		string GetIISVersion();

		string GetIISVersionFromRegistry();
	}
}
