/*
 * Maps a mail account, its forwarding, aliases, quota, group and mailing-list flags and an
 * optional autoresponder to and from XML attributes, and fills an account from a separate mailbox
 * or mailing-list XML dump. ReadMailAccount and WriteMailAccount are the round-trip pair: the
 * writer emits an Account element, and the reader rebuilds the account from the same attribute
 * names, then moves the reader on to the next element. Forwards, aliases and list members all
 * accumulate as one semicolon-joined string, and every address passes through CheckEmail first.
 * Mailing-list state is not a separate flag: a non-null admin address makes the account a list,
 * and the list's enable flag and members reuse ForwardEnabled and Forward.
 */
using System;
using System.IO;
using System.Collections;
using System.ServiceProcess;
using System.Xml;
using Microsoft.Win32;
using ForeignMigratorCore;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Autoresponder settings for one account; the string setters turn an empty string into null,
	/// so later checks only need to test for null.
	/// </summary>
	public class CMailAutoresponder
	{
		private bool m_enable = false;
		private string m_subject = null;
		private string m_body = null;
		private string m_replyto = null;
		private string m_redirto = null;
		/// <summary>
		/// Zero or less means no limit is written, because WriteAutoresponder emits ArDayLimit only
		/// when the value is above zero.
		/// </summary>
		private int m_daylimit = 0;

		// constants
		public const string Attribute_ArEnable = "ArEnable";
		public const string Attribute_ArSubject = "ArSubject";
		public const string Attribute_ArBody = "ArBody";
		public const string Attribute_ArReplyTo = "ArReplyTo";
		public const string Attribute_ArRedirTo= "ArRedirTo";
		public const string Attribute_ArDayLimit = "ArDayLimit";

		// properties
		public bool Enable
		{	// return autoresponder enable value
			get { return m_enable; }
			set { m_enable = value; }
		}
		public string Subject
		{	// return the subject
			get { return m_subject; }
			set
			{
				if (value == string.Empty)
				{	// empty value
					value = null;
				}
				m_subject = value;
			}
		}
		public string TextBody
		{	// Autoresponder text
			get { return m_body; }
			set
			{
				if (value == string.Empty)
				{	// empty value
					value = null;
				}
				m_body = value;
			}
		}

		public string ReplyTo
		{	// autorespond reply to
			get { return m_replyto; }
			set
			{
				m_replyto = CMailAccount.CheckEmail(value);
				if (m_replyto == string.Empty)
				{
					m_replyto = null;
				}
			}
		}

		public string RedirectTo
		{	// autorespond redirect
			get { return m_redirto; }
			set
			{
				m_redirto = CMailAccount.CheckEmail(value);
				if (m_redirto == string.Empty)
				{
					m_redirto = null;
				}
			}
		}

		public int DayLimit
		{	// autorespond daylimit
			get { return m_daylimit; }
			set { m_daylimit = value; }
		}

		/// <summary>
		/// Enable and DayLimit are not counted, so a responder that is only enabled reports false
		/// here and CMailAccount.WriteMailAccount will not write it.
		/// </summary>
		public bool HasResponder
		{	// test subject|body|replyto|redirto
			get { return (m_subject != null) || (m_body != null) || (ReplyTo != null) || (RedirectTo != null); }
		}

		/// <summary>
		/// Adds attributes to the element the caller has already opened; Enable is written in lower
		/// case ("true" or "false"), which is a form ReadAutoresponder accepts on the way back.
		/// </summary>
		internal static void WriteAutoresponder(CMailAutoresponder responder, XmlWriter XmlWriter)
		{
			// always write enable attribute
			XmlWriter.WriteAttributeString(Attribute_ArEnable, responder.Enable.ToString().ToLower());
			if (responder.Subject != null)
			{	// write attribute only if specified
				XmlWriter.WriteAttributeString(Attribute_ArSubject, responder.Subject);
			}
			if (responder.TextBody != null)
			{	// write attribute only if specified
				XmlWriter.WriteAttributeString(Attribute_ArBody, responder.TextBody);
			}
			if (responder.ReplyTo != null)
			{	// write attribute only if specified
				XmlWriter.WriteAttributeString(Attribute_ArReplyTo, responder.ReplyTo);
			}
			if (responder.RedirectTo != null)
			{	// write attribute only if specified
				XmlWriter.WriteAttributeString(Attribute_ArRedirTo, responder.RedirectTo);
			}
			if (responder.DayLimit > 0)
			{
				XmlWriter.WriteAttributeString(Attribute_ArDayLimit, responder.DayLimit.ToString());
			}
		}

		internal void WriteAutoresponder(XmlWriter XmlWriter)
		{
			WriteAutoresponder(this, XmlWriter);
		}

		/// <summary>
		/// Returns null when ArEnable is missing or empty, so an account read back without that
		/// attribute has no responder object.
		/// </summary>
		internal static CMailAutoresponder ReadAutoresponder(XmlReader XmlReader)
		{
			CMailAutoresponder responder = null;
			string attr = XmlReader.GetAttribute(Attribute_ArEnable);

			if (attr != null && attr != string.Empty)
			{	// do not read responder if empty enable attribute specified
				responder = new CMailAutoresponder();
				// Compared as written, without trimming or lower-casing; "true", "1", "-1" and "t"
				// enable, and any other text leaves Enable false.
				if (attr == "true" || attr == "1" || attr == "-1" || attr == "t")
				{
					responder.Enable = true;
				}
				// dayLimit
				attr = XmlReader.GetAttribute(Attribute_ArDayLimit);
				if (attr != null && attr != string.Empty)
				{
					try
					{
						// A value that does not parse is logged, and DayLimit keeps its default of
						// 0.
						responder.DayLimit = int.Parse(attr);
					}
					catch(Exception e)
					{
						MailLogger.Debug("autoresponder daylimit failed", e.Message);
					}
				}

				// subject
				responder.Subject = XmlReader.GetAttribute(Attribute_ArSubject);
				// text body
				responder.TextBody = XmlReader.GetAttribute(Attribute_ArBody);
				// redirect to
				responder.RedirectTo = XmlReader.GetAttribute(Attribute_ArRedirTo);
				// reply to
				responder.ReplyTo = XmlReader.GetAttribute(Attribute_ArReplyTo);
			}
			return responder;
		}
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

		private string m_userName;
		private string m_userPassword;
		private string m_domain;
		private string m_forward;
		private string m_mailAlias;
		private long m_quota = -1;					// negative - not specified
		private bool m_forwardEnabled = false;
		private bool m_isGroup = false;
		/// <summary>
		/// Non-null marks the account as a mailing list; see IsMailList and IsGroup.
		/// </summary>
		private string m_mailListEMail;
		private CMailAutoresponder m_responder = null;

		public static bool IsMailAccountNode(XmlReader XmlReader)
		{
			if (XmlReader == null)throw new ArgumentNullException("XmlReader");
			return (XmlReader.NodeType == XmlNodeType.Element) && (XmlReader.Name == CMailAccount.Node_Account);
		}

		/// <summary>
		/// Returns null without moving the reader unless it is on an Account element; the
		/// constructor throws when the Name or Pwd attribute is absent, because GetAttribute then
		/// returns null.
		/// </summary>
		public static CMailAccount ReadMailAccount(XmlReader XmlReader)
		{
			if (IsMailAccountNode(XmlReader))
			{
				CMailAccount MailAccount = new CMailAccount(
					XmlReader.GetAttribute(CMailAccount.Attribute_Account_Name),
					XmlReader.GetAttribute(CMailAccount.Attribute_Account_Pwd),
					XmlReader.GetAttribute(CMailAccount.Attribute_Domain));
				// can be null
				string v;
				v = XmlReader.GetAttribute(CMailAccount.Attribute_Forward);
				if (v != null && v != string.Empty)
				{
					MailAccount.Forward = v;
				}
				v = XmlReader.GetAttribute(CMailAccount.Attribute_MailAlias);
				if (v != null && v != string.Empty)
				{
					MailAccount.MailAlias = v;
				}
				// Trimmed and lower-cased before comparison, so the "True" that WriteMailAccount
				// produces with bool.ToString() reads back as true.
				v = XmlReader.GetAttribute(CMailAccount.Attribute_ForwardEnabled);
				if (v != null && v != string.Empty)
				{
					v = v.Trim().ToLower();
					if (v == "true" || v == "1" || v == "-1" || v == "t")
					{
						MailAccount.ForwardEnabled = true;
					}
				}
				v = XmlReader.GetAttribute(CMailAccount.Attribute_MailGroup);
				if (v != null && v != string.Empty)
				{
					v = v.Trim().ToLower();
					if (v == "true" || v == "1" || v == "-1" || v == "t")
					{
						MailAccount.IsGroup = true;
					}
				}
				// Quota text that does not parse is logged, and the quota stays at -1 (not
				// specified).
				v = XmlReader.GetAttribute(CMailAccount.Attribute_MailQuota);
				if (v != null && v != string.Empty)
				{
					try
					{
						MailAccount.MailQuota = long.Parse(v);
					}
					catch(Exception e)
					{
						MailLogger.Debug("Mail quota parse failed.", e.Message);
					}
				}
				v = XmlReader.GetAttribute(CMailAccount.Attribute_MailListAdmin);
				if (v != null && v != string.Empty)
				{
					MailAccount.MailListAdminMail = v;
				}
				// Assigned directly to the field, so the result stays null when ReadAutoresponder
				// finds no ArEnable attribute.
				MailAccount.m_responder = CMailAutoresponder.ReadAutoresponder(XmlReader);
				// Advances at least once and stops on the next element or at EOF, leaving the
				// reader positioned for the caller's next IsMailAccountNode or ReadMailAccount
				// check.
				do
				{	// shift to element
					XmlReader.Read();
				} while(XmlReader.NodeType != XmlNodeType.Element &&	XmlReader.EOF == false);
				return MailAccount;
			}
			return null;
		}

		/// <summary>
		/// When EndElement is false, the Account element is left open so the caller can write more
		/// content inside it and close it later.
		/// </summary>
		public static void WriteMailAccount(CMailAccount MailAccount, XmlWriter XmlWriter, bool EndElement)
		{
			if (MailAccount == null)throw new ArgumentNullException("MailAccount");
			if (XmlWriter == null)throw new ArgumentNullException("XmlWriter");
			XmlWriter.WriteStartElement(CMailAccount.Node_Account);
			XmlWriter.WriteAttributeString(CMailAccount.Attribute_Account_Name, MailAccount.UserName);
			XmlWriter.WriteAttributeString(CMailAccount.Attribute_Account_Pwd, MailAccount.UserPassword);
			// Serve Mailbox format raw-account@domain
			if (MailAccount.m_domain != null && MailAccount.m_domain != string.Empty)
			{
				XmlWriter.WriteAttributeString(CMailAccount.Attribute_Domain, MailAccount.m_domain);
			}
			// ForwardEnabled is written only together with a forward address, so without a forward
			// it reads back as false.
			if (MailAccount.Forward != null)
			{
				XmlWriter.WriteAttributeString(CMailAccount.Attribute_Forward, MailAccount.Forward);
				XmlWriter.WriteAttributeString(CMailAccount.Attribute_ForwardEnabled, MailAccount.ForwardEnabled.ToString());
			}
			if (MailAccount.MailAlias != null)
			{
				XmlWriter.WriteAttributeString(CMailAccount.Attribute_MailAlias, MailAccount.MailAlias);
			}
			// A quota of 0 or the default -1 is left out, and a read-back account then keeps -1.
			if (MailAccount.MailQuota > 0)
			{
				XmlWriter.WriteAttributeString(CMailAccount.Attribute_MailQuota, MailAccount.MailQuota.ToString());
			}
			if (MailAccount.IsGroup)
			{
				XmlWriter.WriteAttributeString(CMailAccount.Attribute_MailGroup, MailAccount.IsGroup.ToString());
			}
			// For a mailing list, the members are already in the Forward attribute and the enable
			// flag is in ForwardEnabled, so only the admin address needs its own attribute.
			if (MailAccount.IsMailList)
			{
				XmlWriter.WriteAttributeString(CMailAccount.Attribute_MailListAdmin, MailAccount.MailListAdminMail);
			}
			if (MailAccount.HasResponder)
			{
				MailAccount.Responder.WriteAutoresponder(XmlWriter);
			}
			if (EndElement)
			{
				XmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Merges fields from a dump string into this account; each known element name updates its
		/// own fields, so repeated MailRedir and MailAlias elements append further addresses.
		/// </summary>
		internal void readMailBoxDataFromZalnotorDump(string Xml)
		{
			StringReader sr = new StringReader(Xml);
			XmlTextReader XmlReader = new XmlTextReader(sr);
			// With no resolver, the reader does not fetch external DTDs or entities while reading
			// the dump string.
			XmlReader.XmlResolver = null;
			while (XmlReader.Read())
			{
				if (XmlReader.NodeType == XmlNodeType.Element)
				{
					if (XmlReader.Name == "MailBox")
					{	// forwarding can be independent from auto reply
						string v = XmlReader.GetAttribute("redirect");
						if (v != null &&
							v.ToLower() == bool.TrueString.ToLower())
						{
							ForwardEnabled = true;
						}
						// Runs whether or not redirect is true, so an address is kept even when
						// forwarding is disabled.
						AddForward(XmlReader.GetAttribute("redir_addr"));
						v = XmlReader.GetAttribute("mail_group");
						if (v!= null && v.ToLower() == bool.TrueString.ToLower())
						{
							IsGroup = true;
						}
						// AUTORESPONDER has special fields in ZALNOTOR DB
						v = XmlReader.GetAttribute("autoresponder");
						if (v != null && v.ToLower() == bool.TrueString.ToLower())
						{
							// Going through Responder creates the responder on first use; Enable
							// alone still leaves HasResponder false.
							Responder.Enable = true;
						}
						// Unlike the other attributes, an empty value is still parsed here, so the
						// parse fails and the error is logged.
						v = XmlReader.GetAttribute("mbox_quota");
						if (v != null)
						{
							try
							{
								MailQuota = long.Parse(v);
							}
							catch(Exception e)
							{
								MailLogger.Debug("Mail quote parse error", e.Message);
							}
						}
					}
					else if (XmlReader.Name == CMailAccount.Node_Account)
					{
						// Overwrites the password given to the constructor; a missing attribute
						// sets it to null.
						UserPassword = XmlReader.GetAttribute("password");
					}
					else if (XmlReader.Name == "MailRedir")	
					{	// can be forward or alias
						AddForward(XmlReader.GetAttribute("address"));
					}
					else if (XmlReader.Name == CMailAccount.Attribute_MailAlias)	
					{	// only alias attribute exists in Xml
						AddMailAlias(XmlReader.GetAttribute("alias"));
					}
					else if (XmlReader.Name == "MailRespond")
					{
						string v = XmlReader.GetAttribute("respon");
						if (v != null &&
							v.ToLower() == bool.TrueString.ToLower())
						{
							Responder.Enable = true;
						}
						Responder.Subject = XmlReader.GetAttribute("subject");
						Responder.TextBody = XmlReader.GetAttribute("text");
					}
					else if (XmlReader.Name == "RespForward")
					{
						// read forwarding
						Responder.RedirectTo = XmlReader.GetAttribute("address");
					}
				}
			}
		}

		/// <summary>
		/// Marks this account as a mailing list and collects member addresses into the forward
		/// list.
		/// </summary>
		internal void readMailListDataFromZalnotorDump(string Xml)
		{
			StringReader sr = new StringReader(Xml);
			XmlTextReader XmlReader = new XmlTextReader(sr);
			XmlReader.XmlResolver = null;
			while (XmlReader.Read())
			{
				if (XmlReader.NodeType == XmlNodeType.Element)
				{
					if (XmlReader.Name == "MailList")
					{
						string v = XmlReader.GetAttribute("status");
						// A missing status or "0" means enabled; any other value disables the
						// list.
						MailListEnabled = v == null || v == "0";
						// An empty argument becomes "postmaster", and that non-null admin address
						// is what makes IsMailList true.
						SetMailListAdminMail(string.Empty);
					}
					else if (XmlReader.Name == "MailListMember")
					{
						AddMailListAddress(XmlReader.GetAttribute("e_mail"));
					}
				}
			}
		}

		//-------------------------------------------------------------------
		// MailAccount public interface
		//-------------------------------------------------------------------
		public CMailAccount(string UserName, string UserPassword, string Domain)
		{	// throw exception if name|pwd  = null
			// Domain may be null; DomainName then falls back to the part of UserName after "@".
			if (UserName == null)throw new ArgumentNullException("UserName");
			if (UserPassword == null)throw new ArgumentNullException("UserPassword");
			m_userName = UserName;
			m_userPassword = UserPassword;
			{	// allow = null
				m_domain = Domain;
			}
		}

		// check|trim address
		public static string CheckEmail(string address)
		{
			if (address == null)return address;
			// check|cut <email>
			int iS = address.IndexOf('<');
			if (iS >= 0)
			{	// check|cut >
				int iE = address.IndexOf('>', iS);
				if (iE > iS)
				{	// take address between brackets
					address = address.Substring(iS + 1, iE - iS - 1);
				}
			}
			// cut ;
			iS = address.IndexOf(';');
			if (iS >= 0)
			{	// keep first address only
				address = address.Substring(0, iS);
			}
			address = address.Trim();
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

		public string DisplayName
		{
			get { return this.UserNameWithDomain; }
		}

		public static void SplitMailAccount(string uName, out string UserName, out string DomainName)
		{
			// Split mail account into uName, domain
			// consider that no space symbol can exists here
			//--------------------------------------------
			// Email Validation rfc 2821
			//--------------------------------------------
			// domain = sub-domain *("." sub-domain)
			// sub-domain = Let-dig [Ldh-str]

			// It differs rfc 822 in ""
			//--------------------------------------------
			
			// split
			int iPos = uName.IndexOf("@");
			if (iPos < 0)
			{	// here is no e-mail domain info
				DomainName = string.Empty;
				UserName = uName;
			}
			else
			{
				DomainName = uName.Substring(iPos + 1, uName.Length - iPos -1);
				UserName = uName.Substring(0, iPos);
			}
		}

		private void splitMailAccount(out string UserName, out string DomainName)
		{
			SplitMailAccount(m_userName, out UserName, out DomainName);
		}

		public string DomainName
		{
			// An explicit m_domain wins; otherwise the domain comes from the user name, or is
			// empty when the name has no "@".
			get
			{
				if (m_domain != null && m_domain != string.Empty)
				{
					return m_domain;
				}
				string userName;
				string domainName;
				splitMailAccount(out userName, out domainName);
				return domainName;
			}
			set
			{	// Check if new DomainName is not equal
				// If not, try to rename this mail account.
				string newDomain = this.DomainName.ToLower();
				if (m_domain != null && m_domain != string.Empty)
				{
					m_domain = value;
				}
				// Rename
				string userName;
				string domainName;
				splitMailAccount(out userName, out domainName);
				if (domainName != string.Empty && domainName.ToLower() == newDomain)
				{	// userName@OldDomain to userName@NewDomain
					m_userName = userName + '@' + value;
				}
				// define alias domain
				if (this.DomainName.ToLower() != value.ToLower())
				{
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

		public string UserNameWithDomain
		{
			get
			{	// domainName from SplitMailAccount
				// domain name from m_domain
				if (m_userName.IndexOf('@') < 0 && DomainName != string.Empty)
				{	// AddMailAlias userName@domain3
					return m_userName + '@' + DomainName;
				}
				// base mail account contains userName@domain,
				// e.g. from zalnotor
				return m_userName;
			}
		}

		public string Forward
		{
			get { return m_forward; }
			set
			{
				if (value == string.Empty)
				{	// empty value
					value = null;
				}
				m_forward = value;
			}
		}

		public void AddForward(string Forward)
		{	// allow equal adresses
			Forward = CheckEmail(Forward);
			if (Forward == null || Forward.Trim() == string.Empty)
			{
				return;
			}
			if (m_forward == null)
			{	// no aliases
				m_forward = Forward.Trim();
			}
			else
			{	// Aliases added because source get multiple aliases
				m_forward = m_forward + ';' + Forward.Trim();
			}
		}

		// if contain forward then use forwarding

		public string MailAlias
		{
			get { return m_mailAlias; }
			set
			{
				if (value == string.Empty)
				{	// empty value
					value = null;
				}
				m_mailAlias = value;
			}
		}

		public void AddMailAlias(string MailAlias)
		{	// allow equal adresses
			// Same accumulation rule as AddForward: each address is cleaned by CheckEmail and
			// appended after a ';'.
			MailAlias = CheckEmail(MailAlias);
			if (MailAlias == null || MailAlias.Trim() == string.Empty)
			{
				return;
			}
			if (m_mailAlias == null)
			{	// no aliases
				m_mailAlias = MailAlias.Trim();
			}
			else
			{	// Aliases added because source get multiple aliases
				m_mailAlias = m_mailAlias + ';' + MailAlias.Trim();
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
				// A mailing list always reports itself as a group, whatever m_isGroup holds.
				if (IsMailList)
				{
					return true;
				}
				return m_isGroup;
			}
			set
			{
				m_isGroup = value;
			}
		}

		//-------------------------------------------------------------
		// Equality
		//-------------------------------------------------------------
		public override bool Equals(object obj)
		{
			// User names are compared without case; a domain that is set on only one of the two
			// accounts makes them unequal, even if the full addresses match.
			CMailAccount mailAccount = obj as CMailAccount;
			if (mailAccount != null)
			{	// check optional domain first
				if (this.m_domain != null &&
					mailAccount.m_domain != null &&
					this.m_domain.ToLower() != mailAccount.m_domain.ToLower())
				{	// both defined but aren't equal
					return false;
				}
				if ((this.m_domain == null) != (mailAccount.m_domain == null))
				{	// m_domain defined only for one
					return false;
				}
				// test user name yet
				return (mailAccount.UserName.ToLower() == this.UserName.ToLower());
			}
			return false;
		}

		/// <summary>
		/// Calculate hashcode
		/// </summary>
		public override int GetHashCode()
		{
			// The hash uses the lower-cased full address, matching the case-insensitive Equals.
			return this.UserNameWithDomain.ToLower().GetHashCode();
		}
		#region MailList related interface

		public string MailListAdminMail
		{
			get { return m_mailListEMail; }
			// A whitespace-only value is stored as null, which also turns IsMailList off.
			set
			{	// to send email to admin
				m_mailListEMail = value;
				if (m_mailListEMail != null && m_mailListEMail.Trim() == string.Empty)
				{	// empty
					m_mailListEMail = null;
				}
			}
		}

		public void SetMailListAdminMail(string mail)
		{
			// Falls back to "postmaster" when the cleaned address is null or empty, so calling
			// this always makes the account a mailing list.
			mail = CheckEmail(mail);
			if (mail == null || mail == string.Empty)
			{
				mail = "postmaster";
			}
			MailListAdminMail = mail;
		}

		public bool IsMailList
		{
			get { return m_mailListEMail != null; }
		}

		public bool MailListEnabled
		{
			// Shares its storage with ForwardEnabled, so setting either one changes both.
			get { return ForwardEnabled; }
			set { ForwardEnabled = value; }
		}

		public string MailListAddress
		{
			// Shares its storage with Forward; members appended through AddMailListAddress end up
			// in the same ';'-joined string.
			set { Forward = value; }
			get { return Forward; }
		}

		public void AddMailListAddress(string MailListAddress)
		{
			AddForward(MailListAddress);
		}

		#endregion

		#region Autoresponder interface
		public bool HasResponder
		{
			// False both when no responder exists and when it carries no subject, body, reply-to
			// or redirect address.
			get { return (m_responder != null) && (m_responder.HasResponder); }
		}

		public CMailAutoresponder Responder
		{
			// Creates an empty responder on first access, so reading this property changes the
			// state that WriteMailAccount later checks through HasResponder.
			get
			{
				if (m_responder == null)
				{
					m_responder = new CMailAutoresponder();
				}
				return m_responder;
			}
		}

		#endregion
	}

	/// <summary>
	/// Orders accounts by DomainName and then by UserName, using string.CompareTo for both.
	/// </summary>
	public class CMailAccountComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			string x1 = ((CMailAccount)x).DomainName;;
			string y2 = ((CMailAccount)y).DomainName;
			int retVal = x1.CompareTo(y2);
			if (retVal == 0)
			{
				string x3 = ((CMailAccount)x).UserName;
				string y4 = ((CMailAccount)y).UserName;
				retVal = x3.CompareTo(y4);
			}
			return retVal;
		}

		#endregion
	}
}
