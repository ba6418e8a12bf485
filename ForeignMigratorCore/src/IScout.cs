/*
 * Declares the scout contracts: the base covers connection checks, opening and ending sessions,
 * selecting an agent by platform ID, host info and log extraction, and IScout adds agent
 * deployment, removal and remote file access.
 */
namespace ForeignMigratorCore
{
	public interface IScoutBase
	{
		System.Version CoreVersion { get; }
	    bool CheckConnection();
	    void InitializeScout(MigrationParameters scoutConfig);
	    IAgent SelectAgent(string platformID);
	    bool PlatformDetected(string platformID);
	    string GetHostInfo();
	    Logger.LogData[] ExtractLogText(LogCategory category);
        void OpenSession(System.Guid sessionKey);
	    void EndSession(System.Guid sessionKey);
	}

	public interface IScout : IScoutBase
	{
	    bool DeployAgent(string platformID);
		void RemoveAgent(string platformID);
		IRemoteFileSystem GetRemoteFileSystem();
	}

	
}
