/*
 * Calls a method on the object by name, passing any number of arguments.
 */
#region Using Directives

using IISMigrTool.MigrationCore.ProviderCore;

#endregion

namespace IISMigrTool.MigrationCore.BaseCore
{
	public interface IISObjectCommand
	{
		object Invoke(string methodName, params object[] args);
	}
}
