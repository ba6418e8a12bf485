/*
 * Writes DNS zones as nested XML elements through the base class's DumpWriter and reads them back
 * through its DumpReader. DumpDnsZone emits one DnsZone element with a name attribute and one
 * Record child per record, whose data attribute holds the record's full ToDnsString line.
 * NextDnsZone rebuilds each record from that data attribute alone, through DnsStringReader, and
 * ReadDnsZones calls it until it returns null. The name, folder and root element properties are
 * overrides of the Dumper base.
 */
using System;
using System.Xml;
using ForeignMigratorCore;

namespace DNSMigrMng
{
    public class DnsDumper : Dumper
    {
        /// <summary>
        /// Element and attribute names shared by the writer and the reader; renaming one leaves
        /// earlier dumps unreadable by NextDnsZone.
        /// </summary>
        public const string ZONE_ELEMENT    = "DnsZone";
        public const string RECORD_ELEMENT  = "Record";
        public const string NAME_ATTR       = "name";
        public const string TYPE_ATTR       = "type";
        public const string DATA_ATTR       = "data";
        public const string CLASS_ATTR      = "class";

        public DnsDumper(DumpDescription DumpDescription) : base(DumpDescription)
        {
        }

        /// <summary>
        /// These three overrides give the Dumper base the dump's file name, its folder and the name
        /// of its root element.
        /// </summary>
        protected override string DumperFileName
        {
            get
            {
                return "DnsMigrator.xml";
            }
        }
        protected override string DumperFolder
        {
            get
            {
                return "DnsMigrator";
            }
        }
        protected override string DumperRootElement
        {
            get
            {
                return "Dump";
            }
        }
        public void DumpDnsZone(DnsZone zone)
        {
            if (zone==null)
            {
                throw new ArgumentNullException("zone");
            }

            // The try/finally pairs below keep each WriteStartElement matched by a WriteEndElement
            // even when writing an attribute throws.
            DumpWriter.WriteStartElement(ZONE_ELEMENT);
            try
            {
                DumpWriter.WriteAttributeString(NAME_ATTR,zone.Name);
                for (int i=0; i< zone.RecordsCount; i++)
                {
                    DnsRecord Rec = zone.GetDnsRecord(i);
                    DumpWriter.WriteStartElement(RECORD_ELEMENT);
                    try
                    {
                        DumpWriter.WriteAttributeString(NAME_ATTR,Rec.Name);
                        // The class attribute is written only when the record has one; name, type
                        // and data are written for every record.
                        if  (Rec.RecordClass != null)
                        {
                            DumpWriter.WriteAttributeString(CLASS_ATTR,Rec.RecordClass);
                        }
                        DumpWriter.WriteAttributeString(TYPE_ATTR,Rec.RecordType.ToString());
                        // With no owner zone, ToDnsString writes the short name, TTL, class and
                        // type header before the data, so this attribute alone is enough for
                        // DnsStringReader to rebuild the record.
                        DumpWriter.WriteAttributeString(DATA_ATTR,Rec.ToDnsString());
                    }
                    finally
                    {
                        DumpWriter.WriteEndElement();
                    }
                }
            }
            finally
            {
                DumpWriter.WriteEndElement();
            }

        }

        /// <summary>
        /// Scans forward from the reader's current node to the next DnsZone start and collects its
        /// records up to the matching end element. Returns null once the reader is exhausted. The
        /// reader stays on the end element, or moves past an empty zone element, so the next call
        /// resumes after it.
        /// </summary>
        public DnsZone NextDnsZone ()
        {
            do
            {
                // The current node is tested before any Read, so a reader already positioned on a
                // zone start is handled; after a previous call stops on a DnsZone end element,
                // this test fails and the loop reads on.
                if (DumpReader.NodeType == XmlNodeType.Element && DumpReader.Name == ZONE_ELEMENT)
                {
                    DnsZone Tmp = new DnsZone(DumpReader.GetAttribute(NAME_ATTR));
                    // An empty element has no end element to wait for, so the reader is moved past
                    // it here; otherwise the next call would find the same start element again.
                    if (DumpReader.IsEmptyElement)
                    {
                        DumpReader.Read();
                        return Tmp;
                    }
                    // Reads up to the matching DnsZone end element; child elements other than
                    // Record are passed over.
                    while (DumpReader.Read())
                    {
                        if (DumpReader.NodeType == XmlNodeType.Element)
                        {
                            if (DumpReader.Name == RECORD_ELEMENT)
                            {
                                try
                                {
                                    // Records are rebuilt from the data text only, and a null
                                    // result is skipped rather than added.
                                    DnsRecord Record = DnsStringReader.DnsRecordFromStdString(DumpReader.GetAttribute(DATA_ATTR));
                                    if (Record != null)
                                    {
                                        Tmp.AddDnsRecord(Record);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A record that fails to parse is logged and dropped, and the
                                    // loop goes on with the zone's remaining records.
                                    DnsLogger.Error("Error while reading records for zone",Tmp.Name);
                                    ForeignMigratorCore.Msc.HandleException(e, false, true);
                                }
                            }
                        }
                        else if (DumpReader.NodeType == XmlNodeType.EndElement && DumpReader.Name == ZONE_ELEMENT)
                        {
                            break;
                        }
                    }
                    // Also reached when input ends before the zone's end element, returning the
                    // records gathered so far.
                    return Tmp;
                }
            }
            while (DumpReader.Read());
            return null;
        }

        public void ReadDnsZones(DnsZones zones)
        {
            if (zones == null)
            {
                throw new ArgumentNullException("zones");
            }
            DnsZone tmp;
            // Each NextDnsZone call resumes where the last one stopped, so this loop adds every
            // remaining zone in document order.
            while ((tmp = NextDnsZone()) != null)
            {
                zones.Add(tmp);
            }
        }

        /// <summary>
        /// Accepts every non-null zone.
        /// </summary>
        public bool CanProcessZone(DnsZone zone)
        {
            return zone != null;
        }


    }
}
