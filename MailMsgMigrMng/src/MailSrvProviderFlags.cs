/*
 * Capability bits a mail server provider can combine; OptimalFlags joins bits 1, 2 and 4, giving
 * value 7.
 */
using System;

namespace MailMsgMigrMng
{
    [Flags]
    public enum MailSrvProviderFlags
    {
        BackupMessages = 0x0001,//1
        RestoreMessages = 0x0002,//2
        BackupAccounts = 0x0004,//4
        RestoreAccounts = 0x0008,//8
        CheckAccount = 0x0010,// 16

        OptimalFlags = BackupMessages | RestoreMessages | BackupAccounts
    }
}
