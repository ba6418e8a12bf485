/*
 * Runs panel reconfiguration utilities for a list of domains through a CommonEnv built for
 * in-place or ordinary migration. websrvmng and mchk receive all domains at once through a
 * temporary file. ftpmng and dnsmng are started once per domain. Errors are registered with Logger
 * and passed to Msc.HandleException. dnsmng also ignores a failure for one domain and goes on with
 * the next.
 */
using System;
using System.Collections;
using System.IO;
using ForeignMigratorCore.Logger;
using psabackup;
using psacommon;

namespace Restore76Exp
{
	/// <summary>
	/// A class intended for execution of some Zalnotor utilities:
	/// websrvmng, ftpmng, dnsmng, mchk.
	///</summary>
	public class ZalnotorUtilsExecutor : RestoreCommon.IZalnotorUtilsExecutor
	{
		protected CommonEnv m_env;

		public ZalnotorUtilsExecutor(bool forInplace)
		{
			m_env = new InplaceMigrationEnv(forInplace);
		}

		#region IZalnotorUtilsExecutor Members

		public virtual void ExecWebSrvMng(IList domainNames)
		{
			try
			{
				ForeignMigratorCore.FileLog.AddLog("websrvmng is executed");
				// Example: ["a.com", "b.com"] is written as the single line "a.com;b.com", and
				// only the file's path goes on the command line.
				string domainListFile = writeStringsIntoTempFile(domainNames, ";");
				m_env.execUtil("websrvmng", "--reconfigure-vhosts " + ExecUtils.escapeCmdArgument("--vhost-names=" + domainListFile) + " --via-file");
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				ForeignMigratorCore.Msc.HandleException(e, false, true);
			}
		}

		public virtual void ExecFtpMng(IList domainNames)
		{
			try
			{
				ForeignMigratorCore.FileLog.AddLog("ftpmng is executed");
				// An exception for one domain ends the loop, so later domains get no ftpmng run.
				foreach (string domainName in domainNames)
					m_env.execUtil("ftpmng", "--reconfigure-vhost " + ExecUtils.escapeCmdArgument("--vhost-name=" + domainName));
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				ForeignMigratorCore.Msc.HandleException(e, false, true);
			}
		}

		public virtual void ExecDnsMng(IList domainNames)
		{
			try
			{
				ForeignMigratorCore.FileLog.AddLog("dnsmng is executed");
				foreach (string domainName in domainNames)
				{
					try
					{
						m_env.execUtil("dnsmng", "UPDATE " + ExecUtils.escapeCmdArgument(domainName));
					}
					catch (Exception e)
					{
						Logger.RegisterError(e);
						Logger.IgnoreError(e);
					}
				}
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				ForeignMigratorCore.Msc.HandleException(e, false, true);
			}
		}

		/// <summary>
		/// This implementation runs nothing.
		/// </summary>
		public virtual void ExecCFMng(IList domainIDs)
		{
		}

		public virtual void ExecMchk(IList domainNames)
		{
			try
			{
				ForeignMigratorCore.FileLog.AddLog("mchk is executed");
				string domainListFile = writeStringsIntoTempFile(domainNames, ";");
				m_env.execUtil("mchk", "--domains " + ExecUtils.escapeCmdArgument("--domain-names=" + domainListFile) + " --via-file");
			}
			catch (Exception e)
			{
				Logger.RegisterError(e);
				ForeignMigratorCore.Msc.HandleException(e, false, true);
			}
		}

		#endregion

		protected string writeStringsIntoTempFile(IList domainsList, string separator)
		{
			if (domainsList == null)
				throw new ArgumentNullException("domainsList");
			// Every element must be a string. Any other element makes ToArray throw
			// InvalidCastException.
			string[] domainNamesArray = (string[])(new ArrayList(domainsList)).ToArray(typeof(string));
			// GetTempFileName creates an empty file with a unique name. The StreamWriter then
			// overwrites that file and it is returned to the caller.
			string tempFileName = Path.GetTempFileName();
			using (StreamWriter sw = new StreamWriter(tempFileName))
				sw.WriteLine(String.Join(separator, domainNamesArray));
			return tempFileName;
		}
	}
}
