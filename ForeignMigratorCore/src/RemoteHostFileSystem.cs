using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.IO;

namespace ForeignMigratorCore
{
    /// <summary>
    /// class RemoteFileSystem
    /// </summary>
    public abstract class RemoteHostFileSystemBase
    {
        /// <summary>
        /// Starts as true, and the HostName setter decides the final value. If resolving fails, the
        /// setter logs and rethrows the error; if only the local-address check fails, it stays true.
        /// </summary>
        protected bool workInLocalMachine = true;
        protected IPAddress ipAddress = null;
        protected string user;
        protected string password;
        // this is a constructor that takes a 
        // string indicating a remote host name or IP address 
        // , a user name and a  password to connect to that host
        public RemoteHostFileSystemBase(string hostName, string user, string password)
        {
            try
            {
                this.user = user;
                this.password = password;
                this.HostName = hostName;
                FileLog.AddLog ("RemoteHostFileSystemBase:workInLocalMachine= " + workInLocalMachine.ToString () );

            }
            catch (Exception e)
            {
                Msc.HandleException(e, true, true);
            }
        }


        /// <summary>
        /// Get the remote host name using the ip address.
        /// </summary>
        /// <returns></returns>
        protected string GetHostName()
        {
            string hostName=null;
            IPHostEntry hostEntry = Dns.GetHostByAddress(this.ipAddress);
            if (hostEntry == null)
            {
                StringBuilder stb = new StringBuilder();
                stb.AppendFormat("The host specified by the IP address: {0} not exists", ipAddress.ToString());
                throw new Exception(stb.ToString());
            }

            hostName = hostEntry.HostName;
            
             return hostName;
        }

        /// <summary>
        /// Build the full path for this machine.
        /// This implies building a path similar to this:
        /// "\\host-server\C$\windows
        /// OR
        /// "\\host-server\C$\windows\ "
        /// "\\host-server\C$\windows\/..."
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected string BuildRemotePath(string path)
        {
            // Turns "C:\windows" into "\\<ip>\C$\windows". Every ':' in the path is replaced, not
            // only the one after the drive letter.
            StringBuilder stb = new StringBuilder();

            // Add the remote name
            stb.AppendFormat(@"\\{0}\", ipAddress.ToString());

            // add the remote path
            stb.Append(path.Replace(":", "$"));

            return stb.ToString();
        }


        #region Win API PInvoke declarations

        private const int RESOURCE_GLOBALNET = 0x00000002;
        private const int RESOURCETYPE_DISK = 0x00000001;

        // for CONNECT_UPDATE_PROFILE
        private const int CONNECT_UPDATE_PROFILE = 0x00000001;
        /// <summary>
        /// Error codes coming from API calls
        /// </summary>
        private const int NO_ERROR = 0;

        private const int FALSE = 0;

        [DllImport("Mpr")]
        internal static extern uint WNetAddConnection2A(ref NETRESOURCE lpNetResource, string lpPassword, string lpUserName, int dwFlags);

        [DllImport("Mpr")]
        internal static extern uint WNetCancelConnection2A(string lpName, uint dwFlags, int fForce);

        [DllImport("kernel32")]
        internal static extern uint GetLastError();

        //------------------------------------------
        // FormatMessage sections
        /// <summary>
        /// Declarations needed to call Win API FormatMessage
        /// </summary>
        private const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x100;
        private const int FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;
        private const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        [DllImport("kernel32")]
        internal static extern uint FormatMessageA(
            uint dwFlags,
            IntPtr lpSource,
            uint dwMessageId,
            uint dwLanguageId,
            ref string lpBuffer,
            uint nSize,
            string[] Arguments
            );
        #endregion

        /// <summary>
        /// Always throws. The message is the system text for errorCode when FormatMessage supplies
        /// one, and otherwise only the code.
        /// </summary>
        protected unsafe void ThrowLastError(uint errorCode)
        {
            string retVal = null;
            string retValHex = string.Format("errorCode = {0}", errorCode);

            FormatMessageA(FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_ALLOCATE_BUFFER, (IntPtr)0,
                errorCode, 0, ref retVal, 0, null);

            if (retVal != null)
            {
                throw new System.Exception(retVal + " " + retValHex);
            }
            else
            {
                // did not get an error description, throw with what we have
                throw new System.Exception(retValHex);
            }
        }


        /// <summary>
        /// Connects to the IPC-style root \\ip using the stored credentials. CONNECT_UPDATE_PROFILE
        /// keeps the connection after logon, so CancelNetworkConnection must undo it.
        /// </summary>
        public void ConnectToNetworkResource()
        {
            #region NETRESOURCE stuff

            NETRESOURCE nr;
            nr = new NETRESOURCE();
            nr.dwScope = RESOURCE_GLOBALNET;
            nr.dwType = RESOURCETYPE_DISK;
            nr.lpLocalName = null;
            nr.lpRemoteName = "\\\\" + this.ipAddress.ToString();
            nr.lpProvider = null;
            #endregion NETRESOURCE stuff
            // this is what we will connect to
            uint rv = WNetAddConnection2A(ref nr, password, user, CONNECT_UPDATE_PROFILE);

            if (NO_ERROR != rv)
            {
                ThrowLastError(rv);
            }
        }

        /// <summary>
        /// A user has to cancel the net connection , otherwhise the same connection will always be used
        /// This is a kind of cache implementation!!
        /// </summary>
        public void CancelNetworkConnection()
        {
            string name = @"\\" + ipAddress.ToString();

            // fForce 0 means the cancel fails, rather than closing files, when files are still
            // open on the connection.
            uint rv = WNetCancelConnection2A(name, CONNECT_UPDATE_PROFILE,0);
            if (NO_ERROR != rv)
            {
                ThrowLastError(rv);
            }
        }

        /// <summary>
        /// This method provides the full unc path to the remote file or directory to the callers.
        /// </summary>
        /// <param name="path">the directory or file path</param>
        /// <returns>return a string with the unc converted path</returns>
        public string GetRemotePath(string path)
        {
            // if the host name is the same than the own machine simply return the path
            if (!workInLocalMachine)
            {
                return BuildRemotePath(path);
            }
            else
            {
                return path;
            }
        }

        public bool WorkInLocalMachine
        {
            get { return workInLocalMachine; }
        }

        /// <summary>
        /// The getter does a reverse DNS lookup on every read and returns null when it fails, which
        /// includes the local case, where ipAddress may be null.
        /// </summary>
        public string HostName
        {
            get
            {
                try
                {
                    return GetHostName();
                }
                catch (Exception e)
                {
                    Msc.HandleException(e, false, true);
                    return null;
                }
            }
            set
            {
                try
                {
                    // Some server applications (e.g., FTP) send a null 
                    //value to indicates they are using the local host.
                    if (value == null)
                    {
                        this.workInLocalMachine = true;
                    }
                    else
                    {
                        // Get the IP address from the Host name
                        IPHostEntry hostEntry = Dns.Resolve(value);
                        // The first resolved address becomes the target for every UNC path, even
                        // when other addresses were checked.
                        this.ipAddress = hostEntry.AddressList[0];

                        // Check if the remote host has the same ip address
                        // than the local machine. 
                        foreach (IPAddress address in hostEntry.AddressList)
                        {
                            // IP Address ==  Local machine ip address
                            IPAddress[] localIPAdress = NetworkAdapters.IPAddressList; 
                            foreach (IPAddress ipAddressLocalMachine in localIPAdress)
                            {
                                if (ipAddressLocalMachine.Equals(address))
                                {
                                    this.workInLocalMachine = true;
                                    return;
                                }
                            }

                            // IPAddress == 127.0.0.1
                            IPHostEntry localMachineEntry = Dns.Resolve("localhost");
                            foreach (IPAddress ipAddressLocalMachine in localMachineEntry.AddressList)
                            {
                                if (ipAddressLocalMachine.Equals(address))
                                {
                                    this.workInLocalMachine = true;
                                    return;
                                }
                            }
                        }
                        // if it has gone this far , means the host is not the
                        // same machine
                        this.workInLocalMachine = false;
                    }
                }
                catch (Exception e)
                {
                    Msc.HandleException(e, false, true);
                    // Only a name that did not resolve is passed on; a failing check of the local
                    // addresses keeps the local mode.
                    if (this.ipAddress == null)
                        throw;
                }
            }
        }

        /// <summary>
        /// This method copies a file or directory from one location to another.
        /// Caller must indicate if source and destination are meant to be local or remote
        /// </summary>
        /// <param name="src">source file/directory full path name</param>
        /// <param name="localSrc">true if source file/directory is local</param>
        /// <param name="dest">destination file/directory full path name</param>
        /// <param name="localDest">true if destination file/directory is local</param>
        /// <param name="overwrite">If true, copy if file exists</param>
        public abstract void Copy(string src, bool localSrc, string dest,
            bool localDest, bool overwrite);

        /// <summary>
        /// Same as previous method, but assumes source is remote and destination is local
        /// </summary>
        /// <param name="src">source file/directory full path name</param>
        /// <param name="dest">destination file/directory full path name</param>
        /// <param name="overwrite">If true, copy if file exists</param>
        public abstract void Copy(string src, string dest, bool overwrite);

        /// <summary>
        /// This method checks if a file or directory exists.
        /// Caller specifies if the location to be checked is local or remote.
        /// </summary>
        /// <param name="path">full path name of file/directory</param>
        /// <param name="local">Indication that path is local or remote</param>
        /// <returns>True if file/directory exists</returns>
        public abstract bool Exists(string path, bool local);

        /// <summary>
        /// Same as previous method, but assumes path is remote
        /// </summary>
        /// <param name="path">full path name of file/directory</param>
        /// <returns>True if file/directory exists</returns>
        public abstract bool Exists(string path);

        /// <summary>
        /// This method erases a file or directory.
        /// Caller specifies if the file/directory is local or remote.
        /// </summary>
        /// <param name="path">full path name of file/directory</param>
        /// <param name="local">Indication that path is local or remote</param>
        public abstract void Delete(string path, bool local);

        /// <summary>
        /// Same as previous method, but assumes path is remote
        /// </summary>
        /// <param name="path">full path name of file/directory</param>
        public abstract void Delete(string path);

    }

    /// <summary>
    /// This class is used to manipulate directories in remote host.
    /// </summary>
    public class RemoteHostDirectory : RemoteHostFileSystemBase
    {
        /// <summary>
        /// Constructor for RemoteFileSystem.
        /// </summary>
        /// <param name="hostName"> a remote host name or IP address</param>
        /// <param name="user">the username of the remote host </param>
        /// <param name="password">the password for the user in the remote host</param>
        // the string indicating a remote host name or IP address 
        // to connect to that host, the user name and the  
        // password for that host 
        public RemoteHostDirectory(string hostName, string user, string password)
            : base(hostName, user, password)
        {
        }


        /// <summary>
        /// Each one of these methods in place of taking the default local machine,
        /// it will take the "remote machine + ip_address allow access" as the default machine.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        // Copy from one directory to another
        public override void Copy(string src,
            bool localSrc, string dest, bool localDest, bool overwrite)
        {
            try
            {
                // Paths are rewritten only for a remote host. Locally both paths are used as
                // given, whatever localSrc or localDest say.
                if (!workInLocalMachine)
                {
                    src = ((localSrc) ? src : BuildRemotePath(src));
                    dest = ((localDest) ? dest : BuildRemotePath(dest));
                }

                FileUtils.CopyDirectory(src, dest, overwrite);

            }
            catch (Exception e)
            {
                Msc.HandleException(e, true, true);
            }
        }

        // assume a remote source directory and a local destination directory
        public override void Copy(string src, string dest, bool overwrite)
        {
            // The default is a remote source copied to a local destination.
            Copy(src, false, dest, true, overwrite);
        }

        // Checks if a remote directory exists
        public override bool Exists(string path, bool local)
        {
            if (!workInLocalMachine)
            {
                path = ((local) ? path : BuildRemotePath(path));
            }

            return Directory.Exists(path);
        }

        // assume remote directory if no indication as to local or remote
        public override bool Exists(string path)
        {
            return Exists(path, false);
        }

        // Deletes a remote directory
        public override void Delete(string path, bool local)
        {
            try
            {
                if (!workInLocalMachine)
                {
                    path = ((local) ? path : BuildRemotePath(path));
                }

                // Deletes recursively, with all contents.
                Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                Msc.HandleException(e, true, true);
            }

        }
        // assume remote directory if no indication as to local or remote
        public override void Delete(string path)
        {
            Delete(path, false);
        }

        // Returns an array of files of a remote directory
        public string[] GetFiles(string path, bool local)
        {
            if (!workInLocalMachine)
            {
                path = ((local) ? path : BuildRemotePath(path));
            }
            return Directory.GetFiles(path);
        }
        // assume remote directory if no indication as to local or remote
        public string[] GetFiles(string path)
        {
            return GetFiles(path, false);
        }

        // Returns subdirectories of a remote directory
        public string[] GetDirectories(string path, bool local)
        {
            if (!workInLocalMachine)
            {
                path = ((local) ? path : BuildRemotePath(path));
            }
            return Directory.GetDirectories(path);
        }
        // assume remote directory if no indication as to local or remote
        public string[] GetDirectories(string path)
        {
            return GetDirectories(path, false);
        }

    }

    /// <summary>
    /// This class has all the methods needed to manipulate
    /// files on a remote host.
    /// </summary>
    public class RemoteHostFile : RemoteHostFileSystemBase
    {
        /// <summary>
        /// Constructor for RemoteFileSystem.
        /// </summary>
        /// <param name="hostName"> a remote host name or IP address</param>
        /// <param name="user">the username of the remote host </param>
        /// <param name="password">the password for the user in the remote host</param>
        // the string indicating a remote host name or IP address 
        // to connect to that host, the user name and the  
        // password for that host 
        public RemoteHostFile(string hostName, string user, string password)
            : base(hostName, user, password)
        {
        }

        /// <summary>
        /// Each one of these methods in place of taking the default local machine,
        /// it will take the "remote machine + ip_address allow access" as the default machine.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        // Copy from one file to another
        public override void Copy(string src,
            bool localSrc, string dest, bool localDest, bool overwrite)
        {
            try
            {
                if (!workInLocalMachine)
                {
                    // UNC path
                    // example: the file foo in C:\windows in the remote host
                    //  "\\host-server-named\C$\windows\foo" 
                    src = ((localSrc) ? src : BuildRemotePath(src));
                    dest = ((localDest) ? dest : BuildRemotePath(dest));
                }

                System.IO.File.Copy(src, dest, overwrite);
            }
            catch (Exception e)
            {
                Msc.HandleException(e, true, true);
            }
        }

        // assume a remote source file and a local destination file
        public override void Copy(string src, string dest, bool overwrite)
        {
            Copy(src, false, dest, true, overwrite);
        }

        // Checks if a remote file exists
        public override bool Exists(string path, bool local)
        {
            if (!workInLocalMachine)
            {
                path = ((local) ? path : BuildRemotePath(path));
            }

            return File.Exists(path);
        }

        // assume remote file if no indication as to local or remote
        public override bool Exists(string path)
        {
            return Exists(path, false);
        }

        // Deletes a remote file
        public override void Delete(string path, bool local)
        {
            try
            {
                if (!workInLocalMachine)
                {
                    path = ((local) ? path : BuildRemotePath(path));
                }

                File.Delete(path);
            }
            catch (Exception e)
            {
                Msc.HandleException(e, true, true);
            }

        }
        // assume remote file if no indication as to local or remote
        public override void Delete(string path)
        {
            Delete(path, false);
        }




    }
}
