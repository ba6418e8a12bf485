/*
 * Defines the contract for a platform agent: its status, initialization, XML reports and methods
 * that take and return a DumpDescription.
 */
namespace ForeignMigratorCore
{
	public enum AgentStatus
	{
		None,
		Initialized,
		Dumping,
		Dumped,
		Error,
		/// <summary>
		/// These aliases share values with the names above; for example, done and Success both
		/// equal Dumped (3).
		/// </summary>
		idle = None, ready = Initialized, preparing = Dumping, done = Dumped, Success = Dumped,
	}

	public interface IAgent
	{
		string PlatformID { get; }
		System.Version AgentVersion { get; }
		AgentStatus Status { get; }

		bool Initialize(MigrationParameters param);
		string GetQuickInfoXml();
		string GetIPAddressesXml(string selectedAccounts);

		DumpDescription InitializeDump(DumpDescription dumpDesc);
		DumpDescription PrepareDump(DumpDescription dumpDesc, string selectedAccounts);
	}
}
