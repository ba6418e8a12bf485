/*
 * Reads Bind configuration text word by word through CommonParser's NextWord, with
 * NoCommentStrings and NoEmptyStirng set in doInit. ReadToBindDNSWord advances to a keyword at the
 * start of a statement and skips whole brace blocks, while ReadBindConfigData collects a block's
 * words up to its matching brace.
 */
using System;
using System.IO;
using System.Text;
using ForeignMigratorCore;

namespace DNSMigrMng
{
	/// <summary>
	/// Simple parser for Bind configuration
	/// </summary>
	public class DnsParser : CommonParser
	{
		public DnsParser(string Text) : base(Text)
		{
		}

		public DnsParser(BinaryReader reader) : base(reader)
		{
		}

		public DnsParser(string Data, bool LoadFromFile) : base(Data, LoadFromFile)
		{
		}

		public DnsParser(string Data, bool LoadFromFile, Encoding Encoder) : base(Data, LoadFromFile, Encoder)
		{
		}

		/// <summary>
		/// Init in constructors
		/// </summary>
		protected override void doInit()
		{
			NoCommentStrings = true;
			NoEmptyStirng = true;
		}

		/// <summary>
		/// Read up to the specified word at the beginning of a statement
		/// </summary>
		/// <param name="Word"></param>
		public bool ReadToBindDNSWord(string Word)
		{
			if (Word == null)
				throw new ArgumentNullException("Word");

			// A word counts as a statement start only at the beginning, after ";" or after a
			// skipped block; the match is case-insensitive. For example, searching "options" in
			// "zone x { ... }; options" skips the block and then matches.
			bool blNewString = true;
			string word;
            while ((word = NextWord()) != null)
			{
				if (word == ";")
				{
					blNewString = true;
					continue;
				}
				if (word == "{")
				{
					ReadBindConfigData();
					blNewString = true;
					continue;
				}
				
				if (blNewString && string.Compare(word, Word, true) == 0)
				{
					return true;
				}
				blNewString = false;
			}
			return false;
		}

		/// <summary>
		/// Read data up to the closing brace
		/// </summary>
		public string ReadBindConfigData()
		{
			// Expects the opening "{" to have been consumed already, so the count starts at 1.
			// Nested braces are kept in the result, but the matching "}" is not.
			int countBrace = 1;
			StringBuilder resultData = new StringBuilder();
			string word = string.Empty;
            // Because NextWord runs before countBrace is tested, the word after the matching "}"
            // is also read and dropped.
            while ((word = NextWord()) != null && countBrace != 0)
			{
				if (word == "{")
					countBrace++;

				if (word == "}")
				{
					if (countBrace > 0)
						countBrace--;
					else
						throw new Exception("Open brace '{' not found!");
				}
				if ( countBrace > 0 )
				{
					resultData.Append(word);
					resultData.Append("\n");
				}
			}
			// Reached with a nonzero count only when input ends before the matching brace.
			if (countBrace != 0)
				throw new Exception("Closed brace '}' not found!");
			return resultData.ToString();
		}
	}
}
