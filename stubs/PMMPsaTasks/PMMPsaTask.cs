// Stand-in for the target panel's PMMPsaTasks library: PMMPsaTask.RunAsAdmin hands a program to
// the panel's task runner, which runs it as the panel's administrator and gives back its output
// and exit code. The stand-in runs it itself, with the caller's rights (a .exe under Mono through
// mono), in the given folder when that exists, and notes each task in
// <PRODUCT_ROOT_D>/admin/logs/tasks.log as the panel's task log would.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace PMMPsaTasks
{
	public class PMMPsaTaskResult
	{
		public string Output;
		public uint ResultCode;
	}

	public class PMMPsaTask
	{
		public static PMMPsaTaskResult RunAsAdmin(string application, string parameters, string userDir)
		{
			ProcessStartInfo info = new ProcessStartInfo(application, parameters);
			if (Type.GetType("Mono.Runtime") != null && application.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
			{
				info = new ProcessStartInfo("mono", "\"" + application + "\" " + parameters);
			}
			if (userDir != null && Directory.Exists(userDir))
				info.WorkingDirectory = userDir;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;

			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZALNOTOR\PSA Config\Config"))
			{
				File.AppendAllText(Path.Combine(Path.Combine(Path.Combine((string)key.GetValue("PRODUCT_ROOT_D"), "admin"), "logs"), "tasks.log"), application + " " + parameters + Environment.NewLine);
			}

			PMMPsaTaskResult result = new PMMPsaTaskResult();
			using (Process process = Process.Start(info))
			{
				System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
				result.Output = process.StandardOutput.ReadToEnd() + error.Result;
				process.WaitForExit();
				result.ResultCode = (uint)process.ExitCode;
			}
			return result;
		}
	}
}
