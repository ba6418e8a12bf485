/*
 * KEY record of Flags, Protocol, Algorithm and Key; SetValue converts 0x hex for UInt16 Flags,
 * while the byte fields receive the text unconverted.
 */
using System;

namespace DNSMigrMng.DnsRecords
{
    public class KEYRecord : DnsRecord
    {
        public UInt16 Flags;
        public byte Protocol;
        public byte Algorithm;
        public string Key;

        public KEYRecord(string Name) : base(Name,DnsRecordType.KEY)
        {
        }

        public override string GetStdFormatString()
        {
            return "Flags;Protocol;Algorithm;Key";
        }
    }
}
