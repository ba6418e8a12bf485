/*
 * Reads numeric limits as a map from limit name to Int64, for a client login, for a domain name,
 * or summed per name over all of a client's domains. Each public method rejects null or empty
 * input and escapes the text into a single-quoted SQL literal. It then queries the database given
 * to the constructor and turns the rows into a HybridDictionary through fillLimitTable.
 */
using System;
using System.Collections.Specialized;
using ForeignMigratorCore.ZalnotorData;

namespace DraraNix
{
    public class Limits : ZalnotorObject, ILimits
    {
        private const string c_sqlSelectClientLimits = "SELECT limit_name, value FROM `limits` INNER JOIN `clients` ON `limits`.id = `clients`.limits_id WHERE `clients`.login = '{0}'";
        private const string c_sqlSelectDomainLimits = "SELECT limit_name, value FROM `limits` INNER JOIN `domains` ON `limits`.id = `domains`.limits_id WHERE `domains`.name = '{0}'";
        /// <summary>
        /// GROUP BY limit_name gives one row per name, holding the total across all of the client's
        /// domains. A client with no domains yields no rows, and so an empty table.
        /// </summary>
        private const string c_sqlSelectSumOfDomainLimits = @"SELECT `limits`.limit_name, SUM(`limits`.value) FROM (`domains` INNER JOIN `clients` ON `domains`.cl_id = `clients`.id) INNER JOIN `limits` ON `domains`.limits_id = `limits`.id WHERE `clients`.login = '{0}' GROUP BY `limits`.limit_name";

        private psaobsolete.PSAMySQLDatabase m_db;

        public Limits(IZalnotorObjectFactory zalnotorObjectFactory, psaobsolete.PSAMySQLDatabase db) : base(zalnotorObjectFactory)
        {
            m_db = db;
        }

        public HybridDictionary GetClientLimits(string clientLogin)
        {
            if (clientLogin == null || clientLogin == string.Empty)
            {
                throw new ArgumentException("clientLogin");
            }

            // Escape doubles backslashes and escapes quotes, so the login stays inside the quoted
            // '{0}' literal.
            using (psaobsolete.PSAMySQLRecordSet rs = m_db.query(String.Format(c_sqlSelectClientLimits, MySqlText.Escape(clientLogin))))
            {
                return fillLimitTable(rs);
            }
        }

        public HybridDictionary GetSumOfDomainLimits(string clientLogin)
        {
            if (clientLogin == null || clientLogin == string.Empty)
            {
                throw new ArgumentException("clientLogin");
            }

            using (psaobsolete.PSAMySQLRecordSet rs = m_db.query(String.Format(c_sqlSelectSumOfDomainLimits, MySqlText.Escape(clientLogin))))
            {
                return fillLimitTable(rs);
            }
        }

        public HybridDictionary GetDomainLimits(string domainName)
        {
            if (domainName == null || domainName == string.Empty)
            {
                throw new ArgumentException("domainName");
            }

            using (psaobsolete.PSAMySQLRecordSet rs = m_db.query(String.Format(c_sqlSelectDomainLimits, MySqlText.Escape(domainName))))
            {
                return fillLimitTable(rs);
            }
        }

        /// <summary>
        /// Column 0 becomes the key and column 1 is parsed with Int64.Parse. A non-numeric value
        /// makes Parse throw, and a limit_name that repeats among the rows makes Add throw
        /// ArgumentException. rs.Count only sets the starting capacity.
        /// </summary>
        private static HybridDictionary fillLimitTable(psaobsolete.PSAMySQLRecordSet rs)
        {
            HybridDictionary result = new HybridDictionary(rs.Count);
            while (rs.next())
            {
                result.Add(rs[0], Int64.Parse(rs[1]));
            }
            return result;
        }
    }
}
