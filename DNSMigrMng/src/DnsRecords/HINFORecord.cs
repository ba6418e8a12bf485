/*
 * HINFO record written as CPU then OS, both stored and written as plain strings.
 */
namespace DNSMigrMng.DnsRecords
{
    public class HINFORecord : DnsRecord
    {
        public string CPU;
        public string OS;

        public HINFORecord(string Name) : base(Name,DnsRecordType.HINFO)
        {
        }

        public override string GetStdFormatString()
        {
            return "CPU;OS";
        }
    }
}
