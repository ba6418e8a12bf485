using System;

using ForeignMigratorCore;

using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace ForeignMigratorCore {

	/// <summary>
	/// Creates and extracts archives
	/// </summary>
	public class TgzArchive : IDisposable
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TgzArchive()
		{
		}

        private System.IO.Stream m_outStream = null;
        private System.IO.Stream m_inputStream = null;
		private TarArchive m_tarArchive = null;

        /// <summary>
        /// Closes whatever a caller left open, tar archive first so it can flush through the
        /// streams it wraps, and logs each leftover as a sign that CloseTgzArchive was skipped.
        /// </summary>
        public void Dispose()
        {
            if (m_tarArchive != null)
            {
                FileLog.AddLog("TgzArchive: Tar archive was not closed !!!");
                m_tarArchive.CloseArchive();
                m_tarArchive = null;
            }
            
            if (m_outStream != null)
            {
                FileLog.AddLog("TgzArchive: Output stream was not closed !!!");
                m_outStream.Close();
                m_outStream = null;
            }
            
            if (m_inputStream != null)
            {
                FileLog.AddLog("TgzArchive: Input stream was not closed !!!");
                m_inputStream.Close();
                m_inputStream = null;
            }
        }

		/// <summary>
		/// Creates an IO tgz archive
		/// </summary>
		/// <param name="archiveFile"></param>
		public void CreateOutputTgzArchive(String archiveFile)
		{
			try 
			{
				if (archiveFile == null) throw new ArgumentNullException("archiveFile");
				// Refuses to reopen while an output stream or tar archive is still held, so a
				// second call cannot orphan the first archive's file handle.
				if (m_outStream != null) throw new MigratorException(CoreLocalization.GetString("ERR_OUTPUT_STREAM_ALREADY_OPENED"));
				if (m_tarArchive != null) throw new MigratorException(CoreLocalization.GetString("ERR_TAR_ARCHIVE_ALREADY_OPENED"));

				// The file stream is immediately wrapped, so only the gzip stream stays
				// referenced. If TarArchive creation fails, closing that wrapper in the catch also
				// closes the file.
				m_outStream = System.IO.File.Create(archiveFile);
				m_outStream = new GZipOutputStream(m_outStream);
				m_tarArchive = TarArchive.CreateOutputTarArchive(m_outStream, TarBuffer.DefaultBlockFactor);
			} 
			catch(Exception e) 
			{
				if (m_outStream != null && m_tarArchive == null)
				{
					m_outStream.Close();
					m_outStream = null;
				}
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Creates an Input tgz archive
		/// </summary>
		/// <param name="archiveFile"></param>
		public void CreateInputTgzArchive(String archiveFile)
		{
			try 
			{
				if (archiveFile == null) throw new ArgumentNullException("archiveFile");
				// An open archive, input or output, is closed first, so this method can be called
				// repeatedly without leaking the previous handle.
				if (m_tarArchive != null) CloseTgzArchive();

				m_inputStream = System.IO.File.OpenRead(archiveFile);
				m_inputStream = new GZipInputStream(m_inputStream);
				m_tarArchive = TarArchive.CreateInputTarArchive(m_inputStream, TarBuffer.DefaultBlockFactor);
			} 
			catch(Exception e) 
			{
				if (m_inputStream != null)
				{
					m_inputStream.Close();
					m_inputStream = null;
				}

				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Adds a file or directory to the archive
		/// </summary>
		/// <param name="inputFile"></param>
		/// <param name="recursive"></param>
		/// <param name="absolutePath"></param>
		public void AddFileToTgzArchive(String inputFile, bool recursive, bool absolutePath)
		{
			try 
			{
				if (inputFile == null) throw new ArgumentNullException("inputFile");
				if (m_tarArchive == null) throw new ArgumentNullException("tarArchive");

				// With relative paths the tar RootPath is set so stored names lose this prefix.
				// For a directory the directory itself is the root, for a single file its
				// containing folder, leaving only the file name.
				if (absolutePath == false) 
				{
					String rootDirectory = recursive ? inputFile : System.IO.Path.GetDirectoryName(inputFile);
					m_tarArchive.RootPath = rootDirectory;
				}

				// Create a tar entry based on the file/directory info
				TarEntry tarEntry;
				tarEntry = TarEntry.CreateEntryFromFile(inputFile);

				// Write the tar entry to the archive
				m_tarArchive.WriteEntry(tarEntry, recursive);
			} 
			catch(Exception e) 
			{
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Closes an tgz archive
		/// </summary>
		public void CloseTgzArchive()
		{
			try 
			{
				// Close the archive
				if (m_tarArchive != null) 
				{
					m_tarArchive.CloseArchive();
					m_tarArchive = null;
				}

                // The streams are owned by the tar archive and are closed by CloseArchive, so here
                // they are only forgotten. They are cleared even when no archive was open so
                // Dispose does not report them.
                m_outStream = null;
                m_inputStream = null;
			} 
			catch(Exception e) 
			{
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Creates an tgz archive from an input file
		/// </summary>
		/// <param name="archiveName"></param>
		/// <param name="inputFile"></param>
		public void CreateTgzArchiveFromSingleFile(String archiveFile, String inputFile, bool absolutePath)
		{
			try
			{
				if (archiveFile == null) throw new ArgumentNullException("archiveFile");
				if (inputFile == null) throw new ArgumentNullException("inputFile");

				CreateOutputTgzArchive(archiveFile);
				AddFileToTgzArchive(inputFile, false, absolutePath);
				CloseTgzArchive();
			} 
			catch(Exception e) 
			{
				// Closing again in the catch is harmless because CloseTgzArchive skips an archive
				// that is already null.
				CloseTgzArchive();
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Creates an tgz archive from an input file AND RECURSIVELY all the directories @ the file location
		/// </summary>
		/// <param name="archiveName"></param>
		/// <param name="inputFile"></param>
		public void CreateTgzArchiveFromDirectory(String archiveFile, String inputDir, bool absolutePath)
		{
			try
			{
				if (archiveFile == null) throw new ArgumentNullException("archiveFile");
				if (inputDir == null) throw new ArgumentNullException("inputDir");

				CreateOutputTgzArchive(archiveFile);
				AddFileToTgzArchive(inputDir, true, absolutePath);
				CloseTgzArchive();
			} 
			catch(Exception e) 
			{
				CloseTgzArchive();
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Extracts the contents of a tgz archive to a directory
		/// </summary>
		public void ExtractTgzArchiveContents(String archiveFile, String destDir)
		{
			try
			{
				if (archiveFile == null) throw new ArgumentNullException("archiveFile");

				// Every entry is validated in a separate read pass before anything is written, so
				// a bad entry aborts extraction with nothing extracted.
				CheckEntriesInsideDirectory(archiveFile, destDir);
				CreateInputTgzArchive(archiveFile);
				m_tarArchive.ExtractContents(destDir);
				CloseTgzArchive();
			} 
			catch(Exception e) 
			{
				CloseTgzArchive();
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Ensures that every entry of a tgz archive resolves to a location inside the destination directory
		/// </summary>
		private static void CheckEntriesInsideDirectory(String archiveFile, String destDir)
		{
			String separator = System.IO.Path.DirectorySeparatorChar.ToString();
			String baseDir = System.IO.Path.GetFullPath(destDir);
			// A trailing separator on the base makes the prefix test exact: with base "C:\dest\"
			// the path "C:\destX\a" does not match.
			if (!baseDir.EndsWith(separator)) baseDir += separator;

			using (System.IO.Stream fileStream = System.IO.File.OpenRead(archiveFile))
			using (TarInputStream tarStream = new TarInputStream(new GZipInputStream(fileStream)))
			{
				TarEntry entry;
				while ((entry = tarStream.GetNextEntry()) != null)
				{
					// Tar names use '/'. Rooted names have their root stripped so they are
					// resolved under the base rather than replacing it.
					String name = entry.Name.Replace('/', System.IO.Path.DirectorySeparatorChar);
					if (System.IO.Path.IsPathRooted(name))
					{
						name = name.Substring(System.IO.Path.GetPathRoot(name).Length);
					}
					String fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, name));
					// The separator is appended so an entry naming the base directory itself, such
					// as ".", equals the base and passes.
					if (!fullPath.EndsWith(separator)) fullPath += separator;
					// The comparison ignores case, matching case-insensitive Windows paths; "..\x"
					// resolves above the base and is rejected.
					if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
					{
						throw new MigratorException("Archive entry is outside of the destination directory: " + entry.Name);
					}
				}
			}
		}
	}
}
