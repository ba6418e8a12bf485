/*
 * Holds the fixed platform identifier constant named Helm4.
 */
namespace ForeignMigratorCore
{
	public class MigrationPlatformNames
	{
		//migators ID
		public const string		Helm4		= "{F2B61B43-0348-4fdd-8A6A-82782F569E0C}";
	}
}
