using System;
using System.IO;
using System.Reflection;
using ForeignMigratorCore.ZalnotorData;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Names the Zalnotor object factory type of a Zalnotor data assembly
	/// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false)]
    public class ZalnotorObjectFactoryTypeAttribute : Attribute
    {
		private string m_type;

		public string Type
		{
			get { return m_type; }
		}
        
        public ZalnotorObjectFactoryTypeAttribute(string type)
        {
            if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			if (type == String.Empty)
			{
				throw new ArgumentException("type");
			}

			m_type = type;
        }
    }

	/// <summary>
	/// Finds the factory assembly for the configured panel version and remembers the factory type,
	/// so later calls only create a new instance.
	/// </summary>
	public class MigratorZalnotorDataManager 
	{
		private const string m_migratorZalnotorDataPostfix = "ZalnotorData";
		private static Type m_factoryType;

		/// <summary>
		/// Find and initialize Zalnotor object factory object
		/// </summary>
		/// <exception cref="MigratorException"> exception occured if can not find Zalnotor data library </exception>
		/// <exception cref="MigratorException"> exception occured if can not create Zalnotor object factory </exception>
		/// <returns> Zalnotor object factory </returns>
		public static IZalnotorObjectFactory GetZalnotorObjectFactory()
		{
            
			if (m_factoryType != null)
			{
				// Each call returns a new factory object. Only the type is cached.
				return (IZalnotorObjectFactory)Activator.CreateInstance(m_factoryType);
			}
			IZalnotorObjectFactory result = getFirstInstance();
			return result;
			
		}
		private static IZalnotorObjectFactory getFirstInstance()
		{
			string migratorWorkPath = MigratorConfig.WorkDirectory;
			// check input arguments
			if ( migratorWorkPath == null )
			{
				throw new InvalidOperationException("Migrator configuration does not initialized");
			}

			if (! Directory.Exists(migratorWorkPath))
			{
				 throw new DirectoryNotFoundException(String.Format("Migrator work directory '{0}' does not exist."
				   ,migratorWorkPath
					));
			}

			Version version = MigratorConfig.ZalnotorVersion;
			if (version == null)
			{
				Logger.Logger.Debug("Zalnotor version is null. Create Empty Psa object factory!");
				// A null panel version gives an empty factory, and m_factoryType stays null, so
				// the version is checked again on every call.
				return new EmptyZalnotorObjectFactory();
			}
			
			// Major and minor are joined with no separator. For version 8.6 the mask is
			// "*ZalnotorData86*.dll", which also matches "ZalnotorData861".
			string zalnotorDataLibraryMask = String.Format("*{0}{1}{2}*.dll", m_migratorZalnotorDataPostfix, version.Major, version.Minor);
			string[] zalnotorDataLibraries = Directory.GetFiles(migratorWorkPath, zalnotorDataLibraryMask);

			foreach (string zalnotorDataLibrary in zalnotorDataLibraries)
			{
				try
				{
					Logger.Logger.Debug("MigratorZalnotorDataManager::GetZalnotorObjectFactory find Zalnotor Data file: " +
						zalnotorDataLibrary);

					/// load zalnotor data assembly
					/// check for ZalnotorObjectFactory attribute
					/// if not attribute -- find type with interface (old version ...)
					Assembly zalnotorDataAssembly = Assembly.LoadFrom(zalnotorDataLibrary);
					object[] attrs = zalnotorDataAssembly.GetCustomAttributes(typeof(ZalnotorObjectFactoryTypeAttribute),false);
					// The assembly attribute names the factory type. Assemblies without it fall
					// back to scanning types by interface name.
					if (attrs.Length > 0)
					{
						string typeName = ((ZalnotorObjectFactoryTypeAttribute)attrs[0]).Type;
						// CreateInstance returns null if the named type is not found.
						// result.GetType() then throws, and the catch below turns that into "Can
						// not create Zalnotor factory".
						IZalnotorObjectFactory result = (IZalnotorObjectFactory) zalnotorDataAssembly.CreateInstance(typeName);
						m_factoryType = result.GetType();
						return result;
					}

					Type[] types = zalnotorDataAssembly.GetTypes();
					foreach (Type type in types)
					{
						if ( type.GetInterface("IZalnotorObjectFactory") != null )
						{
							m_factoryType = type;
							return (IZalnotorObjectFactory) Activator.CreateInstance(type);
						}
					}
				}
				catch(Exception e)
				{
					FileLog.AddRawLog("MigratorZalnotorDataManager::GetZalnotorObjectFactory Error:" + e.ToString());
					// Any failure on the first matching library stops the search, so later
					// libraries are never tried.
					throw new System.ApplicationException("Can not create Zalnotor factory",e);			
				}

			}
			// Also reached when a library loads fine but has no factory attribute and no factory
			// type.
			throw new System.ApplicationException("Zalnotor factory not found!");
		}
	}
}
