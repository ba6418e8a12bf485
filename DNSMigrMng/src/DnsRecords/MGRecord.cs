/*
 * MG record type with the host layout inherited unchanged from DefaultDNSRecord.
 */
namespace DNSMigrMng.DnsRecords
{
    public class MGRecord : DefaultDNSRecord
    {
        public MGRecord(string Name) : base(Name,DnsRecordType.MG)
        {
        }
    }
}
