/*
 * Declares the managers that drive a migration: a core manager that connects a scout, selects a
 * platform, accounts and IP mappings, then backs up, downloads, transforms and restores a dump,
 * plus in-place, database and mail variants. MigratorManagerState is a bit set, so State can
 * report several completed stages at once. The progress delegates report a title with a total
 * first, then numbered steps against that total.
 */
using System;
using System.Collections;
using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
    /// <summary>
    /// Each named stage is a separate bit, so completed stages are OR-ed together in State.
    /// </summary>
    [Flags]
    public enum MigratorManagerState
    {
        None = 0x0000,
        ScoutDeployed = 0x0001,
        PlatformSelected = 0x0004,
        AccountsSelected = 0x0008,
        IPAddressesMapped = 0x0010,
        DumpCreated = 0x0020,
        DumpDownloaded = 0x0040,
        DumpNormalized = 0x0080,
        DumpTransformed = 0x0100,
        DumpRestored = 0x0200,
        InplacePrepared = 0x0400,
        InplaceUnInstalled = 0x0800,
        InplaceAfterBackupDone = 0x1000,

        /// <summary>
        /// DumpPrepared is 0x01E0, the four dump stages together. (State &amp; DumpPrepared) ==
        /// DumpPrepared holds only when all four are set. For example, with only created and
        /// downloaded done, 0x0060 &amp; 0x01E0 gives 0x0060, which fails the test.
        /// </summary>
        DumpPrepared = DumpCreated | DumpDownloaded | DumpNormalized | DumpTransformed,
    }

    /// <summary>
    /// Gives the total that later StepProgressDelegate step values count towards.
    /// </summary>
    public delegate void StartProgressDelegate(string title, string description, int total);
    public delegate void StepProgressDelegate(string title, int step);

    public interface IMigratorCoreManager
	{
        void Load(string workDirectory, string configName);
        
        string WorkingDirectory { get; }
        string ConfigName { get; }
        ConnectionParameters ConnParameters { get; }
        MigratorManagerState State { get; }
        string BackupHistoryFileName { get; }
        string RestoreHistoryFileName { get; }

		void DeployScout(ConnectionParameters conParams);
		void RemoveScout();
		string GetHostInfo();

		void SelectPlatform(string platformID, MigrationParameters migrParams);

		string GetAccounts();

        /// <summary>
        /// The string overload below carries the selection as one string instead of separate
        /// account and domain lists.
        /// </summary>
        [Obsolete]
        void SelectAccounts(ArrayList accounts, ArrayList domains);
	    void SelectAccounts(string accounts);

		string GetIPAddressesMap();
		void SetIPAddressesMap(string ipInfo);
		
		void Backup(bool deleteDump, bool skipDownloadDump);
		void DownloadDump(bool deleteDump);
		void TransfomDump();
		void Restore();
        void Restore(string clientLogin);
    }

    public interface IInplaceMigratorCoreManager
    {
        void PrepareInplaceMigration();
        void UnInstallPlatform();
        void AfterSuccessfulBackup();
        void BeforeRestoreToZalnotor();
        string GetMigrationState();
    }

    public interface IDatabaseMigratorCoreManger
    {
        /// <summary>
        /// Returns an int result and hands any text output back through Output. Separate backup and
        /// restore credentials travel with the main login.
        /// </summary>
        int ConnectToDatabase(out string Output,
            string DbType,
            string address,
            string login,
            string password,
            string backuplogin,
            string backuploginpwd,
            string restorelogin,
            string restoreloginpwd);

        string GetDatabases();

        void SetDbMap(string mapfile);

        void BackupDatabases(string database, bool deleteDump, bool skipDownloadDump);

        void RestoreDatabases(string database, String restorelogin, String restoreloginpwd);

        void MigrateDatabases(string database, bool deleteDump);
    }

    public interface IMailMigratorCoreManger
	{
		string MailGetDomains(string getFrom);

		void MailSelectDomains(string Domains);

		void MailSelectClient(string ClientAccount);

		void MailMigrate(string ClientAccount, bool deleteDump);

        void MailRestore(string ClientAccount);

		void MailBackup(bool deleteDump, bool skipDownloadDump);
		
		void MailStopMigrate();

        bool PrepareDataForMailMigration();
    }

	public enum MailMigratorAccountLoadType
	{
		LoadFromLocal,
		LoadFromRemote,
		LoadFromZalnotor
	}
	
}
