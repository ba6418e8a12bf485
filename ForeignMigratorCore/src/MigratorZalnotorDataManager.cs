using System;
using System.IO;
using System.Reflection;

using ForeignMigratorCore.ZalnotorData;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Менеджер версий Zalnotor
	/// </summary>
	public class MigratorZalnotorDataManager
	{
		/// <summary>
		/// Постфикс сборок данных Zalnotor
		/// </summary>
		private const string m_migratorZalnotorDataPostfix = "ZalnotorData";

		/// <summary>
		/// Фабрика <see cref="IZalnotorObjectFactory"/>.
		/// </summary>
		private static Type m_factoryType = null;

		/// <summary>
		/// Получает фабрику для соответсвующей версии Zalnotor'а.
		/// </summary>
		/// <returns>Фабрика</returns>
		public static IZalnotorObjectFactory GetZalnotorObjectFactory()
		{
            //Фабрика не определена или пустая, поэтому ищем тип фабрики заново.
            if ((null == m_factoryType) || (m_factoryType.Equals(typeof(EmptyZalnotorObjectFactory))))
            {
				// The empty factory is not treated as final. The search repeats on every call
				// until a Zalnotor version is known.
				m_factoryType = getFactryType();
            }

            return (IZalnotorObjectFactory)Activator.CreateInstance( m_factoryType );
		}

		/// <summary>
		/// Получает фабрику для соответсвующей версии Zalnotor'а.
		/// </summary>
		/// <returns>Фабрика</returns>
		public static IZalnotorObjectFactory GetZalnotorObjectFactory( object psaMySQLDatabase )
		{
            //Фабрика не определена или пустая, поэтому ищем тип фабрики заново.
            if ((null == m_factoryType) || (m_factoryType.Equals(typeof(EmptyZalnotorObjectFactory))))
            {
                m_factoryType = getFactryType();
            }

			// The factory type must have a constructor taking this one argument. Otherwise
			// Activator throws.
			return (IZalnotorObjectFactory)Activator.CreateInstance( m_factoryType, new object[] { psaMySQLDatabase } );
		}


		/// <summary>
		/// Ищет библиотеку для версии Zalnotor и возвращает тип фабрики плесковских данных.
		/// </summary>
		/// <returns>Тип фабрики плесковских данных. Если версия Zalnotor не определена, возвращает 
		/// тип <see cref="EmptyZalnotorObjectFactory"/>.
		/// </returns>
		/// <exception cref="InvalidOperationException">Конфигурация мигратора не инициализирована.</exception>
		/// <exception cref="DirectoryNotFoundException">Рабочий каталог мигратора не найден.</exception>
		/// <exception cref="ApplicationException">Фабрика не найдена или не может быть создана.</exception>
		private static Type getFactryType()
		{
			string workDirectory = MigratorConfig.WorkDirectory;
			if( null == workDirectory )
				throw new InvalidOperationException( "Migrator configuration does not initialized" );
			if( !Directory.Exists( workDirectory ) )
				throw new DirectoryNotFoundException( string.Format(
					"Migrator work directory '{0}' does not exist.", workDirectory ) );

			Version zalnotorVersion = MigratorConfig.ZalnotorVersion;
            //Если версия плесковского сервера не определена, то создадим Empty Object Factory.
            if (null == zalnotorVersion)
            {
                Logger.Logger.Debug(
                    "Zalnotor version is null. Create Empty Psa object factory!");
                return typeof(EmptyZalnotorObjectFactory);
            }

                
			// The doubled braces leave a literal "{0}" for GetAsseblyFilesByVersion to fill with
			// the version.
			string pattern = string.Format( "*{0}{{0}}*.dll", m_migratorZalnotorDataPostfix );
			string[] libraries =  AssemblyLoader.GetAsseblyFilesByVersion( workDirectory, pattern, zalnotorVersion );
			foreach( string libPath in libraries )
			{
				try
				{
					Logger.Logger.Debug( "MigratorZalnotorDataManager::GetZalnotorObjectFactory find Zalnotor Data file: " + libPath );
					Assembly assembly = AppDomain.CurrentDomain.Load( AssemblyName.GetAssemblyName( libPath ) );
					// Если указан конкретный класс "фабрички" классов, так ему и быть.
					object[] attrs = assembly.GetCustomAttributes( typeof( ZalnotorObjectFactoryTypeAttribute ), false );
					// The assembly attribute takes precedence over scanning. If its type name is
					// not found, GetType returns null and the later CreateInstance throws.
					if( 0 < attrs.Length )
					{
						string type = ( ( ZalnotorObjectFactoryTypeAttribute )attrs[0] ).Type;
						return assembly.GetType( type );
					}

					// Если класс не указан явно, ищем <i>первый</i> реализующий <c>IZalnotorObjectFactory</c>.
					foreach( Type type in assembly.GetTypes() )
					{
						if( null == type.GetInterface( typeof( IZalnotorObjectFactory ).Name ) )
							continue;

						return type;
					}
				}
				catch( Exception error )
				{
					FileLog.AddRawLog( "MigratorZalnotorDataManager::GetZalnotorObjectFactory Error:" + error.ToString() );
					// Unlike the manager search, the first failing library stops the search with
					// an exception.
					throw new ApplicationException( "Can not create Zalnotor factory", error );
				}
			}

			// This is reached when no library matched the version or none contained a factory
			// type.
			throw new ApplicationException( "Zalnotor factory not found!"  );
		}
	}
}
