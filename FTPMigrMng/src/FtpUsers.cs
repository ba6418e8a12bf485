/*
 * Keeps a list of users whose names are unique regardless of case; every add method ends in
 * Add(FtpUser), which throws on a duplicate name.
 */
using System;
using System.Collections;

namespace FTPMigrMng
{
	public class FtpUsers
	{
		private ArrayList m_users = new ArrayList();
		
		public int Count
		{
			get
			{
				return m_users.Count;
			}
		}

		public FtpUser this[int Index]
		{
			get
			{
				return (FtpUser)m_users[Index];
			}
		}

		public void Clear()
		{
			m_users.Clear();
		}

		public FtpUser AddAnonymous()
		{
			return Add(FtpUser.ANONYMOUS_USER, string.Empty);
		}

		public FtpUser AddWindowsUser(string Name)
		{
			FtpUser user = Find(Name);
			
			if(user == null)
			{
				user = new FtpUser(Name,string.Empty);
			}

			Add(user);

			// Set only after a successful add, since a duplicate name throws first.
			user.IsWindowsUser = true;

			return user;
		}

		/// <summary>
		/// When the name already exists, the found user goes to Add(FtpUser) and the call throws,
		/// so a user is returned only for new names.
		/// </summary>
		public FtpUser Add(string Name, string Password)
		{
			FtpUser user = Find(Name);

			if(user == null)
			{
				user = new FtpUser(Name, Password);
			}

			Add(user);
			
			return user;
		}

		public void Add(FtpUser user)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

			if(Find(user.Name) == null)
			{
				m_users.Add(user);
			}
			else
			{
				throw new Exception(string.Format("User '{0}' already exist!",user.Name));
			}
		}

		public FtpUser Find(string Name)
		{
			// A null name throws rather than returning null.
			if(Name == null)
			{
				throw new ArgumentNullException("Name");
			}

			foreach(FtpUser user in m_users)
			{
				if(string.Compare(user.Name,Name,true) == 0)
				{
					return user;
				}
			}

			return null;
		}

		public FtpUser FindAnonymous()
		{
			return Find(FtpUser.ANONYMOUS_USER);
		}
	}
}
