/*
 * Converts a foreign-platform dump into the native layout by applying XSLT stylesheets chosen from
 * the source platform's directory. TransformDump moves the raw data folders from the native dump
 * directory to the transformed one and hands the hosting-service archives to TransformHosting. It
 * then runs each objects archive through dump.xsl before merging templates and validating the
 * resulting structure. Accounts information passes through GetAccountsInfo and
 * AccountsInfoToNativeFormat as strings transformed in memory, and every stylesheet receives the
 * same parameters taken from the migration settings. Derived classes can swap the stylesheets, the
 * validator and the hosting transformer through the protected virtual factory methods.
 */
using System;
using ForeignMigratorCore;
using ForeignMigratorCore.Logger;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace TransformSup
{
	/// <summary>
	/// Summary description for Transformer based on xslt transformations.
	/// </summary>
	public class Transformer : IDumpTransformer
	{
		#region Private fields

		/// <summary>
		/// The one format identifier this transformer reports; GetSupportedVersion matches it by
		/// exact, case-sensitive string comparison.
		/// </summary>
		private const string m_supportedFormat = "{7ADEA586-78CA-48c0-BC7E-74C6AEF7EBAE}";
		/// <summary>
		/// Dump format versions accepted for m_supportedFormat; GetSupportedVersion hands out this
		/// array itself, so every caller shares one instance.
		/// </summary>
		private readonly Version[] m_supportedVersion = { new Version(1, 0) };
		/// <summary>
		/// Target versions reported by GetSupportedZalnotorVersions, which returns this same array
		/// instance rather than a copy.
		/// </summary>
		private readonly Version[] m_supportedZalnotorVersion = { new Version(7, 5)};

		#endregion

		#region Consts
		/// <summary>
		/// Name of the scratch folder placed beside the native dump directory, under which
		/// TransformHosting builds its temporary native and transformed folders.
		/// </summary>
		private const string c_transformDirectoryName = "Transform";

		#endregion

		#region Constructors

		public Transformer()
		{
		}

		#endregion

		#region IDumpTransformer members

		public virtual string TransformerDescription
		{
			get
			{
				return "Transformer based on XSLT transformations";
			}
		}

		public virtual Version[] GetSupportedZalnotorVersions()
		{
			return m_supportedZalnotorVersion;
		}

		/// <summary>
		/// Returns information about accounts in dump file
		/// </summary>
        /// <param name="desc">dump description</param>
        /// <returns>xml document with accounts info</returns>
		/// <exception cref="ArgumentNullException">No dump description</exception>
		/// <exception cref="Exception">On any error</exception>
		public virtual string GetAccountsInfo(DumpDescription desc)
		{
			// All three inputs are checked up front so the exception names the missing piece;
			// m_MigrationParameters is required here even though
			// ExtractXslArgumentsFromDumpDescription would simply return null without it.
			if (desc == null)
				throw new ArgumentNullException("desc");
			if (desc.m_MigrationParameters == null)
                throw new ArgumentNullException("desc.m_MigrationParameters");
			if (desc.m_NativeQuickInfo == null)
				throw new ArgumentNullException("desc.m_NativeQuickInfo");
			
			// Stays null if any step throws and Msc.HandleException returns instead of rethrowing.
			string result = null;
			try
			{
				XsltArgumentList extParams = TransformUtils.ExtractXslArgumentsFromDumpDescription(desc);
                // The native quick-info XML is transformed with the platform's accounts.xsl
                // straight into a string, without touching disk.
                result = TransformUtils.DoTransformInMemory(this.getAccountsXslFileName(desc), desc.m_NativeQuickInfo, extParams);
				Logger.Debug("before accountsInfo", result);
				// The validator's return value replaces the raw transform output, and the two
				// debug entries record the text before and after so the change shows in the log.
				AccountsInfoValidator validator = new AccountsInfoValidator();
				result = validator.Validate(result);
				Logger.Debug("after accountsInfo", result);
			}
            catch(Exception e)
			{
				Msc.HandleException(e, true, true);
			}
			return result;
		}

		public virtual string[] GetSupportedFormats()
		{
			return new string[] { m_supportedFormat };
		}
		
		/// <summary>
		/// Returns null for any other identifier, including null, so callers must check before
		/// iterating.
		/// </summary>
		public virtual Version[] GetSupportedVersion(string formatID)
		{
			if (m_supportedFormat == formatID)
				return m_supportedVersion;
			return null;
		}

		/// <summary>
		/// Transforms dump to current Panel format
		/// </summary>
        /// <param name="desc">dump description</param>
		public virtual void TransformDump(DumpDescription desc)
		{
			try
			{
				// When native and transformed directories are the same path, all moving and
				// per-object transforming is skipped, and only the template merge and validation
				// run on the data in place.
				if (!desc.m_LocalNativeDumpDirectory.Equals(desc.m_LocalTransformedDumpDirectory))
				{
					// Delete transform directory
					if (Directory.Exists(desc.m_LocalTransformedDumpDirectory))
						TransformUtils.DeleteDirectory(desc.m_LocalTransformedDumpDirectory);
				
					//move database dump
					string srcDatabasesDir = Path.Combine(desc.m_LocalNativeDumpDirectory, "databases/");
					// Each raw data folder (databases, dns, MailMigrator, mail, archives) is moved
					// only if present, so a dump lacking any of them passes through; these folders
					// are moved, not transformed.
					if (FileUtils.IsDirectoryExists(srcDatabasesDir))
						FileUtils.MoveDirectory(srcDatabasesDir, Path.Combine(desc.m_LocalTransformedDumpDirectory, "databases/"));
				
					//move dns
					string srcDnsDir = Path.Combine(desc.m_LocalNativeDumpDirectory, "dns");
					if (FileUtils.IsDirectoryExists(srcDnsDir))
						FileUtils.MoveDirectory(srcDnsDir, Path.Combine(desc.m_LocalTransformedDumpDirectory, "dns"));
				
					//move mail migrator data
					string srcMailMigratorDir = Path.Combine(desc.m_LocalNativeDumpDirectory, "MailMigrator");
					if (FileUtils.IsDirectoryExists(srcMailMigratorDir))
						FileUtils.MoveDirectory(srcMailMigratorDir, Path.Combine(desc.m_LocalTransformedDumpDirectory, "MailMigrator"));
				
					// move mail
					srcMailMigratorDir = Path.Combine(desc.m_LocalNativeDumpDirectory, "mail");
					if (FileUtils.IsDirectoryExists(srcMailMigratorDir))
						FileUtils.MoveDirectory(srcMailMigratorDir, Path.Combine(desc.m_LocalTransformedDumpDirectory, "mail"));

					//move archives
					string srcArchivesDir = Path.Combine(desc.m_LocalNativeDumpDirectory, "archives");
					if (FileUtils.IsDirectoryExists(srcArchivesDir))
						FileUtils.MoveDirectory(srcArchivesDir, Path.Combine(desc.m_LocalTransformedDumpDirectory, "archives"));

                    //move hosting service dump
                    TransformHosting(desc);

					// Get objects directory and transform all objects
					string objectsDir = Path.Combine(desc.m_LocalNativeDumpDirectory, "objects/");
					// Returning here also skips the template merge and dump validation below,
					// because both sit after this block inside the same try.
					if (!FileUtils.IsDirectoryExists(objectsDir))
						return;

					// Only .tgz archives are considered; any other file in the native objects
					// folder is left behind.
					string[] transformingSrcFiles = Directory.GetFiles(objectsDir, "*.tgz");
					string dstObjectsDir = Path.Combine(desc.m_LocalTransformedDumpDirectory, "objects/");

					Directory.CreateDirectory(dstObjectsDir);

					foreach (string transformingSrcFile in transformingSrcFiles)
					{
						// The stylesheet path is resolved for each archive; if the platform has no
						// dump.xsl, the archive is moved over unchanged instead of transformed.
						string dumpXsl = getDumpXslFileName(desc);
						if (File.Exists(dumpXsl))
						{
							// Extraction writes into the archive's own folder and always reports
							// structure.xml there, whatever the archive's name, so each archive is
							// expected to hold that file; for example, objects/structure.tgz
							// yields objects/structure.xml.
							string extractedDumpSrcFile = TransformUtils.ExtractDumpFromArchive(transformingSrcFile);
							// The transformed file keeps the extracted file's name, placed in the
							// destination objects folder.
							string transformingDstFile = Path.Combine(dstObjectsDir, Path.GetFileName(extractedDumpSrcFile));
							XsltArgumentList extParams = TransformUtils.ExtractXslArgumentsFromDumpDescription(desc);
							TransformUtils.DoTransform(dumpXsl, extractedDumpSrcFile, transformingDstFile, extParams);
							// The extracted native copy is removed once transformed; DeleteFile
							// logs and ignores any failure.
							TransformUtils.DeleteFile(extractedDumpSrcFile);
								
							//check xml integrity and archive it.
							TransformUtils.ArchiveTransformedDump(transformingDstFile);
							// ArchiveTransformedDump packs the file beside itself as its name
							// without extension plus .tgz, so structure.xml becomes structure.tgz,
							// and deletes the XML; this second delete likewise ignores any
							// failure.
							TransformUtils.DeleteFile(transformingDstFile);
						}
						else
							FileUtils.MoveFile(transformingSrcFile, Path.Combine(dstObjectsDir, Path.GetFileName(transformingSrcFile)));
					}
				}

                // The merge runs after every folder is in place in the transformed directory and
                // before validation reads structure.tgz.
                ZalnotorTemplateHelper helper = new ZalnotorTemplateHelper(desc);
                helper.Merge();


                this.validateDump(desc);
			}
			catch (Exception e)
			{
				// Failures in moving, transforming or merging are routed here; validation errors
				// after its argument check are logged inside validateDump and never reach this
				// handler.
				Msc.HandleException(e, true, true);
			}
		}

		/// <summary>
		/// Perform foreign to native accounts information transformation.
		/// </summary>
        /// <param name="desc">dump description</param>
		/// <returns>
		/// Returns transformed (native) accounts information.
		/// </returns>
		/// <exception cref="ArgumentNullException">desc can be not null</exception>
		/// <exception cref="ArgumentNullException">desc.m_MigrationParameters can be not null</exception>
		/// <exception cref="Exception"/>
		public virtual string AccountsInfoToNativeFormat(DumpDescription desc)
		{
			if (desc == null)
				throw new ArgumentNullException("desc");
			if (desc.m_MigrationParameters == null)
                throw new ArgumentNullException("desc.m_MigrationParameters");
			// Unlike GetAccountsInfo, the quick info is not needed here: the accounts XML in
			// m_AccountsInfo is converted with native_accounts.xsl and returned without
			// validation.
			if (desc.m_AccountsInfo == null)
				throw new ArgumentNullException("desc.m_AccountsInfo");

			string result = null;
			try
			{
				XsltArgumentList extParams = TransformUtils.ExtractXslArgumentsFromDumpDescription(desc);
                result = TransformUtils.DoTransformInMemory(this.getNativeAccountsXslFileName(desc), desc.m_AccountsInfo, extParams);
				
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}
			return result;
		}
		#endregion

		#region Service methods
		
		/// <summary>
		/// Derives the mapping archive name by swapping the extension of
		/// m_DumpTransformMapFilename, so map.xml becomes map.tgz. It unpacks that archive from the
		/// native hosting service folder into srcRootDir and returns the name so the caller can
		/// skip it.
		/// </summary>
		private static string extractMappingFile(DumpDescription desc, string srcRootDir)
		{
			string mappingFile = Path.GetFileNameWithoutExtension(desc.m_DumpTransformMapFilename) + ".tgz";
			TgzArchive tgzArchive = new TgzArchive();
			tgzArchive.ExtractTgzArchiveContents(Path.Combine(Path.Combine(desc.m_LocalNativeDumpDirectory, "hosting service/"), mappingFile), srcRootDir);
			return mappingFile;
		}

		public virtual void TransformHosting(DumpDescription desc)
		{
			Logger.Debug("Begin TransformHosting");

			string hostingSrcDir = Path.Combine(desc.m_LocalNativeDumpDirectory, "hosting service/");
			if (!FileUtils.IsDirectoryExists(hostingSrcDir))
			{
				Logger.Warning("End TransformHosting. Source directory " + hostingSrcDir + " not found");
				return;
			}

			// Without a transform map, the hosting data is moved over as is, with no extraction or
			// domain processing.
			if (desc.m_DumpTransformMapFilename == null)
			{
				FileUtils.MoveDirectory(hostingSrcDir, Path.Combine(desc.m_LocalTransformedDumpDirectory, "hosting service/"));
				return;
			}

			// The scratch area sits beside the native dump: for a native directory C:\dumps\d1
			// this is C:\dumps\Transform\hosting service\, with native/ and transformed/ below it.
			string transformDir = Path.Combine(Path.Combine(Path.GetDirectoryName(desc.m_LocalNativeDumpDirectory), c_transformDirectoryName), "hosting service/");
			string srcDir = Path.Combine(transformDir, "native/");
			string dstDir = Path.Combine(transformDir, "transformed/");

			try
			{				
				FileUtils.CreateDirectory(dstDir, true);
				FileUtils.CreateDirectory(srcDir, true);
				string hostingDstDir = Path.Combine(desc.m_LocalTransformedDumpDirectory, "hosting service/");
				Directory.CreateDirectory(hostingDstDir);
				// The archive list is taken before the mapping archive is extracted, and the
				// mapping archive is filtered out by name in the loop.
				string[] tgzFiles = Directory.GetFiles(hostingSrcDir, "*.tgz");

				string mapName = extractMappingFile(desc, srcDir);
				foreach (string tgzFile in tgzFiles)
				{
					try
					{
						// The comparison is case-insensitive, so the mapping archive, already
						// extracted, is not unpacked a second time.
						if (Path.GetFileName(tgzFile).ToLower() == mapName.ToLower())
							continue;
						TgzArchive tgzArchive = new TgzArchive();
						tgzArchive.ExtractTgzArchiveContents(tgzFile, srcDir);
					}
					catch (Exception e)
					{
						// A failing archive is logged and skipped, so the remaining archives still
						// reach the hosting transformer.
						Logger.IgnoreError(tgzFile, e);
					}
				}
					
				// The hosting transformer receives srcDir, holding the unpacked archives and the
				// mapping contents, and dstDir as its output folder.
				IHostingTransformer hostingTransformer = createHostingTransformer(desc);
				hostingTransformer.ProcessDomains(desc, srcDir, dstDir);										 
			}
			finally
			{
				// Delete temporary directories
				TransformUtils.DeleteDirectory(srcDir);
				// The finally block clears the scratch folders even when extraction or processing
				// throws; DeleteDirectory logs and ignores its own failures, so cleanup does not
				// replace the original exception.
				TransformUtils.DeleteDirectory(dstDir);						  
				TransformUtils.DeleteDirectory(transformDir);	
			}

			Logger.Debug("End TransformHosting");
		}


		/// <summary>
		/// Unpacks objects/structure.tgz, runs the validator over the extracted XML, then repacks
		/// it into structure.tgz and deletes the XML. A dump without structure.tgz is left
		/// unchecked, and any error is logged and ignored so validation never fails TransformDump.
		/// If Validate throws, the repacking step is skipped.
		/// </summary>
		private void validateDump(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("dumpDesc");
			try
			{
				string objectsDir = Path.Combine(dumpDesc.m_LocalTransformedDumpDirectory, "objects/");
				string structureArchive = Path.Combine(objectsDir, "structure.tgz");
				if (!FileUtils.IsFileExists(structureArchive))
					return;
				string transformedStructureFile = TransformUtils.ExtractTransformedStructure(dumpDesc);
                
                IZalnotorDumpValidator pdvalid = createDumpValidator(transformedStructureFile);
                pdvalid.Validate();
				
				TransformUtils.ArchiveTransformedStructure(transformedStructureFile, dumpDesc);
			}
			catch (Exception e)
			{
				Logger.IgnoreError(e);
			}
		}


		/// <summary>
		/// Override to validate a different structure format; the default builds
		/// ZalnotorDumpValidator75 for the extracted structure file.
		/// </summary>
		protected virtual IZalnotorDumpValidator createDumpValidator(string structureFile)
		{
			return new ZalnotorDumpValidator75(structureFile);
		}

		/// <summary>
		/// Override to plug in another domain transformer; the default ignores dumpDesc.
		/// </summary>
		protected virtual IHostingTransformer createHostingTransformer(DumpDescription dumpDesc)
		{
			return new HostingTransformer();
		}

		/// <summary>
		/// The stylesheet lives in the directory registered for the source platform ID;
		/// TransformDump moves objects archives untransformed when this file does not exist.
		/// </summary>
		protected virtual string getDumpXslFileName(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("dumpDesc");
			string migratorDirName = MigratorPlatformsManager.GetPlatformDirectoryByID(dumpDesc.m_SourcePlatformID);
			return Path.Combine(migratorDirName, "dump.xsl");
		}

		/// <summary>
		/// Uses the same platform directory lookup, yielding accounts.xsl for GetAccountsInfo,
		/// while the method below yields native_accounts.xsl for AccountsInfoToNativeFormat.
		/// </summary>
		protected virtual string getAccountsXslFileName(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("desc");
			string migratorDirName = MigratorPlatformsManager.GetPlatformDirectoryByID(dumpDesc.m_SourcePlatformID);
			return Path.Combine(migratorDirName, "accounts.xsl");
		}

		protected virtual string getNativeAccountsXslFileName(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
				throw new ArgumentNullException("desc");
			string migratorDirName = MigratorPlatformsManager.GetPlatformDirectoryByID(dumpDesc.m_SourcePlatformID);
			return Path.Combine(migratorDirName, "native_accounts.xsl");
		}

		#endregion
	}
}
