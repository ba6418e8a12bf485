/*
 * Downloads files and whole directory trees from a remote agent over .NET Remoting and forwards
 * directory deletion to it. The constructor builds a remoting proxy for IFileSender from the
 * connection URI, and every other method goes through that proxy. DownloadDirectory walks the
 * remote tree, calls DownloadFile for each file, and recurses into subfolders. CombineWithin
 * checks that each local target it builds stays inside the chosen local folder.
 */
using System;
using System.Net.Sockets;
using System.IO;

using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

namespace CrossSysAgentSup
{
    public class NetRemotingFileSystem : IRemoteFileSystem, IDisposable
    {
        private ConnectionParameters m_connParams = null;
        private IFileSender m_fileSender = null;

        public NetRemotingFileSystem(ConnectionParameters connParams)
        {
            m_connParams = connParams;
            // Activator.GetObject only creates a transparent proxy, so an unreachable URI fails
            // later, on the first remote call.
            m_fileSender = (IFileSender)Activator.GetObject(typeof(IFileSender), connParams.m_URI);
        }

        public void DownloadFile(string remotePath, string localPath, bool overwrite)
        {
            if (remotePath == null)
            {
                throw new ArgumentNullException("remotePath");
            }
            // Empty strings are rejected with the same ArgumentNullException as null.
            if (remotePath == string.Empty)
            {
                throw new ArgumentNullException("remotePath");
            }
            if (localPath == null)
            {
                throw new ArgumentNullException("localPath");
            }
            if (localPath == string.Empty)
            {
                throw new ArgumentNullException("localPath");
            }
            // The local overwrite check runs before any remote call, so a refused overwrite costs
            // no network round trip.
            if (File.Exists(localPath) && !overwrite)
            {
                throw new InvalidOperationException("localPath");
            }
            if (!m_fileSender.ExistsFile(remotePath))
            {
                throw new InvalidOperationException("remotePath");
            }
            Stream input = null;
            FileStream output = null;
            try
            {
                input = m_fileSender.GetStream(remotePath);
                // FileMode.Create truncates an existing file. The file's folder must already
                // exist.
                output = new FileStream(localPath, FileMode.Create, System.IO.FileAccess.Write, FileShare.None);

                byte[] buffer = new byte[100000];
                int totalBytes = 0;
                int bytes = 100000;
                // bytes starts nonzero so the loop runs at least once. It stops when Read returns
                // 0, and that last pass writes zero bytes.
                while (bytes > 0)
                {
                    bytes = input.Read(buffer, 0, 100000);
                    output.Write(buffer, 0, bytes);
                    totalBytes += bytes;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown unchanged. The finally block still closes
                // whichever streams were opened.
                Logger.Error(ex.ToString());
                throw;
            }
            finally
            {
                if (input != null)
                {
                    input.Close();
                }
                if (output != null)
                {
                    output.Close();
                }
            }
        }

        public void DownloadDirectory(string remotePath, string localPath, bool overwrite)
        {
            if (remotePath == null)
            {
                throw new ArgumentNullException("remotePath");
            }
            if (remotePath == string.Empty)
            {
                throw new ArgumentNullException("remotePath");
            }
            if (localPath == null)
            {
                throw new ArgumentNullException("localPath");
            }
            if (localPath == string.Empty)
            {
                throw new ArgumentNullException("localPath");
            }
            if (!m_fileSender.ExistsDirectory(remotePath))
            {
                throw new InvalidOperationException("remotePath");
            }
            // Files are copied before subfolders. localPath itself is never created here, so the
            // caller must create it first.
            foreach (string file in m_fileSender.GetFiles(remotePath))
            {
                DownloadFile(file, CombineWithin(localPath, Path.GetFileName(file)), overwrite);
            }
            foreach (string directory in m_fileSender.GetDirectories(remotePath))
            {
                string subDirectory = CombineWithin(localPath, m_fileSender.DirectoryShortName(directory));
                // Without overwrite, an existing local subfolder aborts the walk. Anything already
                // downloaded stays on disk.
                if (System.IO.Directory.Exists(subDirectory) && !overwrite)
                {
                    throw new InvalidOperationException("localDirectory");
                }
                System.IO.Directory.CreateDirectory(subDirectory);
                DownloadDirectory(directory, subDirectory, overwrite);
            }
        }

        public void DeleteDirectory(string remotePath, bool recursive)
        {
            // The published scout (LocalAgentImpl) is also the IRemoteFileSystem that deletes its
            // own temp dump folder.
            ((IRemoteFileSystem)m_fileSender).DeleteDirectory(remotePath, recursive);
        }

        public void Dispose()
        {
            m_connParams = null;
        }

        /// <summary>
        /// Returns the combined, non-normalized path. It throws if the resolved path leaves
        /// basePath. Example: base "C:\dump" with "a.txt" resolves to "C:\dump\a.txt" and is
        /// accepted. With "..\x" it resolves to "C:\x" and is rejected.
        /// </summary>
        private static string CombineWithin(string basePath, string name)
        {
            // The trailing separator stops a sibling such as "C:\dumpX" from matching the
            // "C:\dump" prefix.
            string baseFull = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string combined = Path.Combine(basePath, name);
            string full = Path.GetFullPath(combined);
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("remotePath");
            }
            return combined;
        }
    }
}
