/*
 * SOA record whose format keeps "(" and ")" as literal tokens, so the data reads PrimaryServer
 * HostMaster ( SerialNumber Refresh Retry Expire DefaultTTL ). The four timer fields go through
 * TTLValue in SetValue, and SerialNumber is an int that also accepts 0x hex.
 */
using System;

namespace DNSMigrMng.DnsRecords
{
    public class SOARecord : DnsRecord
    {
        public string PrimaryServer;
        public string HostMaster;
        public int SerialNumber;
        public TTLValue Refresh;
        public TTLValue Retry;
        public TTLValue Expire;
        public TTLValue DefaultTTL;

        public SOARecord(string Name) : base(Name,DnsRecordType.SOA)
        {
        }

        public override string GetStdFormatString()
        {
            return "PrimaryServer;HostMaster;(;SerialNumber;Refresh;Retry;Expire;DefaultTTL;)";
        }

        public string HostMasterMailAddress
        {
            get
            {
                string tmp = HostMaster;
                if (tmp != null)
                {
                    // The scan starts at index 1, so a leading dot is never replaced; with no
                    // unescaped dot the text, trailing dot included, is returned unchanged.
                    for (int i=1; i< tmp.Length; i++)
                    {
                        if (tmp[i] == '.' && tmp[i-1] != '\\')
                        {
                            tmp = tmp.Substring(0,i)+'@'+tmp.Substring(i+1);
                            if (tmp.EndsWith("."))
                            {
                                tmp = tmp.Substring(0,tmp.Length-1);
                            }
                            break;
                        }
                    }
                }

                return tmp;
            }
        }
    }
}
