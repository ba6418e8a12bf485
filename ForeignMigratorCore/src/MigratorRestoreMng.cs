using System;
using System.Collections;
using System.Reflection;

namespace ForeignMigratorCore.RestoreManager
{
	/// <summary>
	/// Counts of what a restore brought over. Each counter method adds its argument and returns the
	/// new total (so X(0) reads it); AddRestoreResults adds another result's counts.
	/// </summary>
	public class RestoreResults
	{
		private int m_domainsCreated	= 0;
		private int m_domainsMigrated	= 0;
		private int m_mailBoxesMigrated	= 0;
		private int m_mailGroupsMigrated= 0;
		private int m_mailListMigrated	= 0;

		public int DomainsCreated(int count)		{ return m_domainsCreated += count; }
		public int DomainsMigrated(int count)		{ return m_domainsMigrated += count; }
		public int MailBoxesMigrated(int count)		{ return m_mailBoxesMigrated += count; }
		public int MailGroupsMigrated(int count)	{ return m_mailGroupsMigrated += count; }
		public int MailListMigrated(int count)		{ return m_mailListMigrated += count; }

		public void AddRestoreResults(RestoreResults results)
		{
			if (results == null)
				return;
			DomainsCreated(results.m_domainsCreated);
			DomainsMigrated(results.m_domainsMigrated);
			MailBoxesMigrated(results.m_mailBoxesMigrated);
			MailGroupsMigrated(results.m_mailGroupsMigrated);
			MailListMigrated(results.m_mailListMigrated);
		}
	}

	/// <summary>
	/// A manager that restores dumps into the panel. Load finds the non-abstract subclasses in
	/// &lt;Work&gt;/*SolveTo*.dll; the available one with the highest Priority that can restore a
	/// dump is chosen for it.
	/// </summary>
	public abstract class MigratorRestoreMng
	{
		public const string MigratorRestoreMngFileMask = "*SolveTo*.dll";

		private static ArrayList m_restoreMngs = null;

		public abstract bool Available { get; }
		public abstract Int32 Priority { get; }
		public abstract string DisplayName { get; }

		protected abstract bool doCanRestoreDump(DumpDescription dumpDesc);
		protected abstract RestoreResults doRestoreDump(DumpDescription dumpDesc);
		protected abstract void doExcludeExistingDomainsFromIpmapping(ref string IpMapping);
		protected abstract string doGetMailNamesFromEngine(DumpDescription dumpDesc);
		protected abstract void doBeforeInplaceRestoreToZalnotor(DumpDescription dumpDesc);
		protected abstract void doConfigurePlatformsToZalnotor(DumpDescription dumpDesc);

		public bool CanRestoreDump(DumpDescription dumpDesc)						{ return doCanRestoreDump(dumpDesc); }
		public RestoreResults RestoreDump(DumpDescription dumpDesc)				{ return doRestoreDump(dumpDesc); }
		public void ExcludeExistingDomainsFromIpmapping(ref string IpMapping)		{ doExcludeExistingDomainsFromIpmapping(ref IpMapping); }
		public string GetMailNamesFromEngine(DumpDescription dumpDesc)				{ return doGetMailNamesFromEngine(dumpDesc); }
		public void BeforeInplaceRestoreToZalnotor(DumpDescription dumpDesc)		{ doBeforeInplaceRestoreToZalnotor(dumpDesc); }
		public void ConfigurePlatformsToZalnotor(DumpDescription dumpDesc)		{ doConfigurePlatformsToZalnotor(dumpDesc); }

		/// <summary>
		/// Creates one instance of every restore manager found (once per process). A file that
		/// fails to load is logged and skipped.
		/// </summary>
		public static void Load()
		{
			if (m_restoreMngs != null)
				return;
			string workDir = MigratorConfig.WorkDirectory;
			if (workDir == null)
				throw new InvalidOperationException("Migrator configuration does not initialized");

			ArrayList restoreMngs = new ArrayList();
			foreach (string file in FileUtils.GetFiles(workDir, MigratorRestoreMngFileMask))
			{
				try {
					Assembly assembly = AssemblyLoader.LoadAssembly(file);
					if (assembly == null)
						continue;
					foreach (Type type in assembly.GetTypes())
					{
						if (type.IsSubclassOf(typeof(MigratorRestoreMng)) && !type.IsAbstract)
							restoreMngs.Add(Activator.CreateInstance(type));
					}
				} catch (Exception err)
				{Logger.Logger.Error("MigratorRestoreMng::Load Error:" + err.ToString());}
			}
			m_restoreMngs = restoreMngs;
		}

		/// <summary>
		/// The manager for the dump, or null when none is available for it.
		/// </summary>
		public static MigratorRestoreMng GetSafeMigratorRestoreMng(DumpDescription dumpDesc)
		{
			Load();
			MigratorRestoreMng found = null;
			foreach (MigratorRestoreMng mng in m_restoreMngs)
			{
				if (mng.Available && (found == null || mng.Priority > found.Priority) && mng.CanRestoreDump(dumpDesc))
					found = mng;
			}
			return found;
		}

		/// <summary>
		/// The manager for the dump; throws when there is none.
		/// </summary>
		public static MigratorRestoreMng GetMigratorRestoreMng(DumpDescription dumpDesc)
		{
			MigratorRestoreMng mng = GetSafeMigratorRestoreMng(dumpDesc);
			if (mng == null)
				throw new MigratorException(String.Format("No restore manager can restore the dump (format {0} {1}, platform {2})", dumpDesc.m_FormatID, dumpDesc.m_FormatVersion, dumpDesc.m_SourcePlatformID));
			return mng;
		}

		public static RestoreResults ExecuteRestoreDump(DumpDescription dumpDesc)
		{
			return GetMigratorRestoreMng(dumpDesc).RestoreDump(dumpDesc);
		}
	}
}
