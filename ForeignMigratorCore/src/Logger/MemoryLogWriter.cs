/*
 * Keeps log entries in an in-memory DataTable that can be queried by level and time range or
 * drained all at once. Each accepted write appends one row. When the table reaches its cap, the
 * oldest rows are deleted in one pass. The trace and admin subclasses split the levels between
 * them as the file writers do.
 */
namespace ForeignMigratorCore.Logger
{
    using System;
    using System.Collections;
	using System.Data;
	using System.Globalization;

	public abstract class MemoryLogWriter:AbstractLogWriter,IDisposable
	{
		#region private constants
            private class Columns
			{
				public const string m_Timestamp	= "timestamp";
				public const string m_Level			= "level";
				public const string m_Level_str		= "level_str";
				public const string m_Message		= "message";
				public const string m_Details		= "details";
			}
		#endregion

		#region static fields
			private static readonly int m_maxRowCount;
		private static readonly int m_deleteRowCount;
		private static readonly string SELECT_FORMAT;
		private static readonly string SELECT_WITHLEVEL_FORMAT;
		#endregion static fields

		#region static ctor
        static MemoryLogWriter()
		{
			m_maxRowCount=50000;
			// With the cap of 50000, this is 5000.
			m_deleteRowCount=m_maxRowCount/10;
			SELECT_FORMAT="timestamp >= #{0}# and timestamp <= #{1}#";
			SELECT_WITHLEVEL_FORMAT="level = {0} and timestamp >= #{1}# and timestamp <= #{2}#";
		}
		#endregion

		#region ctor
		public MemoryLogWriter(string name):base (name)
		{
			m_storage = CreateStorage();
		}
		#endregion ctor

		#region methods
		public void Clear()
		{
			if(m_storage!=null)
				m_storage.Clear();
		}

		public LogData[] Select(byte level, DateTime start, DateTime finish)
		{
			string selectString;
			// A level of 0 means no level filter. Both time bounds are inclusive and are written
			// as #...# date literals in invariant-culture form, which the DataTable expression
			// parser reads.
			if(level==0)
				selectString= String.Format(
					SELECT_FORMAT,
					start.ToString(CultureInfo.InvariantCulture),
					finish.ToString(CultureInfo.InvariantCulture)
					);
			else
				selectString= String.Format(
					SELECT_WITHLEVEL_FORMAT,
					level,
					start.ToString(CultureInfo.InvariantCulture),
					finish.ToString(CultureInfo.InvariantCulture)
					);
			return RowToLogData(m_storage.Select(selectString));
		}
		public LogData[] ExtractAll()
		{
            // The rows are copied into an array first, because removing rows while enumerating
            // m_storage.Rows would change the collection being enumerated. The returned entries
            // are a snapshot, and the table is empty afterwards.
            DataRow[] rows = (DataRow[])new ArrayList(m_storage.Rows).ToArray(typeof(DataRow));
			LogData[] datas=RowToLogData(rows);
			foreach(DataRow row in rows)
				m_storage.Rows.Remove(row);
			return(datas);
		}

		protected override void physicalWrite(LogLevel level, DateTime date, string message, string details)
		{
			// An entry whose message and details are both null or empty is not stored.
			if((message!=null && message.Length>0) || (details!=null && details.Length>0))
			{
				// The order of the values must match the column order in CreateStorage: timestamp,
				// level, level_str, message, details.
				DataRow row=m_storage.Rows.Add(new object[]{
															   date,
															   (byte)level,
															   level.ToString(),
															   message,
															   details} 
					);
				row.AcceptChanges();
				CheckOnFullStorageLoading();
			}
		}

		public void Dispose()
		{
			if (m_storage!=null)
			{
				m_storage.Dispose();
				m_storage=null;
				GC.SuppressFinalize(this);
			}
		}

		private void CheckOnFullStorageLoading()
		{
			if (m_storage.Rows.Count>= m_maxRowCount)
			{
				try
				{
					m_storage.BeginLoadData();
					DataRowCollection rows = m_storage.Rows;
					// Rows are appended in order, so low indices hold the oldest entries.
					int delCount = Math.Min(m_deleteRowCount, rows.Count - 1);
					// The loop goes downward so that deleting a row does not shift the indices
					// still to visit. With 50000 rows, delCount is 5000, rows 5000 down to 0 are
					// removed, and 44999 rows remain.
					for (int i = delCount; i>=0; i--)
					{
						DataRow row = rows[i];
						row.Delete();
						row.AcceptChanges();
					}
				}
				finally
				{
					m_storage.EndLoadData();
				}
			}
		}
		private static LogData[] RowToLogData(DataRow[] rows)
		{
			if (rows!=null && rows.Length>0)
			{
				int cnt =  rows.Length;
				LogData[] logdatas = new LogData[cnt];
				for (int i = 0; i < cnt; i ++)
				{
					logdatas[i] = dataRowTologData(rows[i]);
				}
				return logdatas;
			}
			else return new LogData[0];
		}
		/// <summary>
		/// The message and details columns allow DBNull, and this converts DBNull back to null. The
		/// level_str column is not read back.
		/// </summary>
		private static LogData dataRowTologData(DataRow dataRow)
		{
			return new LogData(
				(LogLevel) dataRow[Columns.m_Level],
				dataRow.IsNull(Columns.m_Message)?null:(string) dataRow[Columns.m_Message],
				dataRow.IsNull(Columns.m_Details)?null:(string) dataRow[Columns.m_Details],
				(DateTime) dataRow[Columns.m_Timestamp]
				);
		}
		/// <summary>
		/// Only message and details are nullable. Timestamp, level and level_str must be set on
		/// every row.
		/// </summary>
		private static DataTable CreateStorage()
		{
			DataTable storage = new DataTable();
			DataColumn column = null;
			column=storage.Columns.Add(Columns.m_Timestamp, typeof(DateTime));
			column.AllowDBNull = false;
			column=storage.Columns.Add(Columns.m_Level, typeof(byte));
			column.AllowDBNull = false;
			column=storage.Columns.Add(Columns.m_Level_str, typeof(string));
			column.AllowDBNull = false;
			column=storage.Columns.Add(Columns.m_Message, typeof(string));
			column.AllowDBNull = true;
			column=storage.Columns.Add(Columns.m_Details, typeof(string));
			column.AllowDBNull = true;
			return storage;
		}
		#endregion methods

		private DataTable m_storage;
	}

	public class TraceMemoryLogWriter:MemoryLogWriter
	{
		public TraceMemoryLogWriter(string name):base(name)
		{
		}
		protected override bool enableWrite(LogLevel level, DateTime date, string message, string details)
		{
			return (level!=LogLevel.Admin);
		}
	}
	public class AdminMemoryLogWriter:MemoryLogWriter
	{
		public AdminMemoryLogWriter(string name):base(name)
		{
		}
		protected override bool enableWrite(LogLevel level, DateTime date, string message, string details)
		{
			return (level==LogLevel.Admin);
		}
	}

}
