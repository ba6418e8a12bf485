using System;
using System.IO;
using System.Collections;
using System.Reflection;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Holds the normalizers loaded on first use and returns the first one that supports a
	/// platform, format and version.
	/// </summary>
	public class MigratorDumpNormalizersManager
	{
		public const string MigratorDumpNormalizersSuffix = "DumpNormalizer";

		/// <summary>
		/// list of loaded dump normalizers
		/// </summary>
		static ArrayList m_normalizers = null;

		#region Initialization functions

		private static void ReadNormalizers()
		{
			// get directory to normalizer dlls
			string normalizersDirectory = MigratorConfig.TransformersDirectory;
			if ( normalizersDirectory == null )
			{
				throw new InvalidOperationException("Migrator configuration does not initialized");
			}

			// check is arrays is initialized
			if (m_normalizers == null)
			{
				m_normalizers = new ArrayList();
			}
			else
			{
				m_normalizers.Clear();
			}

			string transformerPostfixMask = String.Format("*{0}*.dll", MigratorDumpNormalizersSuffix);

			if ( Directory.Exists(normalizersDirectory) )
			{	
				// load all 
				string[] transformerLibraries = Directory.GetFiles(normalizersDirectory, transformerPostfixMask);
				foreach (string transformerLibrary in transformerLibraries)
				{
					// Unlike the converter loader, there is no try/catch here. One library that
					// cannot be loaded makes the exception escape GetNormalizer, which then drops
					// the partly filled list so that the next call loads it again.
					Assembly transformerAssembly = Assembly.LoadFrom(transformerLibrary);
					// check is IDumpNormalizer interface supported by assembly types
					Type[] types = transformerAssembly.GetTypes();
					foreach (Type type in types)
					{
						if ( type.GetInterface("IDumpNormalizer") != null )
						{
							IDumpNormalizer normalizer = (IDumpNormalizer) Activator.CreateInstance(type);
							m_normalizers.Add(normalizer);
						}
					}
				}
			}
		}

		public static IDumpNormalizer GetNormalizer(string platformID, string formatID, Version formatVersion)
		{
			if (platformID == null)
			{
				throw new ArgumentNullException("platformID");
			}

			if (formatID == null)
			{
				throw new ArgumentNullException("formatID");
			}

			if (null == formatVersion)
			{
				throw new ArgumentNullException("formatVersion");
			}

			// The list is loaded once. Later calls never rescan the folder, even if it was missing
			// or empty the first time.
			if (m_normalizers == null)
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
				
			// The order in which files and types are listed decides which normalizer wins when
			// several support the same input.
			foreach (IDumpNormalizer normalizer in m_normalizers)
			{
				if ( normalizer.Support(platformID, formatID, formatVersion) ) 
				{
					return normalizer;
				}
			}	

			return null;
		}

		#endregion
	}
}
