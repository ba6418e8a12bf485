/*
 * Callback signature that hands a handler the sending MailMigratorMng and one CMailAccount.
 */
namespace MailMsgMigrMng
{
    public delegate void OnRestoreMailAccountContent(MailMigratorMng Sender, CMailAccount account);
}
