namespace ForeignMigratorCore
{
	/// <summary>
	/// Интерфейс разметки данных предвещая последующее восстановление. Добавляет номера файлов
	/// в дамп и присоединяет файлы к записи клиента.
	/// Отмечает записи, которые не нужно трансформировать в zalnotor.
	/// </summary>
	public interface IDumpConverter
	{
		/// <summary>
		/// Возвращает список возможных конвертаций
		/// </summary>
		/// <returns></returns>
		System.Collections.Specialized.ListDictionary GetConversions();

		/// <summary>
		/// Разметить данные для последующего восстановления в zalnotor.
		/// </summary>
		/// <param name="desc">Конвертируемый дамп.</param>
		/// <param name="targetFormat"></param>
		void ConvertToFormat(DumpDescription desc, DumpFormat targetFormat);
	}

}
