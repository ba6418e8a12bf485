/*
 * AAAA record whose address stays a string; the trailing semicolon adds an empty part whose spaces
 * Trim removes.
 */
namespace DNSMigrMng.DnsRecords
{
    public class AAAARecord : DnsRecord
    {
        public string IPV6Adress;

        public AAAARecord(string Name) : base(Name, DnsRecordType.AAAA)
        {
        }

        public override string GetStdFormatString()
        {
            return "IPV6Adress;";
        }

    }
}
