/*
 * Container node in the dummy virtual directory tree that exposes both the web virtual directories
 * and the plain web directories beneath it.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.DummyVirtualDir
{
	public interface IISDummyVirtualDir : IISDummyVirtualDirs, IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISWebVirtualDirs GetWebVirtualDirs();

		IISWebDirectories GetWebDirectories();
	}
}
