using System;
using System.Collections;
using System.Configuration;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using ForeignMigratorCore;
using CrossSysAgentSup;

namespace WinAgent
{
	/// <summary>
	/// The agent service of a source host: registers the remoting channel from the appSettings
	/// (ChannelType, Host, Port) and publishes the scout, LocalAgentImpl, at ObjectUri, where
	/// WindowsScoutProxy finds it. Runs until it is stopped.
	/// </summary>
	public class App
	{
		public static void Main(string[] args)
		{
			CmdArgsParser parser = new CmdArgsParser(args);
			string host = parser.Contains("--host") ? parser["--host"] : ConfigurationSettings.AppSettings["Host"];
			string port = parser.Contains("--port") ? parser["--port"] : ConfigurationSettings.AppSettings["Port"];
			string objectUri = ConfigurationSettings.AppSettings["ObjectUri"];
			string channelType = ConfigurationSettings.AppSettings["ChannelType"];
			// LocalAgentImpl reads the dump folder from its domain's data, as in the local agent domain.
			AppDomain.CurrentDomain.SetData("DumpDirectory", ConfigurationSettings.AppSettings["DumpDirectory"]);

			IDictionary properties = new Hashtable();
			properties["port"] = int.Parse(port);
			if (host != null && host != string.Empty)
			{
				properties["bindTo"] = host;
				properties["machineName"] = host;
			}
			// Session keys, parameters and dump descriptions come serialized from the manager.
			BinaryServerFormatterSinkProvider serverSinks = new BinaryServerFormatterSinkProvider();
			serverSinks.TypeFilterLevel = TypeFilterLevel.Full;
			IChannel channel;
			if (channelType == "tcp")
				channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverSinks);
			else
				channel = new HttpChannel(properties, new BinaryClientFormatterSinkProvider(), serverSinks);
			ChannelServices.RegisterChannel(channel);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(LocalAgentImpl), objectUri, WellKnownObjectMode.Singleton);

			Console.WriteLine("WinAgent listens at {0}://{1}:{2}/{3}", channelType, host, port, objectUri);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
