/*
 * Container of FTP virtual directories with typed access to each child by index.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs
{
	public interface IISFtpVirtualDirs : IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISFtpVirtualDir GetFtpVirtualDir(int index);
	}
}
