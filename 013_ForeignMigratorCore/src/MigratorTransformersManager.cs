using System;
using System.IO;
using System.Collections;
using System.Reflection;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Maps each format id to the transformers that claim it and picks one by format version and
	/// the default panel version.
	/// </summary>
	public class MigratorTransformersManager
	{
		public const string MigratorTransformerSuffix = "Transform";

		/// <summary>
		/// map of zalnotor dump transformers by format identifiers. the same transformer can process several formats
		/// </summary>
		static Hashtable m_transformersMap = null;

		#region Initialization functions

		private static void ReadTransformers()
		{
			// get directory to trasformer dlls
			string transformersDirectory = MigratorConfig.TransformersDirectory;
			if ( transformersDirectory == null )
			{
				throw new InvalidOperationException("Migrator configuration does not initialized");
			}

			// check is hashtable is initialized
			if (m_transformersMap == null)
			{
				m_transformersMap = new Hashtable();
			}
			else
			{
				m_transformersMap.Clear();
			}

			if (! Directory.Exists(transformersDirectory))
				return;

			string transformerPostfixMask = String.Format("*{0}*.dll", MigratorTransformerSuffix);

			// load all 
			string[] transformerLibraries = Directory.GetFiles(transformersDirectory, transformerPostfixMask);
			foreach (string transformerLibrary in transformerLibraries)
			{
				// There is no try/catch around loading. One broken library aborts the read and
				// leaves the map partly built; the caller then discards it so it is read again.
				Assembly transformerAssembly = Assembly.LoadFrom(transformerLibrary);
				// check is IDumpTransformer interface supported by assembly types
				Type[] types = transformerAssembly.GetTypes();
				foreach (Type type in types)
				{
					if ( type.GetInterface("IDumpTransformer") != null )
					{
						IDumpTransformer transformer = (IDumpTransformer) Activator.CreateInstance(type);
						string[] supportedIDs = transformer.GetSupportedFormats();
						if (supportedIDs != null)
						{
							foreach(string formatID in supportedIDs)
							{
								if (!m_transformersMap.Contains(formatID))
								{
									// A transformer that lists the same format twice is added to
									// that format's list twice.
									m_transformersMap.Add(formatID, new ArrayList());
								}
								((ArrayList)m_transformersMap[formatID]).Add(transformer);
							}
						}
					}
				}
			}
		}

		public static IDumpTransformer GetTransformer(string formatID, Version formatVersion)
		{
			if (formatID == null)
			{
				throw new ArgumentNullException("formatID");
			}

			if (formatVersion == null)
			{
				throw new ArgumentNullException("formatVersion");
			}

			if (m_transformersMap == null)
			{
				try
				{
					ReadTransformers();
				}
				catch
				{
					m_transformersMap = null;
					throw;
				}
			}

			if (!m_transformersMap.Contains(formatID))
			{
				return null;
			}
			ArrayList transformers = (ArrayList)m_transformersMap[formatID];
			foreach (IDumpTransformer transformer in transformers)
			{
				Version[] versions = transformer.GetSupportedVersion(formatID);
				Version[] zalnotorVersions = transformer.GetSupportedZalnotorVersions();
				if ( versions != null )
				{
					foreach ( Version version in versions) 
					{
						// Compared with the Version == operator, so all set components must be
						// equal. Version 1.0 does not equal 1.0.0.
						if ( formatVersion == version) 
						{
							// Throws NullReferenceException if GetSupportedZalnotorVersions returns
							// null after the format version has matched.
							foreach(Version zalnotorVersion in zalnotorVersions)
							{
                                // Only major.minor are compared, so panel 8.6.1 matches a
                                // transformer listed for 8.6.
                                if (zalnotorVersion.ToString(2) == MigratorConfig.DefaultZalnotorVersion.ToString(2))
								{
									ForeignMigratorCore.Logger.Logger.Debug("Transformer selected", transformer.GetType().ToString());
									return transformer;
								}
							}
						}
					}
				}
			}
			return null;
		}

		#endregion
	}
	
}
