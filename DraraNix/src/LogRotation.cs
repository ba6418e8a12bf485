/*
 * Exposes one log_rotation row, chosen by id, as strings. On first access the indexer loads the
 * whole row into a dictionary keyed by column name, and each typed property reads one column
 * through the indexer. GetData reflects over the public properties and copies those that pass
 * checkPSAVersion into a new dictionary. Every property it includes therefore shares the one
 * cached load.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using ForeignMigratorCore.ZalnotorData;
using DraraNix.Attributes;

namespace DraraNix
{
    public class LogRotation : ZalnotorDbObject, ILogRotation
    {
        private const string m_sqlSelectLogRotationById = "SELECT * FROM `log_rotation` WHERE id = {0}";

        /// <summary>
        /// Null until the first indexer read. After fillData it holds every column of the row,
        /// keyed by column name.
        /// </summary>
        private StringDictionary m_data = null;

        public string this[string paramName]
        {
            get
            {
                if (paramName == null)
                {
                    throw new ArgumentNullException("paramName");
                }

                if (paramName == String.Empty)
                {
                    throw new ArgumentException("paramName");
                }

                // The row is loaded once and later reads reuse m_data. StringDictionary ignores
                // case in keys and returns null for a name that is not a column.
                if (m_data == null)
                {
                    fillData();
                }

                return m_data[paramName];
            }
        }

        /// <summary>
        /// GetData's version check reads the PSAVersion attribute. Each property's name matches the
        /// column it reads.
        /// </summary>
        [PSAVersion("7.5")]
        public string period_type
        {
            get
            {
                return this["period_type"];
            }
        }

        [PSAVersion("7.5")]
        public string period
        {
            get
            {
                return this["period"];
            }
        }

        [PSAVersion("7.5")]
        public string max_number_of_logfiles
        {
            get
            {
                return this["max_number_of_logfiles"];
            }
        }

        [PSAVersion("7.5")]
        public string compress_enable
        {
            get
            {
                return this["compress_enable"];
            }
        }

        [PSAVersion("7.5")]
        public string email
        {
            get
            {
                return this["email"];
            }
        }

        [PSAVersion("7.5")]
        public string turned_on
        {
            get
            {
                return this["turned_on"];
            }
        }

        internal LogRotation(int id, psaobsolete.PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory) : base(id, db, zalnotorObjectFactory)
        {
        }

        public StringDictionary GetData()
        {
            StringDictionary data = new StringDictionary();
            Type selfType = GetType();
            PropertyInfo[] puroperties = selfType.GetProperties();
            foreach (PropertyInfo info in puroperties)
            {
                if (checkPSAVersion(info))
                {
                    // The property name becomes the key, so the result uses the column names.
                    data.Add(info.Name, (String) info.GetValue(this, null));
                }
            }
            return data;
        }

        private void fillData()
        {
            using (psaobsolete.PSAMySQLRecordSet rs = m_db.query(string.Format(m_sqlSelectLogRotationById, m_id)))
            {
                // A missing id throws before m_data is assigned, so the next indexer read runs the
                // query again. If the count is nonzero but next() fails, m_data is already an
                // empty dictionary, so later reads return null without a new query.
                if (rs.recordCount == 0)
                {
                    throw new IndexOutOfRangeException("m_id");
                }

                m_data = new StringDictionary();
                if (!rs.next())
                {
                    throw new InvalidOperationException("rs.next() == false");
                }

                // Only the first row is copied, one entry per column.
                for (int i = 0; i < rs.columnCount; i++)
                {
                    m_data.Add(rs.getColumnName(i), rs[i]);
                }
            }
        }
    }
}
