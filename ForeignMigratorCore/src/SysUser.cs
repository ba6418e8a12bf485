/*
 * Gives each SysUser a login derived from a source name with dots removed, kept unique against a
 * static list shared by all instances.
 */
using System;
using System.Collections;
using ForeignMigratorCore;

namespace ForeignMigratorCore
{
	public class SysUser: User
	{
		#region fieds
		/// <summary>
		/// list of registred login's
		/// </summary>
		protected static ArrayList m_sysUsers=new ArrayList();
		#endregion

		public SysUser()
		{
		
		}
		
		public string CreateLoginAndAddToHistory( string sourceName)
		{			

			sourceName=sourceName.Replace(".","");
			string _login=createName(sourceName,m_maxLoginLenth,"");
			if (_login.ToLower()=="psaadm")
			{
				_login=_login+"Helm";
			}

			int i=0;
			// Retries createName with counter 1, 2, ... until no earlier login matches; the
			// reserved-name suffix is not reapplied on these retries.
			while (m_sysUsers.Contains(_login))
			{
				i++;
				_login=createName(sourceName,m_maxLoginLenth,i.ToString());
			}
			m_login=_login;
			m_sysUsers.Add(m_login);
			return m_login;
		}

		#region prop
		public override string Login
		{
			get
			{
				return m_login;
			}
			set
			{
				m_login=value;
			}
		}
		#endregion

	}


}
