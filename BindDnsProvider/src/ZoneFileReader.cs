using System;
using System.Collections;
using System.IO;
using System.Text;
using DNSMigrMng;

namespace BindDnsProvider
{
	/// <summary>
	/// Reads a master zone file (RFC 1035 form) into a DnsZone: ';' comments, records spanning
	/// lines inside parentheses, $ORIGIN and $TTL, a blank owner meaning the previous owner, "@"
	/// for the origin, and TTL and class in either order. Relative names (owners and the name
	/// fields of the data) become absolute, ending in a dot. Each record is then built by
	/// DnsStringReader from its standard one-line form.
	/// </summary>
	public class ZoneFileReader
	{
		/// <summary>
		/// Positions of the data fields that hold domain names, by record type.
		/// </summary>
		private static readonly Hashtable m_nameFields = new Hashtable();

		static ZoneFileReader()
		{
			foreach (string type in new string[] { "NS", "CNAME", "PTR", "MB", "MD", "MF", "MG", "MR" })
				m_nameFields[type] = new int[] { 0 };
			foreach (string type in new string[] { "MX", "AFSDB", "RT" })
				m_nameFields[type] = new int[] { 1 };
			foreach (string type in new string[] { "SOA", "MINFO", "RP" })
				m_nameFields[type] = new int[] { 0, 1 };
			m_nameFields["SRV"] = new int[] { 3 };
		}

		public static void Read(string fileName, DnsZone zone)
		{
			using (StreamReader reader = new StreamReader(fileName))
			{
				Read(reader, zone);
			}
		}

		public static void Read(TextReader reader, DnsZone zone)
		{
			string origin = zone.Name.TrimEnd('.') + ".";
			string defaultTtl = null;
			string owner = origin;
			ArrayList tokens = new ArrayList();
			bool ownerGiven = false;
			int depth = 0;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (depth == 0)
				{
					tokens.Clear();
					ownerGiven = line.Length > 0 && !Char.IsWhiteSpace(line[0]);
				}
				depth = tokenize(line, tokens, depth);
				if (depth > 0 || tokens.Count == 0)
					continue;

				string first = (string)tokens[0];
				if (first.ToUpper() == "$ORIGIN")
				{
					origin = absolute((string)tokens[1], origin);
					continue;
				}
				if (first.ToUpper() == "$TTL")
				{
					defaultTtl = (string)tokens[1];
					continue;
				}
				int next = 0;
				if (ownerGiven)
					owner = absolute((string)tokens[next++], origin);

				string ttl = defaultTtl;
				string recordClass = null;
				while (next < tokens.Count && DnsRecord.GetDnsRecordType((string)tokens[next]) == null)
				{
					string word = (string)tokens[next++];
					if (Char.IsDigit(word[0]))
						ttl = word;
					else
						recordClass = word;
				}
				if (next == tokens.Count)
					throw new FormatException(String.Format("Unknown record type in zone {0}: '{1}'", zone.Name, line));

				string type = ((string)tokens[next++]).ToUpper();
				int[] nameFields = (int[])m_nameFields[type];
				StringBuilder text = new StringBuilder();
				text.AppendFormat("{0} {1} {2} {3}", owner, ttl, recordClass, type);
				for (int i = next; i < tokens.Count; i++)
				{
					string value = (string)tokens[i];
					if (nameFields != null && Array.IndexOf(nameFields, i - next) >= 0)
						value = absolute(value, origin);
					text.Append(' ').Append(value);
				}
				zone.AddDnsRecord(DnsStringReader.DnsRecordFromStdString(text.ToString()));
			}
		}

		private static string absolute(string name, string origin)
		{
			if (name == "@")
				return origin;
			if (name.EndsWith("."))
				return name;
			return name + "." + origin;
		}

		/// <summary>
		/// Adds the words of one line (quoted strings kept whole with their quotes, comments and
		/// parentheses dropped) and returns the parenthesis depth at its end.
		/// </summary>
		private static int tokenize(string line, ArrayList tokens, int depth)
		{
			int i = 0;
			while (i < line.Length)
			{
				char c = line[i];
				if (c == ';')
					break;
				if (Char.IsWhiteSpace(c))
				{
					i++;
					continue;
				}
				if (c == '(' || c == ')')
				{
					depth += c == '(' ? 1 : -1;
					i++;
					continue;
				}
				int start = i;
				bool quoted = false;
				while (i < line.Length && (quoted || !(Char.IsWhiteSpace(line[i]) || line[i] == ';' || line[i] == '(' || line[i] == ')')))
				{
					if (line[i] == '"' && line[i - (i > start ? 1 : 0)] != '\\')
						quoted = !quoted;
					i++;
				}
				tokens.Add(line.Substring(start, i - start));
			}
			return depth;
		}
	}
}
