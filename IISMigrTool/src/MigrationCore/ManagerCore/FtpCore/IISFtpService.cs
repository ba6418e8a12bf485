/*
 * Root of the FTP side of the object model, giving access to the collection of FTP sites.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.FtpCore
{
	public interface IISFtpService : IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISFtpServers GetFtpServers();
	}
}
