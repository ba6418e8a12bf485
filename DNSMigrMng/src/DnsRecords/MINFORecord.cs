/*
 * MINFO record written as RMailBox then EMailBox, both plain strings needing no conversion.
 */
namespace DNSMigrMng.DnsRecords
{
    public class MINFORecord : DnsRecord
    {
        public string RMailBox;
        public string EMailBox;

        public MINFORecord(string Name) : base(Name,DnsRecordType.MINFO)
        {
        }

        public override string GetStdFormatString()
        {
            return "RMailBox;EMailBox";
        }
    }
}
