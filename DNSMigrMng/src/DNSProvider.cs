using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Reflection;

using ForeignMigratorCore;

namespace DNSMigrMng
{
	/// <summary>
	/// Description of DnsProvider
	/// </summary>
	public abstract class DNSProvider
	{
		#region Static input parameters
		/// <summary>
		/// Provider used to get dns zone information by direct queries - limited functionality
		/// </summary>
		public const string DIRECT_DNSPROVIDER = "Direct Dns Query";

		/// <summary>
		/// Provider WMI. Used to get dns zone information (full)
		/// </summary>
		public const string MSDNSWNI_DNSPROVIDER = "MsDns Wmi Provider";

		/// <summary>
		/// Provider DirectRegistry. Used to get dns zone information (full, but using registry only)
		/// </summary>
		public const string MSDNSDIRECT_DNSPROVIDER = "MsDns DirectProvider";
		
		/// <summary>
		/// SimpleDns Edit Provider.
		/// </summary>
		public const string SIMPLEDNS_DNSPROVIDER = "Simple Dns Provider";

		/// <summary>
		/// Provider Bind Edit Provider.
		/// </summary>
		public const string BINDDNS_DNSPROVIDER = "Bind";
		
		
		/// <summary>
		/// SimpleDns through Http and COM
		/// </summary>
		public const string SIMPLEDNS_DNSHTTTPPROVIDER = "Simple Dns Http Provider";

		/// <summary>
		/// Higher values sort earlier in the provider list, so they are tried first.
		/// </summary>
		public const int LOW_PRIORITY = 1;
		public const int NORMAL_PRIORITY = 15;
		public const int HIGH_PRIORITY = 30;
		public const int VERYHIGH_PRIORITY = 50;
		#endregion

		/// <summary>
		/// DNS provider possibility
		/// </summary>
		private DNSProviderFlags m_providerFlags;

		/// <summary>
		/// List of loaded providers
		/// </summary>
		private static ArrayList m_providers;

		/// <summary>
		/// Name of the provider
		/// </summary>
		public abstract string ProviderName{ get;}

		/// <summary>
		/// Return true, if data provider is available
		/// </summary>
		public abstract bool Available{ get;}

		/// <summary>
		/// Return Priority for installed providers
		/// </summary>
		public abstract int Priority{ get;}

		#region Constructors

		public DNSProvider(DNSProviderFlags Flags)
		{
			m_providerFlags = Flags;

			// This runs inside the base constructor, before the subclass constructor body. Values
			// set there will overwrite configured parameters.
			readProviderParameters();
		}

		#endregion

		#region Provider features
		
		/// <summary>
		/// DNS provider possibility
		/// </summary>
		public DNSProviderFlags ProviderFlags
		{
			get
			{
				return m_providerFlags;
			}
		}

		/// <summary>
		/// Return true if provider can backup zones
		/// </summary>
		public bool CanBackup
		{
			get
			{
				// The Can* properties test single bits of the flags given to the constructor; a
				// subclass cannot change them afterwards.
				return (m_providerFlags & DNSProviderFlags.CanBackup) != 0;
			}
		}

		/// <summary>
		/// Return true if provider can restore zones
		/// </summary>
		public bool CanRestore
		{
			get
			{
				return (m_providerFlags & DNSProviderFlags.CanRestore) != 0;
			}
		}

		/// <summary>
		/// Return true if provider can get zones list
		/// </summary>
		public bool CanGetZonesList
		{
			get
			{
				return (m_providerFlags & DNSProviderFlags.CanGetZonesList) != 0;
			}
		}

		/// <summary>
		/// Return true if support method HasDnsZone
		/// </summary>
		public bool CanCheckZone
		{
			get
			{
				return (m_providerFlags & DNSProviderFlags.CanCheckZone) != 0;
			}
		}
		#endregion

		/// <summary>
		/// Can be overriden for displaying in logs.
		/// </summary>
		public virtual string DisplayName
		{
			get
			{
				return ProviderName;
			}
		}

		#region Interface for prerform task

		/// <summary>
		/// Return Zone names on dns server
		/// </summary>
		/// <param name="zones"></param>
		public void GetDnsZones(DnsZones zones)
		{
			int countZones = 0;
			try
			{
				DnsLogger.Info(Translator.Format("START_DNSZONELIST_BACKUP", DisplayName));
				countZones = zones.Count;
				doGetDnsZones(zones);
				// The logged count is the number of zones this call added, not the collection
				// total, because the collection may already hold zones from other providers.
				DnsLogger.Info(Translator.Format("END_DNSZONELIST_BACKUP", DisplayName, (zones.Count-countZones)));
			}
			catch(Exception e)
			{
				// Errors are swallowed here, so callers such as BackupZonesList never see a
				// provider failure through this path.
				DnsLogger.HandleException(e, false, true);
				DnsLogger.Admin(Translator.Format("ERR_DNSZONELIST_BACKUP", DisplayName), e.Message);
				DnsLogger.RegisterError(e);
			}
		}

		/// <summary>
		/// Backup dns zone
		/// </summary>
		/// <param name="zone"></param>
		public void BackupDnsZone(DnsZone zone)
		{
			int old_count = 0;
			try
			{
				DnsLogger.Info(Translator.Format("START_DNSZONE_BACKUP", zone.Name, DisplayName));
				old_count = zone.RecordsCount;
				doBackupDnsZone(zone);
				// The reported count is records added by this call; a zone already holding records
				// is not counted twice.
				DnsLogger.Info(Translator.Format("END_DNSZONE_BACKUP", zone.Name, DisplayName, (zone.RecordsCount-old_count)));
			}
			catch(Exception e)
			{
				DnsLogger.HandleException(e, false, true);
				DnsLogger.Admin(Translator.Format("ERR_DNSZONE_BACKUP", zone.Name, DisplayName), e.Message);
				DnsLogger.RegisterError(e);
			}
		}

		/// <summary>
		/// Check that provider have information about specified zone
		/// </summary>
		/// <param name="zone"></param>
		public bool HasDnsZone(DnsZone zone)
		{
			try
			{
				DnsLogger.Debug(string.Format("Start HasDnsZone '{0}' on '{1}'.", zone.Name, DisplayName));
				bool result = doHasDnsZone(zone);
				DnsLogger.Debug(string.Format("HasDnsZone '{0}' finished sussesefully on '{1}'.", zone.Name, DisplayName));
				return result;
			}
			catch(Exception ex)
			{
				DnsLogger.HandleException(ex, false, true);
				DnsLogger.Error(string.Format("HasDnsZone '{0}' error on '{1}'.", zone.Name, DisplayName), ex);
			}
			// Any failure counts as "zone not present", so the caller moves on to the next
			// provider.
			return false;
		}

		/// <summary>
		/// Restore dns zone
		/// </summary>
		/// <param name="zone"></param>
		public void RestoreDNSZone(DnsZone zone, DnsZoneType zoneType, string backupDir)
		{
			try
			{
				DnsLogger.Admin(Translator.Format("START_DNSZONE_RESTORE", zone.Name, DisplayName));
				if (!CanRestore)
					throw new NotSupportedException("Restore DNS zones not supported by provider!");
				// Only Primary and Secondary are accepted. The exception is caught below and
				// registered like any other restore error, so a bad type does not stop the
				// restore.
				if (zoneType != DnsZoneType.Primary && zoneType != DnsZoneType.Secondary)
					throw new System.InvalidOperationException(zoneType.ToString());
				doRestoreDnsZone(zone, zoneType, backupDir);
				DnsLogger.Admin(Translator.Format("END_DNSZONE_RESTORE", zone.Name, DisplayName));
			}
			catch(Exception e)
			{
				DnsLogger.HandleException(e, false, true);
				DnsLogger.Admin(Translator.Format("ERR_DNSZONE_RESTORE", zone.Name, DisplayName), e.Message);
				DnsLogger.RegisterError(e);
			}
		}


		/// <summary>
		/// Backup existing dns server INSTEAD zones only
		/// </summary>
		/// <param name="backupDir"></param>
		public void BackupDNSServerBeforeRestore(string backupDir)
		{
			// Thrown before the try, so a missing directory surfaces as DirectoryNotFoundException
			// rather than the wrapped zone exception.
			if (!Directory.Exists(backupDir))
				throw new DirectoryNotFoundException(backupDir);

			try
			{
				doBackupDNSServerBeforeRestore(backupDir);
				DnsLogger.Admin(Translator.Format("DNSSERVER_BACKUP", DisplayName, backupDir));
			}
			catch(Exception e)
			{
				DnsLogger.HandleException(e, false, true);
				DnsLogger.Admin(Translator.Format("ERR_DNSSERVERBACKUP", DisplayName, e.Message), e.Message);
				DnsLogger.RegisterError(e);
				// Rethrown wrapped so the restore loop stops before any zone is changed on a
				// server whose backup failed.
				throw new DnsProviderZoneException(Translator.Format("ERR_DNSSERVERBACKUP", DisplayName, e.Message), e);
			}
		}

		/// <summary>
		/// It uses after all zones was restored
		/// </summary>
		public void AfterRestoreDone()
		{
			try
			{
				doAfterRestoreDone();
			}
			catch(Exception e)
			{
				DnsLogger.HandleException(e, false, true);
				DnsLogger.Admin(Translator.Format("ERR_DNSCHECKRESTORE", DisplayName, e.Message), e.Message);
				DnsLogger.RegisterError(e);
				throw new DnsProviderZoneException(Translator.Format("ERR_DNSCHECKRESTORE", DisplayName, e.Message), e);
			}
		}

		#endregion

		#region Virtual functions - default throws NotImplementedException

		protected virtual void doGetDnsZones(DnsZones zones)
		{
			throw new NotImplementedException();
		}

		protected virtual void doBackupDnsZone(DnsZone zone)
		{
			throw new NotImplementedException();
		}

		protected virtual bool doHasDnsZone(DnsZone zone)
		{
			throw new NotImplementedException();
		}

		protected virtual void doRestoreDnsZone(DnsZone zone, DnsZoneType zoneType, string backupDir)
		{
			defaultRestoreDnsZone( zone, zoneType, backupDir );
		}

		protected virtual void doBackupDNSServerBeforeRestore(string backupDir)
		{
			throw new NotImplementedException();
		}

		protected virtual void doAfterRestoreDone()
		{
		}

#region Static fabric methods for creating provider list

		/// <summary>
		/// Load DNS providers. If Directory == null setted default provider directory.
		/// </summary>
		/// <param name="Directory"></param>
		public static void LoadProviders(string Directory, bool reload)
		{
			if (Directory == null)
				Directory = DnsMigratorConfig.DnsMigratorConfigDirectory;

			try
			{
				// On reload the list is dropped, so every provider is recreated and its parameters
				// are read again.
				if (reload)
					m_providers = null;
				if (System.IO.Directory.Exists(Directory))
				{
					// Only files whose names end in "dnsprovider.dll" are scanned. A bad assembly
					// is ignored and the scan goes on with the next file.
					string[] assemblies = System.IO.Directory.GetFiles(Directory, "*dnsprovider.dll");
					foreach(string dll_file in assemblies)
					{
						DnsLogger.Debug( "Found DnsProvider file", dll_file );
						try
						{
							Assembly asm = AssemblyLoader.LoadAssembly(dll_file);
							if (asm != null)
							{
								Type[] Types = asm.GetTypes();
								foreach(Type t in Types)
								{
									if (!t.IsAbstract)
									{
										if (t.IsSubclassOf(typeof(DNSProvider)))
											loadProvider(t);
									}
								}
							}
						}
						catch(Exception ex)
						{
							DnsLogger.IgnoreError( ex );
						}
					}
				}
			}
			catch(Exception ex)
			{
				DnsLogger.IgnoreError( ex );
			}
		}

		/// <summary>
		/// Check that provider with this type have been loaded
		/// </summary>
		/// <param name="t"></param>
		private static bool isProviderLoaded(Type t)
		{
			if (m_providers != null)
			{
				foreach(object o in m_providers)
				{
					if (o.GetType() == t)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Create provider of specified type and insert it into list by priority
		/// </summary>
		/// <param name="t"></param>
		private static void loadProvider(Type t)
		{
			DnsLogger.Debug( "Found DnsProvider type", t.FullName );
			// At most one instance per concrete type is kept, so loading the same directory twice
			// without reload adds nothing.
			if ( isProviderLoaded(t) )
				return;
			try
			{
				DNSProvider prov = (DNSProvider)Activator.CreateInstance(t);
				// Insert into the apropriate position by priority
				if (m_providers == null)
					m_providers = new ArrayList();
				int index;
				// Insertion keeps descending Priority order. Equal priorities go after existing
				// ones, so for the same priority, load order is kept.
				for(index = 0; index < ProviderCount; index++)
				{
					if (prov.Priority > GetProvider(index, false).Priority)
						break;
				}
				m_providers.Insert( index, prov );
			}
			catch(Exception ex)
			{
				DnsLogger.HandleException(ex, false, true);
			}
		}

		/// <summary>
		/// Return provider count
		/// </summary>
		public static int ProviderCount
		{
			get
			{
				return (m_providers != null) ? m_providers.Count : 0;
			}
		}

		/// <summary>
		/// Return provider
		/// </summary>
		/// <param name="Index"></param>
		public static DNSProvider GetProvider(int Index, bool Available)
		{
			// With no providers loaded, any index throws; callers loop on ProviderCount, which is
			// 0 then, to avoid this.
			if ( m_providers == null )
				throw new IndexOutOfRangeException();
			DNSProvider item = (DNSProvider)m_providers[Index];
			if (Available && !item.Available)
				item = null;
			return item;
		}

		/// <summary>
		/// Get DNSProvider class by Name
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Available"></param>
		public static DNSProvider GetProvider(string Name, bool Available)
		{
			if ( Name == null || Name == string.Empty )
				return null;
			for(int i = 0; i < ProviderCount; i++)
			{
				DNSProvider item = GetProvider( i, false );
				// Names are compared ignoring case. The first match is returned, even if it is
				// unavailable, which gives null when Available is true.
				if ( item.ProviderName.ToLower() == Name.ToLower() )
				{
					if (Available && !item.Available)
						item = null;
					return item;
				}
			}
			return null;
		}

#endregion

#endregion

#region Default functions for real providers

		/// <summary>
		/// Default zone restore: create zone, backup existing data and create records
		/// </summary>
		/// <param name="zone"></param>
		/// <param name="backupDir"></param>
		protected void defaultRestoreDnsZone(DnsZone zone, DnsZoneType zoneType, string backupDir)
		{
			bool isNew;
			createDnsZone(zone, zoneType, out isNew);
			// An existing zone is backed up before any record is written, so the backup holds the
			// data as it was before the restore.
			if (!isNew)
			{
				if (backupDir != null)
					backupExistingDnsZone(zone, backupDir);
				else
					DnsLogger.Warning("Backup existing DNS information skipped due to user settings!");
			}
			
			bool allZoneCreated = createDnsZoneRecords(zone, zoneType, isNew);
			// Secondary zones get their records written only if the provider sets
			// CanRestoreSecondaryRecords; otherwise creating the zone is the whole restore.
			if (!allZoneCreated && (zoneType == DnsZoneType.Primary ||
				zoneType == DnsZoneType.Secondary && (m_providerFlags & DNSProviderFlags.CanRestoreSecondaryRecords) != 0))
			{
				DnsLogger.Debug("Restore records");
				for(int i = 0; i < zone.RecordsCount; i++)
				{
					DnsRecord record = zone.GetDnsRecord(i);
					try
					{
						bool Exist = false;
						if (!isNew)
							Exist = findExistingRecord(zone, record);
						// An existing record is replaced only when OverwriteExistingRecords is
						// set. For a new zone the existence lookup is skipped.
						if (isNew || !Exist || (Exist && DnsMigratorConfig.OverwriteExistingRecords))
						{
							DnsLogger.Debug("Docreate record");
							createRecord(zone, record, Exist);
							DnsLogger.Debug( string.Format("Dns record '{0}' have been created", record.ToDnsString()) );
						}
						else
						{
							DnsLogger.Debug( string.Format("Dns record '{0}' already exists", record.ToDnsString()) );
						}
					}
					catch(Exception e)
					{
						DnsLogger.HandleException(e, false, true);
						// Connection and zone errors abort the whole zone; any other record error
						// is logged and the next record is tried.
						if (e is DnsProviderConnectException || e is DnsProviderZoneException)
							throw e;
						DnsLogger.Admin(Translator.Format("DNSRECORD_RESTORE_FAILED", record.ToDnsString()));
					}
				}
			}
		}

		/// <summary>
		/// Throw new exeption if record type is not supported
		/// </summary>
		/// <param name="record"></param>
		protected void notSupportedRecord(DnsRecord record)
		{
			throw new DnsProviderException(Translator.Format("RECORD_TYPE_NOTSUPPORTED", record.RecordType.ToString()));
		}

		/// <summary>
		/// Check that exist zone is not type Unknown and it type equals restore zone type
		/// If not - throw exception
		/// </summary>
		/// <param name="existType"></param>
		/// <param name="restoreType"></param>
		protected void checkDnsZoneType(DnsZoneType existType, DnsZoneType restoreType)
		{
			// The types must match exactly; Unsupported is rejected even when both sides are
			// Unsupported.
			if (existType != restoreType || existType == DnsZoneType.Unsupported)
				throw new DnsProviderZoneException( String.Format("Existing zone type '{0}' and restore zone type '{1}' are incompatible!", existType.ToString(), restoreType.ToString()));
		}

		/// <summary>
		/// Copy file to backup directory
		/// </summary>
		/// <param name="filepathToCopy"></param>
		/// <param name="backupDir"></param>
		protected void copyFileToBackupDir(string filepathToCopy, string backupDir)
		{
			if (filepathToCopy == null)
				throw new ArgumentNullException("filepathToCopy");
			if (File.Exists(filepathToCopy))
			{
				string newFilePath = Path.Combine( backupDir, Path.GetFileName(filepathToCopy) );
				// If not self return
				if (String.Compare(filepathToCopy, newFilePath, true) != 0)
					File.Copy(filepathToCopy, newFilePath);
				DnsLogger.Info( string.Format("Original file '{0}' was saved at '{1}' by {2}.", filepathToCopy, newFilePath, DisplayName) );
			}
		}

#region Virtual functions that need be overriden

		/// <summary>
		/// Create dns zone
		/// </summary>
		/// <param name="zone"></param>
		/// <param name="isNew"></param>
		protected virtual void createDnsZone(DnsZone zone, DnsZoneType zoneType, out bool isNew)

		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Function create zone records
		/// Default for real providers it return false
		/// </summary>
		/// <param name="zone"></param>
		/// <returns>true if all zone records was created</returns>
		protected virtual bool createDnsZoneRecords(DnsZone zone, DnsZoneType zoneType, bool isNew)
		{
			// Returning false makes defaultRestoreDnsZone write the records one by one. A subclass
			// returns true when it has written all records in bulk.
			return false;
		}

		/// <summary>
		/// Check that record already exists
		/// </summary>
		/// <param name="zone"></param>
		/// <param name="record"></param>
		protected virtual bool findExistingRecord(DnsZone zone, DnsRecord record)
		{
			return false;
		}

		/// <summary>
		/// Create dns record
		/// </summary>
		/// <param name="zone"></param>
		/// <param name="record"></param>
		/// <param name="Exist"></param>
		protected virtual void createRecord(DnsZone zone, DnsRecord record, bool Exist)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Backup existing dns zone
		/// </summary>
		/// <param name="backupDir"></param>
		protected virtual void backupExistingDnsZone(DnsZone zone, string backupDir)
		{
			throw new NotImplementedException();
		}

#endregion

#endregion
		/// <summary>
		/// Execute specified file and check exit code.
		/// </summary>
		/// <param name="exeFileName">File to execute</param>
		/// <param name="arguments">Command line arguments. Can be null.</param>
		protected void executeFile(string exeFileName, string arguments)
		{
			System.Diagnostics.Process restore = new System.Diagnostics.Process ();
			restore.StartInfo.FileName = exeFileName;
			restore.StartInfo.Arguments = arguments;
			restore.StartInfo.UseShellExecute = false;
			//Hide output window
			restore.StartInfo.CreateNoWindow = true;
			restore.StartInfo.RedirectStandardOutput = true;
			restore.StartInfo.RedirectStandardError = true;
			System.Text.StringBuilder errorOutput = new System.Text.StringBuilder();
			restore.ErrorDataReceived += delegate(object sender, System.Diagnostics.DataReceivedEventArgs e)
			{
				if (e.Data != null)
					errorOutput.AppendLine(e.Data);
			};
			
			DnsLogger.Debug(string.Format("Execute '{0}' with arguments '{1}'", exeFileName, arguments));
			if (restore.Start())
			{
				// Standard error is read asynchronously while standard output is read to its end,
				// so neither redirected pipe can fill up and block the child.
				restore.BeginErrorReadLine();
				string standardOutput = restore.StandardOutput.ReadToEnd();
				restore.WaitForExit();
				if (restore.ExitCode != 0)
				{
					throw new Exception( 
						string.Format("Execute '{0} {1}' failed with code {2} [{3}].", exeFileName, arguments, restore.ExitCode, standardOutput + errorOutput.ToString()));
				}
			}
			else
			{
				throw new Exception(string.Format("Unable to start '{0}'.", exeFileName));
			}
		}

		/// <summary>
		/// Read and set parameters to provider object.
		/// </summary>
		private void readProviderParameters()
		{
			Hashtable ht = DnsMigratorConfig.GetProviderParameters(this.ProviderName);
			if ( ht != null )
			{
				string val;
				System.Reflection.PropertyInfo pi;
				object pval;
				System.Reflection.FieldInfo fi;
				object fval;
				foreach(string entry in ht.Keys)
				{
					try
					{
						val = (string)ht[ entry ];
						// An empty configured value is taken as null, so the member is reset to
						// null or its type default.
						if ( val == string.Empty ) val = null;
						DnsLogger.Debug( string.Format("Set parameter '{0}' of '{2}' to '{1}'", entry, val, this.ProviderName ) );
						// Public properties are tried before public fields. Names are matched by
						// case, and values go through Convert.ChangeType, so "15" can set an int.
						pi = this.GetType().GetProperty( entry );
						if ( pi != null )
						{
							pval = null;
							if ( val != null )
								pval = Convert.ChangeType( val, pi.PropertyType );
							pi.SetValue( this, pval, null );
						}
						else
						{
							fi = this.GetType().GetField( entry );
							if ( fi != null )
							{
								fval = null;
								if ( val != null )
									fval = Convert.ChangeType( val, fi.FieldType );
								fi.SetValue( this, fval );
							}
							else
							{
								throw new Exception( string.Format("Unknown property '{0}'", entry ) );
							}
						}
					}
					catch(Exception er)
					{
						// A bad parameter is logged and skipped; the provider is still constructed
						// with the other parameters applied.
						DnsLogger.HandleException(er, false, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Base class for dns exceptions
	/// </summary>
	[Serializable]
	public class DnsProviderException : Exception
	{
		public DnsProviderException(string Message) : base(Message)
		{
		}

		public DnsProviderException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DnsProviderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// Unable to get information about zone or restore zone
	/// </summary>
	[Serializable]
	public class DnsProviderZoneException : DnsProviderException
	{
		public DnsProviderZoneException(string Message) : base(Message)
		{
		}

		public DnsProviderZoneException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DnsProviderZoneException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// It throws if zone does not found. It should not be an error
	/// </summary>
	[Serializable]
	public class DnsProviderZoneNotFoundException : DnsProviderZoneException
	{
		public DnsProviderZoneNotFoundException(string Message) : base(Message)
		{
		}

		public DnsProviderZoneNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DnsProviderZoneNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
