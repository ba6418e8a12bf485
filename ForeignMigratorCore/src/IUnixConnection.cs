/*
 * Abstracts a connection to a Unix host: file and directory checks, transfers in both directions,
 * directory listing, removal, and running Perl scripts remotely (blocking or async) or from a
 * Windows path.
 */
using System.Collections;

namespace ForeignMigratorCore
{
	public interface IUnixConnection
	{
		bool CheckConnection();
		bool IsDirectory(string unixFilePath);
        bool FileExists(string unixFilePath);
	    bool CreateDirectory(string unixDir);
        bool SendFile(string winFilePath, string unixFilePath, bool isBinary);
        bool SendTextToFile(string textFileContent, string unixFilePath, bool isBinary);
		bool ReceiveFile(string unixFilePath, string winFilePath);
		string ReceiveTextFromFile(string unixFilePath);
		/// <summary>
		/// Returns the results through two untyped ArrayLists, with files and subdirectories kept
		/// separate.
		/// </summary>
		void GetDirectoryFiles(string unixFilePath, out ArrayList files, out ArrayList dirs);
		bool RemoveFile(string unixFilePath);
		bool RemoveDirectory(string unixFilePath);
		string ExecutePerlScriptRemotely(string unixFilePath, string args);
		void ExecutePerlScriptRemotelyAsync(string unixFilePath, string args);
        string ExecutePerlScript(string winScriptPath);
	}
}
