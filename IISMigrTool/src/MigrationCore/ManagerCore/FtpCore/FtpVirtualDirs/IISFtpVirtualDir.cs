/*
 * FTP virtual directory: a container of nested FTP directories that adds a raw access flag value
 * plus read and write access switches.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs
{
	public interface IISFtpVirtualDir : IISFtpVirtualDirs, IISContainer, IISVirtualDir, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		int AccessFlags
		{
			get;
		}

		bool AccessRead
		{
			get;
		}

		bool AccessWrite
		{
			get;
		}
	}
}
