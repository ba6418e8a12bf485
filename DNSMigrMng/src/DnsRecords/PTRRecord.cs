/*
 * PTR record using the inherited Host layout, plus a helper that builds an address-style string
 * from the record name and its zone. When the name ends with the zone name, that suffix is swapped
 * for the zone's reverse name and the dot-separated labels of the result are reversed.
 */
using System;

namespace DNSMigrMng.DnsRecords
{
    public class PTRRecord : DefaultDNSRecord
    {
        public PTRRecord(string Name) : base(Name,DnsRecordType.PTR)
        {
        }

        public string GetAddresStringFromZoneName(DnsZone zone)
        {
            string TmpName=null;
            if (Name != null)
            {
                // A zone null here throws; a null Name returns null.
                if (Name.EndsWith(zone.Name))
                {
                    TmpName = Name.Substring(0,Name.Length-zone.Name.Length)+zone.GetReverseZoneName();
                    string [] NameParts = TmpName.Split('.');

                    TmpName = String.Empty;
                    // Rebuilds the labels in reverse order, so a joined name of a.b.c becomes
                    // c.b.a.
                    for (int i=1; i<= NameParts.Length;i++)
                    {
                        if (TmpName != String.Empty)
                        {
                            TmpName+='.';
                        }
                        TmpName+= NameParts[NameParts.Length-i];
                    }
                }
                else
                {
                    // Names outside the zone get the explicit reverse zone name and a dot in
                    // front, with no label reversal.
                    TmpName = zone.GetExplicitReverseZoneName()+'.'+Name;
                }
            }

            return TmpName;
        }

    }
}
