using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Менеджер конвертеров.
	/// </summary>
	public class MigratorConverterManager
	{
		/// <summary>
		/// Постфикс сборок конверторов менеджеров.
		/// </summary>
		public const string MigratorConverterSuffix = "Convert";


		/// <summary>
		/// Возвращает список всех форматов архивов, из которых возможна конверсия.
		/// </summary>
		/// <param name="converter">Конвертер.</param>
		/// <returns>Список всех форматов архивов, из которых возможна конверсия.</returns>
		public static DumpFormat[] GetSourceFormats( IDumpConverter converter )
		{
			if( null == converter )
				throw new ArgumentNullException( "converter" );
			
			ArrayList formats = new ArrayList();
			ListDictionary conversions = converter.GetConversions();
			foreach( DictionaryEntry entry in conversions )
			{
				// Keys are source formats and values are target formats. Each format is listed
				// once.
				if( !formats.Contains( entry.Key ) )
					formats.Add( entry.Key );
			}

			return (DumpFormat[])formats.ToArray( typeof( DumpFormat ) );
		}


		/// <summary>
		/// Возвращает список всех форматов архивов, в которые возможна конверсия, 
		/// из заданного формата архива. 
		/// </summary>
		/// <param name="converter">Конвертер.</param>
		/// <param name="sourceFormat">Формат архива для конверсии.</param>
		/// <returns>Список всех форматов архивов, в которые возможна конверсия. 
		///	 Пустой массив, если из заданного формата конверсия в другие невозможна.</returns>
		/// <exception cref="ArgumentNullException">Параметр converter равен null.</exception>
		public static DumpFormat[] GetTargetFormats( IDumpConverter converter, DumpFormat sourceFormat )
		{
			if( null == converter )
				throw new ArgumentNullException( "converter" );
			
			ArrayList formats = new ArrayList();
			ListDictionary conversions = converter.GetConversions();
			
			foreach( DictionaryEntry entry in conversions )
			{
				if( sourceFormat.Equals( (DumpFormat)( entry.Key ) ) &&
					!formats.Contains( entry.Value ) )
					formats.Add( entry.Value );
			}

			return (DumpFormat[])formats.ToArray( typeof( DumpFormat ) );
		}


		/// <summary>
		/// Проверяет, поддерживает ли конвертор конверсию заданного формата в заданный формат.
		/// </summary>
		/// <param name="sourceFormat">Исходный формат.</param>
		/// <param name="targetFormat">Формат, в который преобразовывать.</param>
		/// <returns>True если поддерживает.</returns>
		/// <exception cref="ArgumentNullException">Параметр converter равен null.</exception>
		/// <exception cref="ArgumentNullException">Параметр sourceFormat равен null.</exception>
		/// <exception cref="ArgumentNullException">Параметр targetFormat равен null.</exception>
		public static bool IsConversionSupported( IDumpConverter converter, 
			DumpFormat sourceFormat, DumpFormat targetFormat )
		{
			if( null == converter )
				throw new ArgumentNullException( "converter" );
			// Null is checked through DumpFormat's own comparison, so the casts select that type's
			// operator.
			if( (DumpFormat)null == sourceFormat )
				throw new ArgumentNullException( "sourceFormat" );
			if( (DumpFormat)null == targetFormat )
				throw new ArgumentNullException( "targetFormat" );

			ListDictionary conversions = converter.GetConversions();
			foreach( DictionaryEntry entry in conversions )
			{
				if( sourceFormat.Equals( (DumpFormat)( entry.Key ) )
					&& targetFormat.Equals( (DumpFormat)( entry.Value ) ) )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Возвращает конвертеры поддерживающие заданный формат архива 
		/// для конверсии в другие форматы.
		/// </summary>
		/// <param name="sourceFormat">Формат архива для конверсии.</param>
		/// <returns>
		/// Массив конвертеров, поддерживающих заданный формат архива для конверсии в 
		/// другие форматы. Пустой массив, если конвертеры не найдены, 
		/// или если из заданного формата конверсия в другие не поддерживается.
		/// </returns>
		/// <exception cref="ArgumentNullException">Параметр sourceFormat равен null.</exception>
		public static IDumpConverter[] GetConverters( DumpFormat sourceFormat )
		{
			if( (DumpFormat)null == sourceFormat )
				throw new ArgumentNullException( "sourceFormat" );
			
			ArrayList converters = new ArrayList();

			// Each call loads the assemblies and creates new converter instances. Nothing is
			// cached between calls.
			Assembly[] assemblies = GetConvertAssemblies();
			foreach( Assembly assembly in assemblies )
			{
				Type[] types = assembly.GetTypes();
				foreach( Type type in types )
				{
					if( null == type.GetInterface( typeof( IDumpConverter ).Name ) )
						continue;
					
					IDumpConverter converter = (IDumpConverter)Activator.CreateInstance( type );
					
					DumpFormat[] sourceFormats = GetSourceFormats( converter );
					foreach( DumpFormat format in sourceFormats )
					{
						// A converter is added once, even if it lists the source format under
						// several entries.
						if( format.Equals( sourceFormat ) && !converters.Contains( converter ) )
							converters.Add( converter );
					}
				}
			}

			return (IDumpConverter[])converters.ToArray( typeof( IDumpConverter ) );
		}

		/// <summary>
		/// Возвращает сборки, содержащие конвертеры архивов.
		/// </summary>
		/// <returns>
		/// Массив сборок из подкаталогов каталога конвертеров, содержащих типы, 
		/// реализующие <see cref="IDumpConverter"/>.
		/// </returns>
		/// <exception cref="InvalidOperationException">Конфигурация мигратора не инициализирована.</exception>
		public static Assembly[] GetConvertAssemblies()
		{
			ArrayList result = new ArrayList();
			string converterDirectory = MigratorConfig.ConvertersDirectory;
			if( null == converterDirectory )
				throw new InvalidOperationException( "Migrator configuration does not initialized" );

			if( Directory.Exists( converterDirectory ) )
			{
				string pattern = string.Format( "*{0}*.dll", MigratorConverterSuffix );
				// Only immediate subdirectories are searched. Libraries placed directly in the
				// converters directory, or deeper, are ignored.
				string[] directories = Directory.GetDirectories( converterDirectory );
				foreach( string dir in directories )
				{
					string[] libraries = Directory.GetFiles( dir, pattern );

					foreach( string libPath in libraries )
					{
						try
						{
							Assembly assembly = AssemblyLoader.LoadAssembly( libPath );

							Logger.Logger.Info(
								string.Format( "MigratorConverterManager::GetConvertAssemblies assembly ({0})", assembly.FullName ) );
							
							Type[] types = assembly.GetTypes();
							foreach( Type type in types )
							{
								if( null == type.GetInterface( typeof( IDumpConverter ).Name ) )
									continue;

								// An assembly is kept only if it has at least one converter type,
								// and only once.
								if( !result.Contains( assembly ) )
									result.Add( assembly );
							}
						}
						catch( Exception error )
						{
							// A library that fails to load or reflect is logged and skipped.
							Logger.Logger.Error( "MigratorConverterManager::GetConvertAssemblies Error:" + error.ToString() );
						}
					}
				}
			}

			return (Assembly[])result.ToArray( typeof( Assembly ) );
		}
	}
}
