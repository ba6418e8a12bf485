using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Specialized;
using ForeignMigratorCore;

/*
 	All entries stores at the Hastable in UTF16 encoding. To this moment we must convert this entris from UTF16
 	to right encoding (for example UTF8). Function Format does not KnowAnyThing about localization (See this point later).
 	In case of problem with finding of phrase in language files, this function try to keeps readable message even
 	in case of bug. So, if programmer forget add new phrase to Ru_RU file, program will print this line in right encoding
 	(UTF8), but with leaving Tag, for example:
 	CGI server write next error message: 
 	Cannot find phrase with key: "FTT_WRONG_PASSWORD". For module: "CGICold" and culture "ru-RU" 
 
 	Mainly unreadable entries have next forms:
 	1. 
 		en-US message UTF16Encoded 
 	2. 
 		en-US message UTF16Encoded (KeyTag="Key" StringTag="Phrase")
 */
namespace ForeignMigratorCore
{
	/// <summary>
	/// Loads keyword/phrase pairs from one XML file chosen by culture, and falls back to a readable
	/// key-plus-arguments text when a phrase is missing.
	/// </summary>
	public class NewTranslator
	{
		const string m_defaultCulture	= "en-US";
		
		const string m_Suffix			= ".xml";
		
		const string m_ns				= "";
		
		const string m_entry			= "entry";
		const string m_keyword			= "keyword";
		const string m_phrase 			= "phrase";
		const string m_comment			= "comment";
		
		StringDictionary m_messages = new StringDictionary();
		
		readonly string m_localeFile;
		readonly string m_culture;
		readonly string m_modulePath;
		readonly string m_moduleName;
		
		public NewTranslator( string modulePath, string culture, string moduleName )
		{
			m_modulePath = modulePath;
			m_moduleName = moduleName;
			m_culture = culture;
			
			string directoryWithArgumentLocale = Path.Combine( m_modulePath, m_culture );
			// If no folder exists for the requested culture, the default culture folder is used;
			// an existing folder that lacks the module file is not replaced.
			if( !Directory.Exists( directoryWithArgumentLocale ) )
			{
				directoryWithArgumentLocale = Path.Combine( m_modulePath, m_defaultCulture );
			}
			m_localeFile = Path.Combine( directoryWithArgumentLocale, m_moduleName + m_Suffix );
			
			readLanguageFiles( m_localeFile );
		}
		
		private void readLanguageFiles( string lanuageFile )
		{
			// A missing file leaves the dictionary empty, so every lookup goes through loadString
			// and falls back to the key.
			if( !File.Exists( lanuageFile ) )
			{
				return;
			}
			
			XmlTextReader reader = null;
			
			try 
			{
				reader = new XmlTextReader( lanuageFile );
			
				string key = null;
				string message = null;
				bool isKeyword = false;
				bool isPhrase = false;
				while (reader.Read()) 
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == m_keyword)
							{
								isKeyword = true;
							}
							else if (reader.Name == m_phrase)
							{
								isPhrase = true;
							}
							break;
						case XmlNodeType.Text:
							if( isKeyword )
							{
								key = reader.Value;
								isKeyword = false;
							}
							
							if( isPhrase )
							{
								message = reader.Value;
								isPhrase = false;
							}
							break;
						case XmlNodeType.EndElement:
							if( reader.Name == m_entry )
							{
								try
								{
									// If a key is repeated, the first entry wins; the duplicate is
									// skipped and key and message are not reset.
									m_messages.Add( key, message );
									key = null;
									message = null;
								}
								catch( ArgumentException )
								{
									string Msg = string.Format( @"An entry with the same key already exist. Keyword: ""{0}"". Phrase: ""{1}"". File: {2}", key, message, lanuageFile );
								}
							}
							break;
					}
				}
			}
			finally 
			{
				if( reader != null )
				{
					reader.Close();
				}
			}
		}
		
		public string GetString( string key )
		{
			// The lookup key is not case-sensitive, because StringDictionary lowercases its keys.
			if( m_messages.ContainsKey( key ) )
			{
				return m_messages[ key ];
			}
			string loadedString = key;
			
			try 
			{
				loadedString = loadString( key );
				// Only found phrases are cached; after a miss the file is searched again on the
				// next call.
				m_messages.Add( key, loadedString );
			}
			catch(Exception exc)
			{
				Msc.HandleException(exc, false, true);
			}
			
			return loadedString;
		}
		
		/// <summary>
		/// Formats message.
		/// </summary>
		/// <param name="key">Key</param>
		/// <param name="objects">objects</param>
		/// <returns>Formatted message, or the key with its arguments if no phrase was found</returns>
		public string Format( string key, params object[] objects  )
		{
			if( key == null )
			{
				return string.Empty;
			}
			
			// All retrieved strings do not depend on the locale module and are stored in the dictionary.
			// Get string from the dictionary.
			try
			{
				string formatMessage = GetString( key );
				
				// A result equal to the key means no phrase was found, so the plain
				// key-with-arguments form is used.
				if( formatMessage != key )
				{
					return string.Format( formatMessage, objects );
				}
				else
				{
					return getPlainString( key, objects );
				}
			}
			catch
			{
				// A bad format string or a failed lookup also falls back to the plain form.
				return getPlainString( key, objects );
			}
		}
		
		private string getPlainString( string key, params object[] objects )
		{
			if( key == null )
			{
				return string.Empty;
			}
			StringBuilder builder = new StringBuilder( key );
			builder.Append( " (" );
			for( int i = 0; i < objects.Length; ++i )
			{
				if( i > 0 )
				{
					builder.Append( ", " );
				}
				// For example, key "K" with args 5 and null gives "K ({0} = 5, {1} =
				// <NullReference>)".
				builder.AppendFormat( "{{{0}}} = ", i );
				builder.Append( objects[ i ] == null ? "<NullReference>" : objects[ i ] );
			}
			builder.Append( ')' );
			return builder.ToString();
		}
		
		private string loadString( string key )
		{
			string phrase = findInFile( m_localeFile, key );
			if( phrase == null )
			{
				string exceptionMsg = string.Format( @"Cannot find phrase with key: ""{0}"". For module: ""{1}"" and culture ""{2}""", key, m_moduleName, m_culture );
				throw new InvalidOperationException( exceptionMsg );
			}
			return phrase;
		}
		
		private string findInFile( string lanuageFile, string key )
		{
			if( !File.Exists( lanuageFile ) )
			{
				return null;
			}
			
			XmlTextReader reader = null;
			
			try 
			{
				reader = new XmlTextReader( lanuageFile );
			
				string foundKey = null;
				bool isKeyword = false;
				bool isPhrase = false;
				while (reader.Read()) 
				{
					switch( reader.NodeType )
					{
						case XmlNodeType.Element:
							if( reader.Name == m_keyword )
							{
								isKeyword = true;
							}
							else if( reader.Name == m_phrase && key == foundKey )
							{
								isPhrase = true;
							}
							break;
						
						case XmlNodeType.Text:
							if( isKeyword )
							{
								foundKey = reader.Value;
								isKeyword = false;
							}
							
							if( isPhrase )
							{
								return reader.Value;
							}
							break;
					}
				}
				return null;
			}
			finally
			{
				if( reader != null )
				{
					reader.Close();
				}
			}
		}
	}
}
