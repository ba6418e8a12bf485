/*
 * SIG record with nine fields written in the format string's order; the UInt16 fields accept 0x
 * hex through SetValue, OriginalTTL goes through TTLValue, and Expiration and TimeSigned stay raw
 * strings.
 */
using System;

namespace DNSMigrMng.DnsRecords
{
    public class SIGRecord : DnsRecord
    {
        public string RType;
        public UInt16 Algoritm;
        public UInt16 Labels;
        public TTLValue OriginalTTL;
        public string Expiration;
        public string TimeSigned;
        public UInt16 FootPrint;
        public string SignerName;
        public string Signature;

        public SIGRecord(string Name) : base(Name,DnsRecordType.SIG)
        {
        }

        public override string GetStdFormatString()
        {
            return "RType;Algoritm;Labels;OriginalTTL;Expiration;TimeSigned;FootPrint;SignerName;Signature";
        }
    }
}
