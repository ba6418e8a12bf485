/*
 * Holds a user's login and passwords. Login is cut to MaxLoginLen when that is positive. Reading
 * an empty Password while DoCreatePass is set creates and stores one of at most 13 characters from
 * a random number and the login.
 */
using System;
using System.Security.Cryptography;

namespace ForeignMigratorCore
{
	public class User
	{
		protected string m_login      = "";
		protected string m_pass       = "";
		protected string m_srcPass    = "";
		protected bool   m_doCreatePass = true;
		protected int    m_maxLoginLenth = -1;
		static private RandomNumberGenerator m_randObj = new RNGCryptoServiceProvider();

		public User()
		{
		}

		private static int NextRandom()
		{
			byte[] buf = new byte[4];
			// The lock serialises use of the shared generator.
			lock (m_randObj)
				m_randObj.GetBytes(buf);
			// Clearing the sign bit keeps the result non-negative.
			return BitConverter.ToInt32(buf, 0) & int.MaxValue;
		}

		public virtual string Login
		{
			get
			{
				string templog = m_login;
				if( m_maxLoginLenth > 0 )
				{
			  		if( m_login.Length > m_maxLoginLenth )
						templog = ( m_login.Remove( m_maxLoginLenth, m_login.Length-m_maxLoginLenth ) );
				}
				return templog ;
			}
			set{ m_login = value; }
		}
		public static string createName( string name, int len, string suffix)
		{
			// Shortens name so name plus suffix fits in len; for example "abcdef", "_1", 5 gives
			// "abc_1".
			if( len < name.Length + suffix.Length )
			{
				int templen = name.Length + suffix.Length - len;
				name = name.Remove( name.Length - templen, templen );
			}
			name += suffix;
			return name;
		}
		public int MaxLoginLen
		{
			get{ return m_maxLoginLenth; }
			set{ m_maxLoginLenth = value; }
		}
		public string Password
		{
			set{ m_pass = value; }
			get
			{
				if( m_pass == "" && m_doCreatePass )
				{
					string rndstr = NextRandom().ToString() ;
					m_pass = rndstr + m_login ;
					int i;
					// Keeps the first i characters and the last 13-i. For example,
					// "1234567890alice" (15 characters) gives i=2 and the result "12567890alice".
					if( m_pass.Length > 13)
					{
						i= m_pass.Length - 13 ;
						if( i > 13 )
							i = 12;
						m_pass = m_pass.Remove(i, m_pass.Length - 13);
					}
				}
				return m_pass;
			}
		}
		public string SourcePassword
		{
			set{ m_srcPass = value; }
			get{ return m_srcPass; }
		}
		public bool DoCreatePass
		{
			set{ m_doCreatePass = value; }
			get{ return m_doCreatePass; }
		}
  }
}
