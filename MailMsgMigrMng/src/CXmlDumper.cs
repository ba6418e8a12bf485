/*
 * Writes a mail dump as XML by filling in CDumper's account-begin, account-end and per-message
 * hooks, each delegating to DumpWriter-based writers.
 */
using ForeignMigratorCore;

namespace MailMsgMigrMng
{
    public class CXmlDumper : CDumper
    {
        public CXmlDumper(DumpDescription DumpDescription)
            : base(DumpDescription)
        {

        }

        protected override void doBeginDumpAccount(CMailAccount MailAccount)
        {
            CMailAccount.WriteMailAccount(MailAccount, this.DumpWriter, false);
        }
        protected override void doEndDumpAccount()
        {
            // Ends the innermost open XML element, so begin and end calls for an account must stay
            // matched in order.
            this.DumpWriter.WriteEndElement();
        }

        protected override void doDumpMessage(CMailMessage Message)
        {
            CMailMessage.WriteMailMessage(Message, this.DumpWriter);
        }

    }
}
