/*
 * Collection node whose children are reached by position, by position within a key type, or by
 * schema class and relative path; it can also create and delete children by schema class and
 * relative name.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.ProviderCore;

#endregion

namespace IISMigrTool.MigrationCore.BaseCore
{
	public interface IISContainer : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		// Methods
		int GetCount();
		IISObject GetObject(int index);
		int GetCount(string keyType);
		IISObject GetObject(string keyType, int index);
		IISObject GetObject(string schemaClassName, string relativePath);
		IISObject CreateObject(string schemaClassName, string relativeName);
		int DeleteObject(string schemaClassName, string relativeName);
	}
}
