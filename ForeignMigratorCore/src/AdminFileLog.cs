/*
 * Static entry points that send admin-level messages through LogEngine, tagging each with
 * LogLevel.Admin. InitLog opens a writer held in a static field and CloseLog releases it. Plain
 * entries go to the shared logger, so that writer only receives the error block LogEngine writes
 * when a formatted entry cannot be formatted.
 */
using System;
using System.IO;
using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Logging implementation for Destination-side WinAgent(Admin).log
	/// </summary>
	public class AdminFileLog
	{
		/// <summary>
		/// Shared by every caller of this class; LogEngine.Init replaces it and LogEngine.Close
		/// sets it back to null.
		/// </summary>
		protected static TextWriter m_textWriter = null;

		public AdminFileLog() {}

		#region Public Methods

		public static void InitLog(string path, MigrLogType logType)
		{
			// A second call closes the current writer before opening the new one, so writers are
			// replaced rather than stacked.
			LogEngine.Init(ref m_textWriter, path, logType);
		}

		public static void CloseLog()
		{
			LogEngine.Close(ref m_textWriter);
		}

		public static void AddRawLog(string logMsg)
		{
			LogEngine.Add(LogLevel.Admin, m_textWriter, logMsg);
		}

		public static void AddLog(string logMsg)
		{
			// Forwards exactly as AddRawLog does; both pass the text through unformatted, so
			// braces in logMsg are not interpreted.
			LogEngine.Add(LogLevel.Admin, m_textWriter, logMsg);
		}

		public static void AddFormattedEntry(string logMsg, params object[] args)
		{
			LogEngine.Add(LogLevel.Admin, m_textWriter, logMsg, args);
		}

		public static void AddSeparationLine1()
		{
			LogEngine.AddSeparationLine1(LogLevel.Admin, m_textWriter);
		}

		public static void AddSeparationLine2()
		{
			LogEngine.AddSeparationLine2(LogLevel.Admin, m_textWriter);
		}

		/// <summary>
		/// The true flag turns every call into a compile error; LogEngine.ExtractText returns an
		/// empty string whatever writer it is given.
		/// </summary>
		[Obsolete("Method always return String.Empty. Use MemoryLogWriter.SelectAll()", true)]
		public static string ExtractLogText()
		{
			return LogEngine.ExtractText(m_textWriter);
		}
		#endregion
	}
}
