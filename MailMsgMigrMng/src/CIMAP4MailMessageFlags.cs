/*
 * Bit flags for a mail message's state; each value is a distinct bit, so they combine.
 */
using System;

namespace MailMsgMigrMng
{
    [Flags]
    public enum CIMAP4MailMessageFlags
    {
        None = 0x0,
        Seen = 0x01,
        Answered = 0x02,
        Flagged = 0x04,
        Draft = 0x08,
        Deleted=0x10
    }
}
