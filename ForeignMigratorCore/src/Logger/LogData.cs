using System;

namespace ForeignMigratorCore.Logger
{
	/// <summary>
	/// Immutable log record: every value is set once in the constructor and only getters are
	/// exposed.
	/// </summary>
	[Serializable]
	public class LogData
	{
		private LogLevel m_level;
		private DateTime m_date;
		private string m_message;
		private string m_details;

		public LogLevel Level
		{
			get
			{
				return m_level;
			}
		}

		/// <summary>
		/// Log message string
		/// </summary>
		public string Message
		{
			get
			{
				return m_message;
			}
		}

		/// <summary>
		/// Details of log message
		/// </summary>
		public string DetailMessage
		{
			get
			{
				return m_details;
			}
		}

		public DateTime Date
		{
			get
			{
				return m_date;
			}
		}

		/// <summary>
		/// The constructor of LogData
		/// </summary>
		public LogData(LogLevel level, string message, string details, DateTime date)
		{
			this.m_level = level;
			this.m_message = message;
			this.m_details = details;
			this.m_date = date;
		}
		/// <summary>
		/// The ToString() method override
		/// </summary>
		public override string ToString()
		{
			// Date uses the "F" full date/time pattern of the current culture, so the text differs
			// between locales.
			return String.Format("Date: {0}; Level: {1}; Message: {2}; Details: {3}", m_date.ToString("F"), m_level,  m_message, m_details);
		}
	}
}
