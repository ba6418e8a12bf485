namespace ForeignMigratorCore
{
	/// <summary>
	/// —писок идентификаторов платформ миграторов
	/// </summary>
	public class DatabaseMigratorConfigs
	{
		/// <summary>
		/// MigratorPlatformID дл€ даталога
		/// </summary>
		public const string DatabaseMigratorPlatformID = "{945DB96E-1E5D-4495-B717-23225A31483F}";
	}
}
