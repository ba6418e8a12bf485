/*
 * Static entry points for the main log that pass each message to LogEngine at LogLevel.Debug. The
 * writer opened by InitLog lives in a static field until CloseLog. Messages reach the shared
 * logger directly, so the writer only receives the diagnostic block produced when String.Format
 * rejects a formatted entry.
 */
using System;
using System.IO;
using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Logging implementation for Zalnotor-side Main.log
	/// </summary>
	public class FileLog
	{
		/// <summary>
		/// One writer for the whole process, held separately from the admin log's writer; Init and
		/// Close update it through a ref parameter.
		/// </summary>
		protected static TextWriter m_textWriter = null;

		public FileLog() {}

		#region Public Methods

		public static void InitLog(string path, MigrLogType logType)
		{
			// Re-initialising closes the existing writer first, so switching from memory to file
			// or between files is allowed.
			LogEngine.Init(ref m_textWriter, path, logType);
		}

		public static void CloseLog()
		{
			LogEngine.Close(ref m_textWriter);
		}

		public static void AddRawLog(string logMsg)
		{
			LogEngine.Add(LogLevel.Debug, m_textWriter, logMsg);
		}

		public static void AddLog(string logMsg)
		{
			// Identical to AddRawLog: the message is logged as given, without any formatting step.
			LogEngine.Add(LogLevel.Debug, m_textWriter, logMsg);
		}

		public static void AddFormattedEntry(string logMsg, params object[] args)
		{
			LogEngine.Add(LogLevel.Debug, m_textWriter, logMsg, args);
		}

		public static void AddSeparationLine1()
		{
			LogEngine.AddSeparationLine1(LogLevel.Debug, m_textWriter);
		}

		public static void AddSeparationLine2()
		{
			LogEngine.AddSeparationLine2(LogLevel.Debug, m_textWriter);
		}

		/// <summary>
		/// Marked as an error, so any call fails to compile; the engine method it wraps returns
		/// String.Empty.
		/// </summary>
		[Obsolete("Method always return String.Empty. Use MemoryLogWriter.SelectAll()", true)]
		public static string ExtractLogText()
		{
			return LogEngine.ExtractText(m_textWriter);
		}
		#endregion
	}
}
