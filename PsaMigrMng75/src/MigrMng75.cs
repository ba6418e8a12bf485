/*
 * Drives a staged migration from a remote host. A scout is deployed through a cross-system agent,
 * and a selected source platform gets an agent that prepares a dump, which is then downloaded,
 * normalized, transformed and handed to a restore manager. Progress is kept as the flags value
 * m_state together with the connection parameters, dump description and report. The steps that
 * change them call SaveState, and Load calls LoadState, so a later process resumes where an
 * earlier one stopped. CheckStatus guards each public step, ConnectToScout and ConnectToAgent
 * create the remote proxies lazily, and SyncLog copies remote logs locally after remote calls.
 * Mail, database, DNS and FTP entry points reuse this pipeline after checking the dump's source
 * platform identifier.
 */
using System;
using System.IO;
using ForeignMigratorCore;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using CrossSysAgentSup;
using System.Xml;
using DbMigrMng;
using MailMsgMigrMng;
using ForeignMigratorCore.ZalnotorData;
using System.Net;
using ForeignMigratorCore.RestoreManager;
using Logger = ForeignMigratorCore.Logger;

namespace PsaMigrMng75
{
	/// <summary>
	/// Implements several manager interfaces over one shared set of fields. An instance cannot be
	/// used until Load has created the cross-system agent and set the config directory, because
	/// every persisted file and remote call depends on them.
	/// </summary>
	public class MigrMng75 : IMigratorCoreManager, IMailMigratorCoreManger, IInplaceMigratorCoreManager, IDatabaseMigratorCoreManger, IDNSMigratorCoreManger, IFTPMigratorCore
	{
        private CrossSysAgent m_crossSysAgent                               = null;
        private ConnectionParameters m_connParams                           = null;
        private string m_workingDirectory                                   = null;
        private string m_configDirectory                                    = null;
        private string m_configName                                         = null;
        /// <summary>
        /// Bits are only ever added with |= during a session. LoadState is the only place that
        /// resets the value, and it then rebuilds it from the files found in the config directory.
        /// </summary>
        private MigratorManagerState m_state                                = MigratorManagerState.UnInitialized;
        /// <summary>
        /// Created by SelectPlatform and afterwards replaced wholesale by descriptions returned
        /// from the agent or the inplace scout, so other code should not keep a reference to an
        /// older instance.
        /// </summary>
        private DumpDescription m_dumpDesc                                  = null;
        /// <summary>
        /// Created fresh by DeployScout and loaded back by LoadState. Every user checks it for
        /// null, so the pipeline still runs when no report exists.
        /// </summary>
        private PkPmigrationInfo m_report = null;

        /// <summary>
        /// Remote proxies are never persisted. They stay null until ConnectToScout or
        /// ConnectToAgent creates them, and RemoveScout clears both.
        /// </summary>
        private IScout m_scout                                              = null;
        private IAgent m_agent                                              = null;
        /// <summary>
        /// The per-platform parameter objects are rebuilt from m_dumpDesc by the matching check
        /// method each time it succeeds, so they are only valid after that check has run in the
        /// current call.
        /// </summary>
        private MailMigratorParameters m_MailMigratorParameters             = null;
        private DatabaseMigratorParameters m_databaseMigratorParameters     = null;
        private DnsMigratorParameters m_dnsMigratorParameters               = null;
        private FtpMigratorParameters m_ftpMigratorParameters               = null;

        public MigrMng75()
        {
        }

        #region Saving and loading State methods

        /// <summary>
        /// Writes each non-null object to its own file in the config directory. A null field leaves
        /// any older file in place. The state text is written only together with dump.data, so
        /// before a platform is selected the restored state depends only on which files exist.
        /// </summary>
        private void SaveState()
        {
            if (m_connParams != null) {
                string filename = Path.Combine(m_configDirectory, "connect.data");
                ObjectSerialize(filename, m_connParams);
            }
            if (m_dumpDesc != null) {
                // This clears the config on the live object, not on a copy, so the in-memory
                // description also loses it after every save.
                m_dumpDesc.m_MigrationParameters.SelectedPlatformConfig = null;//create new config on remote host first
                string filename = Path.Combine(m_configDirectory, "dump.data");
                ObjectSerialize(filename, m_dumpDesc);
                string filename2 = Path.Combine(m_configDirectory, "state.data");
                using (StreamWriter sw = File.CreateText(filename2)){
                    // The text is the enum's ToString form, which Enum.Parse in LoadState reads
                    // back.
                    sw.Write(m_state.ToString());
                }
            }
            if (m_report != null) {
                string filename = Path.Combine(m_configDirectory, "report.data");
                ObjectSerialize(filename, m_report);
            }
        }

        /// <summary>
        /// Rebuilds state in a fixed order: connection file, then dump file with its state text,
        /// then report file. Each missing file nulls its field, so a stale object from an earlier
        /// Load is never kept.
        /// </summary>
        private void LoadState()
        {
            m_state = MigratorManagerState.UnInitialized;
            string filename = Path.Combine(m_configDirectory, "connect.data");
            if (File.Exists(filename)) {
                m_connParams = (ConnectionParameters)ObjectDeserialize(filename);
                m_state |= MigratorManagerState.ConnectionParametersInitialized;
            } else {
                m_connParams = null;
            }
            filename = Path.Combine(m_configDirectory, "dump.data");
            if (File.Exists(filename)) {
                m_dumpDesc = (DumpDescription)ObjectDeserialize(filename);
                // The local dump paths are not taken from the serialized object. They are rebuilt
                // under MigratorConfig.ConfigsDirectory and MigratorConfig.DumpName each time the
                // state is loaded.
                m_dumpDesc.m_LocalNativeDumpDirectory = Path.Combine(Path.Combine(MigratorConfig.ConfigsDirectory, MigratorConfig.DumpName), "NativeDump");
                m_dumpDesc.m_LocalTransformedDumpDirectory = Path.Combine(Path.Combine(MigratorConfig.ConfigsDirectory, MigratorConfig.DumpName), "ZalnotorDump");
                m_state |= MigratorManagerState.DumpDescriptionInitialized;
                // When connect.data is missing but a dump exists, the connection parameters stored
                // inside the dump description are used, and the connection bit is set from them.
                if (m_connParams == null) {
                    m_connParams = m_dumpDesc.m_ConnectionParameters;
                    m_state |= MigratorManagerState.ConnectionParametersInitialized;
                }
                string temp = Path.Combine(m_configDirectory, "state.data");
                if (File.Exists(temp)) {
                    using (StreamReader re = File.OpenText(temp)) {
                        try {
                            // The case-insensitive parse restores later progress bits. The two
                            // existence bits are masked out so they come only from file presence;
                            // for example, stored text naming the connection, description and
                            // DumpDownloaded bits adds only DumpDownloaded. Unreadable text is
                            // ignored, which leaves just the file-derived bits.
                            MigratorManagerState newState = (MigratorManagerState)Enum.Parse(typeof(MigratorManagerState), re.ReadToEnd(), true);
                            m_state |= (newState & ~MigratorManagerState.ConnectionParametersInitialized & ~MigratorManagerState.DumpDescriptionInitialized);
                        } catch { }
                    }
                }
            } else {
                m_dumpDesc = null;
            }
            filename = Path.Combine(m_configDirectory, "report.data");
            if (File.Exists(filename)) {
                // The report is loaded independently of the dump, so it can exist after
                // DeployScout and before any platform is selected.
                m_report = (PkPmigrationInfo)ObjectDeserialize(filename);
            } else {
                m_report = null;
            }
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Creates and initializes the scout proxy only when none is held, so InitializeScout runs
        /// at most once per successful connection in this instance.
        /// </summary>
        private void ConnectToScout()
        {
            FileLog.AddLog(string.Format("MigrMng75::ConnectToScout begin (hostName={0})", m_connParams.m_HostName));
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized);

            if (m_scout == null) {
                IScout remoteScout = null;
                try {
                    // A MigratorException keeps its own message. Any other failure is wrapped with
                    // a localized "unable to connect" message naming the host, and a null proxy
                    // gets the same message.
                    remoteScout = m_crossSysAgent.ConnectToScout(m_connParams);
                } catch (MigratorException) {
                    throw;
                } catch (Exception e) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_CONNECT_TO_REMOTE_HOST", m_connParams.m_HostName), e);
                }
                if (remoteScout == null) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_CONNECT_TO_REMOTE_HOST", m_connParams.m_HostName));
                }
                m_scout = remoteScout;
                MigrationParameters Parameters = new MigrationParameters();
                // Once a platform is known, only that platform's config is sent to the scout;
                // before that, every platform's config is sent.
                if ((m_state & MigratorManagerState.DumpDescriptionInitialized) == MigratorManagerState.DumpDescriptionInitialized) {
                    Parameters.SelectedPlatformConfig = ForeignMigratorEngineCore.Configuration.PlatformsConfig.GetConfig(m_dumpDesc.m_SourcePlatformID);
                } else {
                    //send all platforms config, because we are non known our platform id
                    Parameters.AllPlatformsConfig = ForeignMigratorEngineCore.Configuration.PlatformsConfig.GetConfig();
                }
                m_scout.InitializeScout(Parameters);
            }
            FileLog.AddLog("MigrMng75::ConnectToScout successfully finished");
        }

        /// <summary>
        /// Needs both the connection and platform bits. The scout is connected first, then the
        /// agent for the dump's source platform is selected and initialized with the dump's
        /// migration parameters. m_agent is assigned only after both steps succeed, so a failed
        /// attempt is retried in full on the next call.
        /// </summary>
        private void ConnectToAgent()
        {
            FileLog.AddLog(string.Format("MigrMng75::ConnectToAgent begin (hostName={0})", m_connParams.m_HostName));
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);

            if (m_scout == null) {
                ConnectToScout();
            }
            if (m_agent == null) {
                IAgent remoteAgent = null;
                try {
                    FileLog.AddLog(string.Format("MigrMng75::ConnectToAgent select agent (platformID={0})", m_dumpDesc.m_SourcePlatformID));
                    remoteAgent = m_scout.SelectAgent(m_dumpDesc.m_SourcePlatformID);
                } catch (MigratorException) {
                    throw;
                } catch (Exception e) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_SELECT_AGENT_ON_REMOTE_HOST"), e);
                }
                finally {
                    // Runs in finally so the scout's log is copied locally even when agent
                    // selection throws.
                    SyncLog();
                }
                if (remoteAgent == null) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_SELECT_AGENT_ON_REMOTE_HOST"));
                }
                bool result = false;
                try {
                    FileLog.AddLog("MigrMng75::ConnectToAgent initialize agent");
                    // A false result and an exception produce the same localized error; only the
                    // exception case keeps the inner cause.
                    result = remoteAgent.Initialize(m_dumpDesc.m_MigrationParameters);
                } catch (Exception e) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_INITIALIZE_AGENT_ON_REMOTE_HOST"), e);
                }
                finally {
                    SyncLog();
                }
                if (!result) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_INITIALIZE_AGENT_ON_REMOTE_HOST"));
                }

                m_agent = remoteAgent;
            }
            FileLog.AddLog("MigrMng75::ConnectToAgent successfully finished");
        }

        /// <summary>
        /// Downloads the remote native dump directory into the local native dump directory through
        /// a remote file system object. The object is disposed by the using block even when the
        /// download throws. Afterwards the report records what arrived in the local directory.
        /// </summary>
        private void DownloadFiles()
        {
            FileLog.AddLog(string.Format("MigrMng75::DownloadFiles begin (hostName={0})", m_connParams.m_HostName));
            ConnectToScout();

            IRemoteFileSystem fs = null;
            try {
                fs = m_scout.GetRemoteFileSystem();
            } catch (Exception e) {
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_DOWNLOAD_FILES_FROM_REMOTE_HOST"), e);
            }
            if (fs == null) {
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_DOWNLOAD_FILES_FROM_REMOTE_HOST"));
            }
            using (fs) {
                try {
                    fs.DownloadDirectory(m_dumpDesc.m_RemoteNativeDumpDirectory, m_dumpDesc.m_LocalNativeDumpDirectory, true);
                } catch (Exception e) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_DOWNLOAD_FILES_FROM_REMOTE_HOST"), e);
                }
            }
            if (m_report != null) {
                m_report.SetTransferredData(new DirectoryInfo(m_dumpDesc.m_LocalNativeDumpDirectory));
            }
            FileLog.AddLog("MigrMng75::DownloadFiles successfully finished");
        }

        /// <summary>
        /// Reads one object graph with BinaryFormatter. The caller casts the result, so a file
        /// holding another type fails at that cast.
        /// </summary>
        private static Object ObjectDeserialize(string fileName)
        {
            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = File.OpenRead(fileName)) {
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// File.Create truncates an existing file, so each save fully replaces the previous
        /// content.
        /// </summary>
        private static void ObjectSerialize(string fileName, Object obj)
        {
            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = File.Create(fileName)) {
                formatter.Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Fetches the agent's quick info XML into the dump description and persists it.
        /// GetAccounts and MailGetDomains use it as the source for accounts and domains.
        /// </summary>
        private void FillQuickInfo()
        {
            FileLog.AddLog(string.Format("MigrMng75::FillQuickInfo begin (hostName={0}, platformID={1})", m_connParams.m_HostName, m_dumpDesc.m_SourcePlatformID));
            ConnectToAgent();
            try{
                FileLog.AddLog("MigrMng75::FillQuickInfo get quick info from agent");
                m_dumpDesc.m_NativeQuickInfo = m_agent.GetQuickInfoXml();
                // SyncLog runs here only on success. On failure the exception is wrapped without
                // copying the remote log.
                SyncLog();
            } catch (Exception e) {
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_OBTAIN_INFORMATION_FROM_REMOTE_HOST"), e);
            }
            SaveState();
            FileLog.AddLog("MigrMng75::FillQuickInfo successfully finished");
        }

        /// <summary>
        /// Copies the scout's error log first, then its full log. Any failure is ignored, so
        /// callers can run this from finally blocks without hiding the original exception.
        /// </summary>
        private void SyncLog()
        {
            try{
                if (m_scout != null) {
                    ImportToLogger(m_scout.ExtractLogText(LogCategory.LogErrors), LogCategory.LogErrors);
                    ImportToLogger(m_scout.ExtractLogText(LogCategory.LogFull), LogCategory.LogFull);
                }
            } catch (Exception e) {
                Logger.Logger.IgnoreError(e);                
            }
        }

        private void CheckStatus(MigratorManagerState requeredState)
        {
            CheckStatus(requeredState, true);
        }

        /// <summary>
        /// Checks three groups of bits. With checkForExistence true, every requested bit must
        /// already be set; with false, the connection and platform bits must not be set. For the
        /// four dump bits in existence mode, each requested one must be present: asking for
        /// RemoteDumpPrepared|DumpDownloaded while only RemoteDumpPrepared is set masks to
        /// RemoteDumpPrepared, which differs, so it throws. In the other mode it throws only when
        /// all four are set. No other bits are checked.
        /// </summary>
        private void CheckStatus(MigratorManagerState requeredState, bool checkForExistence)
        {
            MigratorManagerState dumpPrepared = MigratorManagerState.RemoteDumpPrepared | MigratorManagerState.DumpDownloaded | MigratorManagerState.DumpNormalized | MigratorManagerState.DumpTransformed;

            if ((requeredState & MigratorManagerState.ConnectionParametersInitialized) == MigratorManagerState.ConnectionParametersInitialized) {
                if (checkForExistence) {
                    if ((m_state & MigratorManagerState.ConnectionParametersInitialized) != MigratorManagerState.ConnectionParametersInitialized) {
                        // The missing-connection case is reported as the scout not being deployed,
                        // since DeployScout is what sets this bit.
                        throw new MigratorException(PMMLocalization.GetString("ERR_SCOUT_NOT_DEPLOYED"));
                    }
                } else {
                    if ((m_state & MigratorManagerState.ConnectionParametersInitialized) == MigratorManagerState.ConnectionParametersInitialized) {
                        throw new MigratorException(PMMLocalization.GetString("ERR_SCOUT_ALREADY_DEPLOYED"));
                    }
                }
            }

            if ((requeredState & MigratorManagerState.DumpDescriptionInitialized) == MigratorManagerState.DumpDescriptionInitialized) {
                if (checkForExistence) {
                    if ((m_state & MigratorManagerState.DumpDescriptionInitialized) != MigratorManagerState.DumpDescriptionInitialized) {
                        throw new MigratorException(PMMLocalization.GetString("ERR_PLATFORM_NOT_SELECTED"));
                    }
                } else {
                    if ((m_state & MigratorManagerState.DumpDescriptionInitialized) == MigratorManagerState.DumpDescriptionInitialized) {
                        throw new MigratorException(PMMLocalization.GetString("ERR_PLATFORM_ALREADY_SELECTED"));
                    }
                }
            }

            if ((requeredState & dumpPrepared) != 0) {
                if (checkForExistence) {
                    if ((m_state & requeredState & dumpPrepared) != (requeredState & dumpPrepared)) {
                        throw new MigratorException(PMMLocalization.GetString("ERR_DUMP_NOT_PROPERLY_PREPARED"));
                    }
                } else {
                    if ((m_state & dumpPrepared) == dumpPrepared) {
                        throw new MigratorException(PMMLocalization.GetString("ERR_DUMP_ALREADY_PREPARED"));
                    }
                }
            }
        }

        /// <summary>
        /// Logs each remote entry through the local logger. Null or empty arrays add nothing. Only
        /// non-full categories are framed by begin and end marker lines, so the error section
        /// stands out in the combined log.
        /// </summary>
        private void ImportToLogger(ForeignMigratorCore.Logger.LogData[] scoutLog, LogCategory logCategory)
        {
            if (scoutLog == null || scoutLog.Length == 0) {
                return;
            }
            if (logCategory != LogCategory.LogFull) {
                Logger.Logger.Log(Logger.LogLevel.Info, "\\/\\/\\/\\/\\/\\/\\/\\/Begin SyncLog\\/\\/\\/\\/\\/\\/\\/\\/", String.Empty);
            }
            foreach (ForeignMigratorCore.Logger.LogData Msg in scoutLog) {
                Logger.Logger.Log(Msg);
            }
            if (logCategory != LogCategory.LogFull) {
                Logger.Logger.Log(Logger.LogLevel.Info, "/\\/\\/\\/\\/\\/\\/\\/\\ End SyncLog /\\/\\/\\/\\/\\/\\/\\/\\", String.Empty);
            }

        }

        /// <summary>
        /// Validates the stored IP map before Restore. With no dump or no map it does nothing.
        /// Every ip element under any child of the map root must have non-empty source and
        /// destination children, and the destination text must parse as an IP address. Malformed
        /// XML, a missing child or an unparsable destination all end in the same localized
        /// ERR_INVALID_IP_MAP exception.
        /// </summary>
        private void CheckIPMapping()
        {
            FileLog.AddLog("MigrMng75::CheckIPMapping begin");
            if(m_dumpDesc == null || m_dumpDesc.m_IPAddressesInfo == null) {
                return;
            }
            bool hasErrors = false;
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(m_dumpDesc.m_IPAddressesInfo);

                XmlNodeList nodes = doc.SelectNodes("map/*/ip");
                foreach(XmlElement node in nodes) {

                    XmlElement source = node["source"], destination = node["destination"];
                    if (source == null || source.InnerText == null || source.InnerText == "" || destination == null || destination.InnerText == null || destination.InnerText == "") {
                        hasErrors = true;
                        break;
                    }
                    // Called only to validate: an invalid address makes IPAddress.Parse throw,
                    // which the catch below turns into hasErrors. Source values are only checked
                    // for presence.
                    IPAddress.Parse(destination.InnerText);
                }
            } catch(Exception e) {
                FileLog.AddLog(string.Format("MigrMng75::CheckIPMapping failed error = {0}", e.ToString()));
                hasErrors = true;
            }
            if (hasErrors) {
                throw new MigratorException(PMMLocalization.GetString("ERR_INVALID_IP_MAP"));
            }
            FileLog.AddLog("MigrMng75::CheckIPMapping successfully finished");
        }

        /// <summary>
        /// Skipped entirely once DumpDownloaded is set. If the download throws, the bit stays clear
        /// and a later call retries from the start.
        /// </summary>
        private void downloadDump(bool deleteDump)
        {
            if ((m_state & MigratorManagerState.DumpDownloaded) != MigratorManagerState.DumpDownloaded) {
                try {
                    DownloadFiles();
                } catch(MigratorException) {
                    throw;
                } catch(Exception e) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_DOWNLOAD_DUMP_TO_LOCAL_STORE"), e);
                }
                finally {
                    SyncLog();
                }

                Logger.Logger.Debug("downloadDump::deleteDump", deleteDump.ToString());
                // Remote deletion reuses the scout that DownloadFiles connected. A failed delete
                // is ignored and does not stop the bit from being set.
                if (deleteDump) {
                    try {
                        try {
                            using (IRemoteFileSystem fs = m_scout.GetRemoteFileSystem()) {
                                fs.DeleteDirectory(m_dumpDesc.m_RemoteNativeDumpDirectory, true);
                            }
                        } catch (Exception e) {
                            Logger.Logger.IgnoreError(e);
                        }
                    }
                    finally {
                        SyncLog();
                    }
                }
                // The bit is set and saved only after the download succeeded, so a reload skips
                // this step next time.
                m_state |= MigratorManagerState.DumpDownloaded;
                if (m_report != null) {
                    m_report.SetMigrationTime();
                    m_report.SetFinishedStep(m_state);
                }
                SaveState();
            }
        }

        /// <summary>
        /// Normalizes once, guarded by DumpNormalized. A null normalizer is allowed, and the step
        /// is then marked done without any work. Failures are reported with the same localized key
        /// as transformation.
        /// </summary>
        private void normalizeDump(IDumpNormalizer normalizer)
        {
            if ((m_state & MigratorManagerState.DumpNormalized) != MigratorManagerState.DumpNormalized) {
                try {
                    if (normalizer != null) {
                        normalizer.Normalize(m_dumpDesc);
                    }
                } catch (MigratorException) {
                    throw;
                } catch (Exception e) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_TRANSFORM_DUMP_TO_ZALNOTOR_FORMAT"), e);
                }
                m_state |= MigratorManagerState.DumpNormalized;
                if (m_report != null) {
                    m_report.SetMigrationTime();
                    m_report.SetFinishedStep(m_state);
                }
                SaveState();                
            }
        }

        /// <summary>
        /// Transforms once, guarded by DumpTransformed. The transformer is required here, and any
        /// failure, including a MigratorException, is wrapped in a new MigratorException.
        /// </summary>
        private void transfomDump(IDumpTransformer transformer)
        {
            if ((m_state & MigratorManagerState.DumpTransformed) != MigratorManagerState.DumpTransformed) {
                try {
                    transformer.TransformDump(m_dumpDesc);
                } catch (Exception e) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_TRANSFORM_DUMP_TO_ZALNOTOR_FORMAT"), e);
                }
                m_state |= MigratorManagerState.DumpTransformed;
                if (m_report != null) {
                    m_report.SetMigrationTime();
                    m_report.SetFinishedStep(m_state);
                }
                SaveState();
            }
        }

        /// <summary>
        /// Checks the selection against key limits. It is skipped in inplace mode, and a checker
        /// failure is ignored. Non-empty messages are only logged as errors, so selection continues
        /// even when limits are exceeded.
        /// </summary>
        private void checkKeyLimit(string accountsInfo, ArrayList accounts, ArrayList domains)
        {
            if (m_dumpDesc != null && m_dumpDesc.m_ConnectionParameters.IsInplace) {
                Logger.Logger.Debug("CheckKeyLimit skipped. Inplace mode");
                return;
            }
            string messages;
            try {
                KeyLimitsChecker checker = new KeyLimitsChecker(accountsInfo, accounts, domains);
                messages = checker.Check();
            } catch (Exception exc) {
                Logger.Logger.IgnoreError(exc);
                return ;
            }
            if (messages != String.Empty) {
                Logger.Logger.Error(messages);
            }            
        }

        /// <summary>
        /// The whole-document variant used after XML selection; unlike the list variant it has no
        /// inplace skip.
        /// </summary>
        private void checkKeyLimit(string accountsInfo)
        {
            string messages;
            try {
                KeyLimitsChecker checker = new KeyLimitsChecker(accountsInfo);
                messages = checker.Check();
            }
            catch (Exception exc) {
                Logger.Logger.IgnoreError(exc);
                return;
            }
            if (messages != String.Empty) {
                Logger.Logger.Error(messages);
            }            
        }

        /// <summary>
        /// Looks the transformer up by the dump's format identifier and version. With no match it
        /// logs the pair and throws a localized error naming the format.
        /// </summary>
        private IDumpTransformer GetTransformer()
        {
            FileLog.AddLog("GetTransformer");
            if (m_dumpDesc == null) {
                throw new ArgumentNullException("m_dumpDesc");
            }
            
            IDumpTransformer transformer = MigratorTransformersManager.GetTransformer(m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion);
            if (transformer == null) {
                Logger.Logger.Error(String.Format("Unable to find transformer for dump format ({0}), version ({1})", m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion));
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_FIND_TRANSFORMER", m_dumpDesc.m_FormatID));
            }
            return transformer;
        }

        /// <summary>
        /// Always updates the report time. With saveInfo true it also records the finished step,
        /// the domain count and success. The report is sent in either case, as long as one exists.
        /// </summary>
        private void sendReport(bool saveInfo, int domainsMigrated, MigratorManagerState state)
        {            
            if (m_report != null) {
                m_report.SetMigrationTime();
                if (saveInfo) {
                    m_report.SetFinishedStep(state);
                    m_report.SetMigratedDomains(domainsMigrated);
                    m_report.SetSuccess(true);
                }
                MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().CreateMigrationInfo().Send(m_report, state);
            }
        }

        /// <summary>
        /// Converts the native quick info into accounts info through the format's transformer. The
        /// lookup matches GetTransformer but without its null check of m_dumpDesc. Transformer
        /// failures become ERR_UNABLE_TRANSFORM_ACCOUNTS.
        /// </summary>
        private string transformNativeQuickInfo()
        {
            IDumpTransformer transformer = MigratorTransformersManager.GetTransformer(m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion);
            if (transformer == null) {
                Logger.Logger.Error(String.Format("Unable to find transformer for dump format ({0}), version ({1})", m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion));
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_FIND_TRANSFORMER", m_dumpDesc.m_FormatID));
            }

            string accountsInfo;
            try {
                FileLog.AddLog("MigrMng75::GetAccounts transform quick info to accounts info");
                accountsInfo = transformer.GetAccountsInfo(m_dumpDesc);
            } catch (Exception e) {
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_TRANSFORM_ACCOUNTS"), e);
            }
            return accountsInfo;
        }

        #endregion

		/// <summary>
		/// Must be the first call. It creates a new cross-system agent, resolves and creates the
		/// config directory for configName, then restores any saved progress, so later calls behave
		/// as a continuation of an earlier session.
		/// </summary>
		public void Load(string workDirectory, string configName)
		{
			if (workDirectory == null) {
				throw new ArgumentNullException("workDirectory");
			}
			if (configName == null) {
				throw new ArgumentNullException("configName");
			}

			FileLog.AddLog(string.Format("MigrMng75::Load begin (workDirectory={0}, configName={1})", workDirectory, configName));
			m_crossSysAgent = new CrossSysAgent();

			m_workingDirectory = workDirectory;
			m_configName = configName;
			// All state files live in this directory, so two managers loaded with the same
			// configName read and overwrite the same files.
			m_configDirectory = MigratorConfigsManager.GetConfigDirectory(configName);
			if (!Directory.Exists(m_configDirectory)) {
				Directory.CreateDirectory(m_configDirectory);
			}

			LoadState();
			FileLog.AddLog("MigrMng75::Load successfully finished");
		}

        public string ConfigName {
			get { return m_configName; }
		}

        public string WorkingDirectory {
			get { return m_workingDirectory; }
		}
      
        public MigratorManagerState State {
			get { return m_state; }
		}

        /// <summary>
        /// Allowed only while the connection bit is clear. A new session key is generated and
        /// deployment is attempted; only on success are the parameters stored, the bit set, a new
        /// report started and everything saved.
        /// </summary>
        public void DeployScout(ConnectionParameters connParams)
        {
            if (connParams == null) {
                throw new ArgumentNullException("connParams");
            }
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized, false);

            FileLog.AddLog(string.Format("MigrMng75::DeployScout begin (hostName={0})", connParams.m_HostName));
            bool result = false;
            try {
                // The key is written into the caller's object before deployment, so it changes
                // even when deployment fails.
                connParams.m_sessionKey = Guid.NewGuid();
                result = m_crossSysAgent.DeployScout(connParams);
            } catch (MigratorException) {
                Logger.Logger.Debug("DeployScout :: Exception", "MigratorException");
                throw;
            } catch (Exception e) {
                Logger.Logger.Debug("DeployScout :: Exception", e.GetType().ToString());
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_CONNECT_CHECK_REMOTE_SERVER", connParams.m_HostName), e);
            }
            if (!result) {
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_CONNECT_CHECK_REMOTE_SERVER", connParams.m_HostName));
            }
            m_connParams = connParams;
            m_state = m_state | MigratorManagerState.ConnectionParametersInitialized;
			// A new report replaces any report restored by LoadState.
			m_report = new PkPmigrationInfo();
			m_report.SetDestinationIp();
			if(m_connParams.m_HostName != null){
				m_report.SetSourceIp(m_connParams.m_HostName);
			}
			m_report.SetMigrationTime();
			m_report.SetFinishedStep(m_state);
            SaveState();
            Logger.Logger.Admin(String.Format("Migration started from host: {0}", m_connParams.m_HostName));

            FileLog.AddLog("MigrMng75::DeployScout successfully finished");
        }

        /// <summary>
        /// When a platform was selected it first tries to remove that platform's agent; that
        /// failure is only logged. It then drops both proxies and removes the scout. m_state is not
        /// changed and nothing is saved here.
        /// </summary>
        public void RemoveScout()
        {
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized);
            FileLog.AddLog(string.Format("MigrMng75::RemoveScout begin (hostName={0})", m_connParams.m_HostName));

            if ((m_state & MigratorManagerState.DumpDescriptionInitialized) == MigratorManagerState.DumpDescriptionInitialized) {
                try{
                    ConnectToScout();
                    if (m_scout != null) {
                        m_scout.RemoveAgent(m_dumpDesc.m_SourcePlatformID);
                        SyncLog();
                    }
                } catch (Exception e) {
                    FileLog.AddLog(String.Format("MigrMng75::RemoveScout unable to remove agent ({0})", e.ToString()));
                }
            }
            m_agent = null;
            m_scout = null;
            try{
                m_crossSysAgent.RemoveScout(m_connParams);
            } finally {
                // The report is sent from finally, so it goes out even when scout removal throws,
                // except in inplace mode.
                if (m_connParams != null && !m_connParams.IsInplace) {
                    // With saveInfo false only the time is updated before sending, tagged with
                    // UnInitialized.
                    sendReport(false, 0, MigratorManagerState.UnInitialized);
                }
            }
            FileLog.AddLog("MigrMng75::RemoveScout successfully finished");
        }

        /// <summary>
        /// Queries the scout on every call, with no caching, and records the returned text as OS
        /// information in the report before saving.
        /// </summary>
        public string GetHostInfo()
        {
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized);
            FileLog.AddLog(string.Format("MigrMng75::GetHostInfo begin (hostName={0})", m_connParams.m_HostName));
            
            ConnectToScout();
            string hostInfo = m_scout.GetHostInfo();
            SyncLog();
            FileLog.AddLog("MigrMng75::GetHostInfo successfully finished");
			if (m_report != null) {
				m_report.SetMigrationTime();
				m_report.SetFinishedStep(m_state);
				m_report.SetOsInfo(hostInfo);
			}
            SaveState();
            return hostInfo;
        }

		/// <summary>
		/// Validates and normalizes the platform identifier and requires a connection with no
		/// platform selected yet. The platform must be known locally, detected remotely and have
		/// its agent deployed. Only then is a dump description built, old local dumps cleared, the
		/// agent connected and the dump initialized.
		/// </summary>
		public void SelectPlatform(string platformID, MigrationParameters migrParams)
        {
			if (platformID == null) {
				throw new ArgumentNullException("platformID");
			}

			if (platformID == "") {
				throw new MigratorException(PMMLocalization.GetString("ERR_INVALID_PLATFORM_NAME"));
			}

			// Identifiers are compared as strings later, for example against the fixed identifiers
			// in the platform checks, so they are brought into one format first.
			platformID = GuidFormatConverter.ToXMLFormat(platformID); // normalize, just in case

			CheckStatus(MigratorManagerState.ConnectionParametersInitialized);
			CheckStatus(MigratorManagerState.DumpDescriptionInitialized, false);
			FileLog.AddLog(string.Format("MigrMng75::SelectPlatform begin (hostName={0}, platformID={1})", m_connParams.m_HostName, platformID));

			IMigratorPlatform MigratorPlatform = null;
			try {
				FileLog.AddLog("MigrMng75::SelectPlatform locate platform description on local host");
				MigratorPlatform = MigratorPlatformsManager.GetPlatformByID(platformID);
			} catch (Exception e) {
				throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_FIND_PLATFORM_LOCALLY", platformID), e);
			}
			if (MigratorPlatform == null) {
				throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_FIND_PLATFORM_LOCALLY", platformID));
			}

			ConnectToScout();
			bool detected = false;
			try {
				FileLog.AddLog("MigrMng75::SelectPlatform check platform existence on remote host");
				detected = m_scout.PlatformDetected(platformID);
			} catch (Exception e) {
				throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_FIND_PLATFORM_REMOTELY", MigratorPlatform.PlatformName), e);
			}
            finally {
                SyncLog();
            }

			if (!detected) {
				throw new MigratorException(PMMLocalization.GetString("ERR_PLATFORM_NOT_DETECTED", MigratorPlatform.PlatformName));
			}

			bool result = false;
			try {
				FileLog.AddLog("MigrMng75::SelectPlatform deploy agent");
				result = m_scout.DeployAgent(platformID);
			} catch (Exception e) {
				throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_DEPLOY_AGENT", MigratorPlatform.PlatformName), e);
			}
            finally {
                SyncLog();
            }
			if (!result) {
				throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_DEPLOY_AGENT", MigratorPlatform.PlatformName));
			}

			// Must be set before ConnectToAgent below, which checks for it. If a later step
			// throws, nothing has been saved yet, so a reload does not see this selection.
			m_state = m_state | MigratorManagerState.DumpDescriptionInitialized;
			m_dumpDesc = new DumpDescription(platformID, migrParams);
			m_dumpDesc.m_ConnectionParameters = m_connParams;
			
			FileLog.AddLog("MigrMng75::SelectPlatform initialize local native and transformed dump directories");

			// set native dump directory
			m_dumpDesc.m_LocalNativeDumpDirectory = Path.Combine(m_configDirectory, "NativeDump");
			// Earlier local dumps are removed so files of a previous selection do not mix with the
			// new one.
			if (Directory.Exists(m_dumpDesc.m_LocalNativeDumpDirectory)) {
				Directory.Delete(m_dumpDesc.m_LocalNativeDumpDirectory, true);
			}

			// set transformed dump directory
			m_dumpDesc.m_LocalTransformedDumpDirectory = Path.Combine(m_configDirectory, "ZalnotorDump");
			if (Directory.Exists(m_dumpDesc.m_LocalTransformedDumpDirectory)) {
				Directory.Delete(m_dumpDesc.m_LocalTransformedDumpDirectory, true);
			}

			ConnectToAgent();
			

			try{
				FileLog.AddLog("MigrMng75::SelectPlatform initialize dump through agent");
				// The agent returns the description that replaces the local one. The local
				// directories and connection parameters set above are part of what it receives.
				m_dumpDesc = m_agent.InitializeDump(m_dumpDesc);
			} catch (Exception e) {
				throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_INITIALIZE_DUMP", MigratorPlatform.PlatformName), e);
			}
            finally {
                SyncLog();
            }
			if (m_report != null) {
				m_report.SetMigrationTime();
				m_report.SetFinishedStep(m_state);
				m_report.SetPlatformInfo(platformID);
			}
            SaveState();
			FileLog.AddLog("MigrMng75::SelectPlatform successfully finished");
        }

        /// <summary>
        /// Returns the cached accounts info when present, including any selected attributes written
        /// by SelectAccounts. Otherwise it fetches quick info once if missing, transforms it,
        /// caches the result and saves.
        /// </summary>
        public string GetAccounts()
        {
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
            FileLog.AddLog(string.Format("MigrMng75::GetAccounts begin (hostName={0}, platformID={1})", m_connParams.m_HostName, m_dumpDesc.m_SourcePlatformID));

            if (m_dumpDesc.m_AccountsInfo != null){
                FileLog.AddLog("MigrMng75::GetAccounts successfully finished (return cashed info)");
                return m_dumpDesc.m_AccountsInfo;
            }
            if (m_dumpDesc.m_NativeQuickInfo == null) {
                FillQuickInfo();
            }
            m_dumpDesc.m_AccountsInfo = transformNativeQuickInfo();
            SaveState();
            FileLog.AddLog("MigrMng75::GetAccounts successfully finished");
            return m_dumpDesc.m_AccountsInfo;
        }

        /// <summary>
        /// Marks accounts and domains selected from name lists. Passing both lists as null clears
        /// the cached accounts info so the next GetAccounts rebuilds the full list. Otherwise every
        /// account and domain node gets a selected attribute of "true" or "false", which overwrites
        /// any earlier selection.
        /// </summary>
        public void SelectAccounts(ArrayList accounts, ArrayList domains)
        {
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
            FileLog.AddLog(string.Format("MigrMng75::SelectAccounts begin (hostName={0}, platformID={1})", m_connParams.m_HostName, m_dumpDesc.m_SourcePlatformID));

            if (accounts == null && domains == null) {
                FileLog.AddLog("MigrMng75::SelectAccounts all accounts selected");
                m_dumpDesc.m_AccountsInfo = null;
                SaveState();
                FileLog.AddLog("MigrMng75::SelectAccounts successfully finished");
                return;
            }

            string accountsInfo = GetAccounts();
            
            // Key limits are checked on the requested lists before marking; the outcome is only
            // logged.
            checkKeyLimit(accountsInfo, accounts, domains);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(accountsInfo);
            
            XmlNodeList accountNodes = doc.SelectNodes("accountslist/account");
            foreach (XmlElement accountNode in accountNodes) {
                bool needToSelectAccount = false;

                // An account is selected when its name is in accounts; the domain loop below can
                // also select it.
                if (accounts == null && domains == null || accounts != null && accounts.Contains(accountNode.GetAttribute("name"))) {
                    needToSelectAccount = true;
                }

                XmlNodeList domainNodes = accountNode.SelectNodes("domain");
                foreach (XmlElement domainNode in domainNodes) {
                    bool needToSelectDomain = false;
                    // Without a domain list, each domain follows its account. With one, only
                    // listed domains are selected, and a listed domain also selects its account.
                    // For example, accounts null and domains ["x"] marks x and its owning account
                    // true and every other node false.
                    if (domains == null) {
                        needToSelectDomain = needToSelectAccount;
                    } else {
                        needToSelectDomain = domains.Contains(domainNode.GetAttribute("name"));
                        if (needToSelectDomain) {
                            needToSelectAccount = true;
                        }
                    }
                    domainNode.SetAttribute("selected", needToSelectDomain ? "true" : "false");
                }
                accountNode.SetAttribute("selected", needToSelectAccount ? "true" : "false");
            }
            m_dumpDesc.m_AccountsInfo = doc.InnerXml;
            
            if (m_report != null) {
				m_report.SetMigrationTime();
				m_report.SetFinishedStep(m_state);
			}
            SaveState();
            FileLog.AddLog("MigrMng75::SelectAccounts successfully finished");
        }

        /// <summary>
        /// Merges a selection document into the accounts info. Every account and domain named in
        /// the input gets selected="true" and, when given, a copied template attribute. Nodes not
        /// named keep whatever attributes they already had.
        /// </summary>
        public void SelectAccounts(string selectedAccounts)
        {
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
            Logger.Logger.Debug(string.Format("MigrMng75::SelectAccounts begin (hostName={0}, platformID={1})", m_connParams.m_HostName, m_dumpDesc.m_SourcePlatformID));

            string accountsInfo = GetAccounts();

            XmlDocument accountsDoc = new XmlDocument();
            accountsDoc.LoadXml(accountsInfo);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(selectedAccounts);

            XmlNodeList accountNodes = doc.SelectNodes("accountslist/account");
            foreach (XmlElement accountNode in accountNodes) {
                XmlNode destAccountNode = accountsDoc.SelectSingleNode(string.Format("accountslist/account[@name = '{0}']", accountNode.Attributes["name"].Value));
                XmlAttribute newAttribute = accountsDoc.CreateAttribute("selected");
                newAttribute.Value = "true";
                // XmlAttributeCollection.Append replaces an existing attribute of the same name,
                // so repeating a selection does not add duplicates.
                destAccountNode.Attributes.Append(newAttribute);
                newAttribute = accountNode.Attributes["template"];
                if (newAttribute != null){
                    string tempAttr = newAttribute.Value;
                    newAttribute = accountsDoc.CreateAttribute("template");
                    newAttribute.Value = tempAttr;
                    destAccountNode.Attributes.Append(newAttribute);
                }
                    
                XmlNodeList domainNodes = accountNode.SelectNodes("domain");
                foreach (XmlElement domainNode in domainNodes) {
                    XmlNode destDomainNode = destAccountNode.SelectSingleNode(string.Format("domain[@name = '{0}']", domainNode.Attributes["name"].Value));
                    newAttribute = accountsDoc.CreateAttribute("selected");
                    newAttribute.Value = "true";
                    destDomainNode.Attributes.Append(newAttribute);
                    newAttribute = domainNode.Attributes["template"];
                    if (newAttribute != null){
                        string tempAttr = newAttribute.Value;
                        newAttribute = accountsDoc.CreateAttribute("template");
                        newAttribute.Value = tempAttr;
                        destDomainNode.Attributes.Append(newAttribute);
                    }
                }
            }
            m_dumpDesc.m_AccountsInfo = accountsDoc.InnerXml;
            Logger.Logger.Debug("AccountsInfo", m_dumpDesc.m_AccountsInfo);
            
            // Key limits are checked over the whole merged document, and this variant has no
            // inplace skip.
            checkKeyLimit(m_dumpDesc.m_AccountsInfo);

            if(m_report != null){
				m_report.SetMigrationTime();
				m_report.SetFinishedStep(m_state);
			}
            SaveState();
            Logger.Logger.Debug("MigrMng75::SelectAccounts successfully finished");
        }

        public ConnectionParameters ConnParameters {
            get { return m_connParams; }
        }

        /// <summary>
        /// Returns the cached IP map when present. Otherwise, if accounts were selected, they are
        /// converted to native format and passed to the agent; null means no selection. The agent's
        /// map is then filtered through the restore manager and saved.
        /// </summary>
        public string  GetIPAddressesMap()
        {
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
            FileLog.AddLog(string.Format("MigrMng75::GetIPAddressesMap begin (hostName={0}, platformID={1})", m_connParams.m_HostName, m_dumpDesc.m_SourcePlatformID));

            if (m_dumpDesc.m_IPAddressesInfo != null) {
                FileLog.AddLog("MigrMng75::GetIPAddressesMap successfully finished (return cashed info)");
                return m_dumpDesc.m_IPAddressesInfo;
            }

            string accountsInfo = null;

            if (m_dumpDesc.m_AccountsInfo != null) {
                IDumpTransformer transformer = MigratorTransformersManager.GetTransformer(m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion);
                if (transformer == null) {
                    Logger.Logger.Error(String.Format("Unable to find transformer for dump format ({0}), version ({1})", m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion));
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_FIND_TRANSFORMER", m_dumpDesc.m_FormatID));
                }
                try{
                    accountsInfo = transformer.AccountsInfoToNativeFormat(m_dumpDesc);
                } catch (Exception e) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_TRANSFORM_SELECTED_ACCOUNTS"), e);
                }
            }

            ConnectToAgent();
            try {
                m_dumpDesc.m_IPAddressesInfo = m_agent.GetIPAddressesXml(accountsInfo);
            } catch (Exception e) {
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_OBTAIN_IP_ADDRESS_LIST"), e);
            }
            finally {
                SyncLog();
            }
            // A null map from the agent is treated as failure, so a null value is never cached as
            // a result.
            if (m_dumpDesc.m_IPAddressesInfo == null) {
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_OBTAIN_IP_ADDRESS_LIST"));
            }

            try {
                FileLog.AddLog("exclude existing domains from mapping");
                MigratorRestoreMng.Load();
                MigratorRestoreMng mng = MigratorRestoreMng.GetSafeMigratorRestoreMng(m_dumpDesc);
                if (mng != null) {
                    FileLog.AddLog(string.Format("Exclude existing domains from ip map on '{0}'", mng.DisplayName));
                    // The map is rewritten in place through ref, so the filtered version is what
                    // gets saved and returned.
                    mng.ExcludeExistingDomainsFromIpmapping(ref m_dumpDesc.m_IPAddressesInfo);
                }
            }
            catch (Exception e) {

                // A failure while filtering does not discard the map. It is ignored in inplace
                // mode and otherwise passed to Msc.HandleException, after which saving continues.
                if (m_connParams != null && m_connParams.IsInplace) {
                    Logger.Logger.IgnoreError(e);
                } else {
                    Msc.HandleException(e, false, true);
                }
            }
            
            SaveState();
            
            FileLog.AddLog("MigrMng75::GetIPAddressesMap successfully finished");
            return m_dumpDesc.m_IPAddressesInfo;
        }

        /// <summary>
        /// Replaces the IP map without any status or format check. Its content is validated later
        /// by CheckIPMapping when Restore runs.
        /// </summary>
        public void SetIPAddressesMap(string ipInfo)
        {
            if(ipInfo == null){
                throw new ArgumentNullException("ipInfo");
            }
            FileLog.AddLog(string.Format("MigrMng75::SetIPAddressesMap begin (hostName={0}, platformID={1})", m_connParams.m_HostName, m_dumpDesc.m_SourcePlatformID));
            m_dumpDesc.m_IPAddressesInfo = ipInfo;
            SaveState();
            FileLog.AddLog("MigrMng75::GetIPAddressesMap successfully finished");
        }

        /// <summary>
        /// Runs the backup pipeline, resuming from the saved bits. If all four dump bits are set it
        /// returns at once. Otherwise the remote dump is prepared if needed, then download,
        /// normalization and transformation each run only if their bit is clear. For example, with
        /// RemoteDumpPrepared and DumpDownloaded set, only normalization and transformation run.
        /// </summary>
        public void Backup(bool deleteDump, bool skipDownloadDump)
        {
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
            FileLog.AddLog(string.Format("MigrMng75::Backup begin (hostName={0}, platformID={1})", m_connParams.m_HostName, m_dumpDesc.m_SourcePlatformID));

            MigratorManagerState dumpPrepared = MigratorManagerState.RemoteDumpPrepared | MigratorManagerState.DumpDownloaded | MigratorManagerState.DumpNormalized | MigratorManagerState.DumpTransformed;
            if ((m_state & dumpPrepared) == dumpPrepared) {
                FileLog.AddLog("MigrMng75::Backup successfully finished (backup already prepared)");
                return;
            }

            if (m_dumpDesc.m_AccountsInfo != null) {
                Logger.Logger.Admin("Start selective migration");
            } else {
                Logger.Logger.Admin("Start full migration");
            }            

            if ((m_state & MigratorManagerState.RemoteDumpPrepared) != MigratorManagerState.RemoteDumpPrepared) {
                string accounts = null;
	            if (m_dumpDesc.m_AccountsInfo != null) {
		            // Selected accounts are passed to the agent in native format; null asks for a
		            // dump without an account selection.
		            accounts = GetTransformer().AccountsInfoToNativeFormat(m_dumpDesc);
	            }
                ConnectToAgent();
                try{
                    try {
                        Logger.Logger.Debug("Begin prepare Dump");
                        m_dumpDesc = m_agent.PrepareDump(m_dumpDesc, accounts);
                        Logger.Logger.Debug("Dump prepared");
                    } catch (MigratorException) {
                        throw;
                    } catch (Exception e) {
                        throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_PREPARE_DUMP"), e);
                    }
                } finally {
                    SyncLog();
                }
                // A prepared dump must name its remote directory. Otherwise the step fails and
                // RemoteDumpPrepared stays clear.
                if (m_dumpDesc.m_RemoteNativeDumpDirectory == null) {
                    throw new MigratorException(PMMLocalization.GetString("ERR_DUMP_NOT_PROPERLY_PREPARED"));
                }
                m_state |= MigratorManagerState.RemoteDumpPrepared;
                if (m_report != null) {
                    m_report.SetMigrationTime();
                    m_report.SetFinishedStep(m_state);
                }
                SaveState();
            }

            // When this is false, the local steps are left to DownloadDump and TransfomDump.
            if (ConnParameters.m_useWNet && !skipDownloadDump) {
                downloadDump(deleteDump);
                IDumpNormalizer normalizer = MigratorDumpNormalizersManager.GetNormalizer(m_dumpDesc.m_SourcePlatformID, m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion);
                normalizeDump(normalizer);
                transfomDump(GetTransformer());
            }
            FileLog.AddLog("MigrMng75::Backup successfully finished");
        }

        /// <summary>
        /// Downloads and normalizes without its own status check; transformation is a separate call
        /// to TransfomDump.
        /// </summary>
        public void DownloadDump(bool deleteDump)
        {
            downloadDump(deleteDump);
            IDumpNormalizer normalizer = MigratorDumpNormalizersManager.GetNormalizer(m_dumpDesc.m_SourcePlatformID, m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion);
            normalizeDump(normalizer);
        }

        public void TransfomDump()
        {
            transfomDump(GetTransformer());
        }

        /// <summary>
        /// Requires only DumpTransformed and validates the IP map first. A non-empty clientLogin is
        /// stored on the dump; null or empty keeps the stored value. After a successful restore,
        /// DumpRestored is set, the report is sent and the state saved. On failure nothing is
        /// saved.
        /// </summary>
        public void Restore(string clientLogin)
        {
            CheckStatus(MigratorManagerState.DumpTransformed);
            FileLog.AddLog(string.Format("MigrMng75::Restore begin (hostName={0}, platformID={1}, clientLogin = {2})", m_connParams.m_HostName, m_dumpDesc.m_SourcePlatformID, clientLogin == null ? "null" : clientLogin));
            CheckIPMapping();
            try{

                if (clientLogin != null && clientLogin != String.Empty) {
                    m_dumpDesc.m_ClientAccountToRestore = clientLogin;
                } 	            
                MigratorRestoreMng.Load();
                RestoreResults restoreRes = MigratorRestoreMng.ExecuteRestoreDump(m_dumpDesc);
                m_state |= MigratorManagerState.DumpRestored;
                sendReport(true, restoreRes.DomainsMigrated(0), m_state);
                SaveState();
            } catch (MigratorException) {
                throw;
            } catch (Exception e) {
                throw new MigratorException(PMMLocalization.GetString("ERR_UNABLE_DEPLOY_SELECTED_OBJECTS"), e);
            }
            FileLog.AddLog("MigrMng75::Restore successfully finished");
        }

        public void Restore()
        {
            Restore(null);
        }

         /// <summary>
         /// Returns null until a dump description exists.
         /// </summary>
         public string BackupHistoryFileName {
            get{
                if(m_dumpDesc != null)
			        return m_dumpDesc.m_BackupHistoryFileName;
                else
                    return null;
            }
		}

        public string RestoreHistoryFileName {
            get{
                if (m_dumpDesc != null)
                    return m_dumpDesc.m_RestoreHistoryFileName;
                else
                    return null;
            }
		}
        #region IMailMigratorCoreManger Members

        
        /// <summary>
        /// Selects a client to restore
        /// </summary>
        /// <param name="ClientAccount">client login. Empty or null - skip.</param>
        public void SelectClient(string ClientAccount)
        {
            // Empty is stored as null, so later checks of the client account treat empty and null
            // alike. There is no status check, so a dump description must already exist.
            if (ClientAccount == String.Empty)
            {
                ClientAccount = null;
            }
            m_dumpDesc.m_ClientAccountToRestore = ClientAccount;
            SaveState();
        }

        /// <summary>
        /// Clearing the cached accounts info makes the next GetAccounts rebuild it from the quick
        /// info, which is kept.
        /// </summary>
        public void SetMigrationParameter(string parameterName, object value)
        {
            if (parameterName == null || parameterName == String.Empty)
            {
                throw new System.ArgumentException("parameterName");
            }
            m_dumpDesc.m_MigrationParameters.SetParameter(parameterName, value);

            m_dumpDesc.m_AccountsInfo = null; //reset current accounts state

            SaveState();
        }
        
        /// <summary>
        /// CheckStatus throws when bits are missing, whatever RaiseError is. Only one fixed
        /// platform identifier is accepted, by exact string match. On a match the mail parameters
        /// are loaded into m_MailMigratorParameters, which the mail methods read afterwards.
        /// </summary>
        private bool CheckMailMigratorPlatform(bool RaiseError)
        {
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
            if (m_dumpDesc == null || m_dumpDesc.m_SourcePlatformID != "{10FB3A3D-BBCC-4270-9B67-28024D279180}")
            {
                if (RaiseError)
                    throw new System.Exception("Invalid platform identifier. Wait for mail migrator");
                else
                    return false;
            }
            m_MailMigratorParameters = MailMigratorParameters.GetMailMigratorParameters(m_dumpDesc);
            return true;
        }


        /// <summary>
        /// Resolves domain info from several sources in turn: the cached value unless getFrom is
        /// given, accounts from the platform config, the remote quick info (getFrom null or
        /// "remote"), then the restore engine (getFrom null or "zalnotor"). Each later source is
        /// tried only while the result is still empty. The result is combined with the stored
        /// client account.
        /// </summary>
        public string MailGetDomains(string getFrom)
        {
            Logger.Logger.Debug("IMailMigratorCoreManger::MailGetDomains");
            CheckMailMigratorPlatform(true);

            MailMsgMigrMng.MailMigratorConfig.DoNotLoadProviders = true;
            if (getFrom != null)
            {
                //if get it from specified place - force update
                m_MailMigratorParameters.DomainInfo = null;
            }

            // This cached return happens before the try block, so the finally below does not run
            // and nothing is saved.
            if (m_MailMigratorParameters.DomainInfo != null)
            {
                return m_MailMigratorParameters.DomainInfo;
            }

            //get config from platform
            string Cfg = ForeignMigratorEngineCore.Configuration.PlatformsConfig.GetConfig("{10FB3A3D-BBCC-4270-9B67-28024D279180}");
            MailMsgMigrMng.MailLogger.Info("MailGetDomains.SetPlatformConfig", Cfg);
            if (Cfg != null)
            {
                MailMigratorConfig.ReadConfig(Cfg);
            }
            try
            {
                // Accounts and load type are reset before the lookup so values from an earlier
                // call do not leak into this one.
                m_MailMigratorParameters.MailAccounts = null;
                m_MailMigratorParameters.MailMigratorAccountLoadType = MailMigratorAccountLoadType.Unknown;
                if (MailMigratorConfig.Accounts != null)
                {
                    MailMigratorMng mngaccounts = new MailMigratorMng();
                    mngaccounts.SetMailAccounts(MailMigratorConfig.Accounts);
                    m_MailMigratorParameters.MailAccounts = mngaccounts.GetMailAccounts();
                    m_MailMigratorParameters.DomainInfo = mngaccounts.GetDomainsInfoAsXml();
                }

                if (m_MailMigratorParameters.DomainInfo == null || m_MailMigratorParameters.DomainInfo == String.Empty)
                {
                    Logger.Logger.Debug("IMailMigratorCoreManger::MailGetDomains GetQuickInfoXml");
                    m_MailMigratorParameters.MailMigratorAccountLoadType = MailMigratorAccountLoadType.NativeDumpAccount;
                    if (getFrom == null || getFrom == "remote")
                    {
                        FillQuickInfo();
                        // In local mode the quick info holds mail accounts and is converted to
                        // domain info; otherwise the quick info is already domain info.
                        if (MigratorPlatformsManager.LocalMode)
                        {
                            m_MailMigratorParameters.MailAccounts = m_dumpDesc.m_NativeQuickInfo;
                            if (m_MailMigratorParameters.MailAccounts != null &&
                                m_MailMigratorParameters.MailAccounts != String.Empty)
                            {
                                MailMigratorMng mngaccounts = new MailMigratorMng();
                                mngaccounts.SetMailAccounts(m_MailMigratorParameters.MailAccounts);
                                m_MailMigratorParameters.DomainInfo = mngaccounts.GetDomainsInfoAsXml();
                            }
                        }
                        else
                        {
                            m_MailMigratorParameters.DomainInfo = m_dumpDesc.m_NativeQuickInfo;
                        }
                    }
                }

                if (m_MailMigratorParameters.DomainInfo == null || m_MailMigratorParameters.DomainInfo == String.Empty)
                {
                    if (getFrom == null || getFrom == "zalnotor")
                    {
                        Logger.Logger.Debug("IMailMigratorCoreManger::MailGetDomains from Zalnotor");
                        m_MailMigratorParameters.MailMigratorAccountLoadType = MailMigratorAccountLoadType.ZalnotorAccount;
                        m_MailMigratorParameters.MailAccounts = getMailAccountFromZalnotor();
                        if (m_MailMigratorParameters.MailAccounts != null &&
                            m_MailMigratorParameters.MailAccounts != String.Empty)
                        {
                            MailMigratorMng mngaccounts = new MailMigratorMng();
                            mngaccounts.SetMailAccounts(m_MailMigratorParameters.MailAccounts);
                            m_MailMigratorParameters.DomainInfo = mngaccounts.GetDomainsInfoAsXml();
                        }
                    }
                }


                if (m_MailMigratorParameters.DomainInfo != null && m_MailMigratorParameters.DomainInfo != String.Empty)
                {
                    m_MailMigratorParameters.DomainInfo = MailMigratorMng.AddClientToDomainsInfo(m_MailMigratorParameters.DomainInfo, m_dumpDesc.m_ClientAccountToRestore);
                    return m_MailMigratorParameters.DomainInfo;
                }
                // Even with no domains found, the client account is still added to an empty
                // result.
                return MailMigratorMng.AddClientToDomainsInfo(null, m_dumpDesc.m_ClientAccountToRestore);
            }
            finally
            {
                Logger.Logger.Warning("m_MailMigratorParameters.DomainInfo", m_MailMigratorParameters.DomainInfo);
                if (m_MailMigratorParameters.DomainInfo != null)
                {
                    // Runs also when an exception propagates. Any non-null domain info becomes the
                    // new quick info, the IP map is cleared, and accounts info is recomputed, so
                    // later steps work from the mail domains.
                    m_dumpDesc.m_NativeQuickInfo = m_MailMigratorParameters.DomainInfo;
                    m_dumpDesc.m_IPAddressesInfo = null;
                    m_dumpDesc.m_AccountsInfo = transformNativeQuickInfo();
                }
                SaveState();
            }
        }

        /// <summary>
        /// Returns null when no client account is set, when no restore manager is found, or when
        /// the lookup fails, after Msc.HandleException has handled the failure.
        /// </summary>
        private string getMailAccountFromZalnotor()
        {
            CheckMailMigratorPlatform(true);

            if (m_dumpDesc.m_ClientAccountToRestore == null || m_dumpDesc.m_ClientAccountToRestore == String.Empty)
            {
                Logger.Logger.Warning("Client account is not given! Run --selectclient first!");
                return null; //nothing to restore
            }
			try {
				FileLog.AddLog("GetMailAccountFromZalnotor");
				MigratorRestoreMng.Load();
				MigratorRestoreMng mng = MigratorRestoreMng.GetSafeMigratorRestoreMng(m_dumpDesc);
				if (mng != null)
				{
					return mng.GetMailNamesFromEngine(m_dumpDesc);
				}
			}
			catch (Exception e) {
				Msc.HandleException(e, false, true);
			}
			return null;
        }

        /// <summary>
        /// The domain selection is stored as given, without parsing.
        /// </summary>
        public void MailSelectDomains(string Domains)
        {
            CheckMailMigratorPlatform(true);
            //Domains - XML string
            // Format:
            //<domaininfo>
            //  <domain name="xxx" local="domainname" />
            //</domaininfo>

            m_MailMigratorParameters.SelectedDomains = Domains;
            Logger.Logger.Debug("IMailMigratorCoreManger::MailSelectDomains " + Domains);

            SaveState();
        }

        public void MailStopMigrate()
        {
            Logger.Logger.Debug("IMailMigratorCoreManger::MailStopMigrate");
            CheckMailMigratorPlatform(true);
            MailMigratorMng.StopProcess();
        }

        /// <summary>
        /// True only for a platform that is none of the database, mail or DNS ones. Each check runs
        /// CheckStatus and so can throw when the bits are missing.
        /// </summary>
        private bool canAutoMigrateMail()
        {
			return !checkDatabaseMigratorPlatform(false) && !CheckMailMigratorPlatform(false) && !checkDNSMigratorPlatform(false);
        }

        /// <summary>
        /// Returns the result of saving mail account info as a backup command only when domain info
        /// was found. Every other path, including any exception, logs and returns false.
        /// </summary>
        public bool PrepareDataForMailMigration()
        {            
            Logger.Logger.Debug("PrepareDataForMailMigration started");
            try{
                if (m_dumpDesc != null && canAutoMigrateMail()) {
                    string structureFile = Path.Combine(m_dumpDesc.m_LocalTransformedDumpDirectory, "objects/");
                    string structureTgzFile = Path.Combine(structureFile, "structure.tgz");
                    string truncateStructFilePath = Path.Combine(structureFile, "structure.xml");
                    string truncateStructFileList = null;
                    if (File.Exists(structureTgzFile)) {
                        //mail migration can use compressed GZip dump information, but processes only Directory Zalnotor structure. Need  to unpack archive
                        TgzArchive transArch = new TgzArchive();
                        transArch.ExtractTgzArchiveContents(structureTgzFile, structureFile);
                        // The extracted path is remembered so finally deletes it. A structure.xml
                        // that already existed without an archive is kept.
                        truncateStructFileList = truncateStructFilePath;
                    }

                    if (File.Exists(truncateStructFilePath)) {
                        try {
                            Logger.Logger.Debug("Structure File", truncateStructFilePath);
			                MailMigratorMng mng = new MailMigratorMng();
                            mng.AddMailAccountInfoFromZalnotorDump(truncateStructFilePath);

			                string accs = mng.GetMailAccounts();
			                Logger.Logger.Debug("Accounts info", accs);

			                string domainsinfo = mng.GetDomainsInfo();
			                Logger.Logger.Debug("DomainInfo info", domainsinfo);

                            if (domainsinfo != null) {
                                return mng.SaveCurrentMailAccountInfoAsBackupCommand();
                            }
                        } finally {
                            if (truncateStructFileList != null) {
                                try {
                                    File.Delete(truncateStructFileList);    // delete decompressed file if we worked with archived struct
                                } catch (Exception e) {
					                Logger.Logger.IgnoreError(e);
				                }
                            }
                        }
                    } else {
                        Logger.Logger.Debug(String.Format("Cannot find transformed structure file '{0}'.", truncateStructFilePath));
                    }
                } else {
                    Logger.Logger.Debug("PrepareDataForMailMigration: Unsupported Platform");
                }
            }
            catch (Exception e)
            {    
			    Msc.HandleException(e, false, true);
            }

            FileLog.AddLog("PrepareDataForMailMigration finished");
            return false;            
        }

        #endregion

		#region IInplaceMigratorCoreManager Members

		/// <summary>
		/// The scout connection is reused. A scout that does not implement the inplace interface
		/// causes ApplicationException rather than MigratorException.
		/// </summary>
		private IInplaceMigrationScout ConnectToInplaceMigrationScout()
		{
			ConnectToScout();

			IInplaceMigrationScout inplaceMigrationScout = m_scout as IInplaceMigrationScout;
			if(inplaceMigrationScout == null)
			{
				throw new System.ApplicationException("Scout does not support inplace migration");
			}
			return inplaceMigrationScout;
		}

		/// <summary>
		/// Runs once per saved state, guarded by InplaceMigrationPrepared. A non-null description
		/// returned by the scout replaces the local one. The flag is set and saved only on success.
		/// Failures go through Msc.HandleException and are then rethrown wrapped.
		/// </summary>
		public void PrepareInplaceMigration()
		{
			CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
			FileLog.AddLog("PrepareInplaceMigration started");

			if ((m_state & MigratorManagerState.InplaceMigrationPrepared) != 0){
				FileLog.AddLog("PrepareInplaceMigration was already done.");
				return;
			}

			IInplaceMigrationScout s = ConnectToInplaceMigrationScout();

			try{
				DumpDescription dumpDesc = s.PreparePlatformForInplaceMigration(m_dumpDesc.m_SourcePlatformID, m_dumpDesc);
				if(dumpDesc != null){
					m_dumpDesc = dumpDesc;
				}
				m_state |= MigratorManagerState.InplaceMigrationPrepared;
				SaveState();
			}catch(Exception e){
				Msc.HandleException(e, false, true);
				throw new MigratorException(PMMLocalization.GetString("ERR_CANNOT_PREPARE_PLATFORMMIGRATION"), e);
			}finally{
				SyncLog();
			}
			FileLog.AddLog("PrepareInplaceMigration finished");
		}

		/// <summary>
		/// Same pattern as PrepareInplaceMigration, guarded by InplaceMigrationUnInstalled.
		/// </summary>
		public void UnInstallPlatform()
		{
			CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
			FileLog.AddLog("UnInstallPlatform started");

			if((m_state & MigratorManagerState.InplaceMigrationUnInstalled) != 0){
				FileLog.AddLog("UnInstallPlatform was already done.");
				return;
			}

			IInplaceMigrationScout s = ConnectToInplaceMigrationScout();

			try{
				s.UnInstallPlatform(m_dumpDesc.m_SourcePlatformID);
				m_state |= MigratorManagerState.InplaceMigrationUnInstalled;
				SaveState();
			}catch(Exception e){
				Msc.HandleException(e, false, true);
				throw new MigratorException(PMMLocalization.GetString("ERR_CANNOT_UNISTALLPLATFORM"), e);
			}finally{
				SyncLog();
			}
			FileLog.AddLog("UnInstallPlatform finished");
		}

		/// <summary>
		/// Same pattern, guarded by InplaceBackupFinished. The scout may return an updated
		/// description.
		/// </summary>
		public void AfterSuccessfulBackup()
		{
			CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
			FileLog.AddLog("AfterSuccessfulBackup started");

			if ((m_state & MigratorManagerState.InplaceBackupFinished) != 0) {
				FileLog.AddLog("AfterSuccessfulBackup was already done.");
				return;
			}

			IInplaceMigrationScout s = ConnectToInplaceMigrationScout();

			try {
				DumpDescription dumpDesc = s.AfterSuccessfulBackup(m_dumpDesc.m_SourcePlatformID, m_dumpDesc);
				if (dumpDesc != null) {
					m_dumpDesc = dumpDesc;
				}
				m_state |= MigratorManagerState.InplaceBackupFinished;
				SaveState();
			}
			catch (Exception e) {
				Msc.HandleException(e, false, true);
				throw new MigratorException(PMMLocalization.GetString("ERR_CANNOT_PREPARE_PLATFORMMIGRATION"), e);
			}finally{
				SyncLog();
			}
			FileLog.AddLog("AfterSuccessfulBackup finished");
		}

		/// <summary>
		/// Has no guard flag, so it runs on every call. It saves only when the scout returns a new
		/// description. Failures in the second phase, on the restore manager, are passed to
		/// Msc.HandleException and not rethrown here.
		/// </summary>
		public void BeforeRestoreToZalnotor()
		{
			CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
			FileLog.AddLog("BeforeRestoreToZalnotor started");

			IInplaceMigrationScout s = ConnectToInplaceMigrationScout();

			try {
				DumpDescription dumpDesc = s.BeforeRestoreToZalnotor(m_dumpDesc.m_SourcePlatformID, m_dumpDesc);
				if (dumpDesc != null) {
					m_dumpDesc = dumpDesc;
					SaveState();
				}
			}
			catch (Exception e) {
				Msc.HandleException(e, false, true);
				throw new MigratorException(PMMLocalization.GetString("ERR_CANNOT_PREPARE_PLATFORMMIGRATION"), e);
			}finally{
				SyncLog();
			}

			try {
				MigratorRestoreMng.Load();
				MigratorRestoreMng restoreMng = MigratorRestoreMng.GetMigratorRestoreMng(m_dumpDesc);
				FileLog.AddLog(string.Format("Run BeforeRestoreToZalnotor on '{0}'", restoreMng.DisplayName));
				restoreMng.BeforeInplaceRestoreToZalnotor(m_dumpDesc);
			}
			catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			FileLog.AddLog("BeforeRestoreToZalnotor finished");
		}

		/// <summary>
		/// Returns the same ToString form that SaveState writes into state.data.
		/// </summary>
		public string GetMigrationState()
		{
			return m_state.ToString();
		}

		/// <summary>
		/// Failures are handled by Msc.HandleException and not wrapped by this method.
		/// </summary>
		public void ConfigurePlatformInZalnotor()
		{
			CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
			FileLog.AddLog("ConfigurePlatformInZalnotor started");

			try {
				MigratorRestoreMng.Load();
				MigratorRestoreMng restoreMng = MigratorRestoreMng.GetMigratorRestoreMng(m_dumpDesc);
				FileLog.AddLog(string.Format("Run ConfigurePlatformInZalnotor on '{0}'", restoreMng.DisplayName));
				restoreMng.ConfigurePlatformsToZalnotor(m_dumpDesc);
			}
			catch (Exception e) {
				Msc.HandleException(e, true, true);
			}
			FileLog.AddLog("ConfigurePlatformInZalnotor finished");
		}

		#endregion
		#region IDatabaseMigratorCoreManger Members


		/// <summary>
		/// Same contract as the mail check, but for a different fixed identifier. On success it
		/// loads the database parameters that the database methods use.
		/// </summary>
		private bool checkDatabaseMigratorPlatform(bool RaiseError)
		{
			CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
			if (m_dumpDesc == null || m_dumpDesc.m_SourcePlatformID != "{945DB96E-1E5D-4495-B717-23225A31483F}")
			{
				if (RaiseError)
					throw new System.Exception("Invalid platform identifier. Wait for database migrator");
				else
					return false;
			}
            m_databaseMigratorParameters = DatabaseMigratorParameters.GetDatabaseMigratorParameters(m_dumpDesc);
            
			return true;
		}

		/// <summary>
		/// For DbType "mssql" or "mysql", compared case-insensitively, looks up a registered server
		/// by the address and port in RestoreDbAddress. That server's host, credentials and port
		/// replace the restore settings; for example Host "h" with port 1433 gives "h:1433". Other
		/// types leave the settings unchanged, and a missing server throws.
		/// </summary>
		private void loadZalnotorDatabaseConnection()
		{
			checkDatabaseMigratorPlatform(true);

			// owerride connection paraneters
			ZalnotorDBServerInfo server = null;
			if (m_databaseMigratorParameters.DbType != null && m_databaseMigratorParameters.DbType.ToLower() == "mssql"){
				server = ZalnotorDBServerInfo.FindZalnotorDBServerInfo(ZalnotorDBServerType.MSSQL, DatabaseMigratorParameters.ExtractAddress(m_databaseMigratorParameters.RestoreDbAddress), DatabaseMigratorParameters.ExtractPort(m_databaseMigratorParameters.RestoreDbAddress));
			}else if (m_databaseMigratorParameters.DbType != null && m_databaseMigratorParameters.DbType.ToLower() == "mysql"){
				server = ZalnotorDBServerInfo.FindZalnotorDBServerInfo(ZalnotorDBServerType.MySQL, DatabaseMigratorParameters.ExtractAddress(m_databaseMigratorParameters.RestoreDbAddress), DatabaseMigratorParameters.ExtractPort(m_databaseMigratorParameters.RestoreDbAddress));
			}else{
				return; // no owerride
			}

			if(server == null)
				throw new MigratorException(string.Format("Cannot find database server for restore in Zalnotor!(Stored server {0} '{1}')", m_databaseMigratorParameters.DbType, m_databaseMigratorParameters.RestoreDbAddress));

			m_databaseMigratorParameters.RestoreDbAddress = server.Host;
			if(server.HasPort)
				m_databaseMigratorParameters.RestoreDbAddress += ":" + server.Port;

			m_databaseMigratorParameters.RestoreDbLogin = server.User;
			m_databaseMigratorParameters.RestoreDbPassword = server.Password;
		}

		/// <summary>
		/// Check database connection.
		/// </summary>
		/// <param name="Output">returns error message with additional information required</param>
		/// <param name="DbType">Database type</param>
		/// <param name="BackupDbAddress">backup database connection</param>
		/// <param name="BackupDblogin">backup database login</param>
		/// <param name="BackupDbpassword">backup database password</param>
		/// <param name="backuplogin">backup login</param>
		/// <param name="backuploginpwd">backup login password</param>
		/// <param name="checkRestoreConnection">should check restore connection</param>
		/// <param name="RestoreDbAddress">restore database connection</param>
		/// <param name="RestoreDbLogin">restore database login</param>
		/// <param name="RestoreDbPassword">restore database password</param>
		/// <param name="restorelogin">restore login</param>
		/// <param name="restoreloginpwd">restore login password</param>
		/// <returns>Bit based value. Additional info required remote: 1, additional info required locally: 2</returns>
		public int ConnectToDatabase(out string Output, string DbType, string BackupDbAddress, string BackupDblogin, string BackupDbpassword, string backuplogin, string backuploginpwd, bool checkRestoreConnection, string RestoreDbAddress, string RestoreDbLogin, string RestoreDbPassword, string restorelogin, string restoreloginpwd)
		{
			if (DbType == null)
			{
				throw new System.ArgumentNullException("DbType");
			}
			if (DbType == String.Empty)
			{
				throw new System.ArgumentException("DbType");
			}
			// All given values are stored, then checked. The return value collects which sides
			// need more information, so 3 means both; Output gets each side's message appended.
			Output = String.Empty;

			Logger.Logger.Debug("IDatabaseMigratorCoreManger::ConectToDatabase");
			checkDatabaseMigratorPlatform(true);
			
			m_databaseMigratorParameters.DbType = DbType;
			m_databaseMigratorParameters.BackupDbAddress		= BackupDbAddress;
			m_databaseMigratorParameters.BackupDbLogin			= BackupDblogin;
			m_databaseMigratorParameters.BackupDbPassword		= BackupDbpassword;
			m_databaseMigratorParameters.BackupSysAdminLogin	= backuplogin;
			m_databaseMigratorParameters.BackupSysAdminPassword = backuploginpwd;
			m_databaseMigratorParameters.RestoreDbAddress		= RestoreDbAddress;
			m_databaseMigratorParameters.RestoreDbLogin			= RestoreDbLogin;
			m_databaseMigratorParameters.RestoreDbPassword		= RestoreDbPassword;
			m_databaseMigratorParameters.RestoreSysAdminLogin	= restorelogin;
			m_databaseMigratorParameters.RestoreSysAdminPassword= restoreloginpwd;

			int errorCode = 0;
            DbMigrMng.DbMigrMng mng = new DbMigrMng.DbMigrMng();
			if (checkRestoreConnection)
			{
				Logger.Logger.Debug("Check restore connection!");
				try
				{
					// The restore values just stored can be overwritten here with the registered
					// server's settings for mssql or mysql.
					loadZalnotorDatabaseConnection();
					m_databaseMigratorParameters.PrepareForRestore(m_dumpDesc);
					mng.CheckRestoreConnection(m_databaseMigratorParameters);
				}
				catch (DbProviderDatabaseAdditionalInfoRequiredException e)
				{					
					Logger.Logger.IgnoreError(e);
					Logger.Logger.Debug("Restore requies addional info.");
					Output += e.Message;
					errorCode |= 2;
				}
			}
			else
			{
				Logger.Logger.Debug("Check restore connection skipped by user!");
			}

			// Check backup DB connection
			m_databaseMigratorParameters.PrepareForBackup(m_dumpDesc);
			// Backup connectivity is tested by asking the agent for quick info while this flag is
			// set in the parameters.
			m_databaseMigratorParameters.CheckDatabaseConnection = true;//CHECK DB CONNECTION!

			ConnectToAgent();
			try
			{
				// The quick info result is discarded; only the additional-info exception matters
				// here.
				m_agent.GetQuickInfoXml();
				//  1 - CONN_INFO_REQIRED_FROM_REMOTE - remote database info
			}
			catch (DbProviderDatabaseAdditionalInfoRequiredException e)
			{
				Logger.Logger.IgnoreError(e);
				Logger.Logger.Debug("Remote requies addional info.");
				Output += e.Message;
				errorCode |= 1;
			}
			finally
			{
				SyncLog();
			}
			m_databaseMigratorParameters.CheckDatabaseConnection = false;
			
			SaveState();
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::ConectToDatabase success");
			return errorCode;
		}

		/// <summary>
		/// Asks the agent for quick info, which for this platform is a semicolon-separated list of
		/// databases, and stores it. The list is then split and returned as XML; for example "a;b"
		/// becomes two names.
		/// </summary>
		public string GetDatabases()
		{
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::GetDatabases");
			checkDatabaseMigratorPlatform(true);

			string XmlResult = String.Empty;
			ConnectToAgent();
			try
			{
				m_databaseMigratorParameters.Databases = m_agent.GetQuickInfoXml();
				FileLog.AddLog("GetDatabases=" + m_databaseMigratorParameters.Databases);
			}
			finally
			{
                SyncLog();
			}

			SaveState();
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::GetDatabases exit", XmlResult);
            return DbMigrMng.DbMigrMng.DatabasesToXml(m_databaseMigratorParameters.Databases.Split(';'));
		}

	
		/// <summary>
		/// Loads the current parameters into a manager, then applies the map file to them, and
		/// saves.
		/// </summary>
		public void SetDbMap(string mapfile)
		{
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::SetDbMap", mapfile);
			checkDatabaseMigratorPlatform(true);

            DbMigrMng.DbMigrMng mng = new DbMigrMng.DbMigrMng();
			mng.LoadParemeters(m_databaseMigratorParameters);
			DbMigrMng.DbMigrMng.LoadDbMap(mapfile, m_databaseMigratorParameters);
			SaveState();
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::GetDatabases exit");
		}

		/// <summary>
		/// With databases null, every configured database name is joined with ';'. For names
		/// ["a","b"], the first pass leaves "a" and the second gives "a;b"; an empty configured
		/// list leaves null. The remote dump is prepared once, guarded by RemoteDumpPrepared, and
		/// the local steps follow the same rules as Backup.
		/// </summary>
		public void BackupDatabases(string databases, bool deleteDump, bool skipDownloadDump)
		{
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::BackupDatabases");
			checkDatabaseMigratorPlatform(true);

			if (databases != null)
			{
				Logger.Logger.Debug(String.Format("Backup for database '{0}'", databases));
			}
			else
			{
				string[] dbs = m_databaseMigratorParameters.GetDatabases();
				for (int i = 0; i < dbs.Length; i++)
				{
					if (databases != null)
						databases += ';';
					databases += dbs[i];
				}
				Logger.Logger.Debug(String.Format("Backup for databases '{0}'", databases));
			}

			if ((m_state & MigratorManagerState.RemoteDumpPrepared) != MigratorManagerState.RemoteDumpPrepared){
				ConnectToAgent();
				try
				{
					// Unlike Backup, this path does not check the remote dump directory and does
					// not wrap failures.
					m_dumpDesc = m_agent.PrepareDump(m_dumpDesc, databases);
				}
				finally
				{
					SyncLog();
				}

				m_state |= MigratorManagerState.RemoteDumpPrepared;
				if (m_report != null)
				{
					m_report.SetMigrationTime();
					m_report.SetFinishedStep(m_state);
				}
				SaveState();
			}
			else
			{
				FileLog.AddLog("Database backup already done");
			}

			if (ConnParameters.m_useWNet && !skipDownloadDump)
			{
				downloadDump(deleteDump);
				IDumpNormalizer normalizer = MigratorDumpNormalizersManager.GetNormalizer(m_dumpDesc.m_SourcePlatformID, m_dumpDesc.m_FormatID, m_dumpDesc.m_FormatVersion);
				normalizeDump(normalizer);
				transfomDump(GetTransformer());
			}
			FileLog.AddLog("Database backup finished");
		}

		/// <summary>
		/// Requires the remote dump prepared and downloaded, and points the restore history file
		/// into the local native dump directory. Each non-null argument overrides the stored
		/// restore setting. Restore then also requires DumpTransformed.
		/// </summary>
		public void RestoreDatabases(string database, string RestoreDbAddress, string RestoreDbLogin, string RestoreDbPassword, string restorelogin, string restoreloginpwd)
		{
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::RestoreDatabases");

			if (database != null)
			{
				Logger.Logger.Debug(String.Format("Restore for database '{0}'", database));
			}

			checkDatabaseMigratorPlatform(true);
			CheckStatus(MigratorManagerState.RemoteDumpPrepared | MigratorManagerState.DumpDownloaded);
			m_dumpDesc.m_RestoreHistoryFileName = Path.Combine(m_dumpDesc.m_LocalNativeDumpDirectory, "RestoringHistory.xml");//init

			if (RestoreDbAddress != null)
			{
				m_databaseMigratorParameters.RestoreDbAddress = RestoreDbAddress;
			}

			if (RestoreDbLogin != null)
			{
				m_databaseMigratorParameters.RestoreDbLogin = RestoreDbLogin;
			}

			if (RestoreDbPassword != null)
			{
				m_databaseMigratorParameters.RestoreDbPassword = RestoreDbPassword;
			}

			if (restorelogin != null)
			{
				m_databaseMigratorParameters.RestoreSysAdminLogin = restorelogin;
			}

			if (restoreloginpwd != null)
			{
				m_databaseMigratorParameters.RestoreSysAdminPassword = restoreloginpwd;
			}

			m_databaseMigratorParameters.SelectedDatabasesForRestore = database;
			Restore(null);
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::RestoreDatabases EXIT");
		}

		/// <summary>
		/// Runs a backup with download, then a restore that keeps the stored restore connection
		/// values because every override is null.
		/// </summary>
		public void MigrateDatabases(string database, bool deleteDump)
		{
			BackupDatabases(database, deleteDump, false);
			RestoreDatabases(database, null, null, null, null, null);
		}

		#endregion

		#region IDNSMigratorCoreManger Members

		/// <summary>
		/// Same contract as the other platform checks, for the DNS identifier.
		/// </summary>
		private bool checkDNSMigratorPlatform(bool RaiseError)
		{
			CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
			if (m_dumpDesc == null || m_dumpDesc.m_SourcePlatformID != "{6DAC333E-0198-48ad-B3AB-D7B0E2F05F8C}")
			{
				if (RaiseError)
					throw new System.Exception("Invalid platform identifier. Wait for DNS migrator");
				else
					return false;
			}
			m_dnsMigratorParameters = DnsMigratorParameters.GetDnsMigratorParameters(m_dumpDesc);

			return true;
		}

		/// <summary>
		/// Stores both zone lists in the DNS parameters and saves; the values are not parsed here.
		/// </summary>
		public void SelectDomains(string selectedDomains, string secondaryDomains)
		{
			Logger.Logger.Debug("IDNSMigratorCoreManger::SelectDomains started");
			checkDNSMigratorPlatform(true);
			Logger.Logger.Debug("selectedDomains", selectedDomains);
			Logger.Logger.Debug("secondaryDomains", secondaryDomains);
			m_dnsMigratorParameters.SetSelectedZones(selectedDomains);
			m_dnsMigratorParameters.SetSecondaryZones(secondaryDomains);
			SaveState();
			
		}

		/// <summary>
		/// Fetches quick info once and caches it, then converts it to DNS domain info on every
		/// call. Accounts info is recomputed only when quick info is fetched.
		/// </summary>
		public string GetDnsDomains()
		{
			Logger.Logger.Debug("IDNSMigratorCoreManger::GetDnsDomains started");
			checkDNSMigratorPlatform(true);

			if (m_dumpDesc.m_NativeQuickInfo != null)
			{
				Logger.Logger.Debug("GetDnsDomains. return cashed info");
				return DNSMigrMng.DnsMigrMng.DomainInfoToDnsDomainsInfo(m_dumpDesc.m_NativeQuickInfo, m_dumpDesc);
			}

			string domains = String.Empty;
			ConnectToAgent();
			try
			{
				m_dumpDesc.m_NativeQuickInfo = m_agent.GetQuickInfoXml();
				
				domains = DNSMigrMng.DnsMigrMng.DomainInfoToDnsDomainsInfo(m_dumpDesc.m_NativeQuickInfo, m_dumpDesc);
				m_dumpDesc.m_AccountsInfo = transformNativeQuickInfo();
				SaveState();
			}
			finally
			{
				SyncLog();
			}
			return domains;
		}

		#endregion

		#region IFTPMigratorCore Members

		/// <summary>
		/// Same contract as the other platform checks, for the FTP identifier.
		/// </summary>
		private bool checkFTPMigratorPlatform(bool RaiseError)
		{
            CheckStatus(MigratorManagerState.ConnectionParametersInitialized | MigratorManagerState.DumpDescriptionInitialized);
            if (m_dumpDesc == null || m_dumpDesc.m_SourcePlatformID != "{DD37DDBC-F30D-4114-88E8-CEB4E5C35CDA}")
            {
				if (RaiseError)
					throw new System.Exception("Invalid platform identifier. Wait for FTP migrator");
				else
					return false;
			}
            m_ftpMigratorParameters = FtpMigratorParameters.GetFtpMigratorParameters(m_dumpDesc);

			return true;
		}

		/// <summary>
		/// The cached quick info already contains the client account captured when it was fetched,
		/// so a later SelectClient does not change what this returns.
		/// </summary>
		public string GetFtpDomains()
		{
			Logger.Logger.Debug("IFTPMigratorCore::GetFtpDomains started");
			checkFTPMigratorPlatform(true);

			if (m_dumpDesc.m_NativeQuickInfo != null) {
				Logger.Logger.Debug("GetFtpDomains. return cashed info");
				return m_dumpDesc.m_NativeQuickInfo;
			}

			string domains = String.Empty;
			ConnectToAgent();
			try {
                domains = FTPMigrMng.FtpMigrMng.AddClientToDomainsInfo(m_agent.GetQuickInfoXml(), m_dumpDesc.m_ClientAccountToRestore);
				m_dumpDesc.m_NativeQuickInfo = domains;
				m_dumpDesc.m_AccountsInfo = transformNativeQuickInfo();
				SaveState();
			} finally {
				SyncLog();
			}
			return domains;
		}

        /// <summary>
        /// Applies the map directly to the dump description and saves, without any platform or
        /// status check.
        /// </summary>
        public void SetFtpDomainsMap(string mapFile)
        {
            Logger.Logger.Debug("Set FTP map", mapFile);
            FTPMigrMng.FtpMigrMng.SetFtpDomainMap(mapFile, m_dumpDesc);
            SaveState();
        }

		#endregion
	}
}
