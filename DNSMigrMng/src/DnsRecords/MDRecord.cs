/*
 * MD record type with the host layout inherited unchanged from DefaultDNSRecord.
 */
namespace DNSMigrMng.DnsRecords
{
    public class MDRecord : DefaultDNSRecord
    {
        public MDRecord(string Name) : base(Name,DnsRecordType.MD)
        {
        }
    }
}
