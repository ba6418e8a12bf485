/*
 * Restores mail accounts from a dump into the Zalnotor mail server, and reads back a Zalnotor
 * client's mailboxes. doClearDomainsBeforeRestoreToZalnotor deletes dump domains that Zalnotor's
 * domain list lacks. doConfigureMailRestoreToZalnotor copies provider connection values into
 * Zalnotor parameters. doRestoreMailAccounts creates clients, domains, mailboxes, groups and lists
 * in one engine transaction per domain, excludes any domain it rolls back, and then
 * restoreMailContent moves message content for the domains still allowed. The provider id comes
 * from a registry DLL name cached in m_providerName, and the overridable capability checks decide
 * how groups and postboxes are built.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using MailMsgMigrMng;
using Translator = MailMsgMigrMng.Translator;
using Microsoft.Win32;
using ForeignMigratorCore;
using ForeignMigratorCore.RestoreManager;
using RestoreCommon;
using SolveTo;

namespace MailAccountRestoreBase
{
    /// <summary>
    /// Subclasses supply domain deletion and the migration engine; the virtual capability checks
    /// can be overridden to change how accounts with several forwards are restored.
    /// </summary>
    public abstract class MailAccountRestoreEngineBase : MailAccountRestoreEngine
    {
        #region abstract methods
        /// <summary>
        /// Delete domain from zalnotor database.
        /// </summary>
        protected abstract void doDeleteMailDomain(string domain);

        /// <summary>
        /// Factory method.
        /// </summary>
        protected abstract MailMigrationEngine CreateMailMigrationEngine(DumpDescription dumpDesc);

        /// <summary>
        /// Default implementation.
        /// </summary>
        protected virtual bool ZalnotorMailProviderHasMultiForwardWithPostBox()
        {
			// Only one provider id makes this false. An empty id, from a missing registry value or
			// an unknown DLL, makes it true.
			return (getMailProviderInfoFromZalnotor() != "SmarterMail");
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        protected virtual bool ZalnotorMailProviderMultiForwardToGroup()
        {
            // Returning false keeps accounts with several forwards as plain mailboxes in
            // getIsMailGroup, so their forwards go through restoreMailRedirect instead of
            // restoreMailGroup.
            return true;
        }

        /// <summary>
        /// Overridable for enterprise migration.
        /// </summary>
        protected virtual string getIpMappingInfo(DumpDescription dumpDesc)
        {
            // doRestoreMailAccounts reads this at most once per call, when the first newly created
            // domain needs the IP pairs.
            return dumpDesc.m_IPAddressesInfo;
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        protected virtual bool ZalnotorMailProviderCanGroup()
        {
            // False makes getIsMailGroup turn every dump group into a mailbox and skips the
            // conversion of accounts with several forwards into groups.
            return true;
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        protected virtual void setMailProviderInfoFromZalnotor(string ProviderIdString)
        {
            MailLogger.Info(string.Format("Select mail provider '{0}' form Zalnotor", ProviderIdString));
            
            string[] paramNames = null;
            string[] paramValues = null;

            // Only hMail4 gets login parameters: the Administrator login and the hmail_password
            // value stored by doConfigureMailRestoreToZalnotor. Every other provider is set with
            // null name and value arrays.
            if (ProviderIdString == "hMail4")
            {
                paramNames = new string[] { "LoginName", "LoginPassword" };
                paramValues = new string[] { "Administrator",
					MigratorZalnotorDataManager.GetZalnotorObjectFactory().CreateZalnotorParams().GetParam("hmail_password")};
            }
            // Runs just before each message restore that uses the Zalnotor-derived id, so the
            // manager holds the provider's parameters before messages are written.
            MailMigratorMng.SetMailProviderParameters(ProviderIdString, paramNames, paramValues);
        }

        #region mailproviders
        /// <summary>
        /// Cached provider id; an empty id is cached too, so a missing or unknown DLL is not looked
        /// up again. The branch for the 'hmail' prefix returns before this is set, so that case
        /// reads the registry on every call.
        /// </summary>
        private string m_providerName = null;

		/// <summary>
		/// Maps the file name of the MAIL_PROVIDERW_DLL registry value to a provider id by prefix,
		/// ignoring case and directory. Example: a value ending in \MailEnableX.DLL becomes
		/// mailenablex.dll, matches the 'mailenable' prefix and yields the id that prefix selects.
		/// </summary>
		private string getMailProviderInfoFromZalnotor()
        {
            if (m_providerName != null)
            {
                return m_providerName;
            }
            
            // Stays empty when the key or value is missing or no prefix matches; callers then pass
            // the empty id on to the message manager.
            string ProviderIdString = string.Empty;
            // OpenSubKey with one argument opens the key read-only, and the using block disposes
            // it.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZALNOTOR\PSA Config\Config"))
            {
                if (key != null)
                {
                    string mailProviderDll = key.GetValue("MAIL_PROVIDERW_DLL") as string;
                    if (mailProviderDll != null)
                    {
                        // Only the lower-cased file name is compared, so the directory and the
                        // letter case of the registry value do not affect the match.
                        mailProviderDll = Path.GetFileName(mailProviderDll).ToLower();
                        MailLogger.Debug("Zalnotor MAIL_PROVIDERW_DLL = " + mailProviderDll);
                        // Prefixes are tried in this order and the first match wins.
                        if (mailProviderDll.StartsWith("mailenable"))
                        {
                            ProviderIdString = "MailEnable";
                        }
                        else
                            if (mailProviderDll.StartsWith("smartermail"))
                            {
                                ProviderIdString = "SmarterMail";
                            }
                            else
                                if (mailProviderDll.StartsWith("quasazo"))
                                {
                                    ProviderIdString = "QuasazoMailServer";
                                }
                                else
                                    if (mailProviderDll.StartsWith("mdaemon"))
                                    {
                                        ProviderIdString = "MDaemon";
                                    }
                                    else
                                        if (mailProviderDll.StartsWith("hmail"))
                                        {
                                            // Picks the older versioned id when GetProvider
                                            // returns an object for it, else the newer one;
                                            // m_providerName is not set on this path.
                                            if (MailSrvProvider.GetProvider("hMail3", true) != null)
                                                return "hMail3";
                                            return "hMail4";
                                        }
                                        else
                                            if (mailProviderDll.StartsWith("cgpprov"))
                                            {
                                                ProviderIdString = "Communigate Pro";
                                            }
                                            else
                                            {
                                                // An unknown DLL is logged and leaves the id empty.
                                                MailLogger.Error("Unknown Zalnotor mail provider", mailProviderDll);
                                            }
                    }
                    else
                    {
                        MailLogger.Error("Can not get Zalnotor MAIL_PROVIDERW_DLL value");
                    }
                }
            }
            // Stored even when empty, so later calls skip the registry.
            m_providerName = ProviderIdString;
            return ProviderIdString;
        }
        #endregion
        #endregion
        #region constants
        protected const string DEFAULT_PWD = @"MailPassword";
        #endregion
        #region features
        /// <summary>
        /// Returns the client's Zalnotor mailboxes serialized through CAccountMng.SaveToString, or
        /// null when the client name is null or empty.
        /// </summary>
        protected override string doGetMailAccountsFromZalnotor(string ClientAccount)
        {
            MailLogger.Debug("MailAccountRestoreEngineBase::DoGetMailAccountsFromZalnotor started.", ClientAccount);

            if (ClientAccount == null || ClientAccount == string.Empty)
            {
                MailLogger.Debug("MailAccountRestoreEngineBase::DoGetMailAccountsFromZalnotor ClientAccount is null!");
                return null;
            }

            MailLogger.Debug("Get mailboxes from Zalnotor for client account " + ClientAccount);
            // Keys are mailbox names and values their passwords; each pair is added below with
            // null as the third argument.
            StringDictionary accounts = MigratorZalnotorDataManager.GetZalnotorObjectFactory().CreateZalnotorParams().GetMailBoxesWithPasswords(ClientAccount);
            MailLogger.Debug(String.Format("{0} mailboxes from Zalnotor for client account {1} sfound.", accounts.Count, ClientAccount));

            CAccountMng mng = new CAccountMng();
            foreach(string account in accounts.Keys)
            {
                mng.Add(account, accounts[account], null);
				// The entry just added is read back by index Count-1 only to log its display name.
				MailLogger.Debug(string.Format("Found Account {0}", ((CMailAccount)mng[mng.Count-1]).DisplayName));
            }
            MailLogger.Debug("MailAccountRestoreEngineBase::DoGetMailAccountsFromZalnotor finished.", mng.Count.ToString());
            return mng.SaveToString();
        }

        /// <summary>
        /// Delete domains on zalnotor, first step of  restore
        /// </summary>
        protected override void doClearDomainsBeforeRestoreToZalnotor(DumpDescription dumpDesc)
        {
            if (dumpDesc == null)
            {
                throw new ArgumentNullException("dumpDesc");
            }
            
            // Only the start log call is guarded; errors from reading the dump or from the
            // Zalnotor domain list reach the caller.
            try
            {
                MailLogger.Debug("DoClearDomainsBeforeRestoreToZalnotor start");
            }
            catch(Exception ex)
            {
                MailLogger.HandleException(ex, false, true);
            }
            
            // The dump's account list is read only to learn which domain names it holds.
            DumperReader dr = new DumperReader(dumpDesc);
            CAccountMng mng = dr.GetAccountList();
            DomainInfo[] domains = mng.GetDomainList();

            // Dump domain names, upper-cased so the case-insensitive removal below works. Example:
            // dump domains A and B, Zalnotor list holds a; only B is left and gets deleted.
            ArrayList existsDomains = new ArrayList();
            for(int i=0; i < domains.Length; ++i)
            {
                existsDomains.Add(domains[i].DomainName.ToUpper());
            }

            MailLogger.Debug(string.Format("DoClearDomainsBeforeRestoreToZalnotor found {0} domains.", existsDomains.Count));

            // With no dump domains the Zalnotor domain list is not fetched at all.
            if(existsDomains.Count == 0) return;

            string[] zalnotorDomains = MigratorZalnotorDataManager.GetZalnotorObjectFactory().CreateZalnotorParams().DomainsList;
            for (int i=0 ; i < zalnotorDomains.Length; ++i)
			{
				// ArrayList.Remove takes out the first equal entry and does nothing for names the
				// dump does not hold.
				existsDomains.Remove(zalnotorDomains[i].ToUpper());
			}

            MailLogger.Debug(string.Format("DoClearDomainsBeforeRestoreToZalnotor found {0} domains to delete.", existsDomains.Count));
			
			if (existsDomains.Count>0)
			{
				for (int i=0;i<existsDomains.Count;++i )
				{
					MailLogger.Debug(string.Format("Delete mail domain '{0}' from mail server", existsDomains[i].ToString()));
					try
					{
						// Each deletion failure is ignored on its own, so the remaining domains
						// are still tried; a success is logged as an admin entry.
						doDeleteMailDomain(existsDomains[i].ToString());
						MailLogger.Admin(string.Format("Domain '{0}' was deleted from Zalnotor's mail server", existsDomains[i].ToString()));
					}
					catch(Exception e)
					{
						MailLogger.IgnoreError(e);
					}
				} //for i
			} //if delete exists
        }

        /// <summary>
        /// Walks every provider index and, for each provider returned with connection parameters,
        /// copies login, password and port into Zalnotor parameters under names that depend on the
        /// provider id. Errors are handled per provider, so one failing provider does not stop the
        /// rest. The password stored for the 'hMail4' id is what setMailProviderInfoFromZalnotor
        /// later reads back.
        /// </summary>
        protected override void doConfigureMailRestoreToZalnotor(DumpDescription dumpDesc)
        {
            for(int i=0; i<MailSrvProvider.ProvidersCount; ++i)
            {
                MailSrvProvider provider = MailSrvProvider.GetProvider(i, true);
                if(provider != null)
                {
                    try
                    {
                        // Values are gathered first and written only after the whole parameter
                        // table of this provider has been scanned.
                        Hashtable param2set = new Hashtable();

                        Hashtable connDes = provider.GetConnectionParameters();
                        // A provider without connection parameters is skipped without writing
                        // anything.
                        if (connDes == null)
                        {
                            continue;
                        }
                        
                        foreach(string paramName in connDes.Keys)
                        {
                            // Only three provider ids produce values, and only for SysLogin,
                            // SysPassword and Port; any other id or parameter name, Service
                            // included, adds nothing.
                            switch (paramName)
                            {
                                case "SysLogin":
                                    if(provider.IdString == "SmarterMail")
                                    {
                                        param2set.Add("smartermail_login", connDes[paramName].ToString());
                                    }

                                    if(provider.IdString == "Communigate Pro")
                                    {
                                        param2set.Add("communigate_login", connDes[paramName].ToString());
                                    }
                                    break;
                                case "SysPassword":
                                    if(provider.IdString == "SmarterMail")
                                    {
                                        param2set.Add("smartermail_password", connDes[paramName].ToString());
                                    }

                                    // For this provider the password is the only value stored,
                                    // with no login or port.
                                    if(provider.IdString == "hMail4")
                                    {
                                        param2set.Add("hmail_password", connDes[paramName].ToString());
                                    }

                                    if(provider.IdString == "Communigate Pro")
                                    {
                                        param2set.Add("communigate_password", connDes[paramName].ToString());
                                    }
                                    break;
                                case "Port":
                                    if(provider.IdString == "SmarterMail")
                                    {
                                        param2set.Add("smartermail_port", connDes[paramName].ToString());
                                    }

                                    if(provider.IdString == "Communigate Pro")
                                    {
                                        param2set.Add("communigate_port", connDes[paramName].ToString());
                                    }
                                    break;
                                case "Service":
                                    break;
                            }
                        }

                        if (param2set.Count > 0)
                        {
                            foreach(string paramName in param2set.Keys)
                            {
                                // Values of names ending in _password are masked as *** in the
                                // log.
                                MailLogger.Debug(string.Format("Set Parameter '{0}' to '{1}' in Zalnotor.", paramName,
                                    paramName.EndsWith("_password") ? "***" : param2set[paramName].ToString()));
                                MigratorZalnotorDataManager.GetZalnotorObjectFactory().CreateZalnotorParams().SetParam(paramName, param2set[paramName].ToString());
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // The error is logged and the loop moves on to the next provider index.
                        MailLogger.HandleException(ex, false, true);
                    }
                }
            }
        }

        #region mail restore
        /// <summary>
        /// Restores each dump domain that the parameters allow, each in its own engine transaction,
        /// and returns summed counts. Inside one domain the order is: client, domain, optional IP
        /// setup for new domains, mailboxes and groups inside the domain service, then mail lists
        /// inside the list service. Example: a domain with two mailboxes and one list restores both
        /// mailboxes first and the list afterwards. A thrown error rolls back that domain only and
        /// excludes it; the loop then continues, and content restore runs after the engine is
        /// finished.
        /// </summary>
        protected override RestoreResults doRestoreMailAccounts(DumpDescription dumpDesc)
		{
			// True when the dump names no target client; each domain is then given to the client
			// owning it by domain name, or to the default client name.
			bool inRestoreMode = false;

			// Last client logged and added to RestoringHistory, so a client entry is added only
			// when the client changes between domains.
			string currentZalnotorClient = null;
			if (dumpDesc == null)
            {
                throw new ArgumentNullException("dumpDesc");
            }
			RestoreResults result = new RestoreResults();
			string zalnotorClient = dumpDesc.m_ClientAccountToRestore;
            MailMigratorParameters MigratorParameters = MailMigratorParameters.GetMailMigratorParameters(dumpDesc);
			if(zalnotorClient==null)
			{
				MailLogger.Debug("dumpDesc.m_ClientAccountToRestore is null. Set to default.");
				zalnotorClient = "MailDomains";
				inRestoreMode = true;
			}
                    
			// IP pairs are built lazily on the first newly created domain and reused for all later
			// ones.
			StringDictionary mapIps = null;

			DumperReader dumper = new DumperReader(dumpDesc);
			CAccountMng mng = dumper.GetAccountList();
			
			// Exclusions from before this call are dropped; domains rolled back below are excluded
			// again, which makes restoreMailContent skip them.
			MigratorParameters.ClearExcludeDomains();

			MailMigrationEngine eng = CreateMailMigrationEngine(dumpDesc);

			DomainInfo[] domains = mng.GetDomainList();

            // Init pairs with Finish in the finally block, which runs even if an error escapes the
            // per-domain catch.
            eng.MigrationEngineBase.Init();
			
			try
			{
				for(int inDomain=0;inDomain<domains.Length; ++inDomain)
				{
					if(!MigratorParameters.CanProcessDomain(domains[inDomain].DomainName))
					{
						MailLogger.Debug(string.Format("Domain '{0}' can not be processed.", domains[inDomain].DomainName));
						continue;
					}

					if(inRestoreMode)
					{
						// Null means no client owns the domain, so the default client name is used
						// instead of the previous domain's client.
						string clientName = eng.MigrationEngineBase.GetClientByDomainName(domains[inDomain].DomainName);
						if(clientName!=null)
						{
							MailLogger.Debug(string.Format("GetClientByDomainName returns '{0}' for domain '{1}'. Client wil be mapped!", clientName, domains[inDomain].DomainName));
							zalnotorClient = clientName;
						}
						else
						{
							zalnotorClient = "MailDomains";
						}
					}
					if(currentZalnotorClient==null || currentZalnotorClient!=zalnotorClient)
					{
						MailLogger.Debug(".......................................................");
						MailLogger.Debug(string.Format("Start restore for client {0}", zalnotorClient));
						RestoringHistory.AddClient(zalnotorClient);
						currentZalnotorClient = zalnotorClient;
					}
                    // True only between BeginTransaction and CommitTransaction; the catch rolls
                    // back only while it is set.
                    bool InTransaction = false;
                    eng.MigrationEngineBase.BeginTransaction();
                    
					try
					{
                        InTransaction = true;
                        MailLogger.Debug(string.Format("Set client '{0}'.", zalnotorClient));
                        // If the client does not exist yet, it is created with a randomly generated
                        // password and its own name as the third argument. If creation also fails, an
                        // exception is thrown, which rolls back this domain.
                        if (! eng.SetMailClientAccount(ObjectMigrationStage.Init, zalnotorClient))
                        {
                            MailLogger.Debug(string.Format("Set client failed. Try to create it.", zalnotorClient));
                            string clientPwd = GenerateAccountPassword();
                            if (!eng.SetNewMailClient(ObjectMigrationStage.Init, zalnotorClient, clientPwd, zalnotorClient))
                            {
                                throw new Exception(string.Format("Restore engine set client '{0}' failed!", zalnotorClient));
                            }
                            LogNewClient(zalnotorClient, clientPwd);
                        }

                        // Set by the engine; true means the domain already exists, so it is
                        // counted as migrated and its IP setup is skipped.
                        bool alreadyMigrated = false;
                        MailLogger.Debug(string.Format("Set domain '{0}'.", domains[inDomain].DomainName));
						RestoringHistory.AddDomain(domains[inDomain].DomainName);
						RestoringHistory.BeginDomainStep(Translator.GetString("PROCESS_MAILDOMAIN_IN_ZALNOTOR"));
						
						if (eng.SetMailDomain(ObjectMigrationStage.Init, domains[inDomain].DomainName, out alreadyMigrated))
                        {
							if (!alreadyMigrated)
							{
								LogNewDomain(domains[inDomain].DomainName);
								
								// First new domain only: the pairs come from getIpMappingInfo and
								// are kept in mapIps for the rest of the loop.
								if (mapIps==null)
								{
									mapIps = new StringDictionary();
									IpAddressMapping.PrepareIpAddressesPairs(mapIps, getIpMappingInfo(dumpDesc));
								}
								createDomainInfo(eng, mapIps, domains[inDomain].DomainName);

								result.DomainsCreated(1);
							}
							else
							{
								result.DomainsMigrated(1);
							}
                            MailLogger.Debug(string.Format("Set mail domain service '{0}'.", domains[inDomain].DomainName));
                            // Lists are deferred: the first pass restores only mailboxes and
                            // groups and just records whether any list exists.
                            bool processGroup = false;

                            if (eng.SetMailDomainService(ObjectMigrationStage.Init))
                            {
								for (int i = 0; i < domains[inDomain].Count; ++i)
								{
									CMailAccount curaccount = (CMailAccount)domains[inDomain][i];
									if(curaccount.IsMailList)
									{
                                        processGroup = true;
									}
									else
									{
										result.AddRestoreResults(restoreMailAccount(eng, curaccount));
									}
								}

                                // A failure to close the domain service throws, which rolls back
                                // the whole domain including the accounts just restored.
                                if (!eng.SetMailDomainService(ObjectMigrationStage.Complete))
                                {
									throw new Exception(string.Format("Set mail domainservice end '{0}' faield.", domains[inDomain].DomainName));
                                }
                            }
                            else
                            {
								throw new Exception(string.Format("Set mail domainservice '{0}' faield.", domains[inDomain].DomainName));
                            }

                            if (processGroup)
                            {
								MailLogger.Debug(string.Format("Set mail list service '{0}'.", domains[inDomain].DomainName));
								// A failing list service is only logged; the domain still commits,
								// without its lists.
								if (eng.SetMailListService(ObjectMigrationStage.Init))
								{
									for (int i = 0; i < domains[inDomain].Count; ++i)
									{
										CMailAccount curaccount = (CMailAccount)domains[inDomain][i];
										if(curaccount.IsMailList)
										{
											result.AddRestoreResults(restoreMailList(eng, curaccount));
										}
									}
									eng.SetMailListService(ObjectMigrationStage.Complete);
								}
								else
								{
                                    MailLogger.Error(string.Format("Set maillist service '{0}' faield.", domains[inDomain].DomainName));
                                }
                            }

                            // The result of the closing call is not checked, so it cannot roll
                            // back the domain.
                            eng.SetMailDomain(ObjectMigrationStage.Complete, domains[inDomain].DomainName, out alreadyMigrated);
                        }
                        else
						{
							throw new Exception(string.Format("Set domain '{0}' failed.", domains[inDomain].DomainName));
						}
                        // Its result is not checked either; only thrown errors lead to rollback.
                        eng.SetMailClientAccount(ObjectMigrationStage.Complete, zalnotorClient);

                        // Reached only when no step above threw; single account, alias or list
                        // failures were only logged and do not block the commit.
                        eng.MigrationEngineBase.CommitTransaction();
                        InTransaction = false;
                    }
					catch(Exception ex)
                    {
						MailLogger.Error(ex.Message);
						
                        if (InTransaction)
                        {
                            MailLogger.Admin(Translator.Format("ROLLBACK_DOMAIN", domains[inDomain].DomainName), ex.Message);
                            
                            MailLogger.RegisterError(new MigratorException(Translator.Format("ROLLBACK_DOMAIN", domains[inDomain].DomainName), ex));
                            eng.MigrationEngineBase.RollbackTransaction();
                            // The excluded domain then fails CanProcessDomain, so its content is
                            // not restored afterwards.
                            MigratorParameters.ExludeDomain(domains[inDomain].DomainName);
                        }
                        InTransaction = false;
						RestoringHistory.EndStep();
					}
				}

			}
			finally
			{
				eng.MigrationEngineBase.Finish();
			}
			// Runs after Finish, over all dump domains, filtered again by the parameters inside
			// restoreMailContent.
			restoreMailContent(dumpDesc, domains);
            
			return result;
		}

        /// <summary>
        /// Applies default limits and, when the domain maps to an IP, adds that IP, binds it to the
        /// domain, closes the IP step and adds it to the client pool. Failures are only logged, so
        /// they never roll back the domain.
        /// </summary>
        protected void createDomainInfo(MailMigrationEngine eng, StringDictionary ipMap, string domainname)
        {
            eng.SetDefaultDomainLimits();
            // Starts as the domain name and is passed by reference to MapIpAddress, which supplies
            // the address to use when it returns true; when it returns false only the limits are
            // set.
            string ip = domainname;
            if(IpAddressMapping.MapIpAddress(ipMap, ref ip))
            {
                if (eng.AddIpAddress(ObjectMigrationStage.Init, ip))
                { 
                    eng.SetMailDomainIpAddress();
                    eng.AddIpAddress(ObjectMigrationStage.Complete, ip);
                    if (!eng.AddIPInClientPool(ip))
                    {
                        MailLogger.Error(string.Format("AddIPInClientPool '{0}' failed.", ip));
                        return;
                    }
                }
                else
                {
                    MailLogger.Error(string.Format("AddIpAddress '{0}' failed for domain '{1}'", ip, domainname));
                }
            }
        }

        /// <summary>
        /// Creates one group or mailbox between the engine's Init and Complete calls; responder,
        /// members or redirects and aliases are added only when the account is new. The dump quota
        /// is multiplied by 1024, so 10 becomes 10240. The result counts one group or mailbox only
        /// when new, and failures are logged, never thrown, so the domain transaction goes on.
        /// </summary>
        protected RestoreResults restoreMailAccount(MailMigrationEngine eng, CMailAccount curaccount)
        {
            RestoreResults result = new RestoreResults();
            bool alreadyMigrated = false;

            MailLogger.Debug(string.Format("Set mail '{0}'.", curaccount.DisplayName));
            CheckMailAccountPassword(curaccount);

            // Type and postbox are decided from provider capabilities, so a dump mailbox can
            // become a group and a dump group can become a mailbox.
            bool grp = getIsMailGroup(curaccount);
            bool postbox = getHasPostBox(curaccount);

            if (grp)
            {
                // The Init and Complete calls pass the same name, password, quota and postbox
                // flag.
                if (eng.SetMailGroupAccount(ObjectMigrationStage.Init, curaccount.UserNameWithoutDomain, curaccount.UserPassword, curaccount.MailQuota * 1024, postbox, out alreadyMigrated))
                {
                    if(!alreadyMigrated)
                    {
                        LogNewAccount(curaccount);
                        result.MailGroupsMigrated(1);

                        restoreMailResponder(eng, curaccount);
                        // Forwards of a group become its members here, while plain mailboxes use
                        // restoreMailRedirect.
                        restoreMailGroup(eng, curaccount);
                        restoreMailAliases(eng, curaccount);
                    }
                    if (!eng.SetMailGroupAccount(ObjectMigrationStage.Complete, curaccount.UserNameWithoutDomain, curaccount.UserPassword, curaccount.MailQuota * 1024, postbox, out alreadyMigrated))
                    {
                        MailLogger.Error(string.Format("Set mail group end '{0}' failed.", curaccount.DisplayName));
                    }
                }
                else
                {
                    MailLogger.Error(string.Format("Set mail group '{0}' failed.", curaccount.DisplayName));
                }
            }
            else
            {
                if (eng.SetMailAccount(ObjectMigrationStage.Init, curaccount.UserNameWithoutDomain, curaccount.UserPassword, curaccount.MailQuota * 1024, postbox, out alreadyMigrated))
                {
                    if(!alreadyMigrated)
                    {
                        LogNewAccount(curaccount);
                        result.MailBoxesMigrated(1);
        
                        restoreMailResponder(eng, curaccount);
                        restoreMailRedirect(eng, curaccount);
                        restoreMailAliases(eng, curaccount);
                    }
                    if (!eng.SetMailAccount(ObjectMigrationStage.Complete, curaccount.UserNameWithoutDomain, curaccount.UserPassword, curaccount.MailQuota * 1024, postbox, out alreadyMigrated))
                    {
                        MailLogger.Error(string.Format("Set mail end '{0}' failed.", curaccount.DisplayName));
                    }
                }
                else
                {
                    MailLogger.Error(string.Format("Set mail '{0}' failed.", curaccount.DisplayName));
                }
            }
            return result;
        }

        /// <summary>
        /// Splits the alias list on ';' and adds each checked alias that is not empty and differs
        /// from the mailbox's own name, ignoring case. Example: aliases 'info;Bob' for user bob add
        /// only info. Failures are logged per alias.
        /// </summary>
        protected void restoreMailAliases(MailMigrationEngine eng, CMailAccount curaccount)
        {
            string alias = curaccount.MailAlias;
            if (alias != null)
            {
                string[] listalias = alias.Split(';');
                for (int i = 0; i < listalias.Length; ++i)
                {
                    string curalias = CheckMailAlias(curaccount, listalias[i]);
                    // Skipping the mailbox's own name avoids adding it as an alias of itself.
                    if (curalias != string.Empty && curalias.ToLower() != curaccount.UserNameWithoutDomain.ToLower()) 
                    {
                        MailLogger.Debug(string.Format("Set mail alias={0}", curalias));
                        if (!eng.AddMailAlias(curalias))
                        {
                            MailLogger.Error(string.Format("Set mail alias '{0}' for mailbox {1} failed ",
                                curalias, curaccount.DisplayName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether an account is restored as a group. Groups unsupported: always false.
        /// Groups supported: a dump group stays a group, and a mailbox whose forward splits into
        /// two or more ';' pieces becomes one when MultiForwardToGroup is true. A single forward
        /// stays a mailbox, while a trailing ';' as in 'a;' already yields two pieces.
        /// </summary>
        protected bool getIsMailGroup(CMailAccount curaccount)
        {
            bool grp = curaccount.IsGroup;
            if (grp && !ZalnotorMailProviderCanGroup())
            {
                //WARNING
                MailLogger.Warning(string.Format("Account '{0}' is group, but mail provider does not support groups. Will be converted to mail account.", curaccount.DisplayName));
                return false;
            }
            if (!grp && ZalnotorMailProviderCanGroup())
            {
                string forward = curaccount.Forward;
                if (forward != null)
                {
                    // Only the piece count is checked; empty pieces count too.
                    string[] forwards = forward.Split(';');
                    if (forwards.Length > 1 && ZalnotorMailProviderMultiForwardToGroup())
                    {
                        grp = true;
                    }
                }
            }
            return grp;
        }

        /// <summary>
        /// Reads the dump's IsGroup, not getIsMailGroup's result, so a mailbox converted to a group
        /// still gets true when the provider accepts postboxes with several forwards.
        /// </summary>
        protected bool getHasPostBox(CMailAccount curaccount)
        {
            if (curaccount.IsGroup)
            {
                return false;
            }
            // Only providers lacking that support can lose the postbox, and only with two or more
            // forward pieces.
            if (!ZalnotorMailProviderHasMultiForwardWithPostBox())
            {
                string forward = curaccount.Forward;
                if (forward != null)
                {
                    string[] forwards = forward.Split(';');
                    // if forwards count is greater then 1 and ZalnotorMailProviderHasMultiForwardWithPostBox is false
                    // there is no postbox
                    if (forwards.Length > 1)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds each ';' forward, after CheckMailForward, as a group member. Bare names get '@' and
        /// the account's domain, so 'sales' in domain d becomes 'sales@d'. Invalid addresses are
        /// logged and skipped, and a failing member does not stop the rest.
        /// </summary>
        protected void restoreMailGroup(MailMigrationEngine eng, CMailAccount curaccount)
        {
            string forward = curaccount.Forward;
            if (forward != null)
            {
                string[] forwards = forward.Split(';');
                string curforward;
                foreach (string ff in forwards)
                {
                    curforward = ff;
                    curforward = CheckMailForward(curaccount, curforward);
                    if (curforward != string.Empty)
                    {
                        // Any text already holding '@' is used unchanged.
                        if (curforward.IndexOf('@') < 0)
                            curforward += '@' + curaccount.DomainName;

                        if (!NameRules.IsValidEmail(curforward))
                        {
                            MailLogger.Error(string.Format("Mail group email '{0}' is invalid.", curforward));
                        }
                        else
                        {
                            MailLogger.Debug(string.Format("Set mail group={0}", curforward));
                            if (!eng.AddMailGroup(curforward))
                            {
                                MailLogger.Error(string.Format("Set mail group (redirect) '{0}' for mailbox {1} failed.",
                                    curforward, curaccount.DisplayName));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same splitting and domain completion as restoreMailGroup, but without the email validity
        /// check; each address becomes a redirect carrying the account's ForwardEnabled flag.
        /// </summary>
        protected void restoreMailRedirect(MailMigrationEngine eng, CMailAccount curaccount)
        {
            string forward = curaccount.Forward;
            if (forward != null)
            {
                string[] listforward = forward.Split(';');
                for (int i = 0; i < listforward.Length; ++i)
                {
                    string curforward = CheckMailForward(curaccount, listforward[i]);
                    if (curforward != string.Empty)
                    {
                        if (curforward.IndexOf('@') < 0)
                            curforward += '@' + curaccount.DomainName;

                        MailLogger.Debug(string.Format("Set mail redirect={0}", curforward));
                        // Every piece is sent with the same ForwardEnabled value.
                        if (!eng.SetMailRedirect(curforward, curaccount.ForwardEnabled))
                        {
                            MailLogger.Error(string.Format("Set mail redirect '{0}' for mailbox {1} failed.",
                                curforward, curaccount.DisplayName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one mail list between Init and Complete; members are added only for a new list,
        /// and the result counts it only then.
        /// </summary>
        protected RestoreResults restoreMailList(MailMigrationEngine eng, CMailAccount curaccount)
        {
            RestoreResults result = new RestoreResults();
            bool alreadyMigrated = false;

            string listadmin = curaccount.MailListAdminMail;
            if (listadmin == null || listadmin == string.Empty)
                listadmin = "postmaster";
            if (listadmin.IndexOf('@') < 0)
                listadmin += '@' + curaccount.DomainName;
            MailLogger.Debug(string.Format("Set mail list '{0}'.", curaccount.DisplayName));
            if (eng.SetMailList(ObjectMigrationStage.Init, curaccount.UserNameWithoutDomain, listadmin, curaccount.MailListEnabled, out alreadyMigrated))
            {
                if (! alreadyMigrated)
                {
                    LogNewMailList(curaccount);
                    result.MailListMigrated(1);
                }

                // Members of a list that already existed are not added again.
                if (!alreadyMigrated && curaccount.MailListAddress != null)
                {
                    string[] mailmembers = curaccount.MailListAddress.Split(';');
                    foreach (string mailmember in mailmembers)
                    {
                        // Members are checked with CheckMailAccountName, and the results of
                        // SetMailListMember are not checked.
                        string addr = CheckMailAccountName(mailmember);
                        if (addr != string.Empty)
                        {
                            if (addr.IndexOf('@') < 0)
                                addr += '@' + curaccount.DomainName;

                            eng.SetMailListMember(addr);
                        }
                    }
                }
                eng.SetMailList(ObjectMigrationStage.Complete, curaccount.UserNameWithoutDomain, listadmin, curaccount.MailListEnabled, out alreadyMigrated);
            }
            else
            {
                MailLogger.Error(string.Format("Set maillist '{0}' faield.", curaccount.DisplayName));
            }
            return result;
        }


        /// <summary>
        /// For accounts with a responder: enables it on the mailbox, then adds one responder named
        /// 'responder' with subject, body, reply-to, day limit and enabled flag, and its optional
        /// forward, between Init and Complete.
        /// </summary>
        protected void restoreMailResponder(MailMigrationEngine eng, CMailAccount curaccount)
        {
            if (!curaccount.HasResponder)
                return;

            string name = "responder";
            string subject = curaccount.Responder.Subject;
            string body = curaccount.Responder.TextBody;
            string reply = curaccount.Responder.ReplyTo;
            int dayno = curaccount.Responder.DayLimit;
            bool isEnabled = curaccount.Responder.Enable;

            MailLogger.Debug(string.Format("Set autoresponder '{0}'.", curaccount.DisplayName));
            // A failure here is logged, yet the responder is still added below.
            if (!eng.SetResponder(true))
            {
                MailLogger.Error(string.Format("Set autoresponder for mailbox '{0}' failed.", curaccount.DisplayName));
            }
            if (eng.AddMailResponder(ObjectMigrationStage.Init, name, subject, body, reply, dayno, isEnabled))
            {
                // The forward is added only when RedirectTo is set and only after Init succeeded.
                if (curaccount.Responder.RedirectTo != null)
                {
                    MailLogger.Debug(string.Format("Set autoresponder forward '{0}'.", curaccount.DisplayName));
                    if (!eng.AddResponderForward(curaccount.Responder.RedirectTo))
                    {
                        MailLogger.Error(string.Format("Set autoresponder forward for account '{0}' failed.", curaccount.DisplayName));
                    }
                }

                eng.AddMailResponder(ObjectMigrationStage.Complete, name, subject, body, reply, dayno, isEnabled);
            }
            else
            {
                MailLogger.Error(string.Format("Set autoresponder for account '{0}' failed.", curaccount.DisplayName));
            }
        }


        #region restore content

        /// <summary>
        /// Handler for the message manager's per-account event; it opens a history step for that
        /// account's content.
        /// </summary>
        void stepRestoreMailAccountContent(MailMigratorMng Sender, CMailAccount account)
        {
            RestoringHistory.BeginDomainStep(Translator.Format("PROCESS_MAILACCOUNT_CONTENT", account.DisplayName));
        }

        /// <summary>
        /// For each domain still allowed, copies its accounts into a new CAccountMng and runs a new
        /// MailMigratorMng over them. The provider is the configured default if set, otherwise the
        /// Zalnotor-derived id after its parameters are set. Errors are logged per domain and the
        /// history step is ended in every case.
        /// </summary>
        protected void restoreMailContent(DumpDescription dumpDesc, DomainInfo[] domains)
        {
            for (int inDomain = 0; inDomain < domains.Length; ++inDomain)
            {
                // A stop stops the remaining domains too.
                if (MailMigratorMng.WantBreakProcess())
                    break;
                // Parameters are fetched again for dumpDesc, so domains excluded after a rollback
                // are skipped here.
                if (MailMigratorParameters.GetMailMigratorParameters(dumpDesc).CanProcessDomain(domains[inDomain].DomainName))
                {
                    CAccountMng frommng = new CAccountMng();

                    for (int i = 0; i < domains[inDomain].Count; ++i)
                    {
                        frommng.Add(domains[inDomain][i]);
                    }

                    MailLogger.Debug(string.Format("Restore mail content of domain '{0}'", domains[inDomain].DomainName));
                    RestoringHistory.AddDomain(domains[inDomain].DomainName);
                    
                    try
                    {
                        // A new manager per domain, so the content event handler is attached once
                        // for each domain.
                        MailMigratorMng mailmng = new MailMigratorMng();
                        mailmng.m_OnRestoreMailAccountContent += 
                            new OnRestoreMailAccountContent(this.stepRestoreMailAccountContent);

						if(MailMigratorConfig.DefaultRestoreProvider!=null)
						{
							mailmng.RestoreMessages(dumpDesc, frommng, MailMigratorConfig.DefaultRestoreProvider);
						}	
						else
						{
							// Parameters are set before each domain's restore; the id is read from
							// m_providerName after the first call, except on the path that returns
							// early.
							setMailProviderInfoFromZalnotor(getMailProviderInfoFromZalnotor());
							mailmng.RestoreMessages(dumpDesc, frommng, getMailProviderInfoFromZalnotor());
						}
                    }
                    catch (Exception ex)
                    {
                        MailLogger.Error(ex.Message);
                    }
                    finally
                    {
                        RestoringHistory.EndStep();
                    }
                }
            }
        }
        #endregion



		#region restore messages

        /// <summary>
        /// Restores all messages of the dump in one call, with no per-domain filter, no history
        /// steps and no content event handler; the provider is chosen as in restoreMailContent.
        /// </summary>
        protected override void doRestoreMailMessages(DumpDescription dumpDesc)
		{
			MailLogger.Debug("MailAccountRestoreEngineBase::DoRestoreMailMessages start");

			MailMigratorMng mailmng = new MailMigratorMng();
			// A configured default provider takes precedence, and then no Zalnotor provider
			// parameters are set.
			if(MailMigratorConfig.DefaultRestoreProvider!=null)
			{
				mailmng.RestoreMessages(dumpDesc, MailMigratorConfig.DefaultRestoreProvider);
			}
			else
			{
				setMailProviderInfoFromZalnotor(getMailProviderInfoFromZalnotor());
				mailmng.RestoreMessages(dumpDesc, getMailProviderInfoFromZalnotor());
			}
		}
        #endregion
        #endregion
        #endregion
    }
}
