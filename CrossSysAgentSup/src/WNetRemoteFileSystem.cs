/*
 * Gives file-system access to a remote Windows host through administrative UNC shares. The
 * constructor connects to the host's ADMIN$ resource and keeps that connection open until Dispose.
 * Each public operation first calls CheckConnection, turns a local-style path such as C:\Temp into
 * \\host\C$\Temp, and then runs ordinary file calls (File.Copy, FileUtils) on that UNC path. Once
 * Dispose clears the connection parameters, any further operation throws ObjectDisposedException.
 */
using System;
using System.Runtime.Remoting;
using System.IO;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using Logger = ForeignMigratorCore.Logger;

namespace CrossSysAgentSup
{
	/// <summary>
	/// Summary description for WNetRemoteFileSystem.
	/// </summary>
	public class WNetRemoteFileSystem : IRemoteFileSystem
	{
        #region Fields

        /// <summary>
        /// Set in the constructor and cleared by Dispose; CheckConnection treats null here as the
        /// disposed state.
        /// </summary>
        private ConnectionParameters m_connParams = null;
        /// <summary>
        /// Held open for the object's lifetime so the UNC paths stay reachable; only Dispose
        /// releases it.
        /// </summary>
        private RemoteWinConnection m_winConnection = null;

        #endregion		

        /// <summary>
        /// Walks the tree itself so that a file or folder that cannot be deleted is passed to
        /// Logger.IgnoreError and skipped, instead of ending the walk.
        /// </summary>
        private void deleteDirectory(string directory, bool recursive)
        {
            if (directory == null)
                throw new ArgumentNullException("directory");
            if (directory == string.Empty)
                throw new ArgumentException("directory");
            // Without recursion, a directory that still has subdirectories is left untouched,
            // files included; a directory with only files is emptied and removed.
            if ((!recursive) && (FileUtils.GetDirectories(directory).Length > 0))
                return;
            foreach (string file in FileUtils.GetFiles(directory))
            {
                try { FileUtils.DeleteFile(file); }
                catch (Exception e) { Logger.Logger.IgnoreError(e); }
            }
            // Subdirectories are handled before the parent is removed, so the parent is normally
            // empty by then.
            foreach (string subdir in FileUtils.GetDirectories(directory))
            {
                deleteDirectory(subdir, recursive);
            }
            try { FileUtils.RemoveDirectory(directory, true); }
            catch (Exception e) { Logger.Logger.IgnoreError(e); }
        }

        /// <summary>
        /// Guards every public operation; it only checks for Dispose and does not contact the host.
        /// </summary>
        protected void CheckConnection()
        {
            if (m_connParams == null)
                throw new ObjectDisposedException(null, "Connection to remote host already closed.");
        }

        protected string GetRemotePath(string path)
        {
            // Every colon becomes a dollar sign, giving the drive's admin share: host "srv" with
            // path "C:\Temp" gives "\\srv\C$\Temp".
            return string.Format(@"\\{0}\{1}", m_connParams.m_HostName, path.Replace(':', '$'));
        }

        #region IRemoteFileSystem Members

        /// <summary>
        /// Create a new instance of <see cref="WNetRemoteFileSystem"/>
        /// </summary>
        /// <param name="connParams">Connection parameters of remote host</param>
        /// <exception cref="ArgumentNullException">Null value for connection parameters</exception>
        /// <exception cref="ArgumentException">Host name is empty</exception>
        public WNetRemoteFileSystem(ConnectionParameters connParams)
		{
            if (connParams == null)
                throw new ArgumentNullException("connParams");

			Logger.Logger.Info(string.Format("WNetRemoteFileSystem::WNetRemoteFileSystem try connect to host {0}", connParams.m_HostName));
			// connect
            RemoteWinConnection remoteWin = new RemoteWinConnection();
			// The connection is made before any field is set, so if this call throws, no object is
			// created and nothing needs disposing.
			remoteWin.ConnectToNetworkResource(connParams, "ADMIN$");
            m_winConnection = remoteWin;
            m_connParams = connParams;
			Logger.Logger.Info(string.Format("WNetRemoteFileSystem::WNetRemoteFileSystem successfully connected to host {0}", connParams.m_HostName));
            // WARNING: remote connection not disposed here, due because we need stay connected to host.
		}


        public void DownloadDirectory(string remotePath, string localPath, bool overwrite)
        {
            CheckConnection();

            if(localPath == null)
			{
				throw new ArgumentNullException("localPath");
			}

            if(remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

            Logger.Logger.Info(string.Format("WNetRemoteFileSystem::DownloadDirectory begin (hostName={0}, remotePath={1}, localPath={2})", m_connParams.m_HostName, remotePath, localPath));

            // The source is the UNC form of remotePath, so the copy runs over the connection
            // opened in the constructor.
            FileUtils.CopyDirectory(GetRemotePath(remotePath), localPath, overwrite);

            Logger.Logger.Info("WNetRemoteFileSystem::DownloadDirectory successfully finished");
        }

        public void DeleteDirectory(string remotePath, bool recursive)
        {
            CheckConnection();

            if (remotePath == null)
				throw new ArgumentNullException("remotePath");
			if (remotePath == string.Empty)
				throw new ArgumentException("remotePath");
		
            Logger.Logger.Info(string.Format("WNetRemoteFileSystem::DeleteDirectory begin (hostName={0}, remotePath={1})", m_connParams.m_HostName, remotePath));
            // The emptiness check happens here on the caller's path, before conversion, because
            // the private helper only sees the UNC form.
            deleteDirectory(GetRemotePath(remotePath), recursive);
            Logger.Logger.Info("WNetRemoteFileSystem::DeleteDirectory successfully finished");
		}

        public void DownloadFile(string remotePath, string localPath, bool overwrite)
        {
            CheckConnection();

            if(localPath == null)
			{
				throw new ArgumentNullException("localPath");
			}

            if(remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

            Logger.Logger.Info(string.Format("WNetRemoteFileSystem::DownloadFile begin (hostName={0}, remotePath={1}, localPath={2})", m_connParams.m_HostName, remotePath, localPath));
            
			// With overwrite false, File.Copy throws IOException if localPath already exists.
			File.Copy(GetRemotePath(remotePath), localPath, overwrite);
			
            Logger.Logger.Info("WNetRemoteFileSystem::DownloadFile successfully finished");
		}

		#endregion            

        public void Dispose()
        {
            // The null check lets Dispose be called more than once without error.
            if (m_winConnection != null)
            {
                m_winConnection.Dispose();
                m_winConnection = null;
            }
            m_connParams = null;
        }
    }
}
