using System;
using System.Diagnostics;
using System.IO;
using Xunit;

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
			File.ReadAllText(Path.Combine(Root, "migrmng", "src", "migrmng", "App.cs")), "\"(--beforerestoreto[a-z]+)\"").Groups[1].Value;

		public static int Run(out string output, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Pmm, "migrmng.exe") + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "out", "registry");
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Exec(info, out output);
		}

		/// <summary>
		/// Runs migrmng on the given dump directory, checks its exit code and returns its output.
		/// </summary>
		public static string RunIn(string dumpDirectory, int expected, params string[] args)
		{
			string output;
			string[] all = new string[args.Length + 1];
			args.CopyTo(all, 0);
			all[args.Length] = "--dump-directory=" + dumpDirectory;
			int code = Run(out output, all);
			Assert.True(code == expected, string.Join(" ", args) + " gave " + code + ": " + output);
			return output;
		}

		/// <summary>
		/// Runs a program and returns its exit code; output holds what it wrote to stdout, then stderr.
		/// </summary>
		public static int Exec(string program, string arguments, out string output)
		{
			return Exec(new ProcessStartInfo(program, arguments), out output);
		}

		private static int Exec(ProcessStartInfo info, out string output)
		{
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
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
		/// Runs SQL on the panel database of the stand-in; rows come back tab-separated.
		/// </summary>
		public static string PanelSql(string statements)
		{
			ProcessStartInfo info = new ProcessStartInfo("mysql", "-h127.0.0.1 -uadmin -ppsaadmin -N -B psa -e \"" + statements + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(error.Result);
				return output;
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
