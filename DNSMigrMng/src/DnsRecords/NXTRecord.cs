/*
 * NXT record; ToString skips the %%END part and never treats it as a field, so only NextDomainName
 * and RRBitMap are written.
 */
namespace DNSMigrMng.DnsRecords
{
    public class NXTRecord : DnsRecord
    {
        public string NextDomainName;
        public string RRBitMap;

        public NXTRecord(string Name) : base (Name,DnsRecordType.NXT)
        {
        }

        public override string GetStdFormatString()
        {
            return "NextDomainName;%%END;RRBitMap";
        }
    }
}
