using System;
using System.Collections;
using System.IO;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Менеджер нормализаторов дампов
	/// </summary>
	public class MigratorDumpNormalizersManager
	{
		/// <summary>
		/// Постфикс сборок нормализаторов дампов
		/// </summary>
		public const string MigratorDumpNormalizersSuffix = "DumpNormalizer";

		/// <summary>
		/// Конструктор
		/// </summary>
		public MigratorDumpNormalizersManager()
		{
		}
		
		/// <summary>
		/// Читает нормализаторы
		/// </summary>
		private static void ReadNormalizers()
		{
			string normalizersDirectory = MigratorConfig.TransformersDirectory;

			if( null == normalizersDirectory )
				throw new InvalidOperationException( "Migrator configuration does not initialized" );

			// The same list object is reused, so a re-read replaces its contents in place.
			if( null == m_normalizers )
			{
				m_normalizers = new ArrayList();
			}
			else
			{
				m_normalizers.Clear();
			}

			// A missing directory leaves an empty list. Because the list is non-null, later calls
			// do not scan again.
			if( !Directory.Exists( normalizersDirectory ) )
			{
				return;
			}

			string pattern = string.Format( "*{0}*.dll", MigratorDumpNormalizersSuffix );
			string[] libraries = Directory.GetFiles( normalizersDirectory, pattern );

			foreach( string libPath in libraries )
			{
				// Unlike the converters, a load error here propagates; GetNormalizer then drops the
				// partly filled list, so that the next call reads it again.
				System.Reflection.Assembly assembly = AssemblyLoader.LoadAssembly( libPath );
				
				Logger.Logger.Info(
					string.Format( "MigratorDumpNormalizersManager::ReadNormalizers assembly ({0})", assembly.FullName ) );

				foreach( Type type in assembly.GetTypes() )
				{
					if( null == type.GetInterface( typeof( IDumpNormalizer ).Name ) )
						continue;

					IDumpNormalizer normalizer = Activator.CreateInstance( type ) as IDumpNormalizer;
					m_normalizers.Add( normalizer );
				}
			}
		}

		/// <summary>
		/// Возвращает нормалиазатор архива по платформе и формату
		/// </summary>
		/// <param name="platformID">платформа</param>
		/// <param name="formatID">Название формата</param>
		/// <param name="formatVersion">Версия формата</param>
		/// <returns>Нормализатор или null, если он не найден.</returns>
		public static IDumpNormalizer GetNormalizer( string platformID, string formatID, Version formatVersion )
		{
			if( null == platformID )
				throw new ArgumentNullException( "platformID" );

			if( null == formatID )
				throw new ArgumentNullException( "formatID" );

			if( null == formatVersion )
				throw new ArgumentNullException( "formatVersion" );

			// Normalizers are read lazily, on the first request only.
			if( null == m_normalizers )
			{
				try
				{
					ReadNormalizers();
				}
				catch
				{
					m_normalizers = null;
					throw;
				}
			}
			
			foreach( IDumpNormalizer normalizer in m_normalizers )
			{
				// The first normalizer that supports the request wins. The order follows the file
				// listing and the types within each assembly.
				if( normalizer.Support( platformID, formatID, formatVersion ) )
					return normalizer;
			}

			return null;
		}

		/// <summary>
		/// Коллекция нормалиазаторов
		/// </summary>
		private static ArrayList m_normalizers = null;
	}
}
