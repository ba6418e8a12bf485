/*
 * Container of FTP sites that also returns each child, typed as an FTP server, by index.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers
{
	public interface IISFtpServers : IISContainer, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISFtpServer GetFtpServer(int index);
	}
}
