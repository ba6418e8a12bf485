/*
 * Restores migration dumps into Zalnotor and is offered only when a Zalnotor version is
 * configured. Dumps of one fixed format from four known platform IDs are accepted directly; other
 * dumps are accepted if MigratorRestoreManager has a manager for their format. doRestoreDump sets
 * the restore-history file, starts RestoringHistory and sends the dump to the mail, database, DNS,
 * FTP or default restore path by source platform. On both success and failure it runs
 * ZalnotorUtilsMonitor's utilities and then saves and stops the history. The other overrides act
 * only for the mail platform, through the MailAccountRestoreEngine wrappers.
 */
using System;
using System.Diagnostics;
using System.Xml;

using ForeignMigratorCore;
using ForeignMigratorCore.RestoreManager;

using System.IO;

using RestoreCommon;

using Logger = ForeignMigratorCore.Logger;


namespace SolveTo
{
	public class ZalnotorMigratorRestoreMng : MigratorRestoreMng
	{
		public ZalnotorMigratorRestoreMng()
		{
		}

		public override bool Available
		{
			get
			{
				// The manager is unavailable while no Zalnotor version is configured.
				return (null != MigratorConfig.ZalnotorVersion);
			}
		}

		public override Int32 Priority
		{
			get
			{
				return 100;
			}
		}

		public override string DisplayName
		{
			get
			{
				return String.Format(String.Format("Restore to Zalnotor {0}", MigratorConfig.ZalnotorVersion));
			}
		}

		protected override bool doCanRestoreDump(DumpDescription dumpDesc)
		{
			// These four platform IDs are the same ones doRestoreDump switches on. They are
			// accepted only with this exact format ID.
			if (dumpDesc.m_FormatID == "{0F34DC20-1EB5-454d-8A99-F70392C240D1}" &&
				(dumpDesc.m_SourcePlatformID == "{10FB3A3D-BBCC-4270-9B67-28024D279180}" ||
				dumpDesc.m_SourcePlatformID == "{945DB96E-1E5D-4495-B717-23225A31483F}" ||
				dumpDesc.m_SourcePlatformID == "{6DAC333E-0198-48ad-B3AB-D7B0E2F05F8C}" ||
				dumpDesc.m_SourcePlatformID == "{DD37DDBC-F30D-4114-88E8-CEB4E5C35CDA}"))
			{
				return true;
			}
			// Any other dump is accepted only if a restore manager exists for the configured
			// Zalnotor version and the dump's format and version.
			return (null != MigratorRestoreManager.GetRestoreManager(MigratorConfig.ZalnotorVersion, dumpDesc.m_FormatID, dumpDesc.m_FormatVersion));
		}

		protected override RestoreResults doRestoreDump(DumpDescription dumpDesc)
		{
			RestoreResults TaskResults;

			try
			{
				// The history is written to ConfigsDirectory\DumpName\RestoringHistory.xml. The
				// path is stored on the dump for saveRestoringHistory.
				dumpDesc.m_RestoreHistoryFileName = Path.Combine(Path.Combine(MigratorConfig.ConfigsDirectory, MigratorConfig.DumpName), "RestoringHistory.xml");
				RestoringHistory.Start();

				switch (dumpDesc.m_SourcePlatformID)
				{
					case "{10FB3A3D-BBCC-4270-9B67-28024D279180}":
						TaskResults = mailRestoreDump(dumpDesc);
						break;
					case "{945DB96E-1E5D-4495-B717-23225A31483F}":
						TaskResults = dbRestoreDump(dumpDesc);
						break;
					case "{6DAC333E-0198-48ad-B3AB-D7B0E2F05F8C}":
						TaskResults = dnsRestoreDump(dumpDesc);
						break;
					case "{DD37DDBC-F30D-4114-88E8-CEB4E5C35CDA}":
						TaskResults = ftpRestoreDump(dumpDesc);
						break;
					default:
						// Any other platform ID goes to DefaultRestoreHelper.
						TaskResults = defaultRestoreDump(dumpDesc);
						break;
				}
			}
			catch (Exception e)
			{
				// Each cleanup step has its own try block, so an error in it is only logged. That
				// keeps the original exception, which is rethrown below.
				try
				{
					ZalnotorUtilsMonitor.Instance.ExecAllUtils();
				}
				catch (Exception IgnoreE)
				{
					Logger.Logger.IgnoreError(IgnoreE);
				}

				try
				{
					saveRestoringHistory(dumpDesc);
				}
				catch (Exception IgnoreE)
				{
					Logger.Logger.IgnoreError(IgnoreE);
				}
				throw e;
			}

			// On success the same two steps run unguarded, so a failure in either reaches the
			// caller.
			ZalnotorUtilsMonitor.Instance.ExecAllUtils();

			saveRestoringHistory(dumpDesc);

			return TaskResults;
		}

		private static void saveRestoringHistory(DumpDescription dumpDesc)
		{
			// The history is saved before RestoringHistory is stopped.
			RestoringHistory.Save(dumpDesc.m_RestoreHistoryFileName);
			RestoringHistory.Stop();
		}

		protected override void doExcludeExistingDomainsFromIpmapping(ref string IpMapping)
		{
			if (IpMapping == String.Empty)
			{
				// An empty mapping is returned unchanged, without parsing.
				return;
			}
			Logger.Logger.Debug("doExcludeExistingDomainsFromIpmapping start", IpMapping);
			try
			{
				XmlDocument xmldoc = new XmlDocument();
				// With no resolver, no external resources are fetched while the mapping XML is
				// parsed.
				xmldoc.XmlResolver = null;
				xmldoc.LoadXml(IpMapping);
				// Selects each ip element two levels below the root map. Any whose source text
				// names a domain that already exists in Zalnotor is removed from its parent.
				foreach (XmlElement IPElement in xmldoc.SelectNodes("map/*/ip"))
				{
					XmlNode SrcIpElement = IPElement["source"];
					if (null != SrcIpElement)
					{
						if (MigratorZalnotorDataManager.GetZalnotorObjectFactory().CreateZalnotorParams().DomainExists(SrcIpElement.InnerText))
						{
							Logger.Logger.Debug("Domain exist", SrcIpElement.InnerText);
							IPElement.ParentNode.RemoveChild(IPElement);
						}
					}
				}
				StringWriter sw = new StringWriter();
				xmldoc.Save(sw);
				// The changed document replaces the caller's mapping only after every step
				// succeeded. On an exception the mapping keeps its input value.
				IpMapping = sw.ToString();
				Logger.Logger.Debug("doExcludeExistingDomainsFromIpmapping exit", IpMapping);
			}
			catch (Exception e)
			{
				Msc.HandleException(e, true, true);
			}
		}

		protected override string doGetMailNamesFromEngine(DumpDescription dumpDesc)
		{
			switch (dumpDesc.m_SourcePlatformID)
			{
				case "{10FB3A3D-BBCC-4270-9B67-28024D279180}":
					return MailAccountRestoreEngine.GetMailAccountRestoreEngine().GetMailAccountsFromZalnotor(dumpDesc.m_ClientAccountToRestore);
				default:
					break;
			}
			// Only the mail platform supplies names, so every other platform gets null.
			return null;
		}

		protected override void doBeforeInplaceRestoreToZalnotor(DumpDescription dumpDesc)
		{
			switch (dumpDesc.m_SourcePlatformID)
			{
				case "{10FB3A3D-BBCC-4270-9B67-28024D279180}":
					beforeMailInplaceRestoreToZalnotor(dumpDesc);
					break;
				default:
					break;
			}
		}
		protected override void doConfigurePlatformsToZalnotor(DumpDescription dumpDesc)
		{
			switch (dumpDesc.m_SourcePlatformID)
			{
				case "{10FB3A3D-BBCC-4270-9B67-28024D279180}":
					configureMailInplaceRestoreToZalnotor(dumpDesc);
					break;
				default:
					break;
			}
		}

		private RestoreResults dbRestoreDump(DumpDescription dumpDesc)
		{
			Logger.Logger.Debug("IDatabaseMigratorCoreManger::RestoreDatabases");

			// Parameters are prepared before the restore engine reads the selected databases from
			// them.
			DatabaseMigratorParameters.GetDatabaseMigratorParameters(dumpDesc).PrepareForRestore(dumpDesc);

			DatabaseRestoreEngine.GetDatabaseRestoreEngine().RestoreDatabase(dumpDesc, DatabaseMigratorParameters.GetDatabaseMigratorParameters(dumpDesc).SelectedDatabasesForRestore);

			Logger.Logger.Debug("IDatabaseMigratorCoreManger::RestoreDatabases EXIT");

			// The database path always returns an empty RestoreResults.
			return new RestoreResults();
		}

		private RestoreResults dnsRestoreDump(DumpDescription dumpDesc)
		{
			return DnsRestoreEngine.GetDnsRestoreEngine().RestoreDns(dumpDesc, null);
		}

		private RestoreResults mailRestoreDump(DumpDescription dumpDesc)
		{
			return MailAccountRestoreEngine.GetMailAccountRestoreEngine().RestoreMailAccounts(dumpDesc);
		}

		private RestoreResults ftpRestoreDump(DumpDescription dumpDesc)
		{
			return FtpRestoreEngine.GetFtpRestoreEngine().RestoreFtp(dumpDesc, null);
		}

		private RestoreResults defaultRestoreDump(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
			{
				throw new ArgumentNullException("dumpDesc");
			}
			DefaultRestoreHelper drh = new DefaultRestoreHelper(dumpDesc);
			return drh.Restore();
		}

		private void beforeMailInplaceRestoreToZalnotor(DumpDescription dumpDesc)
		{
			// The engine wrapper handles any exception itself and does not rethrow it, so this
			// step cannot stop the restore.
			MailAccountRestoreEngine.GetMailAccountRestoreEngine().ClearDomainsBeforeRestoreToZalnotor(dumpDesc);
		}
		private void configureMailInplaceRestoreToZalnotor(DumpDescription dumpDesc)
		{
			MailAccountRestoreEngine.GetMailAccountRestoreEngine().ConfigureMailRestoreToZalnotor(dumpDesc);
		}
	}
}
