/*
 * Restores panel objects into the MySQL-backed store reached through m_env. Callers feed objects
 * through Add* methods, many in Enter/Exit pairs, where Enter inserts or maps a record and sets a
 * m_current* field that later child calls (limits, permissions, parameters, template data, pool
 * addresses) read to attach to their parent and update its id lists. Init must run first, since it
 * builds m_env, the transaction helper, the virtual-directory helper and the lists of existing
 * domains that the other members rely on. Finish runs last: it writes the committed domain names,
 * and the subset not marked as without hosting, into temporary files, hands both to the utility
 * invocations and deletes the files. Most Add* and Set* methods catch every exception, log it and
 * return false instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;

using psaobsolete;
using RestoreCommon;
using psabackup;
using ForeignMigratorCore.ZalnotorData;

namespace Restore76Exp
{
	public partial class InplaceRestoreEngine : MigrationEngine, MigrationEngineBase, MailMigrationEngine, DatabaseMigrationEngine, DnsMigrationEngine, FtpMigrationEngine
	{
		// настройки для inplace апгрейда
		private ObjectDesc m_currentSAConf = null;
		private ObjectDesc m_currentMailResponder = null;
		protected ObjectDesc m_currentDnsZone = null;
		/// <summary>
		/// Built in Init from m_env.db, so it is null until Init succeeds.
		/// </summary>
		protected DnsZoneDefaultSettings m_dnsZoneDefaultSettings;
		/// <summary>
		/// Created in Init; the wrappers below forward inserted objects, committed domains and
		/// mailing list and database info to it, so they can only be used after Init.
		/// </summary>
		protected TransactionHelper m_transactionHelper;
		/// <summary>
		/// Created in Init; BeginDomain and EndDomain bracket the virtual directory work for one
		/// domain.
		/// </summary>
		VirtualDirectoriesHelper m_vdirsHelper;
		/// <summary>
		/// Set in Init from the vhost directory reported by the PSA instance.
		/// </summary>
		private string m_vhostDir;

		/// <summary>
		/// Set once by the constructor and passed to InplaceMigrationEnv and the utilities
		/// executor. AddIPAddress uses it to decide whether an unmapped address may be inserted,
		/// and checkExclusiveIp uses it to decide whether to run at all.
		/// </summary>
		protected bool m_inplaceMode = false;

		public InplaceRestoreEngine(bool forInplace)
		{
			m_inplaceMode = forInplace;
		}


		#region Переопределения из MigrationEngine

		/// <summary>
		/// Each m_current* field holds the object whose Enter stage is open. Exit clears it, and
		/// child-adding methods that check it return false while it is null.
		/// </summary>
		protected ObjectDesc m_currentIP = null;
		protected ObjectDesc m_currentClient = null;
		protected ObjectDesc m_currentTemplate = null;
		protected ObjectDesc m_currentDomain = null;
		protected ObjectDesc m_currentDomainUser = null;
		protected ObjectDesc m_currentDomainService = null;
		protected ObjectDesc m_currentAlias = null;
		protected ObjectDesc m_currentDataBase = null;
		protected ObjectDesc m_currentMail = null;
		protected ObjectDesc m_currentMailList = null;
		protected ObjectDesc m_currentForwarding = null;
		protected ObjectDesc m_currentHosting = null;
		protected ObjectDesc m_currentSysUser = null;
		protected ObjectDesc m_currentSubdomain = null;
		protected ObjectDesc m_currentProtectedDir = null;
		/// <summary>
		/// Created in Init; its db member carries every query and server parameter read or written
		/// here.
		/// </summary>
		protected InplaceMigrationEnv m_env = null;
		/// <summary>
		/// Loaded in Init with a single empty root element.
		/// </summary>
		protected XmlDocument m_xmlDoc = null;
		/// <summary>
		/// The same instance is handed to TransactionHelper in Init, so both see the same mapping.
		/// </summary>
		protected StringDictionary m_fileMapping = new StringDictionary();

		/// <summary>
		/// Добавляет данные созданного объекта в таблицу информации транзакции
		/// </summary>
		protected void AddInsertedClientObject(ObjectDesc desc)
		{
			m_transactionHelper.AddInsertedClientObject(desc);
		}

		/// <summary>
		/// Добавляет подтвержденный домен в таблицу информации транзакции
		/// </summary>
		protected void AddInsertedDomain(string domainName)
		{
			m_transactionHelper.AddInsertedDomain(domainName);
		}	

		protected void AddMailListInfo(MailListInfo maillistinfo)
		{
			m_transactionHelper.AddMailListInfo(maillistinfo);
		}

		protected void AddDatabaseInfo(ObjectDesc desc)
		{
			m_transactionHelper.AddDatabaseInfo(desc);
		}

		/// <summary>
		/// Stores the domain name in lower case so that IsDomainWithouthosting matches regardless
		/// of case. The list is created on first use and accepts duplicates. Throws for a null
		/// desc, an m_obj that is not a domain, or a domain with no name.
		/// </summary>
		protected void AddDomainWithouthosting(ObjectDesc desc)
		{
			if(desc==null)
			{
				throw new ArgumentNullException("desc");
			}

			domain dom = desc.m_obj as domain;

			if(dom==null)
			{
				throw new ArgumentException("desc.m_obj");
			}

			if(dom.m_name==null)
			{
				throw new ArgumentException("desc.m_obj.m_name");
			}

			if(m_domainsWithoutHosting==null)
			{
				m_domainsWithoutHosting = new ArrayList();
			}

			m_domainsWithoutHosting.Add(dom.m_name.ToLower());
			
		}

		/// <summary>
		/// Returns false when nothing has been recorded yet or the name is null; otherwise compares
		/// in lower case, so "Example.COM" matches a recorded "example.com". Finish resets the list
		/// to null.
		/// </summary>
		protected bool IsDomainWithouthosting(string DomainName)
		{
			if(m_domainsWithoutHosting==null)
			{
				return false;
			}

			if(DomainName==null)
			{
				return false;
			}

			return m_domainsWithoutHosting.Contains(DomainName.ToLower());
		}


		/// <summary>
		/// Вызывается перед созданием виртуальных директорий
		/// </summary>
		protected void BeginDomain(ObjectDesc desc)
		{
			m_vdirsHelper.BeginDomain(desc);
		}
		/// <summary>
		/// Вызывается после создания виртуальных директорий для домена
		/// </summary>
		protected void EndDomain()
		{
			m_vdirsHelper.EndDomain();
		}

		/// <summary>
		/// Doubles backslashes first, then puts a backslash before each quote. The order matters:
		/// "O'Brien" becomes "O\'Brien", whereas quoting first would give "O\\'Brien", whose
		/// doubled backslash leaves the quote unescaped. Null is returned as null.
		/// </summary>
		private static string escapeSqlString(string value)
		{
			if(value==null)
			{
				return value;
			}
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Matches either the domain's name or its displayname and returns the login (column 0) of
		/// the first row, or null when there is no row.
		/// </summary>
		public string GetClientByDomainName(string DomainName)
		{
			using(PSAMySQLRecordSet rs=m_env.db.query(
					  string.Format("select c.login, c.id from domains d, clients c "+
									" where d.cl_id=c.id and (name='{0}' or displayname='{0}')", escapeSqlString(DomainName))))
			{
				if(rs.next())
				{
					return rs[0];
				}
			}

			return null;
		}
		#endregion

		#region Свойства
		/// <summary>
		/// Предоставляет возможность доступа к Zalnotor-ной БД
		/// </summary>
		public PSAMySQLDatabase ZalnotorDBConnection
		{
			get
			{
				return m_env.db;
			}
		}
		public StringCollection RestoredDomains
		{
			get
			{
				return m_transactionHelper.CommitedDomains;
			}
		}
		/// <summary>
		/// Предоставляет возможность получить состояние сервера MS SQL 
		/// </summary>
		public virtual DbConnectionState MsSqlState
		{
			// The state is computed once and cached through m_mssqlConfigurationChecked. While
			// m_env is null it returns NotConfigured without setting the flag, so a call made
			// after Init still performs the check.
			get
			{
				//Выполним проверку несказанно медленно, если порт не задан илие сервер виртуальный, и закэшируем состояние сервера
				if(m_mssqlConfigurationChecked)
				{
					return m_mssqlDConnectionbState;
				}

				m_mssqlDConnectionbState = DbConnectionState.NotConfigured;
                
				if(m_env!=null)
				{
					// The MS SQL settings supply login, password and data source but no port.
					ZalnotorDBServerInfo InfoForMSSQLConfig = new ZalnotorDBServerInfo();
					InfoForMSSQLConfig.User = m_env.db.getParam("mssql_admin_login"); 
					InfoForMSSQLConfig.Password = m_env.db.getParam("mssql_admin_passwd"); 
					InfoForMSSQLConfig.Host = m_env.db.getParam("mssql_data_source"); 

					m_mssqlDConnectionbState = getMSSQLServerState(InfoForMSSQLConfig);
					m_mssqlConfigurationChecked = true;
				}

				return m_mssqlDConnectionbState;
			}
		}


		/// <summary>
		/// Предоставляет возможность получить состояние сервера MySQL. 
		/// </summary>
		public virtual DbConnectionState MySqlState
		{
			// Same caching as MsSqlState, but for MySQL, and the settings here also include the
			// port parameter.
			get
			{
				//Выполним проверку несказанно медленно, и закэшируем состояние сервера
				if(m_mysqlConfigurationChecked)
				{
					return m_mysqlDbConnectionbState;
				}

				m_mysqlDbConnectionbState = DbConnectionState.NotConfigured;
				
				if(m_env!=null)
				{
					ZalnotorDBServerInfo InfoForMySQLConfig = new ZalnotorDBServerInfo();
					InfoForMySQLConfig.Host = m_env.db.getParam("mysql_data_source"); 
					InfoForMySQLConfig.Port = m_env.db.getParam("mysql_port"); 
					InfoForMySQLConfig.User = m_env.db.getParam("mysql_admin_login"); 
					InfoForMySQLConfig.Password = m_env.db.getParam("mysql_admin_passwd"); 

					m_mysqlDbConnectionbState = getMySQLServerState(InfoForMySQLConfig);
					m_mysqlConfigurationChecked = true;
				}

				return m_mysqlDbConnectionbState;
			}
		}
		
		/// <summary>
		/// Предоставляет возможность получить доступ к информации по используемым в данный момент для передачи
		/// аттачам. Будет переписано.
		/// </summary>
		public Hashtable DomainAttachmentsDir
		{
			get
			{
				return m_transactionHelper.DomainAttachmentsDir;
			}
		}

		#endregion

		#region Сновные методы движка

        /// <summary>
        /// Инициализирует движок миграции. Переопределен из-за потребности
        /// инициализировать и окружение inplace миграции
        /// </summary>
        public virtual void Init()
        {
            // Order matters: m_env must exist before the SQL event handlers, the DNS defaults and
            // both helpers, which all take it or its db.
            try
            {
                IZalnotorObjectFactory factory = ForeignMigratorCore.MigratorZalnotorDataManager.GetZalnotorObjectFactory();
                m_vhostDir = factory.GetPsaInstance().PsaVHostDirectory;
                IZalnotorParams zalnotorParams = factory.CreateZalnotorParams();

                m_env = new InplaceMigrationEnv(m_inplaceMode);
                // The handlers are attached before any other query runs, so every later statement
                // sent through m_env.db raises onSQLExecEvent or onSQLQueryEvent.
                m_env.db.OnSQLExecEvent += new PSAMySQLDatabase.__Delegate_OnSQLExecEvent(onSQLExecEvent);
                m_env.db.OnSQLQueryEvent += new PSAMySQLDatabase.__Delegate_OnSQLQueryEvent(onSQLQueryEvent);
                m_dnsZoneDefaultSettings = new DnsZoneDefaultSettings(m_env.db);

                try
                {
                    // A failure of this reread is only logged as ignored and does not stop
                    // initialization.
                    m_env.execUtil("ifmng.exe", "--reread");
                }
                catch (Exception ee)
                {
                    ForeignMigratorCore.Logger.Logger.IgnoreError(ee);
                }
                m_xmlDoc = new XmlDocument();
                m_xmlDoc.LoadXml("<temp_doc/>");

                // AddRange appends to the lists, so a second Init would add duplicate entries.
                m_existingDomains.AddRange(zalnotorParams.DomainsList);
                m_existingSubdomains.AddRange(zalnotorParams.SubdomainsList);
                m_existingDomainAliases = zalnotorParams.DomainAliases;

                m_transactionHelper = new TransactionHelper(m_env, m_fileMapping);
                m_vdirsHelper = new VirtualDirectoriesHelper(m_env);
                clearWebSrvCashe();
                // The hook runs last, after the helpers exist.
                onEngineInitialized();
            }
            catch (Exception ex)
            {
                // The exception is logged and handled but not rethrown, so fields assigned after
                // the failing step stay null.
                ForeignMigratorCore.Logger.Logger.RegisterError(ex);
                ForeignMigratorCore.Msc.HandleException(ex, false, true);
            }
        }

        /// <summary>
        /// Завершает процесс миграции
        /// </summary>
        public void Finish()
        {
            // Both names start as null so that the finally block deletes only the files that were
            // actually created.
            string commitedDomainsFile = null;
            string commitedDomainsWithHostingFile = null;

            try
            {
                IList commitedDomainsWithHosting = new ArrayList();
                // Keeps the committed domains that were not recorded through
                // AddDomainWithouthosting. For example, with committed a.com and b.com and b.com
                // marked as without hosting, the first file lists both names and the second lists
                // only a.com, separated by ';'.
                foreach (string domainName in m_transactionHelper.CommitedDomains)
                {
                    if (!IsDomainWithouthosting(domainName))
                    {
                        commitedDomainsWithHosting.Add(domainName);
                    }
                }

                commitedDomainsFile = writeStringsIntoTempFile(m_transactionHelper.CommitedDomains, ";");
                commitedDomainsWithHostingFile = writeStringsIntoTempFile(commitedDomainsWithHosting, ";");
                invokeZalnotorUtilities(commitedDomainsFile, commitedDomainsWithHostingFile);
                // Cleared so that a later run starts with no domains marked as without hosting.
                m_domainsWithoutHosting = null;
            }
            finally
            {
                // The temporary files are deleted whether or not the utilities succeeded. Finish
                // has no catch, so an exception still reaches the caller after this cleanup.
                if (commitedDomainsFile != null && ForeignMigratorCore.FileUtils.IsFileExists(commitedDomainsFile))
                {
                    ForeignMigratorCore.FileUtils.DeleteFile(commitedDomainsFile);
                }
                if (commitedDomainsWithHostingFile != null && ForeignMigratorCore.FileUtils.IsFileExists(commitedDomainsWithHostingFile))
                {
                    ForeignMigratorCore.FileUtils.DeleteFile(commitedDomainsWithHostingFile);
                }
            }
        }

        /// <summary>
        /// Virtual hook that sets up the shared utilities monitor with an executor in the same mode
        /// as the engine.
        /// </summary>
        protected virtual void onEngineInitialized()
        {
            ZalnotorUtilsMonitor.Instance.Init(new ZalnotorUtilsExecutor(m_inplaceMode));
        }

        /// <summary>
        /// Throws ArgumentException for a null or empty file name. DNS and the mail check receive
        /// every committed domain, while the web server and FTP steps receive only the domains with
        /// hosting.
        /// </summary>
        protected virtual void invokeZalnotorUtilities(string commitedDomainsFileName, string commitedDomainsWithHostingFileName)
        {
            if (commitedDomainsFileName == null || commitedDomainsFileName == String.Empty)
            {
                throw new ArgumentException("commitedDomainsFileName");
            }

            if (commitedDomainsWithHostingFileName == null || commitedDomainsWithHostingFileName == String.Empty)
            {
                throw new ArgumentException("commitedDomainsWithHostingFileName");
            }


            invokeDnsMng(commitedDomainsFileName);
            invokeWebSrvMng(commitedDomainsWithHostingFileName);
            invokeFtpMng(commitedDomainsWithHostingFileName);
            invokeMchk(commitedDomainsFileName);
        }

		/// <summary>
		/// Writes the server parameter immediately, then records it as an inserted server object.
		/// </summary>
		public bool AddMisc(misc param)
		{
            try
            {
                m_env.db.setParam(param.m_param, param.m_val);
                ObjectDesc obj = createObjectDesc(param);
                m_transactionHelper.AddInsertedServerObject(obj);
            }
            catch (Exception ex)
            {
                ForeignMigratorCore.Logger.Logger.RegisterError(ex);
                ForeignMigratorCore.Msc.HandleException(ex, false, true);
                return false;
            }
			return true;
		}
		
		public bool SetAdminPassword(string password)
		{
			try
			{
				// The password change is queued as a custom action for the full hosting migration
				// phase rather than applied now.
				m_env.addCustomAction(new ChangeAdminPasswordAction(CustomActionPhase.FULL_HOSTING_MIGRATION, password));
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}
			return true;
		}
		
		protected string m_sharedSSLDomain = null;

		/// <summary>
		/// Rejects null or empty names; otherwise only stores the name for GetSharedSSLDomain to
		/// return.
		/// </summary>
		public bool SetSharedSSLDomain(string domainName)
		{
			if(domainName==null || domainName=="")
			{
				return false;
			}

			try
			{
				m_sharedSSLDomain = domainName;
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}
			return true;
		}

		public string GetSharedSSLDomain()
		{
			return m_sharedSSLDomain;
		}


		public bool AddCertificate(certificate cert)
		{
			try
			{	
				domain theDomain = null;
				if(m_currentDomain!=null)
				{
					theDomain = (domain)m_currentDomain.m_obj;
				}

				// Null text fields become empty strings before encoding. Only the key,
				// certificate, CSR and CA certificate are URL-encoded; the two file names are left
				// as they are.
				if(cert.m_pvt_key==null)
				{
					cert.m_pvt_key = "";
				}

				if(cert.m_cert==null)
				{
					cert.m_cert = "";
				}

				if(cert.m_cert_file==null)
				{
					cert.m_cert_file = "";
				}

				if(cert.m_csr==null)
				{
					cert.m_csr = "";
				}

				if(cert.m_ca_cert==null)
				{
					cert.m_ca_cert = "";
				}

				if(cert.m_ca_file==null)
				{
					cert.m_ca_file = "";
				}

				// The id is reset to "0" before insert. addInRepository below receives whatever
				// value insert leaves in cert.m_id.
				cert.m_id = "0";
				cert.m_pvt_key = System.Web.HttpUtility.UrlEncode(cert.m_pvt_key);
				cert.m_cert = System.Web.HttpUtility.UrlEncode(cert.m_cert);
				cert.m_csr = System.Web.HttpUtility.UrlEncode(cert.m_csr);
				cert.m_ca_cert = System.Web.HttpUtility.UrlEncode(cert.m_ca_cert);

				// Without a name, the certificate is named after the open domain, or
				// "admin_certificate" when none is open. For example, "example.com" gives
				// "example_com_certificate"; if that is taken, the loop tries
				// "example_com_certificate_1", then "_2", and so on, always building on testName
				// so that suffixes do not stack.
				if(cert.m_name==null || cert.m_name=="")
				{
					if(theDomain!=null)
					{
						cert.m_name = theDomain.m_name.Replace('.', '_')+"_certificate";
					}
					else
					{
						cert.m_name = "admin_certificate";
					}

					String testName = cert.m_name;
					int num = 1;
					while (true)
					{
						using(PSAMySQLRecordSet rs=m_env.db.query("SELECT * FROM `certificates` WHERE `name`='"+escapeSqlString(cert.m_name)+"'"))
						{
							if(!rs.next())
							{
								break;
							}
						}

						cert.m_name = testName + "_" + num;
						num ++;
					}
				}


				ObjectDesc desc = createObjectDesc(cert);
				if(!insert(desc))
				{
					return false;
				}

				{

				// The certificate is linked to the open domain's repository, or to the server-wide
				// cert_rep_id parameter when no domain is open. A null result from addInRepository
				// leaves the existing link untouched.
				if(theDomain!=null)
				{
					String relationsId = theDomain.m_cert_rep_id;
					relationsId = addInRepository(relationsId, cert.m_id);

					if(relationsId!=null)
					{
						theDomain.m_cert_rep_id = relationsId;
						// The creation date is reformatted before saveAgain, as in the other
						// parent updates in this class.
						theDomain.m_cr_date = formatDate(theDomain.m_cr_date);
						theDomain.saveAgain(m_env);
					}
				}
				else
				{
					String relationsId = m_env.db.getParam("cert_rep_id");
					relationsId = addInRepository(relationsId, cert.m_id);

					if(relationsId!=null)
					{
						m_env.db.setParam("cert_rep_id", relationsId);
					}

				}
				}
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}
        
        /// <summary>
        /// Runs only when the address maps to an existing record, is not already shared, and the
        /// engine is in inplace mode. It counts repository rows that reference the address id; a
        /// count above 1 (for example 2) switches the type to shared and saves it. Errors are
        /// handled here and do not reach the caller.
        /// </summary>
        private void checkExclusiveIp(ip_address param)
        {
            try
            {
                ObjectDesc desc = createObjectDesc(param);
                if (map(desc, "ip_addresses") && param.m_type != "shared" && m_inplaceMode)
                {
                    using (PSAMySQLRecordSet rs =
                             m_env.db.query(string.Format("SELECT count(*) FROM repository where  component_id={0}", param.m_id)))
                    {
                        if (rs.next())
                        {
                            int count = int.Parse(rs[0]);
                            if (count > 1)
                            {
                                param.m_type = "shared";
                                desc.saveAgain(m_env);
                                ForeignMigratorCore.Logger.Logger.Debug("Change IP Address to shared", param.m_ip_address);                             
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ForeignMigratorCore.Msc.HandleException(e, false, true);
            }
        }

		/// <summary>
		/// On Enter, an existing record is reused when both findMapping and map succeed. Otherwise
		/// inplace mode inserts the address and non-inplace mode returns false. On Exit, the call
		/// fails unless an Enter is open.
		/// </summary>
		public bool AddIPAddress(ForeignMigratorCore.ObjectMigrationStage stage, ip_address param)
		{
			try
			{
				switch (stage) { 
					case ForeignMigratorCore.ObjectMigrationStage.Enter:

						ObjectDesc obj = createObjectDesc(param);

						if(!findMapping(obj.m_obj, "ip_addresses") || !map(obj, "ip_addresses"))
						{
							if ( m_inplaceMode )
							{
							    // A missing certificate id (null, empty or "0") is replaced by the
							    // lowest certificate id in the table; it stays unset if the table
							    // is empty.
							    if (param.m_ssl_certificate_id == null || param.m_ssl_certificate_id == string.Empty || param.m_ssl_certificate_id == "0")
							    {
                                    using (PSAMySQLRecordSet rs = m_env.db.query("SELECT id FROM certificates order by id"))
							            if (rs.next())
							                param.m_ssl_certificate_id = rs[0];
							    }

								if ( !insert(obj) )
									return false;
							} 
							else
								return false;
						}

						m_currentIP = obj;
						break;
					case ForeignMigratorCore.ObjectMigrationStage.Exit:
						if (m_currentIP == null)
							return false;
						
						m_currentIP = null;
						break;
				}
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Inserts the template and appends its id to the server parameter cl_tmpl_list_id; the
		/// parameter is rewritten only when addInRepository returns a list.
		/// </summary>
		public bool AddClientTemplate(ForeignMigratorCore.ObjectMigrationStage stage, template param)
		{
			try
			{
				switch (stage) {
					case ForeignMigratorCore.ObjectMigrationStage.Enter:

						ObjectDesc obj = createObjectDesc(param);
						if (!insert(obj))
							return false;

						string id_list = m_env.db.getParam("cl_tmpl_list_id");
						id_list = addInRepository(id_list, param.m_id);
						if (id_list != null)
							m_env.db.setParam("cl_tmpl_list_id", id_list);
						m_currentTemplate = obj;
						break;
					case ForeignMigratorCore.ObjectMigrationStage.Exit:
						if (m_currentTemplate == null)
							return false;
						m_currentTemplate = null;
						break;
				}
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Ties the data to the open template by its id and records the parent and child links in
		/// both directions; it fails when no template is open.
		/// </summary>
		public bool AddClientTemplateData(tmpldata param)
		{
			try
			{
				if (m_currentTemplate == null)
					return false;

				param.m_tmpl_id = ((template)m_currentTemplate.m_obj).m_id;
				ObjectDesc obj = createObjectDesc(param);
				if (!insert(obj))
					return false;

				m_currentTemplate.m_childs.Add(obj);
				obj.m_parents.Add(m_currentTemplate);
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		public bool AddClient(ForeignMigratorCore.ObjectMigrationStage stage, client param)
		{
			try
			{
				switch (stage) {
					case ForeignMigratorCore.ObjectMigrationStage.Enter:

						// An existing login keeps that client's stored personal name. A new login
						// gets a unique one: if "John" is taken, it tries "John (1)", then "John
						// (2)", always building on the original name.
						using (PSAMySQLRecordSet rs = m_env.db.query("SELECT `pname` FROM clients WHERE `login`='"+escapeSqlString(param.m_login)+"'"))
						{
							if (rs.next())
							{
								param.m_pname = rs[0];
							}
							else
							{
								string testPName = param.m_pname;
								int num = 1;
								while (true)
								{
									using (PSAMySQLRecordSet rs2 = m_env.db.query("SELECT * FROM `clients` WHERE `pname`='"+escapeSqlString(param.m_pname)+"'"))
									{
										if (!rs2.next())
											break;
									}
									param.m_pname = testPName + " (" + num + ")";
									num ++;
								}
							}
						}

						// The postal code is cut to 10 characters, so a 12-character value keeps
						// its first 10.
						if ( param.m_pcode != null && param.m_pcode.Length > 10 )
							param.m_pcode = param.m_pcode.Substring(0, 10);
					
						if(param.m_country==null || param.m_country==string.Empty)
						{
							param.m_country = "US";	
						}

						// An empty personal name falls back to the login, and a warning is logged.
						if(param.m_pname==null || param.m_pname==string.Empty)
						{
							param.m_pname = param.m_login;
							ForeignMigratorCore.Logger.Logger.Warning("Client's personal name is null or empty string. Client's personal name will be setted equal to login. Login = "+param.m_login);						
						}

						param.m_cr_date = formatDate(param.m_cr_date);
						
						ObjectDesc obj = createObjectDesc(param);
						if (!insert(obj))
							return false;

						m_currentClient = obj;
						break;
					case ForeignMigratorCore.ObjectMigrationStage.Exit:
						if (m_currentClient == null)
							return false;

						// The client is recorded in the transaction helper only at Exit, after its
						// child objects have been added.
						m_transactionHelper.AddInsertedClientObject(m_currentClient);

						m_currentClient = null;
						break;
				}
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The limit takes the client's current limits id. addLimit returns the new id list, and
		/// the client is saved again only when that list is not null.
		/// </summary>
		public bool AddClientLimit(limit param)
		{
			try
			{
				if (m_currentClient == null)
					return false;

				client clientObj = (client)m_currentClient.m_obj;
				param.m_id = clientObj.m_limits_id;

				ObjectDesc obj = createObjectDesc(param);

				string id_list = addLimit(obj);

				if (id_list != null)
				{
					clientObj.m_limits_id = id_list;
					clientObj.m_cr_date = formatDate(clientObj.m_cr_date); 
					clientObj.saveAgain(m_env);
				}
				m_currentClient.m_childs.Add(obj);
				obj.m_parents.Add(m_currentClient);
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Ties the parameter to the open client through the client id and links the two objects in
		/// both directions.
		/// </summary>
		public bool AddClientParameter(cl_param param)
		{
			try
			{
				if (m_currentClient == null)
					return false;

				client clientObj = (client)m_currentClient.m_obj;
				param.m_cl_id = clientObj.m_id;

				ObjectDesc obj = createObjectDesc(param);
				if (!insert(obj))
					return false;

				m_currentClient.m_childs.Add(obj);
				obj.m_parents.Add(m_currentClient);
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Works like AddClientLimit, but with the client's permission id and addPermission.
		/// </summary>
		public bool AddClientPermission(permission param)
		{
			try
			{
				if (m_currentClient == null)
					return false;

				client clientObj = (client)m_currentClient.m_obj;
				param.m_id = clientObj.m_perm_id;

				ObjectDesc obj = createObjectDesc(param);

				string id_list = addPermission(obj);

				if (id_list != null)
				{
					clientObj.m_perm_id = id_list;
					clientObj.m_cr_date = formatDate(clientObj.m_cr_date);
					clientObj.saveAgain(m_env);
				}
				m_currentClient.m_childs.Add(obj);
				obj.m_parents.Add(m_currentClient);
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs AddIPAddress with Enter and then Exit, so m_currentIP is cleared again. It then
		/// appends the address id to the client's pool, and checkExclusiveIp may finally switch the
		/// address to shared when more than one repository row references it.
		/// </summary>
		public bool AddIPInClientPool(ip_address param)
		{
			try
			{
				if (m_currentClient == null)
					return false;

				client clientObj = (client)m_currentClient.m_obj;

				// Adding ip address to ip_addresses
				if (!AddIPAddress(ForeignMigratorCore.ObjectMigrationStage.Enter, param))
					return false;
				AddIPAddress(ForeignMigratorCore.ObjectMigrationStage.Exit, param);

				ForeignMigratorCore.Logger.Logger.Debug("AddIPInClientPool::addInRepository(clientObj.m_pool_id, ip.m_id)", clientObj.m_pool_id + ", " + param.m_id);
				string id_list = addInRepository(clientObj.m_pool_id, param.m_id);
				if (id_list != null)
				{
					clientObj.m_pool_id = id_list;

					clientObj.m_cr_date = formatDate(clientObj.m_cr_date);

					clientObj.saveAgain(m_env);
				}
				checkExclusiveIp(param);
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Queues skelmng to run after the restore, with the archive path and client id escaped as
		/// command arguments. It reads the open client, so AddClient's Enter must come first.
		/// </summary>
		public bool AddClientSkeleton(string archive)
		{ 
			if (archive == null || string.Empty == archive)
				return false;

			client clientObj = (client) m_currentClient.m_obj;
			string id = clientObj.m_id;

			m_env.AddExecUtilActionAfterRestore(
				"Install skeleton " + clientObj.m_login,
				"skelmng",
				"--install-skel --filename " + 
				psacommon.ExecUtils.escapeCmdArgument(archive) + 
				" --id " + 
				psacommon.ExecUtils.escapeCmdArgument(id));

			return true;
		}

		/// <summary>
		/// Same flow as AddClientTemplate, but the id is appended to dom_tmpl_list_id. It shares
		/// m_currentTemplate, so template data that follows attaches here.
		/// </summary>
		public bool AddDomainTemplate(ForeignMigratorCore.ObjectMigrationStage stage, template param)
		{
			try
			{
				switch (stage) {
					case ForeignMigratorCore.ObjectMigrationStage.Enter:

						ObjectDesc obj = createObjectDesc(param);
						if (!insert(obj))
							return false;

						string id_list = m_env.db.getParam("dom_tmpl_list_id");
						id_list = addInRepository(id_list, param.m_id);
						if (id_list != null)
							m_env.db.setParam("dom_tmpl_list_id", id_list);
						m_currentTemplate = obj;
						break;
					case ForeignMigratorCore.ObjectMigrationStage.Exit:
						if (m_currentTemplate == null)
							return false;
						m_currentTemplate = null;
						break;
				}
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Appends the template id to the open client's m_tmpl_id instead of a server parameter,
		/// saving the client only when the list changes; it requires an open client.
		/// </summary>
		public bool AddDomainTemplateToClient(ForeignMigratorCore.ObjectMigrationStage stage, template param)
		{
			try
			{
				switch (stage) {
					case ForeignMigratorCore.ObjectMigrationStage.Enter:

						ObjectDesc obj = createObjectDesc(param);
						if (!insert(obj))
							return false;

						client clientObj = (client)m_currentClient.m_obj;

						string id_list = clientObj.m_tmpl_id;
						id_list = addInRepository(id_list, param.m_id);
						if (id_list != null)
						{
							clientObj.m_tmpl_id = id_list;
							clientObj.m_cr_date = formatDate(clientObj.m_cr_date); 
							clientObj.saveAgain(m_env);
						}
						m_currentTemplate = obj;
						break;
					case ForeignMigratorCore.ObjectMigrationStage.Exit:
						if (m_currentTemplate == null)
							return false;
						m_currentTemplate = null;
						break;
				}
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Domain template data follows the same path as client template data and attaches to
		/// whichever template Enter left open.
		/// </summary>
		public bool AddDomainTemplateData(tmpldata param)
		{
			try
			{
				return AddClientTemplateData(param);
			}
			catch (Exception ex) {
				ForeignMigratorCore.Logger.Logger.RegisterError(ex);
				ForeignMigratorCore.Msc.HandleException(ex, false, true);
			}

			return false;
		}
		#region Domain Migration methods
		
		protected StringCollection m_usersForDel = new StringCollection();
		protected StringCollection m_domainsForDel = new StringCollection();
		
		#endregion Domain Migration methods
		
		/// <summary>
		/// Flag and cached state used by MsSqlState; the MySQL pair below plays the same role for
		/// MySQL.
		/// </summary>
		protected bool m_mssqlConfigurationChecked = false;
		protected bool m_mssqlConfigured = false;
		protected DbConnectionState m_mssqlDConnectionbState = DbConnectionState.NotConfigured;
		
		protected bool m_mysqlConfigurationChecked = false;
		protected bool m_mysqlConfigured = false;
		protected DbConnectionState m_mysqlDbConnectionbState = DbConnectionState.NotConfigured;
		
		protected Hashtable m_currentDomainDNSRecords = new Hashtable();
		private ArrayList m_currentDomainsSubdomains = new ArrayList();
		protected ArrayList m_mailDomainsObjects = new ArrayList();
		/// <summary>
		/// Filled in Init from the current domain, subdomain and domain alias lists.
		/// </summary>
		private StringCollection m_existingDomains = new StringCollection();
		private StringCollection m_existingSubdomains = new StringCollection();
		private StringDictionary m_existingDomainAliases = new StringDictionary();
		protected bool m_currentDomainConatainsAliases = false;
		private StringDictionary m_zalnotorDatabases = null;
		/// <summary>
		/// Null until the first AddDomainWithouthosting call; Finish sets it back to null.
		/// </summary>
		private ArrayList m_domainsWithoutHosting = null;
		
		private bool m_ipAddressFromDNSDatabase = false;
		
		private bool m_useZalnotorDnsTemplate = true;
		private ZalnotorDBServerInfo m_selectedDbServerInfo = null;
		
		//По умолчанию используем политику "не затирать восстановленные записи"
		private bool m_overwriteCurrentDNSZonerecords = false;
		
		// Тип DNS зоны по умолчанию, используемый для create-ревьюверов
		private string m_currentDNSZoneType =  string.Empty;
		private string m_defaultDnsZoneType = null;

		#endregion Сновные методы движка

	}
}
