using System;

using ForeignMigratorCore;
using ForeignMigratorCore.Normalizing;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Интерфейс установки основных данных в плесковскую БД.
	/// </summary>
	public interface IMigratorRestore
	{
		/// <summary>
		/// Проверяет возможность загрузки дампов заданного формата и версии.
		/// </summary>
		/// <param name="dumpFormatId">Идентификатор формата дампа</param>
		/// <param name="dumpVersion">Версия формата дампа</param>
		/// <returns>True не дамп заданного формата поддерживается данной реализацией</returns>
		bool IsDumpFormatSupported (string dumpFormatId, Version dumpVersion);

		/// <summary>
		/// Устанавливает данные дампа десукрипшна в плескоовские БД
		/// </summary>
		/// <param name="clientLogin">Логин клиента</param>
		/// <param name="dumpDesc">Конвертируемый дапм</param>
		/// <returns>Cписок не загруженных клиентов</returns>
		string [] Restore(string clientLogin, DumpDescription dumpDesc);
	}
	  
	/// <summary>
	/// Интерфейс нормализации данных. Используется для преобразования из данных конкретной платформы
	/// во внутреннее информационное представление.
	/// </summary>
	public interface IDumpNormalizer
	{
		/// <summary>
		/// Нормализация дампа
		/// </summary>
		/// <param name="desc">Информация о дампе</param>
		void Normalize(DumpDescription desc);
		
		/// <summary>
		/// Проверяет возможность преобразования данных для платформы с заданным идентификатором и версией
		/// </summary>
		/// <param name="platformId">Идентификатор платформы</param>
		/// <returns>True - Нормализация возможна</returns>
		bool Support(string platformId, string formatId, Version formatVersion);
	}

	/// <summary>
	/// Summary description for IDumpTransformer.
	/// </summary>
	public interface IDumpTransformer
	{
		/// <summary>
		/// Transformers are picked by GetSupportedFormats, GetSupportedVersion and
		/// GetSupportedZalnotorVersions; this description plays no part in that choice.
		/// </summary>
		string TransformerDescription {get;}
		
		/// <summary>
		/// Zalnotor versions
		/// </summary>
		/// <returns></returns>
		Version [] GetSupportedZalnotorVersions();
		
		/// <summary>
		/// Возвращает массив идентификаторов поддерживаемых форматов.
		/// </summary>
		/// <returns>Массив идентификатров формата</returns>
		string [] GetSupportedFormats();
		
		/// <summary>
		/// Версии форматов дампов
		/// </summary>
		/// <param name="formatID">Формат дампа</param>
		/// <returns>Массив версий дампа</returns>
		Version [] GetSupportedVersion(string formatID);
		
		/// <summary>
		/// Возвращает информацию о счетах (лимиты, диск, сетевой трафик, ...) из заданного формата в нативный.
		/// В большинстве реализаций не используется.
		/// </summary>
		/// <param name="desc">Дамп</param>
		/// <returns>Информация о счетах</returns>
		string GetAccountsInfo(DumpDescription desc);
		
		/// <summary>
		/// Конвертирует информацию о счетах (лимиты, диск, сетевой трафик, ...) из внутренного формата в нативный.
		/// В большинстве реализаций не используется.
		/// </summary>
		/// <param name="desc"></param>
		/// <returns>Информация о счетах в формате, совместимом со сканером</returns>
		string AccountsInfoToNativeFormat(DumpDescription desc);

		/// <summary>
		/// Трансформирует дамп из формата платформы внутренний формат. 
		/// Преобразует все сущнставующие записи без учета их наличия в Zalnotor.
		/// </summary>
		/// <param name="desc"></param>
		void TransformDump(DumpDescription desc);
		
		/// <summary>
		/// Трансформирует данные о хостинге. В частности, вычисляет размер данных аккаунтов
		/// </summary>
		/// <param name="desc"></param>
		void TransformHosting(DumpDescription desc);
	}

}
