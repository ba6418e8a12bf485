/*
 * Builds the accounts list offered for migration: a single account named IISDomains, marked fake
 * and unselected, holding one unselected domain element per IIS site. The constructor snapshots
 * every site's domain name once; GetQuickInfo then walks the sites again and, when subdomains are
 * enabled in the agent config, skips any site whose name ends in a dot plus another site's name,
 * then skips invalid names.
 */
using System;
using System.Collections;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using IISMigrTool.MigrationCore.ManagerCore;

namespace IISMigrTool.DumpBuilder
{
	/// <summary>
	/// Builds the list of accounts and domains that can be migrated.
	/// </summary>
	public class QuickInfoComposer
	{
		private IISManager m_iisManager;
        const string IISDOMAINS = "IISDomains";
	    /// <summary>
	    /// Filled once in the constructor, so sites added later are not considered when detecting
	    /// subdomains.
	    /// </summary>
	    private ArrayList m_iisDomainNames = new ArrayList();

		public QuickInfoComposer(IISManager iisManager)
		{
			m_iisManager = iisManager;
		    fillIISDomainNames();
        }
		/// <summary>
		/// Generates quick info about accounts to migrate
		/// </summary>
		public string GetQuickInfo()
		{
            bool subdomainsEnable = IISAgentConfig.SubdomainsEnable;

			XmlDomAssistant xmlAssistant = new XmlDomAssistant("accountslist");
			System.Xml.XmlNode accountslist = xmlAssistant.GetRoot();
	        System.Xml.XmlNode iisDomainsNode = xmlAssistant.CreateNodeWithAttribute("account", accountslist, "name", IISDOMAINS);
		    xmlAssistant.AddAttribute(iisDomainsNode, "fake", "true");
            xmlAssistant.AddAttribute(iisDomainsNode, "selected", "false");
            xmlAssistant.AddAttribute(iisDomainsNode, "contact", IISDOMAINS);

			IISMigrTool.MigrationCore.ManagerCore.WebCore.IISWebService webService = m_iisManager.GetWebService();
			IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServers webServers = webService.GetWebServers();

			foreach (IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServer webServer in webServers)
			{
				string domainName = webServer.GetDomainName();

                // Subdomains are left out of the list, and this check runs before the name
                // validity check.
                if (subdomainsEnable && isSubdomain(domainName)) {
                    Logger.Warning(string.Format("QuickInfoComposer::GetQuickInfo. Skip subdomain [{0}]", domainName));
                    continue;
                }

                if (!Utilities.IsCorrectDomainName(domainName)) {
					Logger.Warning(string.Format("QuickInfoComposer::GetQuickInfo. Skip domain with invalid name [{0}]", domainName));
					continue;
				}


				// Domains are nested under the IISDomains account rather than directly under
				// accountslist.
				System.Xml.XmlNode domainNode = xmlAssistant.CreateNodeWithAttribute("domain", iisDomainsNode, "name", domainName);
				xmlAssistant.AddAttribute(domainNode, "selected", "false");
			}
			
			return xmlAssistant.GetOuterXml();
		}

        private bool isSubdomain(string domainName) {
            foreach (string iisName in m_iisDomainNames) {
                // Example: "blog.example.com" against "example.com" gives index 5, the preceding
                // character is a dot and 5 + 11 equals the length 16, so it counts as a subdomain;
                // a site's own name gives index 0 and never matches itself.
                int exceed = domainName.IndexOf(iisName);
                if (exceed > 0 && domainName[exceed - 1] == '.' && (exceed + iisName.Length) == domainName.Length)  // Check to be sure that name is store in trail of domainNames
                    return true;
            }
            return false;
        }
        private void fillIISDomainNames() {
            IISMigrTool.MigrationCore.ManagerCore.WebCore.IISWebService webService = m_iisManager.GetWebService();
            IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServers webServers = webService.GetWebServers();

            foreach (IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServer webServer in webServers) {
                m_iisDomainNames.Add(webServer.GetDomainName());
            }
        }
    }
}
