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
	/// Agent deployment tool
	/// </summary>
	public class UnixAgentProxy
	{
		#region Fields

		/// <summary>
		/// Set once in the constructor, which rejects null, so every instance holds a platform.
		/// </summary>
		private readonly IUnixMigratorPlatform m_platform = null;
		private ConnectionParameters m_connParams;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new instance of <see cref="UnixAgentProxy"/> class.
		/// </summary>
		/// <param name="platform">Instance of <see cref="IUnixMigratorPlatform"/> for platform, 
		/// which the agent is created for</param>
		/// <param name="connParams">Connection parameters</param>
		/// <exception cref="ArgumentNullException">platform or/and connParams are set to null</exception>
		public UnixAgentProxy(ConnectionParameters connParams, IUnixMigratorPlatform platform)
		{
			// Platform is checked before connParams, so when both are null the exception names
			// platform.
			if (null == platform)
			{
				throw new ArgumentNullException("platform");
			}

			if (null == connParams)
			{
				throw new ArgumentNullException("connParams");
			}

			m_platform = platform;
			m_connParams = connParams;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets <see cref="IAgent"/> instance for platform template passed as a parameter to this <see cref="UnixAgentProxy"/> instance
		/// </summary>
		public IAgent GetUnixAgent()
		{
			if (null != m_platform)
			{
				IUnixMigratorPlatform platform = (IUnixMigratorPlatform)m_platform;
				if (null != platform)
				{
					// Each call builds a new UnixConnection from the stored parameters. Null is
					// returned when the platform yields no agent.
					IAgent agent = platform.GetUnixAgent(
						m_connParams.m_sessionKey,
						new UnixConnection.UnixConnection(m_connParams));
					if (null != agent)
					{
						return agent;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Deploys agent for given platform
		/// </summary>
		/// <param name="connParams">Host connection parameters</param>
		/// <param name="platform">Platform, which agent is deployed for</param>
		/// <returns>True, if agent has been successfully deployed, false if not</returns>
		/// <exception cref="ArgumentNullException">connParams and/or platform are null</exception>
		/// <remarks>This routine copies agent from the agent storage into the corresponding directory of the selected unix host</remarks>
		public static bool Deploy(ConnectionParameters connParams, IUnixMigratorPlatform platform)
		{
			if (null == connParams)
			{
				throw new ArgumentNullException("connParams");
			}
			if (null == platform)
			{
				throw new ArgumentNullException("platform");
			}

			Logger.Logger.Debug("UnixAgentProxy::Deploy started");

			UnixConnection.UnixConnection connect = new UnixConnection.UnixConnection(connParams);

			string agentSource = platform.AgentSourceFolder;
			string agentDest = platform.AgentTargetFolder;
			Hashtable files = platform.GetAgentFileNames();
			// Key is the file or folder name in the agent source folder; value is its path under
			// the session folder on the host.
			foreach(DictionaryEntry entry in files)
			{
				// Extracting entries
				string file = (string)entry.Key;
				string dest = (string)entry.Value;

				// Every entry lands under AgentTargetFolder/<sessionKey>/, which is the folder
				// Remove deletes. For example, target "/opt/agent", key G and value "bin/x" give
				// "/opt/agent/G/bin/x".
				string filedest = UnixConnection.UnixConnection.Combine(
					UnixConnection.UnixConnection.Combine(platform.AgentTargetFolder, connParams.m_sessionKey.ToString() + "/"),
					dest);

				Logger.Logger.Debug(string.Format("UnixAgentProxy::Deploy file ({0}) to ({1})", Path.Combine(agentSource, file.Replace("*", "")), filedest));
				
				//
				// Processing entries
				bool IsFolder = false;
				// An entry with an empty key is skipped and nothing is sent for it.
				if(file.Length > 0)
				{
					// A '*' anywhere in the key marks the entry as a folder. The star is stripped
					// before the key is joined to the source path, so "lib*" sends agentSource\lib
					// as a folder.
					if (-1 != file.IndexOf('*'))
					{
						IsFolder = true;
					}
					string srcFile = Path.Combine(agentSource, file.Replace("*", ""));
					string destFile = filedest;

					try
					{

						// The first refused send, or the first ArgumentException, ends the loop
						// with false. Files already copied stay on the host, and other exception
						// types propagate to the caller.
						if (!connect.SendFile(srcFile, destFile, IsFolder))
						{
							Logger.Logger.Error(string.Format("UnixAgentProxy::Deploy. File ({0}) not deployed to ({1})", srcFile, destFile));
							Logger.Logger.Debug("UnixAgentProxy::Deploy finished with error");
							return false;
						}
						else
						{
							Logger.Logger.Info(string.Format("UnixAgentProxy::Deploy. File ({0}) successfully deployed to ({1})", srcFile, destFile));
							continue;
						}
					}
					catch(System.ArgumentException e)
					{
						Logger.Logger.Error(string.Format("UnixAgentProxy::Deploy. ArgumentException ({0}) on file ({1})",e,srcFile));
						Logger.Logger.Debug("UnixAgentProxy::Deploy finished with error");
						return false;
					}
				}
			}
			Logger.Logger.Debug("UnixAgentProxy::Deploy successfully finished");
			return true;
		}


		/// <summary>
		/// Remove agent for given platform
		/// </summary>
		/// <param name="connParams">Host connection parameters</param>
		/// <param name="platform">Platform, which agent is removed for</param>
		/// <returns>True, if agent has been successfully remove, false if not</returns>
		/// <exception cref="ArgumentNullException">connParams and/or platform are null</exception>
		/// <remarks>This routine removes agent directory from the agent storage of agent for the target unix host</remarks>
		public static bool Remove(ConnectionParameters connParams, IUnixMigratorPlatform platform)
		{
			if (null == connParams)
			{
				throw new ArgumentNullException("connParams");
			}
			if (null == platform)
			{
				throw new ArgumentNullException("platform");
			}

			Logger.Logger.Debug("UnixAgentProxy::Remove started");

			UnixConnection.UnixConnection connect = new UnixConnection.UnixConnection(connParams);

			string agentDest = UnixConnection.UnixConnection.Combine(platform.AgentTargetFolder,
																	connParams.m_sessionKey.ToString() + "/");
			Logger.Logger.Debug(string.Format("UnixAgentProxy::Remove Removing directory ({0})", agentDest));
			// True is returned whatever RemoveDirectory does on the host. Only the null checks or
			// an exception from the connection end this method another way.
			connect.RemoveDirectory(agentDest);

			Logger.Logger.Debug("UnixAgentProxy::Remove finished");
			return true;
		}

		#endregion
	}
}
