using System;
using System.Collections;

namespace DNSMigrMng
{
	/// <summary>
	/// Reads back the one-line text that DnsRecord.ToDnsString writes: the name, an optional TTL,
	/// an optional class, the type, then the fields in GetStdFormatString order. Tokens are
	/// separated by white space; a quoted string is one token. The field after "%%END", and the
	/// last field of the format, take the rest of the line.
	/// </summary>
	public class DnsStringReader
	{
		private static readonly string[] m_classes = { "IN", "CS", "CH", "HS" };

		public static DnsRecord DnsRecordFromStdString(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			ArrayList starts = new ArrayList();
			ArrayList tokens = new ArrayList();
			for (int i = 0; i < text.Length; )
			{
				if (Char.IsWhiteSpace(text[i]))
				{
					i++;
					continue;
				}
				int start = i;
				bool quoted = false;
				while (i < text.Length && (quoted || !Char.IsWhiteSpace(text[i])))
				{
					if (text[i] == '"' && (i == start || text[i - 1] != '\\'))
						quoted = !quoted;
					i++;
				}
				starts.Add(start);
				tokens.Add(text.Substring(start, i - start));
			}
			if (tokens.Count < 2)
				throw new FormatException(String.Format("Bad DNS record '{0}'", text));

			string ttl = null;
			string recordClass = null;
			int next = 1;
			while (next < tokens.Count && DnsRecord.GetDnsRecordType((string)tokens[next]) == null)
			{
				if (Array.IndexOf(m_classes, ((string)tokens[next]).ToUpper()) >= 0)
					recordClass = (string)tokens[next];
				else
					ttl = (string)tokens[next];
				next++;
			}
			if (next == tokens.Count)
				throw new FormatException(String.Format("Unknown DNS record type in '{0}'", text));

			DnsRecord record = (DnsRecord)Activator.CreateInstance(DnsRecord.GetDnsRecordType((string)tokens[next]), new object[] { tokens[0] });
			next++;
			record.RecordClass = recordClass;
			if (ttl != null)
				record.SetValue("TTL", ttl);

			string[] parts = record.GetStdFormatString().Split(';');
			int last = parts.Length - 1;
			while (last >= 0 && parts[last] == String.Empty)
				last--;
			bool rest = false;
			for (int p = 0; p <= last && next < tokens.Count; p++)
			{
				if (parts[p] == "%%END")
				{
					rest = true;
				}
				else if (DnsRecord.IsName(parts[p]))
				{
					if (rest || p == last)
					{
						record.SetValue(parts[p], text.Substring((int)starts[next]).Trim());
						next = tokens.Count;
					}
					else
					{
						record.SetValue(parts[p], (string)tokens[next++]);
					}
				}
				else if (parts[p] != String.Empty && parts[p] == (string)tokens[next])
				{
					next++;
				}
			}
			return record;
		}
	}
}
