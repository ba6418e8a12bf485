/*
 * Converts restored model objects into backup objects, adding PHP availability checks for hostings
 * and subdomains, service flags for domain aliases and mailbox permission restore. PHP is switched
 * off when the requested version is not installed, and the version number is then written to both
 * the warning and the admin log. A mailbox is added through the engine first, and then each of its
 * permissions goes to AddMailBoxPermission. The engine passed to the constructor must implement
 * IMigrationEngine80.
 */
using System;
using ForeignMigratorCore.Logger;


using RestoreCommon;

namespace Restore80Exp
{
    /// <summary>
    /// Implementation of select and insert requests to restore.
    /// </summary>
    public class RestoreStructure : Restore76Exp.RestoreStructure
    {
        #region Constructors
        public RestoreStructure(string clientLogin, string backupDirectory, Restore76Exp.MigrationEngine migrationEngine, IDatabaseMappingManager databaseMappingManager)
            : base(clientLogin, backupDirectory, migrationEngine, databaseMappingManager)
        {
            // The cast throws InvalidCastException if the engine does not implement
            // IMigrationEngine80.
            m_migrationEngine = (IMigrationEngine80)migrationEngine;
        }
        #endregion

        #region Overriden methods
        protected override psabackup.hosting getPsaBackupHosting(MigrModels76.Hosting hosting)
        {
            if (hosting == null)
                throw new System.ArgumentNullException("hosting");

            // Runs before the conversion so that any change it makes to hosting.php is already in
            // place when the hosting is converted.
            int setPhpResult = setPhpSettigns(hosting);
            psabackup.hosting result = Restore76Exp.MigrModel76toPsaBackup.Hosting(hosting);

            if (setPhpResult != 0)
            {
                Logger.Warning(RL.GetString(RL.WRG_DOMAIN_UNABLE_SET_PHP, setPhpResult, m_currDomain.displayName));
                Logger.Admin(RL.GetString(RL.WRG_DOMAIN_UNABLE_SET_PHP, setPhpResult, m_currDomain.displayName));
            }
            else
            {
                // The PHP version is copied only on success; on failure the result keeps the
                // version the conversion produced.
                result.m_php_version = hosting.php_version;
            }

            return result;
        }

        protected override psabackup.subdomain getPsaBackupSubdomain(MigrModels76.SubDomain subdomain)
        {
            if (subdomain == null)
                throw new System.ArgumentNullException("subdomain");

            int setPhpResult = setPhpSettigns(subdomain);
            psabackup.subdomain result = Restore76Exp.MigrModel76toPsaBackup.SubDomain(subdomain);

            if (setPhpResult != 0)
            {
                // The subdomain is named by joining its display name to the domain's, e.g. "blog"
                // and "example.com" give "blog.example.com".
                Logger.Warning(RL.GetString(RL.WRG_SUBDOMAIN_UNABLE_SET_PHP, setPhpResult, m_currSubDomain.display_name + "." + m_currDomain.displayName));
                Logger.Admin(RL.GetString(RL.WRG_SUBDOMAIN_UNABLE_SET_PHP, setPhpResult, m_currSubDomain.display_name + "." + m_currDomain.displayName));
            }
            else
            {
                result.m_php_version = subdomain.php_version;
            }

            return result;
        }

        protected override psabackup.domain_alias getPsaBackupDomainAlias(MigrModels76.DomainAlias domainAlias)
        {
            if (domainAlias == null)
                throw new System.ArgumentNullException("domainAlias");

            psabackup.domain_alias alias = Restore76Exp.MigrModel76toPsaBackup.DomainAlias(domainAlias);

            // for Zalnotor 8.0 and after:
            bool webServiceSet = domainAlias.web != null && domainAlias.web != string.Empty;
            bool ftpServiceSet = domainAlias.ftp != null && domainAlias.ftp != string.Empty;
            bool mailServiceSet = domainAlias.mail != null && domainAlias.mail != string.Empty;

            // Explicit service flags override the type. Example: web empty, ftp "TRUE" and mail
            // "false" give web "true" and mail "false". If none of the three is given, the
            // converted flags and type stay, and AddDomainAlias derives the flags from the type.
            if (webServiceSet || ftpServiceSet || mailServiceSet)
            {
                if (mailServiceSet && domainAlias.mail.ToLower() == "true")
                {
                    alias.m_mail = "true";
                }
                else
                {
                    alias.m_mail = "false";
                }

                if ((webServiceSet && domainAlias.web.ToLower() == "true") || (ftpServiceSet && domainAlias.ftp.ToLower() == "true"))
                {
                    alias.m_web = "true";
                }
                else
                {
                    alias.m_web = "false";
                }

                // Clearing the type stops AddDomainAlias from overwriting these explicit flags
                // with values derived from the type.
                alias.m_type = null;
            }

            alias.m_status = domainAlias.status;

            return alias;
        }

        protected override bool isComplexSubdomainNameSupport()
        {
            return true;
        }

        protected override bool beginAddMailBox()
        {
            psabackup.mail mail = Restore76Exp.MigrModel76toPsaBackup.MailBox(m_currMailBox);
            psabackup.account account = (m_currMailBox.account == null) ? null : Restore76Exp.MigrModel76toPsaBackup.Account(m_currMailBox.account);

            // On failure the current mailbox is cleared and none of its permissions are restored.
            if (!m_migrationEngine.AddMail(ForeignMigratorCore.ObjectMigrationStage.BEFORE_ADD, mail, account))
            {
                Logger.Warning(string.Format("InplaceRestoreEngine.AddMail {0} failed (returns false)", mail.m_mail_name));
                m_currMailBox = null;
                return false;
            }
            
            // Restore permissions
            psabackup.permission[] permissions = Restore76Exp.MigrModel76toPsaBackup.Permissions(m_currMailBox);
            // A failed permission is only logged; the mailbox still counts as added.
            foreach (psabackup.permission perm in permissions)
            {
                if (!m_migrationEngine.AddMailBoxPermission(perm))
                {
                    Logger.Warning("InplaceRestoreEngine.AddMailBoxPermission failed. Mailbox: " + mail.m_mail_name);
                }
            }
            
            return true;
        }
        #endregion

        #region Support methods
        /// <summary>
        /// Returns 0 on success or when PHP is off. Otherwise it switches PHP off and returns the
        /// missing version, 4 or 5. Example: php "true" with php_version "5" and PHP 5 not
        /// installed sets php to "false" and returns 5. An empty php value becomes "false" and
        /// returns 0. Versions other than "4" or "5" return 0 with php unchanged.
        /// </summary>
        int setPhpSettigns(MigrModels76.HostingBase hosting)
        {
            if (hosting == null)
                throw new System.ArgumentNullException("hosting");

            // Check for empty
            if (hosting.php == null || hosting.php == string.Empty || hosting.php.ToLower() == "false")
            {
                hosting.php = "false";
            }
            else if ((hosting.php_version == "4") && (!RestoreCommon.ZalnotorPHPSettings.Php4Installed))
            {
                hosting.php = "false";
                return 4;
            }
            else if ((hosting.php_version == "5") && (!RestoreCommon.ZalnotorPHPSettings.Php5Installed))
            {
                hosting.php = "false";
                return 5;
            }

            // Success
            return 0;
        }
        #endregion

        /// <summary>
        /// m_migrationEngine cast to IMigrationEngine80.
        /// </summary>
        protected IMigrationEngine80 m_migrationEngine;
    }    
}
