/*
 * Keeps an in-memory list of CMailAccount objects that is filled from an XML server dump, where
 * MailList and MailBox elements sit inside Domain elements, or from an XML fragment of account
 * nodes, and is written back as one "Accounts" element. The list is created on the first Add and
 * set back to null by Clear. Duplicates are judged by CMailAccount.Equals, both when adding and in
 * KillDuplicates. GetDomainList groups the accounts into DomainInfo objects by domain name,
 * ignoring case, and WriteDomainInfo writes one element per group.
 */
using System;
using System.IO;
using System.Resources;

using System.Xml;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Содержит список почтовых аккаунтов
	/// </summary>
	public class CAccountMng
	{
		/// <summary>
		/// Null until the first Add and again after Clear, so Count reports 0 in both states.
		/// </summary>
		private System.Collections.ArrayList	m_list = null;

		public CAccountMng()
		{
		}

		#region accessors
		public int Count
		{
			get
			{
				if( m_list == null)
					return 0;
				else
					return m_list.Count;
			}
		}

		public CMailAccount this[int Index]
		{
			get
			{
				return (CMailAccount)m_list[Index];
			}
		}
		#endregion

		#region методы управления списком аккаунтов
		public void Add( CMailAccount MailAccount)
		{
			if( MailAccount == null)
				throw new System.ArgumentNullException( " MailAccount");

			if( m_list == null)
				m_list = new System.Collections.ArrayList();

			// IndexOf compares with Equals, so an account equal to one already stored is silently
			// not added.
			if( m_list.IndexOf( MailAccount) < 0)
				m_list.Add( MailAccount);
		}

		/// <summary>
		/// Returns the newly built object even when an equal account was already present and this
		/// one was therefore not stored.
		/// </summary>
		public CMailAccount Add( string UserName, string UserPassword, string Domain)
		{
			CMailAccount MailAccount = new CMailAccount( UserName, UserPassword, Domain);
			Add( MailAccount);
			return MailAccount;
		}

		/// <summary>
		/// Добавляет список почтовых аккаунтов из дампа для Zalnotor-сервера
		/// </summary>
		/// <param name="FileName">Имя файла дампа</param>
		public void AddFromZalnotorDump( string FileName)
		{
			// Parse file located
			if( FileName!=null && FileName!=string.Empty && System.IO.File.Exists(FileName))
			{
				try
				{
					// A null or empty file name, or a file that does not exist, fails the check
					// above and adds nothing, without any error.
					using( StreamReader StrReader = new StreamReader(FileName))
					{
						// create XmlTextReader
						XmlTextReader XmlReader = new XmlTextReader(StrReader);
						// With no resolver, the reader does not fetch external DTDs or entities
						// that the dump refers to.
						XmlReader.XmlResolver = null;

						string	domainName = null;
						// ReadOuterXml leaves the reader on the node after the element it
						// consumed, so this flag makes the next pass examine that node instead of
						// calling Read and skipping it.
						bool	nodeRead = false;

						while( nodeRead || XmlReader.Read())
						{
							nodeRead = false;
							MailLogger.Debug( XmlReader.NodeType.ToString(), XmlReader.Name);

							if( XmlReader.NodeType == XmlNodeType.Element)
							{
								switch( XmlReader.Name)
								{
									// Only elements that appear after this start tag and before
									// the matching end tag get this domain.
									case "Domain":
										// Remember domain name
										domainName = XmlReader.GetAttribute("dom_name");
										break;
									case "MailList":
										// A MailList outside any Domain is not consumed as a
										// whole, so the loop goes on to its child nodes one by
										// one.
										if( domainName != null)
										{
											// Parse mail-list node
											CMailAccount MailList = new CMailAccount( XmlReader.GetAttribute("name"), string.Empty, domainName);
											// Hands the whole element with its children to the
											// account as text and moves the reader past the
											// element's end.
											MailList.readMailListDataFromZalnotorDump( XmlReader.ReadOuterXml());
											nodeRead = true;
											Add( MailList);
										}
										break;
									case "MailBox":
										if( domainName != null)
										{
											// Parse mail-box node
											CMailAccount MailBox = new CMailAccount( XmlReader.GetAttribute("mail_name"), string.Empty, domainName);
											MailBox.readMailBoxDataFromZalnotorDump( XmlReader.ReadOuterXml());
											nodeRead = true;
											Add( MailBox);
										}
										break;
								}
							}
							else if( XmlReader.NodeType == XmlNodeType.EndElement & XmlReader.Name == "Domain")
							{
								// Forget domain name
								domainName = null;
							}
						}
					}
				}
				catch( Exception exception)
				{
					// A parse error is logged and not rethrown, so accounts added before the error
					// stay in the list.
					MailLogger.HandleException( exception, false, true);
				}
			}
		}

		public void Remove( CMailAccount MailAccount)
		{
			if( m_list != null)
				m_list.Remove( MailAccount);
		}

		public void Clear()
		{
			// Discards the whole list, and the next Add starts a fresh one.
			m_list = null;
		}

		public void LoadFrom( string XmlCommand)
		{
			if( XmlCommand == null)
				throw new System.ArgumentNullException( "XmlCommand");

			StringReader StrReader = new StringReader( XmlCommand);
			XmlTextReader XmlReader = new XmlTextReader( StrReader);
			XmlReader.XmlResolver = null;
			// Account nodes are passed to CMailAccount.ReadMailAccount and every other node is
			// skipped with a single Read.
			while( XmlReader.EOF == false)
			{
				if( CMailAccount.IsMailAccountNode( XmlReader))
					Add( CMailAccount.ReadMailAccount( XmlReader));
				else
					XmlReader.Read();
			}
		}

		/// <summary>
		/// Reads from the reader's current position up to its end, and leaves the reader open for
		/// the caller.
		/// </summary>
		public void LoadFrom( XmlTextReader reader)
		{
			if( reader == null)
				throw new System.ArgumentNullException( "reader");

			while( reader.EOF == false)
			{
				if( CMailAccount.IsMailAccountNode( reader))
					Add( CMailAccount.ReadMailAccount( reader));
				else
					reader.Read();
			}
		}

		public void SaveToXml( XmlWriter writer)
		{
			if( writer == null)
				throw new System.ArgumentNullException( "writer");

			writer.WriteStartElement( "Accounts");
			// With no accounts, this writes an empty Accounts element.
			for( int i = 0; i < Count; ++i)
				CMailAccount.WriteMailAccount( this[i], writer, true);
			writer.WriteEndElement();
		}

		public string SaveToString()
		{
			StringWriter strWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);
			SaveToXml( xmlWriter);
			xmlWriter.Flush();
			xmlWriter.Close();
			// Closing the XML writer first makes sure all buffered output has reached the
			// StringWriter before its text is taken.
			return strWriter.ToString();
		}

		public void Sort()
		{
			if( m_list != null)
				m_list.Sort( new CMailAccountComparer());
		}

		/// <summary>
		/// Keys are lower-cased, so "Mail.Org" and "mail.org" share one DomainInfo named after
		/// whichever spelling came first. The array follows Hashtable order, not list order.
		/// </summary>
		public DomainInfo[] GetDomainList()
		{
			System.Collections.Hashtable	Domains = new System.Collections.Hashtable();

			for( int i = 0; i < Count; ++i)
			{
				string			domainName = this[i].DomainName;
				DomainInfo		domain = null;

				if( Domains.ContainsKey( domainName.ToLower()) == false)
				{
					// Create new domain
					domain = new DomainInfo( domainName);
					Domains.Add( domainName.ToLower(), domain);
				}
				else
					domain = (DomainInfo)Domains[ domainName.ToLower()];

				domain.AddAccount( this[i]);
			}

			DomainInfo[] retList = new DomainInfo[Domains.Count];
			Domains.Values.CopyTo( retList, 0);
			return retList;
		}

		public int	WriteDomainInfo( XmlWriter writer)
		{
			if( writer == null)
				throw new System.ArgumentNullException( "writer");

			DomainInfo[] DomainList = GetDomainList();
			for( int i = 0; i < DomainList.Length; ++i)
			{
				writer.WriteStartElement( "domain");
				writer.WriteAttributeString( "name", DomainList[i].DomainName);
				// Count is the number of distinct accounts that AddAccount stored for the domain.
				writer.WriteAttributeString( "count", DomainList[i].Count.ToString());
				writer.WriteEndElement();
			}

			// Returns the number of domain elements written.
			return DomainList.Length;
		}

		public void	KillDuplicates()
		{
			for( int i = 0; i < Count; ++i)
			{
				// j is advanced only when nothing was removed, because removing an element shifts
				// the ones after it down by one.
				for( int j = i + 1; j < Count; )
				{
					if( this[j].Equals( this[i]))
						Remove( this[j]);
					else
						j++;
				}
			}
		}

		/// <summary>
		/// Both names are compared ignoring case. When DomainName is null, the domain is taken from
		/// UserName by splitting it, and if that gives no domain, no account can match and the
		/// method returns null.
		/// </summary>
		public CMailAccount	Find( string UserName, string DomainName)
		{
			if( UserName == null)
				throw new System.ArgumentNullException( "UserName");

			if( DomainName == null)
			{
				// Try to split UserName
				string user, domain;
				CMailAccount.SplitMailAccount( UserName, out user, out domain);
				if( domain != null && domain != string.Empty)
					DomainName = domain;
			}

			for( int i = 0; i < Count; ++i)
			{
				if( this[i].UserName.ToLower() == UserName.ToLower() && DomainName != null &&  this[i].DomainName.ToLower() == DomainName.ToLower())
					return this[i];
			}
			return null;
		}
		#endregion
	}

	/// <summary>
	/// Holds the accounts of one domain for GetDomainList. The list is created on the first
	/// AddAccount, and accounts equal to one already stored are ignored.
	/// </summary>
	public class DomainInfo
	{
		private string						m_domain;
		private System.Collections.ArrayList	m_accounts;

		public	DomainInfo( string DomainName)
		{
			m_domain = DomainName;
		}
	  
		public void				AddAccount( CMailAccount MailAccount)
		{
			if( m_accounts == null)
				m_accounts = new System.Collections.ArrayList();

			if( m_accounts.IndexOf( MailAccount) < 0)
				m_accounts.Add( MailAccount);
		}

		public string			DomainName
		{
			get
			{
				return m_domain;
			}
		}

		public int				Count
		{
			get
			{
				if( m_accounts == null)
					return 0;
				else
					return m_accounts.Count;
			}
		}

		public CMailAccount	this[int Index]
		{
			get
			{
				return (CMailAccount)m_accounts[Index];
			}
		}
	}
}
