using System;


namespace Restore80Exp
{
    /// <summary>
    /// Template of a DNS record used to build DNS zones of domain aliases.
    /// </summary>
    public class DomainAliasDnsRecordTemplate
    {
        #region Properties

        /// <summary>
        /// Gets or sets the DNS record type the template supports.
        /// </summary>
        public string Type
        {
            get { return m_type; }

            set { m_type = value; }
        }

        /// <summary>
        /// Gets or sets the template to construct record host.
        /// </summary>
        public string Host
        {
            get { return m_host; }

            // Null is stored as an empty string so the GetFull* methods never format a null
            // template.
            set { m_host = (value != null) ? value : string.Empty; }
        }

        /// <summary>
        /// Gets or sets the template to construct record displayed host.
        /// </summary>
        public string DisplayHost
        {
            get { return m_displayHost; }

            set { m_displayHost = (value != null) ? value : string.Empty; }
        }

        /// <summary>
        /// Gets or sets the template to construct record value.
        /// </summary>
        public string Val
        {
            get { return m_val; }

            set { m_val = (value != null) ? value : string.Empty; }
        }

        /// <summary>
        /// Gets or sets the template to construct record displayed value.
        /// </summary>
        public string DisplayVal
        {
            get { return m_displayVal; }

            set { m_displayVal = (value != null) ? value : string.Empty; }
        }

        /// <summary>
        /// Gets or sets the template to construct record opt.
        /// </summary>
        public string Opt
        {
            get { return m_opt; }

            set { m_opt = (value != null) ? value : string.Empty; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Coverts DNS record value(like host or displayHost) to a template.
        /// </summary>
        /// <param name="source">Record value.</param>
        /// <param name="domainName">Domain name the value refers to.</param>
        /// <returns>Record value template for the related domain aliases.</returns>
        public static string GetTemplateRecord(string source, string domainName)
        {
            // The domain name is required because it is the suffix being cut off; an empty source
            // yields null, which the property setters turn into an empty template.
            if (domainName == null || domainName == string.Empty)
                throw new System.ArgumentException("domainName");

            if (source == null || source == string.Empty)
                return null;

            // Record hosts are fully qualified with a trailing dot, so the suffix is matched as
            // "example.com." even when the name is passed as "example.com".
            if (!domainName.EndsWith("."))
                domainName = domainName + '.';

            // Values that do not end in the domain, such as an external mail host, are kept
            // literally and stay identical in every alias zone.
            if (!source.EndsWith(domainName))
                return source;

            // Example: "mail.example.com." with domain "example.com" becomes "mail.{0}.", and
            // later GetFullHost("alias.net") gives "mail.alias.net.".
            return source.Substring(0, source.Length - domainName.Length) + "{0}.";
        }

        /// <summary>
        /// Constructs the DNS record host using this template and domain name(or similar).
        /// </summary>
        /// <param name="domainName">Domain name(or similar).</param>
        /// <returns>Constructed DNS record host.</returns>
        public string GetFullHost(string domainName)
        {
            if (domainName == null || domainName == string.Empty)
                throw new System.ArgumentException("domainName");

            // The template goes through string.Format, so a stored value with a literal brace that
            // is not the "{0}" placeholder throws FormatException here.
            return String.Format(m_host, domainName);
        }

        /// <summary>
        /// Constructs the DNS record value using this template and domain name.
        /// </summary>
        /// <param name="domainName">Domain name.</param>
        /// <returns>Constructed DNS record value.</returns>
        public string GetFullVal(string domainName)
        {
            if (domainName == null || domainName == string.Empty)
                throw new System.ArgumentException("domainName");

            return string.Format(m_val, domainName);
        }

        /// <summary>
        /// Constructs the displayed DNS record host using this template and displayed domain name.
        /// </summary>
        /// <param name="displayDomainName">Display domain name.</param>
        /// <returns>Constructed displayed DNS record host.</returns>
        public string GetFullDisplayHost(string displayDomainName)
        {
            if (displayDomainName == null || displayDomainName == string.Empty)
                throw new System.ArgumentException("displayDomainName");

            return String.Format(m_displayHost, displayDomainName);
        }

        /// <summary>
        /// Constructs the displayed DNS record value using this template and displayed domain name.
        /// </summary>
        /// <param name="displayDomainName">Display domain name.</param>
        /// <returns>Constructed displayed DNS record value.</returns>
        public string GetFullDisplayVal(string displayDomainName)
        {
            if (displayDomainName == null || displayDomainName == string.Empty)
                throw new System.ArgumentException("displayDomainName");

            return String.Format(m_displayVal, displayDomainName);
        }
        #endregion

        #region Private data members
        /// <summary>
        /// Type alone has no default and may stay null; the other parts always hold a string.
        /// </summary>
        string m_type;
        string m_host = string.Empty;
        string m_displayHost = string.Empty;
        string m_val = string.Empty;
        string m_displayVal = string.Empty;
        string m_opt = string.Empty;
        #endregion
    }
}
