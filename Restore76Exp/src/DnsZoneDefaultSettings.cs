/*
 * Reads the DNS zone SOA timing parameters (expire, minimum, refresh, retry and TTL, each with a
 * unit) from a PSAMySQLDatabase through getParam and exposes them as read-only strings. The
 * constructor does all the work once, substituting the built-in default for any parameter that
 * comes back null or empty, so every property returns a non-empty value afterwards.
 */
using System;
using psaobsolete;

namespace Restore76Exp
{
	/// <summary>
	/// Summary description for DnsZoneDefaultSettings.
	/// </summary>
	public class DnsZoneDefaultSettings
	{
		/// <summary>
		/// Parameter names passed to getParam, one for each value and one for each unit.
		/// </summary>
		private const string	c_expire						= "soa_expire";
		private const string	c_expireUnit					= "soa_expireUnit";
		private const string	c_minimum						= "soa_minimum";
		private const string	c_minimumUnit					= "soa_minimumUnit";
		private const string	c_refresh						= "soa_refresh";
		private const string	c_refreshUnit					= "soa_refreshUnit";
		private const string	c_retry							= "soa_retry";
		private const string	c_retryUnit						= "soa_retryUnit";
		private const string	c_ttl							= "soa_ttl";
		private const string	c_ttlUnit						= "soa_ttlUnit";
		
		/// <summary>
		/// Fallbacks used when the matching parameter is null or empty; all values stay strings
		/// exactly as stored, with no parsing or range check.
		/// </summary>
		private const string	c_expireDefault					= "604800";
		private const string	c_expireUnitDefault				= "86400";
		private const string	c_minimumDefault				= "10800";
		private const string	c_minimumUnitDefault			= "3600";
		private const string	c_refreshDefault				= "10800";
		private const string	c_refreshUnitDefault			= "3600";
		private const string	c_retryDefault					= "3600";
		private const string	c_retryUnitDefault				= "3600";
		private const string	c_ttlDefault					= "86400";
		private const string	c_ttlUnitDefault				= "86400";

        /// <summary>
        /// Set only in the constructor; each holds either the stored parameter text or its default.
        /// </summary>
        private readonly string     m_expire;
        private readonly string     m_expireUnit;
        private readonly string     m_minimum;
        private readonly string     m_minimumUnit;
        private readonly string     m_refresh;
        private readonly string     m_refreshUnit;
        private readonly string     m_retry;
        private readonly string     m_retryUnit;
        private readonly string     m_ttl;
        private readonly string     m_ttlUnit;

        public string Expire
		{
			get { return m_expire; }
		}
		public string ExpireUnit
		{
			get { return m_expireUnit; }
		}
		public string Minimum
        {
            get { return m_minimum; }
        }
		public string MinimumUnit
        {
            get { return m_minimumUnit; }
        }
		public string Refresh
        {
            get { return m_refresh; }
        }
		public string RefreshUnit
        {
            get { return m_refreshUnit; }
        }
		public string Retry
        {
            get { return m_retry; }
        }
		public string RetryUnit
        {
            get { return m_retryUnit; }
        }
		public string Ttl
        {
            get { return m_ttl; }
        }
		public string TtlUnit
        {
            get { return m_ttlUnit; }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null db, and any exception from getParam stops
        /// construction. A value that is present but blank, such as a single space, is kept as is,
        /// since only null and empty trigger a default.
        /// </summary>
        public DnsZoneDefaultSettings(PSAMySQLDatabase db)
        {
            if (db == null)
                throw new ArgumentNullException("db");
			m_expire					= db.getParam(c_expire);
			if (m_expire == null || m_expire == string.Empty)
				m_expire				= c_expireDefault;
			// Units are read and defaulted separately from their values, so a stored value can end
			// up paired with a default unit.
			m_expireUnit				= db.getParam(c_expireUnit);
			if (m_expireUnit == null || m_expireUnit == string.Empty)
				m_expireUnit			= c_expireUnitDefault;
			m_minimum					= db.getParam(c_minimum);
			if (m_minimum == null || m_minimum == string.Empty)
				m_minimum				= c_minimumDefault;
			m_minimumUnit				= db.getParam(c_minimumUnit);
			if (m_minimumUnit == null || m_minimumUnit == string.Empty)
				m_minimumUnit		= c_minimumUnitDefault;
			m_refresh					= db.getParam(c_refresh);
			if (m_refresh == null || m_refresh == string.Empty)
				m_refresh			= c_refreshDefault;
			m_refreshUnit				= db.getParam(c_refreshUnit);
			if (m_refreshUnit == null || m_refreshUnit == string.Empty)
				m_refreshUnit		= c_refreshUnitDefault;
			m_retry						= db.getParam(c_retry);
			if (m_retry == null || m_retry == string.Empty)
				m_retry				= c_retryDefault;
			m_retryUnit					= db.getParam(c_retryUnit);
			if (m_retryUnit == null || m_retryUnit == string.Empty)
				m_retryUnit		= c_retryUnitDefault;
			m_ttl						= db.getParam(c_ttl);
			if (m_ttl == null || m_ttl == string.Empty)
				m_ttl				= c_ttlDefault;
			m_ttlUnit					= db.getParam(c_ttlUnit);
			if (m_ttlUnit == null || m_ttlUnit == string.Empty)
				m_ttlUnit			= c_ttlUnitDefault;
        }
	}
}
