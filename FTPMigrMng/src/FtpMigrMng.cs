namespace FTPMigrMng
{
	using System;
	using System.Collections;
	using System.Xml;
	using System.IO;
	using ForeignMigratorCore;

	/// <summary>
	/// Collects domain lists from the registered providers and drives the backup of chosen domains
	/// into a dump.
	/// </summary>
	public class FtpMigrMng
	{
	    private FtpDomains m_domains=new FtpDomains();

		static FtpMigrMng()
		{
		}

		public FtpMigrMng()
		{
		}

		/// <summary>
		/// Re-Initilaize the list of providers.
		/// </summary>
		public static void ReloadProviders()
		{
			FtpProvider.LoadProviders(null, true);
		}


		/// <summary>
		/// Gets a value indicating whether there is provider registered and available that has Domains information.
		/// </summary>
		public static bool HasInformationForBackup
		{
			get{
				for(int i=0; i<FtpProvider.ProviderCount; i++)
				{
					// GetProvider may return null, and those slots are skipped.
					FtpProvider fp = FtpProvider.GetProvider(i, true);
					if(null != fp && fp.CanBackupDomains)
						return true;
				}
				return false;
			}
		}

		#region Helper methods
		/// <summary>
		/// Add client tag to the domains information. Called for processing client.xml files.
		/// </summary>
		/// <param name="DomainInfo">Original domains information xml</param>
		/// <param name="ClientAccount">client account information</param>
		/// <returns>Adds "client" attributes and tag information</returns>
		public static string AddClientToDomainsInfo(string DomainInfo, string ClientAccount)
		{
			// Null arguments are treated as empty strings.
			if( ClientAccount == null)
				ClientAccount = String.Empty;

			if(DomainInfo == null)
				DomainInfo = String.Empty;

			// get inner part of the XML
			if(DomainInfo != String.Empty)
			{ //remove root element
				StringReader stringReader = new StringReader(DomainInfo);
				DomainInfo = String.Empty;
				XmlTextReader xmlReader = new XmlTextReader(stringReader);
				// A null resolver stops external DTDs and entities from being fetched.
				xmlReader.XmlResolver = null;
				// The inner XML of every Accounts element is joined, and the declaration is
				// dropped. Example: <Accounts><domain name="a" count="2"/></Accounts> with client
				// "c" becomes <Accounts client="c"><domain name="a" count="2"/></Accounts>.
				while(xmlReader.Read())
				{
                    if(xmlReader.NodeType == XmlNodeType.Element )                        
                        if (xmlReader.Name == FtpDomains.Node_Accounts)
                        DomainInfo += xmlReader.ReadInnerXml();
				}
			}
			return String.Format("<{0} client=\"{1}\">{2}</{0}>", FtpDomains.Node_Accounts, ClientAccount, DomainInfo);
		}

		/// <summary>
		/// Read domain names data from XML
		/// </summary>
		public static void SetFtpDomainMap(string FtpMap, DumpDescription desc)
		{
			if(desc==null)
				throw new ArgumentNullException("desc");

			Hashtable table=new Hashtable();

			if(FtpMap!=null && FtpMap.Length>0)
			{
				StringReader rd=new StringReader(FtpMap);
				XmlTextReader xmlReader = new XmlTextReader(rd);
				xmlReader.XmlResolver = null;
				while(xmlReader.Read())
				{
					if(xmlReader.NodeType==XmlNodeType.Element && xmlReader.Name=="Domain")
						table.Add(xmlReader.GetAttribute("srcName"), xmlReader.GetAttribute("destName"));
				}
			}
			FtpMigratorParameters.GetFtpMigratorParameters(desc).SetFtpMap(table);
		}

		#endregion
		
		#region Public methods

		/// <summary>
		/// Get list of all domains
		/// </summary>
		/// <returns>array of domains</returns>
		public string[] GetDomainsList()
		{
			return m_domains.GetDomains();
		}

		/// <summary>
		/// Get XML of the all domains
		/// </summary>
		/// <returns>Domains in XML</returns>
		public string GetDomainsListAsXml()
		{
			return m_domains.DomainsToXml();
		}
		
		/// <summary>
		/// Creates internal domains list
		/// </summary>
		public void BackupDomainsList()
		{
			BackupDomainsList(null);
		}

		/// <summary>
		/// Creates internal domains list
		/// </summary>
		/// <param name="ProviderIdString">Provider to be used for backup</param>
		public void BackupDomainsList(string ProviderIdString)
		{
			try
			{
				if(ProviderIdString!=null)
				{
					FtpProvider fp = FtpProvider.GetProvider(ProviderIdString, true);
					if(fp==null)
					{
						// Handled by the catch below, so the caller sees only a log entry.
						throw new MigratorException(string.Format("Unknown provider '{0}'", ProviderIdString));
					}

					if(fp.Available)
					{
						if(fp.CanGetDomainList)
						{
							fp.GetDomainsList(m_domains);
						}
						else
						{
							FtpLogger.Warning(string.Format("Provider '{0}' can not load doamins list. ", ProviderIdString));
						}
					}
					else
					{
						FtpLogger.Warning(string.Format("Provider '{0}' is not available. Cannot get domain list.", ProviderIdString));
					}
				}
				else
				{
					// Without a named provider, every provider that can list domains adds to the
					// same list.
					for(int i=0; i<FtpProvider.ProviderCount; i++)
					{
						FtpProvider fp = FtpProvider.GetProvider(i, true);
						if(fp!=null && fp.CanGetDomainList)
						{
							fp.GetDomainsList(m_domains);
						}
					}
				}
			}
			catch(Exception e)
			{
                FtpLogger.HandleException(e, false, true);
			}
		}

		/// <summary>
		/// Starts domains backup 
		/// </summary>
		/// <param name="dumpDesc">Destination dump</param>
		/// <param name="Domains">FTP domains</param>
		public void BackupFtpDomains(DumpDescription dumpDesc, string[] Domains)
		{
			// DefaultBackupProvider may be null, and then providers are found per domain.
			doBackupFtpDomains(dumpDesc, Domains, FtpMigratorConfig.DefaultBackupProvider);
		}


		/// <summary>
		/// Starts domains backup with specified ftp provider
		/// </summary>
		/// <param name="dumpDesc">Destination dump</param>
		/// <param name="Domains">FTP domains</param>
		/// <param name="ProviderIdString">FTP provider type</param>
		public void BackupFtpDomains(DumpDescription dumpDesc, string[] Domains, string ProviderIdString)
		{
			doBackupFtpDomains(dumpDesc, Domains, ProviderIdString);
		}

		#endregion

		#region Dumping
		protected void doBackupFtpDomains(DumpDescription dumpDesc, string[] Domains, string ProviderIdString)
		{
			if(Domains==null)
				throw new ArgumentNullException("Domains");

			FtpDumper dumper=new FtpDumper(dumpDesc);
			// EndDump is in finally so the dump is closed even on failure. Per-domain errors are
			// caught in the other overload, so one domain does not stop the rest.
			dumper.BeginDump(false);
			try
			{
				foreach(string s in Domains)
				{
					doBackupFtpDomains(dumper, s, ProviderIdString);
				}

			}
			catch(Exception e)
			{
				FtpLogger.HandleException(e, false, true);
				FtpLogger.RegisterError(e);
			}
			finally
			{
				dumper.EndDump();
			}
		}


		protected void doBackupFtpDomains(FtpDumper dumper, string domainName, string ProviderIdString)
		{
			if(!dumper.CanProcessDomain(domainName))
			{
				FtpLogger.Debug(string.Format("Cannot process domain '{0}'.", domainName));
				return;
			}

			try
			{
				FtpProvider user=null;
				// An empty id is treated like null. An unknown id logs a warning and falls back to
				// searching the providers.
				if(ProviderIdString!=null && ProviderIdString!=string.Empty)
				{
					user=FtpProvider.GetProvider(ProviderIdString, true);
					if(user==null)
						FtpLogger.Warning("Unknown provider", ProviderIdString);
				}


				if(user==null)
				{
					// try provider that has this domain
					bool found=false;

					FtpLogger.Debug("FtpProvider is null. Try registed providers.");

					// First pass uses providers that can confirm they own the domain. The first
					// one that does wins.
					for(int i=0; i<FtpProvider.ProviderCount && !found; i++)
					{
						user=FtpProvider.GetProvider(i, true);
						if(user!=null && user.CanCheckDomain && user.HasDomain(domainName))
						{
							user.BackupDomain(new FtpDomain(domainName), dumper);
							found=true;
						}
					}

					if(!found)
					{
						// try providers that cannot check domains
						for(int i=0; i<FtpProvider.ProviderCount && !found; i++)
						{
							user=FtpProvider.GetProvider(i, true);
							if(user!=null && !user.CanCheckDomain)
							{
								try
								{
									user.BackupDomain(new FtpDomain(domainName), dumper);
									found=true;
								}
								catch(Exception exc)
								{
									FtpLogger.Debug(String.Format("Try backup on {0} provider failed", user.DisplayName), exc.Message);
								}
							}
						}
					}

					if(!found)
					{
						// Caught below, logged and registered as an error. The remaining domains
						// continue.
						throw new MigratorException(string.Format("Cannot backup domain {0}. Provider not found!", domainName));
					}
				}
				else
				{
					user.BackupDomain(new FtpDomain(domainName), dumper);
				}
			}
			catch(Exception e)
			{
				FtpLogger.HandleException(e, false, true);
				FtpLogger.RegisterError(e);
			}
		}
		#endregion
    }
}
