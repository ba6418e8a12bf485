/*
 * Answers panel-wide queries. These cover the product version from the registry, row counts, the
 * lists of domains, subdomains and aliases, a client's mailboxes with passwords, whether a domain
 * exists, the admin and client countries, and raw misc params. Every query goes through db, which
 * uses the connection given at construction or creates one on first use. Text arguments are
 * rejected when null or empty, then escaped with MySqlText before being formatted into
 * single-quoted SQL literals. Lists and dictionaries are built fresh on each read.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using ForeignMigratorCore.Logger;
using ForeignMigratorCore.ZalnotorData;

namespace DraraNix
{
    [SuppressMessage("Microsoft.Design", "CA1709:IdentifiersShouldBeCasedCorrectly")]
    public class ZalnotorParams : IZalnotorParams
    {
        /// <summary>
        /// The admin country is a misc param, while a client's country is a column of its own row.
        /// </summary>
        private const string c_sqlSelectAdminCountry = "SELECT `misc`.val FROM `misc` WHERE `misc`.param = 'admin_country'";
        private const string c_sqlSelectClientCountry = "SELECT `clients`.country FROM `clients` WHERE `clients`.login = '{0}'";

        private const string c_sqlSelectDomains = "SELECT `name` FROM `domains`";
        private const string c_sqlSelectSubdomains = "SELECT `domains`.`name`, `subdomains`.`name` FROM `subdomains` INNER JOIN `domains` ON `domains`.`id` = `subdomains`.`dom_id`";
        /// <summary>
        /// The aliases are for readability only; rows are read by position, alias name first.
        /// </summary>
        private const string c_sqlSelectDomainAliases = "SELECT `domain_aliases`.`name` AS AliasName, `domains`.`name` AS DomainName FROM `domain_aliases` INNER JOIN  `domains` ON `domains`.`id` = `domain_aliases`.`dom_id`";

        private const string m_sqlSelectClientsCount = "SELECT COUNT(*) FROM `clients`";
        private const string m_sqlSelectDomainsCount = "SELECT COUNT(*) FROM `domains`";
        private const string m_sqlSelectSubdomainsCount = "SELECT COUNT(*) FROM `subdomains`";
        private const string m_sqlSelectWebUseresCount = "SELECT COUNT(*) FROM `web_users`";
        private const string m_sqlSelectMailNamesCount = "SELECT COUNT(*) FROM `mail`";
        private const string m_sqlSelectClientMailboxes = "SELECT m.mail_name, m.postbox, d.name, a.password, a.type  FROM `clients` c, `domains` d, `accounts` a, `mail` m WHERE `login`='{0}' and d.cl_id=c.id  and m.dom_id=d.id  and a.id=m.account_id";
        private const string m_sqlGetDomainID = "SELECT d.id FROM `domains` d WHERE d.name='{0}'";


        private psaobsolete.PSAMySQLDatabase m_db;
        internal ZalnotorParams()
        {
        }

        internal ZalnotorParams(psaobsolete.PSAMySQLDatabase db)
        {
            m_db = db;
        }

        /// <summary>
        /// Lazy fallback for the parameterless constructor. Unlike the factory's db property, it
        /// does not call psa.getInstance() first.
        /// </summary>
        private psaobsolete.PSAMySQLDatabase db
        {
            get
            {
                if (m_db == null)
                {
                    m_db = new psaobsolete.PSAMySQLDatabase();
                }
                return m_db;
            }
        }

        public Version ZalnotorVersion
        {
            get
            {
				// A missing registry key returns null instead of throwing. If the key exists but
				// PRODUCT_VERSION is absent or malformed, the Version constructor throws, and the
				// exception is logged and rethrown.
				using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZALNOTOR\PSA Config\Config"))
				{
					if (key == null)
					{
						return null;
					}
					
					try
					{
						return new Version((string)key.GetValue("PRODUCT_VERSION"));
					}
					catch (Exception ex)
					{
						Logger.Error("ZalnotorVersion", ex);
						throw;
					}
				}
			}
		}
        
        /// <summary>
        /// Each count runs its query again on every read.
        /// </summary>
        public int ClientsCount
        {
            get
            {
                return sqlExecIntScalar(m_sqlSelectClientsCount);
            }
        }

        public int DomainsCount
        {
            get
            {
                return sqlExecIntScalar(m_sqlSelectDomainsCount);
            }
        }

        public int SubdomainsCount
        {
            get
            {
                return sqlExecIntScalar(m_sqlSelectSubdomainsCount);
            }
        }

        public int MailnamesCount
        {
            get
            {
                return sqlExecIntScalar(m_sqlSelectMailNamesCount);
            }
        }

        public int WebUsersCount
        {
            get
            {
                return sqlExecIntScalar(m_sqlSelectWebUseresCount);
            }
        }

        public string[] ClientsList
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public string[] DomainsList
        {
            get
            {
                ArrayList result = new ArrayList();
                using (psaobsolete.PSAMySQLRecordSet rs = db.query(c_sqlSelectDomains))
                {
                    while (rs.next())
                    {
                        result.Add(rs[0]);
                    }
                }

                return (string[])result.ToArray(typeof (string));
            }
        }

        public string[] SubdomainsList
        {
            get
            {
                ArrayList result = new ArrayList();
                using (psaobsolete.PSAMySQLRecordSet rs = db.query(c_sqlSelectSubdomains))
                {
                    while (rs.next())
                    {
                        result.Add(rs[1] + "." + rs[0]);
                    }
                }

                return (string[])result.ToArray(typeof (string));
            }
        }

        public StringDictionary DomainAliases
        {
            get
            {
                StringDictionary result = new StringDictionary();
                using (psaobsolete.PSAMySQLRecordSet rs = db.query(c_sqlSelectDomainAliases))
                {
                    while (rs.next())
                    {
                        // Maps alias name to domain name. Keys ignore case, so two aliases that
                        // differ only in case make Add throw.
                        result.Add(rs[0], rs[1]);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Reads column 0 of the first row and converts it with Convert.ToInt32. Every caller
        /// passes a COUNT(*) query, which returns exactly one row.
        /// </summary>
        private int sqlExecIntScalar(string sqlSelect)
        {
            if (sqlSelect == null)
            {
                throw new ArgumentNullException("sqlSelect");
            }

            if (sqlSelect == string.Empty)
            {
                throw new ArgumentException("sqlSelect");
            }

            using (psaobsolete.PSAMySQLRecordSet rs = db.query(sqlSelect))
            {
                rs.next();
                return Convert.ToInt32(rs[0]);
            }
        }

        /// <summary>
        /// get mail names with plain passwords; encoded passwords are returned empty
        /// </summary>
        public StringDictionary GetMailBoxesWithPasswords(string clientAccount)
        {
            if (clientAccount == null)
            {
                throw new ArgumentNullException("clientAccount");
            }
            if (clientAccount == string.Empty)
            {
                throw new ArgumentException("clientAccount");
            }
            StringDictionary result = new StringDictionary();
            using (psaobsolete.PSAMySQLRecordSet rs = db.query(string.Format(m_sqlSelectClientMailboxes, MySqlText.Escape(clientAccount))))
            {
                while (rs.next())
                {
                    string mailName = rs[0];
                    bool postbox = rs[1] == "true";
                    string domainName = rs[2];
                    string pass = rs[3];
                    // Any account type other than 'plain' counts as encoded, and its password
                    // becomes an empty string. For example, type plain with password x keeps x,
                    // while any other type gives an empty value.
                    bool isEncoded = rs[4] != "plain";

                    if (isEncoded)
                    {
                        pass = string.Empty;
                    }

                    result.Add(mailName + '@' + domainName, pass);
                }
            }
            return result;
        }

        public bool DomainExists( string Domain )
        {
            if ( Domain == null )
            {
                throw new ArgumentNullException("Domain");
            }

            if ( Domain == string.Empty )
            {
                throw new ArgumentException("Domain");
            }

            // Only whether a row exists matters; the id itself is not read.
            using (psaobsolete.PSAMySQLRecordSet rs = db.query(string.Format(m_sqlGetDomainID,MySqlText.Escape(Domain))))
            {
                if (rs.next())
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Returns null when the misc table has no admin_country row.
        /// </summary>
        public string GetAdminCountry()
        {
            using (psaobsolete.PSAMySQLRecordSet rs = db.query(c_sqlSelectAdminCountry))
            {
                if (rs.next())
                {
                    return rs[0];
                }
                else
                {
                    return null;
                }
            }
        }

        public string GetClientCountry(string clientLogin)
        {
			// Unlike the other checks in this class, a null login raises ArgumentException rather
			// than ArgumentNullException.
			if (clientLogin == null || clientLogin == string.Empty)
			{
				throw new ArgumentException("clientLogin");
			}

            using (psaobsolete.PSAMySQLRecordSet rs = db.query(string.Format(c_sqlSelectClientCountry, MySqlText.Escape(clientLogin))))
            {
                if (rs.next())
                {
                    return rs[0];
                }
                return null;
            }
        }

        /// <summary>
        /// The name is passed straight to the connection's getParam without checks, and SetParam
        /// below does the same with setParam.
        /// </summary>
        public string GetParam(string ParamName)
        {
            return db.getParam(ParamName);
        }

        public void SetParam(string ParamName, string ParamValue)
        {
            db.setParam(ParamName, ParamValue);
        }
    }
}
