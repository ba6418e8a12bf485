/*
 * MF record type with the host layout inherited unchanged from DefaultDNSRecord.
 */
namespace DNSMigrMng.DnsRecords
{
    public class MFRecord : DefaultDNSRecord
    {
        public MFRecord(string Name) : base(Name,DnsRecordType.MF)
        {
        }
    }
}
