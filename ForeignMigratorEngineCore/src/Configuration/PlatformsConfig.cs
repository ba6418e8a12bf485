using System;
using System.Collections;
using System.Configuration;
using System.Xml;

namespace ForeignMigratorEngineCore.Configuration
{
	/// <summary>
	/// The platforms' own settings from the "Platforms" section of the program's config:
	/// &lt;Platforms&gt;&lt;Platform id="{GUID}"&gt;...&lt;/Platform&gt;&lt;/Platforms&gt;. Each value is the whole
	/// &lt;Platform&gt; element as XML, keyed by its id as written.
	/// </summary>
	public class PlatformsConfig
	{
		public const string SectionName = "Platforms";

		/// <summary>
		/// All platform configs: id -> &lt;Platform&gt; XML. Empty when the section is missing.
		/// </summary>
		public static Hashtable GetConfig()
		{
			Hashtable configs = (Hashtable)ConfigurationSettings.GetConfig(SectionName);
			return configs != null ? configs : new Hashtable();
		}

		/// <summary>
		/// The &lt;Platform&gt; XML of one platform, or null when it has none.
		/// </summary>
		public static string GetConfig(string platformId)
		{
			return GetConfig()[platformId] as string;
		}
	}

	/// <summary>
	/// Reads the "Platforms" section into a Hashtable of id -> &lt;Platform&gt; XML.
	/// </summary>
	public class PlatformsConfigSectionHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, object configContext, XmlNode section)
		{
			Hashtable configs = new Hashtable();
			foreach (XmlNode node in section.SelectNodes("Platform"))
			{
				configs[node.Attributes["id"].Value] = node.OuterXml;
			}
			return configs;
		}
	}
}
