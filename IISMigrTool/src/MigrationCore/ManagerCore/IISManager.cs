/*
 * Entry point to one machine's IIS object model: version lookup, provider choice, and the roots of
 * the web, FTP and SMTP services and the MIME map. CIISMigrationTool uses the two version methods
 * as primary and fallback, and ClearIISDomains to remove migrated domains.
 */
#region Using Directives

using IISMigrTool.MigrationCore.ManagerCore.FtpCore;
using IISMigrTool.MigrationCore.ManagerCore.MimeMap;
using IISMigrTool.MigrationCore.ManagerCore.SmtpCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore;
using IISMigrTool.MigrationCore.ProviderCore;

#endregion

namespace IISMigrTool.MigrationCore.ManagerCore
{
	public interface IISManager
	{
		string GetIISVersion();

		string GetIISVersionFromRegistry();

		IISProviderManager GetProviderManager();

		void SetProvider(IISProvider provider);

		void SetDefaultProvider();

		void AutoDetectProvider();

		IISProvider GetCurrentProvider();

		IISWebService GetWebService();

		IISFtpService GetFtpService();

		IISSmtpService GetSmtpService();

		IISMimeMap GetMimeMap();

		void ClearIISDomains(string[] domains);
	}
}
