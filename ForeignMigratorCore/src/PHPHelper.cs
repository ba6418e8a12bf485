/*
 * Works out the PHP version behind a .dll or .exe path. A DLL is read from its file version
 * resource, falling back to two known file names. An executable is run with -v and its output
 * parsed. Bad arguments throw, but once the path passes those checks, every failure is logged and
 * returned as null, and so is any other extension.
 */
namespace ForeignMigratorCore
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using ForeignMigratorCore.Logger;

    public class PHPHelper
    {
        public static Version GetPHPVersion(string extensionPath)
        {
            if (null == extensionPath)
                throw new ArgumentNullException("extensionPath");
            if (String.Empty == extensionPath)
                throw new ArgumentException("extensionPath");

            // Null, empty and missing paths throw before the try block, so callers see them as
            // exceptions rather than a null version.
            if (!FileUtils.IsFileExists(extensionPath))
                throw new FileNotFoundException(extensionPath);
            Version ver = null;
            try
            {
                // The extension is lower-cased, so '.DLL' and '.dll' take the same branch.
                switch (Path.GetExtension(extensionPath).ToLower())
                {
                    case ".dll":
                        ver = getPHPVersionFromDLL(extensionPath);
                        break;
                    case ".exe":
                        ver = getPHPVersionFromExe(extensionPath);
                        break;
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
                return null;
            }

            return ver;
        }

        private static Version getPHPVersionFromDLL(string phpDllPath)
        {
            if (null == phpDllPath || String.Empty == phpDllPath ||
                !FileUtils.IsFileExists(phpDllPath))
                return null;

            FileVersionInfo fvInfo = FileVersionInfo.GetVersionInfo(phpDllPath);
            if (fvInfo.ProductVersion == null || fvInfo.ProductVersion == null)
            {
                // Without a product version the file name decides; the switch is case-sensitive,
                // so only the exact lower-case names match.
                return getPHPVersionFromDLLName(Path.GetFileName(phpDllPath));
            }

            try
            {
                // Version accepts only two to four numeric components, so other product version
                // text throws and falls back to the file name.
                return new Version(fvInfo.ProductVersion);
            }
            catch (Exception ex)
            {
                ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
                return getPHPVersionFromDLLName(Path.GetFileName(phpDllPath));
            }
        }

        private static Version getPHPVersionFromDLLName(string phpDLLFilename)
        {
            switch (phpDLLFilename)
            {
                case "php4isapi.dll":
                    return new Version(4,0);
                case "php5isapi.dll":
                    return new Version(5,0);
                default:
                    return null;
            }
        }

        private static Version getPHPVersionFromExe(string phpExePath)
        {
            if (null == phpExePath || String.Empty == phpExePath
                || !FileUtils.IsFileExists(phpExePath))
                return null;

            int exitCode;
            string stdOut, stdErr;
            // The output is parsed whatever the exit code is; a launch failure leaves stdOut null,
            // which gives null here.
            ProcessHelper.SyncExecuteSlientCommand(phpExePath, "-v", out exitCode, 
                out stdOut, out stdErr);
            if (null == stdOut || String.Empty == stdOut)
                return null;

            return getPhpVersionFromPhpExeResult(stdOut);
        }

        private static Version getPhpVersionFromPhpExeResult(string phpResult)
        {
            // Example: output starting 'PHP 5.2.6 (cli)' captures '5.2.6' and yields Version
            // 5.2.6. The number must be followed directly by a space, so text such as '5.2.6-dev'
            // leaves no capture and gives null.
            Match match = Regex.Match(phpResult, @"PHP (?<PHP>[\d\.]+) .*");
            Group gr = match.Groups["PHP"];
            if (null == gr || 0 == gr.Captures.Count)
                return null;

            Capture gc = gr.Captures[0];
            try
            {
                return new Version(gc.Value);
            }
            catch (Exception ex)
            {
                ForeignMigratorCore.Logger.Logger.IgnoreError(ex);
                return null;
            }
        }
    }
}
