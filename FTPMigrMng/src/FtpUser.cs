/*
 * Holds one FTP account: name, password, Windows-account flag, limits and an ordered list of
 * virtual folders, with root access computed from the folders whose virtual name is empty.
 */
using System;
using System.Collections;

namespace FTPMigrMng
{
	public class FtpUser
	{
		#region fields
		public const string ANONYMOUS_USER = "Anonymous";
		
		private string	m_name;
		private string	m_password;

		private bool	m_windowsUser = false;

		private ArrayList	m_vFolders = new ArrayList();

		private long	m_diskQuota = 0;
		private int		m_maxSimultaneousConnections = 0;		
		private long	m_maxDownloadBandwidth = 0;
		#endregion

		/// <summary>
		/// Name must be non-empty here, although the Name setter accepts any value later.
		/// </summary>
		public FtpUser(string Name, string Password)
		{
			if(Name == null || Name == string.Empty)
			{
				throw new ArgumentNullException("Name");
			}

			m_name = Name;
			m_password = Password;
		}

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		/// <summary>
		/// An empty stored password reads back as null, so an account added with an empty string,
		/// such as the one from FtpUsers.AddAnonymous, reports Password null.
		/// </summary>
		public string Password
		{
			get
			{
				if(m_password == string.Empty)
				{
					return null;
				}
				return m_password;
			}
			set
			{
				m_password = value;
			}
		}

		public bool IsAnonymous
		{
			get
			{
				// Case-insensitive match against ANONYMOUS_USER, so anonymous and ANONYMOUS both
				// qualify.
				return (string.Compare(Name,ANONYMOUS_USER,true) == 0);
			}
		}

		public bool IsWindowsUser
		{
			get
			{
				return m_windowsUser;
			}
			set
			{
				m_windowsUser = value;
			}
		}
		
		public long DiskQuota
		{
			get
			{
				return m_diskQuota;
			}
			// Negative quotas are clamped to 0; the other limits accept any value.
			set
			{
				m_diskQuota = value;

				if(m_diskQuota < 0)
				{
					m_diskQuota = 0;
				}
			}
		}

		public int MaxSimultaneousConnections
		{
			get
			{
				return m_maxSimultaneousConnections;
			}
			set
			{
				m_maxSimultaneousConnections = value;
			}
		}

		public long MaxDownloadBandwidth
		{
			get
			{
				return m_maxDownloadBandwidth;
			}
			set
			{
				m_maxDownloadBandwidth = value;
			}
		}

		public int GetVirtualFolderCount()
		{
			return m_vFolders.Count;
		}

		public FtpVirtuaFolder GetFtpVirtuaFolder(int Index)
		{
			return (FtpVirtuaFolder)m_vFolders[Index];
		}

		public void AddFtpVirtuaFolder(FtpVirtuaFolder folder)
		{
			if(folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			m_vFolders.Add(folder);
		}

		public void ClearVirtualFolders()
		{
			m_vFolders.Clear();
		}

		public override string ToString()
		{
			return m_name;
		}

		/// <summary>
		/// ORs together the access of every root folder: two root entries with ReadFile and ListDir
		/// give 0x101. Folders with a null name are not root, and a user without root folders gets
		/// None.
		/// </summary>
		public FtpVirtuaFolderAccess GetRootFolderAccess()
		{
			FtpVirtuaFolderAccess fa = FtpVirtuaFolderAccess.None;

			for(int i=0; i < GetVirtualFolderCount(); i++)
			{
				FtpVirtuaFolder vf = GetFtpVirtuaFolder(i);

				if(vf.m_VirtualName == string.Empty)
				{
					fa |= vf.m_FolderAccess;
				}
			}

			return fa;
		}
	}
}
