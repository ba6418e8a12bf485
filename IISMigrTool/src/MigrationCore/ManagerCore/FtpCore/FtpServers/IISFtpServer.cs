/*
 * FTP site: a controllable object that exposes its virtual directories, its domain name and
 * whether anonymous access is allowed.
 */
#region Using Directives

using System.Collections;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore.FtpCore.FtpServers
{
	public interface IISFtpServer : IISControl, IISObject, IISObjectCommand, IEnumerable, IEnumerator
	{
		IISFtpVirtualDirs GetFtpVirtualDirs();

		string GetDomainName();

		bool AllowAnonymous
		{
			get;
		}
	}
}
