using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Threading;

namespace ForeignMigratorCore {
	/// <summary>
	/// Summary description for Translator.
	/// </summary>
	public class Translator {
		/// <summary>
		/// Locale files are looked up as &lt;app base&gt;\&lt;culture name&gt;\ with this file
		/// name.
		/// </summary>
		private const string fileName = "MirgationLocale.xml";
		private const string defaultLocale = "en-US";

		//Formatting settings
		private static readonly char FormatDelimiter = ':';
		/// <summary>
		/// The double quote is the only character escaped in XPath literals; values holding it are
		/// built with concat().
		/// </summary>
		private static readonly char EscapeSymbol = '"';

		//Xml settings
		private static readonly string Xml_Ns = "http://www.valnerex.com/valnerex.xld";
		private static readonly string Xml_Ns_Prefix = "valnerex";
		private static readonly string Xml_Attribute_Id = "id";
		private static readonly string Xml_Attribute_Phrase = "phrase";
		/// <summary>
		/// Resources are matched either by an "exact" element with an id attribute or by a "common"
		/// element with a phrase attribute, both in the namespace above.
		/// </summary>
		private static readonly string Xml_Tag_Id = string.Format("{0}:exact", Xml_Ns_Prefix);
		private static readonly string Xml_Tag_Phrase = string.Format("{0}:common", Xml_Ns_Prefix);

		//Static variables
		protected static Hashtable m_langFiles = new Hashtable(11);
		
		/// <summary>
		/// Constructor
		/// </summary>
		public Translator() {
		}

		/// <summary>
		/// Translates a message of exception. 
		/// Search values by ID have more high promity and if we find phrase 
		/// by ID from lden resorce that will not use locale file as translator
		/// </summary>
		/// <param name="formatString">Instance of string to translate.</param>
		/// <param name="args">Additional values of message.</param>
		/// <returns>Translated string.</returns>
		public static string Format(string formatString, params object[] args) {
			if(formatString == null) {
				throw new ArgumentNullException("formatString");
			}
			if(formatString.Trim().Length == 0) {
				throw new ArgumentException("Format string cannot be empty.", "formatString");
			}
			string resource = null;

			//Get translator
			XmlDocument translator = CurrentTranslator;
			// Input has the form "id:phrase". Text before the first colon is tried as an id, and
			// the rest is used as the phrase and as the fallback text. Without a colon the whole
			// string is the phrase.
			int separatorPos = formatString.IndexOf(FormatDelimiter);
			if(separatorPos > -1) {
				resource = FindStringById(formatString.Substring(0, separatorPos), translator);
			}
			string phrase = separatorPos > -1
				? formatString.Substring(separatorPos + 1)
				: formatString;
			phrase = phrase.Trim();
			// Lookup by phrase is only a fallback when the id lookup gave nothing; if both fail
			// the untranslated phrase is formatted.
			if(resource == null) {
				resource = FindStringByPhrase(phrase, translator);
			}

			// The chosen text goes through string.Format, so a literal brace in a translation or
			// phrase must be doubled or formatting throws.
			return string.Format(resource == null ? phrase : resource, args);
		}

		/// <summary>
		/// Shortcut method for resources.
		/// </summary>
		/// <param name="id">Id of resource</param>
		/// <param name="formatString">Instance of phrase, if id not exists in un file.</param>
		/// <param name="args">Additional params, for format operations.</param>
		/// <returns>Instance of translated string.</returns>
		public static string TranslateString(Guid id, string formatString, params object[] args) {
			return Format(string.Format("{0}:{1}", id, formatString), args);
		}

		/// <summary>
		/// Shortcut method for resources.
		/// </summary>
		/// <param name="formatString">Instance of phrase.</param>
		/// <param name="args">Additional params, for format operations.</param>
		/// <returns>Instance of translated string.</returns>
		public static string TranslateString(string formatString, params object[] args) {
			// The leading colon gives an empty id, so only lookup by phrase can succeed, and a
			// colon inside formatString stays part of the phrase.
			return Format(string.Format(":{0}", formatString), args);
		}

		private static string LocaleFileExists(string locale) {
			string filePath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, locale),fileName);
			if(!File.Exists(filePath)) {
				return null;
			}
			return filePath;
		}
		
		/// <summary>
		/// Gets XmlDocument instance for current langugage.
		/// </summary>
		protected static XmlDocument CurrentTranslator {
			// Each UI culture is loaded once and cached under its own name, including a null when
			// neither it nor the en-US fallback exists. A missing file is therefore not retried
			// until restart.
			get {
				//Get current locale
				string locale = Thread.CurrentThread.CurrentUICulture.Name;
				//Load file if not exists.
				if(!m_langFiles.ContainsKey(locale)) {
					XmlDocument doc = null;
					string filePath = LocaleFileExists(locale);
					if(filePath == null) {
						filePath = LocaleFileExists(defaultLocale);
					}
					if(filePath != null) {
						doc = new XmlDocument();
						// With no resolver, external entities and DTDs named in the locale file
						// are not fetched.
						doc.XmlResolver = null;
						doc.Load(filePath);
					}
					// Hashtable allows one writer with many readers; two threads loading the same
					// new locale at once can both reach Add, and the second throws for a duplicate
					// key.
					m_langFiles.Add(locale, doc);
				}

				//Get translator by current locale.
				return (XmlDocument)m_langFiles[locale];
			}
		}

		/// <summary>
		/// Find resource in translator by specified ID.
		/// </summary>
		/// <param name="id">Translate resource ID.</param>
		/// <param name="translator">Instance of translator.</param>
		/// <returns>Translated phrase or null if instance was not found.</returns>
		private static string FindStringById(string id, XmlDocument translator) {
			if(translator != null) {
				return FindValueByXPath(translator, Xml_Tag_Id, Xml_Attribute_Id, id);
			}
			return null;
		}
		/// <summary>
		/// Find translate resource in translator by phrase.
		/// </summary>
		/// <param name="phrase">Resource phrase.</param>
		/// <param name="translator">Instance of translator.</param>
		/// <returns>Translated phrase or null if phrase not founded.</returns>
		private static string FindStringByPhrase(string phrase, XmlDocument translator) {
			if(translator != null) {
				return FindValueByXPath(translator, Xml_Tag_Phrase, Xml_Attribute_Phrase, phrase);
			}
			return null;
		}

		/// <summary>
		/// Finds appropriate value at xml by xpath.
		/// </summary>
		/// <param name="xmlDoc">Xml document where need to find value.</param>
		/// <param name="tagName">Tag name that contain value.</param>
		/// <param name="attribName">Attribute name that contain value.</param>
		/// <param name="value">Instance of value.</param>
		/// <returns></returns>
		private static string FindValueByXPath(XmlDocument xmlDoc, string tagName, string attribName, string value) {
			XmlNamespaceManager manager = new XmlNamespaceManager(xmlDoc.NameTable);
			//Register custom namespace
			manager.AddNamespace(Xml_Ns_Prefix, Xml_Ns);
			//Get xpath
			string query = string.Format("{0}[@{1}={2}]", tagName, attribName, BuildEscapeString(value));
			//Find appropriate node.
			XmlNode node = xmlDoc.DocumentElement.SelectSingleNode(query, manager);
			if(node != null) {
				return node.InnerText;
			}
			return null;
		}
		/// <summary>
		/// Build out string value to XPath that is support " character in value.
		/// </summary>
		/// <param name="value">Instance of out string.</param>
		/// <returns>XPath string</returns>
		private static string BuildEscapeString(string value) {
			if ( value != null ) {
				int currIndex = value.IndexOf( EscapeSymbol );
				if ( currIndex >= 0 ) {
					int index = 0;
					int length = value.Length;
					// Example: a"b becomes concat("a",'"',"b"). Quote-free pieces go in double
					// quotes and each quote goes in single quotes.
					StringBuilder builder = new StringBuilder( length << 1 );
					while ( currIndex >= 0 ) {
						if ( currIndex != index )
							builder.AppendFormat( @",""{0}""", value.Substring( index, currIndex - index ) );
						builder.AppendFormat( ",'{0}'", EscapeSymbol );

						index = currIndex + 1;
						currIndex = value.IndexOf( EscapeSymbol, index );
					}
					if ( index != length )
						builder.AppendFormat( @",""{0}""", value.Substring( index, length - index ) );
					//Remove first coma.
					builder.Remove( 0, 1 );
					return string.Format( "concat({0})", builder.ToString() );
				} else
					return string.Format( @"{0}{1}{0}", EscapeSymbol, value );
			}
			return null;
		}
	}
}
