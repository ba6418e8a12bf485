/*
 * Read-only view of one web directory's settings: raw access, SSL, authentication and browsing
 * flag values alongside boolean switches, plus redirect target, application root and pool, ASP.NET
 * version, custom errors and MIME type map. It also reaches the virtual, dummy virtual and plain
 * web directories below it, so callers can walk the whole directory tree.
 */
using System;
using System.Collections.Specialized;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.DummyVirtualDir;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs;

namespace IISMigrTool.MigrationCore.ManagerCore.WebCore.WebDirectory
{
	/// <summary>
	/// <see cref="IISWebDirectory"/>
	/// </summary>
	public interface IISWebDirectory : IISWebDirectories
	{
		int DirBrowseFlags
		{
			get;
		}

		int AccessFlags
		{
			get;
		}

		int AccessSSLFlags
		{
			get;
		}

		int AuthFlags
		{
			get;
		}

		bool DontLog
		{
			get;
		}

		bool AccessSSL
		{
			get;
		}

		bool AccessRead
		{
			get;
		}

		bool AccessSource
		{
			get;
		}

		bool AccessWrite
		{
			get;
		}

		bool AccessScript
		{
			get;
		}

		bool AccessExecute
		{
			get;
		}

		bool AuthAnonymous
		{
			get;
		}

		bool EnableDirBrowsing
		{
			get;
		}

		bool EnableDefaultDoc
		{
			get;
		}

		string HttpRedirect
		{
			get;
		}

		string AppRoot
		{
			get;
		}

		string AppPoolId
		{
			get;
		}

		Version AspNetVersion
		{
			get;
		}

		string[] CustomErrors
		{
			get;
		}

		StringDictionary MIMETypes
		{
			get;
		}

		IISWebVirtualDirs GetWebVirtualDirs();

		IISDummyVirtualDirs GetDummyVirtualDirs();

		IISWebDirectories GetWebDirectories();
	}
}
