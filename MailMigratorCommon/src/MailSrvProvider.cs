/*
 * Defines provider exceptions, an abstract base for mail server providers and a static registry of
 * them. The static constructor scans the configuration directory for provider assemblies and
 * instantiates each concrete subclass. Available instances are kept in one list sorted by
 * descending priority, and the default settings XML then writes per-provider parameters into them.
 * Public operations check a capability flag, log, and delegate to a protected Do method that
 * subclasses override. BackupAccounts, RestoreAccounts, RestoreMessage and BackupMessages log and
 * rethrow failures; CheckAccount and StopMailServer log them instead.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using MailMsgMigrMng;
using System.Collections;
using System.Threading;
using System.Xml;
using System.Reflection;
using System.ServiceProcess;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace MailMigratorCommon
{
	/// <summary>
	/// Base for provider errors; the protected constructor lets the runtime rebuild the exception
	/// from serialized data.
	/// </summary>
	[Serializable]
	public class MailSrvProviderException : Exception
	{
		public MailSrvProviderException(string Message): base(Message)
		{
		}

		public MailSrvProviderException ( string message, Exception innerException )
			: base(message, innerException)
		{
		}

		protected MailSrvProviderException (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Signals a failed connection; CanCotinueWork returns false for it and any subclass.
	/// </summary>
	[Serializable]
	public class MailSrvProviderConnectException : MailSrvProviderException
	{
		public MailSrvProviderConnectException(string Message): base(Message)
		{
		}

		public MailSrvProviderConnectException ( string message, Exception innerException )
			: base(message, innerException)
		{
		}

		protected MailSrvProviderConnectException (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Signals a timeout; like the connect exception, CanCotinueWork returns false for it.
	/// </summary>
	[Serializable]
	public class MailSrvProviderTimeOutException : MailSrvProviderException
	{
		public MailSrvProviderTimeOutException(string Message): base(Message)
		{
		}

		public MailSrvProviderTimeOutException ( string message, Exception innerException )
			: base(message, innerException)
		{
		}

		protected MailSrvProviderTimeOutException (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Provider error type with the same three constructors as its base.
	/// </summary>
	[Serializable]
	public class MailSrvProviderAccounException : MailSrvProviderException
	{
		public MailSrvProviderAccounException(string Message): base(Message)
		{
		}

		public MailSrvProviderAccounException ( string message, Exception innerException )
			: base(message, innerException)
		{
		}

		protected MailSrvProviderAccounException (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Subclasses supply identity, priority and capability flags, and override the Do methods for
	/// the capabilities they declare. The shared static list holds at most one instance per
	/// concrete type.
	/// </summary>
	public abstract class MailSrvProvider
	{
		#region Constant

		// Settings file name
		public const string DEFAULT_SETTINGS_FILE = "mailsrvprovider.xml";

		// Providers constant
		public const string P_ServerName = "Address"; // must be the same as CAddress.NodeAttr_Address
		public const string P_ServerPort = "Port";    // must be the samse as CAddress.NodeAttr_Port
		public const string P_Timeout = "Timeout";
		// checker
		public const string P_LogginOn = "ProtocolLog";

		// Providers default settings
		public const string Node_MailSrvProvider = "MailSrvProvider";
		/// <summary>
		/// Attribute on a MailSrvProvider element naming the provider by IdString, matched
		/// case-insensitively.
		/// </summary>
		public const string NodeAttr_Provider = "Provider";

		public const string MAIL_PROVIDER_POP3 = "POP3";
		public const string MAIL_PROVIDER_IMAP4 = "IMAP4";
		public const string MAIL_PROVIDER_MAILENABLE = "MailEnable";
		public const string MAIL_PROVIDER_SMTP = "SMTP";
		public const string MAIL_PROVIDER_SMARTER_MAIL = "SmarterMail";
		public const string MAIL_PROVIDER_QUASAZO = "QuasazoMailServer";
		public const string MAIL_PROVIDER_IMAIL = "IMail";
		public const string MAIL_PROVIDER_HMAIL3 = "hMail3";
		public const string MAIL_PROVIDER_HMAIL4 = "hMail4";
		public const string MAIL_PROVIDER_MDAEMON = "MDaemon";
		#endregion

		#region Win32Api
		/// <summary>
		/// Access rights requested from the service control manager; the same value is also passed
		/// to OpenService.
		/// </summary>
		private const int SC_MANAGER_ALL_ACCESS = 983103;
		/// <summary>
		/// Passed for each ChangeServiceConfig field that must keep its current setting.
		/// </summary>
		private const int SERVICE_NO_CHANGE = -1;
		/// <summary>
		/// Demand (manual) start type, written so the stopped service is not started automatically
		/// by the system.
		/// </summary>
		private const int SERVICE_DEMAND_START = 3 ;

		/// <summary>
		/// SetLastError on these imports lets the parameterless Win32Exception pick up the failing
		/// call's error code.
		/// </summary>
		[DllImport("Advapi32.dll", EntryPoint = "OpenSCManager", SetLastError = true)]
		private static extern IntPtr OpenSCManager(IntPtr lpMachineName, IntPtr lpDatabaseName, int dwDesiredAccess);

		[DllImport("advapi32.dll", EntryPoint = "OpenService", SetLastError = true, CharSet=CharSet.Unicode)]
		private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, int dwDesiredAccess);

		[DllImport("Advapi32.dll", EntryPoint = "CloseServiceHandle")]
		private static extern bool CloseServiceHandle(IntPtr hSCObject);

		[DllImport("Advapi32.dll", EntryPoint = "ChangeServiceConfig", SetLastError = true)]
		private static extern bool ChangeServiceConfig(
			IntPtr hService,
			int dwServiceType,     
			int dwStartType,       
			int dwErrorControl,   
			string lpBinaryPathName,      
			string lpLoadOrderGroup,      
			IntPtr lpdwTagId,        
			string lpDependencies,       
			string lpServiceStartName,   
			string lpPassword, 
			string lpDisplayName);
		#endregion

		#region Member variables
		
		// Capability
		private MailSrvProviderFlags m_flags;
		
		// Configurable parameters
		private Hashtable m_parameters;

		// Mail providers
		private static System.Collections.ArrayList m_providers;
		#endregion

		#region Properties
		
		/// <summary>
		/// Name under which GetMailSrvProvider(string) and the settings XML find this provider.
		/// </summary>
		public abstract string IdString{get;}
		
		public abstract bool Installed{get;}

		public abstract string Version{get;}

		public abstract string DisplayName{get;}

		/// <summary>
		/// Sort key for the registry: higher values are placed earlier in the list.
		/// </summary>
		public abstract int Priotity{get;}
		
		#endregion

		public abstract void CloseObjects();

		#region Class constructor

		/// <summary>
		/// Runs once, before any static member is used or a subclass is constructed. Providers are
		/// loaded from the configuration directory without forcing re-registration.
		/// </summary>
		static MailSrvProvider()
		{
			m_providers = null;
			LoadMailProviders(null, false);
		}
		
		/// <summary>
		/// Flags stay fixed for the instance's life. The parameter table starts empty, so a
		/// subclass must add its names via SetParameterValue before LoadParameters(XmlReader) can
		/// fill them.
		/// </summary>
		public MailSrvProvider(MailSrvProviderFlags MailSrvProviderFlags)
		{
			m_flags = MailSrvProviderFlags;
			m_parameters = new Hashtable();
		}
		#endregion

		#region Public methods

		/// <summary>
		/// RegisterProvider drops providers for which this is false; subclasses may override it to
		/// add checks beyond installation.
		/// </summary>
		public virtual bool Available
		{
			get
			{
				return Installed;
			}
		}

		/// <summary>
		/// Check points when processes was stopped
		/// </summary>
		public static void CheckBreak()
		{
			// Called from long-running work; when MailMigratorMng reports a break request, the
			// exception unwinds the current operation.
			if(MailMigratorMng.WantBreakProcess())
			{
				MailLogger.Admin(Translator.GetString("ERR_USER_BREAK"));
				throw new MailSrvProviderServerException(Translator.GetString("ERR_USER_BREAK"));
			}
		}

		public static int ProvidersCount 
		{
			get
			{
				// The list is created lazily by RegisterProvider, so it stays null until the first
				// provider is accepted.
				if(m_providers==null)
				{
					return 0;
				}
				return m_providers.Count;
			}
		}

		public static MailSrvProvider GetMailSrvProvider(int Index)
		{
			// Index must be in 0..ProvidersCount-1; ArrayList throws otherwise.
			return (MailSrvProvider)m_providers[Index];
		}

		public static void RegisterProvider(MailSrvProvider MailSrvProvider)
		{
			if(MailSrvProvider==null)
			{
				// Null and unavailable providers are ignored rather than rejected, so loading
				// continues with the rest.
				return;
			}
			if(!MailSrvProvider.Available)
			{
				MailLogger.Warning(String.Format("Provider {0} is not available!", MailSrvProvider.IdString));
				return;
			}
			if(m_providers==null)
			{
				m_providers = new ArrayList();
			}
			int i;
			// Remove already loaded mail provider from the list
			for(i=0; i<ProvidersCount; i++)
			{
				// An earlier instance of the same concrete type is replaced, which is how a reload
				// takes effect.
				if(m_providers[i].GetType() == MailSrvProvider.GetType())
				{
					m_providers.RemoveAt(i);
					break;
				}
			}
			// Insert provider according to priority
			for(i=0; i<ProvidersCount; i++)
			{
				// Stops at the first provider with a strictly lower priority, keeping descending
				// order with ties placed after existing entries. Example: for priorities 10,5,5 a
				// new 7 is inserted at index 1, giving 10,7,5,5; a new 5 goes to the end.
				if(MailSrvProvider.Priotity > GetMailSrvProvider(i).Priotity)
				{
					break;
				}
			}
			m_providers.Insert(i, MailSrvProvider);
			MailLogger.Debug(String.Format("RegisterProvider {0}. Capability: {1}", MailSrvProvider.IdString, MailSrvProvider.MailSrvProviderFlags.ToString()));
		}
		
		#region MailSrvProvider 1.8.5 Plugins
		/// <summary>
		/// Exact type match, so a subclass of a loaded provider type counts as not loaded.
		/// </summary>
		private static bool isMailProviderLoaded(Type t)
		{
			for(int i=0; i<ProvidersCount; i++)
			{
				if(m_providers[i].GetType()==t)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Load mail servers providers from assemblies
		/// </summary>
		/// <param name="MailProviderDir">Path to directory</param>
		public static void LoadMailProviders(string MailProviderDir, bool reload)
		{
			try
			{
				// Null or empty falls back to the configuration directory, as used by the static
				// constructor.
				if(MailProviderDir==null||MailProviderDir==String.Empty)
				{
					MailProviderDir = MailMigratorConfig.MailMigratorConfigDirectory;
				}
				// Only file names ending in mailsrvprovider.dll are considered. GetFiles throws if
				// the directory is missing, and the outer catch logs that.
				string[] ProviderAssemblyies = System.IO.Directory.GetFiles(MailProviderDir, "*mailsrvprovider.dll");
				foreach(string MailProviderPath in ProviderAssemblyies)
				{
					try
					{
						// load assemlby
						MailLogger.Debug("Load assembly "+MailProviderPath);
						Assembly MailProviderAssembly = Assembly.LoadFrom(MailProviderPath);
						MailMigratorMng.RegisterDynamicAssembly(MailProviderAssembly);
						// get all classes of type MailSrvProvider type
						foreach(Type t in MailProviderAssembly.GetTypes())
						{
							// Only concrete subclasses are instantiated; abstract intermediate
							// provider classes are skipped.
							if(!t.IsAbstract&&t.IsSubclassOf(typeof(MailSrvProvider)))
							{
								// With reload true, types already registered are instantiated
								// again, and RegisterProvider swaps in the fresh instance along
								// with its empty or constructor-set parameters.
								if(!isMailProviderLoaded(t) || reload)
								{
									MailLogger.Debug("Find MailProvider Type: "+t.Name);
									// The false argument limits Activator to public constructors,
									// so each provider type needs a public parameterless
									// constructor.
									RegisterProvider((MailSrvProvider)Activator.CreateInstance(t, false));
								}
							}
						}
					}
					catch(Exception e)
					{
						// A failing assembly is logged and skipped so the remaining assemblies
						// still load.
						MailLogger.Error("MailProvider::LoadMailProviders failed!", e.Message);
					}
				}
				// Settings are applied after all assemblies load, so every registered provider can
				// pick up its parameters.
				LoadDefaultSettings();
			}
			catch(Exception e)
			{
				MailLogger.Error("MailProvider::LoadMailProviders failed!", e.Message);
			}
		}
		#endregion

		// 1.9.0 Workarounds for task 1.8.0.32
		public static MailSrvProvider GetMailSrvProvider(string idString)
		{
			MailSrvProvider MailSrvProvider = null;
			for(int i=0; i<ProvidersCount; i++)
			{
				MailSrvProvider = GetMailSrvProvider(i);
				// Case is ignored by upper-casing both sides; idString must not be null.
				if(MailSrvProvider.IdString.ToUpper()==idString.ToUpper())
				{
					break;
				}
				// Reset so the method returns null when the loop ends without a match.
				MailSrvProvider = null;
			}
			return MailSrvProvider;
		}
		
		/// <summary>
		/// 1.9.4 build 705 Issue #2021
		/// </summary>
		public static string[] GetMailSrvBackupProviders()
		{
			// Ids are collected in registry order, so the result follows descending priority; with
			// no match it is an empty array.
			ArrayList list = new ArrayList();
			for(int i=0; i<ProvidersCount; i++)
			{
				if(GetMailSrvProvider(i).CanBackupMessages)
				{
					list.Add(GetMailSrvProvider(i).IdString);
				}
			}
			return (string[])list.ToArray(typeof(string));
		}
		
		/// <summary>
		/// 1.9.4 build 705 Issue #2021
		/// </summary>
		public static string[] GetMailSrvRestoreProviders()
		{
			// Same order and filtering as the backup list, keyed on CanRestoreMessages.
			ArrayList list = new ArrayList();
			for(int i=0; i<ProvidersCount; i++)
			{
				if(GetMailSrvProvider(i).CanRestoreMessages)
				{
					list.Add(GetMailSrvProvider(i).IdString);
				}
			}
			return (string[])list.ToArray(typeof(string));
		}
		
		// 1.9.0 Workarounds for task 1.8.0.32
		public static bool HasBackupProviders
		{
			get
			{
				// True as soon as one registered provider can back up messages; false when none
				// are registered.
				for(int i=0; i<ProvidersCount; i++)
				{
					if(GetMailSrvProvider(i).CanBackupMessages)
					{
						return true;
					}
				}
				return false;
			}
		}

		public static bool HasRestoreProviders
		{
			get
			{
				for(int i=0; i<ProvidersCount; i++)
				{
					if(GetMailSrvProvider(i).CanRestoreMessages)
					{
						return true;
					}
				}
				return false;
			}
		}
	
		public static bool IsMailSrvProviderNode(XmlReader XmlReader)
		{
			if(XmlReader==null)
			{
				throw new ArgumentNullException("XmlReader");
			}
			// Matches only an element named MailSrvProvider and does not move the reader.
			return XmlReader.NodeType==XmlNodeType.Element && XmlReader.Name==MailSrvProvider.Node_MailSrvProvider;
		}

		// 1.9.0 Workarounds for task 1.8.0.32
		public static MailSrvProvider ReadMailSrvProvider(XmlReader XmlReader)
		{
			if(IsMailSrvProviderNode(XmlReader))
			{
				// MoveToAttribute leaves the reader on the attribute. Value below is therefore the
				// provider id, and LoadParameters reads the element's other attributes from there.
				if(XmlReader.MoveToAttribute(MailSrvProvider.NodeAttr_Provider))
				{
					// Find provider object and check
					MailSrvProvider MailSrvProvider = MailSrvProvider.GetMailSrvProvider(XmlReader.Value);
					// An unknown id throws; LoadDefaultSettings catches this and moves on to the
					// next element.
					if(MailSrvProvider==null)
					{
						throw new ArgumentException(String.Format("Unknown Provider '{0}'!", XmlReader.Value));
					}
					// Read parameters
					MailSrvProvider.LoadParameters(XmlReader);
					// The returned object is the shared registry instance, so the parameters just
					// read apply to every caller that uses it.
					return MailSrvProvider;
				}
				throw new ArgumentException("Provider attibute value is not given");
			}
			// Null means the reader was not on a provider element.
			return null;
		}
		
		public static void LoadDefaultSettings(string XmlCommand)
		{
			try
			{
				// The string goes to XmlTextReader's URL constructor, so it is opened as a file
				// path or URI rather than parsed as XML text.
				XmlTextReader textReader = new XmlTextReader(XmlCommand);
				// DTDs are skipped rather than processed.
				textReader.DtdProcessing = DtdProcessing.Ignore;
				LoadDefaultSettings(textReader);
			}
			catch(Exception exp)
			{
				// Any failure, including a missing file, is logged at debug level only.
				MailLogger.Debug("MailSrvProvider::LoadDefaultSettings", exp.Message);
			}
		}
		
		public static void LoadDefaultSettings(XmlReader XmlReader)
		{
			if(XmlReader==null)
			{
				return;
			}
			try
			{
				// Each provider element is handled on its own: a failing one is logged and reading
				// goes on. A malformed document ends the loop through the outer catch.
				while(XmlReader.Read())
				{
					if(IsMailSrvProviderNode(XmlReader))
					{
						try
						{
							ReadMailSrvProvider(XmlReader);
						}
						catch(Exception exp)
						{
							MailLogger.Debug("MailSrvProvider::LoadDefaultSettings", exp.Message);
						}
					}
				}
			}
			catch(Exception exp)
			{
				MailLogger.Debug("MailSrvProvider::LoadDefaultSettings", exp.Message);
			}
		}

		// 1.9.0 Workarounds for task 1.8.0.32
		public static void LoadDefaultSettings()
		{
			// All exceptions here are swallowed without logging.
			try
			{
				// search for settings file name
				string path = Path.Combine(MailMigratorConfig.MailMigratorConfigDirectory, DEFAULT_SETTINGS_FILE);
				// A missing settings file is not an error; providers keep the parameters set by
				// their constructors.
				if(File.Exists(path))
				{
					using(StreamReader reader = new StreamReader(path))
					{
						// create reader 
						XmlTextReader textReader = new XmlTextReader(reader);
						textReader.DtdProcessing = DtdProcessing.Ignore;
						// read services
						LoadDefaultSettings(textReader);
					}
				}
			}
			catch(Exception)
			{
			}
		}
		
		
		public static bool HasBackupProvidersWithBackupAccount
		{
			get
			{
				// Check for backup account capability of service
				for(int i=0; i<ProvidersCount; i++)
				{
					// True when any registered provider has the BackupAccounts flag.
					if(GetMailSrvProvider(i).CanBackupAccounts)
					{
						return true;
					}
				}
				return false;
			}
		}
		#endregion

		#region Process mail servers
		public static void StopRegistedMailServers()
		{
			// Enumerate all available mail servers provider
			for(int i=0; i<ProvidersCount;i++)
			{
				// Each provider is stopped inside its own try, so one failure does not skip the
				// rest; StopMailServer also catches and logs internally.
				try
				{
					// Stop mail srv provider
					GetMailSrvProvider(i).StopMailServer();
				}
				catch(Exception e)
				{
					MailLogger.IgnoreError(e);
				}
			}
		}
		#endregion

		#region Protected Programm item in task LOCAL-10857 for mail migrator
		public MailSrvProviderFlags MailSrvProviderFlags
		{
			get
			{
				return m_flags;
			}
		}

		public bool CanBackupMessages
		{
			get
			{
				// Each Can property tests whether any bit of one flag value is set in the
				// provider's flags.
				return (m_flags&MailSrvProviderFlags.BackupMessages)!=0;
			}
		}
		
		public bool CanRestoreMessages
		{
			get
			{
				return (m_flags&MailSrvProviderFlags.RestoreMessages)!=0;
			}
		}
		
		public bool CanBackupAccounts
		{
			get
			{
				return (m_flags&MailSrvProviderFlags.BackupAccounts)!=0;
			}
		}
		
		public bool CanRestoreAccounts
		{
			get
			{
				return (m_flags&MailSrvProviderFlags.RestoreAccounts)!=0;
			}
		}
		
		public bool CanCheckAccount
		{
			get
			{
				return (m_flags&MailSrvProviderFlags.CheckAccount)!=0;
			}
		}
		
		/// <summary>
		/// Always throws, so the public operations below never reach their Do method for a
		/// capability the flags lack.
		/// </summary>
		protected void CapabilityNotSupported(string Capability)
		{
			throw new MailSrvProviderException(String.Format("Capability {0} does not supported by {1} provider", Capability, IdString));
		}
		#endregion

		#region Feature #50900 Migrator: enhance logging
		#region public functions BackupAccounts(AccountMng) / RestoreAccounts(AccountMng)
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		public void BackupAccounts(CAccountMng AccountMng)
		{
			// The capability check sits outside the try, so an unsupported call throws without the
			// error logging below.
			if(!CanBackupAccounts)
			{
				CapabilityNotSupported("Backup Accounts");
			}
			try
			{
				MailLogger.Debug("MailProvider::BackupAccounts on provider {0}", DisplayName);
				// BUG #50900 stop button doesn't cancel backup process->
				int startCounter = AccountMng.Count;
				// <-BUG #50900
				LogDumpAccountsStarted();
				// The Do method adds entries to AccountMng, and the count difference around it is
				// what gets logged. Example: 3 entries before and 8 after logs 5.
				DoBackupAccounts(AccountMng);
				// BUG #50900 stop button doesn't cancel backup process->
				LogDumpAccounts(AccountMng.Count-startCounter);
				// <-BUG #50900
				LogDumpAccountsFinished();
			}
			catch(Exception e)
			{
				MailLogger.HandleException(e, false, true);
				MailLogger.Error("MailProvider::BackupAccounts", e.Message);
				// After logging, the caller still receives the original exception with its stack.
				throw;
			}
		}

		/// <summary>
		/// Subclasses that set BackupAccounts override this; the base throws
		/// NotImplementedException.
		/// </summary>
		protected virtual void DoBackupAccounts(CAccountMng AccountMng)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		public void RestoreAccounts(CAccountMng AccountMng)
		{
			if(!CanRestoreAccounts)
			{
				CapabilityNotSupported("Restore Accounts");
			}
			try
			{
				MailLogger.Debug("MailProvider::RestoreAccounts on provider {0}", DisplayName);
				// Unlike BackupAccounts, this call has no start/finish logging and no null check.
				DoRestoreAccounts(AccountMng);
			}
			catch(Exception e)
			{
				MailLogger.Error("MailProvider::RestoreAccounts", e.Message);
				throw;
			}
		}

		protected virtual void DoRestoreAccounts(CAccountMng AccountMng)
		{
			throw new NotImplementedException();
		}
		#endregion

		#region public functions RestoreMessage() / BackupMessages(MailAccount, Dumper)
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		public void RestoreMessage(CMailAccount MailAccount, CMailMessage MailMessage)
		{
			if(!CanRestoreMessages)
			{
				CapabilityNotSupported("Restore Mail Messages");
			}
			try
			{
				// MailAccount must be non-null here, as its DisplayName is read before the Do
				// call.
				MailLogger.Debug(String.Format("MailProvider::RestoreMessage {0} on provider {1}", MailAccount.DisplayName, DisplayName));
				DoRestoreMessage(MailAccount, MailMessage);
			}
			catch(Exception e)
			{
				MailLogger.HandleException(e, false, true);
				MailLogger.Error("MailProvider::RestoreMessage", e.Message);
				throw;
			}
		}

		protected virtual void DoRestoreMessage(CMailAccount MailAccount, CMailMessage MailMessage)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		public void BackupMessages(CMailAccount MailAccount, CDumper Dumper)
		{
			// Checks run in the order capability, account, dumper, all before any logging.
			if(!CanBackupMessages)
			{
				CapabilityNotSupported("Backup Mail Messages");
			}
			if(MailAccount==null)
			{
				throw new ArgumentNullException("MailAccount");
			}
			if(Dumper==null)
			{
				throw new ArgumentNullException("Dumper");
			}
			try
			{
				MailLogger.Debug(String.Format("MailProvider::BackupMessages {0} on provider {1}", 
					MailAccount.DisplayName, DisplayName));
				// Start and finish messages bracket the Do call. On failure only the error and
				// admin messages below are written, and the exception is rethrown.
				LogAccountDumpStarted(MailAccount);
				DoBackupMessages(MailAccount, Dumper);
				LogAccountDumpFinished(MailAccount);
			}
			catch(Exception e)
			{
				MailLogger.Error("MailProvider::BackupMessages", e.Message);
				MailLogger.HandleException(e, false, true);
				MailLogger.Error(Translator.Format("ERR_LOADING_MESSAGES", MailAccount.DisplayName, DisplayName), e.Message);
				MailLogger.Admin(Translator.Format("ERR_LOADING_MESSAGES", MailAccount.DisplayName, DisplayName), e.Message);
				throw;
			}
		}

		protected virtual void DoBackupMessages(CMailAccount MailAccount, CDumper Dumper)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		public virtual bool CanCotinueWork(Exception e)
		{
			// Connection and timeout failures, including their subclasses, return false. Any other
			// exception, and null, returns true; subclasses can override to widen the list.
			return !(e is MailSrvProviderConnectException)
				&& !(e is MailSrvProviderTimeOutException);
		}
		#endregion

		#region public function CheckAccount(MailAccount)
		public bool CheckAccount(CMailAccount MailAccount)
		{
			if(!CanCheckAccount)
			{
				CapabilityNotSupported("Check mail account");
			}
			if(MailAccount==null)
			{
				throw new ArgumentNullException("MailAccount");
			}
			bool retVal = false;
			// Any exception from DoCheckAccount is logged and reported as false; only the
			// capability and null checks above throw.
			try
			{
				MailLogger.Debug(String.Format("MailProvider::CheckAccount {0} on Provider {1}", MailAccount.DisplayName, DisplayName));
				retVal = DoCheckAccount(MailAccount);
			}
			catch(Exception e)
			{
				MailLogger.Error("MailProvider::CheckAccount", e.Message);
				retVal = false;
			}
			return retVal;
		}

		protected virtual bool DoCheckAccount(CMailAccount MailAccount)
		{
			throw new NotImplementedException();
		}
		#endregion
		#endregion

		#region public function StopMailServer()
		/// <summary>
		/// 1.9.3
		/// </summary>
		public void StopMailServer()
		{
			try
			{
				MailLogger.Debug(String.Format("MailProvider::StopMailServer '{0}'", DisplayName));
				// The default doStopMailServer does nothing; errors are logged and never rethrown.
				doStopMailServer();
			}
			catch(Exception e)
			{
				MailLogger.Error("MailProvider::StopMailServer", e.Message);
			}
		}

		/// <summary>
		/// Override to stop the provider's server, for example by calling stopMailServerService.
		/// </summary>
		protected virtual void doStopMailServer()
		{
		}

		protected void stopMailServerService(string serviceName)
		{
			// Every exception here, including the argument checks, ends in IgnoreError, so callers
			// never see a failure.
			try
			{
				if(serviceName==null)
				{
					throw new ArgumentNullException("serviceName");
				}
				if(serviceName==String.Empty)
				{
					throw new ArgumentException("serviceName");
				}
				using(ServiceController controller = new ServiceController(serviceName))
				{
					// Only a running service is stopped; in other states the code goes straight to
					// the start-type change.
					if(controller.Status == ServiceControllerStatus.Running)
					{
						MailLogger.Debug("Stopping service", serviceName);
						controller.Stop(); 
						// TimeSpan(0,0,30,0) is 30 minutes. If the service has not stopped by
						// then, WaitForStatus throws and the start-type change is skipped.
						controller.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0,0,30,0)); 
						MailLogger.Admin(Translator.Format("SERVICE_STOPPED", serviceName));
					}
					IntPtr manager, service;
					MailLogger.Debug("Change startup up of service", serviceName); 
					// Null pointers select the local machine and its default service database.
					manager = OpenSCManager(IntPtr.Zero, IntPtr.Zero, SC_MANAGER_ALL_ACCESS);
					if(manager == IntPtr.Zero)
					{ 
						// The parameterless Win32Exception reads the last Win32 error left by the
						// failed call.
						throw new System.ComponentModel.Win32Exception(); 
					}
					try
					{
						// Uses the service name as resolved by ServiceController.
						service = OpenService(manager, controller.ServiceName, SC_MANAGER_ALL_ACCESS);
						if(service == IntPtr.Zero)
						{
							throw new System.ComponentModel.Win32Exception();
						}
						try
						{
							// Only the start type changes. SERVICE_NO_CHANGE and the null
							// arguments keep the service type, error control, path, group,
							// dependencies, account, password and display name.
							if(!ChangeServiceConfig(service,
								SERVICE_NO_CHANGE,
								SERVICE_DEMAND_START,
								SERVICE_NO_CHANGE,
								null,
								null,
								IntPtr.Zero,
								null,
								null,
								null,
								null))
							{
								throw new System.ComponentModel.Win32Exception();
							}
							MailLogger.Admin(Translator.Format("SERVICE_CHANGED", serviceName));
						}
						finally
						{
							// Handles are closed in reverse order of opening, each in a finally so
							// that a failure still releases them.
							CloseServiceHandle(service);
						}
					}
					finally
					{
						CloseServiceHandle(manager);
					}
				}
			}
			catch(Exception e)
			{
				MailLogger.IgnoreError(e);
			}
		}
		#endregion
		
		#region Configurable parameters
		public int ParameterCount
		{
			get
			{
				return m_parameters.Count;
			}
		}
		
		/// <summary>
		/// Walks the Hashtable keys, whose order is not insertion order but stays the same while
		/// the table is unchanged; for example, Index 2 returns the third key. A negative Index
		/// gives the first key, and an Index at or past Count throws IndexOutOfRangeException.
		/// </summary>
		public string ParameterName(int Index)
		{
			foreach(string Name in m_parameters.Keys)
			{
				if(Index<=0)
				{
					return Name;
				}
				Index--;
			}
			throw new IndexOutOfRangeException();
		}

		public string ParameterValue(int Index)
		{
			// Goes through ParameterName, so it shares its order and index rules.
			return (String)m_parameters[ParameterName(Index)];
		}
		
		protected string GetParameterValue(string ParameterName)
		{
			// Null means the parameter is unknown; a stored null value also yields null.
			if(m_parameters.Contains(ParameterName))
			{
				return (String)m_parameters[ParameterName];
			}
			return null;
		}

		/// <summary>
		/// Overwrites an existing name or adds a new one, writing a debug log line each time.
		/// </summary>
		protected void SetParameterValue(string ParameterName, string ParameterValue)
		{
			MailLogger.Debug(String.Format("Set Parameter {0} = {1} for {2}", ParameterName, ParameterValue, GetType().Name));
			if(m_parameters.Contains(ParameterName))
			{
				m_parameters[ParameterName] = ParameterValue;
				return;
			}
			m_parameters.Add(ParameterName, ParameterValue);
		}
		
		public void LoadParameters(XmlReader XmlReader)
		{
			// Only names already in the table are read from the reader's attributes, and other
			// attributes are ignored. Each index is resolved anew, and overwriting a value leaves
			// the key set unchanged.
			for(int i=0; i<ParameterCount; i++)
			{
				if(XmlReader.MoveToAttribute(ParameterName(i)))
				{
					SetParameterValue(ParameterName(i), XmlReader.Value);
				}
			}
		}

		public void LoadParameters(string[] ParameterNames, string[] ParameterValues)
		{
			// Null arrays or arrays of different lengths make the call do nothing. Otherwise
			// values are set by name, and new names are added.
			if(ParameterNames!=null&&ParameterValues!=null&&ParameterNames.Length==ParameterValues.Length)
			{
				// 22.11.2003 Bug fix for "copy&paste" execption // change index to key for parameter names
				for(int i=0; i<ParameterNames.Length; i++)
				{
					SetParameterValue(ParameterNames[i], ParameterValues[i]);
				}
			}
		}
		#endregion

		#region Feature #50900 Migrator: enhance logging
		#region protected void LogAccountDumpStarted(ShortName)
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogAccountDumpStarted(CMailAccount MailAccount)
		{
			// Each log helper formats a Translator resource key with display names. MailAccount
			// must be non-null wherever it is passed.
			MailLogger.Admin( Translator.Format("MAIL_ACCOUNT_BACKUP_STARTED", MailAccount.DisplayName, DisplayName));
		}
		#endregion

		#region protected void LogAccountDumpFinished(ShortName)
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogAccountDumpFinished(CMailAccount MailAccount)
		{
			MailLogger.Admin( Translator.Format("MAIL_ACCOUNT_BACKUP_FINISHED", MailAccount.DisplayName, DisplayName));
		}
		#endregion
		#endregion

		#region Feature #50900 Migrator: enhance logging
		#region protected void LogConnectStarted()
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogConnectStarted()
		{
			MailLogger.Info( Translator.Format("CONNECT_TO_SERVER_STARTED", DisplayName));
		}
		#endregion

		#region protected void LogDumpAccountsStarted() / LogDumpAccountsFinished() / LogDumpAccounts(Count)
		/// <summary>
		/// Programm item in task LOCAL-10857 for mail migrator
		/// </summary>
		protected void LogDumpAccountsStarted()
		{
			MailLogger.Info( Translator.Format("MAIL_BACKUPACCOUNTS_STARTED", DisplayName));
		}
		
		/// <summary>
		/// Programm item in task LOCAL-10857 for mail migrator
		/// </summary>
		protected void LogDumpAccountsFinished()
		{
			MailLogger.Info( Translator.Format("MAIL_BACKUPACCOUNTS_FINISHED", DisplayName));
		}
		
		/// <summary>
		/// Programm item in task LOCAL-10857 for mail migrator
		/// </summary>
		protected void LogDumpAccounts(int Count)
		{
			// Written at admin level, unlike the info-level start and finish messages around it.
			MailLogger.Admin(Translator.Format("MAIL_BACKUPACCOUNTS", Count, DisplayName));
		}
		#endregion
		
		#region protected void LogConnectFinished()
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogConnectFinished()
		{
			MailLogger.Info( Translator.Format("CONNECT_TO_SERVER_FINISHED", DisplayName));
		}
		#endregion
		#region protected void LogDisconnect()
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogDisconnect()
		{
			MailLogger.Info( Translator.Format("DISCONNECT_FROM_SERVER", DisplayName));
		}
		#endregion

		#region protected void LogMessageCount(MessageCount, ShortName)
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogMessageCount(int MessageCount, CMailAccount MailAccount)
		{
			// Arguments follow the resource's placeholders: count, then account, then provider.
			MailLogger.Info( Translator.Format("MESSAGES_COUNT", MessageCount, MailAccount.DisplayName, DisplayName));
		}
		#endregion

		#region protected void LogMessageReaded(MessageNumber, ShortName)
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogMessageReaded(int MessageNumber, CMailAccount MailAccount)
		{
			MailLogger.Info( Translator.Format("READ_MESSAGE_FINISHED", MessageNumber, MailAccount.DisplayName, DisplayName));
		}
		#endregion

		// Feature #71292: Migrator: more descriptive error messages
		#region protected void LogAuthenticationFailed(ShortName)
		/// <summary>
		/// Feature #71292: Migrator: more descriptive error messages
		/// </summary>
		protected void LogAuthenticationFailed(CMailAccount MailAccount)
		{
			// The provider name comes before the account name here, the reverse of the
			// message-count helpers.
			MailLogger.Error( Translator.Format("ERR_AUTHENTICATION_FAILED", DisplayName, MailAccount.DisplayName));
		}
		#endregion

		#region protected void LogConneciotnFailed()
		/// <summary>
		/// Feature #71292: Migrator: more descriptive error messages
		/// </summary>
		protected void LogConneciotnFailed()
		{
			MailLogger.Error( Translator.Format("ERR_MAIL_SERVER_CONNECTION_FAILED", DisplayName));
		}
		
		
		/// <summary>
		/// Feature #71292: Migrator: more descriptive error messages
		/// </summary>
		protected void LogReadTimeout()
		{
			// This message and the two TCP messages below take no arguments, so they do not name
			// the provider.
			MailLogger.Error(Translator.GetString("ERR_READ_TIMEOUT"));
		}
		#endregion

		#region protected void LogErrorTcpReadData()
		/// <summary>
		/// Feature #71292: Migrator: more descriptive error messages
		/// </summary>
		protected void LogErrorTcpReadData()
		{
			MailLogger.Error( Translator.GetString("ERR_TCP_READ_DATA"));
		}
		#endregion

		#region protected void LogErrorTcpWriteData()
		/// <summary>
		/// Feature #71292: Migrator: more descriptive error messages
		/// </summary>
		protected void LogErrorTcpWriteData()
		{
			MailLogger.Error(Translator.GetString("ERR_TCP_WRITE_DATA"));
		}
		#endregion

		#region protected void LogReadMessageFailed(MessageNumber, ShortName)
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogReadMessageFailed(int MessageNumber, CMailAccount MailAccount)
		{
			// Message number, then provider, then account, matching the authentication message's
			// provider-first order.
			MailLogger.Error( Translator.Format("ERR_READ_MESSAGE_FAILED", MessageNumber, DisplayName, MailAccount.DisplayName));
		}
		#endregion

		#region protected void LogMessageCountFailed(ShortName)
		/// <summary>
		/// Feature #50900 Migrator: enhance logging
		/// </summary>
		protected void LogMessageCountFailed(CMailAccount MailAccount)
		{
			MailLogger.Error( Translator.Format("ERR_GET_MESSAGE_COUNT", MailAccount.DisplayName, DisplayName));
		}
		#endregion
		#endregion

		#region Feature #57365: Trace enhancements
		#region protected void LogAccountFound(MailAccount)
		/// <summary>
		/// Feature #57365: Debug migrator
		/// </summary>
		protected void LogAccountFound(CMailAccount MailAccount)
		{
			// Debug-only traces use plain formatted text rather than Translator resources.
			MailLogger.Debug(String.Format("Found mail account {0}", MailAccount.DisplayName));
		}
		#endregion

		#region protected void LogMailGroupFound(MailAccount)
		/// <summary>
		/// Feature #57365: Debug migrator
		/// </summary>
		protected void LogMailGroupFound(CMailAccount MailAccount)
		{
			MailLogger.Debug(String.Format("Found mail group {0}", MailAccount.DisplayName));
		}
		#endregion
		#region protected void LogMailListFound(MailAccount)
		/// <summary>
		/// Feature #57365: Debug migrator
		/// </summary>
		protected void LogMailListFound(CMailAccount MailAccount)
		{
			MailLogger.Debug(String.Format("Found mail list {0}", MailAccount.DisplayName));
		}
		#endregion
		#endregion
	}
}
