using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using ForeignMigratorCore;
using System.IO;
using ForeignMigratorCore.Logger;

namespace TransformSup
{
	/// <summary>
	/// Summary description for TransformUtils.
	/// </summary>
	public abstract class TransformUtils
	{
		/// <summary>
		/// Do XSLT transformation for XML input represented in file and save result in file
		/// </summary>
		/// <param name="xslDoc">XSLT document used for transformation</param>
		/// <param name="xmlSrc">input XML document for transformation</param>
		/// <param name="xmlDest">output XML result of transformation</param>
		/// <param name="argList">parameters for XSLT</param>
		/// <exception cref="ArgumentNullException">xmlSrc can be not null</exception>
		/// <exception cref="ArgumentNullException">xslDoc can be not null</exception>
		/// <exception cref="ArgumentNullException">xmlDest can be not null</exception>
		public static void DoTransform(string xslDoc, string xmlSrc, string xmlDest, XsltArgumentList argList)
		{
			if (xmlSrc == null)
				throw new ArgumentNullException("xmlSrc");
			if (xslDoc == null)
				throw new ArgumentNullException("xslDoc");
			if (xmlDest == null)
				throw new ArgumentNullException("xmlDest");

			// The source is parsed before the output is touched, so a bad input leaves an existing
			// destination intact.
			XPathDocument xmlSrcDocument = new XPathDocument(xmlSrc);

			// Create a new instance of the XslTransform class.
			XslTransform xslTransformer = new XslTransform();
			
			// Load the supplied stylesheet
			xslTransformer.Load(xslDoc);
			
			// Perform the actual transformation and save it to a
			// file.
			if (File.Exists(xmlDest))
				TransformUtils.DeleteFile(xmlDest);
			
			FileStream outfile = new FileStream(xmlDest, FileMode.OpenOrCreate, FileAccess.Write);
			// A null resolver stops the stylesheet from loading external documents during the
			// transform.
			xslTransformer.Transform(xmlSrcDocument, argList, outfile, (XmlResolver)null);
			
			outfile.Close();
		}


        /// <summary>
        /// Do XSLT transformation for XML from string
        /// </summary>
        /// <param name="xslDoc">XSLT document used for transformation</param>
        /// <param name="xmlSrc">input XML document for transformation</param>
        /// <param name="argList">parameters for XSLT</param>
        /// <returns>transformed string</returns>
        /// <exception cref="ArgumentNullException">xmlSrc can be not null</exception>
        /// <exception cref="ArgumentNullException">xslDoc can be not null</exception>
        public static string DoTransformInMemory(string xslDoc, string xmlSrc, XsltArgumentList argList)
        {
            if (xmlSrc == null)
                throw new ArgumentNullException("xmlSrc");
            if (xslDoc == null)
                throw new ArgumentNullException("xslDoc");
            
            XPathDocument xmlSrcDocument = new XPathDocument(new StringReader(xmlSrc));
            
            // Create a new instance of the XslTransform class.
            XslTransform xslTransformer = new XslTransform();

            // Load the supplied stylesheet
            xslTransformer.Load(xslDoc);

            MemoryStream ms = new MemoryStream();
            // UTF-8 without a byte order mark, so the returned string does not start with a BOM
            // character.
            StreamWriter tw = new StreamWriter(ms, new System.Text.UTF8Encoding(false));
            xslTransformer.Transform(xmlSrcDocument, argList, tw, (XmlResolver)null);
            // Flush before reading the buffer, or the tail of the output would still be in the
            // writer.
            tw.Flush();
            string result = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            tw.Close();
            return result;
        }
	
		/// <summary>
		/// Extract an XsltArgumentList from a dump description.
		/// </summary>
        /// <param name="dumpDesc">dump description</param>
		/// <returns>
		/// XsltArgumentList or null when there are no XSLT settings
		/// </returns>
		/// <exception cref="ArgumentNullException">dumpDesc can be not null</exception>
		public static XsltArgumentList ExtractXslArgumentsFromDumpDescription(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("dumpDesc");

			MigrationParameters migrParams = dumpDesc.m_MigrationParameters;
			// Null means no parameters at all, which the XSLT engine accepts.
			if (migrParams == null || !migrParams.IsXSLTSettingsExists)
				return null;

			XsltArgumentList parms = new XsltArgumentList();
			foreach (DictionaryEntry xslSetting in migrParams.XSLTSettings)
			{
				// Every setting is added in the empty namespace under its key.
				parms.AddParam((string)xslSetting.Key, string.Empty, xslSetting.Value);
			}

			return parms;
		}

		/// <summary>
		/// Extract a dump from archive.
		/// </summary>
		/// <param name="archiveFileName">Archive file name.</param>
		/// <returns>
		/// Name of file extracted from from archive.
		/// </returns>
		/// <exception cref="ArgumentNullException">archiveFilename can be not null</exception>
		/// <exception cref="ArgumentException">archiveFilename can be not empty</exception>
		public static string ExtractDumpFromArchive(string archiveFileName)
		{
			if (archiveFileName == null)
				throw new ArgumentNullException("archiveFileName");
			if (archiveFileName == string.Empty)
				throw new ArgumentException("archiveFileName");

			string directory = Path.GetDirectoryName(archiveFileName);
			// The returned name is fixed; it assumes the archive holds structure.xml and does not
			// check that it exists.
			string structureXmlFileName = Path.Combine(directory, @"structure.xml");

			TgzArchive tgzArchive = new TgzArchive();
			tgzArchive.ExtractTgzArchiveContents(archiveFileName, directory);
			
			return structureXmlFileName;
		}

		public static void ArchiveTransformedDump(string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");
			if (fileName == string.Empty)
				throw new ArgumentException("fileName");

			FileInfo fileInfo = new FileInfo(fileName);
			TgzArchive tgzArchive = new TgzArchive();
			// Replace removes every occurrence of the extension text in the name, not only the
			// trailing one; "a.xml" gives "a.tgz".
			tgzArchive.CreateTgzArchiveFromSingleFile(fileInfo.DirectoryName + "/" + fileInfo.Name.Replace(fileInfo.Extension, "") + ".tgz", fileName, false);
			TransformUtils.DeleteFile(fileName);
		}

		public static void DeleteDirectory(string directory)
		{
			if (directory == null)
				throw new ArgumentNullException("directory");
			if (directory == string.Empty)
				throw new ArgumentException("directory");

			try
			{
				// Files and subfolders are removed one by one first, so a single locked file is
				// logged without stopping the rest; the final recursive delete then clears what
				// remains.
				string [] files = Directory.GetFiles(directory);
				foreach (string file in files)
				{
					try 
					{
						File.Delete(file);
					}
					catch (Exception ignore)
					{
						Logger.IgnoreError(ignore);
					}
				}
			}
			catch (Exception ignore)
			{
				Logger.IgnoreError(ignore);
			}

			try
			{
				string [] dirs = Directory.GetDirectories(directory);
				foreach (string dir in dirs)
					TransformUtils.DeleteDirectory(dir);
			}
			catch (Exception ignore)
			{
				Logger.IgnoreError(ignore);
			}

			try
			{
				Directory.Delete(directory, true);
			}
			catch (Exception ignore)
			{
				Logger.IgnoreError(ignore);
			}
		}

		public static void DeleteFile(string file)
		{
			if (file == null)
				throw new ArgumentNullException("file");
			if (file == string.Empty)
				throw new ArgumentException("file");

			// Delete failures are only logged, so callers never see an exception here for an
			// undeletable file.
			try
			{
				File.Delete(file);
			}
			catch (Exception ignore)
			{
				Logger.IgnoreError(ignore);
			}
		}

		public static string ExtractTransformedStructure(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("dumpDesc");
			
			TgzArchive tgzArchive = new TgzArchive();
			string objectsDir = Path.Combine(dumpDesc.m_LocalTransformedDumpDirectory, "objects/");
			string structureArchive = Path.Combine(objectsDir, "structure.tgz");
			// Extracts into objects itself, next to the archive it will later replace.
			tgzArchive.ExtractTgzArchiveContents(structureArchive, objectsDir);
			return Path.Combine(objectsDir, "structure.xml");
		}

		public static void ArchiveTransformedStructure(string srcFileName, DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("dumpDesc");
			if (srcFileName == null || srcFileName == string.Empty)
				throw new ArgumentException("srcFileName");

			TgzArchive tgzArchive = new TgzArchive();
			string objectsDir = Path.Combine(dumpDesc.m_LocalTransformedDumpDirectory, "objects/");
			tgzArchive.CreateTgzArchiveFromSingleFile(Path.Combine(objectsDir, "structure.tgz"), srcFileName, false);
			FileUtils.DeleteFile(srcFileName);
		}
	}
}
