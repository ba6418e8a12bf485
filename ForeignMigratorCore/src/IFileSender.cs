using System;
using System.IO;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Specifies methods common for file managers
	/// </summary>
	public interface IFileSender
	{
		/// <summary>
		/// Specifies if file exists at remote storage
		/// </summary>
		/// <param name="remoteFileName">File name to check</param>
		/// <returns>True if exists</returns>
		bool ExistsFile(string remoteFileName);

		/// <summary>
		/// Specifies if directory exists
		/// </summary>
		/// <param name="remoteDirectoryName">Directory name to check</param>
		/// <returns>True if exists</returns>
		bool ExistsDirectory(string remoteDirectoryName);
		
		/// <summary>
		/// Get local directory name from passed remote directory name
		/// </summary>
		/// <param name="remoteDirectoryName">Remote directory name</param>
		/// <returns>Local directory name</returns>
		string DirectoryShortName(string remoteDirectoryName);

		/// <summary>
		/// Returns FileStream on remote file
		/// </summary>
		/// <param name="remoteFileName">File name for stream</param>
		/// <returns>Stream</returns>
		FileStream GetStream(string remoteFileName);

		/// <summary>
		/// Get set of file in remote directory
		/// </summary>
		/// <param name="remoteDirectoryName">Remote directory name</param>
		/// <returns>Array of files in remote directory according to protocol format</returns>
		string[] GetFiles(string remoteDirectoryName);

		/// <summary>
		/// Get set of directories in remote directory
		/// </summary>
		/// <param name="remoteDirectoryName">Remote directory name</param>
		/// <returns>Array of directories in remote directory according to protocol format</returns>
		string[] GetDirectories(string remoteDirectoryName);
	}
}
