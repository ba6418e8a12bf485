/*
 * Validates an XML hosting dump by reading it twice and rewriting it in place. The first pass
 * (readOriginalStructure) records every domain, its aliases and subdomains, whether each domain
 * has content, and any client and domain limit elements. fillDeletingLists then decides which
 * aliases and empty domains must be dropped. The second pass (writeResultXML) copies the dump to a
 * time-named temporary file. During the copy it skips those elements, moves or inserts limit
 * elements, shortens client locales and adds a www CNAME record where needed, then moves the
 * temporary file over the original. The call order in Validate matters, because each step reads
 * the state the previous one filled.
 */
#region áĺç«÷¨§

using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

using System.Reflection;
using System.Text;

using MigrModels75;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;

#endregion 

namespace TransformSup
{
	/// <summary>
	/// Two-pass XML rewriter; the virtual read and write hooks let a subclass change how individual
	/// elements are collected or emitted.
	/// </summary>
	public class ZalnotorDumpValidator75 : IZalnotorDumpValidator
	{
		#region protected members

		#region consts

		protected const string c_clientNodeName = "Client";
		protected const string c_domainNodeName = "Domain";
		protected const string c_domainAliasNodeName = "DomainAlias";
		protected const string c_databaseNodeName = "Database";
		protected const string c_mailBoxNodeName = "MailBox";
		protected const string c_mailListNodeName = "MailList";
		protected const string c_hostingNodeName = "Hosting";
		protected const string c_subdomainNodeName = "SubDomain";
		protected const string c_forwardingNodeName = "Forwarding";
		protected const string c_dnsRecord = "DnsRecord";

		protected const string c_domainNameAttrName = "dom_name"; 
		protected const string c_domainAliasNameAttrName = "name"; 
		protected const string c_subdomainNameAttrName = "name"; 
		protected const string c_domainDisplayNameAttrName = "displayName"; 
		protected const string c_subdomainDisplayNameAttrName = "display_name"; 
		protected const string c_domainAliasDisplayNameAttrName = "display_name"; 
		protected const string c_dnsRecrdTypeAttrName = "type"; 
		protected const string c_dnsRecrdHostAttrName = "host"; 
		protected const string c_dnsRecrdIpValAttrName = "ip_val";
		protected const string c_clientLocalAttrName = "locale"; 
		protected const string c_cnameDsnType = "CNAME";
		protected const string c_clientLimitNodeName = "ClientLimit";
		protected const string c_domainLimitNodeName = "DomainLimit";
		protected const string c_clientLoginAttrName = "login"; 
		#endregion

		/// <summary>
		/// Path of the dump, checked in the constructor to be non-empty and existing; both passes
		/// read it, and it is overwritten at the end.
		/// </summary>
		private string						m_fileToValidation;

		/// <summary>
		/// Shared cursor for both passes: each pass opens a fresh reader here, and every helper
		/// method reads the current node from it.
		/// </summary>
		protected XmlReader					m_originalXmlReader;
		protected XmlWriter					m_validatedXmlWriter;
		
		/// <summary>
		/// Format for readObject: element name "ClientLimit" becomes
		/// "MigrModels75.ClientLimit,MigrModels75", an assembly-qualified type name for
		/// Type.GetType.
		/// </summary>
		protected string					m_objectsNamespace = "MigrModels75.{0},MigrModels75";

		/// <summary>
		/// Domain ASCII name to DomainInfo, filled in the first pass; Hashtable.Add throws on a
		/// duplicate name, which aborts the run through Validate's catch.
		/// </summary>
		protected Hashtable					m_domains = new Hashtable();

		/// <summary>
		/// Alias name to owning domain name; only the first occurrence of an alias name is kept.
		/// </summary>
		private Hashtable					m_aliases = new Hashtable();
		/// <summary>
		/// Full subdomain name ("mail.example.com") to its short name ("mail").
		/// </summary>
		private Hashtable					m_subdomains = new Hashtable();

		/// <summary>
		/// Names of domains whose whole element is dropped in the second pass.
		/// </summary>
		protected StringCollection			m_deletingDomains = new StringCollection();
		private StringCollection			m_deletingAliases = new StringCollection();

		/// <summary>
		/// Per-element cursor state: the current Domain, DomainAlias, SubDomain and Client names,
		/// set on start elements and read on nested or end elements.
		/// </summary>
		protected string					m_currentDomainName = null;
		protected string					m_currentDomainNameWithWWW = null;
		protected string					m_currentAliasName = null;
		protected string					m_currentSubdomainName = null;
		protected string					m_currentClientLogin = null; 

		/// <summary>
		/// Starts true for each Domain; any Database, MailBox, MailList, Forwarding or Hosting
		/// child clears it before the domain end stores it in DomainInfo.IsEmpty.
		/// </summary>
		protected bool						m_isCurrentDomainEmpty = false;

		/// <summary>
		/// Logins and domains that have no limit element of their own; the second pass writes a
		/// default limit element for them.
		/// </summary>
		protected StringCollection			m_clientsWithoutLimits = new StringCollection();
		protected StringCollection			m_domainsWithoutLimits = new StringCollection();

		/// <summary>
		/// Login or domain name to the raw outer XML of its limit element, replayed with WriteRaw
		/// right after the owning start tag.
		/// </summary>
		protected StringDictionary			m_clientLimits = new StringDictionary();
		protected StringDictionary			m_domainsLimits = new StringDictionary();

		/// <summary>
		/// Second-pass flag, reset at each Domain start and set when the domain already has a www
		/// CNAME, so writeEndDomain does not add a second one.
		/// </summary>
		protected bool						m_currentDomainContainsWWWPrefix = false;

		/// <summary>
		/// Set once a Domain has started inside the current Client; readClientLimits uses it to
		/// decide whether to move the limits.
		/// </summary>
		protected bool						m_firstDomainReaded;

		#endregion 

		#region implementation
		public ZalnotorDumpValidator75( string fileToValidation )
		{
			// Rejects null, empty or missing paths up front, so both passes can open the file
			// without further checks.
			if( fileToValidation == null || fileToValidation == string.Empty || !FileUtils.IsFileExists( fileToValidation ) )
				throw new ArgumentException( "fileToValidation" );
			m_fileToValidation = fileToValidation;
		}
	
		/// <summary>
		/// Any exception from any step is logged and swallowed; the move over the original is the
		/// last step, so a failure earlier leaves the original file unchanged.
		/// </summary>
		public void Validate()
		{
			try 
			{
				readOriginalStructure();
				fillDeletingLists();
				writeResultXML();				
			}
			catch( Exception e ) 
			{
				Logger.IgnoreError (e);
			}
		}

		#endregion
 
		#region read domain and doamin aliases and fill deleting lists

		/// <summary>
		/// Runs only after the first pass, because it compares each alias against the complete
		/// domain and subdomain maps.
		/// </summary>
		private void fillDeletingLists()
		{ 
			normalizeDomainAliases();

			foreach( DictionaryEntry de in m_aliases )
			{
				string aliasName = (string)de.Key;
				// skip alias
				// 1. alias and doamin name are same
				// 2. alias is subdomain
				// 3. alias is subdomain of subdomain
				if( m_domains.ContainsKey( aliasName ) )
				{
					string mess;
					// The alias has the same name as a real domain: an empty domain is dropped and
					// the alias kept, otherwise the alias is dropped and the domain kept.
					if( ((DomainInfo)m_domains[ de.Key ]).IsEmpty )
					{
						m_deletingDomains.Add( aliasName );

						mess = Translator.Format( "WRG_SKIP_EMPTY_DOMAIN_WITH_ALIAS_NAME", aliasName, m_aliases[ (object)aliasName ] );
						Logger.Warning( mess );
						Logger.Admin( mess );
					}
					else
					{ 
						addAliasToDeletignList( aliasName );
					}
				}
				else if(  m_subdomains.ContainsKey( aliasName ) ) 
				{
					// The alias has the same full name as an existing subdomain, e.g. alias
					// "mail.example.com" next to subdomain "mail" of example.com.
					addAliasToDeletignList( aliasName );
				}
				else if( !check( aliasName ) )
				{
					addAliasToDeletignList( aliasName );
				}
			}
		}

		/// <summary>
		/// Returns false when the alias equals subdomain.alias for a subdomain and alias of the
		/// same domain. Example: domain example.com with alias example.net and subdomain mail makes
		/// "mail.example.net" fail.
		/// </summary>
		private bool check( string aliasName )
		{
			if( aliasName == null || aliasName == string.Empty )
				throw new ArgumentException( "aliasName" );

			foreach( DomainInfo domain in m_domains.Values )
			{
				foreach( string alias in domain.Aliases )
					foreach( string subdomain in domain.Subdomains )
						if( aliasName == ( subdomain + "." + alias ) )
							return false;			
			}

			return true;
		}

		private void normalizeDomainAliases()
		{
			StringCollection deletedAliases = new StringCollection();
			foreach( DictionaryEntry de in m_aliases ) 
			{
				string aliasName = ( string )de.Key;
				string domainName = ( string )de.Value;

				if( aliasName.IndexOf( "www." ) == 0 )
				{
					string normAliasName = aliasName.Substring( 4 );
					if( m_aliases.ContainsKey( normAliasName ) )
					{
						if( domainName == ( string )m_aliases[ normAliasName ] )
							( ( DomainInfo )m_domains[ domainName ] ).WWW = true;
						deletedAliases.Add( aliasName );

						string mess = Translator.Format ( "WRG_SKIP_WWW_ALIAS", aliasName,
										domainName, normAliasName, ( ( string )m_aliases[ normAliasName ] ) );
						Logger.Warning( mess );
						Logger.Admin( mess );
					}
				}
				else
				{
					string aliasNameWithWWW = "www." + de;
					if( m_aliases.ContainsKey( aliasNameWithWWW ) )
					{					
						if( domainName == ( string )m_aliases[ aliasNameWithWWW ] )
							( ( DomainInfo )m_domains[ domainName ] ).WWW = true;
						deletedAliases.Add( aliasNameWithWWW );

						string mess = Translator.Format( "WRG_SKIP_WWW_ALIAS", aliasNameWithWWW,
										m_aliases[ aliasNameWithWWW ], aliasName, domainName );
						Logger.Warning( mess );
						Logger.Admin( mess );
					}
				}
			}

			foreach( string aliasName in deletedAliases )
			{
				m_deletingAliases.Add( aliasName );
				m_aliases.Remove( aliasName );
			}
		}

		/// <summary>
		/// Marks an alias for removal in the second pass and logs a warning naming the alias and
		/// its domain.
		/// </summary>
		private void addAliasToDeletignList( string aliasName )
		{
			if( aliasName == null || aliasName == string.Empty )
				throw new ArgumentException( "aliasName" );

			m_deletingAliases.Add( aliasName );

			string mess = Translator.Format( "WRG_SKIP_ALIAS_WITH_DOMAIN_NAME", aliasName, m_aliases[ (object)aliasName ] );
			Logger.Warning( mess );
			Logger.Admin( mess );
		}

		/// <summary>
		/// First pass: read-only walk that fills the maps, lists and DomainInfo flags. Elements
		/// whose subtree is consumed by readElementXml never produce an EndElement event here.
		/// </summary>
		private void readOriginalStructure()
		{
			m_originalXmlReader = null;
			try
			{
				XmlTextReader reader = new XmlTextReader( m_fileToValidation );
				// No resolver, so no external DTD or entity is fetched while parsing the dump.
				reader.XmlResolver = null;
				m_originalXmlReader = reader;
				while( m_originalXmlReader.Read() )
				{
					switch( m_originalXmlReader.NodeType )
					{
						case XmlNodeType.Element:
							switch( m_originalXmlReader.Name )
							{
								case c_clientNodeName: 
									readStartClient(); 
									break;
								case c_clientLimitNodeName:
									readClientLimits();
									break;
								case c_domainNodeName: 
									readStartDomain();
									break;
								case c_domainLimitNodeName: 
									readDomainLimits();
									break;
								case c_domainAliasNodeName: 
									readStartDomainAlias();
									break;
								case c_subdomainNodeName: 
									try
									{
										// getObjectName throws when both name attributes are
										// missing; that case is treated here as a nameless
										// subdomain instead of aborting the pass.
										m_currentSubdomainName = getObjectName( c_subdomainNameAttrName, c_subdomainDisplayNameAttrName );
									}
									catch( InvalidOperationException )
									{
										m_currentSubdomainName = null;
									}
									// A nameless subdomain is skipped as a whole, so its end
									// element is never seen and addSubDomain is not reached for
									// it.
									if( m_currentSubdomainName == null || m_currentSubdomainName == string.Empty )
									{
										readElementXml();
										break;
									}
									// A self-closing SubDomain has no EndElement event, so it is
									// recorded now; otherwise it is recorded when its end element
									// is reached.
									if( m_originalXmlReader.IsEmptyElement )
										addSubDomain( m_currentSubdomainName, m_currentDomainName );
									break;
								case c_dnsRecord:
									readStartDnsRecord();
									break;
								case c_databaseNodeName:
								case c_mailBoxNodeName:
								case c_mailListNodeName:
								case c_forwardingNodeName:
									// Any of these children makes the current domain non-empty;
									// readElementXml skips their subtrees, which are not needed for
									// this pass.
									m_isCurrentDomainEmpty = false;
									readElementXml();
									break;
								// Hosting also marks the domain as non-empty, but its subtree is
								// not skipped, so its children still go through this switch.
								case c_hostingNodeName:
									m_isCurrentDomainEmpty = false;
									break;
								default:
									defaultReadStartElement();
									break;
							}
							break;
						case XmlNodeType.EndElement:
							switch( m_originalXmlReader.Name )
							{
								case c_clientNodeName:
									readEndClient();
									break;
								case c_domainNodeName:
									readEndDomain();
									break;
								case c_domainAliasNodeName:
									readEndDomainAlias();
									break; 
								case c_subdomainNodeName:
									addSubDomain( m_currentSubdomainName, m_currentDomainName );
									break;
							}
							break;
					}
				}
			}
			finally
			{
				if( m_originalXmlReader != null ) 
					m_originalXmlReader.Close();
			}
		}

		/// <summary>
		/// Records an alias under the current domain; a repeated alias name is ignored, and the
		/// owning domain must already be in m_domains.
		/// </summary>
		private void addDomainAlias( string aliasName, string domainName )
		{
			if( aliasName == null || aliasName == string.Empty )
				throw new ArgumentException( "aliasName" );

			if( domainName == null || domainName == string.Empty )
				throw new ArgumentException( "domainName" );

			if( !m_aliases.ContainsKey( aliasName ) )
			{
				m_aliases.Add( aliasName, domainName );
				( ( DomainInfo )m_domains[ domainName ] ).Aliases.Add( aliasName );
			}
		}
		/// <summary>
		/// Keys subdomains by their full name so they can be compared with alias names; a duplicate
		/// full name is ignored.
		/// </summary>
		private void addSubDomain( string subdomainName, string domainName )
		{
			if( subdomainName == null || subdomainName == string.Empty )
				throw new ArgumentException( "aliasName" );

			if( domainName == null || domainName == string.Empty )
				throw new ArgumentException( "domainName" );

			string fullSubdomainName = subdomainName + "." + domainName;
			if( !m_subdomains.ContainsKey( fullSubdomainName ) )
			{
				m_subdomains.Add( fullSubdomainName , subdomainName );
				( ( DomainInfo )m_domains[ domainName ] ).Subdomains.Add( subdomainName );
			}
		}
	
		/// <summary>
		/// Uses the name attribute as written; only when it is missing or empty does it fall back
		/// to the display name, which is converted to its ASCII (IDNA) form. Throws instead of
		/// returning an empty name.
		/// </summary>
		protected string getObjectName( string nameAttr, string displayNameAttr )
		{
			if( nameAttr == null || nameAttr == string.Empty )
				throw new ArgumentException( "nameAttr" );
			if( displayNameAttr == null || displayNameAttr == string.Empty )
				throw new ArgumentException( "displayNameAttr" );
			
			string name = m_originalXmlReader.GetAttribute( nameAttr );
			if( name == null || name == string.Empty )
			{
				name = m_originalXmlReader.GetAttribute( displayNameAttr );
				if( name == null || name == string.Empty )
					throw new InvalidOperationException( string.Format( "Unable get object name tag = {0}, nameAttr = {1}, diaplayNameAttr = {2}", 
						m_originalXmlReader.Name, nameAttr, displayNameAttr ) );
				name = IDNA.ToASCII( name );
			}
			return name;
		}
		#endregion

		#region write validated XML

		/// <summary>
		/// Second pass: streams the dump into a temporary file in the same directory, changing only
		/// the elements the switch below handles, then moves it over the original.
		/// </summary>
		private void writeResultXML() 
		{		
			// Example: at 14:30:05 the temporary file is "143005.xml" next to the dump.
			string tempFilePath = Path.Combine( 
									Path.GetDirectoryName( m_fileToValidation ),
									DateTime.Now.ToString( "HHmmss" ) + ".xml" );
			m_originalXmlReader = null;
			m_originalXmlReader = null;			
			try
			{
				XmlTextReader reader = new XmlTextReader( m_fileToValidation );
				reader.XmlResolver = null;
				m_originalXmlReader = reader;
				XmlTextWriter writer = new XmlTextWriter( tempFilePath, Encoding.UTF8 );
				writer.Formatting = Formatting.Indented;
				m_validatedXmlWriter = writer;
				
				m_validatedXmlWriter.WriteStartDocument();
				// Text, whitespace and other non-element nodes are not copied; the writer's
				// indented formatting produces the layout.
				while( m_originalXmlReader.Read() )
				{
					switch( m_originalXmlReader.NodeType )
					{
						case XmlNodeType.Element:
						{
							switch( m_originalXmlReader.Name )
							{
								case c_clientLimitNodeName:
									writeClientLimits();
									break;
								case c_clientNodeName: 
									writeStartClient();
									break;
								case c_domainNodeName: 
									m_currentDomainContainsWWWPrefix = false; 
									writeStartDomain();
									break;
								case c_domainAliasNodeName: 
									writeStartDomainAlias();
									break;
								case c_domainLimitNodeName:
									writeDomainLimits(); 
									break;
								case c_dnsRecord:
									// OR-ed so that any www CNAME among the domain's records keeps
									// the flag set until the domain ends.
									m_currentDomainContainsWWWPrefix |= writeStartDnsRecord();
									break;
								default:
									defaultWriteStartElement();
									break;
							}
							break;
						}
						case XmlNodeType.EndElement:
						{
							switch( m_originalXmlReader.Name )
							{
								case c_clientNodeName: 
									writeEndClient();
									break;
								case c_domainNodeName:
									writeEndDomain();
									break;
								case c_domainAliasNodeName:
									writeEndDomainAlias();
									break;						
								default:
									defaultWriteEndElement();
									break;
							}
							break;
						}
					}
				}
			}
			finally
			{
				// Both streams are closed before the move, so the temporary file is complete and
				// neither file is locked.
				if( m_originalXmlReader is XmlReader )
					m_originalXmlReader.Close();
				if( m_validatedXmlWriter is XmlWriter )
					m_validatedXmlWriter.Close();
				m_originalXmlReader = null;
				m_validatedXmlWriter = null;
			}

			// Reached only when the copy finished without an exception.
			FileUtils.MoveFile( tempFilePath, m_fileToValidation, true );
		}
		
		/// <summary>
		/// Limits already replayed after the client start tag are dropped here; limits that were
		/// not stored in the first pass are copied in place.
		/// </summary>
		private void writeClientLimits()
		{
			if( m_clientLimits.ContainsKey( m_currentClientLogin ) )
				readElementXml();
			else
				defaultWriteStartElement();
		}

		/// <summary>
		/// Copies every client attribute, cutting locale at the first hyphen, e.g. "en-US" becomes
		/// "en".
		/// </summary>
		private void validateClientAttibutes()
		{
			while ( m_originalXmlReader.MoveToNextAttribute() )
			{
				if( m_originalXmlReader.Name == c_clientLocalAttrName )
				{
					string clientLocale = m_originalXmlReader.Value;
					if ( clientLocale.IndexOf( '-' ) != -1 )
						clientLocale = clientLocale.Split( '-' )[0];
					m_validatedXmlWriter.WriteAttributeString( m_originalXmlReader.Name, clientLocale);
				}
				else
					m_validatedXmlWriter.WriteAttributeString( m_originalXmlReader.Name, m_originalXmlReader.Value );
			}
			// Returns the reader from the attributes to the element, so later IsEmptyElement
			// checks refer to the element.
			m_originalXmlReader.MoveToElement();
		}

		/// <summary>
		/// Writes the start tag and copies all attributes unchanged, including defaulted ones.
		/// </summary>
		protected void writeStartElementWithAttributes()
		{
			m_validatedXmlWriter.WriteStartElement( m_originalXmlReader.Name );
			m_validatedXmlWriter.WriteAttributes( m_originalXmlReader, true );
		}
		#endregion
		
		#region virtual members

		/// <summary>
		/// First-pass detection of an existing www CNAME; only the host without a trailing dot
		/// matches here, while the second pass also accepts the dotted form.
		/// </summary>
		protected virtual void readStartDnsRecord()
		{
			if( m_originalXmlReader.GetAttribute( c_dnsRecrdTypeAttrName ) == c_cnameDsnType && 
				m_originalXmlReader.GetAttribute( c_dnsRecrdHostAttrName ) == m_currentDomainNameWithWWW )
			{
				( ( DomainInfo )m_domains[ m_currentDomainName ] ).WWW = true;
			}
		}
		protected virtual void defaultReadStartElement()
		{}

		protected virtual void defaultReadEndElement()
		{}
		
		/// <summary>
		/// Resets emptiness for the new domain and registers it in m_domains and
		/// m_domainsWithoutLimits; a later DomainLimit removes it from that list.
		/// </summary>
		protected virtual void readStartDomain()
		{					
			m_firstDomainReaded = true;
			m_isCurrentDomainEmpty = true;
			// skip domain without name (domain name = <empty>.<empty> )
			m_currentDomainName = getObjectName( c_domainNameAttrName, c_domainDisplayNameAttrName );
			if( m_currentDomainName == null || m_currentDomainName == string.Empty )
				readElementXml();
			else
			{			
				m_currentDomainNameWithWWW = "www." + m_currentDomainName;
				m_domainsWithoutLimits.Add( m_currentDomainName );
				m_domains.Add( m_currentDomainName, new DomainInfo( m_currentDomainName, IDNA.ToUnicode ( m_currentDomainName ) ) );

				// A self-closing Domain has no end event and no children, so it is stored as empty
				// now.
				if( m_originalXmlReader.IsEmptyElement )
					( ( DomainInfo )m_domains[ m_currentDomainName ] ).IsEmpty = m_isCurrentDomainEmpty;
			}			
		}

		/// <summary>
		/// Stores whether any content child was seen between the Domain start and end.
		/// </summary>
		protected virtual void readEndDomain()
		{
			( ( DomainInfo )m_domains[ m_currentDomainName ] ).IsEmpty = m_isCurrentDomainEmpty;
		}
		
		/// <summary>
		/// A self-closing alias is recorded at once, because no DomainAlias end element follows.
		/// </summary>
		protected virtual void readStartDomainAlias()
		{		
			m_currentAliasName = getObjectName( c_domainAliasNameAttrName, c_domainAliasDisplayNameAttrName );
			// skip domain alias without name
			if( m_currentAliasName == null || m_currentAliasName == string.Empty )
				readElementXml();
			else if( m_originalXmlReader.IsEmptyElement )
				readEndDomainAlias();
		}

		protected virtual void readEndDomainAlias()
		{
			addDomainAlias( m_currentAliasName, m_currentDomainName );
			m_currentAliasName = null;
		}

		/// <summary>
		/// Starts a new client: no domain read yet, and no limits until a ClientLimit shows up.
		/// </summary>
		protected virtual void readStartClient()
		{
			m_currentClientLogin = m_originalXmlReader.GetAttribute( c_clientLoginAttrName );
			
			m_firstDomainReaded = false;
			m_clientsWithoutLimits.Add( m_currentClientLogin );
		}
	
		protected virtual void readEndClient()
		{
			m_currentClientLogin = null;
		}
		
		/// <summary>
		/// ClientLimit before the client's first Domain is not stored, so writeClientLimits copies
		/// it in place; after a domain it is stored so the second pass can move it up to the client
		/// start. StringDictionary.Add throws on a repeated login.
		/// </summary>
		protected virtual void readClientLimits()
		{
			m_clientsWithoutLimits.Remove( m_currentClientLogin );

			if( !m_firstDomainReaded ) return;

			m_clientLimits.Add( m_currentClientLogin, readElementXml() );
		}

		/// <summary>
		/// Stores the domain's limits for replay right after the Domain start tag;
		/// writeDomainLimits drops the original element.
		/// </summary>
		protected virtual void readDomainLimits()
		{
			m_domainsWithoutLimits.Remove( m_currentDomainName );
			m_domainsLimits.Add( m_currentDomainName, readElementXml() );
		}

		/// <summary>
		/// DomainAlias ends go through writeEndDomainAlias so the current alias is cleared; every
		/// other element simply closes.
		/// </summary>
		protected virtual void defaultWriteEndElement()
		{
			switch( m_originalXmlReader.Name )
            {
				case c_domainAliasNodeName:
					writeEndDomainAlias();
					break;
				default:
					m_validatedXmlWriter.WriteEndElement();
					break;
			}
		}

		/// <summary>
		/// Copies an element's start tag; a self-closing element is closed at once, because the
		/// loop gets no EndElement for it.
		/// </summary>
		protected virtual void defaultWriteStartElement()
		{
			
			writeStartElementWithAttributes();
			if( m_originalXmlReader.IsEmptyElement )
				defaultWriteEndElement();
		}

		protected virtual void writeStartDomain()
		{
			//skip domain without name (domain name = <empty>.<empty> )
			m_currentDomainName = getObjectName( c_domainNameAttrName, c_domainDisplayNameAttrName );

			// skip deleted domap
			if( m_deletingDomains.Contains( m_currentDomainName ) )
			{
				m_currentDomainName = null;
				readElementXml();
				return;
			}

			m_currentDomainName = getObjectName( c_domainNameAttrName, c_domainDisplayNameAttrName );
			if( m_currentDomainName == null || m_currentDomainName == string.Empty )
				readElementXml();
			else
			{
				m_currentDomainNameWithWWW = "www." + m_currentDomainName;
				writeStartElementWithAttributes();
				// The limits go first inside the domain, either the stored original or a default
				// DomainLimit.
				if( m_domainsLimits.ContainsKey( m_currentDomainName ) )
					m_validatedXmlWriter.WriteRaw( m_domainsLimits[ m_currentDomainName ] as string );
				else if( m_domainsWithoutLimits.Contains( m_currentDomainName ) )
					writeDefaultDomainLimits();

				if( m_originalXmlReader.IsEmptyElement )
					defaultWriteEndElement();
			}
		}

		protected virtual void writeEndDomain()
		{
			if( ((DomainInfo)m_domains[ m_currentDomainName ]).WWW && !m_currentDomainContainsWWWPrefix )
			{
				m_validatedXmlWriter.WriteStartElement( c_dnsRecord );
				m_validatedXmlWriter.WriteAttributeString( c_dnsRecrdTypeAttrName, c_cnameDsnType );
				m_validatedXmlWriter.WriteAttributeString( c_dnsRecrdHostAttrName, m_currentDomainNameWithWWW + "." );
				m_validatedXmlWriter.WriteAttributeString( c_dnsRecrdIpValAttrName, m_currentDomainName + "." );
				m_validatedXmlWriter.WriteEndElement( );
			}
			m_validatedXmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Dropped aliases are skipped whole, with their end element.
		/// </summary>
		protected virtual void writeStartDomainAlias()
		{
			m_currentAliasName = getObjectName( c_domainAliasNameAttrName, c_domainAliasDisplayNameAttrName );
			// skip deleted aliases
			if( m_deletingAliases.Contains( m_currentAliasName ) )
			{
				readElementXml();
				m_currentAliasName = null;
			}
			else
			{
				writeStartElementWithAttributes();
				if( m_originalXmlReader.IsEmptyElement )
					defaultWriteEndElement();
			}
		}

		protected virtual void writeEndDomainAlias()
		{
			if( m_currentAliasName == null && m_currentAliasName != string.Empty ) return;

			m_currentAliasName = null;
			m_validatedXmlWriter.WriteEndElement();
		}

		/// <summary>
		/// DomainLimit is always dropped here, because writeStartDomain already wrote the limits
		/// right after the domain start tag.
		/// </summary>
		protected virtual void writeDomainLimits()
		{
			readElementXml();
		}

		/// <summary>
		/// Reads the current element whole and leaves the reader on its end, so that the main
		/// loop's Read lands on the next node even when no whitespace follows.
		/// </summary>
		protected string readElementXml()
		{
			using( XmlReader subtree = m_originalXmlReader.ReadSubtree() )
			{
				subtree.Read();
				return subtree.ReadOuterXml();
			}
		}

		/// <summary>
		/// Copies the record unchanged and returns true when it is a CNAME for www plus the current
		/// domain, with or without a trailing dot.
		/// </summary>
		protected virtual bool writeStartDnsRecord()
		{
			bool result = false;
			if( m_originalXmlReader.GetAttribute( c_dnsRecrdTypeAttrName ) == c_cnameDsnType && 
				( m_originalXmlReader.GetAttribute( c_dnsRecrdHostAttrName ) == m_currentDomainNameWithWWW ||
				m_originalXmlReader.GetAttribute( c_dnsRecrdHostAttrName ) == m_currentDomainNameWithWWW + "." ) )
			{
				result = true;
			}
			
			writeStartElementWithAttributes();
			if( m_originalXmlReader.IsEmptyElement )
				defaultWriteEndElement();
			return result;
		}
		

		/// <summary>
		/// Client attributes must be written before any child content; the limits are inserted
		/// immediately after them, so a ClientLimit always comes first inside the client.
		/// </summary>
		protected virtual void writeStartClient()
		{
			m_validatedXmlWriter.WriteStartElement( m_originalXmlReader.Name );
			m_currentClientLogin = m_originalXmlReader.GetAttribute( c_clientLoginAttrName );
			validateClientAttibutes();
			
			if( m_clientLimits.ContainsKey( m_currentClientLogin ) )
				m_validatedXmlWriter.WriteRaw( (string)m_clientLimits[ m_currentClientLogin ] );
			else if( m_clientsWithoutLimits.Contains( m_currentClientLogin ) )
				writeDefaultClientLimits();			

			if( m_originalXmlReader.IsEmptyElement )
				defaultWriteEndElement();
		}

		protected virtual void writeEndClient()
		{
			m_currentClientLogin = null;
			defaultWriteEndElement();
		}

		/// <summary>
		/// Writes a self-closing element from a new ClientLimit's default field values.
		/// </summary>
		protected virtual void writeDefaultClientLimits()
		{
			writeObject( new ClientLimit(), true ); 
		}

		protected virtual void writeDefaultDomainLimits()
		{
			writeObject( new DomainLimit(), true );
		}
		#endregion

		#region common methods

		/// <summary>
		/// Builds an object of the type named like the current element, setting public string and
		/// long fields from attributes of the same name; fields of other types or without an
		/// attribute keep their defaults, and a non-numeric long value throws.
		/// </summary>
		protected object readObject()
		{
			Type objType	= Type.GetType( string.Format( m_objectsNamespace, m_originalXmlReader.Name ) );
			object newObj	= Activator.CreateInstance( objType );
			
			FieldInfo[] objFields	= objType.GetFields( BindingFlags.Instance|BindingFlags.Public|BindingFlags.SetField );
			foreach( FieldInfo fld in objFields )
			{
				string valueFromXml = m_originalXmlReader.GetAttribute( fld.Name );
				if ( valueFromXml == null ) continue;
				if ( fld.FieldType.ToString() == "System.String" )
				{
					if( valueFromXml != null)
						fld.SetValue( newObj, valueFromXml );

				}
				else if( fld.FieldType.ToString() == "System.Int64" && valueFromXml != null)
					fld.SetValue( newObj, System.Convert.ToInt64(valueFromXml) );
			}
			return newObj;
		}

		/// <summary>
		/// Element name is the last dot-separated part of the type name; each public field becomes
		/// an attribute, and null or empty-string fields are skipped, so a long 0 is still written
		/// as "0".
		/// </summary>
		protected void writeObject( object objectToWrite, bool writeEndElement ) 
		{

			if( objectToWrite == null )
				throw new ArgumentNullException( "objectToWrite" );
			
			Type objType = objectToWrite.GetType();
			string[] typeNameParts = objType.Name.Split( '.' );

			m_validatedXmlWriter.WriteStartElement( typeNameParts[ typeNameParts.Length - 1 ] );
			
			FieldInfo[] objFields	= objType.GetFields( BindingFlags.Instance|BindingFlags.Public|BindingFlags.GetField );
			
			foreach( FieldInfo fld in objFields )
			{
				object valueToWrite	= fld.GetValue( objectToWrite );
				if( valueToWrite != null && !string.Empty.Equals( valueToWrite ) ) 
					m_validatedXmlWriter.WriteAttributeString( fld.Name, valueToWrite.ToString() );
			}

			if( writeEndElement )
				m_validatedXmlWriter.WriteEndElement();
		}

		#endregion
		#region protected class IDNA

		/// <summary>
		/// Wrappers around the DnsIDNA conversions that keep a trailing dot and a leading wildcard
		/// label, which the conversion itself does not receive.
		/// </summary>
		protected abstract class IDNA
		{	
			public static string ToASCII( string name )
			{
				if( name == null )
					throw new ArgumentNullException( "name" );
				if( name == string.Empty )
					throw new ArgumentException( "name" );
		
				bool hasFinalDot = ( name[ name.Length - 1 ] == '.' );
				bool hasFormDOT = ( name[ 0 ] == '*' );
				// Example: "*.name.example." becomes "name.example" here, and the result gets back
				// "." and then "*.".
				string result = realdev.net.idna.DnsIDNA.toASCII( name.Trim( '.', '*' ) );
				if( hasFinalDot )
					result += '.';
				if( !hasFormDOT )
					return result;
				return "*." + result;
			}

			public static string ToUnicode( string name )
			{
				if( name == null )
					throw new ArgumentNullException( "name" );
				if( name == string.Empty )
					throw new ArgumentException( "name" );
		
				// Only a trailing dot is preserved; no wildcard handling here.
				if( name[ name.Length - 1 ] == '.' )
					return realdev.net.idna.DnsIDNA.toUnicode( name.Trim( '.' ) ) + '.';
				return realdev.net.idna.DnsIDNA.toUnicode( name.Trim( '.' ) );
			}
		}
		#endregion
		#region protected class DomainInfo

		/// <summary>
		/// Per-domain record from the first pass: the IDNA display name, whether the domain is
		/// empty, whether it needs www, its alias names and its short subdomain names.
		/// </summary>
		protected class DomainInfo
		{
			public string DomainName
			{
				get { return m_domainName; }
			}

			public string DisplayName
			{
				get { return m_displayName; }
			}

			public bool IsEmpty
			{
				get { return m_isEmpty; }
				set { m_isEmpty = value; }
			}

			public bool WWW
			{
				get { return m_www; }
				set { m_www = value; }
			}

			public StringCollection Aliases
			{
				get { return m_aliases; }
			}

			public StringCollection Subdomains
			{
				get { return m_subdomains;  }
			}

			private bool			m_isEmpty;
			private bool			m_www;

			private string			m_domainName;
			private string			m_displayName;
			private StringCollection m_aliases = new StringCollection();
			private StringCollection m_subdomains = new StringCollection();
		
			public DomainInfo( string domainName, string displayName )
			{ 
				m_domainName = domainName;
				m_displayName = displayName;
			}
		}
		#endregion

	} // class ZalnotorDumpValidator75
} 
