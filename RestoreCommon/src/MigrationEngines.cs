using System;
using ForeignMigratorCore;

namespace RestoreCommon
{
	/// <summary>
	/// What every restore engine gives its driver: start, one transaction per unit, and finish.
	/// </summary>
	public interface MigrationEngineBase
	{
		void Init();
		void Finish();
		string GetClientByDomainName(string domainName);
		void BeginTransaction();
		void CommitTransaction();
		void RollbackTransaction();
	}

	/// <summary>
	/// The mail restore engines (MailAccountRestoreBase) fill the panel through these members.
	/// Each Set/Add returns false when the object could not be created.
	/// </summary>
	public interface MailMigrationEngine
	{
		MigrationEngineBase MigrationEngineBase { get; }

		bool SetMailClientAccount(ObjectMigrationStage stage, string login);
		bool SetNewMailClient(ObjectMigrationStage stage, string login, string password, string pname);
		bool SetMailDomain(ObjectMigrationStage stage, string domainName, out bool alreadyMigrated);
		bool SetMailDomainService(ObjectMigrationStage stage);
		bool SetMailListService(ObjectMigrationStage stage);
		bool SetDefaultDomainLimits();
		bool AddIpAddress(ObjectMigrationStage stage, string ip);
		bool SetMailDomainIpAddress();
		bool AddIPInClientPool(string ip);
		bool SetMailGroupAccount(ObjectMigrationStage stage, string name, string password, long quota, bool postbox, out bool alreadyMigrated);
		bool SetMailAccount(ObjectMigrationStage stage, string name, string password, long quota, bool postbox, out bool alreadyMigrated);
		bool AddMailAlias(string alias);
		bool AddMailGroup(string address);
		bool SetMailRedirect(string address, bool enabled);
		bool SetMailList(ObjectMigrationStage stage, string name, string admin, bool enabled, out bool alreadyMigrated);
		bool SetMailListMember(string address);
		bool SetResponder(bool enabled);
		bool AddMailResponder(ObjectMigrationStage stage, string name, string subject, string body, string replyTo, int dayNo, bool enabled);
		bool AddResponderForward(string address);
	}

	/// <summary>
	/// The database, DNS and FTP restore engines reach the panel engine through its
	/// MigrationEngineBase, as the mail engines do.
	/// </summary>
	public interface DatabaseMigrationEngine
	{
		MigrationEngineBase MigrationEngineBase { get; }
	}

	public interface DnsMigrationEngine
	{
		MigrationEngineBase MigrationEngineBase { get; }
	}

	public interface FtpMigrationEngine
	{
		MigrationEngineBase MigrationEngineBase { get; }
	}
}
