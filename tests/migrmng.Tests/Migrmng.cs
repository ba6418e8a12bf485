using System;
using System.Diagnostics;
using System.IO;

namespace migrmng.Tests
{
	/// <summary>
	/// Runs the built program as a user does: mono out/PMM/migrmng.exe with the stand-in registry.
	/// </summary>
	public static class Migrmng
	{
		public static readonly string Root = findRoot();
		public static readonly string Pmm = Path.Combine(Root, "out", "PMM");

		/// <summary>
		/// The in-place before-restore command, as App.Main names it.
		/// </summary>
		public static readonly string BeforeRestoreCommand = System.Text.RegularExpressions.Regex.Match(
			File.ReadAllText(Path.Combine(Root, "031_migrmng", "src", "migrmng", "App.cs")), "\"(--beforerestoreto[a-z]+)\"").Groups[1].Value;

		public static int Run(out string output, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Pmm, "migrmng.exe") + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "out", "registry");
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(info))
			{
				System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				output += error.Result;
				return process.ExitCode;
			}
		}

		/// <summary>
		/// A fresh absolute dump directory for one test.
		/// </summary>
		public static string NewDumpDirectory()
		{
			string dir = Path.Combine(Path.GetTempPath(), "migrmng-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		private static string findRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "migrmng.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}
	}
}
