/*
 * Hosts the local scout in a separate app domain and forwards scout calls to a LocalAgentImpl
 * created there. The first proxy in the process creates that domain and later ones reuse it. The
 * domain receives the dump directory, port, object URI, channel type and, for inplace connections,
 * the system type as domain data. Each proxy still gets its own LocalAgentImpl, and SelectAgent
 * adds a version check between the returned agent and the platform as loaded in this domain.
 */
using System;
using System.Configuration;
using System.Security.Policy;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using ForeignMigratorCore;
using Logger = ForeignMigratorCore.Logger;


namespace CrossSysAgentSup
{
	class LocalScoutProxy : IScout, IScoutBase, IInplaceMigrationScout
	{
		/// <summary>
		/// A remoting proxy to the LocalAgentImpl in the local domain, so every call crosses the
		/// domain boundary.
		/// </summary>
		IScoutBase m_scout = null;
		ConnectionParameters m_connParams = null;
		/// <summary>
		/// Static, so every proxy shares one domain; the settings below are read only when it is
		/// created, and later connection parameters never change them.
		/// </summary>
		static AppDomain m_LocalAgentDomain = null;

		public LocalScoutProxy( ConnectionParameters connParams)
		{
			m_connParams  = connParams;
			if ( m_LocalAgentDomain == null)
			{
				AppDomainSetup domainSetup = AppDomain.CurrentDomain.SetupInformation;
				domainSetup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
				// The application base is the work directory, so the new domain can resolve
				// CrossSysAgentSup by name.
				domainSetup.ApplicationBase   = MigratorConfig.WorkDirectory;

				m_LocalAgentDomain = AppDomain.CreateDomain("LocalAgentDomain", null, domainSetup);
				m_LocalAgentDomain.SetData("DumpDirectory", ConfigurationSettings.AppSettings["DumpDirectory"]);
				m_LocalAgentDomain.SetData("Port", ConfigurationSettings.AppSettings["Port"]);
				m_LocalAgentDomain.SetData("ObjectUri", ConfigurationSettings.AppSettings["ObjectUri"]);
				m_LocalAgentDomain.SetData("ChannelType", ConfigurationSettings.AppSettings["ChannelType"]);
				// SystemType is set only for inplace connections; LocalAgentImpl.IsInplace treats
				// a missing value as a normal run.
				if (connParams != null && connParams.m_SystemType == ConnectionParameters.SystemType.Inplace)
				{
					m_LocalAgentDomain.SetData("SystemType", connParams.m_SystemType);
				}
				Logger.CrossDomainLogWriter.SetDomainLogger(m_LocalAgentDomain);
			}

			// Each proxy creates a new instance, but static state such as the session key stays
			// shared within the domain.
			m_scout = (IScoutBase)m_LocalAgentDomain.CreateInstanceAndUnwrap("CrossSysAgentSup", typeof(LocalAgentImpl).FullName) ;
		    
			MigratorPlatformsManager.m_OnlyLocalPlatform = true;
		}

		public Version CoreVersion
		{
			get
			{
				return m_scout.CoreVersion;
			}
		}
		/// <summary>
		/// Reports success without deploying anything, because the agent lives in the local domain.
		/// </summary>
		public bool DeployAgent(string platformID)
		{ 
			return true;
		}
		
		public void RemoveAgent(string platformID)
		{
		}

		public bool CheckConnection()
		{
			return m_scout.CheckConnection();
		}

		public void InitializeScout( MigrationParameters scoutConfig)
		{
			m_scout.InitializeScout( scoutConfig);
		}

		public IAgent SelectAgent(string platformID)
		{
			if (platformID == null)
			{
				throw new ArgumentNullException("platformID");
			}

			IAgent selectedAgent = m_scout.SelectAgent(platformID) ;
			if (selectedAgent != null)
			{
				// If reading the agent version fails, the version stays at 0.0 and the failure is
				// only logged; if the platform can't be loaded, CheckVersion is skipped entirely.
				Version agentVersion = new Version();
				try
				{
					agentVersion = selectedAgent.AgentVersion;
				}
				catch ( Exception e )
				{
					Logger.Logger.Warning("WindowsScoutProxy::SelectAgent Exception processed ({0})", e.ToString()); 
				}

				IMigratorPlatform platform = null;
				try
				{
					platform = MigratorPlatformsManager.GetPlatformByID(platformID);
				}
				catch ( Exception e )
				{
					Logger.Logger.Warning(string.Format("WindowsScoutProxy::SelectAgent Unable to load platform {0}", platformID));
					Logger.Logger.Warning(String.Format("WindowsScoutProxy::SelectAgent Exception processed ({0})", e.ToString())); 
				}
				
				if (platform != null)
				{
					CrossSysAgent.CheckVersion(agentVersion, platform.AgentVersion);
				}
			}

			return selectedAgent ;
		}

		public string GetHostInfo()
		{
			return m_scout.GetHostInfo() ;
		}

		public bool PlatformDetected(string platformID)
		{
			if (platformID == null)
			{
				throw new ArgumentNullException("platformID");
			}

			return m_scout.PlatformDetected(platformID);
		}

		/// <summary>
		/// Extracts logs with specified category 
		/// </summary>
		/// <param name="category"> Logs category to be extracted </param>
		/// <returns> Array of LogData - extracted logs </returns>
		public Logger.LogData[] ExtractLogText(LogCategory category  )
		{
			return m_scout.ExtractLogText(category);
		}

		public IRemoteFileSystem	GetRemoteFileSystem()
		{
			// The cast succeeds because LocalAgentImpl implements IRemoteFileSystem.
			return  (IRemoteFileSystem) m_scout;
		}

		public void OpenSession(Guid sessionKey)
		{
			m_scout.OpenSession(sessionKey);
		}
		public void EndSession(Guid sessionKey)
		{
			m_scout.EndSession(sessionKey);
		}

		public DumpDescription PreparePlatformForInplaceMigration(string platformID, DumpDescription dumpDesc)
		{
			// The inplace members cast the scout to IInplaceMigrationScout, which LocalAgentImpl
			// implements.
			return ((IInplaceMigrationScout)m_scout).PreparePlatformForInplaceMigration(platformID, dumpDesc);
		}

		public void UnInstallPlatform(string platformID)
		{
			((IInplaceMigrationScout)m_scout).UnInstallPlatform(platformID);
		}

		public DumpDescription AfterSuccessfulBackup(string platformID, DumpDescription dumpDesc)
		{
			return ((IInplaceMigrationScout)m_scout).AfterSuccessfulBackup(platformID, dumpDesc);
		}
		public DumpDescription BeforeRestoreToZalnotor(string platformID, DumpDescription dumpDesc)
		{
			return ((IInplaceMigrationScout)m_scout).BeforeRestoreToZalnotor(platformID, dumpDesc);
		}
	}
}
