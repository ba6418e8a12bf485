/*
 * X25 record holding a single PSDNAddress string, written as the record's only data.
 */
namespace DNSMigrMng.DnsRecords
{
    public class X25Record : DnsRecord
    {
        public string PSDNAddress;

        public X25Record(string Name) : base(Name,DnsRecordType.X25)
        {
        }

        public override string GetStdFormatString()
        {
            return "PSDNAddress";
        }
    }
}
