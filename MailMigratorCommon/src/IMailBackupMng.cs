/*
 * Contract for a mail backup manager: setter methods supply account, provider, dumper and
 * accounts-flag settings, and two methods run a backup from a dump description and an XML command
 * string.
 */
using ForeignMigratorCore;

namespace MailMigratorCommon
{
	public interface IMailBackupMng
	{
		bool ProcessBackup(DumpDescription dumpDesc, string XmlCommand);
		string ProcessBackupAccounts(DumpDescription dumpDesc, string XmlCommand);

		void SetAccountInfo(string AccountInfo);

		void SetMailProviderInfo(string ProviderName, string[] ParameterNames, string[] ParameterValues);
		void SetDumperInfo(string DumperType);
		void SetDoBackupAccountsFlag(bool Value);
	}
}
