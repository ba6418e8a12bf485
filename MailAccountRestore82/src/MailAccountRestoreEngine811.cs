/*
 * Deletes a mail domain by running the external mailmng utility, and picks the mail migration
 * engine from RestoreManager based on whether the dump's connection is in-place.
 */
using System;
using ForeignMigratorCore;
using RestoreCommon;
using Restore82Exp;
using MailAccountRestoreBase;
using Util = psacommon.ExecUtils;

namespace MailAccountRestore82
{
    public class MailAccountRestoreEngine811 : MailAccountRestoreEngineBase
    {
        protected override void doDeleteMailDomain(string domain)
        {
            // The option and the domain name are escaped together as one argument.
            Util.ExecResult execMailManagerResult = Util.execExtUtil(
                "mailmng", "--remove-domain " + Util.escapeCmdArgument("--domain-name=" +
                domain), null, null, true, MigratorConfig.ZalnotorBinDir);
            // A nonzero exit code raises an exception carrying the utility's output.
            if (execMailManagerResult.ExitCode != 0)
                throw new System.Exception("Error while executing mailmng: " + execMailManagerResult.OutputString);
        }

        protected override MailMigrationEngine CreateMailMigrationEngine(DumpDescription dumpDesc)
        {
            return new RestoreManager().GetMigrationEngine(dumpDesc.m_ConnectionParameters.IsInplace);
        }
    }
}
