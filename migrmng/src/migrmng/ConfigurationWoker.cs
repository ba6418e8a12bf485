/*
 * Builds the remoting endpoint URI from the application's configuration settings for port, path
 * and scheme. If any step throws, it checks whether the configuration file exists, passes the
 * exception and that flag to Msc.HandleException, and returns null.
 */
namespace migrmng{using ForeignMigratorCore;using System;using System.Configuration;using System.IO;internal class ConfigurationWoker{private const string
m_portSettingName="Port";private const string m_objectUriSettingName="ObjectUri";private const string
m_channelTypeSettingName="ChannelType";private const string m_hostSettingName="Host";public static Uri GetURI(){UriBuilder uriBuilder;
// ushort.Parse throws when the Port setting is missing or outside 0–65535 (for example "70000"),
// which sends control to the catch block.
bool configFileExists;try{uriBuilder=new UriBuilder();uriBuilder.Port=ushort.Parse(ConfigurationSettings.AppSettings[
m_portSettingName]);uriBuilder.Path=ConfigurationSettings.AppSettings[m_objectUriSettingName];
// Host is never set, so the URI keeps UriBuilder's default host.
uriBuilder.Scheme=ConfigurationSettings.AppSettings[m_channelTypeSettingName];return 
uriBuilder.Uri;}catch(Exception ex){configFileExists=File.Exists(AppDomain.CurrentDomain.SetupInformation.
ConfigurationFile);Msc.HandleException(ex,true,configFileExists);return null;}}}}
