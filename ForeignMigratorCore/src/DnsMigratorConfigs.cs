/*
 * Holds the DNS migrator's platform identifier and its default client account name.
 */
namespace ForeignMigratorCore
{
	public class DnsMigratorConfigs
	{
		public const string DnsMigratorPlatformID = "{6DAC333E-0198-48ad-B3AB-D7B0E2F05F8C}";
		public const string DefaultClientAccount = "DNSOwnerClient";
	}
}
