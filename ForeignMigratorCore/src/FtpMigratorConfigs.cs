/*
 * Holds the FTP migrator's platform identifier and its default client account name.
 */
namespace ForeignMigratorCore
{
	public class FtpMigratorConfigs
	{
		public const string	FtpMigratorPlatformID = "{DD37DDBC-F30D-4114-88E8-CEB4E5C35CDA}";
		public const string	DefaultClientAccount = "FTPAdmin";
	}
}
