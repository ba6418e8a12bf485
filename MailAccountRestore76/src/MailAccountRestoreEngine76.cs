/*
 * Supplies the version-specific pieces of a mail account restore: removing a mail domain through
 * an external command-line utility, and creating the migration engine that carries out the
 * restore. Both are overrides of the base restore engine.
 */
using System;
using MailAccountRestoreBase;
using Restore76Exp;
using RestoreCommon;

namespace MailAccountRestore76
{
    /// <summary>
    /// Implementation of mail accounts restore for Zalnotor 7.X.
    /// </summary>
    public class MailAccountRestoreEngine76 : MailAccountRestoreEngineBase
    {
        protected override void doDeleteMailDomain(string domain)
        {
            // The whole domain-name option goes through the escaping helper as one argument, and
            // the utility runs from the configured bin directory.
            psacommon.ExecUtils.ExecResult rc = psacommon.ExecUtils.execExtUtil("mailmng", "--remove-domain " + psacommon.ExecUtils.escapeCmdArgument("--domain-name=" + domain), (string)null, (System.Collections.Hashtable)null, true , ForeignMigratorCore.MigratorConfig.ZalnotorBinDir );
            // A nonzero exit code aborts the removal, and the utility's output is put into the
            // exception message.
            if( rc.ExitCode != 0 ) throw new Exception("Error while executing mailmng: " + rc.OutputString);
        }

        protected override MailMigrationEngine CreateMailMigrationEngine(ForeignMigratorCore.DumpDescription dumpDesc)
        {
            // The in-place flag comes from the dump's connection parameters and is passed once, at
            // construction.
            return new InplaceRestoreEngine(dumpDesc.m_ConnectionParameters.IsInplace);
        }
    }
}
