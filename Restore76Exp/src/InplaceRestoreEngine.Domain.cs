/*
 * Restores one domain and everything under it into the target store, driven by a caller that
 * reports each object, often as a Starting and then a Finishing stage. Most Add methods work the
 * same way. They check that the parent held in a "current" field is set, copy the parent's id into
 * the child's foreign-key field, and wrap the child with createObjectDesc. They then insert it and
 * link parent and child through m_childs and m_parents. Starting stages set those current fields
 * and Finishing stages clear them or run deferred work, so calls must nest: a parent's Starting
 * comes before its children, and the children come before the parent's Finishing. DNS records and
 * mail list members are only collected here and handled later, at domain Finishing and through a
 * queued custom action.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Xml;
using ForeignMigratorCore;
using psabackup;
using ForeignMigratorCore.Logger;
using System.Text;
using File = System.IO.File;
using Path = System.IO.Path;
using mysql = MySql.Data.MySqlClient;

namespace Restore76Exp
{
	#region public class InplaceRestoreEngine : MigrationEngine
	public partial class InplaceRestoreEngine : MigrationEngine, RestoreCommon.MigrationEngineBase, RestoreCommon.MailMigrationEngine, RestoreCommon.DatabaseMigrationEngine, RestoreCommon.DnsMigrationEngine, RestoreCommon.FtpMigrationEngine
	{
		#region public bool AddDomain(ObjectMigrationStage stage, domain param)
		/// <summary>
		/// Starting checks the name against existing domains, subdomains and aliases, then inserts
		/// the domain under the current client and makes it the current domain. Finishing runs the
		/// per-domain follow-up work and clears state. Any exception is logged and reported as
		/// false.
		/// </summary>
		public bool AddDomain(ObjectMigrationStage stage, domain param)
		{
			string domLogStr;

			try
			{
				// Domains hang off a client, so nothing is restored until a client's Starting
				// stage has set m_currentClient.
				if (m_currentClient == null)
					return false;

				// The collision checks below run on both stages, so a name rejected at Starting
				// also makes Finishing return false before the switch.
				string domain = param.m_name;

				// there is subdomain or domain with given name
				if (isDomainExists(domain) || isSubdomainExists(domain))
				{
					domLogStr = RL.GetString("WRG_DOMAIN_NAME_ALREADY_USING", domain);
					Logger.Admin(domLogStr);
					Logger.Warning(domLogStr);
					return false;
				}
				if (isDomainAliasExists(domain) || isDomainAliasExists("www." + domain))
				{
					domLogStr = RL.GetString("WRG_DOMAIN_NAME_ALREADY_USING_ALIAS",
						domain, m_existingDomainAliases[domain]);
					Logger.Admin(domLogStr);
					Logger.Warning(domLogStr);
					return false;
				}

				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddDomain(Begin, {0})", domain));
						
						cleanupDomainDNS();

						// The client foreign key comes from the client object held by
						// m_currentClient and is set before createObjectDesc builds the
						// descriptor.
						param.m_cl_id = ((psabackup.client)m_currentClient.m_obj).m_id;
						ObjectDesc domainDesc = createObjectDesc(param);

						if (!insert(domainDesc))
							return false;

						// insert can return true without adding a new row. Any status other than
						// Inserted is treated as an already existing domain, and the method
						// returns false with m_currentDomain not yet replaced.
						if(domainDesc.m_status != RestoreStatus.Inserted)
						{
							FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddDomain failed (domain {0} already exist)", domain));
							AdminFileLog.AddLog(RL.GetString("LOG_DOMAIN_ALREADY_EXISTS", domain));
							return false;
						}
						// From here on, every child Add method attaches to this descriptor until
						// the domain's Finishing stage.
						m_currentDomain = domainDesc;

						m_vdirsHelper.BeginDomain(m_currentDomain);
						
						domainDesc.m_parents.Add(m_currentClient);
						// The name goes into m_domainsForDel only after a confirmed new insert, so
						// a domain that already existed is never listed there.
						m_domainsForDel.Add(domain);
						m_currentClient.m_childs.Add(domainDesc);

						break;

					case ObjectMigrationStage.Finishing:
						// Finishing without a successful Starting has no domain to complete and
						// returns false.
						if (m_currentDomain == null)
							return false;

						checkDomainAppPool();
						// Runs after all of the domain's children were reported, so DNS records
						// buffered by AddDnsRecord for this domain's zone are already in
						// m_currentDomainDNSRecords.
						processDNS();
						FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddDomain(End, {0})",
													    ((psabackup.domain)m_currentDomain.m_obj).m_name));
						// The name is read from the stored domain object, not from param.
						m_transactionHelper.AddInsertedDomain(((psabackup.domain)m_currentDomain.m_obj).m_name);
						cleanupAfterDomanAdded();
						break;
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged and turned into a false result rather than propagated.
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public virtual bool AddDnsZone(ObjectMigrationStage stage, dns_zone param)
		/// <summary>
		/// Unlike most methods here, a null param throws, and there is no try/catch, so exceptions
		/// from insert or saveAgain reach the caller.
		/// </summary>
		public virtual bool AddDnsZone(ObjectMigrationStage stage, dns_zone param)
		{
			if (param == null)
				throw new ArgumentNullException("param");

			if (m_currentDomain == null)
				return false;

			// m_currentAlias is set by AddDomainAlias Starting and cleared by its Finishing, so a
			// zone reported inside an alias is refused with a warning.
			if (m_currentAlias != null)
			{
				Logger.Warning("Zalnotor doesnt support DNS zones on domain aliases");
				return false;
			}

			switch (stage)
			{
				case ObjectMigrationStage.Starting:
					// Zone parameters are adjusted on the incoming object before its descriptor is
					// built and inserted.
					setDnsZoneParams(param, false);
					ObjectDesc dnsZoneDesc = createObjectDesc(param);
					if (!insert(dnsZoneDesc))
						return false;
					dnsZoneDesc.m_parents.Add(m_currentDomain);
					m_currentDomain.m_childs.Add(dnsZoneDesc);
					// The inserted zone's id is read back from the descriptor's object and stored
					// on the domain. saveAgain then writes the domain again so the link is kept.
					dns_zone dnsZone = (dns_zone)dnsZoneDesc.m_obj;
					((psabackup.domain)m_currentDomain.m_obj).m_dns_zone_id = dnsZone.m_id;
					m_currentDomain.saveAgain(m_env);
					m_currentDnsZone = dnsZoneDesc;
					// Starts an empty record buffer keyed by this zone's descriptor. AddDnsRecord
					// appends to it, and processDNS reads it at domain Finishing.
					m_currentDomainDNSRecords.Add(m_currentDnsZone, new ArrayList());
					break;

				case ObjectMigrationStage.Finishing:
					// Finishing copies only the timing values and their units (minimum, refresh,
					// retry, ttl, expire) onto the stored zone, reapplies setDnsZoneParams and
					// saves again. A Finishing without a prior Starting would find
					// m_currentDnsZone null.
					dns_zone updatingDnsZone = (dns_zone)m_currentDnsZone.m_obj;
					updatingDnsZone.m_minimum = param.m_minimum;
					updatingDnsZone.m_minimum_unit = param.m_minimum_unit;
					updatingDnsZone.m_refresh = param.m_refresh;
					updatingDnsZone.m_refresh_unit = param.m_refresh_unit;
					updatingDnsZone.m_retry = param.m_retry;
					updatingDnsZone.m_retry_unit = param.m_retry_unit;
					updatingDnsZone.m_ttl = param.m_ttl;
					updatingDnsZone.m_ttl_unit = param.m_ttl_unit;
					updatingDnsZone.m_expire = param.m_expire;
					updatingDnsZone.m_expire_unit = param.m_expire_unit;
					setDnsZoneParams(updatingDnsZone, false);
					m_currentDnsZone.saveAgain(m_env);
					// Clearing the zone makes AddDnsRecord return false until the next zone
					// Starting.
					m_currentDnsZone = null;
					break;
			}

			return true;
		}

		#endregion

		#region public bool AddDnsRecord(dns_rec param)
		public bool AddDnsRecord(dns_rec param)
		{
			try
			{
				// Records are accepted only between a zone's Starting and Finishing. Nothing is
				// inserted here; the record is only added to that zone's buffer.
				if (m_currentDnsZone == null)
					return false;

				FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddDnsRecord({0}, {1}, {2})",
												param.m_type, param.m_host, param.m_val));

				((ArrayList)m_currentDomainDNSRecords[m_currentDnsZone]).Add(param);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddDomainLimit(limit param)
		public bool AddDomainLimit(limit param)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				domain domain = (domain)m_currentDomain.m_obj;
				// The domain's current m_limits_id is passed in as the limit's id before addLimit
				// runs.
				param.m_id = domain.m_limits_id;
				ObjectDesc limitDesc = createObjectDesc(param);
				string idLimit = addLimit(limitDesc);

				// A non-null id from addLimit becomes the domain's m_limits_id. m_cr_date is
				// passed through formatDate before the domain is saved again. A null id leaves the
				// domain untouched.
				if (idLimit != null)
				{
					domain.m_limits_id = idLimit;
					domain.m_cr_date = formatDate(domain.m_cr_date);
					domain.saveAgain(m_env);
				}

				// The limit descriptor is linked to the domain even when addLimit returned null.
				m_currentDomain.m_childs.Add(limitDesc);
				limitDesc.m_parents.Add(m_currentDomain);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddDomainUser(ObjectMigrationStage stage, dom_level_usr param, card usrCard)
		public bool AddDomainUser(ObjectMigrationStage stage, dom_level_usr param, card usrCard)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						ObjectDesc cardDesc = null;
						if (usrCard != null)
						{
							// The card id is reset to "0" before insert. The value in usrCard.m_id
							// after insert is what links the user to the card.
							usrCard.m_id = "0";
							// Zip codes longer than 10 characters keep only their first 10; a
							// 12-character zip becomes 10 characters. Null or shorter values are
							// left as they are.
							if (usrCard.m_zip != null && usrCard.m_zip.Length > 10)
							{
								usrCard.m_zip = usrCard.m_zip.Substring(0, 10);
							}
							cardDesc = createObjectDesc(usrCard);
							if (!insert(cardDesc))
								return false;

							param.m_card_id = usrCard.m_id;
						}

						domain domain = (domain)m_currentDomain.m_obj;
						param.m_dom_id = domain.m_id;

						ObjectDesc zalnotorUserDesc = createObjectDesc(param);

						// The card was inserted first, but it is linked as a child of the user
						// descriptor before the user's own insert. If the card insert fails, no
						// user is created.
						if (cardDesc != null)
						{
							zalnotorUserDesc.m_childs.Add(cardDesc);
							cardDesc.m_parents.Add(zalnotorUserDesc);
						}

						if (!insert(zalnotorUserDesc))
							return false;

						m_currentDomainUser = zalnotorUserDesc;
						m_currentDomain.m_childs.Add(zalnotorUserDesc);
						zalnotorUserDesc.m_parents.Add(m_currentDomain);
						break;

					case ObjectMigrationStage.Finishing:
						// Finishing only clears m_currentDomainUser, which ends the window in
						// which AddDomainUserPermission accepts permissions.
						if (m_currentDomainUser == null)
							return false;

						m_currentDomainUser = null;
						break;
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddDomainUserPermission(permission param)
		/// <summary>
		/// Needs both a current domain and a current domain user. The inserted rows are keyed to
		/// the domain id, and the descriptors are not linked into the parent/child tree.
		/// </summary>
		public bool AddDomainUserPermission(permission param)
		{
			try
			{
				if (m_currentDomain == null || m_currentDomainUser == null)
					return false;

				domain Domain = (domain)m_currentDomain.m_obj;

				// Each permission first gets its own domain parameter row named "perm_id", which
				// later holds the permission's id.
				dom_param domainUserPermission = new dom_param();
				domainUserPermission.m_dom_id = Domain.m_id;
				domainUserPermission.m_param = "perm_id";

				ObjectDesc zalnotorUserPermissionDesc = createObjectDesc(domainUserPermission);

				if (!insert(zalnotorUserPermissionDesc))
					return false;

				// Whatever m_val holds after the insert is passed in as the permission's id. A
				// non-null id returned by addPermission is written back into m_val and saved.
				param.m_id = domainUserPermission.m_val;
				ObjectDesc pldmPermission = createObjectDesc(param);
				string idLimit = addPermission(pldmPermission);

				if (idLimit != null)
				{
					domainUserPermission.m_val = idLimit;
					domainUserPermission.saveAgain(m_env);
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddDomainParameter(dom_param param)
		/// <summary>
		/// The parameter is keyed to the current domain's id and inserted as a child of the domain.
		/// </summary>
		public bool AddDomainParameter(dom_param param)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				domain domain = (domain)m_currentDomain.m_obj;
				param.m_dom_id = domain.m_id;
				ObjectDesc domainParamDesc = createObjectDesc(param);

				if (!insert(domainParamDesc))
					return false;

				m_currentDomain.m_childs.Add(domainParamDesc);
				domainParamDesc.m_parents.Add(m_currentDomain);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddOdbcDsn(dsn param)
		/// <summary>
		/// The DSN is keyed to the current domain's id and inserted as a child of the domain.
		/// </summary>
		public bool AddOdbcDsn(dsn param)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				domain domain = (domain)m_currentDomain.m_obj;
				param.m_dom_id = domain.m_id;
				ObjectDesc odbcParamDesc = createObjectDesc(param);

				if (!insert(odbcParamDesc))
					return false;

				m_currentDomain.m_childs.Add(odbcParamDesc);
				odbcParamDesc.m_parents.Add(m_currentDomain);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddWebUser(web_user param, sys_user sysUsr, account acnt)
		/// <summary>
		/// Inserts three linked rows in dependency order: the account, then the system user
		/// pointing at it, then the web user pointing at the system user. Any failed insert returns
		/// false at that point.
		/// </summary>
		public bool AddWebUser(web_user param, sys_user sysUsr, account acnt)
		{
			try
			{
				// The system user and account are both required; a web user without them is
				// rejected.
				if (sysUsr == null || acnt == null)
					return false;

				// A current hosting must be set, though this method only checks it.
				if (m_currentDomain == null || m_currentHosting == null)
					return false;

				domain domain = (domain)m_currentDomain.m_obj;
				param.m_dom_id = domain.m_id;

				ObjectDesc webUserDesc = createObjectDesc(param);

				ObjectDesc accountDesc = createObjectDesc(acnt);

				if (!insert(accountDesc))
					return false;

				sysUsr.m_account_id = acnt.m_id;
				// The home folder is built under the domain's folder in m_vhostDir. With
				// m_vhostDir "D:\vhosts", domain "example.com" and login "bob", it becomes
				// "D:\vhosts\example.com\web_users\bob".
				sysUsr.m_home = Path.Combine(Path.Combine(m_vhostDir, domain.m_name), "web_users\\" + sysUsr.m_login);

				ObjectDesc sysUserDesc = createObjectDesc(sysUsr);

				if (!insert(sysUserDesc))
					return false;

				sysUserDesc.m_childs.Add(accountDesc);
				accountDesc.m_parents.Add(sysUserDesc);

				webUserDesc.m_childs.Add(sysUserDesc);
				sysUserDesc.m_parents.Add(webUserDesc);

				// The system user's id is copied into the web user after the system user's insert
				// and before the web user's own insert.
				param.m_sys_user_id = sysUsr.m_id;

				if (!insert(webUserDesc))
					return false;

				m_currentDomain.m_childs.Add(webUserDesc);
				webUserDesc.m_parents.Add(m_currentDomain);

				if (sysUsr != null)
				{
					// The login is recorded in m_usersForDel only after all three inserts
					// succeeded.
					m_usersForDel.Add(sysUsr.m_login);
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddDomainService(ObjectMigrationStage stage, domainservice param)
		/// <summary>
		/// Starting inserts the service under the current domain and makes it current for
		/// AddDomainServiceParameter. Finishing only clears it.
		/// </summary>
		public bool AddDomainService(ObjectMigrationStage stage, domainservice param)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						param.m_dom_id = ((domain)m_currentDomain.m_obj).m_id;
						ObjectDesc domainServiceDesc = createObjectDesc(param);

						if (!insert(domainServiceDesc))
							return false;

						m_currentDomainService = domainServiceDesc;
						m_currentDomain.m_childs.Add(domainServiceDesc);
						domainServiceDesc.m_parents.Add(m_currentDomain);
						break;

					// Finishing without a current service returns false.
					case ObjectMigrationStage.Finishing:
						if (m_currentDomainService == null)
							return false;

						m_currentDomainService = null;
						break;
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddDomainServiceParameter(parameter param)
		public bool AddDomainServiceParameter(parameter param)
		{
			try
			{
				if (m_currentDomainService == null)
					return false;

				domainservice domainService = (domainservice)m_currentDomainService.m_obj;
				// Same pattern as domain limits: the service's m_parameters_id is passed in, and a
				// non-null id from addParameter replaces it and is saved on the service.
				param.m_id = domainService.m_parameters_id;
				ObjectDesc domainServeiceParameterDesc = createObjectDesc(param);
				string idLimit = addParameter(domainServeiceParameterDesc);

				if (idLimit != null)
				{
					domainService.m_parameters_id = idLimit;
					domainService.saveAgain(m_env);
				}

				m_currentDomainService.m_childs.Add(domainServeiceParameterDesc);
				domainServeiceParameterDesc.m_parents.Add(m_currentDomainService);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public virtual bool AddDomainAlias(ObjectMigrationStage stage, domain_alias param)
		public virtual bool AddDomainAlias(ObjectMigrationStage stage, domain_alias param)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						// Aliases rejected by isDomainAliasRestoreEnable make Starting return
						// false and leave m_currentAlias unset.
						if (!isDomainAliasRestoreEnable(param))
							return false;

						psabackup.domain domain = (psabackup.domain)m_currentDomain.m_obj;
						param.m_dom_id = domain.m_id;

						ObjectDesc aliasDesc = createObjectDesc(param);

						// A null or empty alias type is set to "web_ftp" before the insert.
						if (param.m_type == null || param.m_type == String.Empty)
						{
							param.m_type = "web_ftp";
						}

						if (!insert(aliasDesc))
							return false;

						m_currentDomain.m_childs.Add(aliasDesc);
						aliasDesc.m_parents.Add(m_currentDomain);
						// The flag is only ever set here, never cleared, so it stays true once any
						// alias of the current domain is inserted.
						m_currentDomainConatainsAliases = true;

						m_currentAlias = aliasDesc;
						break;

					case ObjectMigrationStage.Finishing:
						m_currentAlias = null;
						break;
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public virtual bool AddDataBase(ObjectMigrationStage stage, data_base param)
		/// <summary>
		/// Starting inserts the database under the current domain and makes it current for
		/// AddDataBaseUser. Finishing only clears it.
		/// </summary>
		public virtual bool AddDataBase(ObjectMigrationStage stage, data_base param)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						// The database name is passed by ref and may be rewritten before the
						// insert. The returned value is not used.
						getZalnotorDatabaseId(param.m_type, ref param.m_name);
						param.m_dom_id = ((domain)m_currentDomain.m_obj).m_id;
						ObjectDesc dataBaseDesc = createObjectDesc(param);

						if (!insert(dataBaseDesc))
							return false;
						
						m_currentDataBase = dataBaseDesc;
						m_currentDomain.m_childs.Add(dataBaseDesc);
						dataBaseDesc.m_parents.Add(m_currentDomain);
						break;

					case ObjectMigrationStage.Finishing:
						if (m_currentDataBase == null)
							return false;

						m_currentDataBase = null;
						break;
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddDataBaseUser(db_user param)
		/// <summary>
		/// Users attach to the database from the latest Starting stage; after that database's
		/// Finishing they are refused.
		/// </summary>
		public bool AddDataBaseUser(db_user param)
		{
			try
			{
				if (m_currentDataBase == null)
					return false;

				param.m_db_id = ((data_base)m_currentDataBase.m_obj).m_id;
				ObjectDesc dbusrDesc = createObjectDesc(param);

				if (!insert(dbusrDesc))
					return false;

				m_currentDataBase.m_childs.Add(dbusrDesc);
				dbusrDesc.m_parents.Add(m_currentDataBase);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddMail(ObjectMigrationStage stage, mail param, account acnt)
		/// <summary>
		/// Starting inserts an optional account and then the mailbox, makes the mailbox current and
		/// registers it with m_transactionHelper under the domain name. Finishing only clears it.
		/// </summary>
		public bool AddMail(ObjectMigrationStage stage, mail param, account acnt)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						ObjectDesc accountDesc = null;
						if (acnt != null)
						{
							// As with cards, the account id is reset to "0" and read back after
							// insert to fill the mailbox's m_account_id. A null acnt leaves that
							// field as passed in.
							acnt.m_id = "0";
							accountDesc = createObjectDesc(acnt);
							if (!insert(accountDesc)) return false;

							param.m_account_id = acnt.m_id;
						}

						domain domain = (domain)m_currentDomain.m_obj;
						param.m_dom_id = domain.m_id;
						ObjectDesc mailDesc = createObjectDesc(param);
						if (!insert(mailDesc))
							return false;

						if (accountDesc != null)
						{
							mailDesc.m_childs.Add(accountDesc);
							accountDesc.m_parents.Add(mailDesc);
						}

						m_currentMail = mailDesc;
						m_currentDomain.m_childs.Add(mailDesc);
						mailDesc.m_parents.Add(m_currentDomain);
						// Registration happens only after the mailbox insert succeeded.
						m_transactionHelper.AddDomainMailbox(domain.m_name, mailDesc);

						break;

					case ObjectMigrationStage.Finishing:
						if (m_currentMail == null)
							return false;

						m_currentMail = null;
						break;
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}

		#endregion

		#region public bool AddMailParameter(mn_param param)
		/// <summary>
		/// The parameter is keyed to the current mailbox's id and inserted under it.
		/// </summary>
		public bool AddMailParameter(mn_param param)
		{
			try
			{
				if (m_currentMail == null)
					return false;

				psabackup.mail mail = (psabackup.mail)m_currentMail.m_obj;
				param.m_mn_id = mail.m_id;
				ObjectDesc mailFilterDesc = createObjectDesc(param);

				if (!insert(mailFilterDesc))
					return false;

				m_currentMail.m_childs.Add(mailFilterDesc);
				mailFilterDesc.m_parents.Add(m_currentMail);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddMailGroup(mail_redir param)
		/// <summary>
		/// The redirect is keyed to the current mailbox's id and inserted under it.
		/// </summary>
		public bool AddMailGroup(mail_redir param)
		{
			try
			{
				if (m_currentMail == null)
					return false;

				param.m_mn_id = ((psabackup.mail)m_currentMail.m_obj).m_id;
				ObjectDesc mailGroupDesc = createObjectDesc(param);

				if (!insert(mailGroupDesc))
					return false;

				m_currentMail.m_childs.Add(mailGroupDesc);
				mailGroupDesc.m_parents.Add(m_currentMail);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddMailResponder(ObjectMigrationStage stage, mail_resp param)
		/// <summary>
		/// Starting makes the responder current for AddRespAttach and AddRespForward, and Finishing
		/// clears it.
		/// </summary>
		public bool AddMailResponder(ObjectMigrationStage stage, mail_resp param)
		{
			// A null param throws, and a missing mailbox returns false. Both checks happen outside
			// the try block.
			if (param == null)
				throw new ArgumentNullException("param");

			if (m_currentMail == null)
				return false;

			try
			{
				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						param.m_mn_id = ((psabackup.mail)m_currentMail.m_obj).m_id;
						ObjectDesc mailResponderDesc = createObjectDesc(param);

						if (!insert(mailResponderDesc))
							return false;

						m_currentMail.m_childs.Add(mailResponderDesc);
						mailResponderDesc.m_parents.Add(m_currentMail);
						m_currentMailResponder = mailResponderDesc;
						break;

					case ObjectMigrationStage.Finishing:
						if (m_currentMailResponder == null)
							return false;

						m_currentMailResponder = null;
						break;
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}

		#endregion

		#region public bool AddRespAttach(resp_attach param)
		/// <summary>
		/// Attachments are keyed to the current responder's id. Exceptions go to
		/// Msc.HandleException only, without Logger.RegisterError.
		/// </summary>
		public bool AddRespAttach(resp_attach param)
		{
			if (param == null)
				throw new ArgumentNullException("param");

			if (m_currentMailResponder == null)
				return false;

			try
			{
				param.m_rn_id = ((mail_resp)m_currentMailResponder.m_obj).m_id;
				ObjectDesc respAttachDesc = createObjectDesc(param);

				if (!insert(respAttachDesc))
					return false;

				m_currentMailResponder.m_childs.Add(respAttachDesc);
				respAttachDesc.m_parents.Add(m_currentMailResponder);
				return true;
			}
			catch (Exception ex)
			{
				Msc.HandleException(ex, false, true);
				return false;
			}
		}
		#endregion

		#region public bool AddRespForward(resp_forward param)
		/// <summary>
		/// Forwards are keyed to the current responder's id, the same way as attachments.
		/// </summary>
		public bool AddRespForward(resp_forward param)
		{
			if (param == null)
				throw new ArgumentNullException("param");

			if (m_currentMailResponder == null)
				return false;

			try
			{
				param.m_rn_id = ((mail_resp)m_currentMailResponder.m_obj).m_id;
				ObjectDesc respForwardDesc = createObjectDesc(param);
				
				if (!insert(respForwardDesc))
					return false;

				m_currentMailResponder.m_childs.Add(respForwardDesc);
				respForwardDesc.m_parents.Add(m_currentMailResponder);
				return true;
			}
			catch (Exception ex)
			{
				Msc.HandleException(ex, false, true);
				return false;
			}
		}
		#endregion

		#region public bool AddMailAlias(mail_alias param)
		/// <summary>
		/// The alias is keyed to the current mailbox's id and inserted under it.
		/// </summary>
		public bool AddMailAlias(mail_alias param)
		{
			try
			{
				if (m_currentMail == null)
					return false;

				param.m_mn_id = ((psabackup.mail)m_currentMail.m_obj).m_id;
				ObjectDesc mailAliasDesc = createObjectDesc(param);

				if (!insert(mailAliasDesc))
					return false;

				m_currentMail.m_childs.Add(mailAliasDesc);
				mailAliasDesc.m_parents.Add(m_currentMail);
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddSAConf(ObjectMigrationStage stage, sa_conf param)
		/// <summary>
		/// Starting inserts the spam filter settings for the current mailbox and makes them current
		/// for AddSAList and AddSAParam. Finishing clears them, and any other stage returns false.
		/// </summary>
		public bool AddSAConf(ObjectMigrationStage stage, sa_conf param)
		{
			if (param == null)
				throw new ArgumentNullException("param");

			if (m_currentMail == null)
				return false;

			psabackup.mail mail;
			psabackup.domain domain;

			try
			{
				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						mail = (psabackup.mail)m_currentMail.m_obj;
						domain = (psabackup.domain)m_currentDomain.m_obj;
						param.m_mailname = String.Format("{0}@{1}", mail.m_mail_name, domain.m_name);
						ObjectDesc spamassassinSettings = createObjectDesc(param);

						if (!insert(spamassassinSettings))
							return false;

						m_currentMail.m_childs.Add(spamassassinSettings);
						spamassassinSettings.m_parents.Add(m_currentMail);
						m_currentSAConf = spamassassinSettings;
						return true;

					case ObjectMigrationStage.Finishing:
						if (m_currentSAConf == null)
							return false;

						m_currentSAConf = null;
						return true;

					default:
						return false;
				}
			}
			catch (Exception e)
			{
				Msc.HandleException(e, false, true);
				return false;
			}
		}
		#endregion

		#region public bool AddSAList(sa_list param)
		/// <summary>
		/// List entries copy the address from the current settings object, so they share its
		/// mailbox key.
		/// </summary>
		public bool AddSAList(sa_list param)
		{
			if (param == null)
				throw new ArgumentNullException("param");

			if (m_currentSAConf == null)
				return false;

			try
			{
				param.m_mailname = ((psabackup.sa_conf)m_currentSAConf.m_obj).m_mailname;
				ObjectDesc saListDesc = createObjectDesc(param);
				if (!insert(saListDesc))
					return false;
				
				m_currentSAConf.m_childs.Add(saListDesc);
				saListDesc.m_parents.Add(m_currentSAConf);
				return true;
			}
			catch (Exception ex)
			{
				Msc.HandleException(ex, false, true);
				return false;
			}
		}
		#endregion

		#region public bool AddSAParam(sa_param param)
		/// <summary>
		/// Parameters are keyed by the settings row's id rather than by the address.
		/// </summary>
		public bool AddSAParam(sa_param param)
		{
			if (param == null)
				throw new ArgumentNullException("param");

			if (m_currentSAConf == null)
				return false;

			try
			{
				param.m_conf_id = ((psabackup.sa_conf)m_currentSAConf.m_obj).m_id;
				ObjectDesc saParamDesc = createObjectDesc(param);
				if (!insert(saParamDesc))
					return false;
				
				m_currentSAConf.m_childs.Add(saParamDesc);
				saParamDesc.m_parents.Add(m_currentSAConf);
				return true;
			}
			catch (Exception ex)
			{
				Msc.HandleException(ex, false, true);
				return false;
			}
		}
		#endregion

		#region public bool AddMailList(ObjectMigrationStage stage, maillist param)
		/// <summary>
		/// Starting inserts the list under the current domain and makes it current. Members
		/// collected by AddMailListMember are handed off at Finishing.
		/// </summary>
		public bool AddMailList(ObjectMigrationStage stage, maillist param)
		{
			try
			{
				if (m_currentDomain == null)
					return false;

				switch (stage)
				{
					case ObjectMigrationStage.Starting:
						param.m_dom_id = ((domain) m_currentDomain.m_obj).m_id;
						ObjectDesc maillistDesc = createObjectDesc(param);

						if (!insert(maillistDesc))
							return false;

						m_currentMailList = maillistDesc;
						m_currentDomain.m_childs.Add(maillistDesc);
						maillistDesc.m_parents.Add(m_currentDomain);
						break;

					case ObjectMigrationStage.Finishing:
						if (m_currentMailList == null)
							return false;

						// Members are not inserted here. A custom action for the execution phase
						// is queued with the list's XML, the domain name and the list name, so
						// members must be added before this call.
						m_env.addCustomAction(new RestoreMailListMembers(CustomActionPhase.EXECUTION,
							m_currentMailList.m_xml, ((psabackup.domain) m_currentDomain.m_obj).m_name,
							((psabackup.maillist) m_currentMailList.m_obj).m_name));

						m_currentMailList = null;
						break;
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
				return false;
			}
			return true;
		}
		#endregion

		#region public bool AddMailListMember(string param)
		/// <summary>
		/// Requires an open mail list. Each call only appends to that list's XML; duplicate
		/// addresses are appended as given.
		/// </summary>
		public bool AddMailListMember(string param)
		{
			try
			{
				if (m_currentDomain == null || m_currentMailList == null)
					return false;

				// Creates a listmember element carrying the address in its email attribute, in the
				// same document as the list's XML.
				XmlElement el = m_currentMailList.m_xml.OwnerDocument.CreateElement("listmember");
				el.SetAttribute("email", param);
				m_currentMailList.m_xml.AppendChild(el);
			}
			catch (Exception ex)
			{
				Msc.HandleException(ex, false, true);
				return false;
			}
			return true;
		}
		#endregion
	}
	#endregion
}
