/*
 * Translates message format strings into the current UI language using one XML file per culture,
 * then applies string.Format. A message has the form "id:phrase": Format first looks up the id
 * among exact elements, then the phrase among common elements, and if neither is found it uses the
 * untranslated phrase. Locale documents are loaded on first use for each culture name, with en-US
 * as the fallback, and are cached in a static table that all callers share.
 */
using System;
using System.Threading;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Simple in-application translator class
	/// </summary>
	public class Translator
	{
		private static readonly char	FormatDelimiter	= ':';
		private static readonly char	EscapeSymbol	= '\"';

		private static readonly string	Xml_Ns = @"http://www.valnerex.com/valnerex.xld";
		private static readonly string	Xml_Ns_Prefix = @"valnerex";

		private static readonly string	Xml_Attribute_Id = @"id";
		private static readonly string	Xml_Attribute_Phrase = @"phrase";

		private static readonly string	Xml_Tag_Id = string.Format("{0}:exact", Xml_Ns_Prefix);
		private static readonly string	Xml_Tag_Phrase = string.Format("{0}:common", Xml_Ns_Prefix);

		/// <summary>
		/// The file is looked for in a subdirectory of the application base directory named after
		/// the culture.
		/// </summary>
		private const string			fileName = @"MirgationLocale.xml";
		private const string			defaultLocale = @"en-US";
    protected	static Hashtable	m_langFiles = new Hashtable(11);

		/// <summary>
		/// Per-instance transient constructor
		/// </summary>
		public Translator()
		{
		}

		/// <summary>
		/// Translate string immediately to current UI locale
		/// </summary>
		/// <param name="formatString">Error message</param>
		/// <param name="args">Error message parameters</param>
		/// <returns>Formatted message</returns>
		public static string Format(string formatString, params object[] args)
		{
			if (formatString == null)
				throw new ArgumentNullException("formatString");

			if (formatString.Trim().Length == 0)
				throw new ArgumentException(
					"Format string cannot be empty.", "formatString");

			string translatedFormatString = null;
			XmlDocument translator = CurrentTranslator;

			// Try ID first
			int iDelimiter = formatString.IndexOf(FormatDelimiter);
			// Only the first colon splits the string, and the text before it is never part of the
			// output. For example, "E1: Disk {0} full" tries the id "E1" and then the trimmed
			// phrase "Disk {0} full".
			if (iDelimiter > -1) 
				translatedFormatString = FindStringById(formatString.Substring(0, iDelimiter), translator);

			// Ok, at this point Id attemption has failed, try phrase search
			string idFreeFormatString = 
				iDelimiter > -1 ? 
					formatString.Substring(++iDelimiter) : 
					formatString;
			idFreeFormatString = idFreeFormatString.Trim();
			if (translatedFormatString == null)
				translatedFormatString = 
					FindStringByPhrase(idFreeFormatString, translator);
			// string.Format throws if args do not match the placeholders of the chosen string.
			return string.Format(translatedFormatString==null ? 
				idFreeFormatString:translatedFormatString, args);
		}

		/// <summary>
		/// Translate error by ID
		/// </summary>
		/// <param name="id">Error ID</param>
		/// <param name="formatString">Error message</param>
		/// <param name="args">Error message parameters</param>
		/// <returns>Formatted message</returns>
		public static string TranslateString(Guid id, string formatString, 
			params object[] args)
		{
			// A Guid's default text contains no colon, so the colon added here is the first one.
			return Format(string.Format("{0}:{1}", id, formatString), args);
		}

		/// <summary>
		/// Translate error by phrase
		/// </summary>
		/// <param name="formatString">Error message</param>
		/// <param name="args">Error message parameters</param>
		/// <returns>Formatted message</returns>
		public static string TranslateString(string formatString, params object[] args)
		{
			// The leading colon makes the id empty, so any colons inside the phrase stay part of
			// the text.
			return Format(string.Format(":{0}", formatString), args);
		}

		private static string LocaleFileExists(string locale)
		{
			string fullFileName = Path.Combine(
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, locale),
				fileName);
			if (!File.Exists(fullFileName))
				return null;
			return fullFileName;
		}

		/// <summary>
		/// Translator for current UI language
		/// </summary>
		protected static XmlDocument CurrentTranslator
		{
			get
			{
				// The cache is keyed by culture name. A null entry records that neither this
				// culture's file nor the default exists, so the disk is not checked again.
				string langTag = Thread.CurrentThread.CurrentUICulture.Name;
				if (!m_langFiles.ContainsKey(langTag))
				{
					XmlDocument xmlDoc = null;
					string langFile = LocaleFileExists(langTag);
					// A culture without its own file gets a separate copy of the default document,
					// cached under its own name.
					if (langFile == null)
						langFile = LocaleFileExists(defaultLocale);
					if (langFile != null)
					{
						xmlDoc = new XmlDocument();
						xmlDoc.Load(langFile);
					}
					m_langFiles.Add(langTag, xmlDoc);
				}
				return (XmlDocument)m_langFiles[langTag];
			}
		}

		private static string FindStringById(string id, XmlDocument translator)
		{
			return translator==null ? 
				null : FindValueByXPath(translator, Xml_Tag_Id, Xml_Attribute_Id, id);
		}

		private static string FindStringByPhrase(string phrase, XmlDocument translator)
		{
			return translator==null ? 
				null : FindValueByXPath(translator, Xml_Tag_Phrase, Xml_Attribute_Phrase, phrase);
		}

		private static string FindValueByXPath(XmlDocument xmlDoc, string tagName, 
			string attribName, string value)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
			nsmgr.AddNamespace(Xml_Ns_Prefix, Xml_Ns);

			// Builds a path such as prefix:exact[@id="E1"] and evaluates it from the root element,
			// so entries must be direct children of the root.
			string formatString = string.Format("{0}[@{1}={2}]", 
				tagName, attribName, BuildEscapeString(value));
			XmlNode node = xmlDoc.DocumentElement.SelectSingleNode(formatString, nsmgr);
			return node == null ? null : node.InnerText;
		}

		/// <summary>
		/// An XPath 1.0 literal cannot contain its own quote, so a value with double quotes becomes
		/// concat of its pieces: a"b gives concat("a",'"',"b"). A value without quotes is simply
		/// wrapped in double quotes.
		/// </summary>
		private static string BuildEscapeString(string value)
		{
			if (value != null)
			{
				int lastIdx = value.IndexOf(EscapeSymbol);
				if (lastIdx >= 0)
				{
					int beginIdx = 0;
					int strLen = value.Length;
					StringBuilder strBuilder = new StringBuilder(strLen<<1);
					while (lastIdx >= 0)
					{
						if (lastIdx != beginIdx)
							strBuilder.AppendFormat(",\"{0}\"", 
								value.Substring(beginIdx, lastIdx-beginIdx));
						strBuilder.AppendFormat(",'{0}'", EscapeSymbol);
						beginIdx = lastIdx+1;
						lastIdx = value.IndexOf(EscapeSymbol, beginIdx);
					}
					if (beginIdx != strLen)
						strBuilder.AppendFormat(",\"{0}\"", 
							value.Substring(beginIdx, strLen-beginIdx));
					// Cut first "," off
					strBuilder.Remove(0, 1);
					return string.Format("concat({0})", strBuilder.ToString());
				}
				else
					return string.Format("{0}{1}{0}", EscapeSymbol, value);
			}
			return null;
		}
	}
}
