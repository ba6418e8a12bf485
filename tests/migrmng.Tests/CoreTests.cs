using System;
using System.IO;
using System.Reflection;
using ForeignMigratorCore;
using Xunit;
using CoreLogger = ForeignMigratorCore.Logger.Logger;

namespace migrmng.Tests
{
	public class CoreTests
	{
		[Fact]
		public void RegisteredErrorsReachTheErrorHandler()
		{
			Exception seen = null;
			// The handler records the error it is given; the test then checks that it is the very
			// object registered.
			ForeignMigratorCore.Logger.ErrorEventHandler handler = (sender, args) => { seen = args.Error; args.Canceled = true; };
			CoreLogger.OnError += handler;
			try
			{
				Exception error = new InvalidOperationException("x");
				CoreLogger.RegisterError(error);
				CoreLogger.ProcessRegisteredErrors();
				Assert.Same(error, seen);
			}
			finally
			{
				// The logger is static, so the registered errors and the handler are removed even
				// when the assert fails, and do not reach other tests.
				CoreLogger.ResetRegistredErrors();
				CoreLogger.OnError -= handler;
			}
		}

		[Fact]
		public void ExtractAddressDropsOnlyThePort()
		{
			Assert.Equal("db.host", DatabaseMigratorParameters.ExtractAddress("db.host:3306"));
			Assert.Equal("3306", DatabaseMigratorParameters.ExtractPort("db.host:3306"));
			// An address without a port comes back unchanged.
			Assert.Equal("db.host", DatabaseMigratorParameters.ExtractAddress("db.host"));
		}

		[Fact]
		public void ResolverDoesNotHandOutAnAssemblyWhoseNameIsOnlyAPrefix()
		{
			AssemblyLoader.LoadAssembly(typeof(AssemblyLoader).Assembly.Location);
			// The resolver is private and static, so it is reached by reflection; its sender
			// argument is passed as null.
			MethodInfo resolver = typeof(AssemblyLoader).GetMethod("AssemblyResolver", BindingFlags.NonPublic | BindingFlags.Static);
			// "ForeignMigratorCore76" begins with the loaded assembly's name but is another
			// assembly, so it must give null. The same name under another version still resolves
			// to the loaded one.
			object other = resolver.Invoke(null, new object[] { null, new ResolveEventArgs("ForeignMigratorCore76, Version=1.0.0.0") });
			Assert.Null(other);
			object same = resolver.Invoke(null, new object[] { null, new ResolveEventArgs("ForeignMigratorCore, Version=0.0.0.0") });
			Assert.Same(typeof(AssemblyLoader).Assembly, same);
		}
	}

	public class FileUtilsTests
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own dump directory.
		/// </summary>
		private readonly string m_dir = Migrmng.NewDumpDirectory();

		[Fact]
		public void ReletivePathClimbsOutOfTheBase()
		{
			string root = Path.Combine(m_dir, "a");
			Assert.Equal(Path.Combine("b", "c"), FileUtils.ReletivePath(root, Path.Combine(root, "b", "c")));
			// A target outside the base climbs out with "..".
			Assert.Equal(Path.Combine("..", "x"), FileUtils.ReletivePath(root, Path.Combine(m_dir, "x")));
			// The base itself, even with a trailing separator, gives ".".
			Assert.Equal(".", FileUtils.ReletivePath(root, root + Path.DirectorySeparatorChar));
		}

		[Fact]
		public void CreateDirectoryCleansOnlyWhenAsked()
		{
			string dir = Path.Combine(m_dir, "d");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "f"), "x");
			// Without the flag, an existing directory keeps its files; with true, it is emptied.
			FileUtils.CreateDirectory(dir);
			Assert.True(File.Exists(Path.Combine(dir, "f")));
			FileUtils.CreateDirectory(dir, true);
			Assert.Empty(Directory.GetFileSystemEntries(dir));
		}

		[Fact]
		public void MoveDirectoryMergesIntoAnExistingOne()
		{
			string src = Path.Combine(m_dir, "src"), dst = Path.Combine(m_dir, "dst");
			Directory.CreateDirectory(Path.Combine(src, "sub"));
			Directory.CreateDirectory(dst);
			File.WriteAllText(Path.Combine(src, "sub", "new"), "new");
			File.WriteAllText(Path.Combine(src, "same"), "src");
			File.WriteAllText(Path.Combine(dst, "same"), "dst");
			// The merge keeps a file already in the destination ("same" stays "dst"), adds the
			// rest and removes the source.
			FileUtils.MoveDirectory(src, dst, false);
			Assert.False(Directory.Exists(src));
			Assert.Equal("new", File.ReadAllText(Path.Combine(dst, "sub", "new")));
			Assert.Equal("dst", File.ReadAllText(Path.Combine(dst, "same")));
		}

		[Fact]
		public void SymbolicLinksAreReparseDirsAndRemovedAsLinks()
		{
			string target = Path.Combine(m_dir, "target"), link = Path.Combine(m_dir, "link");
			Directory.CreateDirectory(target);
			File.WriteAllText(Path.Combine(target, "kept"), "x");
			string output;
			// The link is made with the system's ln, so this test needs a system that has it.
			Migrmng.Exec("ln", "-s \"" + target + "\" \"" + link + "\"", out output);
			Assert.True(FileUtils.IsReparseDir(link));
			Assert.False(FileUtils.IsReparseDir(target));
			Assert.Equal(target, FileUtils.GetReparseDirTarget(link));
			// Removing the link, even recursively, must leave the target and its files in place.
			FileUtils.RemoveDirectory(link, true);
			Assert.False(Directory.Exists(link));
			Assert.True(File.Exists(Path.Combine(target, "kept")));
		}
	}
}
