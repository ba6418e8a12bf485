/*
 * MB record type with the host layout inherited unchanged from DefaultDNSRecord.
 */
namespace DNSMigrMng.DnsRecords
{
    public class MBRecord : DefaultDNSRecord
    {
        public MBRecord(string Name) : base(Name,DnsRecordType.MB)
        {
        }
    }
}
