/*
 * Forwards scout calls to a remote Windows scout reached through .NET Remoting. The constructor
 * registers an HTTP client channel when the URI scheme is http, then builds a proxy to IScoutBase
 * at that URI. Most members forward directly to that proxy. SelectAgent adds a version check
 * between the returned agent and the platform from MigratorPlatformsManager. Agent deployment and
 * removal do nothing here. File access does not go through the remote scout; it uses a new
 * WNetRemoteFileSystem built from the same connection parameters.
 */
using System;
using System.Collections;
using System.Net;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using Logger = ForeignMigratorCore.Logger;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting;

namespace CrossSysAgentSup
{
	/// <summary>
	/// Summary description for WindowsScoutProxy.
	/// </summary>
	public class WindowsScoutProxy : IScout
	{
		//--------------------------------------------------------------
		#region Fields

		private ConnectionParameters m_connParams = null;
        /// <summary>
        /// This is a remoting proxy, so each member call on it is a network call and may throw on
        /// transport failure.
        /// </summary>
        private IScoutBase m_scout = null;
        #endregion Fields

		//--------------------------------------------------------------
		#region Constructor
        /// <summary>
        /// Construct WindowsScoutProxy object.
        /// </summary>
        /// <param name="connParams">Connection parameters.</param>
        /// <exception cref="ArgumentNullException">connParams is null</exception>
        public WindowsScoutProxy(ConnectionParameters connParams)
		{
            if (connParams == null)
                throw new ArgumentNullException("connParams");

            m_connParams = connParams;

            // Other schemes get no channel from this class and rely on one already registered in
            // the process.
            if( new UriBuilder(connParams.m_URI).Scheme == "http" ) {
                // register http channel for scout remote commands
                IDictionary properties = new Hashtable();
                // Port 0 lets the channel pick any free port for its listening side instead of a
                // fixed one.
                properties["port"] = 0;
                // Mono's http client sink never closes a reply stream, so each call keeps its
                // connection busy; the default limit of 2 would block the third call.
                properties["clientConnectionLimit"] = int.MaxValue;
                HttpChannel httpChannel = new HttpChannel(
                    properties,
                    new BinaryClientFormatterSinkProvider(),
                    new BinaryServerFormatterSinkProvider());
                // A second proxy would otherwise register a channel with the same name again, and
                // RegisterChannel rejects duplicate names.
                if( ChannelServices.GetChannel(httpChannel.ChannelName) == null ) {
                    ChannelServices.RegisterChannel(httpChannel);
                }
            }

            // Activator.GetObject only builds the proxy; the host is first contacted when a member
            // such as CheckConnection is called.
            m_scout = (IScoutBase)Activator.GetObject(
                typeof(IScoutBase),
                connParams.m_URI);
		}
		#endregion Constructor
		//--------------------------------------------------------------
		#region IScout Members from command side

        
        public Version CoreVersion {
            get {
                return m_scout.CoreVersion;
            }
        }

        public bool DeployAgent(string platformID)
        {
            // Always reports success without contacting the host, so callers can treat Windows and
            // UNIX scouts the same way.
            return true;
        }


        public void RemoveAgent(string platformID)
        {
            // No action
        }

        public bool CheckConnection()
        {
            return m_scout.CheckConnection();
        }


        public void InitializeScout(MigrationParameters scoutConfig)
        {
            m_scout.InitializeScout(scoutConfig);
        }


        public IAgent SelectAgent(string platformID)
        {
            if (platformID == null)
                throw new ArgumentNullException("platformID");

            IAgent agent = m_scout.SelectAgent(platformID);
            if( agent != null ) {
                // check agent compatibility
                Version agentVersion = new Version();
                // Reading AgentVersion is the first call on the returned agent, so a transport
                // failure here shows the agent cannot be reached.
                try {
                    agentVersion = agent.AgentVersion;
                }
                catch(WebException e) {
                    Logger.Logger.Error("WindowsScoutProxy::SelectAgent", e);
                    // A WebException is turned into a localized MigratorException, and SelectAgent
                    // does not return the agent.
                    throw new MigratorException(CSAgentLocalization.GetString("ERR_ZALNOTOR_AGENT_REM_CONN_FAILED"));
                }
                catch(Exception e) {
                    // Any other failure is only logged, and agentVersion keeps its default Version
                    // value (0.0) for the check below.
                    Logger.Logger.Warning("WindowsScoutProxy::SelectAgent Exception processed ({0})", e.ToString());
                }

                IMigratorPlatform platform = null;
                try {
                    // If the platform cannot be loaded, it stays null and the version check is
                    // skipped, but the agent is still returned.
                    platform = MigratorPlatformsManager.GetPlatformByID(platformID);
                }
                catch(Exception e)
                {
                    Logger.Logger.Warning(string.Format("WindowsScoutProxy::SelectAgent Unable to load platform {0}", platformID));
                    Logger.Logger.Warning(string.Format("WindowsScoutProxy::SelectAgent Exception processed ({0})", e.ToString()));
                }
                
                if( platform != null ) {
                    // The version the remote agent reports is passed together with the version the
                    // local platform expects.
                    CrossSysAgent.CheckVersion(
                        agentVersion,
                        platform.AgentVersion);
                }
            }
            // Null when the remote scout finds no agent; no version check is run in that case.
            return agent;
        }

        public string GetHostInfo()
        {
            return m_scout.GetHostInfo();
        }

        public bool PlatformDetected(string platformID)
        {
            if (platformID == null)
                throw new ArgumentNullException("platformID");

            return m_scout.PlatformDetected(platformID);
        }
		#endregion

		//--------------------------------------------------------------
		#region IScout Members

        public LogData[] ExtractLogText(LogCategory category)
        {
            return m_scout.ExtractLogText(category);
        }


        public IRemoteFileSystem GetRemoteFileSystem()
        {
            // Each call opens a new connection to the host's ADMIN$ share; the caller owns the
            // result and should call its Dispose.
            return new WNetRemoteFileSystem(m_connParams);
        }


        public void OpenSession(Guid sessionKey)
        {
            // Session rules come from the remote scout; this proxy keeps no session state of its
            // own.
            m_scout.OpenSession(sessionKey);
        }


        public void EndSession(Guid sessionKey)
        {
            m_scout.EndSession(sessionKey);
        }


        #endregion			
	}
}
