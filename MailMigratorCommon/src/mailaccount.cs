/*
 * Models a mail account and its optional autoresponder, and moves them to and from XML. An account
 * is written as one Account element whose attributes include the autoresponder's Ar* attributes.
 * ReadMailAccount reads the same attributes back and advances the reader to the next element. Two
 * internal readers fill an existing account from separately parsed XML strings holding mailbox or
 * mail list data. Mail lists reuse the forward fields: members go into Forward, the enabled state
 * into ForwardEnabled, and a non-null admin address marks the account as both a list and a group.
 */
using System;
using System.Xml;

namespace MailMigratorCommon
{
	/// <summary>
	/// The text and address setters store empty strings as null, so null is the single "not set"
	/// value that HasResponder and the writer check.
	/// </summary>
	public class CMailAutoresponder
	{
		bool m_enable = false;
		string m_subject = null;
		string m_body = null;
		string m_replyto = null;
		string m_redirto = null;
		int m_daylimit = 0;

		public CMailAutoresponder()
		{
		}

		/// <summary>
		/// Enable or disable responder
		/// </summary>
		public bool Enable
		{
			get { return m_enable;}
			set { m_enable = value; }
		}

		/// <summary>
		/// Subject string
		/// </summary>
		public string Subject
		{
			get { return m_subject; }
			set 
			{
				if(value == string.Empty)
				{
					value = null;
				}
				m_subject = value; 
			}
		}

		/// <summary>
		/// Text body
		/// </summary>
		public string TextBody
		{
			get { return m_body; }
			set 
			{
				if(value == string.Empty)
				{
					value = null;
				}
				m_body = value; 
			}
		}

		/// <summary>
		/// Reply to
		/// </summary>
		public string ReplyTo
		{
			get { return m_replyto; }
			set 
			{ 
				m_replyto = CMailAccount.CheckEmail (value);
				if(m_replyto == string.Empty)
				{
					m_replyto = null;
				}
			}
		}

		/// <summary>
		/// Redirect to
		/// </summary>
		public string RedirectTo
		{
			get { return m_redirto; }
			set 
			{ 
				m_redirto = CMailAccount.CheckEmail (value);
				if(m_redirto == string.Empty)
				{
					m_redirto = null;
				}
			}
		}

		/// <summary>
		/// Works once on N-days.
		/// </summary>
		public int DayLimit
		{
			get { return m_daylimit; }
			set { m_daylimit = value; }
		}

		/// <summary>
		/// Enable and DayLimit do not count here. An enabled responder with no subject, body or
		/// addresses reports false, and the account writer then omits all of its attributes.
		/// </summary>
		public bool HasResponder
		{
			get
			{
				return (m_subject != null) ||
					(m_body != null) ||
					( ReplyTo != null ) ||
					( RedirectTo != null );
			}
		}

		internal static void WriteAutoresponder (CMailAutoresponder responder,
			XmlWriter XmlWriter)
		{
			// Enable is lowercased to "true" or "false" because ReadAutoresponder compares the
			// value case-sensitively and accepts only "true", "1", "-1" or "t".
			XmlWriter.WriteAttributeString (Attribute_ArEnable, responder.Enable.ToString().ToLower ());
			if(responder.Subject != null)
			{
				XmlWriter.WriteAttributeString (Attribute_ArSubject, responder.Subject);
			}
			if(responder.TextBody != null)
			{
				XmlWriter.WriteAttributeString (Attribute_ArBody, responder.TextBody);
			}
			if(responder.ReplyTo != null)
			{
				XmlWriter.WriteAttributeString (Attribute_ArReplyTo, responder.ReplyTo);
			}
			if(responder.RedirectTo != null)
			{
				XmlWriter.WriteAttributeString (Attribute_ArRedirTo, responder.RedirectTo);
			}
			// A DayLimit of zero or less is omitted, and reading it back leaves the default of 0.
			if(responder.DayLimit > 0)
			{
				XmlWriter.WriteAttributeString (Attribute_ArDayLimit, responder.DayLimit.ToString ());
			}
		}

		// ensure we write element! - Write EndElement!
		internal void WriteAutoresponder (XmlWriter XmlWriter)
		{
			WriteAutoresponder (this, XmlWriter);
		}

		// node must be in correct state!
		internal static CMailAutoresponder ReadAutoresponder (XmlReader XmlReader)
		{
			// Returns null when ArEnable is missing or empty, even if other Ar* attributes are
			// present. Only the attributes of the reader's current node are read, and the reader
			// is not moved.
			CMailAutoresponder responder = null;
			string t;
			t = XmlReader.GetAttribute(Attribute_ArEnable);
			if(t != null && t != string.Empty)
			{
				responder = new CMailAutoresponder();
				if( t == "true" || t == "1" ||
					t == "-1" || t == "t") 
				{
					responder.Enable = true;
				}

				t = XmlReader.GetAttribute (Attribute_ArDayLimit);
				if(t != null && t  != string.Empty) 
				{
					try 
					{
						// A DayLimit that does not parse is ignored and stays 0.
						responder.DayLimit = Int32.Parse (t);
					} 
					catch (Exception) 
					{
					}
				}
				// These values go through the property setters, so empty attributes become null
				// and the address attributes are cleaned by CheckEmail.
				responder.Subject = XmlReader.GetAttribute (Attribute_ArSubject);
				responder.TextBody = XmlReader.GetAttribute(Attribute_ArBody);
				responder.RedirectTo = XmlReader.GetAttribute (Attribute_ArRedirTo);
				responder.ReplyTo = XmlReader.GetAttribute (Attribute_ArReplyTo);

			} 

			return responder;
		}
#region Consts
		public const string Attribute_ArEnable = "ArEnable";
		public const string Attribute_ArSubject = "ArSubject";
		public const string Attribute_ArBody = "ArBody";
		public const string Attribute_ArReplyTo = "ArReplyTo";
		public const string Attribute_ArRedirTo = "ArRedirTo";
		public const string Attribute_ArDayLimit = "ArDayLimit";
#endregion
	}

	public class CMailAccount
	{
		public const string Node_Account = "Account";
		public const string Node_Accounts = "Accounts";
		public const string Attribute_Account_Name = "Name";
		public const string Attribute_Account_Pwd = "Pwd";
		public const string Attribute_Domain = "Domain";
		public const string Attribute_Forward = "Forward";
		public const string Attribute_MailAlias = "MailAlias";
		public const string Attribute_ForwardEnabled = "ForwardEnabled";
		public const string Attribute_MailQuota = "MailQuota";
		public const string Attribute_MailGroup = "MailGroup";
		public const string Attribute_MailListAdmin = "MailListAdmin";
		string m_userName;
		string m_userPassword;
		/// <summary>
		/// -1 means no quota; WriteMailAccount writes the quota only when it is above zero.
		/// </summary>
		long m_quota = -1;
		string m_domain;
		string m_forward;
		string m_mailAlias;
		bool m_forwardEnabled = false;
		// Mail Group
		bool m_isGroup = false;
		// List Stuff
		string m_mailListEMail;
		/// <summary>
		/// Created on first access to Responder, so reading that property alone makes this field
		/// non-null.
		/// </summary>
		CMailAutoresponder m_responder = null;



		public static bool IsMailAccountNode (XmlReader XmlReader)
		{
			if(XmlReader == null)
			{
				throw new ArgumentNullException ("XmlReader");
			}
			return XmlReader.NodeType == XmlNodeType.Element && 
				XmlReader.Name == Node_Account;
		}

		public static CMailAccount ReadMailAccount (XmlReader XmlReader)
		{
			// Returns null without moving the reader when it is not on an Account element.
			if(IsMailAccountNode (XmlReader))
			{
				// The constructor throws when Name or Pwd is absent, because GetAttribute then
				// returns null.
				CMailAccount retValue = new CMailAccount (XmlReader.GetAttribute (Attribute_Account_Name),
					XmlReader.GetAttribute (Attribute_Account_Pwd), XmlReader.GetAttribute (CMailAccount.Attribute_Domain));
				string tmp = XmlReader.GetAttribute (Attribute_Forward);
				if(tmp != null && tmp != String.Empty) 
				{
					retValue.Forward = tmp;
				}
				tmp = XmlReader.GetAttribute (Attribute_MailAlias);
				if(tmp != null && tmp != String.Empty) 
				{
					retValue.MailAlias = tmp;
				}
				tmp = XmlReader.GetAttribute (Attribute_ForwardEnabled);
				if(tmp != null && tmp != String.Empty) 
				{
					tmp = tmp.Trim().ToLower();
					// The value is trimmed and lowercased first, so the "True" that
					// WriteMailAccount produces from bool.ToString reads back as true. Any other
					// value leaves the flag false.
					if( tmp == "true" || tmp == "1" ||
						tmp == "-1" || tmp == "t") 
					{
						retValue.ForwardEnabled = true;
					}
				}
				tmp = XmlReader.GetAttribute (Attribute_MailGroup);
				if(tmp != null && tmp != String.Empty) 
				{
					tmp = tmp.Trim().ToLower();
					if( tmp == "true" || tmp == "1" ||
						tmp == "-1" || tmp == "t") 
					{
						retValue.IsGroup = true;
					}
				}
				tmp = XmlReader.GetAttribute (Attribute_MailQuota);
				if(tmp != null && tmp != String.Empty)
				{
					try 
					{
						// A quota that fails to parse is dropped, and the account keeps -1.
						retValue.MailQuota = Int64.Parse (tmp);
					} 
					catch (Exception) 
					{
					}
				}
				tmp = XmlReader.GetAttribute (Attribute_MailListAdmin);
				if(tmp != null && tmp != String.Empty) 
				{
					retValue.MailListAdminMail = tmp;
				}
				// Autoresponder is optional data.
				retValue.m_responder = CMailAutoresponder.ReadAutoresponder (XmlReader);

				// goto next valid node, we do not check it.
				do 
				{
					// Reads at least once, then stops on the next element node or at EOF, so a
					// caller that loops on ReadMailAccount does not read this account twice.
					XmlReader.Read ();
				}while(XmlReader.NodeType != XmlNodeType.Element && !XmlReader.EOF);
				
				return retValue;
			}
			return null;
		}

		public static void WriteMailAccount (CMailAccount MailAccount, XmlWriter XmlWriter,
			bool EndElement)
		{
			if(MailAccount == null)
			{
				throw new ArgumentNullException("MailAccount");
			}
			if(XmlWriter == null)
			{
				throw new ArgumentNullException("XmlWriter");
			}
			// All attributes go onto one Account element, and the autoresponder adds its Ar*
			// attributes to the same element, so the element must still be open when they are
			// written.
			XmlWriter.WriteStartElement (Node_Account);
			XmlWriter.WriteAttributeString (Attribute_Account_Name, MailAccount.UserName);
			XmlWriter.WriteAttributeString (Attribute_Account_Pwd, MailAccount.UserPassword);
			if(MailAccount.m_domain != null && MailAccount.m_domain != string.Empty)
			{
				XmlWriter.WriteAttributeString (CMailAccount.Attribute_Domain, MailAccount.m_domain);
			}
			if(MailAccount.Forward != null) 
			{
				XmlWriter.WriteAttributeString (Attribute_Forward, MailAccount.Forward);
				// ForwardEnabled is written only together with Forward; for a mail list this pair
				// carries the member addresses and the enabled state.
				XmlWriter.WriteAttributeString (Attribute_ForwardEnabled, MailAccount.ForwardEnabled.ToString());
			}
			if(MailAccount.MailAlias != null)
			{
				XmlWriter.WriteAttributeString (Attribute_MailAlias, MailAccount.MailAlias);
			}
			if(MailAccount.MailQuota >  0)
			{
				XmlWriter.WriteAttributeString (Attribute_MailQuota, MailAccount.MailQuota.ToString ());
			}
			// IsGroup is also true for every mail list, so a list writes MailGroup as well as
			// MailListAdmin.
			if(MailAccount.IsGroup)
			{
				XmlWriter.WriteAttributeString (Attribute_MailGroup, MailAccount.IsGroup.ToString ());
			}
			if(MailAccount.IsMailList)
			{
				XmlWriter.WriteAttributeString (Attribute_MailListAdmin, MailAccount.MailListAdminMail);
			}
			if(MailAccount.HasResponder)
			{
				MailAccount.Responder.WriteAutoresponder (XmlWriter);
			}
			// Passing false leaves the Account element open so the caller can add content and
			// close it itself.
			if(EndElement) 
			{
				XmlWriter.WriteEndElement ();
			}
		}

		/// <summary>
		/// Walks every element in the XML string and folds the recognised ones into this account,
		/// ignoring unknown elements. Repeated MailRedir or alias elements accumulate through the
		/// Add methods with ';' separators. Touching Responder here creates it, but it is written
		/// later only if a subject, body or address was set.
		/// </summary>
		internal void readMailBoxDataFromZalnotorDump (string Xml)
		{
			System.IO.StringReader strT = new System.IO.StringReader (Xml);
			System.Xml.XmlTextReader xmlText = new XmlTextReader (strT);
			// Clearing the resolver stops the reader from fetching external entities or DTDs
			// referenced by the string.
			xmlText.XmlResolver = null;
			while(xmlText.Read()) 
			{
				if(xmlText.NodeType == XmlNodeType.Element) 
				{
					// dump generate next, have mailbox properies
					if(xmlText.Name == "MailBox") 
					{
						string t = xmlText.GetAttribute ("redirect");
						if(t != null && t.ToLower() == "true")
						{
							this.ForwardEnabled = true;
						}
						// AddForward ignores a null or empty address, so a missing redir_addr
						// attribute changes nothing.
						this.AddForward (xmlText.GetAttribute ("redir_addr"));
						t = xmlText.GetAttribute ("mail_group");
						if(t != null && t.ToLower() == "true")
						{
							this.IsGroup = true;
						}
						t = xmlText.GetAttribute ("autoresponder");
						if(t!=null && t.ToLower() == "true") 
						{
							this.Responder.Enable = true;
						}
						t = xmlText.GetAttribute ("mbox_quota");
						if(t != null)
						{
							try 
							{
								// Unlike ReadMailAccount, this also parses an empty mbox_quota;
								// the exception is swallowed and the quota is unchanged.
								this.MailQuota = Int64.Parse (t);
							} 
							catch (Exception) 
							{
							}
						}
					} 
					else if(xmlText.Name == Node_Account) 
					{
						// The password comes from the Account element's password attribute and
						// replaces the one given to the constructor.
						this.UserPassword = xmlText.GetAttribute ("password");
					}
					else if (xmlText.Name == "MailRedir")
					{
						AddForward (xmlText.GetAttribute ("address"));
					} 
					else if(xmlText.Name == CMailAccount.Attribute_MailAlias) 
					{
						AddMailAlias (xmlText.GetAttribute ("alias"));
					} 
					else if(xmlText.Name == "MailRespond") 
					{
						string t = xmlText.GetAttribute ("respon");
						if(t != null && t.ToLower() == "true") 
						{
							this.Responder.Enable = true;
						}
						this.Responder.Subject = xmlText.GetAttribute ("subject");
						this.Responder.TextBody = xmlText.GetAttribute ("text");
					}
					else if(xmlText.Name == "RespForward") 
					{
						this.Responder.RedirectTo = xmlText.GetAttribute ("address");
					}
				}
			}
		}

		/// <summary>
		/// Marks this account as a mail list and appends each member's e_mail attribute to the
		/// forward list.
		/// </summary>
		internal void readMailListDataFromZalnotorDump (string Xml) 
		{
			System.IO.StringReader strT = new System.IO.StringReader (Xml);

			System.Xml.XmlTextReader xmlText = new XmlTextReader (strT);
			xmlText.XmlResolver = null;
			while(xmlText.Read())
			{
				if(xmlText.NodeType == XmlNodeType.Element) 
				{
					if(xmlText.Name == "MailList") 
					{
						string t = xmlText.GetAttribute ("status");
						// A missing status or "0" means enabled; any other value disables the
						// list.
						this.MailListEnabled = (t == null || t == "0");
						// An empty admin address falls back to "postmaster", which makes
						// IsMailList true.
						this.SetMailListAdminMail(string.Empty);
					}
					else if (xmlText.Name == "MailListMember") 
					{
						this.AddMailListAddress (xmlText.GetAttribute ("e_mail"));
					}
				}
			}
		}

		/// <summary>
		/// The user name and password must be non-null. The domain may be null or empty, in which
		/// case DomainName falls back to the part after '@' in the user name.
		/// </summary>
		public CMailAccount(string UserName, string UserPassword, string Domain)
		{
			if(UserName == null)
			{
				throw new ArgumentNullException("UserName");
			}

			if(UserPassword == null)
			{
				throw new ArgumentNullException ("UserPassword");
			}
			m_userName = UserName;
			m_userPassword = UserPassword;
			m_domain = Domain;
		}

		/// <summary>
		/// Trim email ;domain.com
		/// </summary>
		public static string CheckEmail (string address)
		{

			if(address == null)
			{
				return address;
			} 
			else 
			{
				{
					// check special stuff.
					int specSymbol = address.IndexOf('<');
					if(specSymbol >= 0) 
					{
						int specSymbol2 = address.IndexOf ('>', specSymbol);
						if(specSymbol2 > specSymbol) 
						{
							address = address.Substring (specSymbol + 1, specSymbol2 - specSymbol - 1);
						}
					}
				}
				int indexOf = address.IndexOf(';');
				if(indexOf >= 0) 
				{
					address = address.Substring (0, indexOf);
				}
				address = address.Trim ();
			}
			return address;
		}

		public string UserName
		{
			get { return m_userName; }
			set { m_userName = value; }
		}

		public string UserPassword
		{
			get { return m_userPassword; }
			set { m_userPassword = value; }
		}

		/// <summary>
		/// Returns user@domain
		/// </summary>
		public string DisplayName
		{
			get
			{
				return this.UserNameWithDomain;
			}
		}


		public static void SplitMailAccount (string uName, 
			out string UserName, out string DomainName)
		{
			// This is temp - used in migration or creation of domain_admin account!
			int index = uName.IndexOf ("@");
			// With no '@', the whole name is the user and the domain is empty. Otherwise the split
			// is at the first '@', so "a@b@c" gives user "a" and domain "b@c".
			if(index < 0) 
			{
				DomainName = String.Empty;
				UserName = uName;
			}
			else 
			{
				DomainName = uName.Substring (index + 1, uName.Length - index - 1);
				UserName = uName.Substring (0, index);
			}
		}

		private void splitMailAccount (out string UserName, out string DomainName)
		{
			SplitMailAccount (this.m_userName, out UserName, out DomainName);
		}

		/// <summary>
		/// An explicit stored domain wins; otherwise the part after '@' in the user name is used,
		/// or an empty string.
		/// </summary>
		public string DomainName
		{
			get 
			{
				if(m_domain != null && m_domain != String.Empty) 
				{
					return m_domain;
				}
				string userName;
				string domainName;
				splitMailAccount (out userName, out domainName);
				return domainName;
			}
			set 
			{
				// clac and store new user field if old domain was in username!
				string oldDomain = this.DomainName.ToLower();
				// The stored domain is replaced here only when one was already set; an unset
				// domain is handled by the last check.
				if(m_domain != null && m_domain != String.Empty) 
				{
					m_domain = value;
				}
				string userName;
				string domainName;
				splitMailAccount(out userName, out domainName);
				if(domainName != String.Empty && domainName.ToLower () == oldDomain) 
				{
					m_userName = userName + '@' + value;
				}
				// in case user name is not in@domain form
				if(this.DomainName.ToLower() != value.ToLower()) 
				{
					// A plain user name such as "bob" with no stored domain gets the new value
					// stored here, because DomainName was still empty.
					m_domain = value;
				}  
			} 
		}

		public string UserNameWithoutDomain
		{
			get 
			{
				string userName;
				string domainName;
				splitMailAccount(out userName, out domainName);
				return userName;
			} 
		}

		/// <summary>
		/// Returns user@domain
		/// </summary>
		public string UserNameWithDomain
		{
			get 
			{
				if(this.UserName.IndexOf ('@') < 0 && this.DomainName != string.Empty)
				{
					return UserName + '@' + DomainName;
				}
				return UserName;
			}
		}

		public string Forward
		{
			get { return m_forward; }
			set 
			{
				if(value == string.Empty)
				{
					value = null;
				}
				this.m_forward = value;
			}
		}

		public void AddForward (string Forward)
		{
			Forward = CheckEmail (Forward);
			if(Forward == null || Forward.Trim () == string.Empty) 
			{
				return;
			}
			if(this.m_forward == null) 
			{
				this.m_forward = Forward.Trim ();
			}
			else 
			{
				this.m_forward += ';' + Forward.Trim ();
			}
		}

		public string MailAlias
		{
			get { return m_mailAlias; }
			set 
			{
				if(value == string.Empty)
				{
					value = null;
				}
				this.m_mailAlias = value;
			}
		}

		/// <summary>
		/// Uses the same cleaning and ';' joining as AddForward, applied to the alias list.
		/// </summary>
		public void AddMailAlias (string MailAlias)
		{
			MailAlias = CheckEmail (MailAlias);
			if(MailAlias == null || MailAlias.Trim () == string.Empty) 
			{
				return;
			}
			if(this.m_mailAlias == null) 
			{
				this.m_mailAlias = MailAlias.Trim ();
			}
			else 
			{
				this.m_mailAlias += ';' + MailAlias.Trim ();
			}
		}

		public bool ForwardEnabled
		{
			get { return m_forwardEnabled; }
			set { m_forwardEnabled = value; }
		}

		public long MailQuota
		{
			get { return m_quota; }
			set { m_quota = value; }
		}

		public bool IsGroup
		{
			get 
			{ 
				// Every mail list counts as a group, whatever m_isGroup holds.
				if(this.IsMailList)
				{
					return true;
				}
				return m_isGroup;
			}
			set { m_isGroup = value; }
		}

		public override bool Equals (object obj)
		{
			CMailAccount toCompare = (obj as CMailAccount);
			if(toCompare != null) 
			{
				// Domains that differ, compared case-insensitively when both are set, make the
				// accounts unequal. After that, the stored domain strings must match exactly or
				// both be null; only then are the user names compared ignoring case.
				if(this.m_domain != null && 
					toCompare.m_domain != null && m_domain.ToLower() != toCompare.m_domain.ToLower()) 
				{
					// if at least domain is not equals we can know class are neq.
					return false;
				}
				if(this.m_domain != toCompare.m_domain) 
				{
					// if not both domain not defined we can compare by DomainName property
					return false;
				}
				return toCompare.UserName.ToLower () == UserName.ToLower ();
			}
			return false;
		}

		public override int GetHashCode ()
		{
			// The hash uses UserNameWithDomain lowercased, matching the case-insensitive Equals.
			return this.UserNameWithDomain.ToLower ().GetHashCode ();
		}

		public string	MailListAdminMail
		{
			get { return m_mailListEMail; }
			set
			{
				m_mailListEMail = value;
				// A whitespace-only or empty admin address is stored as null, which makes
				// IsMailList false.
				if(m_mailListEMail != null && m_mailListEMail.Trim () == string.Empty) 
				{
					m_mailListEMail = null;
				}
			}
		}

		public void SetMailListAdminMail (string mail)
		{
			mail = CheckEmail (mail);
			if(mail == null || mail == string.Empty) 
			{
				mail = "postmaster";
			}
			this.MailListAdminMail = mail;
		}


		public bool IsMailList
		{
			get { return m_mailListEMail != null; }
		}

		/// <summary>
		/// Shares its field with ForwardEnabled, so setting one changes the other.
		/// </summary>
		public bool MailListEnabled
		{
			get { return m_forwardEnabled; }
			set { m_forwardEnabled = value; }
		}

		/// <summary>
		/// Reads and writes Forward, so list members and forward addresses are the same ';'-joined
		/// string.
		/// </summary>
		public string MailListAddress
		{
			get { return Forward; }
			set { Forward = value; }
		}

		public void AddMailListAddress(string MailListAddress)
		{
			AddForward (MailListAddress);
		}

		public bool HasResponder
		{
			get 
			{ 
				return (m_responder != null) && m_responder.HasResponder; 
			}
		}

		public CMailAutoresponder Responder
		{
			get 
			{
				if(m_responder == null) 
				{
					m_responder = new CMailAutoresponder ();
				}
				return m_responder; 
			}
		}
	}

	public class CMailAccountComparer : System.Collections.IComparer
	{
		public CMailAccountComparer()
		{
		}

		/// <summary>
		/// Orders accounts by DomainName, then by UserName, using the culture-sensitive
		/// String.CompareTo.
		/// </summary>
		public int Compare (object x, object y) 
		{
			string xDomain = ((CMailAccount)x).DomainName;
			string yDomain = ((CMailAccount)y).DomainName;
			int retValue = xDomain.CompareTo (yDomain);
			if(retValue == 0)
			{
				string xUser = ((CMailAccount)x).UserName;
				string yUser = ((CMailAccount)y).UserName;
				retValue = xUser.CompareTo (yUser);
			}
			return retValue;
		}
	}
}
