/*
 * Describes a migration platform by ID, name and detection state, and returns an agent for a given
 * session key.
 */
namespace ForeignMigratorCore
{
	public interface IMigratorPlatform
	{
	    string PlatformID { get; }
		string PlatformName { get; }
		string PlatformDescription { get; }
		bool PlatformDetected { get; }
		System.Version AgentVersion { get; }
	    IAgent GetAgent(System.Guid sessionKey);
	}
}
