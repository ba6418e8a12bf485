/*
 * Base class for objects that read the panel database. It requires a non-null PSAMySQLDatabase at
 * construction and exposes it to subclasses as m_db and to callers as Db.
 */
using ForeignMigratorCore.ZalnotorData;

namespace DraraNix
{
    public class ZalnotorDbObjects : ZalnotorObject
    {
        protected psaobsolete.PSAMySQLDatabase m_db;
        public psaobsolete.PSAMySQLDatabase Db
        {
            get
            {
                return m_db;
            }
        }

        internal ZalnotorDbObjects(psaobsolete.PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory) : base(zalnotorObjectFactory)
        {
            if (db == null)
            {
                throw new System.ArgumentNullException("db");
            }
            m_db = db;
        }
    }
}
