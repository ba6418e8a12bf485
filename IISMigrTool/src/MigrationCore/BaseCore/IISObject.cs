/*
 * Base node of the IIS object model: a provider-backed object with a path, name and parent. Its
 * properties are read and written by name and element index, because one property can hold several
 * values.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.ProviderCore;

#endregion

namespace IISMigrTool.MigrationCore.BaseCore
{
	public interface IISObject : IISObjectCommand, IEnumerable, IEnumerator
	{
		IISProvider Provider { get; set; }
		string Path { get; }
		string Name { get; }
		IISObject ParentObject { get; }
		int GetPropertyValueCollectionCount(string name);
		object GetPropertyValue(string name, int index);
		void SetPropertyValue(string name, int index, object value);
		bool IsPropertyExists(string propertyName);
		void Commit();
		void Reload();
	}
}
