/*
 * A record whose IPAddress SetValue parses with IPAddress.Parse; its TTL field can supply the
 * header TTL in ToString.
 */
namespace DNSMigrMng.DnsRecords
{
    public class ARecord : DnsRecord
    {
        public TTLValue TTL;
        public System.Net.IPAddress IPAddress;

        public ARecord(string Name) : base(Name, DnsRecordType.A)
        {
        }

        public override string GetStdFormatString()
        {
            return "IPAddress";
        }
    }
}
