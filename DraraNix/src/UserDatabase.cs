/*
 * Describes one data_bases row, chosen by id, together with its users from db_users. Data loads
 * the whole row into a column-name dictionary on first use, and DbType and DbName read from it.
 * DatabaseUsers runs its query again on every read and maps login to passwd.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using ForeignMigratorCore.ZalnotorData;

namespace DraraNix
{
    public class UserDatabase : ZalnotorDbObject, IUserDatabase
    {
        private const string m_sqlSelectDatabaseById = "select * from data_bases where id={0}";
        private const string m_sqlSelectDatabaseUsers = "select login, passwd from db_users where db_id={0}";
        private StringDictionary m_Data = null;

        public UserDatabase(int db_id, psaobsolete.PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory) : base(db_id, db, zalnotorObjectFactory)
        {
        }

        protected StringDictionary Data
        {
            get
            {
                // m_Data is assigned before the query runs. A missing id therefore caches an empty
                // dictionary, and DbType and DbName then return null without querying again.
                if (m_Data == null)
                {
                    m_Data = new StringDictionary();
                    using (psaobsolete.PSAMySQLRecordSet rs = Db.query(string.Format(m_sqlSelectDatabaseById, Id)))
                    {
                        if (rs.next())
                        {
                            for (int i = 0; i < rs.Count; i++)
                            {
                                m_Data.Add(rs.getColumnName(i), rs[i]);
                            }
                        }
                    }
                }
                return m_Data;
            }
        }

        public string DbType
        {
            // StringDictionary keys ignore case, so "Type" also finds a column named type.
            get { return Data["Type"]; }
        }

        public string DbName
        {
            get { return Data["name"]; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string")]
        public StringDictionary DatabaseUsers
        {
            get
            {
                StringDictionary users = new StringDictionary();
                using (psaobsolete.PSAMySQLRecordSet rs = Db.query(string.Format(m_sqlSelectDatabaseUsers, Id)))
                {
                    while (rs.next())
                    {
                        // A login that appears twice for the same database makes Add throw.
                        users.Add(rs[0], rs[1]);
                    }
                }
                return users;
            }
        }
    }
}
