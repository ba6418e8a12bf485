/*
 * Account load sources; Unknown aliases LoadFromLocal (0), and the remaining names alias
 * LoadFromRemote or LoadFromZalnotor.
 */
namespace ForeignMigratorCore
{
	public enum MailMigratorAccountLoadType
	{
		LoadFromLocal,
		LoadFromRemote,
		LoadFromZalnotor,
		Unknown = LoadFromLocal,
		NativeDumpAccount = LoadFromRemote, LoadFromMigrationPlatform = LoadFromRemote,
		ZalnotorAccount = LoadFromZalnotor,
	}
}
