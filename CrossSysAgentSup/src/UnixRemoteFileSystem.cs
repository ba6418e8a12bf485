using System;
using System.Collections;
using System.IO;
using UnixConnection;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using Logger = ForeignMigratorCore.Logger;

namespace CrossSysAgentSup
{
	/// <summary>
	/// Implements remote file system for unix hosts
	/// </summary>
	public class UnixRemoteFileSystem : UnixConnection.UnixConnection, IRemoteFileSystem
	{
		//--------------------------------------------------------------
		#region Constructor

		/// <summary>
		/// Create a new instance of <see cref="UnixRemoteFileSystem"/>
		/// </summary>
		/// <param name="connParams">Connection parameters of remote host</param>
		/// <exception cref="ArgumentNullException">Null value for connection parameters</exception>
		/// <exception cref="ArgumentException">Host name is empty</exception>
		public UnixRemoteFileSystem(ConnectionParameters connParams) : base (connParams)
		{}
		#endregion Constructor
		//--------------------------------------------------------------
		#region Public Method

		public void DownloadDirectory(string remotePath, string localPath, bool overwrite)
		{
			if (null == remotePath)
			{
				throw new ArgumentNullException("remotePath");
			}

			if (null == localPath)
			{
				throw new ArgumentNullException("localPath");
			}

            Logger.Logger.Debug(string.Format("UnixRemoteFileSystem::DownloadDirectory started from ({0}) to ({1}) overwrite=({2})",
                                                remotePath, localPath, overwrite));

			Directory.CreateDirectory(localPath);
			
			string remoteDir = ExtractDir(remotePath);

			ArrayList files, dirs;

			GetDirectoryFiles(remoteDir, out files, out dirs);
			
			foreach(string file in files)
				DownloadFile(remoteDir + file, localPath + "\\" + file, overwrite);

			foreach(string dir in dirs)
				DownloadDirectory(remoteDir + dir + "/",
                                  Path.Combine(localPath, dir), overwrite);

			Logger.Logger.Debug(string.Format("UnixRemoteFileSystem::DownloadDirectory finished from ({0}) to ({1}) overwrite=({2})",
                                                remotePath, localPath, overwrite));

			return;
		}

		public void DownloadFile(string remotePath, string localPath, bool overwrite)
		{
			if (null == remotePath)
			{
				throw new ArgumentNullException("remotePath");
			}
			if(null == localPath)
			{
				throw new ArgumentNullException("localPath");
			}

			Logger.Logger.Debug(string.Format("UnixRemoteFileSystem::DownloadFile from ({0}) to ({1}) overwrite=({2})",
                                                remotePath,localPath, overwrite));
			if(!overwrite)
			{
				if(File.Exists(localPath))
				{
					Logger.Logger.Warning(string.Format("UnixRemoteFileSystem::DownloadFile file ({0}) already exists", localPath));
					return;
				}
			}
			
			try
			{
				ReceiveFile(remotePath, localPath);
			}
			catch
			{
				Logger.Logger.Error(string.Format("UnixRemoteFileSystem::DownloadFile Unable download file ({0})", remotePath));
				throw;
			}
			Logger.Logger.Debug("UnixRemoteFileSystem::DownloadFile finished");
		}

		public void DeleteDirectory(string remotePath, bool recursive)
		{
			if (null == remotePath)
			{
				throw new ArgumentNullException("remotePath");
			}
			Logger.Logger.Debug(string.Format("UnixRemoteFileSystem::DeleteDirectory ({0}), recursive ({1})", remotePath, recursive));
			if (!recursive)
			{
				// Like Directory.Delete: without recursive only an empty directory goes.
				ArrayList files, dirs;
				GetDirectoryFiles(remotePath, out files, out dirs);
				if (files.Count + dirs.Count > 0)
					throw new IOException(string.Format("UnixRemoteFileSystem::DeleteDirectory directory ({0}) is not empty", remotePath));
			}
			RemoveDirectory(remotePath);
			Logger.Logger.Debug("UnixRemoteFileSystem::DeleteDirectory finished");
			return;
		}

		#endregion Public Method

		new public void Dispose(){}
	}
}
