using System;
using System.Collections;

namespace MailMigratorCommon
{
	public class DomainInfo
	{
		private string m_domain;
		private ArrayList m_accounts;

		public DomainInfo(string DomainName)
		{
			m_domain = DomainName;
		}// public DomainInfo(string DomainName)

		public void AddAccount(CMailAccount MailAccount)
		{
			if (m_accounts==null)
				m_accounts = new ArrayList();

			// Duplicates, as judged by the account's Equals, are skipped, so Count counts distinct
			// accounts.
			if (m_accounts.IndexOf(MailAccount)<0)
				m_accounts.Add(MailAccount);
		}// public void AddAccount(CMailAccount MailAccount)

		#region Properties

		public string DomainName
		{
			get
			{
				return m_domain;
			}
		}// public string DomainName

		public int Count
		{
			get
			{
				if (m_accounts==null)
					return 0;
				else
					return m_accounts.Count;
			}
		}// public int Count

		public CMailAccount this[int Index]
		{
			get
			{
				// With no account ever added the list is still null and this throws, while Count
				// reports 0.
				return (CMailAccount)m_accounts[Index];
			}
		}// public CMailAccount this[int Index]
		#endregion
	}// public class DomainInfo
}// namespace MailMigratorCommon
