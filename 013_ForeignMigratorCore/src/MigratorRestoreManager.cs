/*
 * Finds restore plug-ins for a given version. GetRestoreAssemblies scans the configured work
 * directory for DLLs whose names carry the Restore postfix plus the version's major and minor
 * numbers, and keeps those with a type implementing an interface named IMigratorRestore.
 * GetRestoreManagers creates an instance of every such type, and GetRestoreManager returns the
 * first instance that accepts a dump format. Load and creation errors are logged for each library
 * or assembly, and the scan goes on.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Xml.Serialization;

using ForeignMigratorCore;

namespace ForeignMigratorCore
{
	public class MigratorRestoreManager 
	{
		/// <summary>
		/// Forms the file-name mask together with the version digits in GetRestoreAssemblies.
		/// </summary>
		public const string MigratorRestorePostfix = "Restore";

		/// <summary>
		/// Get all restore managers for specified restore version
		/// </summary>
		/// <param name="restoreVersion"> version of Zalnotor, which can be restored by returned restore managers </param>
		/// <returns>restore manager instances</returns>
		public static IMigratorRestore[] GetRestoreManagers(Version restoreVersion)
		{
			if ( restoreVersion == null ) 
			{
				throw new ArgumentNullException("restoreVersion");
			}

			ArrayList migratorRestoreManagers = new ArrayList();

			// find all assemblies in migrator work folder with correct restore manager postfix and Zalnotor version
			Assembly[] assemblies = GetRestoreAssemblies(restoreVersion);

			foreach (Assembly assembly in assemblies)
			{
				try
				{
					// If one assembly fails here or in CreateInstance, instances already added
					// from it stay in the list and the loop moves to the next assembly.
					Type[] types = assembly.GetTypes();
					foreach (Type type in types)
					{
						if ( type.GetInterface("IMigratorRestore") != null )
						{
							IMigratorRestore migratorRestore = (IMigratorRestore) Activator.CreateInstance(type);

							migratorRestoreManagers.Add(migratorRestore);
						}
					}						
				}
				catch(Exception e)
				{
					ForeignMigratorCore.Logger.Logger.Error("MigratorRestoreManager::GetRestoreManagers Error:" +  e.ToString());
				}
			}

			// Empty when no library matched or every assembly failed.
			return (IMigratorRestore[]) migratorRestoreManagers.ToArray(typeof(IMigratorRestore));
		}

		/// <summary>
		/// Creates each candidate type in turn and returns the first instance whose
		/// IsDumpFormatSupported accepts the id and version, so file order from Directory.GetFiles
		/// decides between several matches.
		/// </summary>
		public static IMigratorRestore GetRestoreManager(Version restoreVersion, string dumpFormatId, Version dumpFormatVersion)
		{
			if ( restoreVersion == null ) 
			{
				throw new ArgumentNullException("restoreVersion");
			}

			if ( dumpFormatId == null ) 
			{
				throw new ArgumentNullException("dumpFormatId");
			}

			if ( dumpFormatVersion == null ) 
			{
				throw new ArgumentNullException("dumpFormatVersion");
			}

			// find all assemblies in migrator work folder with correct restore manager postfix and Zalnotor version
			Assembly[] assemblies = GetRestoreAssemblies(restoreVersion);

			foreach (Assembly assembly in assemblies)
			{
				try
				{
					Type[] types = assembly.GetTypes();
					foreach (Type type in types)
					{
						if ( type.GetInterface("IMigratorRestore") != null )
						{
							IMigratorRestore migratorRestore = (IMigratorRestore) Activator.CreateInstance(type);

							// Instances that decline the format are discarded; one is created for
							// every candidate type tried.
							if (migratorRestore.IsDumpFormatSupported(dumpFormatId,dumpFormatVersion))
							{
								ForeignMigratorCore.Logger.Logger.Info( String.Format("MigratorRestoreManager::GetRestoreManager got Restore Manager for DumpFormatId ({0}), Version ({1}) : ({2})"
											,dumpFormatId
											,dumpFormatVersion
											,assembly.FullName));
								return migratorRestore;
							}
						}
					}
				}
				catch(Exception e)
				{
					// Errors only skip the current assembly, so one faulty plug-in does not stop
					// the search.
					ForeignMigratorCore.Logger.Logger.Error("MigratorRestoreManager::GetRestoreManager Error:" +  e.ToString());
				}
			}
			// Reached when no library exists for the version or no instance supports the format;
			// callers must handle null.
			return null;
		}

		public static Assembly[] GetRestoreAssemblies(Version restoreVersion)
		{

			if (restoreVersion == null)
            {
		        throw new ArgumentNullException("restoreVersion");                
			}
		    
			ArrayList assemblies = new ArrayList();

			// get path to migrator working folder
			string migratorWorkPath = MigratorConfig.WorkDirectory;
			// check input arguments
			if ( migratorWorkPath == null )
			{
				throw new InvalidOperationException("Migrator configuration does not initialized");
			}

			// A missing work directory is an error here rather than an empty result.
			if (! Directory.Exists(migratorWorkPath))
			{
				throw new DirectoryNotFoundException(String.Format("Migrator work directory '{0}' does not exist."
					   ,migratorWorkPath
					 ));
			}
			// get path to migrator restore libraries
            string zalnotorRestoreLibraryMask = String.Format("*{0}{1}{2}*.dll", MigratorRestorePostfix, restoreVersion.Major,restoreVersion.Minor);
			// For restoreVersion 8.6 the mask is "*Restore86*.dll". Major and minor are joined
			// with no separator, so it also matches a name containing "Restore861". Only the top
			// level of the work directory is searched.
			string[] restoreLibraries = Directory.GetFiles(migratorWorkPath, zalnotorRestoreLibraryMask);

			foreach (string restoreLibrary in restoreLibraries)
			{
				try
				{
					Assembly restoreAssembly = Assembly.LoadFrom(restoreLibrary);
					// check is IMigratorRestore interface supported by assembly types
					Type[] types = restoreAssembly.GetTypes();
					foreach (Type type in types)
					{
						// Matching is by interface name through GetInterface, not by a Type
						// object.
						if ( type.GetInterface("IMigratorRestore") != null )
						{
							// The assembly is added once for each type in it that matches.
							assemblies.Add(restoreAssembly);
						}
					} 
				}
				catch(Exception e)
				{
					// A library that cannot be loaded or inspected is logged and left out of the
					// result.
					ForeignMigratorCore.Logger.Logger.Error("MigratorRestoreManager::GetRestoreAssemblies Error:" +  e.ToString());
				}
			}
			return (Assembly[]) assemblies.ToArray(typeof(Assembly));
		}
	}
}
