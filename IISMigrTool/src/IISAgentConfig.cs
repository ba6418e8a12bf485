/*
 * Holds process-wide migration switches in static fields with built-in defaults, and Initialize
 * lets a Platform XML document override them. Each switch is read on its own, so a missing or
 * non-boolean attribute leaves only that switch at its default or previous value.
 */
#region

using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using ForeignMigratorCore.Logger;

#endregion

namespace IISMigrTool
{
	public class IISAgentConfig
	{
		private const string c_enableAttrName = "enable";

		/// <summary>
		/// Defaults: subdomains and content migration on, virtual directories pointing outside the
		/// domain root off.
		/// </summary>
		private static bool s_subdomainsEnable = true;
		private static bool s_migrateVDirsPointingOutsideDomainRoot;
		private static bool s_migrateContent = true;

		public static bool SubdomainsEnable
		{
			get { return s_subdomainsEnable; }
		}

		public static bool MigrateVDirsPointingOutsideDomainRoot
		{
			get { return s_migrateVDirsPointingOutsideDomainRoot; }
		}

		public static bool MigrateContent
		{
			get { return s_migrateContent; }
		}

		/// <summary>
		/// Malformed XML throws from the XPathDocument constructor and is not caught here, unlike a
		/// bad individual setting.
		/// </summary>
		public static void Initialize(string xmlConfig)
		{
			if (xmlConfig == null || xmlConfig == string.Empty)
			{
				Logger.Warning("IIS platform config is null or empty string.");
				return;
			}

			XmlTextReader configReader = new XmlTextReader(new StringReader(xmlConfig));
			// With no resolver, DTDs and external entities in the config are not fetched.
			configReader.XmlResolver = null;
			XPathDocument iisConfig = new XPathDocument(configReader);
			XPathNavigator nav = iisConfig.CreateNavigator();
			readeSubdomainsSettings(nav);
			readVDirsSettings(nav);
			readContentSettings(nav);
		}

		private static void readContentSettings(XPathNavigator navigator)
		{
			try
			{
				string migrateContent = selectAttributeFromNode(navigator,
																"/Platform/migrateContent",
																c_enableAttrName);
				// A missing node gives null and a missing attribute gives an empty string; either
				// makes bool.Parse throw, and the catch keeps the previous value. bool.Parse
				// accepts only true or false, in any letter case.
				s_migrateContent = bool.Parse(migrateContent);
			}
			catch (Exception e)
			{
				Logger.IgnoreError(e);
			}
		}

		private static void readVDirsSettings(XPathNavigator navigator)
		{
			try
			{
				string vdirsSettings = selectAttributeFromNode(navigator,
															   "/Platform/migrateVDirsPointingOutsideDomainRoot",
															   c_enableAttrName);
				s_migrateVDirsPointingOutsideDomainRoot = bool.Parse(vdirsSettings);
			}
			catch (Exception e)
			{
				Logger.IgnoreError(e);
			}
		}

		private static void readeSubdomainsSettings(XPathNavigator navigator)
		{
			try
			{
				string subdomainsSettings = selectAttributeFromNode(navigator, "/Platform/subdomains",
																	c_enableAttrName);
				s_subdomainsEnable = bool.Parse(subdomainsSettings);
			}
			catch (Exception e)
			{
				Logger.IgnoreError(e);
			}
		}

		/// <summary>
		/// Returns the named attribute of the first node that matches xpath, or null when nothing
		/// matches.
		/// </summary>
		private static string selectAttributeFromNode(XPathNavigator navigator,
													  string xpath,
													  string attributeName)
		{
			if (navigator == null)
			{
				throw new ArgumentNullException("navigator");
			}

			if (xpath == null || xpath == string.Empty)
			{
				throw new ArgumentException("xpath");
			}

			if (attributeName == null || attributeName == string.Empty)
			{
				throw new ArgumentException("attributeName");
			}

			// The attribute is looked up in whichever namespace the navigator maps to the empty
			// prefix at its current position.
			string rootNamespace = navigator.GetNamespace(string.Empty);
			XPathNodeIterator it = navigator.Select(xpath);
			if (it.MoveNext())
			{
				return it.Current.GetAttribute(attributeName, rootNamespace);
			}
			return null;
		}
	}
}
