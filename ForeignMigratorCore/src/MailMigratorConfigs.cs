/*
 * Holds the fixed platform identifier string for the mail migrator.
 */
namespace ForeignMigratorCore
{
	public class MailMigratorConfigs
	{
		public const string MailMigratorPlatformID = "{10FB3A3D-BBCC-4270-9B67-28024D279180}";
	}
}
