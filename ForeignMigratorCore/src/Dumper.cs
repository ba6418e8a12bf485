/*
 * Base for dumpers that write one XML file per dumper under a dump folder and read it back from a
 * restore folder. Subclasses supply the file name, folder name and root element. They write
 * through DumpWriter between BeginDump and EndDump, and read through DumpReader between
 * BeginRestore and EndRestore; either property throws outside its pair. A finished dump can be
 * packed into a .tgz, and a restore can unpack one before reading.
 */
using System;
using System.IO;
using System.Xml;

namespace ForeignMigratorCore
{
	public abstract class Dumper
	{
		private DumpDescription m_dumpDescription = null;
		private XmlTextReader   m_reader = null;
		private XmlTextWriter   m_writer = null;

		public Dumper(DumpDescription DumpDescription)
		{
			m_dumpDescription = DumpDescription;
		}

		/// <summary>
		/// With Owerwrite false, children already under the root of an existing file are kept and
		/// new output follows them.
		/// </summary>
		public void BeginDump(bool Owerwrite)
		{
			if(m_writer != null)
			{
				throw new InvalidOperationException("Dump already started!");
			}
			m_writer = createMainDumpFile(Owerwrite);
		}
		/// <summary>
		/// Closes the root element opened by BeginDump; a second call throws because m_writer was
		/// cleared.
		/// </summary>
		public void EndDump()
		{
		    if(m_writer == null)
			{
				throw new InvalidOperationException("Dump do not started!");
			}

			closeMainDumpFile(m_writer);
			m_writer = null;
		}

		public void BeginRestore()
		{
			if(m_reader != null)
			{
				throw new InvalidOperationException("Restore already started!");
			}
			m_reader = createMainRestoreFile();
		}
		public void EndRestore()
		{
			if(m_reader == null)
			{
				throw new InvalidOperationException("Restore do not started!");
			}
			m_reader.Close();
			m_reader = null;
		}

		/// <summary>
		/// Kept across calls, so each call resumes from the last number used. If Dump1 and Dump2
		/// exist, the next call creates Dump3.
		/// </summary>
		int m_counter=1;

		protected string createUniqueFolderInDump()
		{
			string folder;
			while(Directory.Exists(folder = Path.Combine(DumpFolder, UniqueFolderPrefix+m_counter)))
				m_counter++;

			Directory.CreateDirectory(folder);
			return folder;
		}

		protected string createUniqueFolder(string path, string Prefix)
		{
			// This local shadows the field and starts at 0, so the first candidate is Prefix0.
			int m_counter=0;
			string folder;
			while(Directory.Exists(folder = Path.Combine(path, Prefix+m_counter)))
				m_counter++;
			Directory.CreateDirectory(folder);
			return folder;
		}

		protected virtual string UniqueFolderPrefix
		{
			get { return "Dump"; }
		}
		protected abstract string DumperFileName { get; }
		protected abstract string DumperFolder { get; }
		protected abstract string DumperRootElement { get; }


		protected XmlTextWriter DumpWriter
		{
			get { 
				if(m_writer == null)
					throw new InvalidOperationException("Call begin dump first!");

			    return m_writer; 
			}
		}

		protected XmlTextReader DumpReader
		{
			get { 
				if(m_reader == null)
					throw new InvalidOperationException("Call begin restore first!");
			
				return m_reader; 
			}
		}

		/// <summary>
		/// With SubDirs, the folder path gets the .tgz extension, so "...\Files" becomes
		/// "...\Files.tgz", and the whole folder is archived. Directory.Delete without the
		/// recursive flag throws on a non-empty folder, and that error is logged and ignored. Any
		/// other failure is reported and rethrown as ApplicationException.
		/// </summary>
		public void ZipDumpFile(bool SubDirs)
		{
			try 
			{
				TgzArchive zipper = new TgzArchive();
				if (SubDirs == true)
				{
					string zipFile = Path.ChangeExtension(DumpFolder, ".tgz");
					Logger.Logger.Debug(string.Format("Archive directory '{0}' to '{1}'.", DumpFolder, zipFile));
					zipper.CreateTgzArchiveFromDirectory(zipFile, DumpFolder, false);
					try
					{
						Directory.Delete(DumpFolder);
					}
					catch (Exception ex) 
					{
						Logger.Logger.IgnoreError(ex);
					}

				}
				else
				{
					string zipFile = Path.ChangeExtension(getMainDumpFile(), ".tgz" );
					Logger.Logger.Debug(string.Format("Dump file '{0}' to '{1}'.", getMainDumpFile(), zipFile));
					zipper.CreateTgzArchiveFromSingleFile(zipFile, getMainDumpFile(), false);
					try 
					{
						File.Delete(getMainDumpFile());
					}
					catch (Exception ex) 
					{
						Logger.Logger.IgnoreError(ex);
					}
				}
			}catch(Exception ex) {
			   Msc.HandleException(ex, false, true);
			   throw new ApplicationException("Unable to archive dump!");
			}
		}

		public void UnzipRestoreFile()
		{
			try{
				TgzArchive zipper = new TgzArchive();

				// Prefers an archive named after the restore folder and falls back to one named
				// after the main restore file.
				string zipFile = Path.ChangeExtension(RestoreFolder, ".tgz");
				if(!File.Exists(zipFile))
					zipFile = Path.ChangeExtension(getMainRestoreFile(), ".tgz");

			    Logger.Logger.Debug(string.Format("Restore content from archive '{0}' to '{1}'.", zipFile, RestoreFolder));
				zipper.ExtractTgzArchiveContents(zipFile, RestoreFolder);

			}catch(Exception ex) {
			   Msc.HandleException(ex, false, true);
			   throw new ApplicationException("Unable to unarchive dump!");
			}
		}


		public DumpDescription DumpDescription
		{
			get { return m_dumpDescription; }
		}

		/// <summary>
		/// Without a description, both this folder and RestoreFolder resolve under the application
		/// base directory.
		/// </summary>
		public string DumpFolder
		{
			get { 
				if(this.DumpDescription == null)
				{
					return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DumperFolder);
				}
				return Path.Combine(this.DumpDescription.m_RemoteNativeDumpDirectory, DumperFolder); 
			}
		}

		public string RestoreFolder
		{
			get { 
				if(this.DumpDescription == null)
				{
					return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DumperFolder);
				}
				return Path.Combine(this.DumpDescription.m_LocalTransformedDumpDirectory, DumperFolder); 
			}
		}

		private string getMainDumpFile()
		{
			return Path.Combine(DumpFolder, DumperFileName);
		}
		private string getMainRestoreFile()
		{
			return  Path.Combine(RestoreFolder, DumperFileName);
		}

		private XmlTextReader createMainRestoreFile()
		{
			string path = getMainRestoreFile();
			XmlTextReader reader = new XmlTextReader(path);
			// Stops the reader from resolving external DTDs or entities.
			reader.XmlResolver = null;
			return reader;
		}

		/// <summary>
		/// The existing content is read and its reader closed before the new XmlTextWriter
		/// truncates the same path. An empty file, or one without the root element, leaves content
		/// null.
		/// </summary>
		private XmlTextWriter createMainDumpFile(bool Owerwrite)
		{
			string path = getMainDumpFile();
			if(Owerwrite && File.Exists(path))
			{
				File.Delete(path);
			}
			string content = null;
			if(File.Exists(path))
			{
                Logger.Logger.Debug("Read existing MainDumpFile file.", path);
				using(StreamReader reader = new StreamReader(path))
				{
					if(reader.BaseStream.Length > 0)
					{
						XmlTextReader xmlReader = new XmlTextReader(reader);
						xmlReader.XmlResolver = null;
						while(xmlReader.Read())
						{
							if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == DumperRootElement)
							{
								content = xmlReader.ReadInnerXml();
								break;
							}
						}
					}
				}
			}
			Logger.Logger.Debug("Create new MainDumpFile file.", path);

			string dir = Path.GetDirectoryName(path);
			if(!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			// A null encoding makes XmlTextWriter write UTF-8 and leave out the encoding
			// attribute.
			XmlTextWriter writer = new XmlTextWriter (path, null);
			writer.WriteStartDocument();
			writer.WriteStartElement (DumperRootElement);
			if(content != null)
			{
				writer.WriteRaw(content);
			}
			// Returned with the root element still open; closeMainDumpFile closes it.
			return writer;
		}
		private void closeMainDumpFile(XmlTextWriter writer)
		{
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			writer.Close();
		}

	}
}
