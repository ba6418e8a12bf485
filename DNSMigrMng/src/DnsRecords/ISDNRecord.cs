/*
 * ISDN record; Sa starts empty rather than null, so ToString writes a blank instead of the literal
 * text Sa.
 */
using System;

namespace DNSMigrMng.DnsRecords
{
    public class ISDNRecord : DnsRecord
    {
        public string ISDNAddress;
        public string Sa = String.Empty;

        public ISDNRecord(string Name) : base(Name,DnsRecordType.ISDN)
        {
        }

        public override string GetStdFormatString()
        {
            return "ISDNAddress;Sa";
        }
    }
}
