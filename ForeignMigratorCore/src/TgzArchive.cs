using System;
using System.IO;
using System.Reflection;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Creates and extracts tgz archives.
	/// </summary>
	public class TgzArchive : IDisposable
	{
		private static Assembly s_sharpZipLibAsm;
		private static Type s_gzipOutputStreamType;
		private static Type s_gzipInputStreamType;
		private static Type s_tarArchiveType;
		private static Type s_tarEntryType;
		private static Type s_tarBufferType;
		private static int s_defaultBlockFactor;

		private Stream	m_outStream = null;
		private Stream	m_inputStream = null;
		private object	m_tarArchive = null;

    static TgzArchive()
    {
      s_sharpZipLibAsm = AssemblyLoader.LoadAssembly(Path.Combine(
				MigratorConfig.WorkDirectory, "ICSharpCode.SharpZipLib.dll"));
			s_gzipOutputStreamType = s_sharpZipLibAsm.GetType(
				"ICSharpCode.SharpZipLib.GZip.GZipOutputStream");
			s_gzipInputStreamType = s_sharpZipLibAsm.GetType(
				"ICSharpCode.SharpZipLib.GZip.GZipInputStream");
			s_tarArchiveType = s_sharpZipLibAsm.GetType(
				"ICSharpCode.SharpZipLib.Tar.TarArchive");
			s_tarEntryType = s_sharpZipLibAsm.GetType(
				"ICSharpCode.SharpZipLib.Tar.TarEntry");
			s_tarBufferType = s_sharpZipLibAsm.GetType(
				"ICSharpCode.SharpZipLib.Tar.TarBuffer");
			s_defaultBlockFactor = (int)s_tarBufferType.InvokeMember(
				"DefaultBlockFactor",
				BindingFlags.Static | BindingFlags.GetField | BindingFlags.Public, 
				null, null, null);
    }

		/// <summary>
		/// Release all unmanaged and managed resources
		/// </summary>
		public void Dispose ()
		{
			if (m_tarArchive != null)
			{
				FileLog.AddLog ("TgzArchive: Tar archive was not closed !!!");
				s_tarArchiveType.InvokeMember ("CloseArchive", 
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, 
					null, m_tarArchive, null);
				m_tarArchive = null;
			}

			if (m_outStream != null)
			{
				FileLog.AddLog ("TgzArchive: Output stream was not closed !!!");
				m_outStream.Close();
				m_outStream = null;
			}

			if (m_inputStream != null)
			{
				FileLog.AddLog ("TgzArchive: Input stream was not closed !!!");
				m_inputStream.Close();
				m_inputStream = null;
			}
		}

		/// <summary>
		/// Create tgz archive
		/// </summary>
		/// <param name="archiveFile">Output archive file name</param>
		public void CreateOutputTgzArchive(string archiveFile)
		{			
			try
			{
				//Check input arguments to valid values
				if (archiveFile == null)
					throw new ArgumentNullException ("archiveFile");
				if (m_outStream != null)
					throw new MigratorException 
						(CoreLocalization.GetString("ERR_OUTPUT_STREAM_ALREADY_OPENED"));
				if (m_tarArchive != null)
					throw new MigratorException (CoreLocalization.GetString("ERR_TAR_ARCHIVE_ALREADY_OPENED"));
				
				// Create gzip stream
				m_outStream = File.Create (archiveFile);
				m_outStream = (Stream) Activator.CreateInstance (s_gzipOutputStreamType,
					new object[] {m_outStream});

				//create tar stream
				m_tarArchive = s_tarArchiveType.InvokeMember ("CreateOutputTarArchive", 
					BindingFlags.Static | 
					BindingFlags.InvokeMethod | BindingFlags.Public, 
					null, null, new object[] {m_outStream, s_defaultBlockFactor});
			}
			catch (Exception e)
			{
				if (m_outStream != null && m_tarArchive == null)
				{
					m_outStream.Close();
					m_outStream = null;
				}
				Msc.HandleException (e, true, true);
			}
		}

		/// <summary>
		/// Open tgz archive
		/// </summary>
		/// <param name="archiveFile">Input archive file name</param>
		public void CreateInputTgzArchive(string archiveFile)
		{
			try
			{
				//Check input arguments to valid values
				if (archiveFile == null)
					throw new ArgumentNullException ("archiveFile");
				if (m_tarArchive != null)
					CloseTgzArchive ();
				
				// Create gzip stream
				m_inputStream = File.OpenRead (archiveFile);
				m_inputStream = (Stream) Activator.CreateInstance (s_gzipInputStreamType,
					new object[] {m_inputStream});

				//create tar stream
				m_tarArchive = s_tarArchiveType.InvokeMember ("CreateInputTarArchive", 
					BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.Public, 
					null, null, new object[] {m_inputStream, s_defaultBlockFactor});
			}
			catch (Exception e)
			{
				if (m_inputStream != null)
				{
					m_inputStream.Close();
					m_inputStream = null;
				}
				Msc.HandleException (e, true, true);
			}
		}

		/// <summary>
		/// Add file/files from single file or directory
		/// </summary>
		/// <param name="inputFile">Input file</param>
		/// <param name="recursive">Direction of search of the input files
		/// (true - recursive, e.g. subdirectories from input directory)</param>
		/// <param name="absolutePath">Increased input file to absolute</param>
		public void AddFileToTgzArchive (string inputFile, bool recursive, bool absolutePath)
		{			
			try
			{
				//Check input arguments to valid values
				if (inputFile == null)
					throw new ArgumentNullException ("inputFile");
				if (m_tarArchive == null)
					throw new ArgumentNullException ("tarArchive");

				//Set root directory
				if (!absolutePath)
				{
					string root = recursive ? inputFile : 
						Path.GetDirectoryName (inputFile);
					root = root.Replace ('\\', '/').TrimEnd (new char[] {'/'});
					// Entry names are made without the current directory and the leading '/', and
					// only a root of the same form is stripped from them.
					string currentDir = Directory.GetCurrentDirectory ().Replace ('\\', '/');
					if (root.StartsWith (currentDir))
						root = root.Substring (currentDir.Length);
					root = root.TrimStart (new char[] {'/'});
					s_tarArchiveType.InvokeMember ("RootPath", 
						BindingFlags.Instance | 
						BindingFlags.Public | BindingFlags.SetProperty, 
						null, m_tarArchive, new object[] {root});
				}

				// Create tar entry
				object entry = s_tarEntryType.InvokeMember ("CreateEntryFromFile", 
					BindingFlags.Static | 
					BindingFlags.InvokeMethod | BindingFlags.Public, 
					null, null, new object[] {inputFile});
				
				//Add file to archive
				s_tarArchiveType.InvokeMember ("WriteEntry", 
					BindingFlags.Public | 
					BindingFlags.Instance | BindingFlags.InvokeMethod, 
					null, m_tarArchive, new object[] {entry, recursive});
			}
			catch (Exception e)
			{
				Msc.HandleException (e, true, true);
			}
		}

		public void CloseTgzArchive ()
		{
			try
			{
				if (m_tarArchive != null)
				{
					s_tarArchiveType.InvokeMember ("CloseArchive", 
						BindingFlags.Public | 
						BindingFlags.Instance | BindingFlags.InvokeMethod, 
						null, m_tarArchive, null);
					m_tarArchive = null;
				}
				m_outStream = null;
				m_inputStream = null;
			}
			catch (Exception e)
			{
				Msc.HandleException (e, true, true);
			}
		}

		public void CreateTgzArchiveFromSingleFile(string archiveFile, 
			string inputFile, bool absolutePath)
		{
			try
			{
				//Check input arguments to valid values
				if (archiveFile == null)
					throw new ArgumentNullException ("archiveFile");
				if (inputFile == null)
					throw new ArgumentNullException ("inputFile");
			
				CreateOutputTgzArchive (archiveFile);
				AddFileToTgzArchive (inputFile, false, absolutePath);
				CloseTgzArchive ();
			}
			catch (Exception e)
			{
				CloseTgzArchive ();
				Msc.HandleException (e, true, true);
			}
		}

		/// <summary>
		/// Create and fill tgz archive with directory/files from file system
		/// </summary>
		/// <param name="archiveFile">Tgz archive name</param>
		/// <param name="inputDir">Directory with files</param>
		/// <param name="absolutePath">Increased input file to absolute</param>
		public void CreateTgzArchiveFromDirectory(string archiveFile, 
			string inputDir, bool absolutePath)
		{
			try
			{
				//Check input arguments to valid values
				if (archiveFile == null)
					throw new ArgumentNullException ("archiveFile");
				if (inputDir == null)
					throw new ArgumentNullException ("inputDir");

				CreateOutputTgzArchive (archiveFile);
				AddFileToTgzArchive (inputDir, true, absolutePath);
				CloseTgzArchive ();
			}
			catch (Exception e)
			{
				CloseTgzArchive ();
				Msc.HandleException (e, true, true);
			}
		}

		/// <summary>
		/// Extract all files of tgz archive into directory
		/// </summary>
		/// <param name="archiveFile">Tgz archive name</param>
		/// <param name="destDir">Destination directory</param>
		public void ExtractTgzArchiveContents(string archiveFile, string destDir)
		{
			try
			{
				//Check input arguments to valid values
				if (archiveFile == null)
					throw new ArgumentNullException ("archiveFile");

				CreateInputTgzArchive (archiveFile);

				//Extract all tgz archivefiles into the specified directory
				s_tarArchiveType.InvokeMember ("ExtractContents", 
					BindingFlags.Instance | 
					BindingFlags.InvokeMethod | BindingFlags.Public, 
					null, m_tarArchive, new object[] {destDir});
	
				// Exit form the tar archive
				CloseTgzArchive ();
			}
			catch (Exception e)
			{
				CloseTgzArchive ();
				Msc.HandleException (e, true, true);
			}
		}
	}
}
