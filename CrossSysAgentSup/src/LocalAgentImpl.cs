/*
 * Runs inside its own app domain as the local scout and agent. It resolves a migrator platform,
 * keeps that platform's agent, and exposes it through wrappers that pass failures to
 * Msc.HandleException. It also serves the local file system for listing and copying, and picks
 * dump directories. The session key, loggers and counter are static, so every instance in the
 * domain shares them; platform configs from InitializeScout belong to each instance and are
 * applied whenever getPlatform resolves a platform. Agent calls need a prior SelectAgent, and the
 * inplace methods resolve and reconfigure their platform on each call.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;
using System.Globalization;
using ForeignMigratorCore;
using ForeignMigratorCore.Replication;
using Logger = ForeignMigratorCore.Logger;

namespace CrossSysAgentSup
{
	public class LocalAgentImpl : MarshalByRefObject, IScoutBase, IAgent, IFileSender, IRemoteFileSystem, System.IDisposable, IInplaceMigrationScout 
	{
		/// <summary>
		/// Static, so one session key is shared by every instance in the domain; Guid.Empty means
		/// no session is open. The key is passed to platforms when agents are fetched and configs
		/// are set.
		/// </summary>
		private  static Guid m_sesionKey = Guid.Empty;
		private static PerformanceCounter m_performanceCounter;
		private static IChannel m_chanel = null;
		/// <summary>
		/// Per-platform config strings keyed by platform ID, filled by InitializeScout and read by
		/// GetHostInfo and getPlatform.
		/// </summary>
		private Hashtable m_allPlatfomsConfig;
		/// <summary>
		/// When set, this config goes to whichever platform getPlatform resolves, taking precedence
		/// over m_allPlatfomsConfig.
		/// </summary>
		private string m_selectedPlatfomConfig;
		/// <summary>
		/// Agent stored by SelectAgent; while it is null the Agent property throws.
		/// </summary>
		IAgent m_agent = null;
		/// <summary>
		/// Generated dump directory recorded by setDumpDirectory; DeleteDirectory acts only on this
		/// exact path.
		/// </summary>
		private string m_TempPath = null;

		/// <summary>
		/// Runs once per app domain before first use: it hooks domain unload for cleanup,
		/// initializes assembly loading and logging, and limits the platform manager to local
		/// platforms.
		/// </summary>
		static LocalAgentImpl()
		{
			System.AppDomain.CurrentDomain.DomainUnload += new EventHandler(DomainUnloadHandler);
			AssemblyLoader.Init();
			Init();
			MigratorPlatformsManager.m_OnlyLocalPlatform = true;
		}

		public LocalAgentImpl()
		{
			// The work directory becomes the folder holding this assembly, so it follows wherever
			// the domain loaded the assembly from.
			MigratorConfig.WorkDirectory = Path.GetDirectoryName(GetType().Assembly.Location);
			Logger.Logger.Debug(String.Format("LocalAgentimpl.LocalAgentImpl() WorkDirectory='{0}'", MigratorConfig.WorkDirectory));
		}

		~LocalAgentImpl()
		{
			Logger.Logger.Debug("LocalAgentimpl.~LocalAgentImpl()");
		}

		/// <summary>
		/// On domain unload it releases the performance counter and unregisters the remoting
		/// channel if one was registered.
		/// </summary>
		private static void DomainUnloadHandler(System.Object sender, System.EventArgs e)
		{
			DeInit();
			if (m_chanel != null)
			{
				ChannelServices.UnregisterChannel(m_chanel);
			}
			m_chanel = null;
		}

		private void checkAgentDeployed()
		{
			if (m_agent == null)
			{
				throw new InvalidOperationException("Agent is not deployed");
			}
		}

		/// <summary>
		/// True only when the domain data "SystemType" holds the Inplace enum value;
		/// LocalScoutProxy stores that value only for inplace connections, so a missing value means
		/// a normal run.
		/// </summary>
		private bool IsInplace
		{
			get 
			{
				object systemTypeObject = AppDomain.CurrentDomain.GetData("SystemType");
				return systemTypeObject != null && systemTypeObject is Enum && (ConnectionParameters.SystemType) systemTypeObject == ConnectionParameters.SystemType.Inplace;
			}
		}

		/// <summary>
		/// The "MemoryTrace" and "MemoryAdmin" writers are added only when cross-domain logging is
		/// off; ExtractLogText reads them back by these names.
		/// </summary>
		private static void Init()
		{
			if (!Logger.CrossDomainLogWriter.IsCrossDomainLogOn())
			{
				Logger.AbstractLogWriter memoryTraceLog = new Logger.TraceMemoryLogWriter("MemoryTrace");
				Logger.Logger.AddLogWriter(memoryTraceLog);
				memoryTraceLog = new Logger.AdminMemoryLogWriter("MemoryAdmin");
				Logger.Logger.AddLogWriter(memoryTraceLog);
			}
			Logger.Logger.Debug("WinAgentImpl.Init()");
		}

		private static void DeInit()
		{
			Logger.Logger.Debug("LocalAgentimpl.DeInit()");
			if (m_performanceCounter != null)
			{
				m_performanceCounter.Dispose();
				m_performanceCounter = null;
			}
		}

		/// <summary>
		/// The first NextValue starts a sample, and the second, taken 500 ms later, gives the
		/// reading over that interval, so the caller blocks for half a second. Returns 0 when no
		/// counter exists.
		/// </summary>
		private static float getCPUUsage()
		{
			if (m_performanceCounter != null)
			{
				m_performanceCounter.NextValue();
				Thread.Sleep(500);
				return m_performanceCounter.NextValue();
			}
			return 0;
		}

		public Version CoreVersion
		{
			get
			{
				return System.Reflection.Assembly.GetAssembly(typeof(IScout)).GetName().Version;
			}
		}

		/// <summary>
		/// Resolves and configures the platform, stores its agent for the IAgent members, and
		/// returns this instance so agent calls pass through the wrappers below. Returns null when
		/// the platform is null. If Msc.HandleException returns after an exception, this is
		/// returned and m_agent is left unchanged.
		/// </summary>
		public IAgent SelectAgent(string platformID)
		{
			try
			{
				IMigratorPlatform platform = getPlatform(platformID);
				if (platform != null)
				{
					m_agent = platform.GetAgent(m_sesionKey);
				}
				else
				{
					return null;
				}
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}
			return this;
		}

		/// <summary>
		/// Returns false when the platform is null or when an exception was handled.
		/// </summary>
		public bool PlatformDetected(string platformID)
		{
			try
			{
				IMigratorPlatform platform = getPlatform(platformID );
				if (platform != null)
				{
					return platform.PlatformDetected;
				}
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}
			return false;
		}


		/// <summary>
		/// Builds a scout-result document. It holds an os-detection node with os and loadavg, and a
		/// panel-detection node with one panel per detected platform. Each configurable platform
		/// first gets its entry from m_allPlatfomsConfig, which may be null when that platform has
		/// no entry.
		/// </summary>
		public string GetHostInfo()
		{
			try
			{
				ArrayList platforms = new ArrayList();
				MigratorPlatformsManager.GetMigratorPlatforms(platforms);



				XmlDomAssistant xmldom = new XmlDomAssistant("scout-result");
				XmlNode root = xmldom.GetRoot();
				XmlNode osDetectionNode = xmldom.CreateNodeWithAttribute("os-detection", root, "os",
																		Environment.OSVersion.ToString() );
				
				// Uses the invariant culture with two decimals, so 12.5 becomes "12.50" whatever
				// the machine's locale.
				string cpuUsg = getCPUUsage().ToString("F2", CultureInfo.InvariantCulture);
				xmldom.AddAttribute(osDetectionNode, "loadavg", cpuUsg);
				XmlNode panelDetectionNode = xmldom.CreateNode("panel-detection", root);

				foreach (IMigratorPlatform platform in platforms)
				{
					IConfigurablePlatform configurablePlatform = platform as IConfigurablePlatform;
					if (configurablePlatform != null && m_allPlatfomsConfig != null)
					{
						configurablePlatform.SetPlatformConfig(m_sesionKey, m_allPlatfomsConfig[platform.PlatformID] as string );
					}
					if (platform.PlatformDetected )
					{
						// Inplace runs list only platforms that support inplace migration and add
						// their inplaceFlags; normal runs list every detected platform.
						if (IsInplace)
						{
							IInplaceMigratorPlatform inplaceMigratorPlatform = platform as IInplaceMigratorPlatform;
							if (inplaceMigratorPlatform != null && inplaceMigratorPlatform .HasInplaceMigration)
							{
								XmlNode panelNode = xmldom.CreateNodeWithAttribute("panel", panelDetectionNode, "name", platform.PlatformName );
								xmldom.AddAttribute(panelNode , "id", GuidFormatConverter.ToXMLFormat(platform.PlatformID));
								xmldom.AddAttribute(panelNode , "inplaceFlags", inplaceMigratorPlatform .InplaceMigrationInfo.ToString());
							}
						}
						else
						{
							XmlNode panelNode = xmldom.CreateNodeWithAttribute("panel", panelDetectionNode, "name", platform.PlatformName );
							xmldom.AddAttribute(panelNode , "id", GuidFormatConverter.ToXMLFormat(platform.PlatformID) );
						}
					}
				}
				return xmldom.GetOuterXml();
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}
			return null;
		}

		public bool CheckConnection()
		{
			return true;
		}

		/// <summary>
		/// Only values flagged as present overwrite stored state, so a later call can update one
		/// part without clearing the others. The session key is static, so setting it here changes
		/// it for all instances in the domain.
		/// </summary>
		public void InitializeScout( MigrationParameters scoutConfig)
		{
			if (scoutConfig == null)
			{
				throw new ArgumentNullException("scoutConfig");
			}
			if (scoutConfig.IsSelectedPlatformConfigExists)
			{
				m_selectedPlatfomConfig = scoutConfig.SelectedPlatformConfig;
			}
			if (scoutConfig.IsAllPlatformsConfigExists)
			{
				m_allPlatfomsConfig = scoutConfig.AllPlatformsConfig;
			}
			if (scoutConfig.IsSessionKeyExists)
			{
				m_sesionKey = scoutConfig.SessionKey;
			}
		}

		/// <summary>
		/// Categories other than DebugLog and AdminLog return null.
		/// </summary>
		public Logger.LogData[] ExtractLogText(LogCategory category)
		{
			Logger.LogData[] res = null;
			if (category == LogCategory.DebugLog)
			{
				res = ExtractFromMemoryLogWriter("MemoryTrace");
			}
			else if (category == LogCategory.AdminLog)
			{
				res = ExtractFromMemoryLogWriter("MemoryAdmin");
			}
			return res;
		}

		Logger.LogData[] ExtractFromMemoryLogWriter(string memoryLogName)
		{
			Logger.MemoryLogWriter memoryTrace = (Logger.MemoryLogWriter)Logger.Logger.GetLogWriter(memoryLogName);
			// A missing writer, as when cross-domain logging was on during Init, yields an empty
			// array rather than null.
			return (memoryTrace != null) ? memoryTrace.ExtractAll() : new Logger.LogData[0];
		}
		//-------------------------------------------------------------------------
		public void OpenSession(Guid sessionKey)
		{
			// The first key opens the session, and repeating the same key is accepted. A different
			// key throws until EndSession resets the session: opening A, then A again, succeeds,
			// but then opening B throws.
			Logger.Logger.Debug(String.Format("LocalAgentImpl::OpenSession sessionKey=({0})", sessionKey));
			if (Guid.Empty == m_sesionKey)
			{
				m_sesionKey = sessionKey;
			}
			else if (m_sesionKey != sessionKey)
			{
				throw new MigratorException(CSAgentLocalization.GetString("ERR_AGENT_ALREADY_USE") );
			}
		}
		public void EndSession(Guid sessionKey)
		{
			// Clears the session whatever key is passed.
			Logger.Logger.Debug(String.Format("LocalAgentImpl::EndSession sessionKey=({0})", sessionKey));
			m_sesionKey = Guid.Empty;
		}
		//------------------------------------IAgent Members
		protected IAgent Agent
		{
			get
			{
				// Throws InvalidOperationException until SelectAgent has stored an agent; the
				// wrappers below catch this and return null, false or AgentStatus.Error once
				// Msc.HandleException returns.
				checkAgentDeployed();
				return m_agent;
			}
		}
		public bool Initialize(MigrationParameters param)
		{
			bool result = false;
			try
			{
				result = Agent.Initialize( param);
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}

			return result;
		}

		public DumpDescription PrepareDump(DumpDescription dumpDesc,
		                                   string accountsInfo)
		{
			DumpDescription result = null;
			try
			{
				// The dump directory is written into dumpDesc before the agent prepares the dump.
				// Afterwards each listed database is backed up through DbReplicationManager, and
				// the replicator list is removed from the result.
				setDumpDirectory(dumpDesc);
				result = Agent.PrepareDump(dumpDesc, accountsInfo);
				if (dumpDesc.m_DataBaseReplicators != null)
				{
					foreach(ReplicatorParams repParams in dumpDesc.m_DataBaseReplicators)
					{
						DbReplicationManager replicator = new DbReplicationManager(repParams);
						replicator.BackupDataBase(true, true);
					}

				}
				result.m_DataBaseReplicators = null;

			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}
			return result;
		}
		public string PlatformID
		{
			get
			{
				try
				{
					return Agent.PlatformID;
				}
				catch (Exception e)
				{
					Msc.HandleException(e, true, true);
					return null;
				}
			}
		}
		public Version AgentVersion
		{
			get
			{
				try
				{
					return Agent.AgentVersion;
				}
				catch (Exception e)
				{
					Msc.HandleException(e, true, true);
					return null;
				}
			}
		}
		public DumpDescription InitializeDump(DumpDescription dumpDesc)
		{
			try
			{
			return Agent.InitializeDump(dumpDesc);
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
				return null;
			}
		}
		public string GetQuickInfoXml()
		{
			try
			{
				return Agent.GetQuickInfoXml();
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}
			return null;
		}
		public AgentStatus Status
		{
			get
			{
				try
				{
					return Agent.Status;
				}
				catch (Exception e)
				{
					Msc.HandleException(e, true, true);
					return AgentStatus.Error;
				}
			}
		}
		public string GetIPAddressesXml(string selectedAccounts)
		{
			try
			{
				return Agent.GetIPAddressesXml(selectedAccounts);
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}
			return null;
		}

		//----------------------------------- IRemoteFileSystem Members----
		public bool ExistsFile(string remoteFileName)
		{
			// Null and empty names are rejected before the file system is touched; the members
			// below repeat the same checks.
			if (remoteFileName == null)
				throw new ArgumentNullException("remoteFileName");
			if (remoteFileName == string.Empty)
				throw new ArgumentException("remoteFileName");
			return File.Exists(remoteFileName);
		}
		public bool ExistsDirectory(string remoteDirectoryName)
		{
			if (remoteDirectoryName == null)
				throw new ArgumentNullException("remoteDirectoryName");
			if (remoteDirectoryName == string.Empty)
				throw new ArgumentException("remoteDirectoryName");
			return Directory.Exists(remoteDirectoryName);
		}
		public string DirectoryShortName(string remoteDirectoryName)
		{
			if (remoteDirectoryName == null)
				throw new ArgumentNullException("remoteDirectoryName");
			if (remoteDirectoryName == string.Empty)
				throw new ArgumentException("remoteDirectoryName");
			return new DirectoryInfo(remoteDirectoryName).Name;
		}
		public FileStream GetStream(string remoteFileName)
		{
			// No argument checks here. The file opens read-only and shares read access, and the
			// caller owns the returned stream and must close it.
			return new FileStream(remoteFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
		}
		public string[] GetFiles(string remoteDirectoryName)
		{
			if (remoteDirectoryName == null)
				throw new ArgumentNullException("remoteDirectoryName");
			if (remoteDirectoryName == string.Empty)
				throw new ArgumentException("remoteDirectoryName");

			return Directory.GetFiles(remoteDirectoryName);
		}
		public string[] GetDirectories(string remoteDirectoryName)
		{
			if (remoteDirectoryName == null)
				throw new ArgumentNullException("remoteDirectoryName");
			if (remoteDirectoryName == string.Empty)
				throw new ArgumentException("remoteDirectoryName");
            return Directory.GetDirectories(remoteDirectoryName);
		}

		//----------------------------------- IFileSender Members----
		public void DownloadFile(string remotePath, string localPath, bool overwrite)
		{
			if (localPath == null)
				throw new ArgumentNullException("localPath");
			if (remotePath == null)
				throw new ArgumentNullException("remotePath");
			// On the local machine a download is a plain copy. Identical path strings skip the
			// copy, but only exact string equality is checked, so two different spellings of one
			// path still reach File.Copy.
			if ( localPath == remotePath)
			{
				Logger.Logger.Info(string.Format("LocalAgentImpl::DownloadFile skipped. Path equals (remotePath={0}, localPath={1})", remotePath, localPath));
				return;
			}
				Logger.Logger.Info(string.Format("LocalAgentImpl::DownloadFile begin (remotePath={0}, localPath={1})", remotePath, localPath));
			File.Copy(remotePath, localPath, overwrite);
			Logger.Logger.Info("LocalAgentImpl::DownloadFile successfully finished");
		}
		public void DownloadDirectory(string remotePath, string localPath, bool overwrite)
		{
			if (localPath == null)
				throw new ArgumentNullException("localPath");
			if (remotePath == null)
				throw new ArgumentNullException("remotePath");

			// Same rule as DownloadFile: equal path strings skip the copy, and
			// FileUtils.CopyDirectory handles everything else.
			if (localPath == remotePath)
			{
				Logger.Logger.Info(string.Format("LocalAgentImpl::DownloadDirectory skipped. Path equals (remotePath={0}, localPath={1})", remotePath, localPath));
				return;
			}

			Logger.Logger.Info(string.Format("LocalAgentImpl::DownloadDirectory begin (remotePath={0}, localPath={1})", remotePath, localPath));
			FileUtils.CopyDirectory(remotePath, localPath, overwrite);
			Logger.Logger.Info("LocalAgentImpl::DownloadDirectory successfully finished");
		}
		public void DeleteDirectory(string remotePath, bool recursive)
		{
			if (remotePath == null)
				throw new ArgumentNullException("remotePath");
			if (remotePath == string.Empty)
				throw new ArgumentException("remotePath");
			// Only the generated directory recorded by setDumpDirectory may be removed; any other
			// path, including a caller-supplied dump directory, is logged and left alone.
			if ( remotePath != m_TempPath)
			{
				Logger.Logger.Info(string.Format("LocalAgentImpl::DeleteDirectory skipped. Unknown temp path (remotePath={0})", remotePath));
				return;
			}

			Logger.Logger.Info(string.Format("LocalAgentImpl::DeleteDirectory begin (remotePath={0})", remotePath));
			deleteDirectory(remotePath, recursive);
			Logger.Logger.Info("LocalAgentImpl::DeleteDirectory successfully finished");
		}

		public void Dispose()
		{
		}

		public override object InitializeLifetimeService()
		{
			// A null lease means this remoting object does not expire while its domain lives.
			return null;
		}

		/// <summary>
		/// Without recursion, a directory that has subdirectories is left untouched. Otherwise
		/// files go first, then subdirectories depth-first, then the directory itself. Errors on
		/// single entries go to IgnoreError and the rest continue, so removal can be partial.
		/// </summary>
		private void deleteDirectory(string directory, bool recursive)
		{
			if (directory == null)
				throw new ArgumentNullException("directory");
			if (directory == string.Empty)
				throw new ArgumentException("directory");

			// Do not remove directory if it has subdirectories
			if (!recursive && FileUtils.GetDirectories(directory).Length > 0)
				return;


			// remove all files
			string [] files = FileUtils.GetFiles(directory);
			foreach(string file in files)
			{
				try
				{
					FileUtils.DeleteFile(file);
				}
				catch (Exception e)
				{
					Logger.Logger.IgnoreError(e);
				}
			}
			// remove subdirectories
			string [] subDirectories = FileUtils.GetDirectories(directory);
			foreach(string subDirectory in subDirectories)
			{
				deleteDirectory(subDirectory, recursive);
			}
			// remove directory itself
			try
			{
				FileUtils.RemoveDirectory(directory, true);
			}
			catch (Exception e)
			{
				Logger.Logger.IgnoreError(e);
			}

		}

		private bool CheckDirectoryName( string DirName)
		{
			// True only for a non-empty rooted path that exists or can be created; relative paths
			// are rejected without touching the disk.
			if (DirName != null && DirName != string.Empty && Path.IsPathRooted(DirName))
			{
				try
				{
					if (!Directory.Exists(DirName))
					{
						Directory.CreateDirectory(DirName);
					}
					return true;
				}
				catch (Exception e)
				{
					Logger.Logger.IgnoreError(e);
				}
			}
			return false;
		}

		/// <summary>
		/// A usable caller-supplied local directory is used directly and is not recorded for
		/// deletion. Otherwise the base is the domain's DumpDirectory setting when that path is
		/// rooted, else "PMMtemp/migrator backup/" at the root of the temp path's drive. A unique
		/// subdirectory under the base is then generated and recorded in m_TempPath.
		/// </summary>
		private void setDumpDirectory(DumpDescription dumpDesc)
		{
			string appDumpDirectory = AppDomain.CurrentDomain.GetData("DumpDirectory") as string;
			
			Logger.Logger.Debug("LocalAgentImpl App DumpDirectory", appDumpDirectory);
			Logger.Logger.Debug("LocalAgentImpl LocalNativeDumpDirectory", dumpDesc.m_LocalNativeDumpDirectory);
			


			if (CheckDirectoryName(dumpDesc.m_LocalNativeDumpDirectory))
			{
				dumpDesc.m_RemoteNativeDumpDirectory = dumpDesc.m_LocalNativeDumpDirectory;
			}
			else
			{
				string dumpPath = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "PMMtemp");
				string dumpDirectory = Path.Combine(dumpPath, "migrator backup/");
				if (appDumpDirectory != null && appDumpDirectory != string.Empty)
				{
					try
					{
						if (Path.IsPathRooted(appDumpDirectory))
						{
							dumpDirectory = appDumpDirectory;
							if (!Directory.Exists(dumpDirectory))
							{
								Directory.CreateDirectory(dumpDirectory);
							}
						}
					}
					catch (Exception e)
					{
						Logger.Logger.IgnoreError(e);
					}
				}
				dumpDesc.m_RemoteNativeDumpDirectory = getUniqueDumpDirectory(dumpDirectory);
				m_TempPath = dumpDesc.m_RemoteNativeDumpDirectory;
			}
			Logger.Logger.Debug("Dump directory", dumpDesc.m_RemoteNativeDumpDirectory);
		}

		/// <summary>
		/// Names the folder after the current hour in the form yyyy_MM_dd_HH. If the base exists,
		/// the bracketed numbers of matching folders are scanned and the highest plus one is
		/// appended: existing prefix[1] and prefix[3] give prefix[4], and no matches give
		/// prefix[1]. If the base doesn't exist, no bracket is appended.
		/// </summary>
		private string getUniqueDumpDirectory(string dumpDirectory)
		{
			StringBuilder sb = new StringBuilder( DateTime.Now.ToString("yyyy_MM_dd_HH"));
			if (Directory.Exists(dumpDirectory))
			{
				DirectoryInfo dir = new DirectoryInfo(dumpDirectory);
				DirectoryInfo[] subDirs = dir.GetDirectories(sb.ToString() + "*");
				int index = 0;
				foreach(DirectoryInfo subDir in subDirs)
				{
					string dirNum = subDir.Name;
					int beginIdx = dirNum.IndexOf('[');
					int endIdx = dirNum.IndexOf(']');
					int num ; 
					try
					{
						// Names without a valid bracketed number throw in Substring or Parse and
						// are skipped. A bare prefix, for example, has both indexes at -1, which
						// makes a negative length.
						num = int.Parse(dirNum.Substring(beginIdx + 1, endIdx - beginIdx - 1));
						if (index < num)
							index = num;
					}
					catch {}
				}
				sb.AppendFormat("[{0}]", index + 1);
			}
			return Path.Combine(dumpDirectory, sb.ToString());
		}

		//------------------------Inplace Migration
		private IMigratorPlatform getPlatform(string platformID)
		{
			// An empty ID and an unknown platform both throw. Config precedence is the selected
			// config, then the platform's own entry, then null, so each resolution replaces
			// whatever config an earlier call set.
			if (platformID == null || platformID == string.Empty)
			{
				throw new ArgumentException("platformID");
			}

			IMigratorPlatform platform = MigratorPlatformsManager.GetPlatformByID(platformID);
			if (platform == null)
			{
				throw new NullReferenceException(String.Format("Unknown platform with Id {0}", platformID));
			}
			IConfigurablePlatform configurablePlatform = platform as IConfigurablePlatform;

			if (configurablePlatform != null)
			{
				if (m_selectedPlatfomConfig != null)
				{
					configurablePlatform.SetPlatformConfig(m_sesionKey, m_selectedPlatfomConfig);
				}
				else if (m_allPlatfomsConfig != null && m_allPlatfomsConfig.ContainsKey(platformID) )
				{
					configurablePlatform.SetPlatformConfig(m_sesionKey, (string)m_allPlatfomsConfig[platformID] );
				}
				else
				{
					configurablePlatform.SetPlatformConfig(m_sesionKey, null);
				}
			}
			return platform;
		}

		private IInplaceMigratorPlatform getInplaceMigratorPlatform(string platformID)
		{
			// Adds a check that the platform supports inplace migration and throws
			// NullReferenceException naming the ID if it doesn't.
			IInplaceMigratorPlatform inplaceMigratorPlatform = getPlatform(platformID) as IInplaceMigratorPlatform;
			if (inplaceMigratorPlatform == null)
			{
				throw new NullReferenceException(String.Format("Platform with Id {0} is not IInplaceMigratorPlatform", platformID));
			}
			return inplaceMigratorPlatform;
		}

		public DumpDescription PreparePlatformForInplaceMigration(string platformID, DumpDescription dumpDesc)
		{ 
			// The inplace members don't need SelectAgent; each resolves and configures its
			// platform on every call.
			return getInplaceMigratorPlatform(platformID).PrepareInplaceMigration(dumpDesc);
		}
		public void UnInstallPlatform(string platformID)
		{ 
			getInplaceMigratorPlatform(platformID).UnInstall();
		}
		public DumpDescription AfterSuccessfulBackup(string platformID, DumpDescription dumpDesc)
		{
			return getInplaceMigratorPlatform(platformID).AfterSuccessfulBackup(dumpDesc);
		}
		public DumpDescription BeforeRestoreToZalnotor(string platformID, DumpDescription dumpDesc)
		{
			return getInplaceMigratorPlatform(platformID).BeforeRestoreToZalnotor(dumpDesc);
		}
	}
}
