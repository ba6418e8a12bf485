/*
 * MX record: UInt16 Preference, decimal or 0x hex up to 65535 through SetValue, followed by
 * MailServer.
 */
using System;

namespace DNSMigrMng.DnsRecords
{
    public class MXRecord : DnsRecord
    {
        public UInt16 Preference;
        public string MailServer;

        public MXRecord(string Name) : base(Name,DnsRecordType.MX)
        {
        }

        public override string GetStdFormatString()
        {
            return "Preference;MailServer";
        }
    }
}
