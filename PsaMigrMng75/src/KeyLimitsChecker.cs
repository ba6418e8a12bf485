/*
 * Estimates how many clients, domains, web users and mail names the server will hold once the
 * accounts in an XML description are migrated, and reports any total above the server's key
 * limits. Check first loads the current totals from the zalnotor params, adds counts from the XML
 * by one of three strategies chosen by constructor and filters, then compares each total with the
 * PSA instance maximum. Because Check resets the counters first, calling it again gives the same
 * totals rather than doubling them.
 */
using System;
using System.Collections;
using System.Xml;

using ForeignMigratorCore.ZalnotorData;
using ForeignMigratorCore.Logger;
using ForeignMigratorCore;

namespace PsaMigrMng75
{
	internal class KeyLimitsChecker
	{
		private	int				m_clientsCount;
		private	int				m_domainsCount;
		private	int				m_webUsersCount;
		private	int				m_mailNamesCount;
		private ArrayList		m_accounts;
		private ArrayList		m_domains;
		private XmlDocument		m_quickInfo;
		private	IZalnotorParams	m_zalnotorParams;
		private	bool			m_useQuickInfoOnly = false;

		/// <summary>
		/// Both public constructors chain here so the params object holding current server totals
		/// exists before Check runs.
		/// </summary>
		private KeyLimitsChecker()
		{
			m_zalnotorParams		= MigratorZalnotorDataManager.GetZalnotorObjectFactory().CreateZalnotorParams();
		}

		/// <summary>
		/// Quick-info mode: only account and domain nodes marked selected='true' are counted, and
		/// malformed XML makes LoadXml throw here rather than in Check.
		/// </summary>
		public KeyLimitsChecker(string accountInfo)
			: this()
		{
			if (accountInfo == null)
				throw new ArgumentNullException("accountInfo");

			if (accountInfo == String.Empty)
				throw new ArgumentException("accountInfo");

			m_quickInfo = new XmlDocument();
			m_quickInfo.LoadXml(accountInfo);

			m_useQuickInfoOnly	= true;
		}

		/// <summary>
		/// A null list means no filtering at that level; both null counts every account and domain
		/// in the XML.
		/// </summary>
		public KeyLimitsChecker(string accountInfo, ArrayList accounts, ArrayList domains)
			: this()
		{
			if (accountInfo == null)
				throw new ArgumentNullException("accountInfo");

			if (accountInfo == String.Empty)
				throw new ArgumentException("accountInfo");

			m_accounts			= accounts;
			m_domains			= domains;

			m_quickInfo = new XmlDocument();
			m_quickInfo.LoadXml(accountInfo);
		}

		public string Check()
		{
			// Overwrites all four counters, so the XML counts below are added on top of what the
			// server already holds.
			fillCountersFromZalnotor();

			if (!m_useQuickInfoOnly)
			{
				if (m_accounts == null && m_domains == null)
					checkAllObjects();
				else
					checkSelectedOjects();
			}
			else
				checkQuickInfoOjects();

			string result;

			ArrayList messages = new ArrayList();

			result	= checkClients(m_clientsCount);

			if (result != null)
				messages.Add(result);

			result	= checkDomains(m_domainsCount);

			if (result != null)
				messages.Add(result);

			result	= checkWebUsers(m_webUsersCount);
			
			if (result != null)
				messages.Add(result);

			result	= checkMailNames(m_mailNamesCount);
			
			if (result != null)
				messages.Add(result);

			// With no limit exceeded the joined result is an empty string, never null.
			return String.Join("\r\n", (string[])messages.ToArray(typeof(string)));
		}

		private void checkQuickInfoOjects()
		{
			// The account path matches at any depth, but domains are taken only as direct children
			// of a selected account.
			XmlNodeList accounts	= m_quickInfo.SelectNodes("//account[@selected = 'true']");

			foreach (XmlNode account in accounts)
			{
				m_clientsCount++;

				XmlNodeList domains	= account.SelectNodes("domain[@selected = 'true']");

				foreach (XmlNode domain in domains)
				{
					m_domainsCount++;

					m_mailNamesCount	+= attributeValue(domain, "mail_names_count");
					m_webUsersCount		+= attributeValue(domain, "web_users_count");
				}
			}
		}

		private void fillCountersFromZalnotor()
		{
			m_clientsCount		= m_zalnotorParams.ClientsCount;
			// Subdomains count against the same domain limit as domains.
			m_domainsCount		= m_zalnotorParams.DomainsCount + m_zalnotorParams.SubdomainsCount;
			m_webUsersCount		= m_zalnotorParams.WebUsersCount;
			m_mailNamesCount	= m_zalnotorParams.MailnamesCount;
		}

		/// <summary>
		/// Returns 0 when the attribute is missing or not an integer; a parse failure is logged and
		/// swallowed so one bad value does not stop the check.
		/// </summary>
		private int attributeValue(XmlNode domain, string attributeName)
		{
			if (domain == null)
				throw new ArgumentNullException("domain");

			if (attributeName == null)
				throw new ArgumentNullException("attributeName");

			if (attributeName == String.Empty)
				throw new ArgumentException("attributeName");

			XmlAttribute attribute	= domain.Attributes[attributeName];
			int returnValue			= 0;

			if (attribute != null)
			{
				try
				{
					returnValue		= int.Parse(attribute.Value);
				}
				catch (Exception e)
				{
					Logger.IgnoreError(e);
				}
			}

			return returnValue;
		}

		private void checkAllObjects()
		{
			XmlNodeList accounts	= m_quickInfo.SelectNodes("//account");
			// Matches every domain element anywhere in the document, not only those under an
			// account.
			XmlNodeList domains		= m_quickInfo.SelectNodes("//domain");

			m_clientsCount	+= accounts.Count;
			m_domainsCount	+= domains.Count;

			foreach (XmlNode domain in domains)
			{
				m_mailNamesCount	+= attributeValue(domain, "mail_names_count");
				m_webUsersCount		+= attributeValue(domain, "web_users_count");
			}
		}

		private void checkSelectedOjects()
		{
			XmlNodeList accounts	= m_quickInfo.SelectNodes("//account");

			foreach (XmlNode account in accounts)
			{
				// When an account list is given, every account node must carry a name attribute.
				if (m_accounts == null || m_accounts.Contains(account.Attributes["name"].Value))
				{
					// Clients are added only when an account list was given; with a domain filter
					// alone the client total stays at the server's current count.
					if (m_accounts != null)
						m_clientsCount++;

					XmlNodeList domains	= account.SelectNodes("domain");

					foreach (XmlNode domain in domains)
					{
						// With a domain list, each domain under a matched account must carry a
						// name attribute.
						if (m_domains == null || m_domains.Contains(domain.Attributes["name"].Value))
						{
							m_domainsCount++;
							m_mailNamesCount	+= attributeValue(domain, "mail_names_count");
							m_webUsersCount		+= attributeValue(domain, "web_users_count");
						}
					}
				}
			}
		}

		private string checkClients(int clientsCount)
		{
			int maxClientsCount	= MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().MaxClientsCount;
		
			// A maximum of zero or less is treated as unlimited. With a maximum of 10 and 13
			// clients, the message gets 10, 13 and the excess 3.
			if ((maxClientsCount > 0) && (clientsCount > maxClientsCount))
				return PMMLocalization.GetString("ERR_KEY_LIMIT_EXCEED_CLIENTS", maxClientsCount, clientsCount, clientsCount - maxClientsCount);
			else
				return null;
		}

		private string checkDomains(int domainsCount)
		{
			int maxDomainsCount	= MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().MaxDomainsCount;
		
			if ((maxDomainsCount > 0) && (domainsCount > maxDomainsCount))
				return PMMLocalization.GetString("ERR_KEY_LIMIT_EXCEED_DOMAINS", maxDomainsCount, domainsCount, domainsCount - maxDomainsCount);
			else
				return null;
		}

		private string checkWebUsers(int webUsersCount)
		{
			int maxWebUsersCount		= MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().MaxWebUsersCount;
		
			if ((maxWebUsersCount > 0) && (webUsersCount > maxWebUsersCount))
				return PMMLocalization.GetString("ERR_KEY_LIMIT_EXCEED_WEB_USERS", maxWebUsersCount, webUsersCount, webUsersCount - maxWebUsersCount);
			else
				return null;
		}

		private string checkMailNames(int mailNamesCount)
		{
			int maxMailNamesCount	= MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().MaxMailNamesCount;
		
			// Same rule as the other limits: with a maximum of 100 and 120 mail names, the message
			// reports an excess of 20.
			if ((maxMailNamesCount > 0) && (mailNamesCount > maxMailNamesCount))
				return PMMLocalization.GetString("ERR_KEY_LIMIT_EXCEED_MAIL_NAMES", maxMailNamesCount, mailNamesCount, mailNamesCount - maxMailNamesCount);
			else
				return null;
		}
	}
}
