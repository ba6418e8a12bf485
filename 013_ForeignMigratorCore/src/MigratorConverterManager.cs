using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Finds dump converters in the converters folder and answers which format pairs they convert;
	/// every query reads the pairs from IDumpConverter.GetConversions().
	/// </summary>
	public class MigratorConverterManager 
	{
		public const string MigratorConverterSuffix = "Convert";
		
		/// <summary>
		/// Get list of dump formats, which are supported by converter
		/// </summary>
		/// <param name="converter"> converter object </param>
		/// <returns>list of source dump formats, which are supported by converter</returns>
		public static DumpFormat[] GetSourceFormats(IDumpConverter converter)
		{
			if (converter == null)
			{
				throw new ArgumentNullException("converter");
			}

			ArrayList formats = new ArrayList();

			// Each entry maps one source format (key) to one target format (value). A converter
			// with several targets for the same source has one entry per target, so duplicates are
			// skipped here.
			ListDictionary conversions = converter.GetConversions();
			foreach (DictionaryEntry currentItem in conversions)
			{
				if ( !formats.Contains(currentItem.Key) )
				{
					formats.Add(currentItem.Key);
				}
			}
			return (DumpFormat[]) formats.ToArray(typeof(DumpFormat));
		}

		/// <summary>
		/// Get list dump format, wchick can be converted to other format by current converter
		/// </summary>
		/// <param name="converter"> converter object </param>
		/// <param name="sourceFormat"> source dump format </param>
		/// <returns>list of dump formats</returns>
		public static DumpFormat[] GetTargetFormats(IDumpConverter converter, DumpFormat sourceFormat)
		{
			
			if (converter == null)
			{
				throw new ArgumentNullException("converter");
			}

			ArrayList formats = new ArrayList();

			ListDictionary conversions = converter.GetConversions();
			foreach (DictionaryEntry currentItem in conversions)
			{
				// The cast throws InvalidCastException if a converter puts a key that is not a
				// DumpFormat into its table.
				if ( sourceFormat.Equals((DumpFormat)currentItem.Key) )
				{
					if ( !formats.Contains(currentItem.Value) )
					{
						formats.Add(currentItem.Value);
					}
				}
			}
			
			return (DumpFormat[]) formats.ToArray(typeof(DumpFormat));
		}

		/// <summary>
		/// Check is conversion supported by converter from sourceFormat to targetFormat
		/// </summary>
		/// <param name="converter"> converter object </param>
		/// <param name="sourceFormat">source format</param>
		/// <param name="targetFormat">target format</param>
		/// <returns>true if conversion supported</returns>
		public static bool IsConversionSupported(IDumpConverter converter, DumpFormat sourceFormat, DumpFormat targetFormat)
		{
			if (converter == null)
			{
				throw new ArgumentNullException("converter");
			}

			if (null == sourceFormat)
			{
				throw new ArgumentNullException("sourceFormat");
			}

			if (null == targetFormat)
			{
				throw new ArgumentNullException("targetFormat");
			}

			ListDictionary conversions = converter.GetConversions();
			foreach (DictionaryEntry currentItem in conversions)
			{
				// Equals is called on the caller's format, so the match depends on how DumpFormat
				// defines equality.
				if (sourceFormat.Equals(currentItem.Key) && targetFormat.Equals(currentItem.Value))
				{
					return true;
				}
			}
			
			return false;
		}


		/// <summary>
		/// Loads every converter assembly and creates a new instance of each IDumpConverter type,
		/// so the work is repeated on every call. Returns an empty array when no converter reads
		/// the given source format.
		/// </summary>
		public static IDumpConverter[] GetConverters(DumpFormat sourceFormat)
		{
			if ( sourceFormat == null )
			{
				throw new ArgumentNullException("sourceFormat");
			}

			ArrayList converters = new ArrayList();
			Assembly[] assemblies = GetConvertAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				Type[] types = assembly.GetTypes();
				foreach (Type type in types)
				{
					// Matches the interface by its simple name, so a type that implements any
					// interface named IDumpConverter is picked, whatever its namespace.
					if ( type.GetInterface("IDumpConverter") != null )
					{
						IDumpConverter converter = (IDumpConverter) Activator.CreateInstance(type);
						DumpFormat[] formats = MigratorConverterManager.GetSourceFormats(converter);
						foreach (DumpFormat currentFormat in formats)
						{
							// A converter listing the source format more than once is still added
							// only once.
							if ( currentFormat.Equals(sourceFormat) && !converters.Contains(converter))
							{
								converters.Add(converter);
							}
						}
					}	
				}
			}
			return (IDumpConverter[]) converters.ToArray(typeof(IDumpConverter));
		}

		/// <summary>
		/// Returns assemblies from one level of subfolders only. Files placed directly in the
		/// converters folder are not scanned. A missing folder gives an empty array.
		/// </summary>
		public static Assembly[] GetConvertAssemblies()
		{
			ArrayList asseblies = new ArrayList();

			string converterDirectory = MigratorConfig.ConvertersDirectory;
			if ( converterDirectory == null )
			{
				throw new InvalidOperationException("Migrator configuration does not initialized");
			}

			if ( Directory.Exists(converterDirectory) )
			{	

				// The suffix may appear anywhere in the file name, for example "XConvertY.dll".
				string restorePostfixMask = String.Format("*{0}*.dll", MigratorConverterManager.MigratorConverterSuffix);

				// converters directory can contain only one level subdirectories with migrator plug-ins
				// get list of subdirectories
				string[] subDirectiories = Directory.GetDirectories(converterDirectory);
				foreach (string dir in subDirectiories)
				{
					string[] converterLibraries = Directory.GetFiles(dir, restorePostfixMask);
                    foreach (string converterLibrary in converterLibraries)
					{
						try
						{
							Assembly converterAssembly = Assembly.LoadFrom(converterLibrary);
							// check is IDumpConverter interface supported by assembly types
							Type[] types = converterAssembly.GetTypes();

							foreach (Type type in types)
							{
								if ( type.GetInterface("IDumpConverter") != null )
								{
									// The assembly is added once for every matching type it
									// contains, so an assembly with two converter types appears
									// twice, and GetConverters then creates each type twice.
									asseblies.Add(converterAssembly);
								}
							}
						}
						catch (Exception e)
						{
							ForeignMigratorCore.Logger.Logger.Error("MigratorRestoreManager::GetConvertAssemblies Error:" + e.ToString());
						}
					}
				}
			}
			return (Assembly[]) asseblies.ToArray(typeof(Assembly));
		}
	}
}
