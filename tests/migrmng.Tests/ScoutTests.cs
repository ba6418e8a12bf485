using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The scout routes of --deploy-scout / --get-host-info / --remove-scout: the local agent domain,
	/// a remote agent service over .NET remoting (WinAgent on 127.0.0.2, loopback but not this
	/// machine's own address) and a Unix host over SSH (the sshd of stubs/scout/setup.part).
	/// </summary>
	public class ScoutTests
	{
		private const string UnixLogin = "--login=migrscout";
		private const string UnixPassword = "--password=migrscout-pw";

		private static string run(int expected, string dumpDirectory, params string[] args)
		{
			return Migrmng.RunIn(dumpDirectory, expected, args);
		}

		private static string deployAskRemove(params string[] deployArgs)
		{
			string dir = Migrmng.NewDumpDirectory();
			// Prepends --deploy-scout to the given options.
			string[] args = new string[deployArgs.Length + 1];
			args[0] = "--deploy-scout";
			deployArgs.CopyTo(args, 1);
			run(0, dir, args);
			string hostInfo = run(0, dir, "--get-host-info");
			Assert.Contains("<scout-result><os-detection os=", hostInfo);
			run(0, dir, "--remove-scout");
			return hostInfo;
		}

		[Fact]
		public void LocalScoutInPlaceAndOnThisHost()
		{
			deployAskRemove("--system-type=inplace");
			deployAskRemove("--host=127.0.0.1", "--login=admin", "--password=any");
		}

		[Fact]
		public void RemoteScoutOverRemotingKeepsOneSession()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Migrmng.Pmm, "WinAgent.exe") + "\" --host=127.0.0.2");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			// The agent reads the same registry as the manager; MONO_IOMAP=all makes Mono ignore
			// case and separator differences in Windows paths.
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Migrmng.Root, "out", "registry");
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process agent = Process.Start(info))
			{
				try
				{
					// Waiting for the listening line keeps the first deploy from racing the
					// agent's start.
					Assert.StartsWith("WinAgent listens at", agent.StandardOutput.ReadLine());
					string first = Migrmng.NewDumpDirectory();
					string second = Migrmng.NewDumpDirectory();
					run(0, first, "--deploy-scout", "--host=127.0.0.2", "--login=admin", "--password=any", "--dontuse-wnet");
					// The agent serves one session at a time: another manager is refused until removal.
					Assert.Contains("already used by another migration session", run(255, second, "--deploy-scout", "--host=127.0.0.2", "--login=admin", "--password=any", "--dontuse-wnet"));
					Assert.Contains("<scout-result><os-detection os=", run(0, first, "--get-host-info"));
					run(0, first, "--remove-scout");
					// After removal, the second manager's session is accepted.
					run(0, second, "--deploy-scout", "--host=127.0.0.2", "--login=admin", "--password=any", "--dontuse-wnet");
				}
				finally
				{
					// WaitForExit after Kill makes sure the agent is gone before the next test.
					agent.Kill();
					agent.WaitForExit();
				}
			}
		}

		[Fact]
		public void UnixScoutOverSsh()
		{
			// scout.pl reports the host's uname.
			Assert.Contains("os=\"Linux ", deployAskRemove("--system-type=unix", "--host=127.0.0.1", UnixLogin, UnixPassword));
		}

		[Fact]
		public void WrongPasswordOrNoAgentIsRefused()
		{
			string dir = Migrmng.NewDumpDirectory();
			Assert.Contains("Unable to connect to the remote server '127.0.0.1'", run(255, dir, "--deploy-scout", "--system-type=unix", "--host=127.0.0.1", UnixLogin, "--password=wrong"));
			Assert.Contains("Unable to connect to the remote server '127.0.0.2'", run(255, dir, "--deploy-scout", "--host=127.0.0.2", "--login=admin", "--password=any", "--dontuse-wnet"));
		}
	}
}
