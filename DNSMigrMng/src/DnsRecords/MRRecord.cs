namespace DNSMigrMng.DnsRecords
{
    /// <summary>
    /// Prints only the inherited Host field after the header.
    /// </summary>
    public class MRRecord : DefaultDNSRecord
    {
        public MRRecord(string Name) : base(Name,DnsRecordType.MR)
        {
        }
    }
}
