/*
 * Runs an executable without a shell or window, captures its standard output and error, and
 * reports its exit code through out parameters. Any failure after the argument check is logged and
 * reported as exit code -1 with both outputs null.
 */
using System;
using System.Diagnostics;
using ForeignMigratorCore.Logger;

namespace ForeignMigratorCore
{
    public class ProcessHelper
    {
        public static void SyncExecuteSlientCommand(string fileName, string args,
            out int exitCode, out string stdOut, out string stdErr)
        {
            // A null or empty file name throws before the try block, so it is not turned into the
            // -1 result.
            if (null == fileName || String.Empty == fileName)
                throw new ArgumentException("fileName");

            try
            {
                Process p = prepareProcess(fileName, args, true, true);
                p.Start();
                // Reads both redirected streams concurrently before waiting for exit, so output
                // large enough to fill a pipe buffer is drained while the process runs.
                var errTask = p.StandardError.ReadToEndAsync();
                stdOut = p.StandardOutput.ReadToEnd();
                stdErr = errTask.Result;
                p.WaitForExit();
                exitCode = p.ExitCode;
            }
            catch (Exception exc)
            {
                ForeignMigratorCore.Logger.Logger.IgnoreError(exc);
                exitCode = -1;
                stdErr = null;
                stdOut = null;
            }
        }

        private static Process prepareProcess(string fileName, string args, bool bRedirectstdout,
              bool bRedirectstderr)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = fileName;
            startInfo.Arguments = args;
            // Redirecting the standard streams requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = bRedirectstdout;
            startInfo.RedirectStandardError = bRedirectstderr;
            startInfo.CreateNoWindow = true;

            Process p = new Process();
            p.StartInfo = startInfo;

            return p;
        }
    }
}
