using System;
using System.Collections;
using System.IO;
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using ForeignMigratorCore;
using CrossSysAgentSup;
using Logger = ForeignMigratorCore.Logger;

namespace UnixConnection
{
	/// <summary>
	/// The SSH side of a Unix host (SSH.NET): commands over an SSH session, files over SFTP. Each
	/// call opens its own connection with the login and password of the connection parameters.
	/// </summary>
	public class UnixConnection : IUnixConnection, IDisposable
	{
		/// <summary>
		/// Fixed at construction; every operation below opens and closes its own connection with
		/// these values.
		/// </summary>
		private readonly ConnectionParameters m_connParams;

		public UnixConnection(ConnectionParameters connParams)
		{
			// Only the host name is checked here; login, password and port are used as given.
			if (connParams == null)
				throw new ArgumentNullException("connParams");
			if (connParams.m_HostName == null || connParams.m_HostName == string.Empty)
				throw new ArgumentException("connParams.m_HostName");
			m_connParams = connParams;
		}

		/// <summary>
		/// Joins two Unix path parts with exactly one '/'.
		/// </summary>
		public static string Combine(string path1, string path2)
		{
			// A null or empty first part returns path2 unchanged, so a relative path stays
			// relative. Combine("/tmp/", "/x") gives "/tmp/x".
			if (path1 == null || path1 == string.Empty)
				return path2;
			return path1.TrimEnd('/') + "/" + path2.TrimStart('/');
		}

		/// <summary>
		/// The folder part of a Unix path, with its trailing '/': "a/b/" and "a/b/c" give "a/b/".
		/// </summary>
		protected string ExtractDir(string unixPath)
		{
			// With no '/' in the path, LastIndexOf gives -1 and the result is the empty string.
			return unixPath.Substring(0, unixPath.LastIndexOf('/') + 1);
		}

		private static string quote(string s)
		{
			// Wraps the text in single quotes for the remote shell; each embedded quote becomes
			// '\'' (close, escaped quote, reopen). For example, it's becomes 'it'\''s'.
			return "'" + s.Replace("'", "'\\''") + "'";
		}

		private ConnectionInfo connectionInfo()
		{
			// A port of zero or below falls back to 22, the SSH default.
			int port = m_connParams.m_Port > 0 ? m_connParams.m_Port : 22;
			return new PasswordConnectionInfo(m_connParams.m_HostName, port, m_connParams.m_AdminLogin, m_connParams.m_AdminPassword);
		}

		private T connect<T>(T client) where T : BaseClient
		{
			try
			{
				client.Connect();
			}
			catch (Exception e)
			{
				// The caller never receives a client that failed to connect, so it is disposed
				// here before the error is wrapped.
				client.Dispose();
				Logger.Logger.Error(string.Format("UnixConnection::connect Unable to connect to ({0}) via SSH", m_connParams.m_HostName), e);
				throw new MigratorException(CSAgentLocalization.Format(CSAgentLocalization.ERR_SSH_CONNECTION_ERROR, m_connParams.m_HostName), e);
			}
			return client;
		}

		private SshClient ssh()
		{
			return connect(new SshClient(connectionInfo()));
		}

		private SftpClient sftp()
		{
			return connect(new SftpClient(connectionInfo()));
		}

		private SshCommand run(string commandText)
		{
			Logger.Logger.Debug(string.Format("UnixConnection::run ({0}) on ({1})", commandText, m_connParams.m_HostName));
			using (SshClient client = ssh())
			{
				// Callers read only ExitStatus, Result and Error from the returned command.
				return client.RunCommand(commandText);
			}
		}

		public bool CheckConnection()
		{
			using (SshClient client = ssh())
			{
				// ssh() throws instead of returning an unconnected client, so a failed connection
				// surfaces as MigratorException rather than false.
				return client.IsConnected;
			}
		}

		public bool IsDirectory(string unixFilePath)
		{
			using (SftpClient client = sftp())
			{
				// Exists is tested first, so a missing path gives false instead of an exception
				// from GetAttributes.
				return client.Exists(unixFilePath) && client.GetAttributes(unixFilePath).IsDirectory;
			}
		}

		public bool FileExists(string unixFilePath)
		{
			using (SftpClient client = sftp())
			{
				return client.Exists(unixFilePath);
			}
		}

		public bool CreateDirectory(string unixDir)
		{
			// -p creates missing parents and succeeds if the folder already exists.
			return run("mkdir -p " + quote(unixDir)).ExitStatus == 0;
		}

		/// <summary>
		/// A local folder is sent with all its files and subfolders into unixFilePath; a file to
		/// unixFilePath, or into it when it ends with '/'. SFTP sends bytes as they are.
		/// </summary>
		public bool SendFile(string winFilePath, string unixFilePath, bool isBinary)
		{
			using (SftpClient client = sftp())
			{
				if (Directory.Exists(winFilePath))
				{
					sendDirectory(client, winFilePath, unixFilePath);
					return true;
				}
				if (unixFilePath.EndsWith("/"))
					unixFilePath += Path.GetFileName(winFilePath);
				// Parent folders are created first; the upload itself does not create them.
				createDirectories(client, ExtractDir(unixFilePath));
				using (FileStream input = File.OpenRead(winFilePath))
				{
					// true lets the upload replace an existing remote file.
					client.UploadFile(input, unixFilePath, true);
				}
			}
			return true;
		}

		private void sendDirectory(SftpClient client, string winDir, string unixDir)
		{
			// The folder is created even when the local folder is empty, so empty folders are
			// copied too.
			createDirectories(client, unixDir);
			foreach (string file in Directory.GetFiles(winDir))
			{
				using (FileStream input = File.OpenRead(file))
				{
					client.UploadFile(input, Combine(unixDir, Path.GetFileName(file)), true);
				}
			}
			foreach (string dir in Directory.GetDirectories(winDir))
			{
				sendDirectory(client, dir, Combine(unixDir, Path.GetFileName(dir)));
			}
		}

		private void createDirectories(SftpClient client, string unixDir)
		{
			// A leading '/' is kept so an absolute path stays absolute: "/a/b/" creates "/a", then
			// "/a/b". An empty path creates nothing.
			string path = unixDir.StartsWith("/") ? "/" : string.Empty;
			foreach (string part in unixDir.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				path = Combine(path, part);
				if (!client.Exists(path))
					client.CreateDirectory(path);
			}
		}

		public bool SendTextToFile(string textFileContent, string unixFilePath, bool isBinary)
		{
			using (SftpClient client = sftp())
			{
				createDirectories(client, ExtractDir(unixFilePath));
				// UTF8Encoding(false) writes no byte order mark at the start of the file.
				client.WriteAllBytes(unixFilePath, new UTF8Encoding(false).GetBytes(textFileContent));
			}
			return true;
		}

		public bool ReceiveFile(string unixFilePath, string winFilePath)
		{
			// The local file is created only after the SFTP connection succeeds, and an existing
			// file there is truncated.
			using (SftpClient client = sftp())
			using (FileStream output = File.Create(winFilePath))
			{
				client.DownloadFile(unixFilePath, output);
			}
			return true;
		}

		public string ReceiveTextFromFile(string unixFilePath)
		{
			using (SftpClient client = sftp())
			{
				return client.ReadAllText(unixFilePath);
			}
		}

		public void GetDirectoryFiles(string unixFilePath, out ArrayList files, out ArrayList dirs)
		{
			files = new ArrayList();
			dirs = new ArrayList();
			using (SftpClient client = sftp())
			{
				foreach (ISftpFile entry in client.ListDirectory(unixFilePath))
				{
					// The SFTP listing includes "." and "..", which are not real entries.
					if (entry.Name == "." || entry.Name == "..")
						continue;
					if (entry.IsDirectory)
						dirs.Add(entry.Name);
					else
						files.Add(entry.Name);
				}
			}
		}

		public bool RemoveFile(string unixFilePath)
		{
			// -f makes a missing file count as success.
			return run("rm -f " + quote(unixFilePath)).ExitStatus == 0;
		}

		public bool RemoveDirectory(string unixFilePath)
		{
			// Removes the whole tree; a missing path also counts as success.
			return run("rm -rf " + quote(unixFilePath)).ExitStatus == 0;
		}

		/// <summary>
		/// Runs a script on the host and returns what it prints.
		/// </summary>
		public string ExecutePerlScriptRemotely(string unixFilePath, string args)
		{
			// The script path is quoted; args goes to the shell as given, so it may hold several
			// arguments.
			SshCommand command = run("perl " + quote(unixFilePath) + " " + args);
			if (command.ExitStatus != 0)
				Logger.Logger.Warning(string.Format("UnixConnection::ExecutePerlScriptRemotely ({0}) exit status ({1}): {2}", unixFilePath, command.ExitStatus, command.Error));
			// A non-zero exit is only logged; whatever the script printed is still returned.
			return command.Result;
		}

		public void ExecutePerlScriptRemotelyAsync(string unixFilePath, string args)
		{
			// nohup, the redirects and the trailing & let the SSH command return without waiting
			// for the script to finish.
			run("nohup perl " + quote(unixFilePath) + " " + args + " >/dev/null 2>&1 &");
		}

		/// <summary>
		/// Sends a local script to the host's temp folder, runs it there and removes it.
		/// </summary>
		public string ExecutePerlScript(string winScriptPath)
		{
			// The GUID prefix gives each run its own file, so parallel runs of the same script do
			// not overwrite each other.
			string unixScriptPath = "/tmp/" + Guid.NewGuid().ToString("N") + "-" + Path.GetFileName(winScriptPath);
			SendFile(winScriptPath, unixScriptPath, false);
			try
			{
				return ExecutePerlScriptRemotely(unixScriptPath, string.Empty);
			}
			finally
			{
				// Runs in finally, so the temporary script is also removed when running it throws.
				RemoveFile(unixScriptPath);
			}
		}

		/// <summary>
		/// Nothing to release: no connection is held between calls.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
