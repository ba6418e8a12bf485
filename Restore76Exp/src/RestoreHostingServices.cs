/*
 * Unpacks each domain's hosting archive from the backup directory into the panel's virtual-host
 * directory, then moves web-user folders to their renamed names. Do scans the backup directory for
 * ".tgz" files and passes each to RestoreHosting. RestoreHosting extracts an archive into a folder
 * named after the archive. For every web user in the rename map, renameWebUserDirectories copies
 * the user's folder under the new name and deletes the old one.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using ForeignMigratorCore;
using Logger = ForeignMigratorCore.Logger;

namespace Restore76Exp
{
	public class RestoreHostingServices
	{
		string m_backupDirectory;
		/// <summary>
		/// Read once at construction from the panel instance. Every archive is extracted below this
		/// directory.
		/// </summary>
		private readonly string m_vhostDir;

		public RestoreHostingServices(string backupDirectory)
		{
			m_backupDirectory = backupDirectory;
			m_vhostDir = MigratorZalnotorDataManager.GetZalnotorObjectFactory().GetPsaInstance().PsaVHostDirectory;
		}

		public void Do(bool overwrite, StringDictionary renamedWebUsers)
		{
			try
			{
				string[] files = Directory.GetFiles(m_backupDirectory);
				foreach (string archiveFileName in files)
				{
					// The comparison is exact and case-sensitive, so an archive ending in ".TGZ"
					// is skipped.
					if (Path.GetExtension(archiveFileName) == ".tgz")
					{
						RestoreHosting(archiveFileName, overwrite, renamedWebUsers);
					}
				}
			}
			catch (Exception e)
			{
				// RestoreHosting catches its own failures, so this handler sees errors from
				// listing the backup directory.
				Msc.HandleException(e, true, true);
			}
		}

		public void RestoreHosting(string archiveFileName, bool overwrite,
								   StringDictionary renamedWebUsers)
		{
			string hostingDirectoryName = null;
			try
			{
				if (!File.Exists(archiveFileName))
				{
					FileLog.AddFormattedEntry("Warning. RestoreHosting: archive {0} not found", archiveFileName);
					return;
				}

				TgzArchive tgzArchive = new TgzArchive();
				// Example: "example.com.tgz" gives domain "example.com" and extracts into "<vhost
				// dir>/example.com".
				string domainName = Path.GetFileNameWithoutExtension(archiveFileName);
				hostingDirectoryName = Path.Combine(m_vhostDir, domainName);

				tgzArchive.ExtractTgzArchiveContents(archiveFileName, hostingDirectoryName);

				// A null rename map throws here. The throw is caught below and reported as a
				// failed migration of this hosting directory.
				renameWebUserDirectories(hostingDirectoryName, renamedWebUsers);

				FileLog.AddFormattedEntry("Hosting directory {0} was migrated", hostingDirectoryName);
			}
			catch (Exception e)
			{
				if (hostingDirectoryName != null)
					FileLog.AddFormattedEntry("Migration of the Hosting directory {0} failed", hostingDirectoryName);
				Logger.Logger.RegisterError(e);
				Msc.HandleException(e, false, true);
			}
		}

		// All the destination web_users subdirectories are replaced with existing until they are without
		// any mapping information.
		private void renameWebUserDirectories(string destDir,
			StringDictionary renamedWebUsers)
		{
			if (destDir == null)
				throw new ArgumentNullException("destDir");

			if (renamedWebUsers == null)
				throw new ArgumentNullException("renamedWebUsers");

			destDir = Path.Combine(destDir, "web_users");
			// A site without web users has no such folder: nothing to rename.
			if (!Directory.Exists(destDir))
				return;
			DirectoryInfo archiveDir = new DirectoryInfo(destDir);
			DirectoryInfo[] srcDirInfo = archiveDir.GetDirectories();
			for (int i = 0; i < srcDirInfo.Length; ++i)
			{
				// StringDictionary keys are case-insensitive. Folders whose names are not keys are
				// left in place.
				if (renamedWebUsers.ContainsKey(srcDirInfo[i].Name))
				{
					Logger.Logger.Debug("renameWebUserDirectories", srcDirInfo[i].FullName + " --> " + Path.Combine(destDir, renamedWebUsers[srcDirInfo[i].Name]));
					moveContent
						(
						srcDirInfo[i].FullName,
						Path.Combine(destDir, renamedWebUsers[srcDirInfo[i].Name])
						);
					// The old folder is deleted recursively only after its whole content has been
					// copied without error.
					srcDirInfo[i].Delete(true);
				}
			}
		}

		/// <summary>
		/// Copies recursively without deleting. File.Copy here does not overwrite, so a file
		/// already at the destination throws. That exception propagates and the source folder is
		/// then not deleted.
		/// </summary>
		private void moveContent(string srcDir, string dstDir)
		{
			Logger.Logger.Debug("moveContent", srcDir + " --> " + dstDir);
			if (srcDir == null)
				throw new ArgumentNullException("srcDir");

			if (dstDir == null)
				throw new ArgumentNullException("dstDir");

			if (!Directory.Exists(srcDir))
				throw new ArgumentException("srcDir");

			if (!Directory.Exists(dstDir))
				Directory.CreateDirectory(dstDir);

			string[] files = Directory.GetFiles(srcDir);

			foreach (string file in files)
			{
				string outputPath = Path.Combine(dstDir, Path.GetFileName(file));
				File.Copy(file, outputPath);
			}

			DirectoryInfo diSrc = new DirectoryInfo(srcDir);

			DirectoryInfo[] dirs = diSrc.GetDirectories();

			foreach (DirectoryInfo dir in dirs)
			{
				moveContent(dir.FullName, Path.Combine(dstDir, dir.Name));
			}
		}
	}
}
