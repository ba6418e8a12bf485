// Stand-in for the target panel's psacommon library: ExecUtils, which runs the panel's
// command-line utilities (admin/bin) as the restore code calls them.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace psacommon
{
	public class ExecUtils
	{
		public class ExecResult
		{
			public int ExitCode;
			public string OutputString;
		}

		private ExecUtils()
		{
		}

		/// <summary>
		/// Quotes an argument that holds blanks or quotes, so it reaches the utility as one
		/// argument.
		/// </summary>
		public static string escapeCmdArgument(string argument)
		{
			if (argument == null)
				argument = string.Empty;
			if (argument != string.Empty && argument.IndexOfAny(new char[] { ' ', '\t', '"', '\'' }) < 0)
				return argument;
			return "\"" + argument.Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// Runs utility util of directory binDir with args, stdin as its input and env added to
		/// its environment; with wait, waits for it and returns its exit code and output.
		/// </summary>
		public static ExecResult execExtUtil(string util, string args, string stdin, Hashtable env, bool wait, string binDir)
		{
			ProcessStartInfo info = new ProcessStartInfo(findUtil(util, binDir), args == null ? string.Empty : args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = wait;
			info.RedirectStandardError = wait;
			info.RedirectStandardInput = stdin != null;
			info.CreateNoWindow = true;
			if (binDir != null)
				info.WorkingDirectory = binDir;
			if (env != null)
			{
				foreach (DictionaryEntry entry in env)
					info.EnvironmentVariables[(string)entry.Key] = (string)entry.Value;
			}

			ExecResult result = new ExecResult();
			using (Process process = Process.Start(info))
			{
				if (stdin != null)
				{
					process.StandardInput.Write(stdin);
					process.StandardInput.Close();
				}
				if (!wait)
					return result;

				StringBuilder error = new StringBuilder();
				process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) { if (e.Data != null) error.AppendLine(e.Data); };
				process.BeginErrorReadLine();
				result.OutputString = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				result.OutputString += error.ToString();
				result.ExitCode = process.ExitCode;
			}
			return result;
		}

		/// <summary>
		/// The utility file in binDir, named with or without ".exe" as it exists there.
		/// </summary>
		private static string findUtil(string util, string binDir)
		{
			if (binDir == null)
				return util;
			string path = Path.Combine(binDir, util);
			if (!File.Exists(path))
			{
				string other = util.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? util.Substring(0, util.Length - 4) : util + ".exe";
				if (File.Exists(Path.Combine(binDir, other)))
					path = Path.Combine(binDir, other);
			}
			return path;
		}
	}
}
