/*
 * Reads an FTP server node's settings and derives a domain name for it. GetDomainName uses the
 * trimmed ServerComment when it passes the service-domain check or when IDNA conversion leaves it
 * unchanged. Otherwise it takes the first host header from ServerBindings, falling back to the
 * comment when no binding has a host.
 */
using System;
using System.Collections;

namespace IISMigrTool.MigrationManagement.FtpService.FtpServers
{
	/// <summary>
	/// Summary description for CIISFtpServer.
	/// </summary>
	public class CIISFtpServer : BaseObjects.CIISControl, MigrationCore.ManagerCore.FtpCore.FtpServers.IISFtpServer
	{
		private const string SERVER_BINDINGS = "ServerBindings";
		private const string SERVER_COMMENT = "ServerComment";
		private const string m_allowAnonymous = "AllowAnonymous";
		private string m_domainName;

		public string GetDomainName()
		{
			// The result is cached in m_domainName. A comment accepted by the service-domain check
			// is returned without caching, so it is recomputed on every call.
			if (m_domainName == null)
			{
				string comment = GetPropertyValue(SERVER_COMMENT, 0).ToString();
				string serverComment = comment.Trim(' ');
							
				try 
				{
					if (Utilities.IsZalnotorServiceDomainName(serverComment))
					{
						return serverComment;
					}

					if (serverComment == realdev.net.idna.DnsIDNA.toASCII(serverComment)) //без юникода
					{
						m_domainName = serverComment;
					}
					else
					{
						SortedList hosts = this.getHostHeaders();
						if (hosts.Count > 0)
							m_domainName = (string)hosts.GetKey(0);
						else
							m_domainName = serverComment;
					}
				}
				catch (Exception exc) when (exc is realdev.net.idna.IDNAException || exc is ArgumentException)
				{
					try 
					{
						SortedList hosts = this.getHostHeaders();
						if (hosts.Count > 0)
							m_domainName = (string)hosts.GetKey(0);
						else
							m_domainName = serverComment;
					}
					catch
					{
						SortedList hosts = this.getHostHeaders();
						if (hosts.Count > 0)
							m_domainName = (string)hosts.GetKey(0);
						else
							m_domainName = serverComment;
					}
				}
			}

			return m_domainName;
		}

		private SortedList getHostHeaders()
		{
			int bindingCount = GetPropertyValueCollectionCount(SERVER_BINDINGS);

			// SortedList keeps host names in key order, so GetKey(0) is the smallest: bindings
			// ":21:beta" and ":21:alpha" yield alpha.
			SortedList hosts = new SortedList(bindingCount);

			for (int i = 0; i < bindingCount; i++)
			{
				string serverBinding = GetPropertyValue(SERVER_BINDINGS, i).ToString();
				string[] chunks = serverBinding.Split(":".ToCharArray());
				// Empty host parts, as in "ip:21:", are skipped. A binding with fewer than two
				// colons throws here, and a repeated host name is kept only once.
				if (chunks[2].Length != 0 && !hosts.ContainsKey(chunks[2]))
				{
					hosts.Add(chunks[2], null);
				}
			}
			return hosts;
		}

		public CIISFtpServer(MigrationCore.ProviderCore.IISProvider provider, string path) : base(provider, path)
		{
		}

		public MigrationCore.ManagerCore.FtpCore.FtpVirtualDirs.IISFtpVirtualDirs GetFtpVirtualDirs()
		{
			return new MigrationManagement.FtpService.VirtualDirs.CIISFtpVirtualDirs(this.Provider, this.Path);		
		}

		public bool AllowAnonymous
		{
			get
			{
				return (bool)this.GetPropertyValue(m_allowAnonymous, 0);
			}
		}
	}
}
