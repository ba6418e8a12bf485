/*
 * Builds the Zalnotor data objects, which all share one PSAMySQLDatabase that is either passed in
 * or created on first use. A template lookup by name first reads a repository id, either from a
 * misc setting or from the client's row. It then finds the template id by name within that
 * repository and builds the object by id. IP pool lookups read a pool id from the client row or
 * the template data, and use 0 when the column is NULL. Every object created receives this
 * factory, so it can build further objects.
 */
using System;
using ForeignMigratorCore.ZalnotorData;
using psaobsolete;

namespace DraraNix
{
    public class ZalnotorObjectFactory : IZalnotorObjectFactory
    {
        #region SQL Querys
        private const string m_sqSelectAdminDomainTemplatesRepId = "SELECT val FROM `misc` WHERE param = 'dom_tmpl_list_id'";
        private const string m_sqSelectClientDomainTemplatesRepId = "SELECT tmpl_id FROM `clients` WHERE login = '{0}'";
        private const string m_sqSelectAdminClietnTemplatesRepId = "SELECT val FROM `misc` WHERE param = 'cl_tmpl_list_id'";
        private const string m_sqSelectAdminDomainTemplateByName = "SELECT `templates`.id FROM `templates` INNER JOIN `repository` ON `templates`.id = `repository`.component_id  WHERE `repository`.rep_id={0} AND `templates`.name = '{1}'";

        private const string m_sqSelectClientIpPoolRepId = "SELECT pool_id FROM `clients` WHERE login = '{0}'";
        private const string m_sqSelectClientTemplateIpPoolRepId = "SELECT `tmpldata`.value FROM `templates` INNER JOIN `tmpldata` ON `templates`.id = `tmpldata`.tmpl_id WHERE `templates`.name = '{0}' AND `tmpldata`.element = 'tmpl_pool_id'";
        #endregion

        private PSAMySQLDatabase m_db;
        protected PSAMySQLDatabase db
        {
            get
            {
                // On first use psa.getInstance() initializes the COM object before the connection
                // is created; the setter can replace the connection later.
                if (m_db == null)
                {
                    psa.getInstance();
                    m_db = new PSAMySQLDatabase();
                }
                return m_db;
            }
            set
            {
                m_db = value;
            }
        }

        /// <summary>
        /// With this constructor the database is created on the first access through db.
        /// </summary>
        public ZalnotorObjectFactory()
        {
        }

        public ZalnotorObjectFactory(PSAMySQLDatabase db)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            m_db = db;
        }

        public IClientTemplate CreateClientTemplate(int id)
        {
            return new ClientTemplate(id, db, this);
        }

        public IClientTemplate CreateClientTemplate(string templateName)
        {
            string rep_id;
            using (PSAMySQLRecordSet rs = db.query(m_sqSelectAdminClietnTemplatesRepId))
            {
                // A single next() moves to the first row, and its column 0 is taken as the
                // repository id.
                rs.next();
                rep_id = rs[0];
            }

            // Client and domain templates share one lookup, by repository id and template name,
            // within the templates joined to repository.
            int id = getTemplateId(rep_id, templateName);

            return new ClientTemplate(id, db, this);
        }

        public IDomainTemplate CreateDomainTemplate(int id)
        {
            return new DomainTemplate(id, db, this);
        }

        public IDomainTemplate CreateDomainTemplate(string templateName)
        {
            string rep_id;
            using (PSAMySQLRecordSet rs = db.query(m_sqSelectAdminDomainTemplatesRepId))
            {
                rs.next();
                rep_id = rs[0];
            }

            int id = getTemplateId(rep_id, templateName);
            return new DomainTemplate(id, db, this);
        }

        /// <summary>
        /// Uses the client's own template repository from clients.tmpl_id instead of the admin
        /// list.
        /// </summary>
        public IDomainTemplate CreateDomainTemplate(string clientName, string templateName)
        {
            string rep_id;
            using (PSAMySQLRecordSet rs = db.query(String.Format(m_sqSelectClientDomainTemplatesRepId, MySqlText.Escape(clientName))))
            {
                rs.next();
                rep_id = rs[0];
            }

            int id = getTemplateId(rep_id, templateName);
            return new DomainTemplate(id, db, this);
        }

        public IIpAddressPool CreateIpAddressPool(int id)
        {
            return new IpAddressPool(id, db, this);
        }

        public IIpAddressPool CreateClientIpAddressPool(string clientLogin)
        {
            if (clientLogin == null)
            {
                throw new ArgumentNullException("clientLogin");
            }

            if (clientLogin == string.Empty)
            {
                throw new ArgumentException("clientLogin");
            }

            int id;
            using (PSAMySQLRecordSet rs = db.query(string.Format(m_sqSelectClientIpPoolRepId, MySqlText.Escape(clientLogin))))
            {
                rs.next();
                // A client with no pool has NULL, which maps to id 0. IpAddressPool then queries
                // rep_id = 0, so Addresses is empty unless repository rows use that id.
                if (rs.isNull(0))
                {
                    id = 0;
                }
                else
                {
                    // int.Parse throws if the stored value is not an integer.
                    id = int.Parse(rs[0]);
                }
            }

            return CreateIpAddressPool(id);
        }

        public IIpAddressPool CreateClientTemplateIpAddressPool(string templateName)
        {
            if (templateName == null)
            {
                throw new ArgumentNullException("templateName");
            }

            if (templateName == string.Empty)
            {
                throw new ArgumentException("templateName");
            }

            int id;
            using (PSAMySQLRecordSet rs = db.query(string.Format(m_sqSelectClientTemplateIpPoolRepId, MySqlText.Escape(templateName))))
            {
                rs.next();
                // tmpldata.value holds the pool id as text; NULL becomes pool 0, as for clients.
                if (rs.isNull(0))
                {
                    id = 0;
                }
                else
                {
                    id = int.Parse(rs[0]);
                }
            }

            return CreateIpAddressPool(id);
        }

        public ILogRotation CreateLogRotation(int id)
        {
            return new LogRotation(id, db, this);
        }

        /// <summary>
        /// ZalnotorParams receives the shared connection, so it does not create its own.
        /// </summary>
        public IZalnotorParams CreateZalnotorParams()
        {
            return new ZalnotorParams(db);
        }

        /// <summary>
        /// rep_id goes into the query as a bare number read from the database, while templateName
        /// is escaped into a quoted literal. The first id returned is parsed with int.Parse, which
        /// throws if it is not an integer.
        /// </summary>
        private int getTemplateId(string rep_id, string templateName)
        {
            int template_id;

            using (PSAMySQLRecordSet rs = db.query(String.Format(m_sqSelectAdminDomainTemplateByName, rep_id, MySqlText.Escape(templateName))))
            {
                rs.next();
                template_id = int.Parse(rs[0]);
            }
            return template_id;
        }

        /// <summary>
        /// Returns a new PsaInstance on each call, so cached directory paths are not shared between
        /// callers.
        /// </summary>
        public IPsaInstance GetPsaInstance()
        {
            return new PsaInstance();
        }

        public ILimits CreateLimits()
        {
            return new Limits(this, db);
        }

        #region IZalnotorObjectFactory members

        /// <summary>
        /// Virtual, so a subclass can supply another IUserDatabases; each read builds a new one on
        /// the shared connection.
        /// </summary>
        public virtual IUserDatabases UserDatabases
        {
            get
            {
                return new UserDatabases(db, this);
            }
        }
        #endregion IZalnotorObjectFactory members
    }
}
