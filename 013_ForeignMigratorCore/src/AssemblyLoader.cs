/*
 * Hooks the current AppDomain's AssemblyResolve event in the static constructor. An assembly the
 * runtime cannot find is looked up first among those already loaded through LoadAssembly, then as
 * "<simple name>.dll" in the PMM install directory, then in ZalnotorBinDir. Init has an empty
 * body, but calling it runs the static constructor, so it has to be called before the first
 * resolution is needed.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Diagnostics;

using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
    public class AssemblyLoader
    {
        static AssemblyLoader()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler( AssemblyResolver );
        }

        static public void Init() { }

        /// <summary>
        /// Holds every assembly loaded by LoadAssembly. It stays null until the first successful
        /// load, which is why the resolver checks it for null.
        /// </summary>
        static ArrayList m_assemblies;

        static public Assembly LoadAssembly(string fileName)
        {
            // A missing file or a load failure both return null; a failure is only logged at debug
            // level, so callers must check the result.
            if ( File.Exists(fileName) )
            {
                try
                {
                    Assembly ass = Assembly.LoadFrom(fileName);
                    if ( m_assemblies == null )
                        m_assemblies = new ArrayList();
                    m_assemblies.Add(ass);
                    return ass;
                }
                catch (Exception e)
                {
                    Logger.Logger.Debug("AssemblyLoader::LoadAssembly failed", e.Message);
                }
            }
            return null;
        }

        static Assembly AssemblyResolver( object sender, ResolveEventArgs args)
        {                    
            Assembly ass=null;

            if ( m_assemblies != null)
            {
                for (int i=0; i < m_assemblies.Count; i++)
                {
                    ass = m_assemblies[i] as Assembly;                   
                    // An assembly matches when the requested full name contains its CodeBase file
                    // name without extension, e.g. "Core.Utils, Version=..." contains
                    // "Core.Utils".
                    if ( ass != null && args.Name.IndexOf(Path.GetFileNameWithoutExtension(ass.CodeBase)) >=0)
                        return ass;
                }
            }
            // not loaded yet, try the installation directories

            string[] infos = args.Name.Split(",".ToCharArray());

            string fileName= Path.Combine(MigratorConfig.PMMInstallDir, infos[0])+ ".dll";

            ass = LoadAssembly(fileName);

            if ( ass == null )
            {
                if(MigratorConfig.ZalnotorBinDir != null)
                {
                    fileName = Path.Combine(MigratorConfig.ZalnotorBinDir, infos[0]) + ".dll";
                    ass = LoadAssembly(fileName);
                }
            }

            // Null here tells the runtime that this handler could not resolve the assembly.
            return ass;
        }
    }
}
