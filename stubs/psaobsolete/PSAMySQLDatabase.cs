// Stand-in for the target panel's PSAMySQLDatabase/PSAMySQLRecordSet (psaobsolete library): the
// panel database in MySQL/MariaDB. Where it is comes from the panel settings (psa config values
// PSA_DB_HOST, PSA_DB_PORT, PSA_DB_NAME, PSA_DB_USER, PSA_DB_PASSWD, written by stubs/panel).
using System;
using System.Collections;
using System.Globalization;
using MySql.Data.MySqlClient;

namespace psaobsolete
{
	public partial class PSAMySQLDatabase
	{
		private MySqlConnection m_connection;

		public PSAMySQLDatabase()
		{
			psa config = psa.getInstance();
			MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
			builder.Server = config["PSA_DB_HOST"];
			builder.Port = uint.Parse(config["PSA_DB_PORT"]);
			builder.Database = config["PSA_DB_NAME"];
			builder.UserID = config["PSA_DB_USER"];
			builder.Password = config["PSA_DB_PASSWD"];
			builder.CharacterSet = "utf8";
			m_connection = new MySqlConnection(builder.ConnectionString);
		}

		private MySqlConnection connection
		{
			get
			{
				if (m_connection.State != System.Data.ConnectionState.Open)
					m_connection.Open();
				return m_connection;
			}
		}

		/// <summary>
		/// Runs the statement and returns all its rows (none for a statement that gives none).
		/// </summary>
		public PSAMySQLRecordSet query(string sql)
		{
			if (OnSQLQueryEvent != null)
				OnSQLQueryEvent(sql);
			using (MySqlCommand command = new MySqlCommand(sql, connection))
			{
				return query(command);
			}
		}

		private static PSAMySQLRecordSet query(MySqlCommand command)
		{
			using (MySqlDataReader reader = command.ExecuteReader())
			{
				return new PSAMySQLRecordSet(reader);
			}
		}

		/// <summary>
		/// A value of the misc table; empty when it has none.
		/// </summary>
		public string getParam(string name)
		{
			using (MySqlCommand command = new MySqlCommand("SELECT val FROM misc WHERE param = @param", connection))
			{
				command.Parameters.AddWithValue("@param", name);
				using (PSAMySQLRecordSet rs = query(command))
				{
					return rs.next() && !rs.isNull(0) ? rs[0] : String.Empty;
				}
			}
		}

		public void setParam(string name, string value)
		{
			using (MySqlCommand command = new MySqlCommand("REPLACE INTO misc (param, val) VALUES (@param, @val)", connection))
			{
				command.Parameters.AddWithValue("@param", name);
				command.Parameters.AddWithValue("@val", value);
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// The rows of one query, read at once; next() moves to the first, then the following row.
	/// </summary>
	public class PSAMySQLRecordSet : IDisposable
	{
		private string[] m_columns;
		private ArrayList m_rows = new ArrayList();
		private int m_current = -1;

		internal PSAMySQLRecordSet(MySqlDataReader reader)
		{
			m_columns = new string[reader.FieldCount];
			for (int i = 0; i < m_columns.Length; i++)
				m_columns[i] = reader.GetName(i);
			while (reader.Read())
			{
				object[] row = new object[m_columns.Length];
				reader.GetValues(row);
				m_rows.Add(row);
			}
		}

		public bool next()
		{
			if (m_current < m_rows.Count)
				m_current++;
			return m_current < m_rows.Count;
		}

		/// <summary>
		/// A column of the current row as text; null for NULL.
		/// </summary>
		public string this[int column]
		{
			get
			{
				object value = ((object[])m_rows[m_current])[column];
				return value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		public bool isNull(int column)
		{
			return ((object[])m_rows[m_current])[column] is DBNull;
		}

		public int Count				{ get { return m_columns.Length; } }
		public int columnCount			{ get { return m_columns.Length; } }
		public int recordCount			{ get { return m_rows.Count; } }

		public string getColumnName(int column)
		{
			return m_columns[column];
		}

		public void Dispose()
		{
		}
	}
}
