/*
 * Turns a hosting dump into one tgz archive per domain. ProcessDomains reads a map XML whose
 * domain nodes name source folders. processDomain rebuilds each domain's tree under dstDir:
 * private, subdomains, cgi-bin, httpdocs and other folders come from getShortDstDir. The tree is
 * then packed into the transformed dump directory. processDirectory walks source folders
 * recursively but skips any folder that readDomainDirs found as mapped elsewhere. Each joined path
 * goes through combineInside, so no path from the map can leave its base. Most failures are logged
 * and skipped rather than stopping the run.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

using ForeignMigratorCore;


using ForeignMigratorCore.Logger;

namespace TransformSup
{
	public class HostingTransformer : IHostingTransformer
	{
		/// <summary>
		/// Holds the name of the domain now being processed. getShortDstDir reads it to cut the
		/// domain prefix off private paths, so processDomain sets it before it visits any child.
		/// </summary>
		string m_domainName;
		
		#region IHostingTransformer
		public void ProcessDomains(DumpDescription dumpDesc, string srcDir, string dstDir)
		{
			if(dumpDesc == null)
				throw new ArgumentNullException("dumpDesc");
			if(dstDir == null)
				throw new ArgumentNullException("dstDir");
			if(srcDir == null)
				throw new ArgumentNullException("srcDir");

			// Archives go into the transformed dump directory as one <domain>.tgz each, apart from
			// the dstDir tree they are built from.
			string dstDumpDir = System.IO.Path.Combine(dumpDesc.m_LocalTransformedDumpDirectory, "hosting service/");	
			
			string srcChunkXml = Path.Combine(srcDir, dumpDesc.m_DumpTransformMapFilename);
			string dstDomainsDir = dstDir;
			FileUtils.CreateDirectory(dstDomainsDir, true);

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(srcChunkXml);
			XmlNode root = doc.DocumentElement;
			string currentDomain = string.Empty;
			string domainName;
			string domainDumpName;
			string dumpPath;
			TgzArchive dump;
			foreach(XmlNode node in root.ChildNodes)
			{
				try
				{
					if(node.Name != "domain") continue;
					// This is set before processDomain runs, so the failure message below can name
					// the domain.
					currentDomain = readNameAttribute(node);
					domainName = processDomain(node, srcDir, dstDomainsDir);
					dump = new TgzArchive();
					dumpPath = combineInside(dstDumpDir, domainName + ".tgz");
					domainDumpName = combineInside(dstDomainsDir, domainName);
					dump.CreateTgzArchiveFromDirectory(dumpPath, domainDumpName, false);
				}
				catch(Exception e)
				{
					// A failing domain is logged and skipped, and its archive is not created. The
					// loop then continues with the next domain.
					ForeignMigratorCore.Logger.Logger.IgnoreError(String.Format("Domain {0} content transformation failed", currentDomain), e);
				}
			}
		}
		#endregion IHostingTransformer

		string processDomain(XmlNode domainNode, string srcDir, string dstDir) 
		{
			m_domainName = readNameAttribute(domainNode);
			FileLog.AddRawLog("Begin process domain: " + m_domainName);

			string dstDomainDir = combineInside(dstDir, m_domainName);
			
			// collect information about attributes dirs
			// this dirs should be skipped while dirs tree processing
			ArrayList attributedDirs = readDomainDirs(domainNode);

			FileUtils.CreateDirectory(dstDomainDir);

			// Files from the source folder named after the domain are copied into private before
			// the child nodes place their mapped folders.
			FileUtils.CreateDirectory(Path.Combine(dstDomainDir, "private"));
			FileUtils.CopyDirectoryFiles( combineInside(srcDir, m_domainName), Path.Combine(dstDomainDir, "private") );

			foreach(XmlNode node in domainNode.ChildNodes)
			{
				// Each case label is a literal and so is in the intern pool. IsInterned therefore
				// returns the same value for listed names and null for any other name, which falls
				// to default. A default child whose name getShortDstDir does not know throws out
				// of this method, and ProcessDomains then abandons the whole domain.
				switch ((string.IsInterned(node.Name)))
				{
					case "subdomain": 
						processSubdomain(node, srcDir, dstDomainDir, attributedDirs);
						break;
					case "domain_private_files": 
                        // Only the files of this folder are copied; its subfolders are not walked.
                        processFiles(dstDomainDir, getShortDstDir(node), srcDir, node);
						break;
					default: 
                        processDirectory(dstDomainDir, getShortDstDir(node), srcDir, node, attributedDirs);
						break;
				}
			}

			FileLog.AddRawLog("End process domain: " + m_domainName);

			return m_domainName;
		}

		protected virtual void processSubdomain(XmlNode subdomainNode, string domainSrcDir, string domainDstDir, ArrayList attributedDirs)
		{
			if(subdomainNode == null)
				throw new ArgumentNullException("subdomainNode");
			if(domainSrcDir == null)
				throw new ArgumentNullException("domainSrcDir");
			if(domainDstDir == null)
				throw new ArgumentNullException("domainDstDir");

			string subdomainName = readNameAttribute(subdomainNode);
			// The target is <domain dst>/subdomains/<name>. Each child folder is resolved against
			// the same source root as the domain.
			string dstSubdomainDir = combineInside(Path.Combine(domainDstDir, "subdomains"), subdomainName);
			
			FileUtils.CreateDirectory(dstSubdomainDir);

			foreach(XmlNode node in subdomainNode.ChildNodes)
			{
                processDirectory(dstSubdomainDir, getShortDstDir(node), domainSrcDir, node, attributedDirs);
			}
		}

        string getShortDstDir(XmlNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            switch (node.Name)
            {
                case "domain_cgi_bin": 
                    return "cgi-bin";
                case "domain_error_docs": 
                    return "error_docs";
                case "domain_httpdocs": 
                    return "httpdocs";
                case "domain_httpsdocs": 
                    return "httpsdocs";
                case "domain_private": 
                    // InnerText starts with the domain name and one separator. For example, with
                    // domain example.com, "example.com/backup" gives private/backup.
                    return Path.Combine("private", node.InnerText.Substring(this.m_domainName.Length + 1));
                case "domain_private_files": 
                    return Path.Combine("private", node.InnerText.Substring(this.m_domainName.Length + 1));
                case "web_users_httpdocs": 
                    return Path.Combine("web_users", readNameAttribute(node));
                case "anon_ftp": 
                    return @"anon_ftp\pub";

                case "subdomain_cgi_bin":
                    return "cgi-bin";
                case "subdomain_error_docs":
                    return "error_docs";
                case "subdomain_httpdocs":
                    return "httpdocs";
                case "subdomain_httpsdocs":
                    return "httpsdocs";
                case "subdomain_private":
                    return "private";
                default:
                    throw new InvalidOperationException("Unsupported node.Name value");
            }
        }
		
		protected void processDirectory(string domainDstDir, string dstSubdir, string srcRoot, XmlNode node, ArrayList attributedDirs)
		{
			string srcDir = combineInside(srcRoot, node.InnerText);
			string dstDir = combineInside(domainDstDir, dstSubdir);

            processDirectory(srcRoot, srcDir, dstDir, attributedDirs);
		}

        protected void processDirectory(string srcRoot, string srcDir, string dstDir, ArrayList attributedDirs)
        {
            // This folder's files are copied first, then each child folder is handled recursively.
            processFiles(dstDir, srcDir);
            try
            {
                foreach (string childDir in Directory.GetDirectories(srcDir))
                {
                    try
                    {
                        // Folders named by a mapping node get their own destination, so they are
                        // skipped here to avoid a second copy. This only works when the relative
                        // path matches that node's InnerText exactly.
                        if (attributedDirs.Contains(FileUtils.ReletivePath(srcRoot, childDir))) continue;
                        // Substring drops the parent path and its separator and keeps the child's
                        // own name: srcDir src/a with child src/a/img gives img.
                        processDirectory(srcRoot, childDir, Path.Combine(dstDir, childDir.Substring(srcDir.Length + 1)), attributedDirs);
                    }
                    catch (Exception ex)
                    {
                        // A failing child is logged and its siblings still run. The outer catch
                        // covers a failure to list the folder itself.
                        ForeignMigratorCore.Logger.Logger.IgnoreError("SrcDir = " + srcDir + " DstDir = " + dstDir, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ForeignMigratorCore.Logger.Logger.IgnoreError("SrcDir = " + srcDir + " DstDir = " + dstDir, ex);
            }
        }

        protected void processFiles(string domainDstDir, string dstSubdir, string srcRoot, XmlNode node)
		{
			string srcDir = combineInside(srcRoot, node.InnerText);
			string dstDir = combineInside(domainDstDir, dstSubdir);

			processFiles(dstDir, srcDir);
		}

		protected void processFiles(string dstDir, string srcDir)
		{
			try
			{
				FileUtils.CreateDirectory(dstDir);

				// files
				FileUtils.CopyDirectoryFiles(srcDir, dstDir);
			}
			catch (Exception ex)
			{
				ForeignMigratorCore.Logger.Logger.IgnoreError("SrcDir = " + srcDir + " DstDir = " + dstDir, ex);
			}
		}

		/// <summary>
		/// Returns baseDir joined with relativePath. It throws when the full path escapes baseDir
		/// through ".." or through an absolute relativePath.
		/// </summary>
		private static string combineInside(string baseDir, string relativePath)
		{
			string combined = Path.Combine(baseDir, relativePath);
			// Both full paths end in a separator so that a sibling sharing a prefix is rejected.
			// Base /a/b becomes /a/b/, and /a/bc/ does not start with it. A relativePath of "."
			// gives the base itself and passes.
			string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// The prefix test ignores case.
			if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException("Path '" + relativePath + "' is outside of '" + baseDir + "'");
			return combined;
		}

		protected string readNameAttribute(XmlNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			XmlAttribute attr = (XmlAttribute)node.Attributes.GetNamedItem("name");
			return attr.Value;
		}

		ArrayList readDomainDirs(XmlNode domainNode)
		{	
			if(domainNode == null)
				throw new ArgumentNullException("domainNode");
			// Gathers the InnerText of every mapping node of the domain and of its subdomains;
			// these are the paths processDirectory must not walk into.
			ArrayList list = new ArrayList();
			foreach(XmlNode child in domainNode.ChildNodes)
			{
				switch(string.IsInterned(child.Name))
				{
					case "domain_cgi_bin":
					case "domain_error_docs":
					case "domain_httpdocs":
					case "domain_httpsdocs":
					case "domain_private":
					case "domain_private_files":
					case "web_users_httpdocs":
					case "anon_ftp":
						list.Add(child.InnerText);
						break;
					case "subdomain":
						foreach(XmlNode subdomainСhild in child.ChildNodes)
						{
							switch(string.IsInterned(subdomainСhild.Name))
							{
								case "subdomain_cgi_bin":
								case "subdomain_error_docs":
								case "subdomain_httpdocs":
								case "subdomain_httpsdocs":
								case "subdomain_private":
									list.Add(subdomainСhild.InnerText);
									break;
							}
						}
						break;
				}
			}
			return list;
		}
	}
}
