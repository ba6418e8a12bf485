/*
 * Base class and loader for DNS restore plug-ins. Its static constructor reads the DNS platform
 * settings and loads the DNS providers once, before the type is first used, so both are ready
 * before the factory or any restore runs. GetDnsRestoreEngine finds and caches one concrete
 * subclass from matching assemblies in the work directory, and RestoreDns runs that subclass's
 * doRestoreDns.
 */
using System;
using System.IO;
using System.Reflection;

using ForeignMigratorCore;
using DNSMigrMng;
using Logger = ForeignMigratorCore.Logger;

namespace SolveTo {
    #region DnsRestoreEngine

    /// <summary>
    /// Class encapsulate logic for Dns restore.
    /// </summary>
    public abstract class DnsRestoreEngine {
        #region Constants
        private const string DnsRestoreEngineFilePrefix = "DnsRestorer";
        #endregion Constants

        #region Fields
        /// <summary>
        /// Cached engine shared by all callers. It stays null until a scan succeeds, so a failed
        /// scan is repeated on the next call.
        /// </summary>
        private static DnsRestoreEngine m_dnsRestoreEngine = null;
        #endregion Fields

        #region Static members
        static DnsRestoreEngine() {
            // A null configuration leaves DnsMigratorConfig unchanged; the providers are loaded in
            // both cases.
            string config = ForeignMigratorEngineCore.Configuration.PlatformsConfig.GetConfig("{6DAC333E-0198-48ad-B3AB-D7B0E2F05F8C}");
            DnsLogger.Info("DnsRestoreEngine.SetPlatformConfig", config);
            if (config != null)
                DnsMigratorConfig.ReadConfig(config);

            DNSProvider.LoadProviders(null, true);
        }
        #endregion Static members
        #region Ctor
        /// <summary>
        /// Constructor.
        /// Do nothing here.
        /// </summary>
        public DnsRestoreEngine() { }
        #endregion Ctor
        #region Methods
        public ForeignMigratorCore.RestoreManager.RestoreResults RestoreDns(
            ForeignMigratorCore.DumpDescription dumpDesc,
            string SelectedDomains) {
            try {
                // Unlike the database engine, errors here are reported and then rethrown, so the
                // caller must catch them. DefaultRestoreHelper does this for each dump subfolder.
                return doRestoreDns(dumpDesc, SelectedDomains);
            }
            catch (Exception e) {
                Msc.HandleException(e, false, true);
                throw e;
            }
        }

        /// <summary>
        /// Restore DNS data.
        /// </summary>
        /// <remarks>
        /// Template method.
        /// </remarks>
        /// <param name="dumpDesc">Dump descriptor.</param>
        /// <param name="SelectedDomains">List of selected domains.</param>
        /// <returns>Dns Restore results.</returns>
        protected abstract ForeignMigratorCore.RestoreManager.RestoreResults doRestoreDns(
            ForeignMigratorCore.DumpDescription dumpDesc,
            string SelectedDomains);
        #endregion
        #region Factory
        public static DnsRestoreEngine GetDnsRestoreEngine() {
            if (m_dnsRestoreEngine == null) {
                Version v = MigratorConfig.DefaultZalnotorVersion;
                // Searches MigratorConfig.WorkDirectory, e.g. version 4.2 gives
                // "DnsRestorer42*.dll". Files that fail to load are ignored through IgnoreError,
                // and the break only ends the type scan of the current assembly, so a later match
                // replaces the cached engine.
                string pattern = string.Format("{0}{1}{2}*.dll", DnsRestoreEngineFilePrefix, v.Major, v.Minor);
                string[] files = Directory.GetFiles(MigratorConfig.WorkDirectory, pattern);
                foreach (string file in files) {
                    try {
                        Assembly assembly = AssemblyLoader.LoadAssembly(file);
                        foreach (Type type in assembly.GetTypes()) {
                            if (!type.IsAbstract)
                                if (type.IsSubclassOf(typeof(DnsRestoreEngine))) {
                                    m_dnsRestoreEngine = (DnsRestoreEngine)Activator.CreateInstance(type);
                                    break;
                                }
                        }    
                    }
                    catch (Exception e) {
                        Logger.Logger.IgnoreError(e);
                    }
                }
            }
            // Throws when no file yielded a non-abstract subclass, so callers never receive null.
            if (m_dnsRestoreEngine == null) {
                throw new ApplicationException("Cannot restore dns zones. Restore engine not found!");
            }
            return m_dnsRestoreEngine;
        }
        #endregion
    }
    #endregion DnsRestoreEngine
}
