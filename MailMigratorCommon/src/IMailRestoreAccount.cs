/*
 * Contract to restore the messages of a CMailAccount and to set mail provider information.
 */
namespace MailMigratorCommon
{
	public interface IMailRestoreAccount
	{
		void RestoreMessages(CMailAccount MailAccount);
		void SetMailProviderInfo(string ProviderName, string[] ParameterNames, string[] ParameterValues);
	}
}
