using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

using ForeignMigratorCore;
using ForeignMigratorCore.ZalnotorData;
using MigrModels76;
using RestoreCommon;
using Logger = ForeignMigratorCore.Logger;

namespace Restore76Exp
{
	/// <summary>
	/// Restores the transformed dump (objects/structure.xml, model MigrModels76) through the
	/// engine: each object of the structure becomes the engine's Add* calls, parent before child,
	/// one transaction per client. Then the content of the committed sites (hosting
	/// service/&lt;domain&gt;.tgz) and of their databases is restored.
	/// </summary>
	public class RestoreStructure
	{
		protected Domain m_currDomain = null;
		protected SubDomain m_currSubDomain = null;
		/// <summary>
		/// The mailbox being restored; null skips its children.
		/// </summary>
		protected MailBox m_currMailBox = null;
		protected ZalnotorDBServerInfo m_currentDBServer = null;

		private readonly string m_clientLogin;
		private readonly string m_backupDirectory;
		private readonly MigrationEngine m_engine;
		private readonly IDatabaseMappingManager m_databaseMappingManager;
		private string m_transformMappingFilename = null;
		private StringDictionary m_ipAddressesPairs = new StringDictionary();
		private StringCollection m_domainsMigrated = new StringCollection();

		/// <summary>
		/// The objects open in the structure, innermost last.
		/// </summary>
		private ArrayList m_open = new ArrayList();

		/// <summary>
		/// An object whose engine call waits for its leading parts (system user, account, IP
		/// address), which follow it in the structure; it is added when its first other child
		/// or its end comes.
		/// </summary>
		private object m_pending = null;
		private MigrModels76.SysUser m_pendingSysUser = null;
		private Account m_pendingAccount = null;
		private IpAddress m_pendingIp = null;

		private bool m_clientAdded = false;
		private bool m_hostingAdded = false;
		private bool m_dnsZoneOpened = false;
		private bool m_subdomainAdded = false;
		private object m_currentRow = null;
		private psabackup.subdomain m_currentSubdomainRow = null;
		private psabackup.data_base m_currentDatabaseRow = null;
		private DataBase m_currDataBase = null;

		/// <summary>
		/// The databases of the current client (model, name in the dump) whose content is
		/// restored once the client is committed.
		/// </summary>
		private ArrayList m_clientDatabases = new ArrayList();

		public RestoreStructure(string clientLogin, string backupDirectory, MigrationEngine migrationEngine, IDatabaseMappingManager databaseMappingManager)
		{
			m_clientLogin = clientLogin;
			m_backupDirectory = backupDirectory;
			m_engine = migrationEngine;
			m_databaseMappingManager = databaseMappingManager;
		}

		public string TransformMappingFilename
		{
			get { return m_transformMappingFilename; }
			set { m_transformMappingFilename = value; }
		}

		/// <summary>
		/// The domains the restore committed.
		/// </summary>
		public StringCollection DomainsMigrated
		{
			get { return m_domainsMigrated; }
		}

		/// <summary>
		/// Takes the IP map of the migration (source address or site name -> panel address).
		/// </summary>
		public void PrepareIpAddressesPairs(string ipMapXml)
		{
			IpAddressMapping.PrepareIpAddressesPairs(m_ipAddressesPairs, ipMapXml);
		}

		public void Do(AdminRestoringFlags adminRestoringFlags, string structureFile)
		{
			SerialXmlTextFormatter formatter = new SerialXmlTextFormatter(new ReadCallback(readCallback), "MigrModels76", "MigrModels76");
			using (FileStream stream = File.OpenRead(structureFile))
			{
				formatter.Read(stream);
			}

			foreach (string domainName in m_engine.RestoredDomains)
			{
				if (!m_domainsMigrated.Contains(domainName))
					m_domainsMigrated.Add(domainName);
			}

			RestoreHostingServices hostingServices = new RestoreHostingServices(Path.Combine(m_backupDirectory, "hosting service"));
			foreach (string domainName in m_domainsMigrated)
				hostingServices.RestoreHosting(Path.Combine(Path.Combine(m_backupDirectory, "hosting service"), domainName + ".tgz"), true, new StringDictionary());
		}

		#region Conversions the panel versions change
		protected virtual psabackup.hosting getPsaBackupHosting(Hosting hosting)
		{
			return MigrModel76toPsaBackup.Hosting(hosting);
		}

		protected virtual psabackup.subdomain getPsaBackupSubdomain(SubDomain subdomain)
		{
			return MigrModel76toPsaBackup.SubDomain(subdomain);
		}

		protected virtual psabackup.domain_alias getPsaBackupDomainAlias(DomainAlias domainAlias)
		{
			return MigrModel76toPsaBackup.DomainAlias(domainAlias);
		}

		protected virtual psabackup.data_base getPsaBackupDatabase(DataBase dataBase)
		{
			return MigrModel76toPsaBackup.DataBase(dataBase);
		}

		/// <summary>
		/// Whether a subdomain name may itself hold dots (a.b under the domain).
		/// </summary>
		protected virtual bool isComplexSubdomainNameSupport()
		{
			return false;
		}

		/// <summary>
		/// Adds m_currMailBox; on failure it is set to null and its children are skipped.
		/// </summary>
		protected virtual bool beginAddMailBox()
		{
			psabackup.account account = m_currMailBox.account == null ? null : MigrModel76toPsaBackup.Account(m_currMailBox.account);
			if (!m_engine.AddMail(ObjectMigrationStage.Begin, MigrModel76toPsaBackup.MailBox(m_currMailBox), account))
			{
				Logger.Logger.Warning(string.Format("InplaceRestoreEngine.AddMail {0} failed (returns false)", m_currMailBox.mail_name));
				m_currMailBox = null;
				return false;
			}
			return true;
		}

		protected virtual int maxMSSQLDatabaseName
		{
			get { return 32; }
		}

		protected virtual int maxMSSQLDatabaseUserName
		{
			get { return 32; }
		}

		protected virtual int maxMySQLDatabaseName
		{
			get { return 32; }
		}

		/// <summary>
		/// Chooses the panel's database server for the current database (the first of its type).
		/// </summary>
		protected virtual void setDBServerInfo()
		{
			ZalnotorDBServerInfo[] servers = MigratorZalnotorDataManager.GetZalnotorObjectFactory().UserDatabases.GetDbServersList(dbServerType(m_currDataBase.db_type));
			m_currentDBServer = servers != null && servers.Length > 0 ? servers[0] : null;
			if (m_currentDBServer != null && m_engine is InplaceRestoreEngine)
				((InplaceRestoreEngine)m_engine).SetDatabaseServerForRestore(m_currentDBServer);
		}

		/// <summary>
		/// ColdFusion data sources: the panel 7.6 has none, they are skipped.
		/// </summary>
		protected virtual bool processCFDSN(object obj, ReadStage stage)
		{
			return true;
		}

		protected virtual bool processCFDSNParam(object obj, ReadStage stage)
		{
			return true;
		}
		#endregion

		#region Reading the structure
		private object parent
		{
			get { return m_open.Count > 0 ? m_open[m_open.Count - 1] : null; }
		}

		private bool readCallback(object obj, ReadStage stage)
		{
			try
			{
				if (stage == ReadStage.End)
				{
					m_open.RemoveAt(m_open.Count - 1);
					end(obj);
					return true;
				}

				bool processed;
				if (m_pending != null && isPendingPart(obj))
				{
					processed = true;
				}
				else
				{
					if (m_pending != null && !startPending())
						return false;
					processed = begin(obj);
				}
				if (processed)
					m_open.Add(obj);
				return processed;
			}
			catch (Exception e)
			{
				Logger.Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
		}

		/// <summary>
		/// Whether obj is a leading part of the pending object: it is kept for it.
		/// </summary>
		private bool isPendingPart(object obj)
		{
			if (obj is MigrModels76.SysUser)
				m_pendingSysUser = (MigrModels76.SysUser)obj;
			else if (obj is Account)
				m_pendingAccount = (Account)obj;
			else if (obj is IpAddress && (m_pending is Hosting || m_pending is Forwarding))
				m_pendingIp = (IpAddress)obj;
			else
				return false;
			return true;
		}

		private bool begin(object obj)
		{
			if (obj is Dump)
				return true;
			if (obj is Client)
				return beginClient((Client)obj);
			if (obj is Domain)
				return beginDomain((Domain)obj);
			if (obj is Hosting || obj is SubDomain || obj is WebUser || obj is MailBox || obj is Forwarding)
				return setPending(obj);
			if (obj is ClientLimit)
				return addFields(obj, "client limit");
			if (obj is DomainLimit)
				return addFields(obj, "domain limit");
			if (obj is ClientPermission)
				return addFields(obj, "client permission");
			if (obj is ClientParameter)
				return m_engine.AddClientParameter(MigrModel76toPsaBackup.ClientParameter((ClientParameter)obj));
			if (obj is IpAddress && parent is Client)
				return m_engine.AddIPInClientPool(ipAddress((IpAddress)obj));
			if (obj is DomParam)
				return m_engine.AddDomainParameter(MigrModel76toPsaBackup.DomainParameter((DomParam)obj));
			if (obj is DnsZone)
				return m_engine.AddDnsZone(ObjectMigrationStage.Begin, MigrModel76toPsaBackup.DnsZone((DnsZone)obj));
			if (obj is DnsRecord)
				return addDnsRecord((DnsRecord)obj);
			if (obj is VirtualDirectory)
				return addRow(m_engine.AddVirtualDir(ObjectMigrationStage.Begin, (virtual_directory)(m_currentRow = MigrModel76toPsaBackup.VirtualDirectory((VirtualDirectory)obj))));
			if (obj is MimeType)
				return m_engine.AddMimeType(MigrModel76toPsaBackup.MimeType((MimeType)obj));
			if (obj is CustomError)
				return m_engine.AddCustomError((CustomError)obj);
			if (obj is DomainAlias)
				return addRow(m_engine.AddDomainAlias(ObjectMigrationStage.Begin, (psabackup.domain_alias)(m_currentRow = getPsaBackupDomainAlias((DomainAlias)obj))));
			if (obj is DomainService)
				return beginDomainService((DomainService)obj);
			if (obj is DataBase)
				return beginDatabase((DataBase)obj);
			if (obj is DBUser)
				return addDatabaseUser((DBUser)obj);
			if (obj is MailSystem)
				return true;
			if (obj is MailAlias)
				return m_currMailBox != null && m_engine.AddMailAlias(MigrModel76toPsaBackup.MailAlias((MailAlias)obj));
			if (obj is MailRedir)
				return m_currMailBox != null && m_engine.AddMailGroup(MigrModel76toPsaBackup.MailRedir((MailRedir)obj));
			if (obj is MailParam)
				return m_currMailBox != null && m_engine.AddMailParameter(MigrModel76toPsaBackup.MailParam((MailParam)obj));
			if (obj is MailList)
				return addRow(m_engine.AddMailList(ObjectMigrationStage.Begin, (psabackup.maillist)(m_currentRow = MigrModel76toPsaBackup.MailList((MailList)obj))));
			if (obj is MailListMember)
				return m_engine.AddMailListMember(((MailListMember)obj).e_mail);
			if (obj is FtpUser)
				return m_engine.AddFtpUser(MigrModel76toPsaBackup.FtpUser((FtpUser)obj), MigrModel76toPsaBackup.SysUser((FtpUser)obj), MigrModel76toPsaBackup.Account((FtpUser)obj));
			if (obj is AnonFtp)
				return m_engine.AddAnonFtp(MigrModel76toPsaBackup.AnonFtp((AnonFtp)obj));
			if (obj is ProtectedDir)
				return addRow(m_engine.AddProtectedDir(ObjectMigrationStage.Begin, (psabackup.protected_dir)(m_currentRow = MigrModel76toPsaBackup.ProtectedDir((ProtectedDir)obj))));
			if (obj is PrDirUser)
				return m_engine.AddProtectedDirUser(MigrModel76toPsaBackup.PrDirUser((PrDirUser)obj), MigrModel76toPsaBackup.Account(((PrDirUser)obj).account == null ? new Account() : ((PrDirUser)obj).account));
			if (obj is LogRotation)
				return m_engine.AddLogRotation(MigrModel76toPsaBackup.LogRotation((LogRotation)obj));
			if (obj is Performance)
				return m_engine.AddPerformance(((Performance)obj).bandwidth, ((Performance)obj).max_connections);
			if (obj is CFDSN)
				return processCFDSN(obj, ReadStage.Begin);
			if (obj is CFDSNParam)
				return processCFDSNParam(obj, ReadStage.Begin);

			Logger.Logger.Debug("RestoreStructure skips", obj.GetType().Name);
			return false;
		}

		/// <summary>
		/// Objects that the engine opens and closes get the row of their begin back at their end.
		/// </summary>
		private bool addRow(bool added)
		{
			if (!added)
				m_currentRow = null;
			return added;
		}

		private void end(object obj)
		{
			if (obj == m_pending)
			{
				if (!startPending())
					return;
			}

			if (obj is Client)
				endClient();
			else if (obj is Domain)
				endDomain();
			else if (obj is SubDomain)
				endSubdomain();
			else if (obj is MailBox)
				endMailBox();
			else if (obj is Forwarding)
				m_engine.AddForwarding(ObjectMigrationStage.End, null, null);
			else if (obj is DnsZone)
				m_engine.AddDnsZone(ObjectMigrationStage.End, MigrModel76toPsaBackup.DnsZone((DnsZone)obj));
			else if (obj is VirtualDirectory)
				m_engine.AddVirtualDir(ObjectMigrationStage.End, (virtual_directory)m_currentRow);
			else if (obj is DomainAlias)
				m_engine.AddDomainAlias(ObjectMigrationStage.End, (psabackup.domain_alias)m_currentRow);
			else if (obj is DomainService)
				m_engine.AddDomainService(ObjectMigrationStage.End, null);
			else if (obj is DataBase)
				endDatabase();
			else if (obj is MailList)
				m_engine.AddMailList(ObjectMigrationStage.End, (psabackup.maillist)m_currentRow);
			else if (obj is ProtectedDir)
				m_engine.AddProtectedDir(ObjectMigrationStage.End, (psabackup.protected_dir)m_currentRow);
			else if (obj is CFDSN)
				processCFDSN(obj, ReadStage.End);
		}
		#endregion

		#region Client and domain
		private bool beginClient(Client model)
		{
			psabackup.client client = MigrModel76toPsaBackup.Client(model);
			// A restore into a given client puts every client of the dump into that one.
			if (m_clientLogin != null && m_clientLogin != string.Empty)
				client.m_login = m_clientLogin;

			m_engine.BeginTransaction();
			RestoringHistory.AddClient(client.m_login);
			m_clientAdded = m_engine.AddClient(ObjectMigrationStage.Begin, client);
			if (!m_clientAdded)
			{
				m_engine.RollbackTransaction();
				return false;
			}
			m_clientDatabases.Clear();
			return true;
		}

		private void endClient()
		{
			m_engine.AddClient(ObjectMigrationStage.End, null);
			try
			{
				m_engine.CommitTransaction();
			}
			catch (Exception e)
			{
				Logger.Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				m_engine.RollbackTransaction();
				return;
			}
			restoreDatabasesContent();
		}

		private bool beginDomain(Domain model)
		{
			psabackup.domain domain = MigrModel76toPsaBackup.Domain(model);
			RestoringHistory.AddDomain(domain.m_name);
			RestoringHistory.BeginDomainStep("Restore domain");
			// Hosting is added with the domain's hosting; the domain starts without.
			domain.m_htype = "none";
			if (!m_engine.AddDomain(ObjectMigrationStage.Begin, domain))
			{
				RestoringHistory.EndStep();
				return false;
			}
			m_currDomain = model;
			m_hostingAdded = false;
			m_dnsZoneOpened = false;
			return true;
		}

		private void endDomain()
		{
			if (m_dnsZoneOpened)
				m_engine.AddDnsZone(ObjectMigrationStage.End, domainZone());
			if (m_hostingAdded)
				m_engine.AddHosting(ObjectMigrationStage.End, null, null, null, null);
			m_engine.AddDomain(ObjectMigrationStage.End, MigrModel76toPsaBackup.Domain(m_currDomain));
			m_currDomain = null;
			m_hostingAdded = false;
			m_dnsZoneOpened = false;
		}

		/// <summary>
		/// The domain's own zone, for the records the dump gives the domain itself.
		/// </summary>
		private psabackup.dns_zone domainZone()
		{
			DnsZone zone = new DnsZone(m_currDomain.dom_name, m_currDomain.displayName != null ? m_currDomain.displayName : m_currDomain.dom_name);
			zone.type = m_currDomain.dns_type;
			return MigrModel76toPsaBackup.DnsZone(zone);
		}

		private bool addDnsRecord(DnsRecord model)
		{
			if (m_currDomain == null)
				return false;
			if (!m_dnsZoneOpened && !(parent is DnsZone))
			{
				if (!m_engine.AddDnsZone(ObjectMigrationStage.Begin, domainZone()))
					return false;
				m_dnsZoneOpened = true;
			}

			psabackup.dns_rec record = MigrModel76toPsaBackup.DnsRecord(model);
			if (record.m_type == "A")
			{
				string ip = record.m_val;
				if (IpAddressMapping.MapIpAddress(m_ipAddressesPairs, ref ip))
				{
					if (record.m_displayVal == record.m_val)
						record.m_displayVal = ip;
					record.m_val = ip;
				}
			}
			return m_engine.AddDnsRecord(record);
		}

		/// <summary>
		/// Adds the limits, permissions or parameters a model object holds in its fields, one per
		/// field.
		/// </summary>
		private bool addFields(object model, string what)
		{
			foreach (FieldInfo field in model.GetType().GetFields())
			{
				if (!MigrModel76toPsaBackup.IsTypeAllowed(field))
					continue;
				bool added;
				if (model is ClientLimit)
					added = m_engine.AddClientLimit(MigrModel76toPsaBackup.Limit((Limit)model, field));
				else if (model is DomainLimit)
					added = m_engine.AddDomainLimit(MigrModel76toPsaBackup.Limit((Limit)model, field));
				else
					added = m_engine.AddClientPermission(MigrModel76toPsaBackup.ClientPermission((ClientPermission)model, field));
				if (!added)
					Logger.Logger.Warning(string.Format("The {0} {1} is not restored", what, field.Name));
			}
			return true;
		}

		private bool beginDomainService(DomainService model)
		{
			if (!m_engine.AddDomainService(ObjectMigrationStage.Begin, MigrModel76toPsaBackup.DomainService(model)))
				return false;
			foreach (FieldInfo field in model.GetType().GetFields())
			{
				if (MigrModel76toPsaBackup.IsTypeAllowed(field) && field.Name != "type" && field.Name != "status")
					m_engine.AddDomainServiceParameter(MigrModel76toPsaBackup.DomainServiceParameter(model, field));
			}
			return true;
		}

		/// <summary>
		/// The panel address of a site address: the IP map's for the site's name, or else for
		/// the address; the address itself when the map has neither.
		/// </summary>
		private psabackup.ip_address ipAddress(IpAddress model)
		{
			psabackup.ip_address ip = MigrModel76toPsaBackup.IpAddress(model);
			string mapped = m_currDomain != null ? m_currDomain.dom_name : null;
			if (mapped != null && IpAddressMapping.MapIpAddress(m_ipAddressesPairs, ref mapped))
			{
				ip.m_ip_address = mapped;
			}
			else
			{
				mapped = ip.m_ip_address;
				if (IpAddressMapping.MapIpAddress(m_ipAddressesPairs, ref mapped))
					ip.m_ip_address = mapped;
			}
			return ip;
		}
		#endregion

		#region Objects added with their leading parts
		private bool setPending(object obj)
		{
			if (obj is SubDomain && !m_hostingAdded)
				return false;

			m_pending = obj;
			m_pendingSysUser = null;
			m_pendingAccount = null;
			m_pendingIp = null;
			return true;
		}

		/// <summary>
		/// Adds the pending object with the parts read for it; false when the engine refuses it
		/// (its children are then skipped).
		/// </summary>
		private bool startPending()
		{
			object obj = m_pending;
			m_pending = null;

			if (obj is Hosting)
			{
				Hosting hosting = (Hosting)obj;
				hosting.sys_usr = m_pendingSysUser;
				hosting.acnt = m_pendingAccount;
				hosting.ip_addr = m_pendingIp;
				m_hostingAdded = m_engine.AddHosting(ObjectMigrationStage.Begin, getPsaBackupHosting(hosting),
					ipAddress(m_pendingIp != null ? m_pendingIp : new IpAddress()), sysUser(m_pendingSysUser), account(m_pendingAccount));
				return m_hostingAdded;
			}
			if (obj is SubDomain)
			{
				return beginSubdomain((SubDomain)obj);
			}
			if (obj is WebUser)
			{
				WebUser webUser = (WebUser)obj;
				webUser.sys_usr = m_pendingSysUser;
				webUser.acnt = m_pendingAccount;
				return m_engine.AddWebUser(MigrModel76toPsaBackup.WebUser(webUser), sysUser(m_pendingSysUser), account(m_pendingAccount));
			}
			if (obj is MailBox)
			{
				m_currMailBox = (MailBox)obj;
				if (m_pendingAccount != null)
					m_currMailBox.account = m_pendingAccount;
				return beginAddMailBox();
			}
			if (obj is Forwarding)
			{
				Forwarding forwarding = (Forwarding)obj;
				forwarding.ip_addr = m_pendingIp;
				return m_engine.AddForwarding(ObjectMigrationStage.Begin, MigrModel76toPsaBackup.Forwarding(forwarding), ipAddress(m_pendingIp != null ? m_pendingIp : new IpAddress()));
			}
			return true;
		}

		private static psabackup.sys_user sysUser(MigrModels76.SysUser model)
		{
			return model == null ? null : MigrModel76toPsaBackup.SysUser(model);
		}

		private static psabackup.account account(Account model)
		{
			return MigrModel76toPsaBackup.Account(model != null ? model : new Account());
		}

		private bool beginSubdomain(SubDomain model)
		{
			if (!isComplexSubdomainNameSupport() && model.name != null && model.name.IndexOf('.') >= 0)
			{
				string message = string.Format("The subdomain '{0}' of the domain '{1}' is skipped: the panel takes no dots in a subdomain name", model.name, m_currDomain.dom_name);
				Logger.Logger.Warning(message);
				Logger.Logger.Admin(message);
				return false;
			}

			m_currSubDomain = model;
			m_currentSubdomainRow = getPsaBackupSubdomain(model);
			m_subdomainAdded = m_engine.AddSubdomain(ObjectMigrationStage.Begin, m_currentSubdomainRow,
				sysUser(m_pendingSysUser), m_pendingSysUser == null ? null : account(m_pendingAccount));
			if (!m_subdomainAdded)
				m_currSubDomain = null;
			return m_subdomainAdded;
		}

		private void endSubdomain()
		{
			if (m_subdomainAdded)
				m_engine.AddSubdomain(ObjectMigrationStage.End, m_currentSubdomainRow, null, null);
			m_subdomainAdded = false;
			m_currSubDomain = null;
		}

		private void endMailBox()
		{
			if (m_currMailBox != null)
				m_engine.AddMail(ObjectMigrationStage.End, null, null);
			m_currMailBox = null;
		}
		#endregion

		#region Databases
		private static ZalnotorDBServerType dbServerType(string dbType)
		{
			return dbType == "mssql" ? ZalnotorDBServerType.MSSQL : ZalnotorDBServerType.MySQL;
		}

		/// <summary>
		/// A name the panel's database server takes: cut to the longest it allows.
		/// </summary>
		private string limitName(string name, int maxLength)
		{
			return name != null && name.Length > maxLength ? name.Substring(0, maxLength) : name;
		}

		private bool beginDatabase(DataBase model)
		{
			m_currDataBase = model;
			setDBServerInfo();

			string originalName = model.db_name;
			model.db_name = limitName(originalName, model.db_type == "mssql" ? maxMSSQLDatabaseName : maxMySQLDatabaseName);
			m_currentDatabaseRow = getPsaBackupDatabase(model);
			if (!m_engine.AddDataBase(ObjectMigrationStage.Begin, m_currentDatabaseRow))
			{
				m_currDataBase = null;
				return false;
			}
			if (m_currentDatabaseRow.m_name != originalName)
				m_databaseMappingManager.AddDatabaseMapping(model.db_type, originalName, m_currentDatabaseRow.m_name);
			model.db_name = m_currentDatabaseRow.m_name;
			return true;
		}

		private bool addDatabaseUser(DBUser model)
		{
			if (m_currDataBase == null)
				return false;
			if (m_currDataBase.db_type == "mssql")
				model.login = limitName(model.login, maxMSSQLDatabaseUserName);
			m_currDataBase.db_users.Add(model);
			return m_engine.AddDataBaseUser(MigrModel76toPsaBackup.DBUser(model));
		}

		private void endDatabase()
		{
			m_engine.AddDataBase(ObjectMigrationStage.End, m_currentDatabaseRow);
			if (m_currentDBServer != null)
				m_clientDatabases.Add(new object[] { m_currDataBase, m_currentDBServer });
			m_currDataBase = null;
		}

		/// <summary>
		/// Restores the content and users of the committed client's databases on their server,
		/// when the engine finds it available.
		/// </summary>
		private void restoreDatabasesContent()
		{
			foreach (object[] entry in m_clientDatabases)
			{
				DataBase dataBase = (DataBase)entry[0];
				ZalnotorDBServerInfo server = (ZalnotorDBServerInfo)entry[1];
				DbConnectionState state = dataBase.db_type == "mssql" ? m_engine.MsSqlState : m_engine.MySqlState;
				if ((state & DbConnectionState.Available) != DbConnectionState.Available)
				{
					Logger.Logger.Warning(RL.GetString("LOG_DATABASE_CONTENT_SKIPPED", DatabaseUtilities.GetFullDbTypeName(dataBase.db_type), dataBase.db_name));
					continue;
				}

				RestoreClientsDatabases databases = new RestoreClientsDatabases(Path.Combine(m_backupDirectory, "databases"), server, MigratorZalnotorDataManager.GetZalnotorObjectFactory().UserDatabases);
				if (!databases.RestoreDataBase(dataBase, m_databaseMappingManager.GetOriginalDatabaseName(dataBase.db_type, dataBase.db_name)))
					continue;
				foreach (DBUser user in dataBase.db_users)
				{
					if (dataBase.db_type == "mssql")
						databases.RestoreMsSqlUser(dataBase.db_name, user);
					else
						databases.RestoreMySqlUser(dataBase.db_name, user);
				}
			}
			m_clientDatabases.Clear();
		}
		#endregion
	}
}
