using System;
using System.Collections;

using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Перечисление возможных состоняий менеджера миграции
	/// </summary>
	[FlagsAttribute]
	public enum MigratorManagerState
	{
		UnInitialized = 0,
		ConnectionParametersInitialized = 1,	// Скат задиплоен
		DumpDescriptionInitialized = 4,	// Выбрана платформа
		AccountsSelected = 8,	// Выбраны акаунты
		IPAddressesMapped = 16,	// Выполнен маппинг IP-адресов
		RemoteDumpPrepared = 32,	// создан дамп в формате платформы
		DumpDownloaded = 64,	// дамп скопирован в локальную директорию
		DumpNormalized = 128,	// Дамп нормализован в внутренний формат (CommonFormat)
		DumpTransformed = 256,	// Дамп сконвертрирован в формат Zalnotor
		DumpRestored = 512,	// Дамп загружен в Zalnotor
		/// <summary>
		/// 480 is 32+64+128+256, so DumpPrepared is set only when the dump has been created,
		/// downloaded, normalised and transformed; test it with (State &amp; DumpPrepared) ==
		/// DumpPrepared, since a nonzero AND means only one step is done.
		/// </summary>
		DumpPrepared = 480,	// Дамп подготовлен к загрузке
		/// <summary>
		/// The in-place flags start at 1024, above every dump flag, so they combine with them
		/// without overlap.
		/// </summary>
		InplaceMigrationPrepared = 1024,	// Инплейс-миграция подготовлена
		InplaceMigrationUnInstalled = 2048,	// Инплейс-миграция деинсталлирована
		InplaceBackupFinished = 4096,	// Инплейс-миграция после бекапа выполнена
	}
	
	/// <summary>
	/// Интефейс управления миграцией
	/// </summary>
	public interface IMigratorCoreManager
	{
		/// <summary>
		/// Load sets up the working directory and config name reported by WorkingDirectory and
		/// ConfigName.
		/// </summary>
		void Load(string workDirectory, string configName);
		
		/// <summary>
		/// Рабочая директория
		/// </summary>
		string WorkingDirectory {get;}
		
		/// <summary>
		/// Имя конфига
		/// </summary>
		string ConfigName {get;}
		
		/// <summary>
		/// ConnectionParameters - параметры подключения к серверу
		/// </summary>
		ConnectionParameters ConnParameters {get;}
		
		/// <summary>
		/// Текущее состояние
		/// </summary>
		MigratorManagerState State {get;}
		
		/// <summary>
		/// Деплоит скаут. Создает временную базу данных и тестовый клиента в ней.
		/// </summary>
		/// <param name="conParams">Параметры подключения</param>
		/// <exception cref="FatalException">FatalException</exception>
		void DeployScout (ConnectionParameters conParams);

		/// <summary>
		/// Удаляует скораунт - тестовые записи в таблице клиентов и временную базу данных
		/// </summary>
		/// <exception cref="FatalException">FatalException</exception>
		void RemoveScout ();

		/// <summary>
		/// Получает конфигурацию хоста
		/// </summary>
		/// <returns>Конфигурация хоста в виде XML</returns>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		string GetHostInfo ();
		
		/// <summary>
		/// Устанавливает параметры подключения и задает текущую платформу. Обязательный шаг для продолжения миграции.
		/// </summary>
		/// <param name="platformID">Код платформы, с которой производится миграция аккаунтов.</param>
		/// <param name="migrParams">Дополнитеьные параметры миграции. Могут быть null.</param>
		/// <exception cref="InvalidStateException">InvalidStateException - Менеджер не в состоянии ScoutDeployed</exception>
		/// <exception cref="FatalException">FatalException</exception>
		void SelectPlatform (string platformID, MigrationParameters migrParams);
		
		/// <summary>
		/// Получает все аккаунты, имеющиеся на заданной страницей платформе
		/// </summary>
		/// <returns>Конфигурационный файл в XML-формате.</returns>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		string GetAccounts ();
		
		/// <summary>
		/// Выбранные для миграции имена аккаунтов, доменов и т.п.
		/// </summary>
		/// <param name="accounts">Список аккаунтов</param>
		/// <param name="domains">Список</param>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		/// <exception cref="ArgumentException">ArgumentException</exception>
		[ObsoleteAttribute()]
		void SelectAccounts (ArrayList accounts, ArrayList domains);
		
		/// <summary>
		/// Выбранные для миграции имена аккаунтов, доменов и т.п.
		/// </summary>
		/// <param name="accounts">Список аккаунтов</param>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		/// <exception cref="ArgumentException">ArgumentException</exception>
		void SelectAccounts (string accounts);
		
		/// <summary>
		/// Получает карту соответствия встречаемых IP-адресов IP-адресам, доступным для скаута.
		/// </summary>
		/// <returns>Карта адресов в формате: src_ip1,dst_ip1;src_ip2;dst_ip2</returns>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		string GetIPAddressesMap ();

		/// <summary>
		/// Устанавливает карту соответствия IP-адресов
		/// </summary>
		/// <param name="ipInfo">Карта адресов в формате: src_ip1,dst_ip1;src_ip2;dst_ip2</param>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		void SetIPAddressesMap (string ipInfo);

		/// <summary>
		/// Делает дамп нативной платформы.
		/// </summary>
		/// <param name="deleteDump">Признак создания снапшота перед запуском миграции.</param>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		void Backup (bool deleteDump, bool skipDownloadDump);

		/// <summary>
		/// Download native platform dump if needed local copy has not found
		/// </summary>
		/// <param name="deleteDump">Признак удаления снапшота, сделанного перед запуском миграции</param>
		void DownloadDump(bool deleteDump);
		/// <summary>
		/// Трансформирует дамп нативной платформы
		/// </summary>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		/// <exception cref="ConvertionException">ConvertionException</exception>
		void TransfomDump ();

		/// <summary>
		/// Загружат дамп нативной платформы в формате Zalnotor
		/// </summary>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		void Restore ();

		/// <summary>
		/// Загружат дамп нативной платформы в формате Zalnotor
		/// </summary>
		/// <param name="clientLogin">Логин клиента</param>
		/// <exception cref="InvalidStateException">InvalidStateException</exception>
		/// <exception cref="FatalException">FatalException</exception>
		void Restore (string clientLogin);

		/// <summary>
		/// The two history file names cover the backup and restore phases separately.
		/// </summary>
		string BackupHistoryFileName {get;}
		
		string RestoreHistoryFileName{get;}
		
		/// <summary>
		/// Select client 
		/// </summary>
		/// <param name="ClientAccount"></param>
		void SelectClient (string ClientAccount);

		/// <summary>
		/// The value is typed as object, so each implementation decides which parameter names it
		/// accepts and how it converts values.
		/// </summary>
		void SetMigrationParameter(string parameterName, object value);
	}

	/// <summary>
	/// Enum ObjectMigrationStage.
	/// </summary>
	public enum ObjectMigrationStage
	{
		/// <summary>
		/// Начало
		/// </summary>
		Begin,
		/// <summary>
		/// Конец
		/// </summary>
		End,
		/// <summary>
		/// A prepared object is dropped before it is added.
		/// </summary>
		CancelPrepare,
		// The names each engine uses for the two stages.
		ObjectMigrationStageBeginning = Begin, Init = Begin, Starting = Begin, MIGRATION_STAGE_BEGIN = Begin,
		Enter = Begin, Prepare = Begin, BEFORE_ADD = Begin, COLLECT_DATA = Begin, Included = Begin,
		ObjectMigrationStageEnding = End, Complete = End, Finishing = End, MIGRATION_STAGE_END = End,
		Exit = End, Finish = End, ADDED = End, MERGE_DATA = End, Excluded = End,
	}
}
