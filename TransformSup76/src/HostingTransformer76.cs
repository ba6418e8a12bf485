/*
 * Lays out httpdocs for subdomains whose htype is sub_hst by putting their content in a subfolder
 * of the parent domain's httpdocs, and hands every other subdomain to the base transformer.
 * processSubdomain picks the path. processSubdomainInSubfolder checks the wwwroot attribute, then
 * calls the base processDirectory with httpdocs/wwwroot as the target.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using TransformSup;

namespace TransformSup76
{
	/// <summary>
	/// Use this class for generation of the httpdocs directory structure, based on hosting data,
	/// including subdomains placed in subfolders of the domain.
	/// </summary>
	public class HostingTransformer76 : HostingTransformer, IHostingTransformer
	{
		protected override void processSubdomain(XmlNode subdomainNode, string domainSrcDir, string domainDstDir,
			ArrayList attributedDirs)
		{
			if (subdomainNode == null)
			{
				throw new ArgumentNullException("subdomainNode");
			}

			if (domainSrcDir == null)
			{
				throw new ArgumentNullException("domainSrcDir");
			}

			if(domainDstDir == null)
			{
				throw new ArgumentNullException("domainDstDir");
			}

			XmlAttribute htypeAttr = subdomainNode.Attributes["htype"];
			// Only the exact value "sub_hst" selects the subfolder layout; a missing htype
			// attribute or any other value falls back to the base behaviour.
			if (htypeAttr != null && htypeAttr.Value == "sub_hst")
			{
				processSubdomainInSubfolder(subdomainNode, domainSrcDir, domainDstDir, attributedDirs);
			}
			else
			{
				base.processSubdomain(subdomainNode, domainSrcDir, domainDstDir, attributedDirs);
			}
		}

		private void processSubdomainInSubfolder(XmlNode subdomainNode, string domainSrcDir, 
			string domainDstDir, ArrayList attributedDirs)
		{
			if (subdomainNode == null)
			{
				throw new ArgumentNullException("subdomainNode");
			}

			if (domainSrcDir == null)
			{
				throw new ArgumentNullException("domainSrcDir");
			}

			if(domainDstDir == null)
			{
				throw new ArgumentNullException("domainDstDir");
			}

			// Every child must be subdomain_httpdocs; any other node, including a comment node
			// named "#comment", throws.
			foreach (XmlNode childNode in subdomainNode.ChildNodes)
			{
				string nodeName = childNode.Name;
				if (nodeName == "subdomain_httpdocs")
				{
					// wwwroot is read from the subdomain node, not from the child, and is checked
					// again for each subdomain_httpdocs child.
					XmlAttribute wwwrootAttr = subdomainNode.Attributes["wwwroot"];
					if (wwwrootAttr == null)
					{
						throw new InvalidOperationException(
							"Need wwwroot attribute for subdomain in subfolder");
					}
					string wwwroot = wwwrootAttr.Value;
					if (wwwroot == null || wwwroot == string.Empty)
					{
						throw new InvalidOperationException(
							"Need correct wwwroot attribute for subdomain in subfolder");
					}
					// Example: wwwroot "blog" gives "httpdocs\blog" on Windows, and
					// processDirectory applies it under domainDstDir.
					string httpdocsDestDir = Path.Combine("httpdocs", wwwroot);
					base.processDirectory(domainDstDir, httpdocsDestDir, 
						domainSrcDir, childNode, attributedDirs);
				}
				else
				{
					throw new InvalidOperationException(
						"Unsupported tag <" + childNode.Name + "> for subdomain in subfolder");
				}
			}
		}
	}
}
