/*
 * Extends the Restore811Exp utilities executor so ExecCFMng runs the CFMng utility with
 * --update-dsns once per domain id, and skips it with a warning when ColdFusion is not installed.
 */
using System.Collections;
using ForeignMigratorCore;
using Logger = ForeignMigratorCore.Logger;
using RestoreCommon;

namespace Restore82Exp
{
    public class ZalnotorUtilsExecutor: Restore811Exp.ZalnotorUtilsExecutor, IZalnotorUtilsExecutor
    {
        public ZalnotorUtilsExecutor(bool forInplace) : base(forInplace)
        {   
        }

        public override void ExecCFMng(IList domainIDs)
        {
            try
            {
                if (!m_env.ComponentInstalled(Constants.ColdFusionComponentName))
                {
                    Logger.Logger.Warning("ColdFusion is not installed on the Zalnotor server so CFMng.exe invocation will be skipped");
                    return;
                }

                // Errors are both recorded and ignored, which makes them visible in the report
                // without aborting.
                try
                {
                    // Each id is passed as an escaped --domain-id argument; the first failure ends
                    // the loop, so the remaining ids are not processed.
                    foreach (string domainID in domainIDs)
                        m_env.execUtil("CFMng", "--update-dsns " + psacommon.ExecUtils.escapeCmdArgument("--domain-id=" + domainID));
                }
                catch (System.Exception e)
                {
                    Logger.Logger.RegisterError(e);
                    Logger.Logger.IgnoreError(e);
                }
            }
            catch (System.Exception e)
            {
                // Errors from the installation check are only ignored, not registered.
                Logger.Logger.IgnoreError(e);
            }
        }
    }
}
