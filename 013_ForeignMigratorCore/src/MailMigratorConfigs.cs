namespace ForeignMigratorCore
{
	/// <summary>
	/// —писок идентификаторов платформ миграторов
	/// </summary>
	public class MailMigratorConfigs
	{
		/// <summary>
		/// MigratorPlatformID дл€ почты
		/// </summary>
		public const string MailMigratorPlatformID = "{10FB3A3D-BBCC-4270-9B67-28024D279180}";
	}
}
