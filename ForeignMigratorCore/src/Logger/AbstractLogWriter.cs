/*
 * Base class for log sinks. Every WriteLog overload ends in the four-argument form, which calls
 * the overridable enableWrite filter and calls the subclass's physicalWrite only when that filter
 * returns true. The overload without a date stamps the entry with local DateTime.Now.
 */
namespace ForeignMigratorCore.Logger
{
	using System;

	public abstract class AbstractLogWriter
	{
		#region ctor
			public AbstractLogWriter(string name)
		{
			m_name = name;
		}
		#endregion ctor

		#region methods
			protected abstract void physicalWrite(LogLevel level, DateTime date, string message, string details);
			public void WriteLog(LogData logData)
		{
			WriteLog(logData.Level, logData.Date, logData.Message, logData.DetailMessage);
		}
		public void WriteLog(LogLevel level, string message, string details)
		{
			WriteLog(level, DateTime.Now, message, details);
		}
		public void WriteLog(LogLevel level, DateTime dateTime, string message, string details)
		{
			if (enableWrite(level, dateTime, message, details))
			{
				physicalWrite(level, dateTime, message, details);
			}
		}
		/// <summary>
		/// The default accepts every entry. Subclasses override it to split levels between trace
		/// and admin sinks.
		/// </summary>
		protected virtual bool enableWrite(LogLevel level, DateTime date, string message, string details)
		{
			return true;
		}
		#endregion

		#region properties
			public string Name
		{ get { return m_name; } }
		#endregion

		private readonly string m_name;
	}

}
