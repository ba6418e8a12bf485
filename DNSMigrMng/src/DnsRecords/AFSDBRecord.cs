/*
 * AFSDB record written as SubType then Host; being short, SubType also accepts 0x hex through
 * SetValue.
 */
namespace DNSMigrMng.DnsRecords
{
    public class AFSDBRecord : DnsRecord
    {
        public short SubType;
        public string Host;

        public AFSDBRecord(string Name) : base(Name, DnsRecordType.AFSDB)
        {
        }

        public override string GetStdFormatString()
        {
            return "SubType;Host";
        }
    }
}
