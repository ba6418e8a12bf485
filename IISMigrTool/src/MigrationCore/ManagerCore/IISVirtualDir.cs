/*
 * Virtual directory whose physical path is in DataPath, which the wrappers read, with optional UNC
 * credentials.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore
{
	public interface IISVirtualDir : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		string DataPath
		{
			get;
		}

		string UNCPassword
		{
			get;
		}

		string UNCUserName
		{
			get;
		}
	}
}
