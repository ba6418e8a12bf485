/*
 * Loads assemblies from files and resolves references the runtime cannot find by itself. The
 * static constructor hooks AppDomain.AssemblyResolve, so the first use of the class, even the
 * empty Init, installs the handler. LoadAssembly caches each assembly it loads in a shared list.
 * The resolver first matches the request against that list, then loads a .dll from the configured
 * folders, which adds to the list. GetAsseblyFilesByVersion separately finds files whose names
 * embed a version.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;

namespace ForeignMigratorCore
{
    public class AssemblyLoader
    {
        static private ArrayList m_assemblies;

        /// <summary>
        /// Has no body; calling it only forces the static constructor to run and register the
        /// resolver.
        /// </summary>
        static public void Init()
        {
        }

        static AssemblyLoader()
        {
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver);
		}

		/// <summary>
		/// Returns null when the file is missing or loading throws, and logs the message in that
		/// case; a successful load is appended to the list that AssemblyResolver searches.
		/// </summary>
		public static Assembly LoadAssembly(string fileName) 
		{
			if (File.Exists(fileName))
			{
				try 
				{
						Assembly asm = Assembly.LoadFrom(fileName);
						if (m_assemblies == null)
						{
							m_assemblies = new ArrayList();
						}
						m_assemblies.Add(asm);
						return asm;
				}catch(Exception e){
							Logger.Logger.Debug("AssemblyLoader::LoadAssembly failed", e.Message);				
				}
			}

			return null; 
		}


		public static string[] GetAsseblyFilesByVersion(string directory, string filenamePattern, Version version)
		{
			if(directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			if(directory == string.Empty)
			{
				throw new ArgumentException("Argument 'directory' contains empty string");
			}
			if(filenamePattern == null)
			{
				throw new ArgumentNullException("filenamePattern");
			}
			if(filenamePattern == string.Empty)
			{
				throw new ArgumentException("Argument 'filenamePattern' contains empty string");
			}
			if(version == null)
			{
				throw new ArgumentNullException("version");
			}


			for(int r = version.Revision; r >= 0 ; r --)
			{
				string[] result = FileUtils.GetFiles(directory, 
				string.Format(filenamePattern, 
				string.Format("{0}{1}{2}{3}", version.Major, version.Minor, version.Build, r))); 
				if(result.Length > 0)
					return result;
			}

			for(int b = version.Build; b >= 0 ; b --)
			{
				string[] result = FileUtils.GetFiles(directory, 
					string.Format(filenamePattern, 
						string.Format("{0}{1}{2}", version.Major, version.Minor, b)));
				if(result.Length > 0)
					return result;
			}

			return FileUtils.GetFiles(directory, string.Format(filenamePattern, 
				string.Format("{0}{1}", version.Major, version.Minor)));
		}




        private static Assembly AssemblyResolver(object sender, ResolveEventArgs args)
		{
			Assembly assembly = null;

			if (m_assemblies != null)
			{
				for (int i = 0; i < m_assemblies.Count; i++)
				{
					assembly = m_assemblies[i] as Assembly;
					// The loaded assembly's file name must equal the requested simple name.
					if (assembly != null && string.Compare(args.Name.Split(',')[0].Trim(), Path.GetFileNameWithoutExtension(assembly.CodeBase), true) == 0)
					{
						return assembly;
					}
					else
					{
						// Reset so that a miss across the whole list leaves assembly null for the
						// folder lookups below.
						assembly = null;
					}
				}
			}

			string asmName = args.Name;
			string[] asmNameArr = asmName.Split(new char[] {','});

			string libraryName = asmNameArr[0];
			if(string.Compare(Path.GetExtension(libraryName), ".dll") != 0)
				libraryName += ".dll";

			string libraryFullPath;

			// Folders are tried in order: work directory, then install directory, then the Zalnotor
			// bin directory, and the first hit is kept.
			if (assembly == null && MigratorConfig.WorkDirectory != null)
			{
				libraryFullPath = Path.Combine(MigratorConfig.WorkDirectory, libraryName);
				assembly = LoadAssembly(libraryFullPath);
			}

			if (assembly == null &&  MigratorConfig.PMMSafeInstallDir != null) 
			{
				libraryFullPath = Path.Combine(MigratorConfig.PMMInstallDir, libraryName);
				assembly = LoadAssembly(libraryFullPath);
			}

			if (assembly == null &&  MigratorConfig.ZalnotorBinDir != null) 
			{
				libraryFullPath = Path.Combine(MigratorConfig.ZalnotorBinDir, libraryName);
				assembly = LoadAssembly(libraryFullPath);
			}

			// Null when no folder yielded a loadable file.
			return assembly;
		}
    }
}
