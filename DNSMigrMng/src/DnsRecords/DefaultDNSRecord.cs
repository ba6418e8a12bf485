/*
 * Shared layout for record types whose data is one Host value plus a TTL field. CNAMERecord and
 * the other subclasses of it add nothing but their fixed record type.
 */
namespace DNSMigrMng.DnsRecords
{
    public class DefaultDNSRecord : DnsRecord
    {
        public TTLValue TTL;
        public string Host;

        protected DefaultDNSRecord(string Name, DnsRecordType RecordType) : base(Name, RecordType)
        {

        }

        public override string GetStdFormatString()
        {
            return "Host";
        }
    }
    public class CNAMERecord : DefaultDNSRecord
    {
        public CNAMERecord(string Name) : base(Name, DnsRecordType.CNAME)
        {
        }
    }
}
