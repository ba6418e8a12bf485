/*
 * SRV record written as Priority, Weight, Port and Target, all UInt16 except Target and accepting
 * 0x hex through SetValue. Service and Protocol split the owner name on dots instead of reading
 * fields.
 */
using System;

namespace DNSMigrMng.DnsRecords
{
    public class SRVRecord : DnsRecord
    {
        public TTLValue TTL;
        public UInt16 Priority;
        public UInt16 Weight;
        public UInt16 Port;
        public string Target;

        public SRVRecord(string Name) : base(Name,DnsRecordType.SRV)
        {
        }

        public override string GetStdFormatString()
        {
            return "Priority;Weight;Port;Target";
        }

        /// <summary>
        /// Text before the first dot, or the whole name when it has no dot; _ldap._tcp.dc gives
        /// _ldap.
        /// </summary>
        public string Service
        {
            get
            {
                string tmp = Name;
                if (tmp!=null)
                {
                    int i = tmp.IndexOf('.');
                    if (i>=0)
                    {
                        tmp = tmp.Substring(0,i);
                    }
                }
                return tmp;
            }
        }

        /// <summary>
        /// Text between the first and second dots, or everything after the first dot when there is
        /// only one; _ldap._tcp.dc gives _tcp, and a name with no dot comes back whole.
        /// </summary>
        public string Protocol
        {
            get
            {
                string tmp = Name;
                if (tmp!=null)
                {
                    int i = tmp.IndexOf('.');
                    if (i>=0)
                    {
                        int j = tmp.IndexOf('.',i+1);
                        if (j>=0)
                        {
                            tmp = tmp.Substring(i+1,j-i-1);
                        }
                        else
                        {
                            tmp = tmp.Substring(i+1);
                        }
                    }
                }
                return tmp;
            }
        }

    }
}
