// Stand-in for the target panel's QueryBuilder (psaobsolete library): builds a SELECT, INSERT or
// UPDATE from column/value pairs, the values going to the server as parameters.
using System;
using System.Collections;
using System.Text;
using MySql.Data.MySqlClient;

namespace psaobsolete
{
	public class QueryBuilder
	{
		private readonly PSAMySQLDatabase m_db;
		private ArrayList m_columns = new ArrayList();
		private ArrayList m_values = new ArrayList();

		public QueryBuilder(PSAMySQLDatabase db)
		{
			m_db = db;
		}

		/// <summary>
		/// Adds a column and its value. A null value, or an empty one for a column that is not
		/// text (quoted false), is NULL.
		/// </summary>
		public void add(string column, string value, bool quoted)
		{
			m_columns.Add(column);
			m_values.Add(value == null || (!quoted && value == string.Empty) ? (object)DBNull.Value : value);
		}

		/// <summary>
		/// SELECT what FROM table WHERE every column added equals its value.
		/// </summary>
		public PSAMySQLRecordSet query(string what, string table)
		{
			using (MySqlCommand command = m_db.createCommand(null))
			{
				command.CommandText = "SELECT " + what + " FROM `" + table + "`" + where(command, "w");
				return m_db.select(command);
			}
		}

		/// <summary>
		/// Inserts one row of the columns added; returns the id the server gave it (0 when the
		/// table has no auto-increment column).
		/// </summary>
		public long execInsert(string table)
		{
			using (MySqlCommand command = m_db.createCommand(null))
			{
				StringBuilder values = new StringBuilder();
				for (int i = 0; i < m_columns.Count; i++)
				{
					values.Append(i == 0 ? "@v" : ", @v").Append(i);
					command.Parameters.AddWithValue("@v" + i, m_values[i]);
				}
				command.CommandText = "INSERT INTO `" + table + "` (" + columnList() + ") VALUES (" + values + ")";
				m_db.execute(command);
				return command.LastInsertedId;
			}
		}

		/// <summary>
		/// Sets the columns added on the rows of table that keys selects (its columns equal to
		/// its values).
		/// </summary>
		public int execUpdate(string table, QueryBuilder keys)
		{
			using (MySqlCommand command = m_db.createCommand(null))
			{
				StringBuilder set = new StringBuilder();
				for (int i = 0; i < m_columns.Count; i++)
				{
					set.Append(i == 0 ? "" : ", ").Append("`").Append(m_columns[i]).Append("` = @v").Append(i);
					command.Parameters.AddWithValue("@v" + i, m_values[i]);
				}
				command.CommandText = "UPDATE `" + table + "` SET " + set + keys.where(command, "w");
				return m_db.execute(command);
			}
		}

		/// <summary>
		/// Deletes the rows of table whose columns equal the values added.
		/// </summary>
		public int execDelete(string table)
		{
			using (MySqlCommand command = m_db.createCommand(null))
			{
				command.CommandText = "DELETE FROM `" + table + "`" + where(command, "w");
				return m_db.execute(command);
			}
		}

		private string columnList()
		{
			StringBuilder columns = new StringBuilder();
			for (int i = 0; i < m_columns.Count; i++)
				columns.Append(i == 0 ? "`" : ", `").Append(m_columns[i]).Append("`");
			return columns.ToString();
		}

		private string where(MySqlCommand command, string prefix)
		{
			StringBuilder where = new StringBuilder();
			for (int i = 0; i < m_columns.Count; i++)
			{
				where.Append(i == 0 ? " WHERE " : " AND ");
				if (m_values[i] is DBNull)
				{
					where.Append("`").Append(m_columns[i]).Append("` IS NULL");
				}
				else
				{
					where.Append("`").Append(m_columns[i]).Append("` = @").Append(prefix).Append(i);
					command.Parameters.AddWithValue("@" + prefix + i, m_values[i]);
				}
			}
			return where.ToString();
		}
	}
}
