/*
 * Base class and loader for FTP restore plug-ins, built the same way as the DNS one. The static
 * constructor applies the FTP platform settings and loads the FTP providers once, before the type
 * is first used. GetFtpRestoreEngine finds, creates and caches one concrete subclass from the work
 * directory. RestoreFtp runs the subclass's doRestoreFtp, reporting and then rethrowing any
 * exception.
 */
using System;
using System.IO;
using System.Reflection;

using ForeignMigratorCore;
using FTPMigrMng;
using Logger = ForeignMigratorCore.Logger;

namespace SolveTo {
    #region FtpRestoreEngine

    /// <summary>
    /// Class encapsulate logic for Ftp restore.
    /// </summary>
    public abstract class FtpRestoreEngine {
        #region Constants
        private const string FtpRestoreEngineFilePrefix = "FtpRestorer";
        #endregion Constants
        #region Fields
        /// <summary>
        /// Cached engine shared by all callers. It stays null until a scan succeeds, so each call
        /// after a failed scan searches again.
        /// </summary>
        private static FtpRestoreEngine m_ftpRestoreEngine = null;
        #endregion Fields
        #region Static members
        /// <summary>
        /// Read platform configuration and load FTP providers.
        /// </summary>
        static FtpRestoreEngine() {
            // Settings are looked up by a fixed platform key and logged. Only a non-null result is
            // applied, while the providers are loaded either way.
            string config = ForeignMigratorEngineCore.Configuration.PlatformsConfig.GetConfig("{DD37DDBC-F30D-4114-88E8-CEB4E5C35CDA}");
            FtpLogger.Info("FtpRestoreEngine.SetPlatformConfig", config);
            if (config != null) {
                FtpMigratorConfig.ReadConfig(config);
            }
            FtpProvider.LoadProviders(null, true);
        }
        #endregion Static members
        #region Ctor
        /// <summary>
        /// Constructor.
        /// Do nothing here.
        /// </summary>
        public FtpRestoreEngine() { }
        #endregion Ctor
        #region Methods
        /// <summary>
        /// Restore ftp.
        /// </summary>
        /// <param name="dumpDesc">Dump descriptor.</param>
        /// <param name="SelectedDomains">List of selected domains.</param>
        /// <returns>Ftp Restore results.</returns>
        public ForeignMigratorCore.RestoreManager.RestoreResults RestoreFtp(ForeignMigratorCore.DumpDescription dumpDesc,
            string SelectedDomains) {
            try {
                return doRestoreFtp(dumpDesc, SelectedDomains);
            }
            catch (Exception e) {
                Msc.HandleException(e, false, true);
                // The exception is rethrown after reporting, so callers must handle failures
                // themselves.
                throw e;
            }
        }
        /// <summary>
        /// Restore ftp data.
        /// </summary>
        /// <remarks>
        /// Template method.
        /// </remarks>
        /// <param name="dumpDesc">Dump descriptor.</param>
        /// <param name="SelectedDomains">List of selected domains.</param>
        protected abstract ForeignMigratorCore.RestoreManager.RestoreResults doRestoreFtp(ForeignMigratorCore.DumpDescription dumpDesc,
            string SelectedDomains);
        #endregion
        #region Factory
        public static FtpRestoreEngine GetFtpRestoreEngine() {
            if (m_ftpRestoreEngine == null) {
                Version v = MigratorConfig.DefaultZalnotorVersion;
                // The pattern uses the default version's major and minor digits, e.g. 4.2 gives
                // "FtpRestorer42*.dll". Subclasses need a public parameterless constructor for
                // Activator.CreateInstance.
                string pattern = string.Format("{0}{1}{2}*.dll", FtpRestoreEngineFilePrefix, v.Major, v.Minor);
                string[] files = Directory.GetFiles(MigratorConfig.WorkDirectory, pattern);
                foreach (string file in files) {
                    try {
                        Assembly assembly = AssemblyLoader.LoadAssembly(file);
                        foreach (Type type in assembly.GetTypes()) {
                            if (!type.IsAbstract)
                                if (type.IsSubclassOf(typeof(FtpRestoreEngine))) {
                                    m_ftpRestoreEngine = (FtpRestoreEngine)Activator.CreateInstance(type);
                                    // The break leaves only this assembly's type list. Later files
                                    // are still scanned, and a later match replaces the cached
                                    // engine.
                                    break;
                                }
                        }
                    }
                    catch (Exception e) {
                        // A file that fails to load or to list its types is passed to IgnoreError
                        // and the scan continues with the next file.
                        Logger.Logger.IgnoreError(e);
                    }
                }
            }
            // Nothing cached after the scan means there is no usable plug-in, which is reported as
            // an ApplicationException.
            if (m_ftpRestoreEngine == null) {
                throw new ApplicationException("Cannot restore ftp sites. Restore engine not found!");
            }
            return m_ftpRestoreEngine;
        }
        #endregion
    }
    #endregion FtpRestoreEngine
}
