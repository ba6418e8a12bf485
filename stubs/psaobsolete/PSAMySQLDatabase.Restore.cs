// Stand-in for the target panel's PSAMySQLDatabase (psaobsolete library), the part the restore
// uses: transactions, the SQL events, and statements with their values as parameters (QueryBuilder).
using System;
using MySql.Data.MySqlClient;

namespace psaobsolete
{
	public partial class PSAMySQLDatabase
	{
		/// <summary>
		/// The provider name of a panel database in a Jet file; this stand-in is MySQL.
		/// </summary>
		public const string JetProvider = "Microsoft.Jet.OLEDB.4.0";
		public const string MySQLProvider = "MySQL";

		public delegate void __Delegate_OnSQLExecEvent(string sql);
		public delegate void __Delegate_OnSQLQueryEvent(string sql);

		public event __Delegate_OnSQLExecEvent OnSQLExecEvent;
		public event __Delegate_OnSQLQueryEvent OnSQLQueryEvent;

		private MySqlTransaction m_transaction = null;
		private int m_transLevel = 0;

		public string providerName()
		{
			return MySQLProvider;
		}

		/// <summary>
		/// How many beginTrans calls are open; the changes are committed when the outermost one
		/// commits.
		/// </summary>
		public int transLevel
		{
			get { return m_transLevel; }
		}

		public void beginTrans()
		{
			if (m_transLevel == 0)
				m_transaction = connection.BeginTransaction();
			m_transLevel++;
		}

		public void commitTrans()
		{
			if (m_transLevel == 0)
				throw new InvalidOperationException("No transaction to commit");
			m_transLevel--;
			if (m_transLevel == 0)
			{
				m_transaction.Commit();
				m_transaction = null;
			}
		}

		/// <summary>
		/// Undoes everything since the outermost beginTrans.
		/// </summary>
		public void rollbackTrans()
		{
			if (m_transaction != null)
				m_transaction.Rollback();
			m_transaction = null;
			m_transLevel = 0;
		}

		internal MySqlCommand createCommand(string sql)
		{
			return new MySqlCommand(sql, connection, m_transaction);
		}

		internal PSAMySQLRecordSet select(MySqlCommand command)
		{
			if (OnSQLQueryEvent != null)
				OnSQLQueryEvent(command.CommandText);
			return query(command);
		}

		internal int execute(MySqlCommand command)
		{
			if (OnSQLExecEvent != null)
				OnSQLExecEvent(command.CommandText);
			return command.ExecuteNonQuery();
		}
	}
}
