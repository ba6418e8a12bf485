using System;
using System.Threading;
using System.Xml;
using System.IO;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Class which implements Zalnotor datebase language files manager. The real language files such as "ru-RU.lng"
	/// must be named as language culture such as "ru-RU". In this case we can obtain some information from
	/// the file name. Also we can use cultured approach to resources in the program. So we may use
	/// resource files of the *.resx format for example. But we can also name the files
	/// in another way.   
	/// </summary>
	public class NewTranslator
	{
		private const string m_defaultCulture = "en-US";	// default culture of the system
		private const string m_Suffix = ".xml";                 // filename suffix
		private const string m_ns = "";							// namespace for xml elements
		private const string m_entry = "entry";					// entry id
		private const string m_keyword = "keyword";				// key id
		private const string m_phrase = "phrase";				// phrase id
		private const string m_comment = "comment";				// comment id

		private readonly string m_localeFile;
		private readonly string m_defaultLocaleFile;
		private readonly string m_culture;
		private readonly string m_modulePath;
		private readonly string m_moduleName;

		private System.Collections.Specialized.StringDictionary m_messages = new System.Collections.Specialized.StringDictionary();
		private readonly bool m_useDefaultCulture = false;

		/// <summary>
		/// Initializes the translator using the current culture and all resource files
		/// placed in the specified path.
		/// </summary>
		/// <param name="modulePath">The directory containing resource files.</param>
		public NewTranslator(string modulePath, string moduleName) : this(modulePath, null, moduleName)
		{

		}

		/// <summary>
		/// Initializes the translator using the specified resource files and directory.
		/// </summary>
		/// <param name="modulePath">The directory containing resource files.</param>
		/// <param name="culture">The culture of a resource file to use.</param>
		private NewTranslator(string modulePath, string culture, string moduleName)
		{
			// An empty path or module name is rejected before anything is read, so the file paths
			// built below always have both parts.
			if (modulePath == null || modulePath == string.Empty)
			{
				throw new System.ArgumentException("modulePath");
			}
			
			if (moduleName == null || moduleName == string.Empty)
			{
				throw new System.ArgumentException("moduleName");
			}

			string configValue = null;
			try
			{
				// A missing, empty or unparsable LogUseDefaultCulture setting is only logged; the
				// flag then stays false and the UI culture is used.
				configValue = System.Configuration.ConfigurationSettings.AppSettings["LogUseDefaultCulture"];
				if (configValue == null || configValue == string.Empty)
				{
					ForeignMigratorCore.Logger.Logger.Error(String.Format("It unable to parse 'LogUseDefaultCulture' settings value from application configuration file"),
						String.Format("Settings value is null or empty string"));
				}
				else
				{
					m_useDefaultCulture = Boolean.Parse(configValue);
				}
			}
			catch (Exception)
			{
				ForeignMigratorCore.Logger.Logger.Error(String.Format("It unable to parse 'LogUseDefaultCulture' settings value from application configuration file"),
					String.Format("Settings value is {0}", configValue));
			}

			m_modulePath = modulePath;
			m_moduleName = moduleName;
			m_culture = culture;

			// The config flag wins over both the passed culture and the thread's UI culture.
			if (m_useDefaultCulture)
			{
				m_culture = m_defaultCulture;
			}
			else if (m_culture == null || m_culture == string.Empty)
			{
				// Gets or sets the CultureInfo that represents the current culture used by the Resource Manager to
				// look up culture-specific resources at run time.
				m_culture = Thread.CurrentThread.CurrentUICulture.Name;

				// The invariant culture has an empty name, so a thread running under it falls back
				// to en-US here.
				if (m_culture == null || m_culture == string.Empty)
				{
					m_culture = m_defaultCulture;
				}
			}

			string defaultLanguageDirectory = Path.Combine(m_modulePath, m_defaultCulture);
			string languageDirectory = Path.Combine(m_modulePath, m_culture);

			// set the path to the real language file
			m_localeFile = Path.Combine(languageDirectory, m_moduleName + m_Suffix);
			// set the path to the default language file
			m_defaultLocaleFile = Path.Combine(defaultLanguageDirectory, m_moduleName + m_Suffix);

			// if there is no file with the name m_culture-lng, set the file to the default file
			if (!FileUtils.IsFileExists(m_localeFile))
			{
				m_localeFile = Path.Combine(defaultLanguageDirectory, m_moduleName + m_Suffix);
			}

			// read real language file to the "messages" hashtable
			readLanguageFiles(m_localeFile);
		}

		/// <summary>
		/// Parse database language files and add read pairs to the messages hashtable. 
		/// </summary>
		/// <param name="lanuageFile">An input language file</param>
		private void readLanguageFiles(string lanuageFile)
		{
			if (!File.Exists(lanuageFile))
			{
				return;
			}

			XmlTextReader xtr = null;
			try
			{
				xtr = new XmlTextReader(lanuageFile);
				// Turning off the resolver keeps the reader from fetching external DTDs or
				// entities named in a language file.
				xtr.XmlResolver = null;

				string key = null;
				string phrase = null;

				// Each flag takes only the first text node after its tag, so a keyword or phrase
				// split by a comment or CDATA keeps just its first piece.
				bool inKey = false;
				bool inPhrase = false;

				while (xtr.Read())
				{
					switch (xtr.NodeType)
					{
							// открывающий тэг
						case XmlNodeType.Element:
							if (xtr.Name == m_keyword)
							{
								inKey = true;
							}
							else if (xtr.Name == m_phrase)
							{
								inPhrase = true;
							}

							break;

							// текстовое содержимое между открывающим и закрывающим тэгом
						case XmlNodeType.Text:
							if (inKey)
							{
								key = xtr.Value;
								inKey = false;
							}

							if (inPhrase)
							{
								phrase = xtr.Value;
								inPhrase = false;
							}

							break;

							// закрывающий тэг
						case XmlNodeType.EndElement:
							if (xtr.Name == m_entry)
							{
								// add pair key-phrase to the collection
								try
								{
									// StringDictionary lowercases keys, so keys differing only in
									// case count as duplicates and the first phrase is kept. A
									// null key throws ArgumentNullException, which this catch does
									// not handle.
									m_messages.Add(key, phrase);
									// Key and phrase are reset only after a successful add; after
									// a duplicate they carry over into the next entry until
									// overwritten.
									key = null;
									phrase = null;
								}
								catch (System.ArgumentException)
								{
									// an entry with the same key already exists; the first phrase is kept
								}
							}
							break;

						case XmlNodeType.Attribute:
							break;
					}
				}
			}
			finally
			{
				if (xtr != null)
				{
					xtr.Close();
				}
			}
		}

		/// <summary>
		/// Gets the localized string for the specified resource identifier (key).
		/// </summary>
		/// <param name="key">The name of resource</param>
		/// <returns>The value of resource</returns>
		public string GetString(string key)
		{
			// StringDictionary lookups ignore case, so "Error" and "error" return the same phrase.
			if (m_messages.ContainsKey(key))
			{
				return m_messages[key];
			}

			string internalKey = key;

			try
			{
				// A miss here rereads the language file from disk, once per key, because found
				// phrases are then cached in m_messages.
				internalKey = loadString(key);
				if (internalKey == null)
				{
					// A key found in neither file is returned as is and is not cached, so each
					// later call repeats the file scans and error logging.
					return key;
				}

				m_messages.Add(key, internalKey);
			}
			catch (Exception e)
			{
				// A failed lookup or add is reported and the key itself (or the phrase found) is
				// still returned.
				Msc.HandleException(e, false, true);
			}

			return internalKey;
		}

		/// <summary>
		/// Formats a message using the values from the specified key.
		/// </summary>
		public string Format(string key, params object[] objects)
		{
			if (key == null)
			{
				return string.Empty;
			}

			try
			{
				string message = GetString(key);

				// Equality with the key is taken to mean "not translated", so a phrase that is
				// identical to its key is printed in plain form instead of being formatted.
				if (message != key)
				{
					return string.Format(message, objects);
				}
				else
				{
					return getPlainString(key, objects);
				}
			}
			catch
			{
				// A phrase whose placeholders do not match the arguments also falls back to the
				// plain form instead of throwing.
				return getPlainString(key, objects);
			}
		}

		// Providing plane english log messages for failed/non-translated strings
		private string getPlainString(string key, params object[] objects)
		{
			if (key == null)
			{
				return string.Empty;
			}

			// For key "Copy failed" and args ("a", null) this yields "Copy failed ({0} = a, {1} =
			// <NullReference>)".
			System.Text.StringBuilder builder = new System.Text.StringBuilder(key);
			builder.Append(" (");

			// A null params array would throw here; Format calls this from inside its catch, so
			// such an exception reaches the caller.
			for (int i = 0; i < objects.Length; i++)
			{
				if (i > 0)
				{
					builder.Append(", ");
				}
				builder.AppendFormat("{{{0}}} = ", i);
				builder.Append(objects[i] == null ? "<NullReference>" : objects[i]);
			}
			builder.Append(')');

			return builder.ToString();
		}

		/// <summary>
		/// Looks up a localized value for the specified key for this module.
		/// </summary>
		/// <param name="key">The unique identifier for which to look up a localized value.</param>
		/// <returns>
		/// The resource value for the specified key.
		/// </returns>
		private string loadString(string key)
		{
			string phrase = findInFile(m_localeFile, key);
			if (phrase == null)
			{
				string s = string.Format("Cannot find phrase with key: '{0}'. For module: '{1}' and culture '{2}'",
					key, m_moduleName, m_culture);
				Logger.Logger.Error(s);
				// The default file is searched only when the current file is a different culture's
				// file, so en-US is never scanned twice.
				if (m_localeFile != m_defaultLocaleFile)
				{
					phrase = findInFile(m_defaultLocaleFile, key);

					if (phrase == null)
					{
						s = string.Format("Cannot find phrase with key: '{0}'. For module: '{1}' and culture '{2}'",
							key, m_moduleName, m_culture);
						Logger.Logger.Error(s);
					}
				}
			}

			return phrase;
		}

		/// <summary>
		/// Find phrase corresponding to the key in the language file
		/// </summary>
		/// <param name="lanuageFile">file name</param>
		/// <param name="key">phrase key</param>
		/// <returns>phrase or null if phrase does not found</returns>
		private string findInFile(string lanuageFile, string key)
		{
			if (!File.Exists(lanuageFile))
			{
				return null;
			}

			XmlTextReader xtr = null;
			try
			{
				xtr = new XmlTextReader(lanuageFile);
				xtr.XmlResolver = null;

				string internalKey = null;

				bool inKey = false;
				bool needThisKey = false;

				while (xtr.Read())
				{
					switch (xtr.NodeType)
					{
						case XmlNodeType.Element:
							if (xtr.Name == m_keyword)
							{
								inKey = true;
							}
							else if (xtr.Name == m_phrase && key == internalKey)
							{
								needThisKey = true;
							}
							break;
							
						case XmlNodeType.Text:
							if (inKey)
							{
								internalKey = xtr.Value;
								inKey = false;
							}

							if (needThisKey)
							{
								// The first matching entry wins, as in readLanguageFiles; unlike
								// there, matching is case-sensitive.
								return xtr.Value;
							}
							
							break;
					}
				}

				return null;
			}
			finally
			{
				if (xtr != null)
				{
					xtr.Close();
				}
			}
		}
	}
}
