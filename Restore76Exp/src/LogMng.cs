/*
 * Routes each log entry to the trace log, the admin log or both according to the LogType flags,
 * and sends separation lines only to the admin log.
 */
using ForeignMigratorCore;

namespace Restore76Exp
{
	class LogMng
	{
		public static void AddEntry(LogType logType, string entry)
		{
			// Each flag is tested on its own, so a LogType that combines both flags writes the
			// same entry to both logs.
			if ((logType & LogType.TraceLog) == LogType.TraceLog)
				FileLog.AddLog(entry);

			if ((logType & LogType.AdminLog) == LogType.AdminLog)
				AdminFileLog.AddLog(entry);
		}

		public static void AddEntry(LogType logType, string format, params object[] args)
		{
			if ((logType & LogType.TraceLog) == LogType.TraceLog)
				FileLog.AddFormattedEntry(format, args);

			if ((logType & LogType.AdminLog) == LogType.AdminLog)
				AdminFileLog.AddFormattedEntry(format, args);
		}


		public static void AddSeparationLine1()
		{
			AdminFileLog.AddSeparationLine1();
		}

		public static void AddSeparationLine2()
		{
			AdminFileLog.AddSeparationLine2();
		}
	}
}
