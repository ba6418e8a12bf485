/*
 * Implements the hosting-related restore callbacks of an in-place restore engine: web forwarding,
 * physical hosting, subdomains, FTP and FPSE users, protected directories, log rotation, anonymous
 * FTP, and the content files that go with them. The calls rely on cursor fields that earlier
 * callbacks set. m_currentDomain and m_currentClient must already be set, and m_currentHosting,
 * m_currentSubdomain, m_currentForwarding and m_currentProtectedDir are set by a BEGIN stage and
 * cleared by the matching END stage. Each record goes through the same path: foreign keys are
 * filled in, the record is wrapped with createObjectDesc, it is inserted, and it is linked into
 * the parent/child ObjectDesc graph under the current domain. File and directory calls copy
 * nothing; they only add source-to-target pairs to m_fileMapping under m_vhostDir/<domain>.
 */
using System;
using System.IO;
using System.Xml;

using ForeignMigratorCore;
using psabackup;
using psaobsolete;
using RestoreCommon;
using Logger = ForeignMigratorCore.Logger;

using MigrModels76;

namespace Restore76Exp {
		public partial class InplaceRestoreEngine : MigrationEngine,
											RestoreCommon.MigrationEngineBase,
											RestoreCommon.MailMigrationEngine,
											RestoreCommon.DatabaseMigrationEngine,
											RestoreCommon.DnsMigrationEngine,
											RestoreCommon.FtpMigrationEngine {
				/// <summary>
				/// Returns true only for a non-null, non-rooted path that has no ".." segment. For
				/// example, "conf\x.conf" passes, while "C:\x" and "docs/../../etc" fail. Rooted
				/// paths must be rejected because Path.Combine discards its first argument when the
				/// second is rooted, which would place the target outside m_vhostDir.
				/// </summary>
				private static bool isContainedRelativePath(string path) {
						if (null == path || Path.IsPathRooted(path))
								return false;
						// Splitting on both separator characters catches ".." whichever slash
						// style the backup used.
						foreach (string part in path.Split('\\', '/')) {
								if (".." == part)
										return false;
						}
						return true;
				}

				/// <summary>
				/// Drives the two-stage forwarding restore. BEGIN registers the IP, inserts a
				/// forwarding row tied to the current domain and that IP, adds the IP to the
				/// client's pool and links the graph. END only clears m_currentForwarding. Any
				/// failure returns false.
				/// </summary>
				public bool AddForwarding(ObjectMigrationStage stage, forwarding param, ip_address ip) {
						try {
								// Both stages require a domain cursor; without one nothing is
								// written.
								if (null == m_currentDomain)
										return false;
								switch (stage) {
										case ObjectMigrationStage.MIGRATION_STAGE_BEGIN :									
												domain currentDomain = (domain) m_currentDomain.m_obj;
												client currentClient = (client) m_currentClient.m_obj;
												// Only the two forwarding hosting types are
												// accepted. Any other type is logged and the call
												// returns false before any IP is registered.
												if ("std_fwd" != currentDomain.m_htype && "frm_fwd" != currentDomain.m_htype) {
														// it is a big problem if this IP adress was added for some other type of hosting
														FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddForwarding skip forwarding for domain '{0}' (incorrect domain hosting type '{1}')", currentDomain.m_name, currentDomain.m_htype));
														return false;
												}
												FileLog.AddRawLog(String.Format("InplaceRestoreEngine::AddForwarding(Begin, {0}, {1})", ip.m_ip_address, currentDomain.m_htype));
												// If the IP cannot be added, nothing else is
												// inserted. The END call that follows completes the
												// IP registration before ip.m_id is used as a
												// foreign key.
												if (false == AddIPAddress(ObjectMigrationStage.MIGRATION_STAGE_BEGIN, ip))
														return false;
												AddIPAddress(ObjectMigrationStage.MIGRATION_STAGE_END, ip); // fire event
												ObjectDesc ipAddress = createObjectDesc(ip);
												// Both foreign keys are set before createObjectDesc
												// so that the descriptor carries them into the
												// insert.
												param.m_dom_id = currentDomain.m_id;
												param.m_ip_address_id = ip.m_id;
												ObjectDesc f = createObjectDesc(param);
												// If the insert fails, the domain's hosting type is
												// reset to "none" and the domain is re-saved. This
												// keeps the domain from claiming a forwarding that
												// has no row. Its creation date is reformatted
												// before each saveAgain.
												if (false == insert(f)) {
														currentDomain.m_htype = "none";
														currentDomain.m_cr_date = formatDate(currentDomain.m_cr_date);
														currentDomain.saveAgain(m_env);
														return false;
												}
												// A non-null result becomes the client's new pool id
												// and the client is re-saved. A null result leaves
												// the client untouched.
												string newPoolId = addInRepository(currentClient.m_pool_id, ip.m_id);
												if (null != newPoolId) {
														currentClient.m_pool_id = newPoolId;
														currentClient.m_cr_date = formatDate(currentClient.m_cr_date);
														currentClient.saveAgain(m_env);
												}
												// Builds the graph links: the forwarding becomes a
												// child of the domain, and the IP becomes a child of
												// the forwarding.
												m_currentForwarding = f;
												m_currentForwarding.m_childs.Add(ipAddress);
												ipAddress.m_parents.Add(m_currentForwarding);
												m_currentDomain.m_childs.Add(m_currentForwarding);
												m_currentForwarding.m_parents.Add(m_currentDomain);
												break;
										// END is valid only after a successful BEGIN; otherwise it
										// returns false.
										case ObjectMigrationStage.MIGRATION_STAGE_END :
												if (null == m_currentForwarding)
														return false;
												FileLog.AddRawLog(String.Format("InplaceRestoreEngine::AddForwarding(End)"));
												m_currentForwarding = null;
												break;
								}
						} catch (Exception e)  {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// BEGIN inserts rows in this order: IP, account, sys_user, hosting. After that it
				/// marks the domain as virtual hosting, extends the client's IP pool, links the
				/// graph and queues the system login in m_usersForDel. END runs the
				/// virtual-directory processing collected while this hosting was current, then
				/// clears m_currentHosting.
				/// </summary>
				public bool AddHosting(ObjectMigrationStage stage, hosting param, ip_address ip, sys_user sysUsr, account acnt) {
						try {
								if (null == m_currentDomain)
										return false;
								switch (stage) {
										case ObjectMigrationStage.MIGRATION_STAGE_BEGIN :
												FileLog.AddRawLog(String.Format("InplaceRestoreEngine::AddHosting(Begin, {0}, {1})", ip.m_ip_address, sysUsr.m_login));

												domain currentDomain = (domain) m_currentDomain.m_obj;
												client currentClient = (client) m_currentClient.m_obj;

												// A failed IP registration stops the call before any
												// account or user row exists.
												if (false == AddIPAddress(ObjectMigrationStage.MIGRATION_STAGE_BEGIN, ip))
														return false;
												AddIPAddress(ObjectMigrationStage.MIGRATION_STAGE_END, ip); // fire event
												ObjectDesc ipAddress = createObjectDesc(ip);
												ObjectDesc acc = createObjectDesc(acnt);
												// The account is inserted first so that its id can
												// be copied into sysUsr.m_account_id.
												if (false == insert(acc)) {
														FileLog.AddRawLog("InplaceRestoreEngine::AddHosting unable to insert account");
														return false;
												}
												sysUsr.m_account_id = (string)acnt.m_id;
												// The home directory is the domain's folder under
												// the vhost root. For example, "C:\vhosts" and
												// "a.com" give "C:\vhosts\a.com".
												sysUsr.m_home = Path.Combine(m_vhostDir, currentDomain.m_name);
												ObjectDesc sysUser = createObjectDesc(sysUsr);
												if (false == insert(sysUser)) {
														FileLog.AddRawLog("InplaceRestoreEngine::AddHosting unable to insert sys_user");
														return false;
												}
												sysUser.m_childs.Add(acc);
												acc.m_parents.Add(sysUser); // parent 1
												param.m_dom_id = currentDomain.m_id;
												// The admin login and password on the hosting row
												// are copied from the system user's login and the
												// account's password.
												param.m_sys_user_id = sysUsr.m_id;										
												param.m_fp_adm = sysUsr.m_login;
												param.m_fp_pass = acnt.m_password;
												FileLog.AddFormattedEntry("Added Front Page admin login = {0}", param.m_fp_adm);
												param.m_ip_address_id = ip.m_id;
												// Only one SSL hosting is allowed per IP. If any
												// existing hosting row already has ssl='true' on
												// this IP, both SSL flags on this record are
												// switched off and the admin log records the skip.
												// The IP id is passed through escapeSqlValue before
												// it goes into the query text, and the using block
												// disposes the record set.
												if ("true" == param.m_ssl) {
														// SSL is one per ip
														using (PSAMySQLRecordSet hostRs = (PSAMySQLRecordSet)
																m_env.db.query(String.Format("SELECT * FROM `hosting` WHERE `ssl`='true' AND `ip_address_id`='{0}'", escapeSqlValue(ip.m_id))))
														{
															if (hostRs.next()) {
																	AdminFileLog.AddLog(RL.GetString("LOG_SSL_SETTING_SKIPPED", currentDomain.m_name));
																	param.m_ssl = "false";
																	param.m_fp_ssl = "false";
															}
														}
												}

												// set parameters, that determinate traffic and disk space control
												processHostingWebStats(param);
												
												ObjectDesc h = createObjectDesc(param);
												// Uses the same fallback as forwarding: the domain
												// is reset to "none" so that it does not point to a
												// hosting that failed to insert.
												if (false == insert(h)) {
														currentDomain.m_htype = "none";
														currentDomain.m_cr_date = formatDate(currentDomain.m_cr_date);
														currentDomain.saveAgain(m_env);
														return false;
												}
												// Only after the hosting insert succeeds is the
												// domain marked "vrt_hst" and saved.
												currentDomain.m_htype = "vrt_hst";
												currentDomain.m_cr_date = formatDate(currentDomain.m_cr_date);
												currentDomain.saveAgain(m_env);
												string newPoolId;

												Logger.Logger.Debug("AddHosting::addInRepository(clientObj.m_pool_id, ip.m_id)", currentClient.m_pool_id + ", " + ip.m_id);

												// As in AddForwarding, the client is re-saved only
												// when a new pool id comes back.
												newPoolId = addInRepository(currentClient.m_pool_id, ip.m_id);
												if (null != newPoolId) {
														currentClient.m_pool_id = newPoolId;
														currentClient.m_cr_date = formatDate(currentClient.m_cr_date);
														currentClient.saveAgain(m_env);
												}
												m_currentHosting = h;
												// The hosting becomes a child of the domain and gets
												// the sys_user and the IP as children. The account
												// is already a child of the sys_user.
												m_currentHosting.m_childs.Add(sysUser); // child 1
												sysUser.m_parents.Add(m_currentHosting);
												m_currentHosting.m_childs.Add(ipAddress);
												ipAddress.m_parents.Add(m_currentHosting);
												m_currentDomain.m_childs.Add(m_currentHosting);
												m_currentHosting.m_parents.Add(m_currentDomain);
												// The login is queued in m_usersForDel, the same
												// list AddSubdomain adds native subdomain logins to.
												m_usersForDel.Add(sysUsr.m_login);

												// set SSL shared domain
												if (null != m_sharedSSLDomain &&
													m_sharedSSLDomain == currentDomain.m_name)
												{														
														// change param for ssl domain
														m_env.db.setParam("shared_ssl_domain", currentDomain.m_id);
														param.m_ssl = "true";
														param.saveAgain(m_env);
												}
												
												break;

										case ObjectMigrationStage.MIGRATION_STAGE_END :
												if (null == m_currentHosting)
														return false;
												// Virtual directories, MIME types and custom errors
												// gathered during this hosting are processed here,
												// while m_currentHosting is still set.
												m_vdirsHelper.ProcessVDirs();
												FileLog.AddRawLog(String.Format("InplaceRestoreEngine::AddHosting(End)"));
												m_currentHosting = null;
												break;
								}
						} catch (Exception e)  {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Records where one backed-up file should go; nothing is copied here. For example,
				/// source "D:\dump", path "conf\x.conf", domain "a.com" and vhost root "C:\vhosts"
				/// map "D:\dump\conf\x.conf" to "C:\vhosts\a.com\conf\x.conf".
				/// </summary>
				public bool AddHostingFile(string sourceDirectory, string relativePath) {
						try {
								if (null == m_currentHosting || null == m_currentDomain)
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								// The domain name is checked as well as the path, because it is
								// also combined into the target path. A rooted name or one
								// containing ".." would move the target out of m_vhostDir.
								if (!isContainedRelativePath(currentDomain.m_name) || !isContainedRelativePath(relativePath)) {
										FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddHostingFile skip path '{0}'", relativePath));
										return false;
								}
								string vhostdir = Path.Combine(m_vhostDir, currentDomain.m_name);
								// Any exception thrown while adding the pair is caught below and
								// reported as false.
								m_fileMapping.Add(Path.Combine(sourceDirectory, relativePath), Path.Combine(vhostdir, relativePath));
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Same as AddHostingFile, but the target is under the domain's httpdocs folder,
				/// for example "C:\vhosts\a.com\httpdocs\index.html".
				/// </summary>
				public bool AddHostingHttpFile(string sourceDirectory, string relativePath) {
						try {
								if (null == m_currentHosting || null == m_currentDomain)
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								if (!isContainedRelativePath(currentDomain.m_name) || !isContainedRelativePath(relativePath)) {
										FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddHostingHttpFile skip path '{0}'", relativePath));
										return false;
								}
								string mdocsdir = Path.Combine(Path.Combine(m_vhostDir, currentDomain.m_name), "httpdocs");
								m_fileMapping.Add(Path.Combine(sourceDirectory, relativePath), Path.Combine(mdocsdir, relativePath));
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Same as AddHostingFile, but the target is under the domain's httpsdocs folder.
				/// </summary>
				public bool AddHostingHttpSSLFile(string sourceDirectory, string relativePath) {
						try {
								if (null == m_currentHosting || null == m_currentDomain)
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								if (!isContainedRelativePath(currentDomain.m_name) || !isContainedRelativePath(relativePath)) {
										FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddHostingHttpSSLFile skip path '{0}'", relativePath));
										return false;
								}
								string mdocsdir = Path.Combine(Path.Combine(m_vhostDir, currentDomain.m_name), "httpsdocs");
								m_fileMapping.Add(Path.Combine(sourceDirectory, relativePath), Path.Combine(mdocsdir, relativePath));
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// A directory is recorded as a single mapping entry for its own path, by
				/// delegating to the matching file method. The same holds for the two directory
				/// methods that follow.
				/// </summary>
				public bool AddHostingDirectory(string sourceDirectory, string relativePath) {
						bool retVal = false;
						try {
								retVal = AddHostingFile(sourceDirectory, relativePath);
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return retVal;
				}
				
				public bool AddHostingHttpDirectory(string sourceDirectory, string relativePath) {
						bool retVal = false;
						try {
								retVal = AddHostingHttpFile(sourceDirectory, relativePath);
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return retVal;
				}
				public bool AddHostingHttpSSLDirectory(string sourceDirectory, string relativePath) {
						bool retVal = false;
						try {
								retVal = AddHostingHttpSSLFile(sourceDirectory, relativePath);
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return retVal;
				}

				/// <summary>
				/// MIME types are accepted only while a hosting is open. The helper stores them for
				/// the processing run at hosting END.
				/// </summary>
				public bool AddMimeType(mime_type mtype) {
						if (null == m_currentDomain || null == m_currentHosting)
								return false;
						return m_vdirsHelper.AddMimeType(mtype);
				}

				/// <summary>
				/// A null vdir is a caller error and throws. A missing domain or hosting is a
				/// normal skip and returns false.
				/// </summary>
				public bool AddVirtualDir(ObjectMigrationStage stage, virtual_directory vdir) {
						if (null == vdir) {
								throw new ArgumentNullException("vdir");
						}
						if (null == m_currentDomain || null == m_currentHosting) {
								return false;
						}
						return m_vdirsHelper.AddVirtualDir(stage, vdir);
				}

				/// <summary>
				/// Writes bandwidth and connection limits as attributes of a "qos" element in the
				/// hosting's XML, not as a database row. The element is created on first use, and
				/// later calls overwrite the same two attributes with the given strings.
				/// </summary>
				public bool AddPerformance(string bandwidth, string max_connections) {
						try {
								if (null == m_currentDomain || null == m_currentHosting)
										return false;
								XmlElement qos = m_currentHosting.m_xml["qos"];
								if (null == qos) {
										qos = m_currentHosting.m_xml.OwnerDocument.CreateElement("qos");
										m_currentHosting.m_xml.AppendChild(qos);
								}
								qos.SetAttribute("bandwidth", bandwidth);
								qos.SetAttribute("max-connections", max_connections);
						}	catch (Exception e) {
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// An open template takes precedence, and the log rotation row is attached to it.
				/// Otherwise a domain with hosting is required: the rotation row is inserted, then
				/// a dom_param row named "logrotation_id" points to it. The resulting chain is
				/// domain → dom_param → log_rotation.
				/// </summary>
				public bool AddLogRotation(log_rotation param) {
						if (null != m_currentTemplate) {
								ObjectDesc d1 = createObjectDesc(param);
								if (false == insert(d1))
										return false;
								m_currentTemplate.m_childs.Add(d1);
								d1.m_parents.Add(m_currentTemplate);
						} else {
								if (null == m_currentDomain || null == m_currentHosting)
										return false;
								ObjectDesc d2 = createObjectDesc(param);
								if (false == insert(d2))
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								dom_param sub_param = new dom_param();
								sub_param.m_dom_id = currentDomain.m_id;
								sub_param.m_param = "logrotation_id";
								// param.m_id is read only after d2 has been inserted, the same
								// order used for account ids elsewhere in this file.
								sub_param.m_val = param.m_id;
								ObjectDesc d3 = createObjectDesc(sub_param);
								if (false == insert(d3))
										return false;
								d3.m_childs.Add(d2);
								d2.m_parents.Add(d3);
								m_currentDomain.m_childs.Add(d3);
								d3.m_parents.Add(m_currentDomain);
						}
						return true;
				}

				/// <summary>
				/// Unlike AddMimeType and AddVirtualDir, this call does not check for a current
				/// domain or hosting before delegating to the helper.
				/// </summary>
				public bool AddCustomError(CustomError customError) {
						if (null == customError) {
								throw new ArgumentNullException("customError");
						}
						return m_vdirsHelper.AddCustomError(customError);
				}

				/// <summary>
				/// Each call inserts one anonymous FTP row with its id preset to "0" and bound to
				/// the current domain id, then links it under the domain.
				/// </summary>
				public bool AddAnonFtp(anon_ftp anonFtp) {
						try {
								if (null == m_currentDomain || null == m_currentHosting)
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								anonFtp.m_id = "0";
								anonFtp.m_dom_id = currentDomain.m_id;
								ObjectDesc f = createObjectDesc(anonFtp);
								if (false == insert(f))
										return false;
								m_currentDomain.m_childs.Add(f);
								f.m_parents.Add(m_currentDomain);
						}	catch (Exception e) {
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Inserts account, then sys_user, then ftp_user, with each later row referencing
				/// the previous one's id. After that it schedules creation of the home directory
				/// during the server configuration phase. Null arguments throw; a missing domain
				/// returns false.
				/// </summary>
				public bool AddFtpUser(ftp_user ftpUser, sys_user sysUser, account acnt) {
						if (null == ftpUser) {
								throw new ArgumentNullException("ftpUser");
						}
						if (null == sysUser) {
								throw new ArgumentNullException("sysUser");
						}
						if (null == acnt) {
								throw new ArgumentNullException("acnt");
						}
						if (null == m_currentDomain) {
								return false;
						}

						domain currentDomain = (domain) m_currentDomain.m_obj;
						ftpUser.m_dom_id = currentDomain.m_id;
						ObjectDesc acc = createObjectDesc(acnt);
						if (false == insert(acc)) {
								FileLog.AddRawLog("InplaceRestoreEngine::AddFtpUser unable to insert account");
								return false;
						}

						// set user home directory to forward slash
						sysUser.m_account_id = (string)acnt.m_id;
						// Trimming separators from both ends makes a backed-up home such as
						// "\ftp\" relative, so it is placed under the domain content directory. A
						// drive-rooted home such as "C:\x" stays rooted and is kept as is. For
						// example, "\ftp\" with content dir "C:\vhosts\a.com" becomes
						// "C:/vhosts/a.com/ftp" after the slash replacement.
						sysUser.m_home = sysUser.m_home.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
						if(!Path.IsPathRooted(sysUser.m_home))			
							sysUser.m_home = Path.Combine(m_vdirsHelper.CurrentDomainContentDir, sysUser.m_home);
						sysUser.m_home = sysUser.m_home.Replace('\\', '/');

						ObjectDesc sysUser_objdesc = createObjectDesc(sysUser);
						// Unlike AddHosting, the graph links here are made before the sys_user and
						// ftp_user rows are inserted.
						sysUser_objdesc.m_childs.Add(acc);
						acc.m_parents.Add(sysUser_objdesc); // parent 1
						if (false == insert(sysUser_objdesc)) {
								FileLog.AddRawLog("InplaceRestoreEngine::AddFtpUser unable to insert sys_user");
								return false;
						}
						ftpUser.m_sys_user_id = sysUser.m_id;
						ObjectDesc ftpUser_objdesc = createObjectDesc(ftpUser);
						ftpUser_objdesc.m_childs.Add(sysUser_objdesc);
						sysUser_objdesc.m_parents.Add(ftpUser_objdesc); // parent
						m_currentDomain.m_childs.Add(ftpUser_objdesc);
						ftpUser_objdesc.m_parents.Add(m_currentDomain);
						if (false == insert(ftpUser_objdesc)) {
								FileLog.AddRawLog("InplaceRestoreEngine::AddFtpUser unable to insert ftp_user");
								return false;
						}
						// create home directory on server (if not exist)
						m_env.addCustomAction(new CreateDirectoryAction(CustomActionPhase.PPHASE_SERVER_CONFIGURATION, sysUser.m_home));

						return true;
				}

				/// <summary>
				/// Follows the same account, sys_user, user-row order as AddFtpUser. The only
				/// change to the home path is replacing backslashes; it is not trimmed or combined
				/// with the content directory.
				/// </summary>
				public bool AddFpseUser(fpse_user fpseUser, sys_user sysUser, account acnt) {
						if (null == fpseUser) {
								throw new ArgumentNullException("fpseUser");
						}
						if (null == sysUser) {
								throw new ArgumentNullException("sysUser");
						}
						if (null == acnt) {
								throw new ArgumentNullException("acnt");
						}
						if (null == m_currentDomain) {
								return false;
						}

						domain currentDomain = (domain) m_currentDomain.m_obj;
						fpseUser.m_dom_id = currentDomain.m_id;
						ObjectDesc acc = createObjectDesc(acnt);
						if (false == insert(acc)) {
								FileLog.AddRawLog("InplaceRestoreEngine::AddFpseUser unable to insert account");
								return false;
						}
						sysUser.m_account_id = (string)acnt.m_id;

						// set user home directory to forward slash
						sysUser.m_home = sysUser.m_home.Replace('\\', '/');

						ObjectDesc sysUser_objdesc = createObjectDesc(sysUser);
						sysUser_objdesc.m_childs.Add(acc);
						acc.m_parents.Add(sysUser_objdesc); // parent 1
						if (false == insert(sysUser_objdesc)) {
								FileLog.AddRawLog("InplaceRestoreEngine::AddFpseUser unable to insert sys_user");
								return false;
						}
						fpseUser.m_sys_user_id = sysUser.m_id;
						ObjectDesc fpseUser_objdesc = createObjectDesc(fpseUser);
						fpseUser_objdesc.m_childs.Add(sysUser_objdesc);
						sysUser_objdesc.m_parents.Add(fpseUser_objdesc); // parent
						m_currentDomain.m_childs.Add(fpseUser_objdesc);
						fpseUser_objdesc.m_parents.Add(m_currentDomain);
						if (false == insert(fpseUser_objdesc)) {
								FileLog.AddRawLog("InplaceRestoreEngine::AddFpseUser unable to insert fpse_user");
								return false;
						}
						// create home directory on server (if not exist)
						m_env.addCustomAction(new CreateDirectoryAction(CustomActionPhase.PPHASE_SERVER_CONFIGURATION, sysUser.m_home));

						return true;
				}

				/// <summary>
				/// A protected directory belongs to the open subdomain if there is one, otherwise
				/// to the domain. Its m_dom_id then holds the subdomain's id rather than the
				/// domain's. BEGIN opens m_currentProtectedDir for AddProtectedDirUser, and END
				/// closes it.
				/// </summary>
				public bool AddProtectedDir(ObjectMigrationStage stage, protected_dir param) {
						try {
								if (null == m_currentDomain || null == m_currentHosting) {
									Logger.Logger.Warning("InplaceRestoreEngine.AddProtectedDir", "Current domain or hosting is null");
 								  return false;
								}
								switch (stage) {
										case ObjectMigrationStage.MIGRATION_STAGE_BEGIN :
												if (null != m_currentSubdomain) {
														param.m_dom_id = ((subdomain)m_currentSubdomain.m_obj).m_id;
												} else {
														param.m_dom_id = ((domain)m_currentDomain.m_obj).m_id;
												}
												ObjectDesc f = createObjectDesc(param);
												if (false == insert(f))
														return false;
												m_currentProtectedDir = f;
												ObjectDesc parentObj = null != m_currentSubdomain ? m_currentSubdomain : m_currentDomain;
												parentObj.m_childs.Add(f);
												f.m_parents.Add(parentObj);
												break;

										case ObjectMigrationStage.MIGRATION_STAGE_END :
												if (null == m_currentProtectedDir)
														return false;
												m_currentProtectedDir = null;
												break;
								}
						} catch (Exception e)  {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Works only between the BEGIN and END of AddProtectedDir. The account is inserted
				/// first so that the pd_user row can carry its id, and the user is linked under the
				/// protected directory.
				/// </summary>
				public bool AddProtectedDirUser(pd_user param, account acnt) {
						try {
								if (null == m_currentProtectedDir)
										return false;
								param.m_pd_id = ((protected_dir)m_currentProtectedDir.m_obj).m_id;
								ObjectDesc d1 = createObjectDesc(acnt);
								if (false == insert(d1))
										return false;
								param.m_account_id = (string)acnt.m_id;
								ObjectDesc d2 = createObjectDesc(param);
								d2.m_childs.Add(d1);
								d1.m_parents.Add(d2);
								if (false == insert(d2))
										return false;
								m_currentProtectedDir.m_childs.Add(d2);
								d2.m_parents.Add(m_currentProtectedDir);
						}	catch (Exception e)  {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// m_dom_type picks the parent: "domain" uses the domain cursor and "subdomain"
				/// uses the subdomain cursor. Any other value, or a missing cursor, returns false
				/// without inserting anything.
				/// </summary>
				public bool AddSharedSSLLink(shared_ssl_link param) {
						try {
								switch (param.m_dom_type) {
										case "domain" :
												if (null == m_currentDomain)
														return false;
												param.m_dom_id = ((domain)m_currentDomain.m_obj).m_id;
												ObjectDesc d1 = createObjectDesc(param);
												if (false == insert(d1))
														return false;
												m_currentDomain.m_childs.Add(d1);
												d1.m_parents.Add(m_currentDomain);
												break;

										case "subdomain" :
												if (null == m_currentSubdomain)
														return false;
												param.m_dom_id = ((subdomain)m_currentSubdomain.m_obj).m_id;
												ObjectDesc d2 = createObjectDesc(param);
												if (false == insert(d2))
														return false;
												m_currentSubdomain.m_childs.Add(d2);
												d2.m_parents.Add(m_currentSubdomain);
												break;

										default :
												return false;

								}
						}	catch (Exception e)  {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// The full name is built from the short name and the domain name, for example
				/// "blog" and "a.com" give "blog.a.com". A clash with an existing domain, subdomain
				/// or domain alias is reported to the admin and warning logs and returns false.
				/// These checks run before the stage switch, so they also apply to END calls.
				/// </summary>
				public bool AddSubdomain(ObjectMigrationStage stage, subdomain param, sys_user sysUsr, account acnt) {
						try {
								if (null == m_currentDomain || null == m_currentHosting)
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								string subdomainName = param.m_name + "." + currentDomain.m_name;
								string message = null;
								if (isDomainExists(subdomainName) || isSubdomainExists(subdomainName)) {
										message = RL.GetString("WRG_SUBDOMAIN_NAME_ALREADY_USING", param.m_name, currentDomain.m_name);
										Logger.Logger.Admin(message);
										Logger.Logger.Warning(message);
										return false;
								}
								if (isDomainAliasExists(subdomainName)) {
										// m_existingDomainAliases, indexed by the clashing full
										// name, supplies the second value shown in the message.
										message = RL.GetString("WRG_SUBDOMAIN_NAME_ALREADY_USING_ALIAS", subdomainName, m_existingDomainAliases[subdomainName]);
										Logger.Logger.Admin(message);
										Logger.Logger.Warning(message);
										return false;
								}
								switch (stage) {
										case ObjectMigrationStage.MIGRATION_STAGE_BEGIN :
												param.m_dom_id = currentDomain.m_id;
												ObjectDesc subdomain = createObjectDesc(param);
												// Without a sys user, the subdomain reuses the
												// hosting's system user and is typed "main". With
												// one, a new account and system user are inserted
												// and the subdomain is typed "native".
												if (null == sysUsr) {
														param.m_sys_user_id = ((hosting)m_currentHosting.m_obj).m_sys_user_id;
														param.m_sys_user_type = "main";
												} else {
														ObjectDesc acc = createObjectDesc(acnt);
														if (false == insert(acc)) {
																return false;
														}
														sysUsr.m_account_id = (string)acnt.m_id;
														// The native user's home is under the domain folder,
														// for example "C:\vhosts\a.com\subdomains\blog".
														sysUsr.m_home = Path.Combine(Path.Combine(m_vhostDir, currentDomain.m_name), @"subdomains\" + param.m_name);
														ObjectDesc sysUser = createObjectDesc(sysUsr);
														if (false == insert(sysUser))
																return false;
														sysUser.m_childs.Add(acc);
														acc.m_parents.Add(sysUser); // parent 1
														subdomain.m_childs.Add(sysUser); // child 1
														sysUser.m_parents.Add(subdomain);
														param.m_sys_user_id = sysUsr.m_id;
														param.m_sys_user_type = "native";
												}
												// The subdomain row is inserted last, once its
												// sys_user id and type have been set on param.
												if (false == insert(subdomain)) {
														return false;
												}
												m_currentSubdomain = subdomain;
												// The helper is told about the subdomain so that
												// later virtual directories attach to it. END calls
												// EndSubdomain after clearing the cursor.
												m_vdirsHelper.BeginSubdomain(m_currentSubdomain);
												m_currentDomain.m_childs.Add(subdomain); // child 1
												subdomain.m_parents.Add(m_currentDomain);
												if (null != sysUsr)
														m_usersForDel.Add(sysUsr.m_login);
												// The full name goes to m_domainsForDel, while only
												// the short name goes to m_currentDomainsSubdomains.
												m_domainsForDel.Add(subdomainName);
												m_currentDomainsSubdomains.Add(param.m_name);
												break;

										case ObjectMigrationStage.MIGRATION_STAGE_END :
												if (null == m_currentSubdomain)
														return false;
												m_currentSubdomain = null;
												m_vdirsHelper.EndSubdomain();
												break;
								}
						} catch (Exception e)  {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Works like AddHostingFile, but the target is under subdomains\&lt;name&gt; of
				/// the domain folder. All three names that form the target are checked, for example
				/// "C:\vhosts\a.com\subdomains\blog\conf\x.conf".
				/// </summary>
				public bool AddSubdomainFile(string sourceDirectory, string relativePath) {
						try {
								if (null == m_currentSubdomain || null == m_currentDomain)
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								subdomain currentSubdomain = (subdomain) m_currentSubdomain.m_obj;
								if (!isContainedRelativePath(currentDomain.m_name) || !isContainedRelativePath(currentSubdomain.m_name) || !isContainedRelativePath(relativePath)) {
										FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddSubdomainFile skip path '{0}'", relativePath));
										return false;
								}
								string vhostdir = Path.Combine(Path.Combine(m_vhostDir, currentDomain.m_name), @"subdomains\" + currentSubdomain.m_name);
								m_fileMapping.Add(Path.Combine(sourceDirectory, relativePath), Path.Combine(vhostdir, relativePath));
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Targets the subdomain's httpdocs folder, for example
				/// "C:\vhosts\a.com\subdomains\blog\httpdocs\index.html".
				/// </summary>
				public bool AddSubdomainHttpFile(string sourceDirectory, string relativePath) {
						try {
								if (null == m_currentSubdomain || null == m_currentDomain)
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								subdomain currentSubdomain = (subdomain) m_currentSubdomain.m_obj;
								if (!isContainedRelativePath(currentDomain.m_name) || !isContainedRelativePath(currentSubdomain.m_name) || !isContainedRelativePath(relativePath)) {
										FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddSubdomainHttpFile skip path '{0}'", relativePath));
										return false;
								}
								string current = Path.Combine(Path.Combine(m_vhostDir, currentDomain.m_name), @"subdomains\" + currentSubdomain.m_name);
								string mdocsdir = Path.Combine(current, "httpdocs");
								m_fileMapping.Add(Path.Combine(sourceDirectory, relativePath), Path.Combine(mdocsdir, relativePath));
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Targets the subdomain's httpsdocs folder, with the same containment checks as
				/// the other subdomain file methods.
				/// </summary>
				public bool AddSubdomainHttpSSLFile(string sourceDirectory, string relativePath) {
						try {
								if (null == m_currentSubdomain || null == m_currentDomain)
										return false;
								domain currentDomain = (domain) m_currentDomain.m_obj;
								subdomain currentSubdomain = (subdomain) m_currentSubdomain.m_obj;
								if (!isContainedRelativePath(currentDomain.m_name) || !isContainedRelativePath(currentSubdomain.m_name) || !isContainedRelativePath(relativePath)) {
										FileLog.AddRawLog(string.Format("InplaceRestoreEngine::AddSubdomainHttpSSLFile skip path '{0}'", relativePath));
										return false;
								}
								string current = Path.Combine(Path.Combine(m_vhostDir, currentDomain.m_name), @"subdomains\" + currentSubdomain.m_name);
								string mdocsdir = Path.Combine(current, "httpsdocs");
								m_fileMapping.Add(Path.Combine(sourceDirectory, relativePath), Path.Combine(mdocsdir, relativePath));
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return true;
				}

				/// <summary>
				/// Records the directory as one mapping entry through AddSubdomainFile, so the same
				/// subdomain cursor and path checks apply.
				/// </summary>
				public bool AddSubdomainDirectory(string sourceDirectory, string relativePath) {
						bool retVal = false;
						try {
								retVal = AddSubdomainFile(sourceDirectory, relativePath);
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return retVal;
				}
				
				/// <summary>
				/// Delegates to AddSubdomainHttpFile, so the directory maps under the subdomain's
				/// httpdocs folder.
				/// </summary>
				public bool AddSubdomainHttpDirectory(string sourceDirectory, string relativePath) {
						bool retVal = false;
						try {
								retVal = AddSubdomainHttpFile(sourceDirectory, relativePath);
						}
						catch (Exception e) {
								Logger.Logger.RegisterError(e);
								Msc.HandleException(e, false, true);
								return false;
						}
						return retVal;
				}				
		} // class InplaceRestoreEngine
} // namespace Restore76Exp
