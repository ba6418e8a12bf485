using System;

namespace DraraNix.Attributes
{
	/// <summary>
	/// Mail Domain Service Attribute. It uses in DomailTemplate class for detection
	/// of mail servicce's limits and permissions
	/// </summary>
	[AttributeUsage (AttributeTargets.Property, AllowMultiple = false)]
	internal class MailDomainServiceAttribute : Attribute
	{
		/// <summary>
		/// Marker only; a property with this attribute is collected into the mail service
		/// parameters when its PSAVersion range matches the panel.
		/// </summary>
		public MailDomainServiceAttribute ()
		{
		}
	}

	/// <summary>
	/// Domain Performance Attribute. It uses in DomailTemplate class for detection
	/// of domain's performance permissions
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal class DomainPerformanceAttribute : Attribute
	{
		/// <summary>
		/// Marker only; selects properties for the domain performance dictionary.
		/// </summary>
		public DomainPerformanceAttribute ()
		{
		}
	}

	/// <summary>
	/// Domain Hosting Attribute. It uses in DomailTemplate class for detection
	/// of domain hosting's permissions
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal class DomainHostingAttribute : Attribute
	{
		/// <summary>
		/// Marker only; selects properties for the domain hosting dictionary, including quota,
		/// which sits in the performance region.
		/// </summary>
		public DomainHostingAttribute ()
		{
		}
	}

	/// <summary>
	/// Domain Limit Attribute. It uses in DomailTemplate class for detection
	/// of domain's limits
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal class DomainLimitAttribute : Attribute
	{
		/// <summary>
		/// Marker only; selects properties for the domain limits dictionary.
		/// </summary>
		public DomainLimitAttribute()
		{
		}
	}

	/// <summary>
	/// Permissions Attribute. It uses in ClientTemplate class for detection of permissions
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal class ClientPermissionsAttribute : Attribute
	{
		/// <summary>
		/// Marker only; selects properties for the client permissions dictionary.
		/// </summary>
		public ClientPermissionsAttribute ()
		{
		}
	}

	/// <summary>
	/// Limit Attribute. It uses in ClientTemplate class for detection of limits
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal class ClientLimitAttribute : Attribute
	{
		/// <summary>
		/// Marker only; selects properties for the client limits dictionary.
		/// </summary>
		public ClientLimitAttribute ()
		{
		}
	}

	/// <summary>
	/// PSA Version Attribute. It uses for domain and client templates for license version detection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal class PSAVersionAttribute : Attribute
	{
		/// <summary>
		/// Properties without an explicit upper bound are treated as valid up to this version, so a
		/// newer panel excludes them unless the attribute names a later ToVersion.
		/// </summary>
		private const string m_defaultFromVersion = "7.5";
		private const string m_defaultToVersion = "7.6";

		private Version m_fromVersion = null;
		private Version m_toVersion = null;

		public Version FromVersion { get { return m_fromVersion; } }
		public Version ToVersion { get { return m_toVersion; } }

		/// <summary>
		/// The upper bound defaults to the highest version this assembly knows, so a one-argument
		/// attribute covers FromVersion through that version.
		/// </summary>
		public PSAVersionAttribute (string fromVer) 
		{
			m_fromVersion = parseVersion(fromVer, m_defaultFromVersion);
			m_toVersion = new Version(m_defaultToVersion);
		}
		
		public PSAVersionAttribute(string fromVer, string toVer)
		{
			m_fromVersion = parseVersion(fromVer, m_defaultFromVersion);
			m_toVersion = parseVersion(toVer, m_defaultToVersion);
		}

		/// <summary>
		/// A null argument throws, but an empty or unparsable version string falls back to the
		/// default, so a typo in an attribute silently widens or shifts its range instead of
		/// failing.
		/// </summary>
		static private Version parseVersion (string stringVersion, string defaultVersion)
		{
			if (stringVersion == null)
			{
				throw new ArgumentNullException("stringVersion");
			}

			if (defaultVersion == null)
			{
				throw new ArgumentNullException("defaultVersion");
			}

			// The default must be parseable itself, because it is the fallback when stringVersion
			// cannot be parsed.
			if (defaultVersion == "")
			{
				throw new ArgumentException("defaultVersion");
			}

			if (stringVersion == "")
			{
				return new Version(defaultVersion);
			}
			
			try
			{
				return new Version(stringVersion);
			}
			catch
			{
				return new Version(defaultVersion);
			}
		}
	}
}
