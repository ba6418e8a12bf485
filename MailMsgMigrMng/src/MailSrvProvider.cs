/*
 * Keeps one shared, priority-ordered registry of mail server provider plugins, and the base class
 * each plugin extends to back up and restore accounts and messages. LoadMailProviders scans a
 * directory for assemblies, creates one instance of each concrete subclass, and inserts it by
 * descending Priotity. It then applies default parameters from the configured XML to those shared
 * instances. Public operations check a capability flag, log, and delegate to protected Do*
 * overrides, which throw NotSupportedException unless a subclass replaces them. Parameter writes
 * go through SetParameterValue, and BeginUpdate/EndUpdate batch them so doSettingsChanged runs
 * once after the outermost update ends.
 */
using System;
using ForeignMigratorCore;
using System.Collections;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Text;
using System.ServiceProcess;
using System.ComponentModel;
using System.Threading;
using System.Net.Sockets;
using System.Xml.XPath;
using System.Runtime.InteropServices;


namespace MailMsgMigrMng
{
	public abstract class MailSrvProvider
	{
		/// <summary>
		/// Parameter and XML attribute names; PROVIDER_PORT and P_ServerPort share the value
		/// "Port", so both address the same entry in m_parameters.
		/// </summary>
		public const string PROVIDER_PORT = "Port";
		public const string PROVIDER_LOGIN = "SysLogin";
		public const string PROVIDER_PASSWORD = "SysPassword";
		public const string PROVIDER_SERVICENAME = "Service";

		public const string P_ServerName = "Address";
		public const string P_ServerPort = "Port";
		public const string P_Timeout = "Timeout";
		public const string P_LogginOn = "ProtocolLog";
		public const string P_LoginPassword = "LoginPassword";
		public const string P_LoginName = "LoginName";

		/// <summary>
		/// ReadMailSrvProvider looks for an element with this name and looks up its provider by the
		/// attribute named in NodeAttr_Provider, compared to IdString ignoring case.
		/// </summary>
		public const string Node_MailSrvProvider = "Provider";
		public const string NodeAttr_Provider = "idString";

		public const string MAIL_PROVIDER_POP3 = "POP3";
		public const string MAIL_PROVIDER_IMAP4 = "IMAP4";
		public const string MAIL_PROVIDER_MAILENABLE = "MailEnable";
		public const string MAIL_PROVIDER_SMTP = "SMTP";
		public const string MAIL_PROVIDER_SMARTER_MAIL = "SmarterMail";
		public const string MAIL_PROVIDER_SMARTER_MAIL4 = "SmarterMail4";
		public const string MAIL_PROVIDER_QUASAZO  = "QuasazoMailServer";
		public const string MAIL_PROVIDER_IMAIL = "IMail";
		public const string MAIL_PROVIDER_HMAIL3 = "hMail3";
		public const string MAIL_PROVIDER_HMAIL4 = "hMail4";
		public const string MAIL_PROVIDER_MDAEMON   = "MDaemon";
		public const string MAIL_PROVIDER_MSEXCHANGE = "Microsoft Exchange 2003";
		public const string MAIL_PROVIDER_COMMUNIGATEPRO = "Communigate Pro";

		/// <summary>
		/// loadProvider orders providers by these values, highest first; stopMailServerService also
		/// reuses HIGH_PRIORITY as a 30-minute wait.
		/// </summary>
		public const int LOW_PRIORITY = 1;
		public const int NORMAL_PRIORITY = 15;
		public const int HIGH_PRIORITY = 30;
		public const int VERYHIGH_PRIORITY = 50;

		/// <summary>
		/// Capability bits fixed at construction and tested by the Can* properties before each
		/// operation runs.
		/// </summary>
		private MailSrvProviderFlags m_flags;
		/// <summary>
		/// Parameter name to string value; the Hashtable's own key enumeration order defines the
		/// indexes used by ParameterName and ParameterValue.
		/// </summary>
		private Hashtable m_parameters;
		/// <summary>
		/// Shared by all instances, null until the first provider loads, and kept sorted by
		/// descending Priotity.
		/// </summary>
		private static ArrayList m_providers = null;

		public abstract string IdString {get;}
		public abstract bool Installed {get;}
		public abstract string Version {get;}
		public abstract string DisplayName {get;}
		public abstract int Priotity {get;}
		public abstract void CloseObjects();

		/// <summary>
		/// Parameters start empty; a subclass must add each name through SetParameterValue, because
		/// LoadParameters(XmlReader) only reads attributes for names already present.
		/// </summary>
		public MailSrvProvider(MailSrvProviderFlags MailSrvProviderFlags)
		{
			m_flags = MailSrvProviderFlags;
			m_parameters = new Hashtable();
		}
		
		/// <summary>
		/// Defaults to Installed; GetProvider and StopRegistedMailServers filter on this when asked
		/// for available providers only.
		/// </summary>
		public virtual bool Available
		{
			get
			{
				return Installed;
			}
		}

		/// <summary>
		/// Long operations can call this between steps; when a break is requested it logs to the
		/// admin log and then throws, which unwinds the running operation.
		/// </summary>
		public static void CheckBreak()
		{
			if ( MailMigratorMng.WantBreakProcess() )
			{
				MailLogger.Admin(Translator.GetString("ERR_USER_BREAK"));
				throw new MailSrvProviderUserBreakException(Translator.GetString("ERR_USER_BREAK"));
			}
		}
		/// <summary>
		/// Reports zero before any provider has been loaded, rather than throwing.
		/// </summary>
		public static int ProvidersCount
		{
			get
			{
				if ( m_providers == null )
				{
					return 0;
				}
				return m_providers.Count;
			}
		}

		/// <summary>
		/// Throws IndexOutOfRangeException when nothing is loaded; an out-of-range index on a
		/// loaded list throws from ArrayList. With Available true, an unavailable provider gives
		/// null rather than the next entry.
		/// </summary>
		public static MailSrvProvider GetProvider(int Index,bool Available)
		{
			if ( m_providers == null )
			{
				throw new IndexOutOfRangeException();
			}
			MailSrvProvider msp = (MailSrvProvider)m_providers[Index];
			if ( Available && !msp.Available )
			{
				msp = null;
			}
			return msp;
		}

		/// <summary>
		/// Linear, case-insensitive search by IdString. A null or empty id, an unknown id and a
		/// found but unavailable provider all return null, so callers cannot tell these cases
		/// apart.
		/// </summary>
		public static MailSrvProvider GetProvider(string IdString,bool Available)
		{
			if ( IdString == null || IdString == String.Empty )
			{
				return null;
			}
			for (int i = 0; i<ProvidersCount;i++)
			{
				MailSrvProvider msp = MailSrvProvider.GetProvider(i,false);
				if ( String.Compare(msp.IdString,IdString,true) == 0 )
				{
					if ( Available && !msp.Available )
					{
						msp = null;
					}
					return msp;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches the exact runtime type, so a subclass of an already loaded provider type still
		/// counts as a separate provider.
		/// </summary>
		private static bool isProviderLoaded(Type t)
		{
			if ( m_providers != null )
			{
				foreach( object item in m_providers )
				{
					if ( item.GetType() == t )
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The type needs a parameterless constructor for Activator. Any failure during creation or
		/// insertion is logged and that type is skipped, so one faulty plugin does not stop the
		/// others from loading.
		/// </summary>
		private static void loadProvider(Type type)
		{
			if ( isProviderLoaded(type) )
			{
				return;
			}
			MailLogger.Debug("Found MailProvider type",type.FullName);
			try
			{
				MailSrvProvider msProvider = (MailSrvProvider) System.Activator.CreateInstance(type);
				if ( m_providers == null )
				{
					m_providers = new ArrayList();
				}
				// i is declared outside the loop so it stays as the insertion point: the first
				// provider with lower priority. For priorities [50,15,1], a new 15 stops at index
				// 2 and the list becomes [50,15,15,1], so equal priorities keep load order. If no
				// provider is lower, i equals the count and the new one is appended.
				int i;
				for (i = 0;i < ProvidersCount;i++)
				{
					if ( msProvider.Priotity > MailSrvProvider.GetProvider(i,false).Priotity )
					{
						break;
					}
				}
				m_providers.Insert(i,msProvider);
				MailLogger.Debug( String.Format("RegisterProvider {0}. Capability: {1}",
					msProvider.IdString,msProvider.MailSrvProviderFlags.ToString()));
			}
			catch( Exception exc)
			{
				MailLogger.HandleException(exc,false,true);
			}
		}

		/// <summary>
		/// Does nothing when configuration disables loading; a null or empty directory falls back
		/// to the configuration directory. Reload clears the list, so every type is created again;
		/// without it isProviderLoaded skips types already present. A failing file is logged and
		/// the next file is tried.
		/// </summary>
		public static void LoadMailProviders(string MailProviderDir,bool reload)
		{
			if ( MailMigratorConfig.DoNotLoadProviders )
			{
				return;
			}
			try
			{
				if ( MailProviderDir == null || MailProviderDir == String.Empty )
				{
					MailProviderDir = MailMigratorConfig.MailMigratorConfigDirectory;
				}
				if ( reload )
				{
					m_providers = null;
				}
				string[] files=Directory.GetFiles(MailProviderDir,"*mailsrvprovider.dll");
				foreach( string file in files )
				{
					try
					{
						MailLogger.Debug("Load assembly "+file);
						Assembly a = AssemblyLoader.LoadAssembly(file);
						foreach (Type type in a.GetTypes())
						{
							// Only concrete types strictly derived from this class qualify;
							// IsSubclassOf is false for MailSrvProvider itself.
							if ( !type.IsAbstract && type.IsSubclassOf(typeof(MailSrvProvider)) )
							{
								loadProvider(type);
							}
						}
					}
					catch ( Exception e)
					{
						MailLogger.Error("MailProvider::LoadMailProviders failed!",e.Message);
					}
				}
				// Runs after all assemblies load, so the default parameters can reach every
				// provider just registered.
				LoadDefaultSettings();
			}
			catch ( Exception e)
			{
				MailLogger.Error("MailProvider::LoadMailProviders failed!",e.Message);
			}
		}

		/// <summary>
		/// True only on a start element; an end element with the same name does not match.
		/// </summary>
		public static bool IsMailSrvProviderNode(XmlReader XmlReader)
		{
			if ( XmlReader == null )
			{
				throw new ArgumentNullException("XmlReader");
			}
			return XmlReader.NodeType == XmlNodeType.Element && XmlReader.Name == Node_MailSrvProvider;
		}

		/// <summary>
		/// Returns the shared registered instance, updated in place from the element's attributes,
		/// not a new object. Returns null when the reader is not on a provider element, and throws
		/// ArgumentException when the id attribute is missing or names no loaded provider.
		/// </summary>
		public static MailSrvProvider ReadMailSrvProvider(XmlReader XmlReader)
		{
			if ( IsMailSrvProviderNode(XmlReader) )
			{
				if ( XmlReader.MoveToAttribute(NodeAttr_Provider) )
				{
					MailSrvProvider msp = MailSrvProvider.GetProvider(XmlReader.Value,false);
					if ( msp == null)
					{
						throw new ArgumentException( String.Format("Unknown Provider '{0}'!",XmlReader.Value));
					}
					msp.LoadParameters(XmlReader);
					return msp;
				}
				throw new ArgumentException("Provider idString attribute is not given");
			}
			return null;
		}

		/// <summary>
		/// XmlTextReader(string) treats the argument as a file path or URL to read, not as inline
		/// XML text. Any failure is logged and not rethrown.
		/// </summary>
		public static void LoadDefaultSettings(string XmlCommand)
		{
			try
			{
				XmlTextReader xmlReader = new XmlTextReader(XmlCommand);
				xmlReader.DtdProcessing = DtdProcessing.Ignore;
				LoadDefaultSettings(xmlReader);
			}
			catch ( Exception e)
			{
				MailLogger.HandleException(e,false,true);
			}
		}

		/// <summary>
		/// A failure on one provider element is logged and the scan continues; a failure from the
		/// reader itself ends the scan, and both are logged without rethrowing.
		/// </summary>
		public static void LoadDefaultSettings(XmlReader XmlReader)
		{
			if ( XmlReader == null )
			{
				return;
			}
			try
			{
				while( XmlReader.Read() )
				{
					if ( IsMailSrvProviderNode(XmlReader) )
					{
						try
						{
							ReadMailSrvProvider(XmlReader);
						}
						catch ( Exception e )
						{
							MailLogger.HandleException(e,false,true);
						}
					}
				}
			}
			catch  ( Exception e )
			{
				MailLogger.HandleException(e,false,true);
			}
		}

		/// <summary>
		/// ProviderParameters holds inline XML, so it is wrapped in a StringReader; a null or empty
		/// value leaves all parameters unchanged.
		/// </summary>
		public static void LoadDefaultSettings()
		{
			try
			{
				if ( MailMigratorConfig.ProviderParameters != null && 
					MailMigratorConfig.ProviderParameters != String.Empty )
				{
					using (StringReader sr = new StringReader(MailMigratorConfig.ProviderParameters))
					{
						XmlTextReader xmlReader = new XmlTextReader(sr);
						xmlReader.DtdProcessing = DtdProcessing.Ignore;
						LoadDefaultSettings(xmlReader);
					}
				}
			}
			catch ( Exception e )
			{
				MailLogger.HandleException(e,false,true);
			}
		}

		/// <summary>
		/// Only providers that report Available are stopped. A failure for one provider is ignored
		/// so the rest are still tried.
		/// </summary>
		public static void StopRegistedMailServers()
		{
			for (int i = 0; i < ProvidersCount ; i++)
			{
				try
				{
					MailSrvProvider msp = GetProvider(i,true);
					if ( msp != null )
					{
						msp.StopMailServer();
					}
				}
				catch ( Exception e)
				{
					MailLogger.IgnoreError(e);
				}
			}

		}

		public MailSrvProviderFlags MailSrvProviderFlags
		{
			get
			{
				return m_flags;
			}
		}

		/// <summary>
		/// Each Can* property tests one bit of the flags given to the constructor.
		/// </summary>
		public bool CanBackupMessages
		{
			get
			{
				return (m_flags & MailSrvProviderFlags.BackupMessages) !=0;
			}
		}

		public bool CanRestoreMessages
		{
			get
			{
				return (m_flags & MailSrvProviderFlags.RestoreMessages) !=0;
			}
		}

		public bool CanBackupAccounts
		{
			get
			{
				return (m_flags & MailSrvProviderFlags.BackupAccounts) !=0;
			}
		}

		public bool CanRestoreAccounts
		{
			get
			{
				return (m_flags & MailSrvProviderFlags.RestoreAccounts) !=0;
			}
		}

		public bool CanCheckAccount
		{
			get
			{
				return (m_flags & MailSrvProviderFlags.CheckAccount) !=0;
			}
		}

		/// <summary>
		/// Always throws, so callers that invoke it never reach their Do* call.
		/// </summary>
		protected void CapabilityNotSupported(string Capability)
		{
			throw new MailSrvProviderException(String.Format("Capability {0} does not supported by {1} provider",
				Capability,IdString));
		}

		/// <summary>
		/// The account count before and after DoBackupAccounts gives the number added, e.g. 10
		/// before and 14 after logs 4. Any failure is logged and rethrown to the caller.
		/// </summary>
		public void BackupAccounts(CAccountMng AccountMng)
		{
			if ( !CanBackupAccounts )
			{
				CapabilityNotSupported("Backup Accounts");
			}

			try
			{
				MailLogger.Debug("MailProvider::BackupAccounts on provider {0}",DisplayName);
				int MudCount = AccountMng.Count;
				LogDumpAccountsStarted();
				DoBackupAccounts(AccountMng);

				LogDumpAccounts(AccountMng.Count-MudCount);
				LogDumpAccountsFinished();
			}
			catch( Exception e)
			{
				MailLogger.HandleException(e,false,true);
				MailLogger.Error("MailProvider::BackupAccounts",e.Message);
				throw;
			}
		}

		/// <summary>
		/// Default for providers without this capability; a subclass that sets BackupAccounts must
		/// override it.
		/// </summary>
		protected virtual void DoBackupAccounts(CAccountMng AccountMng)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Failures are logged and rethrown, like BackupAccounts.
		/// </summary>
		public void RestoreAccounts(CAccountMng AccountMng)
		{
			if ( !CanRestoreAccounts )
			{
				CapabilityNotSupported("Restore Accounts");
			}
			try
			{
				MailLogger.Debug("MailProvider::RestoreAccounts on provider {0}",DisplayName);
				DoRestoreAccounts(AccountMng);
			}
			catch ( Exception e )
			{
				MailLogger.Error("MailProvider::RestoreAccounts",e.Message);
				throw;
			}
		}

		protected virtual void DoRestoreAccounts(CAccountMng AccountMng)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Checks the capability first, then logs and rethrows any failure from DoRestoreMessage.
		/// </summary>
		public void RestoreMessage(CMailAccount MailAccount,CMailMessage MailMessage)
		{
			if ( !CanRestoreMessages )
			{
				CapabilityNotSupported("Restore Mail Messages");
			}
			try
			{
				MailLogger.Debug(String.Format("MailProvider::RestoreMessage {0} on provider {1}", 
					MailAccount.DisplayName,DisplayName));
				DoRestoreMessage(MailAccount,MailMessage);
			}
			catch ( Exception e )
			{
				MailLogger.HandleException(e,false,true);
				MailLogger.Error("MailProvider::RestoreMessage",e.Message);
				throw;
			}
		}

		protected virtual void DoRestoreMessage(CMailAccount MailAccount, CMailMessage MailMessage)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The capability check comes before the null checks, so an unsupported provider throws
		/// MailSrvProviderException even when the arguments are null.
		/// </summary>
		public void BackupMessages(CMailAccount MailAccount,CDumper Dumper)
		{
			if ( !CanBackupMessages )
			{
				CapabilityNotSupported("Backup Mail Messages");
			}
			if ( MailAccount == null )
			{
				throw new ArgumentNullException("MailAccount");
			}

			if ( Dumper == null )
			{
				throw new ArgumentNullException("Dumper");
			}
			try
			{
				MailLogger.Debug(String.Format("MailProvider::BackupMessages {0} on provider {1}", 
					MailAccount.DisplayName,DisplayName));
				LogAccountDumpStarted(MailAccount);
				DoBackupMessages(MailAccount,Dumper);
				LogAccountDumpFinished(MailAccount);
			}
			catch ( Exception e )
			{
				MailLogger.Error("MailProvider::BackupMessages",e.Message);
				MailLogger.HandleException(e,false,true);
				MailLogger.Error(Translator.Format("ERR_LOADING_MESSAGES",
					MailAccount.DisplayName,DisplayName ),e.Message);
				MailLogger.Admin(Translator.Format("ERR_LOADING_MESSAGES",
					MailAccount.DisplayName,DisplayName ),e.Message);
				throw;
			}
		}

		protected virtual void DoBackupMessages(CMailAccount MailAccount,CDumper Dumper)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Connection and timeout failures stop further work; any other exception, including the
		/// other MailSrvProviderException kinds, lets the caller go on to the next item.
		/// </summary>
		public virtual bool CanCotinueWork(Exception e)
		{
			return !( e is MailSrvProviderConnectException ) && !(e is MailSrvProviderTimeOutException);
		}

		/// <summary>
		/// Unlike the other operations, failures inside DoCheckAccount are logged and reported as
		/// false. The capability and null checks sit outside the try, so those still throw.
		/// </summary>
		public bool CheckAccount(CMailAccount MailAccount)
		{
			if ( !CanCheckAccount )
			{
				CapabilityNotSupported("Check mail account");
			}
			if ( MailAccount == null )
			{
				throw new ArgumentNullException("MailAccount");
			}
			try
			{
				MailLogger.Debug(String.Format("MailProvider::CheckAccount {0} on Provider {1}", 
					MailAccount.DisplayName, DisplayName));
				return DoCheckAccount(MailAccount);
			}
			catch ( Exception e)
			{
				MailLogger.Error("MailProvider::CheckAccount",e.Message);
				return false;
			}
		}

		protected virtual bool DoCheckAccount(CMailAccount MailAccount)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Never throws; any failure from doStopMailServer is only logged.
		/// </summary>
		public void StopMailServer()
		{
			try
			{
				MailLogger.Debug(String.Format("MailProvider::StopMailServer '{0}'",DisplayName));
				doStopMailServer();
			}
			catch( Exception e)
			{
				MailLogger.Error("MailProvider::StopMailServer",e.Message);
			}
		}

		protected virtual void doStopMailServer()
		{
		}

		/// <summary>
		/// The default null means the provider exposes no connection parameters.
		/// </summary>
		public virtual Hashtable GetConnectionParameters()
		{
			return null;
		}

		/// <summary>
		/// connectionParameters must not be null. Each entry is written as [key=`value`], and a
		/// null value appears as &lt;null&gt;.
		/// </summary>
		protected void logConnectionParameters(Hashtable connectionParameters)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("GetConnectionParameters at ");
			sb.Append(DisplayName);
			sb.Append(" :");
			foreach (DictionaryEntry entry in connectionParameters)
			{
				sb.Append(@"[");
				sb.Append(entry.Key.ToString());
				sb.Append("=`");
				if ( entry.Value != null )
				{
					sb.Append(entry.Value.ToString());
				}
				else
				{
					sb.Append("<null>");
				}
				sb.Append("`]");
			}
			MailLogger.Debug("ConnectionParameters",sb.ToString());
		}

		/// <summary>
		/// Stops a running service, then sets its startup type to manual through the service
		/// control manager. Every failure, including a null or empty name, is ignored after
		/// logging, so callers get no error signal.
		/// </summary>
		protected void stopMailServerService(string serviceName)
		{
			try
			{
				if ( serviceName == null )
				{
					throw new ArgumentNullException("serviceName");
				}
				if ( serviceName == String.Empty )
				{
					throw new ArgumentException("serviceName");
				}
				using ( ServiceController netSc = new ServiceController(serviceName) )
				{
					if ( netSc.Status == ServiceControllerStatus.Running )
					{
						MailLogger.Debug("Stopping service",serviceName);
						netSc.Stop();
						// TimeSpan(days, hours, minutes, seconds) gives 30 minutes here. If the
						// service has not stopped by then, WaitForStatus throws and the
						// startup-type change is skipped.
						netSc.WaitForStatus(ServiceControllerStatus.Stopped,
							new TimeSpan(0,0,MailSrvProvider.HIGH_PRIORITY,0));
						MailLogger.Admin(Translator.Format("SERVICE_STOPPED",serviceName));
					}
					MailLogger.Debug("Change startup up of service",serviceName);
					// Get the service on the local machine
					IntPtr pSCM = OpenSCManager(IntPtr.Zero,IntPtr.Zero,SC_MANAGER_ALL_ACCESS);
					// The parameterless Win32Exception reads the last Win32 error, which is kept
					// because the import sets SetLastError.
					if (pSCM == IntPtr.Zero)
					{	
						throw new Win32Exception();
					}
					try
					{
						IntPtr hTest = OpenService(pSCM, netSc.ServiceName, SC_MANAGER_ALL_ACCESS);
						if (hTest == IntPtr.Zero)
						{
							throw new Win32Exception();
						}
						try
						{
							// SERVICE_NO_CHANGE and the null arguments leave every setting except
							// the start type as it was; only the start type becomes demand start.
							if ( !ChangeServiceConfig(hTest,
								SERVICE_NO_CHANGE,
								SERVICE_DEMAND_START,
								SERVICE_NO_CHANGE,
								null,
								null,
								IntPtr.Zero,
								null,//lpDependencies, 
								null,//lpServiceStartName, 
								null,
								null))
							{
								throw new Win32Exception();
							}
							MailLogger.Admin(Translator.Format("SERVICE_CHANGED",serviceName));
						}
						finally
						{
							// The handles are closed in reverse order of opening, and the finally
							// blocks close them even when ChangeServiceConfig fails.
							CloseServiceHandle(hTest);
						}
					}
					finally
					{
						CloseServiceHandle(pSCM);
					}
				}
			}
			catch ( Exception e)
			{
				MailLogger.IgnoreError(e);
			}
		}

		#region ProviderParameters 
		public int ParameterCount
		{
			get
			{
				return m_parameters.Count;
			}
		}

		/// <summary>
		/// Walks the key enumeration each call, so a lookup costs time in proportion to the index.
		/// With three keys, index 1 skips the first key and returns the second. A negative index
		/// returns the first key, and an index at or past the count throws.
		/// </summary>
		public string ParameterName(int Index)
		{
			foreach( string item in m_parameters.Keys )
			{
				if ( Index <= 0 )
				{
					return item;
				}
				Index--;
			}
			throw new IndexOutOfRangeException();
		}

		/// <summary>
		/// Values are stored as strings by SetParameterValue, so the cast holds for entries written
		/// through it.
		/// </summary>
		public string ParameterValue(int Index)
		{
			return (string) m_parameters[ParameterName(Index)];
		}

		#region Config strings properties
		/// <summary>
		/// Returns null both for a missing name and for a name stored with a null value.
		/// </summary>
		protected string GetParameterValue(
			string ParameterName)
		{
			if (m_parameters.ContainsKey( ParameterName)) 
			{
				return (string) m_parameters[ParameterName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Adds the name if missing, otherwise replaces its value. The change hook fires only when
		/// the value really differs, so a new name with a null value is added silently.
		/// </summary>
		protected void SetParameterValue(
			string ParameterName,
			string ParameterValue)
		{
			object orig = null;
			if (m_parameters.ContainsKey(ParameterName)) 
			{
				orig = m_parameters[ParameterName];
				m_parameters[ParameterName] = ParameterValue;
			}
			else 
			{
				m_parameters.Add(ParameterName, ParameterValue);
			}
			if (ParameterValue == null && orig == null) return;
			if (ParameterValue != null && ParameterValue.Equals(orig) ) return;
			MailLogger.Debug(String.Format(
				"Set Parameter {0} = {1} for {2}", 
				ParameterName, ParameterValue, 
				this.GetType().Name));
			changed();
		}
		#endregion

		/// <summary>
		/// Only names already in the table are read from same-named attributes; other attributes
		/// are ignored. The batch makes doSettingsChanged run at most once, even if EndUpdate is
		/// reached after an exception.
		/// </summary>
		public void LoadParameters(XmlReader XmlReader)
		{
			BeginUpdate();
			try
			{
				for(int i=0;i<ParameterCount;i++)
				{
					if ( XmlReader.MoveToAttribute(ParameterName(i)))
					{
						SetParameterValue(ParameterName(i),XmlReader.Value);
					}
				}
			}
			finally
			{
				EndUpdate();
			}
		}
		/// <summary>
		/// Null arrays or arrays of different lengths leave the parameters unchanged without any
		/// error.
		/// </summary>
		public void LoadParameters(string[] ParameterNames, string[] ParameterValues)
		{
			if ( ParameterNames != null && ParameterValues != null && ParameterNames.Length == ParameterValues.Length )
			{
				BeginUpdate();
				try
				{
					for(int i=0;i<ParameterNames.Length;i++)
					{
						SetParameterValue(ParameterNames[i],ParameterValues[i]);
					}
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		/// <summary>
		/// Nesting depth of BeginUpdate calls, and whether a change is waiting for the outermost
		/// EndUpdate.
		/// </summary>
		private int m_lockCount = 0;
		private	bool m_wasChanged = false;

		/// <summary>
		/// Each call must be paired with EndUpdate; while the depth is above zero, changes are only
		/// recorded.
		/// </summary>
		public void BeginUpdate()
		{
			m_lockCount++;
		}

		/// <summary>
		/// A depth at or below zero counts as unlocked, so an extra EndUpdate still flushes a
		/// pending change.
		/// </summary>
		public void EndUpdate()
		{
			m_lockCount--;
			updateSettings();
		}

		protected void changed()
		{
			m_wasChanged = true;
			updateSettings();
		}

		/// <summary>
		/// The pending flag is cleared only after the hook returns, so if doSettingsChanged throws
		/// the change stays pending and is retried on the next update.
		/// </summary>
		private void updateSettings()
		{
			if ( m_lockCount <= 0 && m_wasChanged == true )
			{
				doSettingsChanged();
				m_wasChanged = false;
			}
		}

		/// <summary>
		/// Hook for subclasses to apply changed parameters; the default does nothing.
		/// </summary>
		protected virtual void doSettingsChanged()
		{
		}
	
		#endregion                                         

		#region Evets
		/// <summary>
		/// Logging helpers that fill localized Translator messages with the account and provider
		/// display names, in the order each message key expects.
		/// </summary>
		protected void LogAccountDumpStarted(CMailAccount MailAccount)
		{
			MailLogger.Admin(Translator.Format("MAIL_ACCOUNT_BACKUP_STARTED",MailAccount.DisplayName,DisplayName));
		}
		protected void LogAccountDumpFinished(CMailAccount MailAccount)
		{
			MailLogger.Admin(Translator.Format("MAIL_ACCOUNT_BACKUP_FINISHED",MailAccount.DisplayName,DisplayName));
		}
		protected void LogConnectStarted()
		{
			MailLogger.Info(Translator.Format("CONNECT_TO_SERVER_STARTED",DisplayName));
		}
		protected void LogDumpAccountsStarted()
		{
			MailLogger.Info(Translator.Format("MAIL_BACKUPACCOUNTS_STARTED",DisplayName));
		}

		protected void LogDumpAccountsFinished()
		{
			MailLogger.Info(Translator.Format("MAIL_BACKUPACCOUNTS_FINISHED",DisplayName));
		}

		protected void LogDumpAccounts(int Count)
		{
			MailLogger.Admin(Translator.Format("MAIL_BACKUPACCOUNTS",Count,DisplayName));
		}

		protected void LogConnectFinished()
		{
			MailLogger.Info(Translator.Format("CONNECT_TO_SERVER_FINISHED",DisplayName));
		}
		protected void LogDisconnect()
		{
			MailLogger.Info(Translator.Format("DISCONNECT_FROM_SERVER",DisplayName));
		}
		protected void LogMessageCount(int MessageCount,CMailAccount MailAccount)
		{
			MailLogger.Info(Translator.Format("MESSAGES_COUNT",MessageCount,MailAccount.DisplayName,DisplayName));
		}
		protected void LogMessageReaded(int MessageNumber,CMailAccount MailAccount)
		{
			MailLogger.Info(Translator.Format("READ_MESSAGE_FINISHED",MessageNumber,MailAccount.DisplayName,DisplayName));
		}
		protected void LogAuthenticationFailed(CMailAccount MailAccount)
		{
			MailLogger.Error(Translator.Format("ERR_AUTHENTICATION_FAILED",DisplayName,MailAccount.DisplayName));
		}
		protected void LogConneciotnFailed()
		{
			MailLogger.Error(Translator.Format("ERR_MAIL_SERVER_CONNECTION_FAILED",DisplayName));
		}
		protected void LogReadTimeout()
		{
			MailLogger.Error(Translator.GetString("ERR_READ_TIMEOUT"));
		}
		protected void LogErrorTcpReadData()
		{
			MailLogger.Error(Translator.GetString("ERR_TCP_READ_DATA"));
		}
		protected void LogErrorTcpWriteData()
		{
			MailLogger.Error(Translator.GetString("ERR_TCP_WRITE_DATA"));
		}
		protected void LogReadMessageFailed(int MessageNumber,CMailAccount MailAccount)
		{
			MailLogger.Error(Translator.Format("ERR_READ_MESSAGE_FAILED",MessageNumber,DisplayName,MailAccount.DisplayName));
		}
		protected void LogMessageCountFailed(CMailAccount MailAccount)
		{
			MailLogger.Error(Translator.Format("ERR_GET_MESSAGE_COUNT",MailAccount.DisplayName, DisplayName));
		}
		/// <summary>
		/// The password is never read here; a fixed mask is logged in its place.
		/// </summary>
		protected void LogAccountFound(CMailAccount MailAccount)
		{
			MailLogger.Debug(String.Format("Found mail account {0}, password {1}",
				MailAccount.DisplayName,"********"));
		}
		protected void LogMailGroupFound(CMailAccount MailAccount)
		{
			MailLogger.Debug(String.Format("Found mail group {0}",MailAccount.DisplayName));
		}
		protected void LogMailListFound(CMailAccount MailAccount)
		{
			MailLogger.Debug(String.Format("Found mail list {0}",MailAccount.DisplayName));
		}
		#endregion

		#region Win32 API
		/// <summary>
		/// Service control manager imports used by stopMailServerService; SetLastError lets
		/// Win32Exception report the failing call's error code.
		/// </summary>
		[DllImport("Advapi32.dll",SetLastError=true)]
		static extern IntPtr OpenSCManager(
			IntPtr lpMachineName,
			IntPtr lpDatabaseName,
			int dwDesiredAccess);
		const int SC_MANAGER_ALL_ACCESS = 0xF003F;

		[DllImport("advapi32.dll",SetLastError=true,CharSet=CharSet.Unicode)]
		static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName,int dwDesiredAccess);

		[DllImport("Advapi32.dll")]
		static extern bool CloseServiceHandle(IntPtr hSCObject);

		[DllImport("Advapi32.dll",SetLastError=true) ] 
		static extern bool ChangeServiceConfig(IntPtr hService,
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

		/// <summary>
		/// SERVICE_NO_CHANGE leaves a setting as it is; SERVICE_DEMAND_START makes the service
		/// start only when requested.
		/// </summary>
		const int SERVICE_NO_CHANGE = -1;

		const int SERVICE_DEMAND_START = 0x00000003;

		#endregion

	}
}
