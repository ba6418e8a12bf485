/*
 * Adapts the inherited mail server provider to a server application object, mailApp, reached only
 * through late-bound reflection calls. The constructor declares support for message and account
 * backup, message restore and account checks, and the overrides supply the class name, a quota
 * conversion, a restart step and a connect before the base database check.
 */
using System.Reflection;
using hMailmailsrvprovider;
using MailMsgMigrMng;

namespace hMail3mailsrvprovider
{
    public class hMail3srvprovider : hMailsrvprovider
    {
        public hMail3srvprovider()
            :
            base(MailSrvProviderFlags.BackupMessages | MailSrvProviderFlags.BackupAccounts |
                 MailSrvProviderFlags.RestoreMessages |
                 MailSrvProviderFlags.CheckAccount)
        {
        }

        public override string IdString { get { return "hMail3"; } }
        protected override string getClassName()
        {
            return "hCOM.BaseApp";
        }
        protected override int getMailQuota(int quota)
        {
            // Integer division truncates, so 2500 becomes 2 and 999 becomes 0.
            return quota / 1000;
        }
        protected override void restartService()
        {
            var state = (int)mailApp.GetType().InvokeMember("ServiceState", BindingFlags.GetProperty, null, mailApp,
                new object[] { 1 });

            // The service is stopped and restarted only when the reported state equals 4, and any
            // other state leaves it untouched.
            if (state == 4)
            {
                mailApp.GetType().InvokeMember("Stop", BindingFlags.InvokeMethod, null, mailApp, new object[] { 1 });
                mailApp.GetType().InvokeMember("Start", BindingFlags.InvokeMethod, null, mailApp, new object[] { 1 });
            }
        }

        protected override void doCheckDb()
        {
            // Connect is called on mailApp before the base database check runs.
            mailApp.GetType().InvokeMember("Connect", BindingFlags.InvokeMethod, null, mailApp, null);
            base.doCheckDb();
        }
    }
}
