using System.IO;
using Xunit;

namespace migrmng.Tests
{
	public class StartTests
	{
		[Fact]
		public void HelpAndNoArgumentsPrintUsage()
		{
			string output;
			Assert.Equal(0, Migrmng.Run(out output, "--help"));
			Assert.Contains("--deploy-scout", output);
			string bare;
			Assert.Equal(0, Migrmng.Run(out bare));
			Assert.Equal(output, bare);
		}

		[Fact]
		public void GetPlatformsPrintsTheListAndLogs()
		{
			string output;
			Assert.Equal(0, Migrmng.Run(out output, "--get-platforms", "--dump-directory=" + Migrmng.NewDumpDirectory()));
			Assert.Contains("<platformslist", output);
			Assert.True(File.Exists(Path.Combine(Migrmng.Pmm, "logs", "Migration.log")));
		}

		[Fact]
		public void GetConfigsReturns()
		{
			string output;
			Assert.Equal(0, Migrmng.Run(out output, "--get-configs", "--dump-directory=" + Migrmng.NewDumpDirectory()));
		}

		[Fact]
		public void UnknownCommandGivesTheLocalizedError()
		{
			string output;
			Assert.Equal(255, Migrmng.Run(out output, "--no-such-command"));
			Assert.Contains("An unknown error occurred", output);
		}

		[Fact]
		public void RelativeDumpDirectoryIsRefused()
		{
			string output;
			Assert.Equal(255, Migrmng.Run(out output, "--get-platforms", "--dump-directory=relative/dir"));
			Assert.Contains("must be an absolute path", output);
		}
	}
}
