/*
 * Supplies the version-specific parts the base Transformer needs for 7.6 dumps: XSL stylesheet
 * paths, the hosting transformer and the dump validator. Each stylesheet path joins the source
 * platform's directory, looked up from the dump description, with a base file name. That name gets
 * the XslVersion suffix inserted before its extension.
 */
using System;
using System.IO;
using ForeignMigratorCore;
using TransformSup;

namespace TransformSup76
{
	/// <summary>
	/// Zalnotor 7.6 dump data transformations management. Ensure platform-specific transformations:
	/// create platform-specific validator, and transformer, building httpdocs directory for hosting.
	/// </summary>
	public class Transformer76 : Transformer, IDumpTransformer
	{
		/// <summary>
		/// The single version this transformer reports through GetSupportedZalnotorVersions.
		/// </summary>
		private readonly Version[] m_supportedZalnotorVersion = new Version[] {new Version(7, 6)};
		private const string m_xslVersion = "76";

		public Transformer76()
		{
		}

		/// <summary>
		/// Virtual so a subclass can change the suffix that addVersionForXslFileName inserts into
		/// every stylesheet name.
		/// </summary>
		public virtual string XslVersion
		{
			get
			{
				return m_xslVersion;
			}
		}

		public override string TransformerDescription
		{
			get{return "Transformer for Zalnotor 7.6 based on XSLT transformations";}
		}

		public override Version[] GetSupportedZalnotorVersions()
		{
			return m_supportedZalnotorVersion;
		}

		protected override string getAccountsXslFileName(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
			{
				throw new ArgumentNullException("desc");
			}

			// The directory depends on the dump's source platform, not on this transformer; only
			// the file name carries the version.
			string xslDir = MigratorPlatformsManager.GetPlatformDirectoryByID(
				dumpDesc.m_SourcePlatformID);
			return Path.Combine(xslDir, addVersionForXslFileName("accounts.xsl"));
		}

		protected override string getNativeAccountsXslFileName(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
			{
				throw new ArgumentNullException("desc");
			}

			string xslDir = MigratorPlatformsManager.GetPlatformDirectoryByID(
				dumpDesc.m_SourcePlatformID);
			return Path.Combine(xslDir, addVersionForXslFileName("native_accounts.xsl"));
		}

		protected override string getDumpXslFileName(DumpDescription dumpDesc)
		{
			if (dumpDesc == null)
			{
				throw new ArgumentNullException("dumpDesc");
			}

			string xslDir = MigratorPlatformsManager.GetPlatformDirectoryByID(
				dumpDesc.m_SourcePlatformID);
			return Path.Combine(xslDir, addVersionForXslFileName("dump.xsl"));
		}

		/// <summary>
		/// The dump description is not used; each call returns a new HostingTransformer76, which
		/// adds subfolder handling for sub_hst subdomains.
		/// </summary>
		protected override IHostingTransformer createHostingTransformer(DumpDescription dumpDesc)
		{
			return new HostingTransformer76();
		}

		protected override IZalnotorDumpValidator createDumpValidator(string structureFile)
		{
			return new ZalnotorDumpValidator76(structureFile);
		}

		/// <summary>
		/// Inserts XslVersion between name and extension: "accounts.xsl" becomes "accounts76.xsl",
		/// and a name without an extension such as "dump" becomes "dump76".
		/// </summary>
		private string addVersionForXslFileName(string xslFileName)
		{
			if (xslFileName == null)
			{
				throw new ArgumentNullException("xslFileName");
			}

			// An empty name is rejected because it would produce only the version suffix.
			if (xslFileName == string.Empty)
			{
				throw new ArgumentException("xslFileName");
			}
			return Path.GetFileNameWithoutExtension(xslFileName) + 
					this.XslVersion + Path.GetExtension(xslFileName);
		}
	}
}
