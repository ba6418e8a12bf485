/*
 * Declares the in-place migration contracts: a flags enum for uninstall behaviour and platform
 * kind, a scout interface that addresses platforms by ID, and a platform-side interface with the
 * same steps but no ID.
 */
namespace ForeignMigratorCore
{
	[System.Flags]
	public enum InplaceMigrationInfo
	{
		None = 0x00,
		/// <summary>
		/// Flags combine; for example, CanUninstall | BackupBeforeUninstall gives 0x05.
		/// </summary>
		CanUninstall = 0x01,
		MustUninstall = 0x02,
		BackupBeforeUninstall = 0x04,
	    HostingPanelPlatform = 0x10,
	    ComponentPlatform = 0x20,
	    /// <summary>
	    /// IIS is an alias of ComponentPlatform (0x20), not a separate bit.
	    /// </summary>
	    IIS = ComponentPlatform,
	}

	public interface IInplaceMigrationScout
	{
		DumpDescription PreparePlatformForInplaceMigration(string platformID, DumpDescription dumpDesc);
		void UnInstallPlatform(string platformID);
	    DumpDescription AfterSuccessfulBackup(string platformID, DumpDescription dumpDesc);
	    DumpDescription BeforeRestoreToZalnotor(string platformID, DumpDescription dumpDesc);
	}

	public interface IInplaceMigratorPlatform : ILocalMigratorPlatform
	{
		InplaceMigrationInfo InplaceMigrationInfo { get; }
		bool HasInplaceMigration { get; }
		DumpDescription PrepareInplaceMigration(DumpDescription dumpDesc);
		DumpDescription AfterSuccessfulBackup(DumpDescription dumpDesc);
		DumpDescription BeforeRestoreToZalnotor(DumpDescription dumpDesc);
        void UnInstall();
	}
}
