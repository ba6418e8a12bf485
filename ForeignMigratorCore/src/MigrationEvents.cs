/*
 * Static events through which migration code reports progress and log lines to any subscriber;
 * they are shared across the whole process.
 */
namespace ForeignMigratorCore
{
	public class MigrationEvents
    {
		public static event StartProgressDelegate StartProgressEvent;
		public static event StepProgressDelegate StepProgressEvent;
		public static event AddLogDelegate AddLogEvent;
		public static event AddMigrLogDelegate AddMigrLogEvent;
		public static event AddDbgMigrLogDelegate AddDbgMigrLogEvent;

		public static void StartProgress(string title, string description, int total)
		{
			// Each raise method does nothing when no handler is attached, so callers need not
			// check first.
			if (StartProgressEvent != null) StartProgressEvent (title, description, total);
		}

		public static void StepProgress(string title, int step)
		{
			if (StepProgressEvent != null) StepProgressEvent (title, step);
		}
		public static void AddLog(string logStr) 
		{
			if (AddLogEvent != null) AddLogEvent (logStr);
		}
		public static void AddMigrLog(string logStr) 
		{
			if (AddMigrLogEvent != null) AddMigrLogEvent (logStr);
		}
		public static void AddDbgMigrLog(string logStr) 
		{
			if (AddDbgMigrLogEvent != null) AddDbgMigrLogEvent (logStr);
		}
	}
}
