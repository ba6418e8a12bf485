/*
 * Holds the fixed platform identifier string for the database migrator.
 */
namespace ForeignMigratorCore
{
	public class DatabaseMigratorConfigs
	{
		public const string DatabaseMigratorPlatformID	= "{945DB96E-1E5D-4495-B717-23225A31483F}";
	}
}
