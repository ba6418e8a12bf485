using System.Text.RegularExpressions;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Defines rules for domain name and email names
	/// </summary>
	public class NameRules
	{
		/// <summary>
		/// Determines whether a specified string is a correct 
		/// domain name or not
		/// </summary>
		/// <param name="domainName">A string represented a domain name</param>
		/// <returns>true, if the specified string is a correct domain; false otherwise</returns>
		public static bool IsCorrectDomainName(string domainName)
		{ 
            // Null and empty input throw rather than return false; only a failure inside the match
            // itself yields false.
            if (domainName == null)
                throw new System.ArgumentNullException("domainName");

            if (domainName == string.Empty)
                throw new System.ArgumentException("domainName");

            try
			{
				// A name is accepted only if it has at least two dot-separated labels. Each label
				// is 1 to 63 letters, digits or hyphens and cannot begin or end with a hyphen. For
				// example, "a-b.com" matches, while "com", "-a.com" and "a..com" do not.
				return Regex.IsMatch(domainName, @"^[A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9]){0,1}(\.[A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9]){0,1}){1,}$");
			}
			catch(System.Exception ex)
			{
				Logger.Logger.IgnoreError(ex);
				return false;
			}
		}

		/// <summary>
		/// Determines whether a specified string is a correct 
		/// name of email or not
		/// </summary>
		/// <param name="emailName">A string represented an email</param>
		/// <returns>true, if the specified string is a correct email name; false otherwise</returns>
		public static bool IsCorrectEmailName(string emailName)
		{
			if (emailName == null)
				throw new System.ArgumentNullException("emailName");

			if (emailName == string.Empty)
				throw new System.ArgumentException("emailName");

			try 
			{
				// Everything after the first '@' is checked as a domain. A second '@' therefore
				// lands in the domain part and fails that check.
				int part = emailName.IndexOf('@');

				if (part >= 0)
				{
					string domain = emailName.Substring(part+1);                    
					// Only the part before the '@' goes to the local-part pattern below. Input
					// with no '@' is checked as a bare local part, so "user" returns true.
					emailName = emailName.Remove(part, emailName.Length - part);

					if (!IsCorrectDomainName(domain))
						return false;
				}

				// The local part starts with a word character or hyphen, and dots must separate
				// non-empty segments. For example, "a.b+c" matches, while ".a" and "a..b" do not.
				return Regex.IsMatch(emailName, @"^[\w\-][\w\+\-]*(\.[\w\+\-]+)*$");
			}
			catch(System.Exception ex)
			{
				Logger.Logger.IgnoreError(ex);
				return false;
			}
		}

		/// <summary>
		/// Determines whether a specified string is a valid email or not
		/// </summary>
		/// <param name="email">A string represented an email</param>
		/// <returns>true, if the specified string is a valid email; false otherwise</returns>
		public static bool IsValidEmail(string email) 
		{
			if (email == null)
				throw new System.ArgumentNullException("email");

			if (email == string.Empty)
				throw new System.ArgumentException("email");

			try 
			{
				return Regex.IsMatch(email, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
			}
			catch(System.Exception ex)
			{
				Logger.Logger.IgnoreError(ex);
				return false;
			}
		}
	}
}
