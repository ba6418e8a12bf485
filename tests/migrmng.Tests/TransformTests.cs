using System;
using System.IO;
using System.Xml;
using ForeignMigratorCore;
using TransformSup76;
using Xunit;

namespace migrmng.Tests
{
	/// <summary>
	/// The rules the panel 7.6 dump validator applies to the transformed structure.xml.
	/// </summary>
	public class TransformValidatorTests
	{
		private readonly string m_dir = Migrmng.NewDumpDirectory();

		private XmlDocument validate(string structure, bool oneElementALine = true)
		{
			MigratorConfig.LocaleDirectory = Path.Combine(Migrmng.Pmm, "locale");
			string file = Path.Combine(m_dir, "structure.xml");
			// One element a line, as dump76.xsl writes it; the template merge writes no whitespace.
			File.WriteAllText(file, oneElementALine ? structure.Replace("><", ">\n<") : structure);
			new ZalnotorDumpValidator76(file).Validate();
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc;
		}

		private static string names(XmlDocument doc, string xpath)
		{
			XmlNodeList nodes = doc.SelectNodes(xpath);
			string[] result = new string[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
				result[i] = nodes[i].Value;
			return string.Join(",", result);
		}

		[Fact]
		public void ClashingAliasesAndEmptyDomainsAreDropped()
		{
			XmlDocument doc = validate(
				"<dump><Client login='c'>" +
				"<Domain dom_name='a.com' displayName='a.com'><Hosting/>" +
				"<DomainAlias name='empty.com'/><DomainAlias name='full.com'/><DomainAlias name='blog.sub.com'/>" +
				"<DomainAlias name='x.org'/><DomainAlias name='www.x.org'/></Domain>" +
				"<Domain dom_name='empty.com' displayName='empty.com'/>" +
				"<Domain dom_name='full.com' displayName='full.com'><Hosting/></Domain>" +
				"<Domain dom_name='sub.com' displayName='sub.com'><Hosting/><SubDomain name='blog'/></Domain>" +
				"</Client></dump>");

			// An empty domain gives way to the alias; a domain with content, a subdomain and the
			// www twin of another alias make the alias go.
			Assert.Equal("a.com,full.com,sub.com", names(doc, "//Domain/@dom_name"));
			Assert.Equal("empty.com,x.org", names(doc, "//DomainAlias/@name"));
		}

		[Fact]
		public void ClientsAndDomainsWithoutLimitsGetUnlimitedDefaults()
		{
			XmlDocument doc = validate(
				"<dump><Client login='c'><ClientLimit max_dom='5'/>" +
				"<Domain dom_name='a.com' displayName='a.com'><DomainLimit max_box='2'/><Hosting/></Domain>" +
				"<Domain dom_name='b.com' displayName='b.com'><Hosting/></Domain></Client>" +
				"<Client login='d'><Domain dom_name='c.com' displayName='c.com'><Hosting/></Domain></Client></dump>");

			Assert.Equal("5,-1", names(doc, "//Client/ClientLimit/@max_dom"));
			Assert.Equal("2,-1,-1", names(doc, "//Domain/DomainLimit/@max_box"));
			// The limits come first in their owner, where the restore expects them.
			Assert.Equal("ClientLimit", doc.SelectSingleNode("//Client[@login='d']/*[1]").Name);
			Assert.Equal("DomainLimit", doc.SelectSingleNode("//Domain[@dom_name='b.com']/*[1]").Name);
		}

		/// <summary>
		/// With no whitespace between the elements, the limits element that the validator reads
		/// whole does not take the next element with it: the alias still clashes with the empty
		/// domain, which goes.
		/// </summary>
		[Fact]
		public void ElementsAfterALimitsElementCountWithoutWhitespace()
		{
			XmlDocument doc = validate(
				"<dump><Client login='c'><Domain dom_name='a.com' displayName='a.com'><Hosting/><DomainLimit max_box='2'/>" +
				"<DomainAlias name='x.org'/></Domain><Domain dom_name='x.org' displayName='x.org'/>" +
				"<Domain dom_name='b.com' displayName='b.com'><Hosting/></Domain></Client></dump>", false);

			Assert.Equal("a.com,b.com", names(doc, "//Domain/@dom_name"));
			Assert.Equal("x.org", names(doc, "//DomainAlias/@name"));
			Assert.Equal("2", names(doc, "//Domain[@dom_name='a.com']/DomainLimit/@max_box"));
		}
	}
}

namespace migrmng.Tests
{
	/// <summary>
	/// The IIS jobs that pass through the panel 7.6 transformer and the IIS platform's XSL files,
	/// run in place against the IIS and panel stand-ins.
	/// </summary>
	public class TransformJobTests
	{
		private const string Iis = "{63ABF3F1-DFE5-481b-9B37-1F9EA8515DF7}";
		private readonly string m_dir = Migrmng.NewDumpDirectory();

		private string run(params string[] args)
		{
			return Migrmng.RunIn(m_dir, 0, args);
		}

		private void selectIis()
		{
			run("--deploy-scout", "--host=127.0.0.1", "--system-type=inplace");
			run("--select-platform", "--platform=" + Iis);
		}

		/// <summary>
		/// Extracts the one archive named under the given dump folder (NativeDump, ZalnotorDump)
		/// and returns the folder it went to.
		/// </summary>
		private string extract(string dumpFolder, string archive)
		{
			string[] found = Directory.GetFiles(m_dir, Path.GetFileName(archive), SearchOption.AllDirectories);
			string tgz = Array.Find(found, f => f.Replace('\\', '/').EndsWith(dumpFolder + "/" + archive));
			Assert.True(tgz != null, archive + " not in " + dumpFolder + ": " + string.Join(", ", found));
			string dir = Path.Combine(m_dir, "x" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string output;
			Migrmng.Exec("tar", "xzf \"" + tgz + "\" -C \"" + dir + "\"", out output);
			return dir;
		}

		[Fact]
		public void TransformWritesTheModelAndTheSiteContent()
		{
			selectIis();
			run("--backup", "--nodownload");
			run("--download");
			run("--transform");
			XmlDocument model = new XmlDocument();
			model.Load(Path.Combine(extract("ZalnotorDump", "objects/structure.tgz"), "structure.xml"));
			XmlElement domain = (XmlElement)model.SelectSingleNode("/dump/Client[@login='IISDomains']/Domain");
			Assert.NotNull(domain);
			string site = domain.GetAttribute("dom_name");
			Assert.NotNull(domain.SelectSingleNode("DomainLimit"));
			XmlDocument native = new XmlDocument();
			native.Load(Path.Combine(extract("NativeDump", "objects/structure.tgz"), "structure.xml"));
			Assert.Equal(native.SelectSingleNode("//IISWebServer[@Name='" + site + "']/IpAddress/@Address").Value,
				domain.SelectSingleNode("Hosting/IpAddress/@ip_address").Value);
			Assert.NotNull(domain.SelectSingleNode("Hosting/VirtualDirectory[@name='/' and @path='httpdocs']"));
			// The site's own host header is no alias of itself: the validator drops it.
			Assert.Null(domain.SelectSingleNode("DomainAlias[@name='" + site + "']"));
			string content = extract("ZalnotorDump", "hosting service/" + site + ".tgz");
			Assert.NotEmpty(Directory.GetFiles(Path.Combine(content, "httpdocs")));
		}
	}
}
