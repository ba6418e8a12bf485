/*
 * NS record type with the host layout inherited unchanged from DefaultDNSRecord.
 */
namespace DNSMigrMng.DnsRecords
{
    public class NSRecord : DefaultDNSRecord
    {
        public NSRecord(string Name) : base(Name,DnsRecordType.NS)
        {
        }
    }
}
