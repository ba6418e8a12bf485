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
			// With no arguments the usage is the same as for --help, and both exit with 0.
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
		public void GetConfigsListsTheSavedConfigurations()
		{
			string dump = Migrmng.NewDumpDirectory();
			// A fresh dump directory has no configurations and gives an empty list element.
			Assert.Equal("<?xml version=\"1.0\"?><configslist />", Migrmng.RunIn(dump, 0, "--get-configs"));
			Migrmng.RunIn(dump, 0, "--deploy-scout", "--system-type=inplace");
			// --dump-name saves a second configuration next to Main, the one used when no name is
			// given.
			Migrmng.RunIn(dump, 0, "--deploy-scout", "--system-type=inplace", "--dump-name=second");
			string both = Migrmng.RunIn(dump, 0, "--get-configs");
			Assert.Contains("<config><name>Main</name></config>", both);
			Assert.Contains("<config><name>second</name></config>", both);
			// --clear-files with a dump name removes only that configuration.
			Migrmng.RunIn(dump, 0, "--remove-scout", "--clear-files", "--dump-name=second");
			Assert.Equal("<?xml version=\"1.0\"?><configslist><config><name>Main</name></config></configslist>", Migrmng.RunIn(dump, 0, "--get-configs"));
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
			// A relative path exits with 255.
			Assert.Equal(255, Migrmng.Run(out output, "--get-platforms", "--dump-directory=relative/dir"));
			Assert.Contains("must be an absolute path", output);
		}
	}
}
