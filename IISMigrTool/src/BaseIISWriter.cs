/*
 * Provides shared helpers for the IIS dump writers. One helper gathers the domain names of all IIS
 * web servers, keeping only names that pass the domain check. The other turns the web service's
 * script maps into one AppExtensions XML element, with optional PHP details. Derived writers call
 * both with their own manager, writer and IIS object, and no state is kept between calls.
 */
#region Using directives

using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;

using ForeignMigratorCore;
using Logger = ForeignMigratorCore.Logger;
using IISMigrTool.MigrationCore.BaseCore;
using IISMigrTool.MigrationCore.ManagerCore;
using IISMigrTool.MigrationCore.ManagerCore.WebCore;

#endregion

namespace IISMigrTool
{
	public abstract class BaseIISWriter
	{
		protected const string m_appExtensions = "AppExtensions";
		protected const string m_valueAttr = "Value";
		protected const string m_phpISAPIAttr = "PhpISAPI";
		protected const string m_phpVersionAttr = "PhpVersion";
		protected const string m_scriptMaps = "ScriptMaps";

		/// <summary>
		/// Walks every web server and keeps its name only if it passes the domain-name check.
		/// Rejected names are logged and dropped, so the result may be empty.
		/// </summary>
		protected StringCollection fillIISDomainNames(IISManager iisManager)
		{
			StringCollection domainNames = new StringCollection();
			IISWebService iisWebService = iisManager.GetWebService();
			IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServers iisWebServers = iisWebService.GetWebServers();

			foreach (IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServer iisWebServer in iisWebServers)
			{
				string domainName = iisWebServer.GetDomainName();
				if (Utilities.IsCorrectDomainName(domainName))
				{
					domainNames.Add(domainName);
				}
				else
				{
					Logger.Logger.Warning(string.Format("NativeDumpComposer::fillIISDomainNames. Skip domain with invalid name [{0}]", domainName));
				}
			}

			return domainNames;
		}

		/// <summary>
		/// Nothing is written if reading any script map fails: the exception is logged and the
		/// method returns before the element is opened.
		/// </summary>
		protected void writeWebAppExtensions(XmlWriter writer, IISObject iisObject)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			if (iisObject == null)
			{
				throw new ArgumentNullException("iisObject");
			}

			StringBuilder	strValue = new StringBuilder();
			bool			isPhp	 = false;
            bool            isIsapi  = false;
            Version         phpVersion = null;

            try
			{
				int propCount = iisObject.GetPropertyValueCollectionCount(m_scriptMaps);
				for (int i = 0; i < propCount; i++)
				{
                    string propValue = (string)iisObject.GetPropertyValue(m_scriptMaps, i);
                    // Each entry is a comma-separated string, and trimming dots drops the leading
                    // one. For example, ".php,C:\php\php-cgi.exe" gives ext "php" and path
                    // "C:\php\php-cgi.exe", and "php|" is added to the Value text.
                    string[] breakStr = propValue.Trim( new Char[] { '.' } ).Split( new Char[] { ',' });
					
					string ext = breakStr[0].ToLower();
					strValue.Append(breakStr[0]);
                    
                    if (ext=="php" && breakStr.Length>1)
                    {
                        isPhp = true;

                        string phpPath = breakStr[1].Trim(new Char[] { '"', ' '});
                        try
                        {
                            // A path not ending in ".exe" (case-insensitive) counts as ISAPI, so
                            // the example above gives false. With several PHP entries, the last
                            // one sets both flags.
                            isIsapi = !string.Equals(Path.GetExtension(phpPath), ".exe", StringComparison.OrdinalIgnoreCase);
                       
                            phpVersion = PHPHelper.GetPHPVersion(phpPath);
                        }
                        catch (Exception exp)
                        {
                            // If the version cannot be read, the PhpVersion attribute is left out
                            // but PhpISAPI is still written.
                            Logger.Logger.IgnoreError(exp);

                            phpVersion = null;
                        }
                    }

					strValue.Append('|');
				}
			}
			catch(Exception exc)
			{
                Logger.Logger.IgnoreError(exc);
                return;
			}

			writer.WriteStartElement(m_appExtensions);
			writer.WriteAttributeString(m_valueAttr, strValue.ToString());

			if (isPhp)
			{
				writer.WriteAttributeString(m_phpISAPIAttr, isIsapi.ToString().ToLower());
                if (phpVersion != null)
                {
                    // ToString(1) keeps only the major number, so version 5.2.17 is written as
                    // "5".
                    writer.WriteAttributeString(m_phpVersionAttr, phpVersion.ToString(1).ToLower());
                }
            }

			writer.WriteEndElement();
		}
	}
}
