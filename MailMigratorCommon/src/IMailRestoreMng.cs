/*
 * Extends the account-restore contract with dump-level work: restoring from a dump description and
 * XML command, loading accounts from a dump, fetching Zalnotor account info and an IP map from
 * domain info, and clearing domains before a Zalnotor restore.
 */
using ForeignMigratorCore;

namespace MailMigratorCommon
{
	/// <summary>
	/// Inherits RestoreMessages and SetMailProviderInfo, so every implementer supplies those
	/// members as well.
	/// </summary>
	public interface IMailRestoreMng : IMailRestoreAccount
	{
		bool ProcessRestore(DumpDescription dumpDesc, string XmlCommand);
		bool ProcessRestoreAccounts(DumpDescription dumpDesc, string XmlCommand);

		string GetAccountInfoFromZalnotor(string ClientAccount);
		string GetIpMapFromDomainInfo(DumpDescription dumpDesc, string DomainInfo);

		void RestoreToZalnotor(DumpDescription dumpDesc, string XmlCommand);
		void RestoreMessagesToZalnotor(DumpDescription dumpDesc, string XmlCommand);

		void LoadAccountsFromDump(DumpDescription dumpDesc);

		/// <summary>
		/// Supplies account info, possibly obtained from GetAccountInfoFromZalnotor.
		/// </summary>
		void SetAccountInfo(string AccountInfo);

		void SetDoRestoreAccountsFlag(bool Value);

		void ClearDomainsBeforeRestoreToZalnotor(DumpDescription dumpDesc, string XmlCommand);
		/// <summary>
		/// Overload that takes the domain names as an array instead of an XML command string.
		/// </summary>
		void ClearDomainsBeforeRestoreToZalnotor(DumpDescription dumpDesc, string[] domains);
	}
}
