using System;

namespace ForeignMigratorCore
{
	/// <summary>
	/// None is value 0, so an AgentStatus field that was never set reads as None.
	/// </summary>
	public enum AgentStatus { None, Initialized, Dumping, Dumped, Error }
    
	public interface IAgent
	{
		string PlatformID { get; }
		Version AgentVersion { get; }
		AgentStatus Status { get; }
		
		bool Initialize(MigrationParameters param);

		DumpDescription InitializeDump(DumpDescription dumpDesc);
		// select generates a big data set even if there is only one client;
		// therefore sometimes prepare selected by two steps;
		// first step - quick info on selected elements:
		string GetQuickInfoXml();
		// second step - complete addition info:
		string GetIPAddressesXml(string selectedAccounts);
		// end of prepare separation parts;
		// or use only single step function;
		DumpDescription PrepareDump(DumpDescription dumpDesc, string selectedAccounts);
	}
}
