/*
 * Abstract base for typed DNS records whose data lives in public fields of subclasses. Each
 * subclass returns a semicolon-separated format string naming its fields in output order. SetValue
 * fills a field by name through reflection, converting the text to the field's type, and ToString
 * walks the format to build a zone-file style line. The static constructor maps each DnsRecordType
 * name to a subclass named after it, which GetDnsRecordType hands back.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace DNSMigrMng
{
    public abstract class DnsRecord
    {
        private DnsRecordType m_type;
        private string m_name;
        /// <summary>
        /// Lowercase type name mapped to its record class, or to null when no usable class exists.
        /// </summary>
        private static Hashtable m_enumvalues;
        /// <summary>
        /// Null means no class: ToString leaves the slot blank and DnsDumper writes no class
        /// attribute.
        /// </summary>
        private string m_class = null;

        public abstract string GetStdFormatString();

        protected DnsRecord(string Name, DnsRecordType RecordType)
        {
            // Enum.IsDefined rejects integers cast to DnsRecordType that match no named value.
            if (!Enum.IsDefined(typeof(DnsRecordType), RecordType))
            {
                throw new ArgumentOutOfRangeException("RecordType");
            }
            m_name = Name;
            m_type = RecordType;
        }

        public DnsRecordType RecordType
        {
            get { return m_type; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string GetNameToFDQN(DnsZone zone)
        {
            return DnsZone.NameToFDQN(Name, zone);
        }

        /// <summary>
        /// Matches public fields by exact, case-sensitive name and returns false when none matches;
        /// parse and conversion errors propagate to the caller.
        /// </summary>
        public virtual bool SetValue(string FieldName, string Value)
        {
            if (FieldName == null)
            {
                throw new ArgumentNullException("FieldName");
            }
            if (FieldName == String.Empty)
            {
                throw new ArgumentException("FieldName");
            }

            foreach (FieldInfo field in GetType().GetFields())
            {
                if (field.Name == FieldName)
                {
                    if (field.FieldType == typeof(TTLValue))
                    {
                        field.SetValue(this, new TTLValue(Value));
                    }
                    else if (field.FieldType == typeof(System.Net.IPAddress))
                    {
                        field.SetValue(this, System.Net.IPAddress.Parse(Value));
                    }
                    else
                    {
                        // A 0x prefix is converted to decimal only for fields whose TypeCode lies
                        // strictly between Byte and Int64, that is Int16, UInt16, Int32 and
                        // UInt32; for a UInt16 field "0x1F" becomes "31" and then 31, while other
                        // types receive the text unchanged.
                        if (Value.Trim().ToLower().StartsWith("0x"))
                        {
                            TypeCode code = Type.GetTypeCode(field.FieldType);
                            if (code > TypeCode.Byte && code < TypeCode.Int64)
                            {
                                Value = long.Parse(Value.Trim().Substring(2), NumberStyles.HexNumber).ToString();
                            }
                        }
                        field.SetValue(this, Convert.ChangeType(Value, field.FieldType));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the record's own format with no owner zone, so the short name is written along with
        /// TTL, class and header.
        /// </summary>
        public string ToDnsString()
        {
            return ToString(GetStdFormatString(), null, true, true, true);
        }

        public string ToDnsString(DnsZone owner, bool writeDefaultTTL, bool writeClass, bool writeHeader)
        {
            return ToString(GetStdFormatString(), owner, writeDefaultTTL, writeClass, writeHeader);
        }

        public virtual string ToString(string Format, DnsZone owner, bool writeDefaultTTL, bool writeClass, bool writeHeader)
        {
            if (Format == null)
            {
                throw new ArgumentNullException("Format");
            }

            // First pass: look up the value of every part that names a field.
            string[] parts = Format.Split(';');
            string[] values = new string[parts.Length];
            string ttl = null;

            for (int i = 0; i < parts.Length; i++)
            {
                if (IsName(parts[i]))
                {
                    string fieldName = parts[i];
                    foreach (FieldInfo field in GetType().GetFields())
                    {
                        if (fieldName == field.Name)
                        {
                            object value = field.GetValue(this);
                            if (value != null)
                            {
                                values[i] = value.ToString();
                            }
                            break;
                        }
                        // A public field named TTL supplies the header TTL only if GetFields
                        // reaches it before the loop breaks on a matched name.
                        if (ttl == null && field.Name == "TTL")
                        {
                            object ttlValue = field.GetValue(this);
                            if (ttlValue != null)
                            {
                                ttl = ttlValue.ToString();
                            }
                        }
                    }
                }
            }

            if (!writeDefaultTTL)
            {
                ttl = String.Empty;
            }

            string recordName = Name;
            if (owner != null)
            {
                recordName = GetNameToFDQN(owner);
            }

            string recordClass = RecordClass;
            if (!writeClass)
            {
                recordClass = String.Empty;
            }

            string result = String.Empty;
            if (writeHeader)
            {
                // Missing TTL or class leaves inner blanks that Trim does not remove: an MX record
                // named mail with no TTL field or class gives "mail   MX".
                result = String.Format("{0} {1} {2} {3}", recordName, ttl, recordClass, RecordType.ToString()).Trim();
            }

            // Second pass: a named part becomes its value, or stays as the literal part text when
            // the value is null or no field matches; "(" and ")" are copied; parts starting with
            // %% are dropped; an empty part adds only spaces, so MX preference 10 and server mx1
            // turn "mail   MX" into "mail   MX 10  mx1".
            for (int i = 0; i < parts.Length; i++)
            {
                if (IsName(parts[i]))
                {
                    if (values[i] != null)
                    {
                        result += String.Format(" {0} ", values[i]);
                    }
                    else
                    {
                        result += String.Format(" {0} ", parts[i]);
                    }
                }
                else if (!parts[i].StartsWith("%%"))
                {
                    result = result + ' ' + parts[i] + ' ';
                }
            }

            return result.Trim();
        }

        /// <summary>
        /// A field name is any non-empty part that is neither a %% marker nor a parenthesis.
        /// </summary>
        public static bool IsName(string value)
        {
            return value != null && value != String.Empty && !value.StartsWith("%%") && value != "(" && value != ")";
        }

        public string RecordClass
        {
            get { return m_class; }
            set { m_class = value; }
        }

        /// <summary>
        /// For every enum name except Unknown, looks up DNSMigrMng.DnsRecords.{name}Record in this
        /// assembly, ignoring case. Abstract types and non-DnsRecord types are stored as
        /// null, so callers get null for them too.
        /// </summary>
        static DnsRecord()
        {
            m_enumvalues = new Hashtable();
            foreach (string typeName in Enum.GetNames(typeof(DnsRecordType)))
            {
                if (typeName != DnsRecordType.Unknown.ToString())
                {
                    Type recordType = typeof(DnsRecord).Assembly.GetType(String.Format("DNSMigrMng.DnsRecords.{0}Record", typeName), false, true);
                    if (recordType != null)
                    {
                        if (recordType.IsAbstract || !recordType.IsSubclassOf(typeof(DnsRecord)))
                        {
                            recordType = null;
                        }
                    }
                    // Keys are lowercased so lookups match any casing; names with no usable class
                    // are still added, mapped to null.
                    m_enumvalues.Add(typeName.ToLower(), recordType);
                }
            }
        }

        public static Type GetDnsRecordType(DnsRecordType DnsRecordType)
        {
            return GetDnsRecordType(DnsRecordType.ToString());
        }

        public static Type GetDnsRecordType(string DnsRecordType)
        {
            // A null name, or one not in the table such as Unknown, yields null.
            if (DnsRecordType != null && m_enumvalues.ContainsKey(DnsRecordType.ToLower()))
            {
                return (Type)m_enumvalues[DnsRecordType.ToLower()];
            }
            return null;
        }
    }
}
