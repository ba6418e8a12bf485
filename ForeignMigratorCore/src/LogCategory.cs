/*
 * Two log categories; every other name aliases either Trace (0) or Admin (1).
 */
namespace ForeignMigratorCore
{
	public enum LogCategory
	{
		Trace = 0,
		Admin = 1,
		DebugLog = Trace, LogFull = Trace,
		AdminLog = Admin, LogErrors = Admin,
	}
}
