namespace ForeignMigratorCore
{
	/// <summary>
	/// Marks a platform that runs on the machine it migrates from; with the local-only switch,
	/// MigratorPlatformsManager lists only these.
	/// </summary>
	public interface ILocalMigratorPlatform
	{
	}
}

namespace ForeignMigratorCore.Normalizing
{
}
