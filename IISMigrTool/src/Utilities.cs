/*
 * Domain name checks: general validity goes to NameRules once null or empty input is rejected, and
 * a fixed set of service domain names is matched exactly.
 */
#region

using System;
using System.Collections.Specialized;
using ForeignMigratorCore;

#endregion

namespace IISMigrTool
{
	internal class Utilities
	{
		/// <summary>
		/// Filled once by the static constructor with three fixed names and not changed afterwards.
		/// </summary>
		private static readonly StringCollection m_zalnotorServiceDomains;

		static Utilities()
		{
			m_zalnotorServiceDomains = new StringCollection();
			m_zalnotorServiceDomains.Add("webmail(default)");
			m_zalnotorServiceDomains.Add("sqladmin(default)");
			m_zalnotorServiceDomains.Add("sitebuilder(default)");
		}

		public static bool IsCorrectDomainName(string domainName)
		{
			if (domainName == null)
				throw new ArgumentNullException("domainName");
			if (domainName == string.Empty)
				throw new ArgumentException("domainName");
			return NameRules.IsCorrectDomainName(domainName);
		}

		public static bool IsZalnotorServiceDomainName(string domainName)
		{
			if (domainName == null)
				throw new ArgumentNullException("domainName");
			if (domainName == string.Empty)
				throw new ArgumentException("domainName");
			// The comparison is exact and case-sensitive, so a name that differs only in letter
			// case does not match.
			return m_zalnotorServiceDomains.Contains(domainName);
		}
	}
}
