/*
 * WKS record; Address goes through IPAddress.Parse, and ToString drops the %%END marker and the
 * trailing empty part while still writing ServiceMap.
 */
namespace DNSMigrMng.DnsRecords
{
    public class WKSRecord : DnsRecord
    {
        public System.Net.IPAddress Address;
        public string Protocol;
        public string ServiceMap;

        public WKSRecord(string Name) : base(Name,DnsRecordType.WKS)
        {
        }

        public override string GetStdFormatString()
        {
            return "Address;Protocol;%%END;ServiceMap;";
        }
    }
}
