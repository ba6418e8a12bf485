/*
 * Stores all migration settings in one hashtable. Reserved keys hold the session key, the selected
 * platform configuration, the all-platforms configuration and the XSLT settings. The same table
 * also holds free-form entries and the per-migrator parameter objects that other classes add under
 * their own keys. Typed properties read these keys and return null or Guid.Empty when a key is
 * absent.
 */
using System;
using System.Collections;

namespace ForeignMigratorCore
{
	/// <summary>
	/// MigrationParameters's description
	/// </summary>
	[Serializable]
	public class MigrationParameters
    {
		/// <summary>
		/// Shared by every parameter class that looks up its entry here, so keys must stay distinct
		/// across all of them.
		/// </summary>
		public Hashtable m_Parameters = new Hashtable();

		private const string c_platformConfigKey = "7adb323e-fc36-4e6c-97e1-31872c7f28ba";
		private const string c_sessionKeyKey = "f9815fe4-3045-4f9f-bae8-4e993a1cf980";
		private const string c_allPlatformsConfigKey = "{D292A2AA-4F34-4dbc-8594-57282814C217}";
		private const string c_xsltSettingsKey = "{A7CE0B82-53AF-40a7-BDE3-D07EE7378142}";

		public const string c_xsltPrefix = "XSLT_";

		#region SessionKey
		/// <summary>
		/// Each Is...Exists property is true only when the key is present with a non-null value.
		/// </summary>
		public bool IsSessionKeyExists {
			get { return isParameterExists(c_sessionKeyKey); }
		}

		public Guid SessionKey 
		{
			get {
				if(this.m_Parameters.ContainsKey(c_sessionKeyKey))
					return (Guid)this.m_Parameters[c_sessionKeyKey];
				return Guid.Empty;
			}
			set 
			{
				setParameterDirectly(c_sessionKeyKey, value);
			}
		}
		#endregion

		#region SelectedPlatform
		public bool IsSelectedPlatformConfigExists 
		{
			get { return isParameterExists (c_platformConfigKey); }
		}

		public string SelectedPlatformConfig 
		{
			get 
			{ 
				return	m_Parameters.ContainsKey (c_platformConfigKey) 
						? (string) m_Parameters[c_platformConfigKey]
						: null;
			}
			set { setParameterDirectly (c_platformConfigKey, value); }
		}
		#endregion

		#region All platforms
		public bool IsAllPlatformsConfigExists 
		{
			get { return isParameterExists (c_allPlatformsConfigKey); }
		}

		public Hashtable AllPlatformsConfig 
		{
			get 
			{
				return m_Parameters.ContainsKey(c_allPlatformsConfigKey)
						? (Hashtable) m_Parameters[c_allPlatformsConfigKey]
						: null;
			}
			set { setParameterDirectly (c_allPlatformsConfigKey, value); }
		}
		#endregion

		#region XSLT settings
		public bool IsXSLTSettingsExists 
		{
			get { return isParameterExists (c_xsltSettingsKey); }
		}

		public Hashtable XSLTSettings 
		{
			get 
			{
				// Reading this property creates and stores an empty table, so after the first read
				// IsXSLTSettingsExists is true.
				if (!m_Parameters.ContainsKey (c_xsltSettingsKey))
					m_Parameters.Add (c_xsltSettingsKey, new Hashtable());
				return (Hashtable) m_Parameters[c_xsltSettingsKey];
			}
		}
		#endregion

		public void SetParameter(string parameterName, object value) 
		{
			if(null == parameterName || parameterName == String.Empty) 
				throw new ArgumentException("parameterName");

			// Names with the XSLT_ prefix go into XSLTSettings with the prefix removed and the
			// value stored as text, so "XSLT_Indent" with true stores "Indent" = "True"; the value
			// must not be null here.
			if(parameterName.StartsWith(c_xsltPrefix)) 
			{
				string key = parameterName.Substring(c_xsltPrefix.Length);
				if(!XSLTSettings.ContainsKey(key)) 
					XSLTSettings.Add(key, value.ToString());
				else 
					XSLTSettings[key] = value.ToString();

				return;
			}

			setParameterDirectly(parameterName, value);
		}

		private void setParameterDirectly(string parameterName, object value) 
		{
			if(null == parameterName || parameterName == String.Empty) 
				throw new ArgumentException("parameterName");

			// Adds or overwrites, so the last value set for a name wins.
			if(!m_Parameters.ContainsKey(parameterName))
				m_Parameters.Add(parameterName, value);
			else 
				m_Parameters[parameterName] = value;
		}

        private bool isParameterExists (string key)
        {
            if (null == key || String.Empty == key) 
                throw new ArgumentException ("key");

            return m_Parameters.ContainsKey (key) && null != m_Parameters[key];
        }

	}
}
