/*
 * Base for objects tied to a database record: it keeps the record id and the database handle for
 * subclasses.
 */
using System;
using psaobsolete;

using ForeignMigratorCore.ZalnotorData;

namespace DraraNix
{
	/// <summary>
	/// Summary description for ZalnotorDbObject.
	/// </summary>
	public class ZalnotorDbObject : ZalnotorObject
	{
		protected int m_id;
		protected PSAMySQLDatabase m_db;

		public int Id { get { return m_id; } }
		public PSAMySQLDatabase Db { get { return m_db; } }

		internal ZalnotorDbObject (int id, PSAMySQLDatabase db, IZalnotorObjectFactory zalnotorObjectFactory)
			: base(zalnotorObjectFactory)
		{
			// The base constructor runs first, so a null factory is reported before a null db.
			if (db == null)
			{
				throw new ArgumentNullException("db");
			}

			m_id = id;
			m_db = db;
		}
	}
}
