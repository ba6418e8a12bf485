/*
 * Two static log front ends, FileLog and AdminFileLog, each hold one TextWriter field and pass
 * every call to LogEngine: FileLog at Debug level and AdminFileLog at Admin level. The field
 * starts null and is handed by ref to LogEngine.Init and LogEngine.Close, so those calls can set
 * or clear it; the Add methods pass it by value.
 */
using System;
using System.IO;

namespace ForeignMigratorCore
{
	//used for storing mime-types by extensions

    public class mime_type
	{
		//common file extansion
		public string extension = null;
		//content type string
		public string content_type = null;
	};
		
	/// <summary>
	/// Log file utility class
	/// </summary>
	public class FileLog
	{

		public static void InitLog(string path, MigrLogType logType)
		{
			// Passing by ref lets LogEngine.Init assign the field itself.
			LogEngine.Init(ref m_textWriter, path, logType);
		}

		public static void CloseLog()
		{
			LogEngine.Close(ref m_textWriter);
		}

		public static void AddRawLog(string logMsg)
		{
			LogEngine.Add(ForeignMigratorCore.Logger.LogLevel.Debug, m_textWriter, logMsg);
		}
		
		/// <summary>
		/// Makes the same LogEngine call as AddRawLog.
		/// </summary>
		public static void AddLog(string logMsg)
		{
			LogEngine.Add(ForeignMigratorCore.Logger.LogLevel.Debug, m_textWriter, logMsg);
		}

		public static void AddFormattedEntry(string logMsg, params object[] args)
		{
			// The params array is passed on unchanged for LogEngine to format.
			LogEngine.Add(ForeignMigratorCore.Logger.LogLevel.Debug, m_textWriter, logMsg, args);
		}

		public static void AddSeparationLine1()
		{
			LogEngine.AddSeparationLine1(ForeignMigratorCore.Logger.LogLevel.Debug, m_textWriter);
		}

		public static void AddSeparationLine2()
		{
			LogEngine.AddSeparationLine2(ForeignMigratorCore.Logger.LogLevel.Debug, m_textWriter);
		}
		
		/// <summary>
		/// The Obsolete attribute has error set to true, so any call to this method fails to
		/// compile.
		/// </summary>
		[Obsolete("Method always return String.Empty. Use MemoryLogWriter.SelectAll()", true)]
		public static String ExtractLogText()
		{
			return LogEngine.ExtractText(m_textWriter);
		}

		/// <summary>
		/// Used by every FileLog method and separate from AdminFileLog's field, so the two logs can
		/// write to different writers.
		/// </summary>
		protected static TextWriter m_textWriter = null;
	} // class end

    /// <summary>
    /// Has the same members as FileLog, but every entry goes to its own writer at Admin level.
    /// </summary>
    public class AdminFileLog
    {
        public static void InitLog(string path, MigrLogType logType)
        {
            LogEngine.Init(ref m_textWriter, path, logType);
        }

        public static void CloseLog()
        {
            LogEngine.Close(ref m_textWriter);
        }

        public static void AddRawLog(string logMsg)
        {
            LogEngine.Add(ForeignMigratorCore.Logger.LogLevel.Admin, m_textWriter, logMsg);
        }
		
        public static void AddLog(string logMsg)
        {
            LogEngine.Add(ForeignMigratorCore.Logger.LogLevel.Admin, m_textWriter, logMsg);
        }

        public static void AddFormattedEntry(string logMsg, params object[] args)
        {
            LogEngine.Add(ForeignMigratorCore.Logger.LogLevel.Admin, m_textWriter, logMsg, args);
        }

        public static void AddSeparationLine1()
        {
            LogEngine.AddSeparationLine1(ForeignMigratorCore.Logger.LogLevel.Admin, m_textWriter);
        }

        public static void AddSeparationLine2()
        {
            LogEngine.AddSeparationLine2(ForeignMigratorCore.Logger.LogLevel.Admin, m_textWriter);
        }
		
        [Obsolete("Method always return String.Empty. Use MemoryLogWriter.SelectAll()", true)]
        public static String ExtractLogText()
        {
            return LogEngine.ExtractText(m_textWriter);
        }
		protected static TextWriter m_textWriter = null;



    } 
}
