/*
 * RT record: UInt16 Preference, accepting 0x hex through SetValue, then IntermediateHost.
 */
using System;

namespace DNSMigrMng.DnsRecords
{
    public class RTRecord : DnsRecord
    {
        public UInt16 Preference;
        public string IntermediateHost;

        public RTRecord(string Name) : base(Name,DnsRecordType.RT)
        {

        }

        public override string GetStdFormatString()
        {
            return "Preference;IntermediateHost";
        }
    }
}
