using System;

namespace ForeignMigratorCore {
	/// <summary>
	/// User implementation
	/// </summary>
	public class User {
		protected String m_login = "";
		protected String m_pass = "";
		protected String m_srcPass = "";
		protected bool m_doCreatePass = true;

		/// <summary>
		/// One shared generator serves all instances; passwords draw from a cryptographic source
		/// instead of System.Random.
		/// </summary>
		private static System.Security.Cryptography.RandomNumberGenerator m_randObj = System.Security.Cryptography.RandomNumberGenerator.Create();

		protected int m_maxLoginLenth = -1;

		/// <summary>
		/// Constructor
		/// </summary>
		public User() {
		}

		/// <summary>
		/// Creates new name with length limitation
		/// </summary>
		/// <param name="name">name for prefix</param>
		/// <param name="len">maximal length limitation</param>
		/// <param name="suffix">suffix for a new name</param>
		/// <returns>derived name</returns>
		public static String createName(String name, int len, String suffix) {
			// The name part is cut so name plus suffix fits len, and the suffix is always kept
			// whole. Example: name "example", len 5, suffix "12" gives "exa12". A len of zero or
			// less means no limit.
			if (len > 0 && len < name.Length + suffix.Length) {
				//cut basaname
				int diff = name.Length + suffix.Length - len;
				name = name.Remove(name.Length - diff, diff);
			}
			name += suffix;
			return name;
		}

		public virtual String Login {
			get {
				String result = m_login;
				// The stored login keeps full length; only the value read back is truncated to
				// MaxLoginLen when it is positive.
				if (m_maxLoginLenth > 0 && m_login.Length > m_maxLoginLenth) {
					result = m_login.Remove(m_maxLoginLenth, m_login.Length-m_maxLoginLenth);
				}
				return(result);
			}
			set {
				m_login = value;
			}
		}
		
		public int MaxLoginLen {
			get {
				return m_maxLoginLenth;
			}
			set {
				m_maxLoginLenth = value;
			}
		}

		public String Password {
			get {
				// A password is generated once, on first read, and only while none is set and
				// DoCreatePass is true. Assigning "" makes the next read generate a new one.
				if (m_pass == "" && m_doCreatePass) {
					//password is null, so we need to generate
					String pass = NextRandom().ToString(); //some exclusive checks
					// A random number of up to 10 digits is followed by the login, then cut to 13
					// characters by removing a middle run that starts at p, at most 12. Example:
					// "1234567890" + "johnsmith" (19 chars) gives p = 6, which keeps "123456" and
					// "ohnsmith".
					m_pass = pass + m_login;
					if (m_pass.Length > 13) {
						int p = m_pass.Length - 13;
						
						if ( p > 13 ) {
							p = 12;
						}
						
						m_pass = m_pass.Remove(p, m_pass.Length - 13);
					}
				}
				return m_pass;
			}
			set {
				m_pass = value;
			}
		}

		private static int NextRandom() {
			byte[] bytes = new byte[4];
			m_randObj.GetBytes(bytes);
			// The mask clears the sign bit, so the value is never negative and the text has no
			// minus sign.
			return BitConverter.ToInt32(bytes, 0) & 0x7FFFFFFF;
		}

		/// <summary>
		/// An user password can be extracted during the migration process.
		/// </summary>
		public String SourcePassword{
			get {
				return m_srcPass;
			}
			set {
				m_srcPass = value;
			}
		}

		public bool DoCreatePass {
			get {
				return m_doCreatePass;
			}
			set {
				m_doCreatePass = value;
			}
		}
	}

	/// <summary>
	/// This class presents system user which login cannot contain any "." symbols.
	/// It can has limited length.
	/// </summary>
	public class SysUser : User {
		/// <summary>
		/// The history of issued logins is static and shared by every SysUser for the life of the
		/// process, and it is never cleared.
		/// </summary>
		protected static System.Collections.ArrayList m_sysUsers;
		static SysUser() {
			m_sysUsers = new System.Collections.ArrayList();
		}

		public SysUser() {
		}

		/// <summary>
		/// Create login out of domain name if if has not yet been used
		/// </summary>
		/// <param name="sourceName">domain name</param>
		/// <returns>unique login</returns>
		public String CreateLoginAndAddToHistory(String sourceName) {
			//clear login logic
			sourceName = sourceName.Replace(".", "");
			// Dots are removed first, then the name is cut to the length limit; "psaadm" is
			// reserved, so it gets a suffix whatever its case.
			String tmpLogin = createName(sourceName, m_maxLoginLenth, "");
			if (tmpLogin.ToLower() == "psaadm") {
				tmpLogin += "Helm";
			}
			//generate login
			int i = 0;
			// On collision the base name is retried with suffixes 1, 2, 3 and so on, each cut to
			// fit the limit. The check is case-sensitive.
			while (m_sysUsers.Contains(tmpLogin)) {
				i++;
				tmpLogin = createName(sourceName, m_maxLoginLenth, i.ToString());
			}
			//login found
			m_login = tmpLogin;
			m_sysUsers.Add(m_login);
			return m_login;
		}

		/// <summary>
		/// Property for the instance's login
		/// </summary>
		public override String Login {
			get { return m_login;}
			set {m_login = value;}
		}
	}
}
