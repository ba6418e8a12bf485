/*
 * Three callback types, each taking a single log string.
 */
namespace ForeignMigratorCore
{
	public delegate void AddDbgMigrLogDelegate(string lodStr);
	public delegate void AddLogDelegate(string logStr);
	public delegate void AddMigrLogDelegate(string logStr);
}
