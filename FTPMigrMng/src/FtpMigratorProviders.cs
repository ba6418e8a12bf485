/*
 * Stores one FTP domain's settings, users, server messages and dump folder, and converts it to and
 * from the dump XML, along with a list of unique domains and a message record.
 * FtpDumper.EndBackupDomain sets DumpFolder and then calls Write, while FtpDumper.NextDomain calls
 * IsFtpDomainNode and then Read. Write and Read both take their element and attribute names from
 * FtpDumper's constants, so any change to the layout must be made in both. FtpDomains keeps one
 * FtpDomain per name, matched without regard to case, and DomainsToXml turns it into the Accounts
 * summary.
 */
using System;
[assembly:CLSCompliant(true)]
namespace FTPMigrMng
{
	using ForeignMigratorCore;
	using ForeignMigratorCore.Logger;
	using System.Collections;
	using System.Xml;
	using System.IO;
	
	public class FtpDomain
	{
		#region Fields
		private string m_name;
		private FtpUsers m_users=new FtpUsers();
		/// <summary>
		/// Holds FtpDomainMessage objects in the order they were added, and AddFtpDomainMessage
		/// leaves out nulls.
		/// </summary>
		private ArrayList m_messages=new ArrayList();
		/// <summary>
		/// These limits default to zero and are always written out, so a domain that never had them
		/// set goes into the dump as "0".
		/// </summary>
		private long m_maxDiskSpace=0;
		private int m_maxSimultaneousConnections=0;
		private long m_maxDownloadBandwidth=0;
		/// <summary>
		/// Stays null until EndBackupDomain gives it the file name of the unique dump folder.
		/// </summary>
		private string m_dumpFolder=null;
		#endregion

		/// <summary>
		/// Rejects null and empty names, so FtpDomains.Add(string) and Read throw here when a name
		/// is missing.
		/// </summary>
		public FtpDomain(string Name)
		{
			if(Name==null)
				throw new ArgumentNullException("Name");
			if(Name==string.Empty)
				throw new ArgumentException("Name");
			m_name=Name;
		}

		#region Properties
		/// <summary>
		/// Name of FTP domain
		/// </summary>
		public string DomainName
		{
			get{ return m_name; }
		}

		/// <summary>
		/// Maximum Disc space usage for domain
		/// </summary>
		public long MaxDiskSpace
		{
			get { return m_maxDiskSpace; }
			set { m_maxDiskSpace=value; }
		}

		/// <summary>
		/// Maximum simultaneous connections
		/// </summary>
		public int MaxSimultaneousConnections
		{
			get { return this.m_maxSimultaneousConnections; }
			set { m_maxSimultaneousConnections=value; }
		}

		/// <summary>
		/// Maximum download bandwidth 
		/// </summary>
		public long MaxDownloadBandwidth
		{
			get { return m_maxDownloadBandwidth; }
			set { m_maxDownloadBandwidth=value; }
		}

		/// <summary>
		/// Collection of FTP users
		/// </summary>
		public FtpUsers FtpUsers{ get { return m_users; } }
		/// <summary>
		/// DataDump directory for FTP domain 
		/// </summary>
		public string DumpFolder{
			get{ return m_dumpFolder;}
			set{m_dumpFolder=value;}
		}

		#endregion

		#region Methods
		/// <summary>
		/// Find FTP server message by MessageId
		/// </summary>
		public FtpDomainMessage FindFtpDomainMessage(string messageCode)
		{

			if(messageCode==null)
				throw new ArgumentNullException("messageCode");

			// Compares without regard to case and returns the first match, so "wellcome" finds a
			// message stored as "WELLCOME".
			for(int i=0; i<GetFtpDomainMessageCount(); i++)
			{
				if(string.Compare(GetFtpDomainMessage(i).m_MessageId, messageCode, true)==0)
				{
					return GetFtpDomainMessage(i); 
				}

			}
			return null;
		}

		/// <summary>
		/// Get count of FTP server messages
		/// </summary>
		public int GetFtpDomainMessageCount()
		{
			return m_messages.Count;
		}

		/// <summary>
		/// Get FTP server message by index
		/// </summary>
		public FtpDomainMessage GetFtpDomainMessage(int Index)
		{
			return (FtpDomainMessage)m_messages[Index];
		}

		/// <summary>
		/// Clear FTP server message list
		/// </summary>
		public void ClearFtpDomainMessage()
		{
			m_messages.Clear();
		}

		/// <summary>
		/// Add message to FTP server message list
		/// </summary>
		public void AddFtpDomainMessage(FtpDomainMessage message)
		{
			if(message!=null)
			{
				m_messages.Add(message);
			}
		}

		#endregion

		#region Writing/Reading
		public void Write(XmlWriter writer)
		{
			if(writer==null)
				throw new ArgumentNullException("writer");

			// The layout is an FtpDomain element holding its limits, then ServerMessage children,
			// then FtpUser children, each of which holds its FtpFoder children.
			writer.WriteStartElement(FtpDumper.FTP_DOMAIN);
			writer.WriteAttributeString(FtpDumper.NAME, DomainName);
			writer.WriteAttributeString(FtpDumper.MAX_DISK_SPACE, MaxDiskSpace.ToString());
			writer.WriteAttributeString(FtpDumper.MAX_CONNECTIONS, MaxSimultaneousConnections.ToString());
			writer.WriteAttributeString(FtpDumper.MAX_BANDWIDTH, MaxDownloadBandwidth.ToString());
			writer.WriteAttributeString(FtpDumper.DUMPPATH, DumpFolder);
			
			for(int i=0; i<GetFtpDomainMessageCount(); i++)
			{
				FtpDomainMessage message=GetFtpDomainMessage(i);
				// A message whose code or text is null is dropped from the dump.
				if(message.m_MessageId!=null && message.m_MessageText!=null)
				{
					writer.WriteStartElement(FtpDumper.FTP_MESSAGE);
					writer.WriteAttributeString(FtpDumper.MSG_CODE, message.m_MessageId);
					writer.WriteAttributeString(FtpDumper.MSG_TEXT, message.m_MessageText);
					// Display is written only when it is false, because Read leaves
					// m_DisplayMessage at its default of true when the attribute is absent.
					if(!message.m_DisplayMessage)
					{
						writer.WriteAttributeString(FtpDumper.MSG_SHOW, message.m_DisplayMessage.ToString());
					}

					writer.WriteEndElement();
				}
			}

			for(int i=0; i<FtpUsers.Count; i++)
			{        
				FtpUser user=FtpUsers[i];
				writer.WriteStartElement(FtpDumper.FTP_USER);
			
				writer.WriteAttributeString(FtpDumper.NAME, user.Name);
				// A null password is written as an empty string, so after Read the user has ""
				// instead of null.
				if(user.Password!=null)
				{
					writer.WriteAttributeString(FtpDumper.PASSWORD, user.Password);
				} else {
					writer.WriteAttributeString(FtpDumper.PASSWORD, string.Empty);
				}
				writer.WriteAttributeString(FtpDumper.WINDOWSUSER, user.IsWindowsUser.ToString());
				writer.WriteAttributeString(FtpDumper.MAX_DISK_SPACE, user.DiskQuota.ToString());
				writer.WriteAttributeString(FtpDumper.MAX_CONNECTIONS, user.MaxSimultaneousConnections.ToString());
				writer.WriteAttributeString(FtpDumper.MAX_BANDWIDTH, user.MaxDownloadBandwidth.ToString());


				for(int j=0; j<user.GetVirtualFolderCount(); j++)
				{
					FtpVirtuaFolder folder=user.GetFtpVirtuaFolder(j);
					// Folders with a null virtual name are left out, and DumpPath is left out when
					// it is null, so Read passes null for it.
					if(folder.m_VirtualName!=null)
					{
						writer.WriteStartElement(FtpDumper.FTP_FOLDER);
						writer.WriteAttributeString(FtpDumper.VPATH, folder.m_VirtualName);

						if(folder.m_DumpPath!=null)
						{
							writer.WriteAttributeString(FtpDumper.DUMPPATH, folder.m_DumpPath); 
						}
						// Written with the enum's ToString, and Read parses it back without regard
						// to case.
						writer.WriteAttributeString(FtpDumper.FTP_ACCESS, folder.m_FolderAccess.ToString());
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		public static bool IsFtpDomainNode(XmlReader reader)
		{
			if(reader==null)
				throw new ArgumentNullException("reader");
			if(reader.NodeType==XmlNodeType.Element && reader.Name==FtpDumper.FTP_DOMAIN)
			{
				return true;
			}
			return false;
		}

		public static FtpDomain Read(XmlReader reader)
		{
			FtpDomain ret=null;

			// The reader must sit on an FtpDomain element; otherwise the method returns null and
			// does not move the reader.
			if(IsFtpDomainNode(reader))
			{
				ret=new FtpDomain(reader.GetAttribute(FtpDumper.NAME));
				// No defaults are used here: a missing attribute or a malformed number makes Parse
				// throw. Write always emits these attributes.
				ret.MaxDiskSpace=long.Parse(reader.GetAttribute(FtpDumper.MAX_DISK_SPACE));
				ret.MaxSimultaneousConnections=int.Parse(reader.GetAttribute(FtpDumper.MAX_CONNECTIONS));
				ret.MaxDownloadBandwidth=long.Parse(reader.GetAttribute(FtpDumper.MAX_BANDWIDTH));
				ret.DumpFolder=reader.GetAttribute(FtpDumper.DUMPPATH);
				// A self-closed domain has no children and no end element, so the loop below would
				// otherwise read on into the next domain.
				if(reader.IsEmptyElement)
				{
					// Moves past the self-closed element, so that NextDomain does not return it again.
					reader.Read();
					return ret;
				}
				// Tracks the current FtpUser so that FtpFoder elements attach to it.
				FtpUser user=null;
				while(reader.Read())
				{
					if(reader.NodeType==XmlNodeType.Element)
					{
						switch(reader.Name)
						{
							case FtpDumper.FTP_USER:
								// A user written with no folders is self-closed and produces no
								// EndElement, so user is then replaced only when the next FtpUser
								// element arrives.
								user=new FtpUser(reader.GetAttribute(FtpDumper.NAME), reader.GetAttribute(FtpDumper.PASSWORD));
								user.IsWindowsUser=bool.Parse(reader.GetAttribute(FtpDumper.WINDOWSUSER));
								user.DiskQuota=long.Parse(reader.GetAttribute(FtpDumper.MAX_DISK_SPACE));
								user.MaxSimultaneousConnections=int.Parse(reader.GetAttribute(FtpDumper.MAX_CONNECTIONS));
								user.MaxDownloadBandwidth=long.Parse(reader.GetAttribute(FtpDumper.MAX_BANDWIDTH));
								ret.FtpUsers.Add(user);
							break;

							case FtpDumper.FTP_MESSAGE:
								FtpDomainMessage message=new FtpDomainMessage(
									reader.GetAttribute(FtpDumper.MSG_CODE),
									reader.GetAttribute(FtpDumper.MSG_TEXT));
								string showTxt=reader.GetAttribute(FtpDumper.MSG_SHOW);
								if(showTxt!=null)
									message.m_DisplayMessage=bool.Parse(showTxt);
								ret.AddFtpDomainMessage(message);
							break;

							case FtpDumper.FTP_FOLDER:
								// A folder element that appears outside any user is ignored.
								if(user!=null)
								{
                                    FtpVirtuaFolder f = new FtpVirtuaFolder(
                                        reader.GetAttribute(FtpDumper.VPATH),
                                        reader.GetAttribute(FtpDumper.DUMPPATH),
                                        (FtpVirtuaFolderAccess)Enum.Parse(
                                        typeof(FtpVirtuaFolderAccess),
                                        reader.GetAttribute(FtpDumper.FTP_ACCESS),
                                        true 
                                    )
                                );
									user.AddFtpVirtuaFolder(f);
								}
							break;
						}
					}
					// Checked separately from the Element branch so that a closing user resets
					// user to null, and the closing domain ends the loop.
					if(reader.NodeType==XmlNodeType.EndElement)
					{
						if(reader.Name==FtpDumper.FTP_USER)
							user=null;
						// Leaves the reader on the domain's end element, and NextDomain's next
						// Read moves past it.
						if(reader.Name==FtpDumper.FTP_DOMAIN)
							break;
					}
				}
			}
			return ret;
		}
		#endregion
	}

	public class FtpDomains
	{
		/// <summary>
		/// Node_Accounts is also the root element name that FtpMigrMng.AddClientToDomainsInfo looks
		/// for and writes.
		/// </summary>
		public static string Node_Accounts="Accounts";
		public static string Node_Domain="domain";
		public static string Attr_name="name";
		public static string Attr_count="count";
		public static string Attr_client="client";


		private ArrayList m_domainList=new ArrayList();

		#region Methods

		/// <summary>
		/// Adds new FTP domain
		/// </summary>
		public FtpDomain Add(string Name)
		{
			FtpDomain domain=new FtpDomain(Name);
			Add(domain);

			return domain;
		}

		/// <summary>
		/// Removes duplicates by name without regard to case. Adding "SITE" while "Site" is listed
		/// returns the existing "Site" object, leaves the count unchanged and discards the
		/// argument. A null argument returns null.
		/// </summary>
		public FtpDomain Add(FtpDomain domain)
		{
			if(domain!=null)
			{
				FtpDomain currDomain=Find(domain.DomainName);
				if(currDomain!=null)
				{
					return currDomain;
				}
				m_domainList.Add(domain);
			}
			return domain;
		}

		public void Clear()
		{
			m_domainList.Clear();
		}
	
		public int Count
		{
			get
			{
				return m_domainList.Count;
			}
		}

		public FtpDomain this[int Index]
		{
			get
			{
				return (FtpDomain)m_domainList[Index];
			}
		}

		/// <summary>
		/// Unlike Find, this throws when the name is not present.
		/// </summary>
		public FtpDomain this[string Name]
		{
			get
			{
                FtpDomain domain = Find(Name);
				if(domain==null)
				{
					throw new Exception(string.Format("FtpDomain '{0}' not found!", Name));
				}
				return domain;
			}
		}

		public FtpDomain Find(string Name)
		{
			if(Name==null)
				throw new ArgumentNullException("Name");

			foreach(FtpDomain dom in m_domainList)
			{
				// Uses the same case-insensitive match as FindFtpDomainMessage, so the list never
				// holds two names that differ only in case.
				if(string.Compare(dom.DomainName, Name, true)==0) return dom;;
			}
			return null;
		}

		/// <summary>
		/// Get domain list array
		/// </summary>
		/// <returns>Array of domain names</returns>
		public string[] GetDomains()
		{
			// Names are returned in the order they were added.
			string[] domains=new string[m_domainList.Count];
			for(int i=0; i<m_domainList.Count; i++)
			{
				domains[i]=this[i].DomainName;
			}
			return domains;
		}

		/// <summary>
		/// Get FtpDomains XML
		/// </summary>
		public string DomainsToXml()
		{
			// Produces an Accounts element with one domain element for each entry, holding its
			// name and its FTP user count. No client attribute is written here.
			StringWriter sw=new StringWriter();
			XmlTextWriter xmlWriter=new XmlTextWriter(sw);
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement(Node_Accounts);
			for(int i=0; i<Count; i++)
			{
				xmlWriter.WriteStartElement(Node_Domain);
				xmlWriter.WriteAttributeString(Attr_name, this[i].DomainName);
				// The count is the number of users, not the number of messages or folders.
				xmlWriter.WriteAttributeString(Attr_count, this[i].FtpUsers.Count.ToString());
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();
			xmlWriter.Close();

			return sw.ToString();
		}

		#endregion Methods
	}

    public class FtpDomainMessage
	{
		#region Well-known Message Ids

		/// <summary>
		/// FindFtpDomainMessage matches these codes without regard to case.
		/// </summary>
		public const string MSGID_SERVER_WELCOME="WELLCOME";
		public const string MSGID_SERVER_EXIT="EXIT";
		public const string MSGID_SERVER_MAXCONN="MAXCONN";
		public const string MSGID_BANNER="BANNER";
		public const string MSGID_USERLIMIT="USERLIMIT";
		public const string MSGID_NO_ANONYMOUS="NOANONYMOUS";
		#endregion

		public string           m_MessageId;
		public string           m_MessageText;
		/// <summary>
		/// Defaults to true, and Write stores only the false case.
		/// </summary>
		public bool             m_DisplayMessage=true;

		public FtpDomainMessage(string Code, string Text)
		{
			m_MessageId=Code;
			m_MessageText=Text;
		}

		public FtpDomainMessage(string Code, string Text, bool Display)
		{
			m_MessageId=Code;
			m_MessageText=Text;
			m_DisplayMessage=Display;
		}
	}
}
