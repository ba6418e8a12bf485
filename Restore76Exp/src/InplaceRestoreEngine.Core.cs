using System;
using System.Collections;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Xml;

using ForeignMigratorCore;
using ForeignMigratorCore.ZalnotorData;
using psaobsolete;
using psabackup;
using RestoreCommon;
using MySql.Data.MySqlClient;

namespace Restore76Exp
{
	/// <summary>
	/// The core of the engine: rows to the panel database (insert, mapping onto existing rows, id
	/// lists), transactions, DNS of a domain, database server states, and the members the mail
	/// restore engines use (MailMigrationEngine).
	/// </summary>
	public partial class InplaceRestoreEngine : MigrationEngine, MigrationEngineBase, MailMigrationEngine, DatabaseMigrationEngine, DnsMigrationEngine, FtpMigrationEngine
	{
		#region Rows
		/// <summary>
		/// The columns that identify an existing row of a table (findMapping, map).
		/// </summary>
		private static readonly Hashtable m_mappingKeys = createMappingKeys();

		/// <summary>
		/// Tables whose rows are not inserted twice: insert maps the object onto the existing row.
		/// </summary>
		private static readonly string[] m_mappedOnInsert = { "clients", "domains", "templates" };

		private static Hashtable createMappingKeys()
		{
			Hashtable keys = new Hashtable();
			keys["clients"] = new string[] { "login" };
			keys["domains"] = new string[] { "name" };
			keys["templates"] = new string[] { "name" };
			keys["ip_addresses"] = new string[] { "ip_address" };
			keys["mail"] = new string[] { "dom_id", "mail_name" };
			keys["MailLists"] = new string[] { "dom_id", "name" };
			keys["DomainServices"] = new string[] { "dom_id", "type" };
			return keys;
		}

		/// <summary>
		/// The description of a row to restore; its XML carries the row's values as attributes.
		/// </summary>
		protected ObjectDesc createObjectDesc(object obj)
		{
			XmlElement xml = m_xmlDoc.CreateElement(obj.GetType().Name);
			foreach (FieldInfo field in obj.GetType().GetFields())
			{
				object value = field.GetValue(obj);
				if (field.Name.StartsWith("m_") && value != null)
					xml.SetAttribute(field.Name.Substring(2), value.ToString());
			}
			return new ObjectDesc(obj, xml);
		}

		/// <summary>
		/// Writes the row to the panel database (status Inserted, the row gets its id). A client,
		/// domain or template that the panel has already is not written again: the object takes
		/// the existing row (status Mapped). False when the row cannot be written.
		/// </summary>
		protected bool insert(ObjectDesc desc)
		{
			try
			{
				string table = ((DbObject)desc.m_obj).TableName;
				if (Array.IndexOf(m_mappedOnInsert, table) >= 0 && findMapping(desc.m_obj, table))
					return map(desc, table);

				((DbObject)desc.m_obj).insert(m_env);
				desc.m_status = RestoreStatus.Inserted;
				return true;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				Msc.HandleException(ex, false, true);
				return false;
			}
		}

		private QueryBuilder mappingQuery(object obj, string table)
		{
			string[] keys = (string[])m_mappingKeys[table];
			if (keys == null)
				throw new ArgumentException("No mapping for the table " + table, "table");

			QueryBuilder query = new QueryBuilder(m_env.db);
			foreach (string key in keys)
			{
				FieldInfo field = obj.GetType().GetField("m_" + key);
				query.add(key, (string)field.GetValue(obj), DbObject.fieldType(field));
			}
			return query;
		}

		/// <summary>
		/// Whether the panel database has the row of obj in table (same key columns).
		/// </summary>
		protected bool findMapping(object obj, string table)
		{
			using (PSAMySQLRecordSet rs = mappingQuery(obj, table).query("COUNT(*)", table))
			{
				return rs.next() && rs[0] != "0";
			}
		}

		/// <summary>
		/// Makes desc stand for the existing row of its object in table: the object takes the
		/// row's id and, for the fields it has no value of, the row's values.
		/// </summary>
		protected bool map(ObjectDesc desc, string table)
		{
			using (PSAMySQLRecordSet rs = mappingQuery(desc.m_obj, table).query("*", table))
			{
				if (!rs.next())
					return false;

				for (int i = 0; i < rs.columnCount; i++)
				{
					FieldInfo field = desc.m_obj.GetType().GetField("m_" + rs.getColumnName(i));
					if (field != null && (field.Name == "m_id" || field.GetValue(desc.m_obj) == null))
						field.SetValue(desc.m_obj, rs[i]);
				}
			}
			desc.m_status = RestoreStatus.Mapped;
			return true;
		}

		/// <summary>
		/// A creation date as the panel database keeps it (yyyy-MM-dd); today when the date is
		/// missing or not a date.
		/// </summary>
		protected string formatDate(string date)
		{
			DateTime value;
			if (date == null || !DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
				value = DateTime.Now;
			return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		private static bool isNewListId(string id)
		{
			return id == null || id == string.Empty || id == "0";
		}

		private string nextListId(string table, string column)
		{
			using (PSAMySQLRecordSet rs = m_env.db.query(string.Format("SELECT IFNULL(MAX(`{0}`), 0) + 1 FROM `{1}`", column, table)))
			{
				rs.next();
				return rs[0];
			}
		}

		/// <summary>
		/// Adds the id to the repository (id list) repId. Returns the id of a new list when repId
		/// names none, null when the list is kept (or id is already in it).
		/// </summary>
		protected string addInRepository(string repId, string id)
		{
			if (id == null || id == string.Empty)
				return null;

			bool newList = isNewListId(repId);
			if (newList)
			{
				repId = nextListId("repository", "rep_id");
			}
			else
			{
				QueryBuilder exists = new QueryBuilder(m_env.db);
				exists.add("rep_id", repId, false);
				exists.add("component_id", id, false);
				using (PSAMySQLRecordSet rs = exists.query("COUNT(*)", "repository"))
				{
					if (rs.next() && rs[0] != "0")
						return null;
				}
			}

			QueryBuilder insertion = new QueryBuilder(m_env.db);
			insertion.add("rep_id", repId, false);
			insertion.add("component_id", id, false);
			insertion.execInsert("repository");
			return newList ? repId : null;
		}

		/// <summary>
		/// Writes a limit, permission or parameter into the list its m_id names (one row per name;
		/// a name the list has already gets the new value). Returns the id of a new list when
		/// m_id names none, otherwise null.
		/// </summary>
		private string addToList(ObjectDesc desc, string nameColumn)
		{
			DbObject row = (DbObject)desc.m_obj;
			FieldInfo idField = row.GetType().GetField("m_id");
			FieldInfo nameField = row.GetType().GetField("m_" + nameColumn);
			FieldInfo valueField = row.GetType().GetField("m_value");

			bool newList = isNewListId((string)idField.GetValue(row));
			if (newList)
			{
				idField.SetValue(row, nextListId(row.TableName, "id"));
			}
			else
			{
				QueryBuilder existing = new QueryBuilder(m_env.db);
				existing.add("id", (string)idField.GetValue(row), false);
				existing.add(nameColumn, (string)nameField.GetValue(row), true);
				QueryBuilder value = new QueryBuilder(m_env.db);
				value.add("value", (string)valueField.GetValue(row), true);
				if (value.execUpdate(row.TableName, existing) > 0)
				{
					desc.m_status = RestoreStatus.Mapped;
					return null;
				}
			}

			row.insert(m_env);
			desc.m_status = RestoreStatus.Inserted;
			return newList ? (string)idField.GetValue(row) : null;
		}

		protected string addLimit(ObjectDesc desc)
		{
			return addToList(desc, "limit_name");
		}

		protected string addPermission(ObjectDesc desc)
		{
			return addToList(desc, "permission");
		}

		protected string addParameter(ObjectDesc desc)
		{
			return addToList(desc, "parameter");
		}

		/// <summary>
		/// The web statistics of a hosting: none when the dump gives none or the panel lacks the
		/// statistics program it names.
		/// </summary>
		protected void processHostingWebStats(hosting param)
		{
			if (param.m_webstat == null || param.m_webstat == string.Empty)
			{
				param.m_webstat = "none";
			}
			else if (param.m_webstat != "none" && !m_env.ComponentInstalled(param.m_webstat))
			{
				ForeignMigratorCore.Logger.Logger.Warning(string.Format("The web statistics '{0}' are not installed; the domain gets none", param.m_webstat));
				param.m_webstat = "none";
			}
		}

		private void onSQLExecEvent(string sql)
		{
			ForeignMigratorCore.Logger.Logger.Debug("SQL exec", sql);
		}

		private void onSQLQueryEvent(string sql)
		{
			ForeignMigratorCore.Logger.Logger.Debug("SQL query", sql);
		}
		#endregion

		#region Database servers
		/// <summary>
		/// NotConfigured without a host; Available (and Local for this machine) when it accepts
		/// the login; Configured when it does not.
		/// </summary>
		protected DbConnectionState getMSSQLServerState(ZalnotorDBServerInfo info)
		{
			if (info == null || info.Host == null || info.Host == string.Empty)
				return DbConnectionState.NotConfigured;

			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = info.HasPort ? info.Host + "," + info.Port : info.Host;
			builder.UserID = info.User;
			builder.Password = info.Password;
			builder.ConnectTimeout = 5;
			return getServerState(new SqlConnection(builder.ConnectionString), info.Host);
		}

		protected DbConnectionState getMySQLServerState(ZalnotorDBServerInfo info)
		{
			if (info == null || info.Host == null || info.Host == string.Empty)
				return DbConnectionState.NotConfigured;

			MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
			builder.Server = info.Host;
			if (info.HasPort)
				builder.Port = uint.Parse(info.Port);
			builder.UserID = info.User;
			builder.Password = info.Password;
			builder.ConnectionTimeout = 5;
			return getServerState(new MySqlConnection(builder.ConnectionString), info.Host);
		}

		private static DbConnectionState getServerState(System.Data.IDbConnection connection, string host)
		{
			DbConnectionState local = DatabaseUtilities.IsLocalhostMSSQL(host) ? DbConnectionState.Local : 0;
			try
			{
				using (connection)
				{
					connection.Open();
				}
				return DbConnectionState.Available | local;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
				return DbConnectionState.Configured | local;
			}
		}

		/// <summary>
		/// The database server the databases of the dump go to.
		/// </summary>
		public virtual void SetDatabaseServerForRestore(ZalnotorDBServerInfo dbServerInfo)
		{
			m_selectedDbServerInfo = dbServerInfo;
		}
		#endregion

		#region Domain
		/// <summary>
		/// The panel stand-in runs every site in one application pool: there is nothing to set
		/// for the domain.
		/// </summary>
		protected void checkDomainAppPool()
		{
		}

		/// <summary>
		/// Forgets the DNS data of the domain before.
		/// </summary>
		protected void cleanupDomainDNS()
		{
			m_currentDomainDNSRecords.Clear();
			m_currentDnsZone = null;
			m_currentDomainsSubdomains.Clear();
			m_currentDNSZoneType = string.Empty;
			m_domainIpAddress = null;
		}

		/// <summary>
		/// Ends the domain: its virtual directories, DNS data and open objects are forgotten.
		/// </summary>
		protected virtual void cleanupAfterDomanAdded()
		{
			EndDomain();
			cleanupDomainDNS();
			m_currentDomainConatainsAliases = false;
			m_currentDomainUser = null;
			m_currentDomainService = null;
			m_currentAlias = null;
			m_currentHosting = null;
			m_currentDomain = null;
		}

		/// <summary>
		/// The IP address of the current domain in the panel: its hosting's or forwarding's, or
		/// the one a mail domain was given (SetMailDomainIpAddress); null when it has none.
		/// </summary>
		protected string getDomainIpFromIpAddresses()
		{
			foreach (string table in new string[] { "hosting", "forwarding" })
			{
				QueryBuilder owner = new QueryBuilder(m_env.db);
				owner.add("dom_id", ((domain)m_currentDomain.m_obj).m_id, false);
				string ipId = null;
				using (PSAMySQLRecordSet rs = owner.query("ip_address_id", table))
				{
					if (rs.next())
						ipId = rs[0];
				}
				if (ipId == null)
					continue;

				QueryBuilder ip = new QueryBuilder(m_env.db);
				ip.add("id", ipId, false);
				using (PSAMySQLRecordSet rs = ip.query("ip_address", "ip_addresses"))
				{
					if (rs.next())
						return rs[0];
				}
			}
			return m_domainIpAddress;
		}

		/// <summary>
		/// Whether the records of a domain alias's own zone are restored (by the engine of the
		/// panel version, after processDNS).
		/// </summary>
		protected virtual bool allowDnsAliasZoneRecordsMigration()
		{
			return false;
		}

		/// <summary>
		/// Writes the DNS of the current domain at its end: a domain without a zone gets one; its
		/// zone gets the panel's DNS template for the domain's IP address (unless switched off),
		/// the records of the dump (merged, or replacing the records of the same host and type),
		/// and an A record per subdomain.
		/// </summary>
		protected virtual void processDNS()
		{
			domain dom = (domain)m_currentDomain.m_obj;
			string displayName = dom.m_displayName != null && dom.m_displayName != string.Empty ? dom.m_displayName : dom.m_name;

			if (isNewListId(dom.m_dns_zone_id))
			{
				dns_zone zone = new dns_zone();
				zone.m_name = dom.m_name;
				zone.m_displayName = displayName;
				zone.m_type = m_defaultDnsZoneType != null ? m_defaultDnsZoneType : "master";
				zone.m_status = "0";
				setDnsZoneParams(zone, true);
				ObjectDesc zoneDesc = createObjectDesc(zone);
				if (!insert(zoneDesc))
					return;
				zoneDesc.m_parents.Add(m_currentDomain);
				m_currentDomain.m_childs.Add(zoneDesc);
				dom.m_dns_zone_id = zone.m_id;
				dom.m_cr_date = formatDate(dom.m_cr_date);
				m_currentDomain.saveAgain(m_env);
				m_currentDomainDNSRecords.Add(zoneDesc, new ArrayList());
			}

			foreach (DictionaryEntry entry in m_currentDomainDNSRecords)
			{
				ObjectDesc zoneDesc = (ObjectDesc)entry.Key;
				ArrayList records = (ArrayList)entry.Value;
				dns_zone zone = (dns_zone)zoneDesc.m_obj;
				if (zone.m_name != dom.m_name)
				{
					if (!allowDnsAliasZoneRecordsMigration() && records.Count > 0)
					{
						FileLog.AddRawLog(string.Format("InplaceRestoreEngine::processDNS records of the zone '{0}' skipped", zone.m_name));
						records.Clear();
					}
					continue;
				}

				m_currentDNSZoneType = zone.m_type;
				string ip = getDomainIpForDNS(dom.m_id, dom.m_name, records);
				if (m_useZalnotorDnsTemplate && ip != null)
					addDnsTemplate(zoneDesc, dom.m_name, displayName, ip);
				mergeDnsZoneRecords(zoneDesc, records);
				if (ip != null)
					addSubdomainsDns(zoneDesc, dom.m_name, displayName, ip);
			}
		}

		/// <summary>
		/// Adds the records of the dump to the zone: merged with its records (mergeDnsRecord), or
		/// replacing the records of the same host and type when the current records are to be
		/// overwritten.
		/// </summary>
		protected void mergeDnsZoneRecords(ObjectDesc zoneDesc, ArrayList records)
		{
			string zoneId = ((dns_zone)zoneDesc.m_obj).m_id;
			foreach (dns_rec rec in records)
			{
				rec.m_dns_zone_id = zoneId;
				if (rec.m_displayHost == null)
					rec.m_displayHost = rec.m_host;
				if (rec.m_displayVal == null)
					rec.m_displayVal = rec.m_val;
				rec.m_time_stamp = getDnsRecorTimeStamp();

				ObjectDesc recDesc = createObjectDesc(rec);
				bool added;
				if (m_overwriteCurrentDNSZonerecords)
				{
					QueryBuilder current = new QueryBuilder(m_env.db);
					current.add("dns_zone_id", zoneId, false);
					current.add("type", rec.m_type, true);
					current.add("host", rec.m_host, true);
					current.execDelete("dns_recs");
					rec.m_id = "0";
					added = insert(recDesc);
				}
				else
				{
					added = mergeDnsRecord(recDesc);
				}

				if (added)
				{
					recDesc.m_parents.Add(zoneDesc);
					zoneDesc.m_childs.Add(recDesc);
				}
			}
		}
		#endregion

		#region Transactions
		public void BeginTransaction()
		{
			m_transactionHelper.BeginTransaction();
		}

		public void CommitTransaction()
		{
			m_transactionHelper.CommitTransaction();
			m_domainsForDel.Clear();
			m_usersForDel.Clear();
		}

		/// <summary>
		/// Undoes the rows of the transaction; its content mapping and its queued actions are
		/// dropped.
		/// </summary>
		public void RollbackTransaction()
		{
			m_transactionHelper.RollbackTransaction();
			m_fileMapping.Clear();
			m_domainsForDel.Clear();
			m_usersForDel.Clear();
		}
		#endregion

		#region Members of MigrationEngine without a body elsewhere
		public bool AddSubdomainHttpSSLDirectory(string sourceDirectory, string relativePath)
		{
			return AddSubdomainHttpSSLFile(sourceDirectory, relativePath);
		}

		public bool AddWebApp(webapp param)
		{
			return addDomainChild(param);
		}

		public bool AddCustomButton(custom_buttons param)
		{
			return addDomainChild(param);
		}

		private bool addDomainChild(object param)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				ObjectDesc desc = createObjectDesc(param);
				if (!insert(desc))
					return false;

				m_currentDomain.m_childs.Add(desc);
				desc.m_parents.Add(m_currentDomain);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				Msc.HandleException(ex, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region MailMigrationEngine
		/// <summary>
		/// The IP address a mail domain (no hosting) is given for its DNS.
		/// </summary>
		private string m_domainIpAddress = null;
		private ObjectDesc m_currentMailIp = null;
		private bool m_currentMailDomainExisted = false;
		private bool m_currentMailExisted = false;
		private bool m_currentMailListExisted = false;

		/// <summary>
		/// The limits a new mail domain gets: unlimited (-1).
		/// </summary>
		private static readonly string[] m_defaultDomainLimits = { "disk_space", "max_box", "mbox_quota", "max_redir", "max_mg", "max_resp", "max_maillists", "max_wu", "max_db", "max_subdom", "expiration" };

		public MigrationEngineBase MigrationEngineBase
		{
			get { return this; }
		}

		/// <summary>
		/// Begin: takes the panel's client login (false when there is none); End: ends the client.
		/// </summary>
		public bool SetMailClientAccount(ObjectMigrationStage stage, string login)
		{
			if (stage == ObjectMigrationStage.End)
				return AddClient(stage, null);

			client param = new client();
			param.m_login = login;
			ObjectDesc desc = createObjectDesc(param);
			if (!findMapping(param, "clients") || !map(desc, "clients"))
				return false;
			m_currentClient = desc;
			return true;
		}

		public bool SetNewMailClient(ObjectMigrationStage stage, string login, string password, string pname)
		{
			client param = new client();
			param.m_login = login;
			param.m_passwd = password;
			param.m_pname = pname;
			param.m_status = "0";
			return AddClient(stage, param);
		}

		/// <summary>
		/// Begin: takes the panel's domain (alreadyMigrated) or adds it to the current client as
		/// a domain without hosting; End: ends the domain.
		/// </summary>
		public bool SetMailDomain(ObjectMigrationStage stage, string domainName, out bool alreadyMigrated)
		{
			domain param = new domain();
			param.m_name = domainName;
			if (stage == ObjectMigrationStage.End)
			{
				alreadyMigrated = m_currentMailDomainExisted;
				if (!m_currentMailDomainExisted)
					return AddDomain(stage, param);
				m_currentDomain = null;
				return true;
			}

			ObjectDesc desc = createObjectDesc(param);
			alreadyMigrated = m_currentMailDomainExisted = findMapping(param, "domains");
			if (alreadyMigrated)
			{
				if (!map(desc, "domains"))
					return false;
				m_currentDomain = desc;
				return true;
			}

			param.m_displayName = domainName;
			param.m_htype = "none";
			param.m_status = "0";
			param.m_cr_date = formatDate(null);
			if (!AddDomain(stage, param))
				return false;
			AddDomainWithouthosting(m_currentDomain);
			return true;
		}

		public bool SetMailDomainService(ObjectMigrationStage stage)
		{
			return setDomainService(stage, "mail");
		}

		public bool SetMailListService(ObjectMigrationStage stage)
		{
			return setDomainService(stage, "maillists");
		}

		/// <summary>
		/// Begin: takes the current domain's service of the type, or adds it; End: ends it.
		/// </summary>
		private bool setDomainService(ObjectMigrationStage stage, string type)
		{
			if (stage == ObjectMigrationStage.End || m_currentDomain == null)
				return AddDomainService(stage, null);

			domainservice param = new domainservice();
			param.m_dom_id = ((domain)m_currentDomain.m_obj).m_id;
			param.m_type = type;
			ObjectDesc desc = createObjectDesc(param);
			if (findMapping(param, "DomainServices") && map(desc, "DomainServices"))
			{
				m_currentDomainService = desc;
				return true;
			}
			param.m_status = "0";
			return AddDomainService(stage, param);
		}

		public bool SetDefaultDomainLimits()
		{
			foreach (string name in m_defaultDomainLimits)
			{
				limit param = new limit();
				param.m_limit_name = name;
				param.m_value = "-1";
				if (!AddDomainLimit(param))
					return false;
			}
			return true;
		}

		public bool AddIpAddress(ObjectMigrationStage stage, string ip)
		{
			if (stage == ObjectMigrationStage.End)
			{
				m_currentMailIp = null;
				return AddIPAddress(stage, null);
			}

			ip_address param = new ip_address();
			param.m_ip_address = ip;
			if (!AddIPAddress(stage, param))
				return false;
			m_currentMailIp = m_currentIP;
			return true;
		}

		public bool SetMailDomainIpAddress()
		{
			if (m_currentDomain == null || m_currentMailIp == null)
				return false;
			m_domainIpAddress = ((ip_address)m_currentMailIp.m_obj).m_ip_address;
			return true;
		}

		public bool AddIPInClientPool(string ip)
		{
			ip_address param = new ip_address();
			param.m_ip_address = ip;
			return AddIPInClientPool(param);
		}

		public bool SetMailGroupAccount(ObjectMigrationStage stage, string name, string password, long quota, bool postbox, out bool alreadyMigrated)
		{
			return setMail(stage, name, password, quota, postbox, true, out alreadyMigrated);
		}

		public bool SetMailAccount(ObjectMigrationStage stage, string name, string password, long quota, bool postbox, out bool alreadyMigrated)
		{
			return setMail(stage, name, password, quota, postbox, false, out alreadyMigrated);
		}

		/// <summary>
		/// Begin: takes the current domain's mail name (alreadyMigrated) or adds it with its
		/// account; End: ends it.
		/// </summary>
		private bool setMail(ObjectMigrationStage stage, string name, string password, long quota, bool postbox, bool group, out bool alreadyMigrated)
		{
			if (stage == ObjectMigrationStage.End)
			{
				alreadyMigrated = m_currentMailExisted;
				return AddMail(stage, null, null);
			}

			alreadyMigrated = false;
			if (m_currentDomain == null)
				return false;

			mail param = new mail();
			param.m_dom_id = ((domain)m_currentDomain.m_obj).m_id;
			param.m_mail_name = name;
			ObjectDesc desc = createObjectDesc(param);
			alreadyMigrated = m_currentMailExisted = findMapping(param, "mail");
			if (alreadyMigrated)
			{
				if (!map(desc, "mail"))
					return false;
				m_currentMail = desc;
				return true;
			}

			account acnt = new account();
			acnt.m_password = password;
			acnt.m_type = "plain";
			param.m_postbox = postbox ? "true" : "false";
			param.m_mail_group = group ? "true" : "false";
			param.m_mbox_quota = quota.ToString(CultureInfo.InvariantCulture);
			param.m_redirect = "false";
			param.m_autoresponder = "false";
			return AddMail(stage, param, acnt);
		}

		public bool AddMailAlias(string alias)
		{
			mail_alias param = new mail_alias();
			param.m_alias = alias;
			return AddMailAlias(param);
		}

		public bool AddMailGroup(string address)
		{
			mail_redir param = new mail_redir();
			param.m_address = address;
			return AddMailGroup(param);
		}

		public bool SetMailRedirect(string address, bool enabled)
		{
			return updateCurrentMail("m_redir_addr", address, "m_redirect", enabled);
		}

		public bool SetResponder(bool enabled)
		{
			return updateCurrentMail(null, null, "m_autoresponder", enabled);
		}

		private bool updateCurrentMail(string field, string value, string flagField, bool flag)
		{
			try
			{
				if (m_currentMail == null)
					return false;

				mail param = (mail)m_currentMail.m_obj;
				if (field != null)
					typeof(mail).GetField(field).SetValue(param, value);
				typeof(mail).GetField(flagField).SetValue(param, flag ? "true" : "false");
				param.saveAgain(m_env);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				Msc.HandleException(ex, false, true);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Begin: takes the current domain's mail list (alreadyMigrated) or adds it, the panel's
		/// list manager creating it at the commit; End: ends it.
		/// </summary>
		public bool SetMailList(ObjectMigrationStage stage, string name, string admin, bool enabled, out bool alreadyMigrated)
		{
			if (stage == ObjectMigrationStage.End)
			{
				alreadyMigrated = m_currentMailListExisted;
				if (!m_currentMailListExisted)
					return AddMailList(stage, null);
				m_currentMailList = null;
				return true;
			}

			alreadyMigrated = false;
			if (m_currentDomain == null)
				return false;

			maillist param = new maillist();
			param.m_dom_id = ((domain)m_currentDomain.m_obj).m_id;
			param.m_name = name;
			ObjectDesc desc = createObjectDesc(param);
			alreadyMigrated = m_currentMailListExisted = findMapping(param, "MailLists");
			if (alreadyMigrated)
			{
				if (!map(desc, "MailLists"))
					return false;
				m_currentMailList = desc;
				return true;
			}

			param.m_status = enabled ? "0" : "1";
			if (!AddMailList(stage, param))
				return false;

			MailListInfo info = new MailListInfo();
			info.maillist = m_currentMailList;
			info.adminmail = admin;
			info.domain = ((domain)m_currentDomain.m_obj).m_name;
			AddMailListInfo(info);
			return true;
		}

		public bool SetMailListMember(string address)
		{
			return AddMailListMember(address);
		}

		public bool AddMailResponder(ObjectMigrationStage stage, string name, string subject, string body, string replyTo, int dayNo, bool enabled)
		{
			mail_resp param = new mail_resp();
			param.m_resp_name = name;
			param.m_subject = subject;
			param.m_text = body;
			param.m_reply_to = replyTo;
			param.m_ans_freq = dayNo.ToString(CultureInfo.InvariantCulture);
			param.m_resp_on = enabled ? "true" : "false";
			return AddMailResponder(stage, param);
		}

		public bool AddResponderForward(string address)
		{
			resp_forward param = new resp_forward();
			param.m_address = address;
			return AddRespForward(param);
		}
		#endregion
	}
}
