using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Коллекция конфигураций
	/// </summary>
	public class MigratorConfigsManager
	{
		/// <summary>
		/// Постфикс названий сборок менеджеров 
		/// </summary>
		public const string MigratorManagerPostfix = "MigrMng";


		/// <summary>
		/// Название под-папки, в которой сохраняется архив с данными, прочитанный без нормализации.
		/// </summary>
		public const string MigratorConfigNativeDumpDir = "NativeDump";
		/// <summary>
		/// Название под-папки, в которой сохраняется архив с данными в ZalnotorDump1.0, после преобразования из NativeDump1.0.
		/// </summary>
		public const string MigratorConfigZalnotorDumpDir = "ZalnotorDump";


		/// <summary>
		/// Директория хранения конфигураций
		/// </summary>
		private static string ConfigsDirectory
		{
			get
			{
				// The value is null until the migrator configuration has been initialized.
				string directory = MigratorConfig.ConfigsDirectory;
				if( null == directory )
					throw new InvalidOperationException( "Migrator configuration does not initialized" );

				return directory;
			}
		}


		/// <summary>
		/// Заполняет список именами конфигураций (папок в директории хранения конфигураций).
		/// </summary>
		/// <param name="configList">Список конфигураций</param>
		/// <returns>Количество конфигураций.</returns>
		public static int GetMigratorConfigs( ArrayList configList )
		{
			if( !Directory.Exists( ConfigsDirectory ) )
				return 0;

			string[] directories = Directory.GetDirectories( ConfigsDirectory );
			foreach( string directory in directories )
				configList.Add( Path.GetFileName( directory ) );

			return directories.Length;
		}

		/// <summary>
		/// Возвращает директорию с конфигурацией
		/// </summary>
		/// <param name="configName">Имя конфигурации</param>
		/// <returns>Директория размещенной конфигурации</returns>
		public static string GetConfigDirectory( string configName )
		{
			// configName is not checked. A rooted name makes Path.Combine return it unchanged,
			// outside the configs directory.
			return Path.Combine( ConfigsDirectory, configName );
		}

		/// <summary>
		/// Проверяет, есть ли конфигурация.
		/// </summary>
		/// <param name="configName">Имя конфигурации.</param>
		/// <returns>true, если конфигурация есть.</returns>
		public static bool ConfigExists( string configName )
		{
			string configDirectory = GetConfigDirectory( configName );

			return Directory.Exists( configDirectory );
		}

		/// <summary>
		/// Удаляет конфигурацию по имени
		/// </summary>
		/// <param name="configName">Имя конфигурации</param>
		public static void DeleteConfig( string configName )
		{
			string configDirectory = Path.Combine( ConfigsDirectory, configName );
			if( Directory.Exists( configDirectory ) )
			{
				// This deletes recursively. A missing configuration is a no-op.
				Directory.Delete( configDirectory, true );
			}
		}

		/// <summary>
		/// Возвращает менеджер конфигурации по имени и версии.
		/// </summary>
		/// <param name="configName">Имя конфигурации.</param>
		/// <param name="managerVersion">Версия менеджера.</param>
		/// <returns>Менеджер конфигурации.</returns>
		public static IMigratorCoreManager GetMigratorManager( string configName, Version managerVersion )
		{
			string workDirectory = MigratorConfig.WorkDirectory;
			if( null == workDirectory )
				throw new InvalidOperationException( "Migrator configuration does not initialized" );
			if( !Directory.Exists( workDirectory ) )
				throw new DirectoryNotFoundException( string.Format( 
					"Migrator work directory '{0}' does not exist.", workDirectory ) );

			// The doubled braces leave a literal "{0}", giving "*MigrMng{0}*.dll", for
			// GetAsseblyFilesByVersion to fill in.
			string pattern = string.Format( "*{0}{{0}}*.dll", MigratorManagerPostfix );
			string[] libraries =  AssemblyLoader.GetAsseblyFilesByVersion( workDirectory, pattern, managerVersion );
			foreach( string libPath in libraries )
			{
				try
				{
                    FileLog.AddRawLog( "MigratorConfigsManager::GetMigratorManager find Migrator Manager file:" + libPath );

					Assembly assembly = AppDomain.CurrentDomain.Load( AssemblyName.GetAssemblyName( libPath ) );
					foreach( Type type in assembly.GetTypes() )
					{
						// Types are matched by the interface's short name only. If a same-named
						// interface is matched, the "as" cast yields null and Load throws, which
						// moves the search to the next library.
						if( null == type.GetInterface( typeof( IMigratorCoreManager ).Name ) )
							continue;

						IMigratorCoreManager coreManager = 
							Activator.CreateInstance( type ) as IMigratorCoreManager;
						// The first matching type in the first loadable library wins. Failures are
						// logged and the next library is tried. The method returns null if none
						// succeeds.
						coreManager.Load( workDirectory, configName );
						return coreManager;
					}
				}
				catch( Exception error )
				{
                    FileLog.AddRawLog( "MigratorConfigsManager::GetMigratorManager Error:" + error.ToString() );
				}
			}

			return null;
		}
	}
}
