/*
 * Loads the IP addresses of one pool by joining ip_addresses to the repository rows whose rep_id
 * equals the pool id. The constructor runs the query once and stores ids and addresses in two
 * parallel lists. Addresses returns a new string array copy of the address list on each read.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using ForeignMigratorCore.ZalnotorData;

namespace DraraNix
{
    [SuppressMessage("Microsoft.Design", "CA1709:IdentifiersShouldBeCasedCorrectly")]
    public class IpAddressPool : ZalnotorDbObject, IIpAddressPool
    {
        private const string m_sqlSelectIpAddressByPoolId = "SELECT `ip_addresses`.id, `ip_addresses`.ip_address FROM `ip_addresses` INNER JOIN `repository` ON `ip_addresses`.id = `repository`.component_id WHERE `repository`.rep_id = {0}";
        public string[] Addresses
        {
            get
            {
                return (string[]) m_addresses.ToArray(typeof (string));
            }
        }

        /// <summary>
        /// m_ids and m_addresses are filled together, so index i in one matches index i in the
        /// other.
        /// </summary>
        private ArrayList m_ids = new ArrayList();
        private ArrayList m_addresses = new ArrayList();

        public IpAddressPool(int id, psaobsolete.PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory) : base(id, db, zalnotorObjectFactory)
        {
            fillData();
        }

        private void fillData()
        {
            using (psaobsolete.PSAMySQLRecordSet rs = m_db.query(string.Format(m_sqlSelectIpAddressByPoolId, m_id)))
            {
                while (rs.next())
                {
                    m_ids.Add(rs[0]);
                    m_addresses.Add(rs[1]);
                }
            }
        }
    }
}
