/*
 * Connects to, deploys and removes a scout on a Windows, Unix-like or local host, choosing the
 * route from the system type in the connection parameters. When that type is not one of the known
 * values, each public entry point tries Windows first and then Unix. Connection helpers build a
 * proxy, check the connection, compare the remote core version with the local one and open a
 * session with the session key. ConnectToScout stores the scout and its parameters, which
 * ConnectedHostType reads and DisconnectFromScout clears. CSAgentLocalization supplies the
 * translated error messages.
 */
using System;
using System.Text;
using System.Diagnostics;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using UnixConnection;
using System.Resources;

namespace CrossSysAgentSup
{
    public class CrossSysAgent
    {
        /// <summary>
        /// Scout from the last successful ConnectToScout; null before any connection and after
        /// DisconnectFromScout.
        /// </summary>
        private IScout m_scout = null;
        /// <summary>
        /// Parameters of the current connection; set only after a scout was obtained, so it is
        /// non-null only while a connection stands.
        /// </summary>
        private ConnectionParameters m_connParams = null;
        public CrossSysAgent()
        {
        }

        //Try to deploy scout to remote Unix like host

        private bool deployScoutToUnixHost(ConnectionParameters connParams)
        {
            // Success here means only that a Unix connection can be checked; no session is opened
            // and nothing is kept.
            Logger.Info(string.Format("CrossSysAgent::deployScoutToUnixHost Try to deploy scout to remote Unix host ({0})", connParams.m_HostName));

            // Any exception is logged and turned into a false result, so the caller in DeployScout
            // can go on to other host types.
            try {
                UnixConnection.UnixConnection uConn = new UnixConnection.UnixConnection(connParams);
                if( uConn.CheckConnection()) {
                    Logger.Info(string.Format("CrossSysAgent::deployScoutToUnixHost Successfully deployed scout to remote Unix host ({0})", connParams.m_HostName));
                    return true;
                }
                else
                    Logger.Info(string.Format("CrossSysAgent::deployScoutToUnixHost Unable to deploy scout to remote Unix host ({0})", connParams.m_HostName));
            }
            catch(Exception e){
                Logger.Error(string.Format("CrossSysAgent::deployScoutToUnixHost Unable to deploy scout to remote Unix host ({0}). Exception processed ({1}) ",
                    connParams.m_HostName, e.ToString()));
            }
            return false;
        }

        //Try to deploy scout to remote Windows host
        
        private bool deployScoutToWindowsHost(ConnectionParameters connParams)
        {
            Logger.Info(string.Format("CrossSysAgent::deployScoutToWindowsHost Try to deploy scout to remote Windows host ({0})", connParams.m_HostName));
            try
            {
                // A local host goes straight to the local proxy; the scout it returns is
                // discarded, only the absence of an exception counts.
                if( connParams.IsLocal) {
                    connectToLocalHost(connParams);
                    return true;
                }
                else {
                // With the network option, the ADMIN$ share is connected first and held open by
                // the using block for the whole remote connection, then released when the block
                // ends.
                if( connParams.m_useWNet) {
                    RemoteWinConnection remoteConn = new RemoteWinConnection();
                    using( remoteConn) {
                        remoteConn.ConnectToNetworkResource(connParams, @"ADMIN$");
                        Logger.Info(string.Format("CrossSysAgent::deployScoutToWindowsHost Successfully connected to Network Resource to remote Windows host ({0})", connParams.m_HostName));
                            // A null scout means the connection check failed; this returns false
                            // without an exception.
                            if (null == connectToWindowsHost(connParams))
                                return false;
                        Logger.Info(string.Format("CrossSysAgent::deployScoutToWindowsHost Successfully connected to  Windows host ({0})", connParams.m_HostName));
                        return true;
                }
            }
                else {
                    // Without the network option no share is connected, though the same log text
                    // is written.
                    Logger.Info(string.Format("CrossSysAgent::deployScoutToWindowsHost Successfully connected to Network Resource to remote Windows host ({0})", connParams.m_HostName));
                if (null == connectToWindowsHost(connParams))
                    return false;
                    Logger.Info(string.Format("CrossSysAgent::deployScoutToWindowsHost Successfully connected to  Windows host ({0})", connParams.m_HostName));
                    return true;
                }
                }
            }
            catch (MigratorException e)
            {
                Logger.Debug(string.Format("CrossSysAgent::deployScoutToWindowsHost Unable to deploy scout to remote Windows host ({0}). MigratorException ({1}) rethrown",
                    connParams.m_HostName, e.ToString()));
                // Migrator exceptions, such as a version mismatch from CheckVersion, are passed up
                // so DeployScout does not fall back to Unix; any other exception ends in a false
                // result.
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("CrossSysAgent::deployScoutToWindowsHost Unable to deploy scout to remote Windows host ({0}). Exception processed ({1}) ",
                    connParams.m_HostName, e.ToString()));
            }
            Logger.Debug("CrossSysAgent::deployScoutToWindowsHost finished with error");
            return false;
        }        

        //Try to deploy scout to local host
        
        private bool deployScoutToLocalHost(ConnectionParameters connParams)
        {
            Logger.Info("CrossSysAgent::deployScoutToLocalHost Try to deploy scout to local host ");
            try
            {
                // Opening a session through the local proxy is the whole test of deployment here.
                connectToLocalHost(connParams);
                return true;
            }
            catch (MigratorException e) {
                Logger.Debug(string.Format("CrossSysAgent::deployScoutToLocalHost Unable to deploy scout to local host. MigratorException ({0}) rethrown",e.ToString()));
                throw;
            }
            catch (Exception e) {
                Logger.Error(string.Format("CrossSysAgent::deployScoutToLocalHost Unable to deploy scout to local host . Exception processed ({0}) ", e.ToString()));
            }
            Logger.Debug("CrossSysAgent::deployScoutToLocalHost finished with error");
            return false;
        }        

        //Try to connect to remote Unix like host

        private IScout connectToUnixHost(ConnectionParameters connParams)
        {
            Logger.Info(string.Format("CrossSysAgent::connectToUnixHost Try connect to ({0}) as Unix host via SSH", connParams.m_HostName));
            try
            {
                // Returns null when the connection check fails and rethrows any exception, so
                // callers must handle both outcomes.
                IScout scout = new UnixScoutProxy(connParams);
                if (scout.CheckConnection()) {
                    Logger.Info(string.Format("CrossSysAgent::connectToUnixHost Successfully connected to ({0}) as Unix host via SSH", connParams.m_HostName));
                    // If reading the version fails, the default Version 0.0 stays; CheckVersion
                    // then throws the agent-out-of-date error whenever the local core is newer
                    // than 0.0.
                    Version remoteVersion = new Version();
                    try
                    {
                        remoteVersion = scout.CoreVersion;
                    }
                    catch (Exception e)
                    {
                        Logger.Warning("CrossSysAgent::connectToUnixHost Unable to obtain remote migrator core version");
                        Logger.Error("CrossSysAgent::connectToUnixHost Exception processed", e);
                    }
                    Logger.Info(string.Format("CrossSysAgent::connectToUnixHost remote migrator core version ({0})", remoteVersion));
                    // The local version is the version of the assembly that defines IScout, so
                    // both sides are compared against the shared core library.
                    CheckVersion(remoteVersion, System.Reflection.Assembly.GetAssembly(typeof(IScout)).GetName().Version);
                    // The session is opened only after the version check passes; a mismatch throws
                    // before any session exists.
                    scout.OpenSession(connParams.m_sessionKey);
                    return scout;
                }
                else
                    Logger.Info(string.Format("CrossSysAgent::connectToUnixHost Unable to connect to ({0}) as Unix host via SSH. Connection check failed", connParams.m_HostName));
            }
            catch (Exception e) {
                Logger.Error(string.Format("CrossSysAgent::connectToUnixHost Unable to connect to ({0}) as Unix host via SSH. Exception ({1}) rethrown",
                    connParams.m_HostName, e.ToString()));
                throw;
            }
            return null;
        }

        //Try to connect to remote Windows host

        private IScout connectToWindowsHost(ConnectionParameters connParams)
        {
            // Local parameters bypass Remoting, so this method also serves local hosts for the
            // deploy path.
            if (connParams.IsLocal) {
                return connectToLocalHost(connParams);
            }
            Logger.Info(string.Format("CrossSysAgent::connectToWindowsHost Try connect to ({0}) as Windows host via Remoting", connParams.m_HostName));
            try
            {
                IScout scout = new WindowsScoutProxy(connParams);

                if (scout.CheckConnection()) {
                    Logger.Info(string.Format("CrossSysAgent::connectToWindowsHost Successfully connected to ({0}) as Windows host via Remoting", connParams.m_HostName));
                    Version remoteVersion = new Version();
                    try
                    {
                        remoteVersion = scout.CoreVersion;
                    }
                    catch (Exception e)
                    {
                        Logger.Warning("CrossSysAgent::connectToWindowsHost Unable to obtain remote migrator core version via Remoting");
                        Logger.Error("CrossSysAgent::connectToWindowsHost Exception processed", e);
                    }
                    // not a warning
                    Logger.Debug(string.Format("CrossSysAgent::connectToWindowsHost remote migrator core version ({0})", remoteVersion));
                    // Same rule as the Unix path: an unreadable remote version becomes 0.0 and
                    // usually fails the check.
                    CheckVersion(remoteVersion, System.Reflection.Assembly.GetAssembly(typeof(IScout)).GetName().Version);

                    scout.OpenSession(connParams.m_sessionKey);
                    return scout;
                }
                else
                    Logger.Info(string.Format("CrossSysAgent::connectToWindowsHost Unable to connect to ({0}) as Windows host via Remoting. Connection check failed", connParams.m_HostName));
            }
            catch (Exception e) {
                Logger.Error(string.Format("CrossSysAgent::connectToWindowsHost Unable to connect to ({0}) as Windows host via Remoting",connParams.m_HostName), e);
                throw;
            }
            return null;
        }
        //Try to connect to local host
        
        private IScout connectToLocalHost(ConnectionParameters connParams)
        {
            Logger.Info(string.Format("CrossSysAgent::connectToLocalHost Try connect to ({0}) as Windows host via Remoting", connParams.m_HostName));
            try
            {
                // No connection check or version check is made for the local proxy; only the
                // session is opened.
                IScout scout = new LocalScoutProxy(connParams);
                scout.OpenSession(connParams.m_sessionKey);
                return scout;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("CrossSysAgent::connectToLocalHost Unable to connect to ({0}) as Windows host via Remoting", connParams.m_HostName), e);
                throw;
            }
        }

        //Remove scout from remote Unix like host

        private void removeScoutFromUnixHost(ConnectionParameters connParams)
        {
            Logger.Info(string.Format("CrossSysAgent::removeScoutFromUnixHost started Host ({0})", connParams.m_HostName));
            // The local variable hides the field, so the stored scout is not changed by removal.
            // The scout is reconnected just to end its session.
            IScout m_scout = connectToUnixHost(connParams);
            m_scout.EndSession(connParams.m_sessionKey);
            Logger.Debug("CrossSysAgent::removeScoutFromUnixHost finished");
        }

        //Remove scout from remote Windows host

        private void removeScoutFromWindowsHost(ConnectionParameters connParams)
        {
            Logger.Info(string.Format("CrossSysAgent::removeScoutFromUnixHost started Host ({0})", connParams.m_HostName));
            // connectToWindowsHost can return null when the check fails, and EndSession is then
            // called on that null result.
            IScout m_scout = connectToWindowsHost (connParams);
            m_scout.EndSession(connParams.m_sessionKey);
            Logger.Debug("CrossSysAgent::removeScoutFromWindowsHost finished");
        }

        //Remove scout from local host

        private void removeScoutFromLocalHost(ConnectionParameters connParams)
        {
            Logger.Info("CrossSysAgent::removeScoutFromLocalHost started");
            IScout m_scout = connectToLocalHost(connParams);
            m_scout.EndSession(connParams.m_sessionKey);
            Logger.Debug("CrossSysAgent::removeScoutFromLocalHost finished");
        }

        //
        // Version checking to ensure compatibility between migrator core and scout
        //
        // Comparison uses the 2 first digits
        //
        public static void CheckVersion(Version remoteVersion, Version localVersion)
        {
            // Both versions are required; null throws before anything is logged.
            if( null == remoteVersion) {
                throw new ArgumentNullException("remoteVersion");
            }
            if (null == localVersion) {
                throw new ArgumentNullException("localVersion");
            }
            Logger.Info(string.Format("CrossSysAgent::CheckVersion. remoteVersion ({0}), localVersion ({1})", remoteVersion, localVersion));
            // Only major and minor are compared: remote 3.1.7 and local 3.1.2 both become 3.1 and
            // pass, while remote 3.0.9 against local 3.1.0 gives 3.0 < 3.1 and throws.
            Version remoteVersion_2 = new Version(remoteVersion.Major, remoteVersion.Minor);
            Version localVersion_2 = new Version(localVersion.Major, localVersion.Minor);
            // Remote side older than local: the agent-out-of-date message.
            if (remoteVersion_2 < localVersion_2)
            { // local core
                throw new MigratorException(CSAgentLocalization.GetString("ERR_ZALNOTOR_AGENT_OUT_OF_DATE"));
            }
            // Remote side newer than local: the migration-manager-out-of-date message.
            if (remoteVersion_2 > localVersion_2)
            { // remote core
                throw new MigratorException(CSAgentLocalization.GetString("ERR_ZALNOTOR_MIGRATION_MANAGER_OUT_OF_DATE"));
            }
        }
        /// <summary>
        /// Reports ST_UNKNOWN until ConnectToScout succeeds; after automatic detection it reports
        /// the type written back into the parameters.
        /// </summary>
        public ConnectionParameters.SystemType ConnectedHostType
        {
            get
            {
                if (null == m_connParams)
                    return ConnectionParameters.SystemType.ST_UNKNOWN;
                return m_connParams.m_SystemType;
            }
        }
        /// <summary>
        /// Returns true when the host type's deploy helper succeeds; failures mostly come back as
        /// false, except migrator exceptions, which propagate.
        /// </summary>
        public bool DeployScout(ConnectionParameters connParams)
        {
            if (null == connParams)
            {
                throw new ArgumentNullException("connParams");
            }
            
            Logger.Info(string.Format("CrossSysAgent::DeployScout SystemType=({0}) URI=({1}) ",
                connParams.m_SystemType.ToString(), connParams.m_URI));
            switch (connParams.m_SystemType)
            {
                case ConnectionParameters.SystemType.ST_WINDOWS:
                    return deployScoutToWindowsHost(connParams);
                case ConnectionParameters.SystemType.ST_LINUX_LIKE_OS:
                    return deployScoutToUnixHost(connParams);
                case ConnectionParameters.SystemType.ST_LOCAL:
                    return deployScoutToLocalHost(connParams);
                // For an unknown type Windows is tried first; Unix is tried only if Windows
                // returned false, so a migrator exception from the Windows attempt ends the
                // search.
                default:
                    // First we are trying to deploy scout to Windows remote host
                    if( deployScoutToWindowsHost(connParams)) {
                        return true;
                    }
                    // Then if windows failed may be it is Unix remote host?
                    if (deployScoutToUnixHost(connParams)) {
                        return true;
                    }
                    return false;
            }
        }
        /// <summary>
        /// Any current connection is dropped first, then the session is ended through a fresh
        /// connection to the host.
        /// </summary>
        public void RemoveScout(ConnectionParameters connParams)
        {
            if (null == connParams) {
                throw new ArgumentNullException("connParams");
            }
            Logger.Info(string.Format("CrossSysAgent::RemoveScout SystemType=({0}) URI=({1}) ",connParams.m_SystemType.ToString(), connParams.m_URI));
            // The check avoids the InvalidOperationException DisconnectFromScout raises when
            // nothing is connected.
            if( null != m_scout)
                DisconnectFromScout();

            switch (connParams.m_SystemType)
            {
                case ConnectionParameters.SystemType.ST_WINDOWS:
                    removeScoutFromWindowsHost(connParams);
                    break;
                case ConnectionParameters.SystemType.ST_LINUX_LIKE_OS:
                    removeScoutFromUnixHost(connParams);
                    break;
                case ConnectionParameters.SystemType.ST_LOCAL:
                    removeScoutFromLocalHost(connParams);
                    break;
                // For an unknown type every failure is only logged, so this branch never throws;
                // the Unix attempt runs only after the Windows attempt threw.
                default:
                    try {
                        Logger.Info("CrossSysAgent::RemoveScout Try to remove scout from windows host");
                        removeScoutFromWindowsHost(connParams);
                    }
                    catch (Exception e) {
                        Logger.Warning(string.Format("CrossSysAgent::RemoveScout Unable to remove scout from remote Windows host ({0}). Exception processed ({1})", connParams.m_HostName, e.ToString()));
                        try {
                            Logger.Info("CrossSysAgent::RemoveScout Try to remove scout from unix host");
                            removeScoutFromUnixHost(connParams);
                    }
                        catch (Exception e2) {
                            Logger.Warning(string.Format("CrossSysAgent::RemoveScout Unable to remove scout from remote Unix host ({0}). Exception processed ({1})", connParams.m_HostName, e2.ToString()));
                        }
                    }    
                    break;
            }
            Logger.Debug("CrossSysAgent::RemoveScout finished");
        }
        /// <summary>
        /// Stores and returns the scout for the host type, or throws a migrator exception with the
        /// unable-to-connect message when every attempt gave null.
        /// </summary>
        public IScout ConnectToScout(ConnectionParameters connParams)
        {
            if (null == connParams) {
                throw new ArgumentNullException("connParams");
            }
            Logger.Info(string.Format("CrossSysAgent::ConnectToScout SystemType ({0}), URI({1}) ",connParams.m_SystemType.ToString(), connParams.m_URI));
            
            switch (connParams.m_SystemType)
            {
                case ConnectionParameters.SystemType.ST_WINDOWS:
                    m_scout = connectToWindowsHost(connParams);
                    break;
                case ConnectionParameters.SystemType.ST_LINUX_LIKE_OS:
                    m_scout = connectToUnixHost(connParams);
                    break;
                case ConnectionParameters.SystemType.ST_LOCAL:
                    m_scout = connectToLocalHost(connParams);
                    break;
                // Only a null Windows result, from a failed connection check, leads to the Unix
                // attempt; an exception from the Windows attempt propagates and skips Unix.
                default:
                    // First we are trying to connect to Windows remote host
                    Logger.Info("CrossSysAgent::ConnectToScout Try to connect to windows host");
                    m_scout = connectToWindowsHost(connParams);
                    if (null == m_scout)
                    {                           
                        Logger.Info("CrossSysAgent::ConnectToScout Try to connect to unix host");
                        // Then if windows failed may be it is Unix like remote host?
                        m_scout = connectToUnixHost(connParams);

                        // The detected type is written back into the caller's parameters, so later
                        // deploy or remove calls with them go straight to the right host type.
                        if (null != m_scout)
                            connParams.m_SystemType = ConnectionParameters.SystemType.ST_LINUX_LIKE_OS;
                    }
                    else
                        connParams.m_SystemType = ConnectionParameters.SystemType.ST_WINDOWS;
                    break;
            }
            if (null == m_scout)
            {
                string s = CSAgentLocalization.Format("ERR_UNABLE_CONNECT_TO_REMOTE_HOST", connParams.m_HostName);
                Logger.Debug(s);
                throw new MigratorException(s);
            }
            // Set only here, after a scout exists, which keeps the field pair consistent for
            // ConnectedHostType and DisconnectFromScout.
            m_connParams = connParams;

            Logger.Debug("CrossSysAgent::ConnectToScout finished");
            return m_scout;
        }

        /// <summary>
        /// Only clears the stored references; no session is ended, which is left to RemoveScout.
        /// Throws if called when nothing is connected.
        /// </summary>
        public void DisconnectFromScout()
        {
            Logger.Debug("CrossSysAgent::DisconnectFromScout started");

            if (null == m_scout || null == m_connParams) {
                Logger.Debug("CrossSysAgent::DisconnectFromScout Unable to disconnect from scout because scout is not connected");
                throw new InvalidOperationException("CrossSysAgent::DisconnectFromScout Unable to disconnect from scout");
            }
            m_scout = null;
            m_connParams = null;
            Logger.Debug("CrossSysAgent::DisconnectFromScout finished");
        }
    }

    /// <summary>
    /// Wraps a translator built once per process from this assembly's short name and the configured
    /// locale directory.
    /// </summary>
    class CSAgentLocalization
    {
        /// <summary>
        /// Each key constant's value equals its name, so the constant or the literal can be passed
        /// to GetString or Format.
        /// </summary>
        public const string ERR_ZALNOTOR_AGENT_REM_CONN_FAILED = "ERR_ZALNOTOR_AGENT_REM_CONN_FAILED";
        public const string ERR_ZALNOTOR_AGENT_OUT_OF_DATE = "ERR_ZALNOTOR_AGENT_OUT_OF_DATE";
        public const string ERR_ZALNOTOR_MIGRATION_MANAGER_OUT_OF_DATE = "ERR_ZALNOTOR_MIGRATION_MANAGER_OUT_OF_DATE";
        public const string ERR_UNABLE_CONNECT_TO_REMOTE_HOST = "ERR_UNABLE_CONNECT_TO_REMOTE_HOST";
        public const string ERR_AGENT_ALREADY_USE = "ERR_AGENT_ALREADY_USE";
        public const string ERR_SSH_CONNECTION_ERROR = "ERR_SSH_CONNECTION_ERROR";
        private static NewTranslator m_translator = null;
        static CSAgentLocalization()
        {
            System.Reflection.Assembly thisAssembly = typeof(CSAgentLocalization).Assembly;

            System.Reflection.AssemblyName thisAName = thisAssembly.GetName();
            string rm = thisAName.Name;
            string localeDir = MigratorConfig.LocaleDirectory;
            // Built in the static constructor, so the translator exists before the first GetString
            // or Format call.
            m_translator = new NewTranslator(localeDir, rm);
        }
        public static string GetString(string key)
        {
            return m_translator.GetString(key);
        }
        public static string Format(string key, params object[] objects)
        {
            return m_translator.Format(key, objects);
        }
    }
}
