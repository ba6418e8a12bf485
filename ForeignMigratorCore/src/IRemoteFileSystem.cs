/*
 * Disposable remote file access that downloads files or directories to local paths and deletes
 * remote directories.
 */
using System;

namespace ForeignMigratorCore
{
	public interface IRemoteFileSystem: IDisposable
	{
		void DownloadFile(string remotePath, string localPath, bool overwrite);
		void DownloadDirectory(string remotePath, string localPath, bool overwrite);
		void DeleteDirectory(string remotePath, bool recursive);
	}
}
