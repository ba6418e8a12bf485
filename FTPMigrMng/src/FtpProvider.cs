/*
 * Defines the base for FTP server plug-ins and a static registry of them. LoadProviders scans a
 * directory for matching DLLs, creates each concrete subclass and keeps the instances in one
 * static list sorted by descending Priority, which GetProvider searches by index or name. Each
 * instance reads its configuration in its constructor, assigning values to public properties or
 * fields by reflection inside a BeginUpdate/EndUpdate pair, so doSettingsChanged fires at most
 * once. GetDomainsList, HasDomain and BackupDomain wrap the overridable do* methods with logging
 * and catch their errors, and backupFtpDomainContent copies users' folder content into the backup
 * folder for subclasses to call.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace FTPMigrMng
{
	public abstract class FtpProvider
	{
		public const string DIRECT_FTPPROVIDER = "Direct FTP";
		public const string IIS_FTPPROVIDER = "Microsoft IIS FTP";
		public const string SERVU_FTPPROVIDER = "Serv-U";
		public const string GENE_FTPPROVIDER = "Gene6 FTP";
		

		#region FTPPriority

		public const int LOW_PRIORITY = 1;
		public const int NORMAL_PRIORITY = 15;
		public const int HIGH_PRIORITY = 30;
		public const int VERYHIGH_PRIORITY = 50;
		#endregion


		#region fields
		/// <summary>
		/// Capability bits fixed at construction; each Can* property tests one bit of it.
		/// </summary>
		private	FTPProviderFlags	m_providerFlags;
		/// <summary>
		/// Shared by all providers: null until the first provider is loaded, kept sorted by
		/// descending Priority, and reset to null by LoadProviders when Reload is true.
		/// </summary>
		private static ArrayList	m_providers;
		#endregion

		#region Properties
		public abstract string ProviderName { get; }

		public abstract bool Available { get; }

		public abstract int Priority	{ get; }
		#endregion

		#region ctor
		/// <summary>
		/// Reads configuration from the base constructor, so ProviderName and any property setters
		/// reached by reflection run before the subclass constructor body, which may then replace
		/// the configured values.
		/// </summary>
		public FtpProvider(FTPProviderFlags Flags)
		{
			m_providerFlags = Flags;
			readProviderParameters();
		}
		#endregion

		#region Public Methods
		public virtual string DisplayName
		{
			get { return ProviderName; }
		}

		public bool CanGetDomainList
		{
			get { return ((m_providerFlags & FTPProviderFlags.CanDomainList) != 0); }
		}

		public bool CanBackupDomains
		{
			get { return ((m_providerFlags & FTPProviderFlags.CanBackup) != 0); }
		}

		public bool CanRestoreDomains
		{
			get { return ((m_providerFlags & FTPProviderFlags.CanRestore) != 0); }
		}

		public bool CanCheckDomain
		{
			get { return ((m_providerFlags & FTPProviderFlags.CanCheckDomain) != 0); }
		}


		/// <summary>
		/// Appends the provider's domains to domains; after the null check nothing is thrown, since
		/// any error, including NotSupportedException from an unoverridden doGetDomainsList, is
		/// logged and registered instead.
		/// </summary>
		public void GetDomainsList(FtpDomains domains)
		{
			if(domains == null)
			{
				throw new ArgumentNullException("domains");
			}

			try
			{
				// Counts entries already present so the end message reports only those added: 3
				// before and 8 after logs 5.
				int ox = domains.Count;
				FtpLogger.Info(Translator.Format("START_DOMAINLIST_BACKUP",DisplayName));
				
				doGetDomainsList(domains);

				FtpLogger.Info(Translator.Format("END_DOMAINLIST_BACKUP",DisplayName,domains.Count - ox));
			}
			catch(Exception ex)
			{
				FtpLogger.HandleException(ex,false,true);
				FtpLogger.Admin(Translator.Format("ERR_DOMAINLIST",DisplayName,ex.Message),ex.Message);
				FtpLogger.RegisterError(ex);
			}
		}

		/// <summary>
		/// Returns false both when the domain is absent and when doHasDomain throws, so callers
		/// cannot tell the two apart.
		/// </summary>
		public bool HasDomain(string DomainName)
		{
			try
			{
				FtpLogger.Debug(string.Format("Start HasDomain '{0}' on '{1}'.", DomainName, DisplayName));
				bool result = doHasDomain(DomainName);
				FtpLogger.Debug(string.Format("HasDomain '{0}' finished sussesefully on '{1}'.", DomainName, DisplayName));
				return result;
			}
			catch(Exception ex)
			{
				FtpLogger.HandleException(ex,false,true);
				FtpLogger.Error(string.Format("HasDomain '{0}' error on '{1}'.", DomainName, DisplayName),ex);
				return false;
			}
		}

		/// <summary>
		/// Null arguments throw to the caller; any later failure is logged and registered rather
		/// than thrown.
		/// </summary>
		public void BackupDomain(FtpDomain domain, FtpDumper dumper)
		{
			if(domain == null)
			{
				throw new ArgumentNullException("domain");
			}

			if(dumper == null)
			{
				throw new ArgumentNullException("dumper");
			}

			try
			{
				FtpLogger.Info(Translator.Format("START_DOMAIN_BACKUP",domain.DomainName,DisplayName));

				// EndBackupDomain is called once after BeginBackupDomain, with true when
				// doBackupDomain failed, before the error reaches the outer handler.
				dumper.BeginBackupDomain(domain);
				
				try
				{
					doBackupDomain(domain,dumper.CurrentDomainBackupFolder);
					dumper.EndBackupDomain(domain, false);
				}
				catch(Exception bex)
				{
					dumper.EndBackupDomain(domain, true);
					throw bex;
				}
	
				FtpLogger.Info(Translator.Format("END_DOMAIN_BACKUP",domain.DomainName,DisplayName));
			}
			catch(Exception ex)
			{
				FtpLogger.HandleException(ex,false,true);
				FtpLogger.Admin(Translator.Format("ERR_DOMAIN_BACKUP",domain.DomainName,DisplayName,ex.Message),ex.Message);
				FtpLogger.RegisterError(ex);
			}
		}
		#endregion

		#region abstract methods and handlers
		/// <summary>
		/// Default implementations throw NotSupportedException; subclasses override the operations
		/// they support.
		/// </summary>
		protected virtual void doGetDomainsList(FtpDomains domains)
		{
			throw new NotSupportedException();
		}

		protected virtual bool doHasDomain(string DomainName)
		{
			throw new NotSupportedException();
		}

		protected virtual void doBackupDomain(FtpDomain domain, string BackupPath)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Called by updateSettings once no BeginUpdate is still open and a change is pending;
		/// empty by default.
		/// </summary>
		protected virtual void doSettingsChanged()
		{
		}
		#endregion

		#region other routines
		/// <summary>
		/// Nesting depth of BeginUpdate calls; change notifications wait while it is above zero.
		/// </summary>
		private int		m_lockCount = 0;
		/// <summary>
		/// Set by changed() and cleared once doSettingsChanged has run.
		/// </summary>
		private bool	m_wasChanged = false;
		
		public void BeginUpdate()
		{
			m_lockCount++;
		}

		/// <summary>
		/// Each call pairs with one BeginUpdate; when the count drops to zero or below and a change
		/// is pending, doSettingsChanged runs.
		/// </summary>
		public void EndUpdate()
		{
			m_lockCount--;
			updateSettings();
		}

		/// <summary>
		/// Marks settings changed; outside an update this triggers doSettingsChanged at once,
		/// inside one it is deferred to the final EndUpdate.
		/// </summary>
		protected void changed()
		{
			m_wasChanged = true;
			updateSettings();
		}

		private void updateSettings()
		{
			if(m_lockCount <= 0 && m_wasChanged)
			{
				doSettingsChanged();
				m_wasChanged = false;
			}
		}

		/// <summary>
		/// Looks the name up case-sensitively among public properties, then public fields,
		/// converting the value with Convert.ChangeType to the member's type; an empty string is
		/// treated as null and assigned without conversion. Returns false when no member has that
		/// name.
		/// </summary>
		protected virtual bool setParameterValue(string Name, Object Value)
		{
			if(Value is string && string.Empty.Equals(Value))
			{
				Value = null;
			}

			System.Reflection.PropertyInfo pinfo = this.GetType().GetProperty(Name);
			if(pinfo != null)
			{
				object val = null;
				if(Value != null)
				{
					val = Convert.ChangeType(Value, pinfo.PropertyType);
				}

				pinfo.SetValue(this,val,null);
				return true;
			}

			System.Reflection.FieldInfo finfo = this.GetType().GetField(Name);
			if(finfo != null)
			{
				object val = null;
				if(Value != null)
				{
					val = Convert.ChangeType(Value, finfo.FieldType);
				}

				finfo.SetValue(this, val);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each configured key is applied separately, so an unknown name or failed conversion is
		/// logged and the remaining keys are still set; the Begin/End pair collapses all resulting
		/// changes into at most one doSettingsChanged call.
		/// </summary>
		private void readProviderParameters()
		{
			Hashtable pars = FtpMigratorConfig.GetProviderParameters(ProviderName);

			if(pars != null)
			{
				this.BeginUpdate();

				try
				{
					Object val;

					foreach(string key in pars.Keys)
					{
						try
						{
							val = pars[key];

							FtpLogger.Debug(string.Format("Set parameter '{0}' of '{2}' to '{1}'", key, val, this.ProviderName));

							if(!setParameterValue(key, val))
							{
								throw new Exception(string.Format("Unknown parameter '{0}' for '{1}'", key, DisplayName));
							}
						}
						catch(Exception ex)
						{
							FtpLogger.HandleException(ex,false,true);
						}
					}
				}
				finally
				{
					this.EndUpdate();
				}
			}
		}

		
		/// <summary>
		/// A null Directory means the configured directory, and a missing directory does nothing.
		/// Without Reload, types already in the list are skipped, so a repeat call only adds new
		/// providers. Load or type errors in one file are ignored and the next file is tried.
		/// </summary>
		public static void LoadProviders(string Directory, bool Reload)
		{
			if(Directory == null)
			{
				Directory = FtpMigratorConfig.FtpMigratorConfigDirectory;
			}

			try
			{
				if(System.IO.Directory.Exists(Directory))
				{
					if(Reload)
					{
						m_providers = null;
					}

					string[] files;
					files = System.IO.Directory.GetFiles(Directory,"*ftpprovider.dll");

					System.Reflection.Assembly asn;
					foreach(string file in files)
					{
						FtpLogger.Debug("Found FtpProvider file",file);

						try
						{
							asn = ForeignMigratorCore.AssemblyLoader.LoadAssembly(file);

							if(asn != null)
							{
								Type[] clsx = asn.GetTypes();
								foreach( Type cls in clsx)
								{
									// Each non-abstract subclass is created through its public
									// parameterless constructor; a type without one fails inside
									// loadProvider and is logged.
									if(!cls.IsAbstract && cls.IsSubclassOf(typeof(FtpProvider)))
									{
										loadProvider(cls);
									}
								}
							}
						}
						catch(Exception ex)
						{
							FtpLogger.IgnoreError(ex);
						}
					}
				}
			}
			catch(Exception ex)
			{
				FtpLogger.IgnoreError(ex);
			}
		}


		/// <summary>
		/// Compares exact runtime types, so a subclass of a loaded provider type still counts as
		/// new.
		/// </summary>
		private static bool isProviderLoaded(Type t)
		{
			if(m_providers != null)
			{
				foreach(object obj in m_providers)
				{
					if(obj.GetType() == t)
					{
						return true;
					}
				}
			}

			return false;
		}


		private static void loadProvider(Type t)
		{
			FtpLogger.Debug("Found FtpProvider type",t.FullName);
			if(isProviderLoaded(t))
			{
				return;
			}
			
			try
			{
				FtpProvider prv = (FtpProvider)System.Activator.CreateInstance(t);

				if(m_providers == null)
				{
					m_providers = new ArrayList();
				}

				// Finds the first provider with a lower priority and inserts before it, keeping
				// descending order with equal priorities in load order: with [50, 15, 1], a 30
				// goes to index 1 and another 15 to index 2.
				int i = 0;
				for(; i < ProviderCount; i++)
				{
					if(prv.Priority> GetProvider(i,false).Priority)
					{
						break;
					}
				}
				
				m_providers.Insert(i,prv);
			}
			catch(Exception ex)
			{
				FtpLogger.HandleException(ex,false,true);
			}
		}

		public static int ProviderCount
		{
			get
			{
				if(m_providers == null)
				{
					return 0;
				}
				return m_providers.Count;
			}
		}

		/// <summary>
		/// An empty registry throws IndexOutOfRangeException; with Available true an unavailable
		/// provider yields null for that index instead of being skipped.
		/// </summary>
		public static FtpProvider GetProvider(int Index, bool Available)
		{
			if(m_providers == null)
			{
				throw new IndexOutOfRangeException();
			}

			FtpProvider fprv = (FtpProvider)m_providers[Index];
			if(Available)
			{
				if(!fprv.Available)
				{
					fprv = null;
				}
			}

			return fprv;
		}

		/// <summary>
		/// Matches names case-insensitively and returns the first, that is highest-priority, match;
		/// null when the name is null, empty or unknown, or when Available is true and the match is
		/// unavailable.
		/// </summary>
		public static FtpProvider GetProvider(string Name, bool Available)
		{
			if(Name == null || Name == string.Empty)
			{
				return null;
			}

			int cnt = ProviderCount;
			FtpProvider fprv;

			for(int i = 0; i < cnt; i++)
			{
				fprv = GetProvider(i, false);
				if(fprv.ProviderName.ToLower() == Name.ToLower())
				{
					if(Available)
					{
						if(!fprv.Available)
						{
							fprv = null;
						}
					}

					return fprv;
				}
			}

			return null;
		}
		#endregion

		#region protected methods
		/// <summary>
		/// For each user, unless content backup is switched off, copies every local, existing
		/// virtual folder path into a subfolder of BackupPath and rewrites the folder's m_DumpPath
		/// to that subfolder's name relative to BackupPath. Folders whose path is empty, missing or
		/// on the network, or whose copy threw, end with m_DumpPath null.
		/// </summary>
		protected void backupFtpDomainContent(FtpDomain domain, string BackupPath)
		{
			// Maps each source path copied during this call to its backup-relative folder, so a
			// path shared by several folders or users of the domain is copied once.
			StringDictionary Path2Back = new StringDictionary();
			
			FtpUser user;
			FtpVirtuaFolder vfolder;
			string path,backpath;

			int errcnt;

			for(int k = 0; k < domain.FtpUsers.Count; k ++)
			{
				user = domain.FtpUsers[k];
				if(FtpMigratorConfig.SkipContentBackup)
				{
					logSkipContentBackup(user);
				}
				else
				{
					FtpLogger.Debug(string.Format("Start backup content of user '{0}'",user));				

					errcnt = 0;
					for(int i = 0; i < user.GetVirtualFolderCount(); i++)
					{
						try
						{
							vfolder = user.GetFtpVirtuaFolder(i);
							path = vfolder.m_DumpPath;
				
							// Cleared first so that any skip or exception leaves null rather than
							// the original source path.
							vfolder.m_DumpPath = null;

							if(path != null && path != string.Empty)
							{
								if(Directory.Exists(path))
								{
									if(!isNetworkPath(path))	//some folder may be shared from network!
									{
										backpath = null;
										bool needCopy = false;

										if(Path2Back.ContainsKey(path))
										{	// Check if it already was copied!
											backpath = Path2Back[path];
											needCopy = true;
										}
										else
										{
											foreach(string bp in Path2Back.Keys)
											{
												// Case-insensitive prefix test against copied paths:
												// with C:\ftp copied to bob.v1, C:\ftp\pub maps to
												// bob.v1\pub, reused only if that folder exists
												// under BackupPath.
												if(path.Length > bp.Length && string.Compare(bp,0,path,0,bp.Length,true) == 0)
												{	//copied to parent of current folder
													backpath = Path.Combine(Path2Back[bp],path.Substring(bp.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
													if(Directory.Exists(Path.Combine(BackupPath,backpath)))
													{
														needCopy = true; 
														break;
													}
												}
											}
										}

										// needCopy true here means an earlier copy is reused;
										// otherwise a new folder named after the user takes the
										// first free index, for example bob.v2 when bob.v1 already
										// exists.
										if(!needCopy)
										{
											int index = 1;
											while(Directory.Exists(Path.Combine(BackupPath,backpath = string.Format("{0}.v{1}",user.Name,index))))
											{
												index ++;
											}
							
											// Copies files and all subfolders; the mapping is
											// recorded only after the copy returns, so a copy that
											// throws is not reused by later folders.
											doCopyDirectory(path,Path.Combine(BackupPath,backpath),true,true);
							
											Path2Back.Add(path,backpath);
										}

										vfolder.m_DumpPath = backpath;
									}
									else
									{
										FtpLogger.Debug(string.Format("User '{0}' virtual folder '{1}' path '{2}' is netwotk path.",user,vfolder.m_VirtualName,path));
									}
								}
								else
								{
									FtpLogger.Debug(string.Format("User '{0}' virtual folder '{1}' path '{2}' does not exists!",user,vfolder.m_VirtualName,path));
								}
							}
						}
						catch(Exception ex)
						{
							// A failing folder does not stop the rest; the count only decides
							// whether one admin message is written for this user.
							errcnt ++;
							FtpLogger.HandleException(ex,false,true);
							FtpLogger.RegisterError(ex);
						}
					}

					if(errcnt > 0)
					{
						FtpLogger.Admin(Translator.Format("ERR_DOMAIN_USER_BACKUP_HAS_ERRORS",domain.DomainName,user));
					}
				}
			}
		}

		/// <summary>
		/// True only for paths starting with two backslashes; drive-letter paths, including mapped
		/// drives, count as local.
		/// </summary>
		protected bool isNetworkPath(string dataPath)
		{
	         return dataPath.IndexOf(@"\\") == 0;
		}

		/// <summary>
		/// Recursively copies srcPath into dstPath, creating it first. Destination paths of 248
		/// characters or more are logged and skipped: a too-long folder skips its whole subtree, a
		/// too-long file only that file. With copyFiles false only the folder tree is recreated.
		/// </summary>
		protected void doCopyDirectory(string srcPath, string dstPath, bool copyFiles, bool copyDirs)
		{
			if(dstPath.Length >= 248)
			{
				FtpLogger.Error(string.Format("Cannot copy directory '{0}'. Target path '{1}' too long.",srcPath,dstPath));
				return;
			}

			ForeignMigratorCore.FileUtils.CreateDirectory(dstPath);

			string dstFile;
			if(copyFiles)
			{
				string[] files = ForeignMigratorCore.FileUtils.GetFiles(srcPath);
				
				foreach(string fp in files)
				{
					dstFile = Path.Combine(dstPath,Path.GetFileName(fp));
					if(dstFile.Length >= 248)
					{
						FtpLogger.Error(string.Format("Cannot copy file '{0}'. Target path '{1}' too long.",fp,dstFile));
					}
					else
					{
						ForeignMigratorCore.FileUtils.CopyFile(fp,dstFile);
					}
				}
			}

			if(copyDirs)
			{
				string[] folders = ForeignMigratorCore.FileUtils.GetDirectories(srcPath);
				foreach(string dp in folders)
				{
					doCopyDirectory(dp,Path.Combine(dstPath,Path.GetFileName(dp)),copyFiles,copyDirs);
				}
			}
		}

		protected void logSkipContentBackup(FtpUser user)
		{
			FtpLogger.Info(string.Format("Content of ftp user '{0}' is not backuped due to configuration settings!", user));				
		}
		#endregion
	}

	#region FTPProviderException
	/// <summary>
	/// Base for the provider errors below; the protected constructor lets the type be deserialized.
	/// </summary>
	[Serializable]
	public class FtpProviderException : Exception
	{
		public FtpProviderException(string Message)
			: base(Message)
		{
		}

		public FtpProviderException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FtpProviderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// This and the two following subclasses let callers catch domain, connection or server
	/// failures separately; none adds members.
	/// </summary>
	[Serializable]
	public class FtpProviderDomainException : FtpProviderException
	{
		public FtpProviderDomainException(string Message)
			: base(Message)
		{
		}

		public FtpProviderDomainException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FtpProviderDomainException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base(info, context)
		{
		}
	}

	[Serializable]
	public class FtpProviderConnectException : FtpProviderException
	{
		public FtpProviderConnectException(string Message)
			: base(Message)
		{
		}

		public FtpProviderConnectException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FtpProviderConnectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base(info, context)
		{
		}
	}

	[Serializable]
	public class FtpProviderServerException : FtpProviderException
	{
		public FtpProviderServerException(string Message)
			: base(Message)
		{
		}

		public FtpProviderServerException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FtpProviderServerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base(info, context)
		{
		}
	}
	#endregion
}
