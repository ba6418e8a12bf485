/*
 * TXT record; Text is written exactly as stored, so any quoting must already be part of the
 * string.
 */
namespace DNSMigrMng.DnsRecords
{
    public class TXTRecord : DnsRecord
    {
        public string Text;

        public TXTRecord(string Name) : base(Name,DnsRecordType.TXT)
        {
        }

        public override string GetStdFormatString()
        {
            return "Text";
        }
    }
}
