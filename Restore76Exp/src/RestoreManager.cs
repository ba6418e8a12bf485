/*
 * Implements IMigratorRestore: it restores a client's domains from a dump and returns their names.
 * The public Restore points the backup directory at the transformed dump and unpacks the
 * content-mapping archive if one exists. It then calls the private Restore, which initialises the
 * migration engine and builds the database mapping. That method unpacks "objects/structure.tgz",
 * runs RestoreStructure and finishes the engine. Afterwards the mapping file is deleted and
 * read-only attributes are cleared across the native dump directory. Subclasses can supply their
 * own structure restorer and engine through the two virtual factory methods.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using ForeignMigratorCore;
using Logger = ForeignMigratorCore.Logger;
using RestoreCommon;

namespace Restore76Exp
{
	public class RestoreManager: IMigratorRestore
	{
		protected string m_backupDirectory;
		
		/// <summary>
		/// The only dump format accepted, compared case-insensitively in IsDumpFormatSupported.
		/// </summary>
		const string m_supportedDumpFormat = "{7ADEA586-78CA-48c0-BC7E-74C6AEF7EBAE}";

		string m_transformMappingFilename;

		public RestoreManager()
		{
			// This default is replaced by the public Restore whenever the dump gives a transformed
			// dump directory.
			m_backupDirectory = Path.Combine(Path.GetTempPath(), "migrator backup/");
		}

		public string BackupDirectory
		{
			get { return m_backupDirectory; }
			set {m_backupDirectory = value; }
		}

		public string TransformMappingFilename
		{
			get { return m_transformMappingFilename; }
		}

		private StringCollection Restore(string clientLogin, AdminRestoringFlags adminRestoringFlags, DumpDescription dumpDesc)
		{
			// The IP-addresses info field is the file handed to PrepareIpAddressesPairs.
			string dumpFileName = dumpDesc.m_IPAddressesInfo;

			bool isInplace = dumpDesc.m_ConnectionParameters.IsInplace;

			try
			{
				MigrationEngine migrationEngine = getMigrationEngine(isInplace);
				migrationEngine.Init();

				IDatabaseMappingManager databaseMappingManager = DatabaseMappingManager.Create(dumpDesc);

				RestoreStructure restoreStructure = getRestoreStructure(migrationEngine, clientLogin, databaseMappingManager);
				string structureFileName = MigrModels76.MigrModel76.Unpack(Path.Combine(Path.Combine(m_backupDirectory, "objects/"), "structure.tgz"));

				restoreStructure.PrepareIpAddressesPairs(dumpFileName);
				restoreStructure.TransformMappingFilename = m_transformMappingFilename;
				restoreStructure.Do(adminRestoringFlags, structureFileName);

				migrationEngine.Finish();
				// Finish runs only on success. On any exception the error goes to
				// Msc.HandleException and null is returned.
				return restoreStructure.DomainsMigrated;
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
				return null;
			}
		}

		/// <summary>
		/// Returns a list of the domain names restored.
		/// </summary>
		public string[] Restore(string clientLogin, DumpDescription dumpDesc)
		{
			if (dumpDesc.m_LocalTransformedDumpDirectory != null)
				BackupDirectory = dumpDesc.m_LocalTransformedDumpDirectory;

			string transformedMappingFile = null;
			if (dumpDesc.m_DumpTransformMapFilename != null)
			{
				// Example: a map name "map.xml" gives "<native dir>/hosting service/map.xml". Its
				// archive "map.tgz" is extracted into "hosting service".
				m_transformMappingFilename = Path.Combine(dumpDesc.m_LocalNativeDumpDirectory,
														  Path.Combine("hosting service/", dumpDesc.m_DumpTransformMapFilename));
				transformedMappingFile = Path.ChangeExtension(m_transformMappingFilename, "tgz");
				if (FileUtils.IsFileExists(transformedMappingFile))
				{
					TgzArchive tgzArchive = new TgzArchive();
					tgzArchive.ExtractTgzArchiveContents(transformedMappingFile, Path.Combine(dumpDesc.m_LocalNativeDumpDirectory, "hosting service/"));
				}
				else
				{
					// Without the archive the mapping name is cleared, so the structure restore
					// runs without a mapping and nothing is deleted afterwards.
					Logger.Logger.Warning("It unable to find content mapping archive.", m_transformMappingFilename);
					m_transformMappingFilename = null;
				}
			}

			try
			{
				RestoringHistory.Start();
				StringCollection domainsMigrated = Restore(clientLogin, AdminRestoringFlags.restore_nothing, dumpDesc);
				// The inner Restore returns null when it failed (already reported): no domain restored.
				if (domainsMigrated == null)
					return new string[0];
				string[] result = new string[domainsMigrated.Count];
				domainsMigrated.CopyTo(result, 0);
				return result;
			}
			finally
			{
				// This cleanup runs whether the restore returned normally or threw.
				if (m_transformMappingFilename != null)
				{
					File.Delete(m_transformMappingFilename);
				}

				if (dumpDesc.m_LocalNativeDumpDirectory != null)
				{
					RemoveReadOnlyAttribute(new DirectoryInfo(dumpDesc.m_LocalNativeDumpDirectory));
				}
			}
		}

		public bool IsDumpFormatSupported(string dumpFormatId, Version version)
		{
			// The version argument plays no part. A null dumpFormatId throws on ToLower.
			return dumpFormatId.ToLower() == m_supportedDumpFormat.ToLower();
		}

		protected virtual RestoreStructure getRestoreStructure(MigrationEngine migrationEngine, string clientLogin, IDatabaseMappingManager databaseMappingManager)
		{
			return new RestoreStructure(clientLogin, m_backupDirectory, migrationEngine, databaseMappingManager);
		}

		protected virtual InplaceRestoreEngine getMigrationEngine(bool forInplace)
		{
			return new InplaceRestoreEngine(forInplace);
		}

		private void RemoveReadOnlyAttribute(DirectoryInfo di)
		{
			// The directory itself is cleared first, then each file, with subdirectories handled
			// recursively.
			di.Attributes &= ~FileAttributes.ReadOnly;
			foreach (FileSystemInfo fi in di.GetFileSystemInfos())
			{
				if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					RemoveReadOnlyAttribute(new DirectoryInfo(fi.FullName));
				}
				else
				{
					fi.Attributes &= ~FileAttributes.ReadOnly;
				}
			}
		}
	}
}
