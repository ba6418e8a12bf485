/*
 * RP record written as MboxDname then TxtDname, both held as plain strings.
 */
namespace DNSMigrMng.DnsRecords
{
    public class RPRecord : DnsRecord
    {
        public string MboxDname;
        public string TxtDname;

        public RPRecord(string Name) : base(Name, DnsRecordType.RP)
        {
        }

        public override string GetStdFormatString()
        {
            return "MboxDname;TxtDname";
        }
    }
}
