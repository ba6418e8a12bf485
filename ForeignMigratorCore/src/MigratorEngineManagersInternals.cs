using System.Security.Cryptography;

using ForeignMigratorCore;

namespace ForeignMigratorCore
{
	#region Interfaces scheme
	/// <summary>
	/// Добавляет к Zalnotor домены, распределенные по серверам (KSystem)
	/// </summary>
	public interface IDNSMigratorCoreManger
	{
		/// <summary>
		/// Подготавливает данные для переноса DNS.
		/// Представляет стандартный список доменов.
		///Запрос DNS не обрабатывается.
		/// </summary>
		/// <param name="selectedDomains">Список выбранных доменов, разделенных ';'.</param>
		void SelectDomains(string selectedDomains, string secondaryDomains);
				
		/// <summary>
		/// Вытаскивает dns домены для визуального представления пользователю
		/// </summary>
		/// <returns>Набор доменов, разделенных ';'</returns>
		string GetDnsDomains();
	}
	
	/// <summary>
	/// Summary description for IDatabaseMigratorCoreInterface.
	/// </summary>
	public interface IDatabaseMigratorCoreManger
	{
		/// <summary>
		/// Returns an int result with text in Output; the restore-side address and logins are used
		/// when checkRestoreConnection asks for that connection to be checked as well.
		/// </summary>
		int ConnectToDatabase(out string Output, string DbType, 
			string BackupDbAddress, string BackupDblogin, string BackupDbpassword, string backuplogin, string backuploginpwd, 
			bool checkRestoreConnection, string RestoreDbAddress, string RestoreDbLogin, string RestoreDbPassword, 
			string restorelogin, string restoreloginpwd);//connect to remote database
		string GetDatabases();//get databases (KRemoteStructs.CommonDatabaseList)
		void SetDbMap(string mapfile);
		/// <summary>
		/// The deleteDump and skipDownloadDump flags match those of IMigratorCoreManager.Backup.
		/// </summary>
		void BackupDatabases(string database, bool deleteDump, bool skipDownloadDump);//backup databases
		void RestoreDatabases(string databases, string RestoreDbAddress, string RestoreDbLogin, 
			 string RestoreDbPassword, string restorelogin, string restoreloginpwd); //upload databases
		void MigrateDatabases(string databases, bool deleteDump);//migrate
	}

	/// <summary>
	/// Summary description for IFTPMigratorCore.
	/// </summary>
	public interface IFTPMigratorCore
	{
		string GetFtpDomains();
		void SetFtpDomainsMap(string mapFile);
	}

	/// <summary>
	/// Интерфейс менеджера инплейс-миграции
	/// </summary>
	public interface IInplaceMigratorCoreManager
	{
		/// <summary>
		/// The call order follows the in-place flags of MigratorManagerState: preparation,
		/// uninstall, then the step after backup.
		/// </summary>
		void PrepareInplaceMigration();
		void UnInstallPlatform();
		void AfterSuccessfulBackup();
		void BeforeRestoreToZalnotor();
		string GetMigrationState();
		void ConfigurePlatformInZalnotor();
	}

	/// <summary>
	/// Интерфес менеджера миграции почты
	/// </summary>
	public interface IMailMigratorCoreManger
	{
		/// <summary>
		/// Получает список доменов для почтовой миграции
		/// </summary>
		/// <param name="getFrom">from могут 
		/// быть 3 значения : 
		/// "conf" - из конфигурационного файла, результат кешируемый 
		/// "dir" - из директории, 
		/// "psa" - из Zalnotor;</param>
		/// <returns>Список доменов, разделенных ';'</returns>
		string MailGetDomains(string getFrom);

		/// <summary>
		/// Устанавливает необходимые домены для дальнейшей миграции
		/// </summary>
		/// <param name="Domains">Список доменов, разделенных ';'</param>
		void MailSelectDomains(string Domains);

		/// <summary>
		/// Останавливает текущую активность миграциии
		/// </summary>
		void MailStopMigrate();

		/// <summary>
		/// Подготавливает платформу к миграции почты, копируя все необходимые для этого данные в текущий каталог
		/// </summary>
		bool PrepareDataForMailMigration();
	}

	#endregion
}
