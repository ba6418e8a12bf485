/*
 * Produces an XML map of the addresses used by selected IIS sites, with one ip element per
 * distinct address under a shared node. GetSelectedDomains narrows the sites by an accounts
 * document, GetIPAddressesInfo drops sites with invalid names, GetIpFromWebServer picks one
 * address per site from its ServerBindings, and AddIpAddress adds it only if not already present.
 * Each ip element gets its address as source and an empty destination.
 */
using System;
using System.Collections;
using ForeignMigratorCore;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;
using ForeignMigratorCore.Logger;

namespace IISMigrTool.DumpBuilder
{
	/// <summary>
	/// This class returns content of ip.xml.
	/// </summary>
	public class IpInfoComposer
	{
		private IISManager m_iisManager;

		private const string SERVER_BINDINGS = "ServerBindings";

		public IpInfoComposer(IISManager iisManager)
		{
			m_iisManager = iisManager;
		}
		/// <summary>
		/// This method returns content of ip.xml.
		/// </summary>
		public string GetIPAddressesInfo(string selectedAccounts)
		{
			XmlDomAssistant xmlAssistant = new XmlDomAssistant("map");
			System.Xml.XmlNode parentNode = xmlAssistant.CreateNode("shared", xmlAssistant.GetRoot());
			ArrayList selectedDomains = GetSelectedDomains(selectedAccounts);
			foreach (IISWebServer selectedDomain in selectedDomains)
			{
				string name = selectedDomain.GetDomainName();
				if (!Utilities.IsCorrectDomainName(name)) {
					Logger.Warning(string.Format("IpInfoComposer::GetIPAddressesInfo. Skip domain with invalid name [{0}]", name));
					continue;
				}

				// Yields exactly one entry per site, either a bound address or the domain name
				// itself.
				ArrayList ipList = this.GetIpFromWebServer(selectedDomain);
				foreach (string ip in ipList) {
					this.AddIpAddress(xmlAssistant, parentNode, ip);
				}
			}
			return xmlAssistant.GetOuterXml();
		}

		/// <summary>
		/// Select all IIS web sites and remove those sites which name doesn't present in user's domain list
		/// </summary>
		/// <param name="selectedAccounts">string in XML format</param>
		private ArrayList GetSelectedDomains(string selectedAccounts)
		{
			ArrayList selectedDomains = new ArrayList();
			IISMigrTool.MigrationCore.ManagerCore.WebCore.IISWebService webService = this.m_iisManager.GetWebService();
			IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServers webServers = webService.GetWebServers();

			// Null accounts means every site is selected; otherwise a site is kept only when the
			// document has a domain element whose name attribute equals the site's domain name.
			XmlDomAssistant selectedAccountsAssistant = selectedAccounts != null ? new XmlDomAssistant(selectedAccounts, false) : null;

			foreach (IISWebServer webServer in webServers) {
				if (selectedAccounts == null) {
					selectedDomains.Add(webServer);
				}
				else {
					string domainName = webServer.GetDomainName();
					string domainNodePath = string.Format("agentinfo/accountslist/account/domain[@name='{0}']", domainName);
					System.Xml.XmlNode domainNode = selectedAccountsAssistant.SelectNode(domainNodePath);
					if (domainNode != null) {
						selectedDomains.Add(webServer);
					}
				}
			}
			return selectedDomains;
		}

		internal ArrayList GetIpFromWebServer(IISWebServer iisWebServer)
		{
			ArrayList listIPAddresses = new ArrayList();
			int boundCount = iisWebServer.GetPropertyValueCollectionCount(SERVER_BINDINGS);
			string domainName = iisWebServer.GetDomainName();

			for (int i = 0; i < boundCount; i++) {
				string ipserverdomain = iisWebServer.GetPropertyValue(SERVER_BINDINGS, i).ToString();
				
				string [] aipIPAddresses = ipserverdomain.Split(":".ToCharArray());
                if (aipIPAddresses[0] != string.Empty) {
                    // if domain not present or domain part equals to domain name of IIS site
	                if (aipIPAddresses[2] == string.Empty || aipIPAddresses[2] == domainName) {
                        listIPAddresses.Add(aipIPAddresses[0]);
                        // Stops at the first usable binding, so later bindings of the same site
                        // are ignored.
                        return listIPAddresses;
		}
                }
			}

			// Reached when no binding carries an address for this site; the domain name is then
			// used as the source value.
			listIPAddresses.Add(iisWebServer.GetDomainName());
			return listIPAddresses;
		}
		
		private void AddIpAddress(XmlDomAssistant xmlAssistant, System.Xml.XmlNode parentNode, string ipAddress)
		{
			string xPathExpression = null;
			string xPathExpression1 = "ip/source[text()='{0}']";
			xPathExpression = string.Format(xPathExpression1, ipAddress);
			// Searches only under the shared node for an ip whose source text equals the address,
			// so an address repeated across sites yields one element.
			System.Xml.XmlNode node = xmlAssistant.SelectNode2(parentNode, xPathExpression);
			if (node == null) {
				node = xmlAssistant.CreateNode("ip", parentNode);
				xmlAssistant.CreateNodeWithInnerText("source", node, ipAddress);
				xmlAssistant.CreateNode("destination", node);
			}
		}
	}
}
