/*
 * Wraps one web site. It hands out the site's virtual directories and filters, and works out its
 * domain name and aliases from the ServerComment and ServerBindings properties. Bindings are read
 * as colon-separated text whose third field is the host header. GetDomainName caches its answer in
 * a field, while aliases are worked out again on each call.
 */
namespace IISMigrTool.MigrationManagement.WebService.WebServers
{
  using System;
  using System.Collections;
  using IISMigrTool.MigrationCore.BaseCore;
  using IISMigrTool.MigrationCore.ProviderCore;
  using IISMigrTool.MigrationManagement.BaseObjects;
  using IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers;

	public  class CIISWebServer: IISMigrTool.MigrationManagement.BaseObjects.CIISControl, IISMigrTool.MigrationCore.ManagerCore.WebCore.WebServers.IISWebServer
  { 
    private const  string FILTERS_PATH = "/Filters";
	private const  string m_serverComment = "ServerComment";
	private const  string m_serverBindings = "ServerBindings";
	/// <summary>
	/// Cached result of GetDomainName; null means it has not been computed yet.
	/// </summary>
	private string m_domainName;

    public CIISWebServer(IISProvider provider, String path):base(provider, path) {}

		public IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDirs GetWebVirtualDirs ()
		{
			return new IISMigrTool.MigrationManagement.WebService.VirtualDirs.CIISWebVirtualDirs( Provider, Path );
		}

		/// <summary>
		/// Returns the first child that enumeration yields, and falls back to index 0 only if there
		/// is none. The cast requires the container to be IEnumerable.
		/// </summary>
		public IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDir GetRoot ()
		{
			IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDirs virtualDirs = new IISMigrTool.MigrationManagement.WebService.VirtualDirs.CIISWebVirtualDirs( Provider, Path );
			foreach (IISMigrTool.MigrationCore.ManagerCore.WebCore.WebVirtualDirs.IISWebVirtualDir virtualDir in (IEnumerable)virtualDirs)
			{
				return virtualDir;
			}
			return virtualDirs.GetWebVirtualDir(0);
		}

		public IISMigrTool.MigrationCore.ManagerCore.WebCore.Filters.IISFilters GetFilters ()
		{
			return new IISMigrTool.MigrationManagement.WebService.Filters.CIISFilters( Provider, Path + FILTERS_PATH );
		}

		public  string GetDomainName (  ) 
		{
		if (m_domainName == null)
		{
		// This runs outside the try, so a failure reading ServerComment, or a null value,
		// propagates to the caller.
		string res = GetPropertyValue(m_serverComment,0).ToString();
		char[] charsToTrim = {' '};
		string serverComment = res.Trim(charsToTrim);
		
		string punycodeDomain = null;
		
		try {
			// This early return skips the cache, so the check runs again on every call.
			if (Utilities.IsZalnotorServiceDomainName(serverComment)) 
				return serverComment;
	
			// Converts the comment to its ASCII form; if that changes nothing, the comment is
			// already a plain ASCII name and is used directly.
			punycodeDomain = realdev.net.idna.DnsIDNA.toASCII(serverComment);
	
			if(serverComment == punycodeDomain)
				m_domainName = serverComment;
			else
			{
			// Otherwise the first host header in sorted order is taken, falling back to the
			// comment itself when the site has no host headers.
			SortedList hostHeaders = getHostHeaders();
			if(hostHeaders.Count > 0)
				m_domainName = (string)hostHeaders.GetKey(0);
			else
				m_domainName = serverComment; // looks like parked domain
			}
		} 
		catch(Exception exc) when (exc is realdev.net.idna.IDNAException || exc is ArgumentException) {
			// Conversion errors take the same host-header fallback. If reading the headers fails
			// here, it is tried once more, and a second failure propagates.
			try
			{ 
			SortedList hostHeaders = getHostHeaders();
			if(hostHeaders.Count > 0)
				m_domainName = (string)hostHeaders.GetKey(0);
			else
				m_domainName = serverComment;
			}
			catch(Exception)
			{
			SortedList hostHeaders = getHostHeaders();
			if(hostHeaders.Count > 0)
				m_domainName = (string)hostHeaders.GetKey(0);
			else
				m_domainName = serverComment;
			}
		}
		}
		
		return m_domainName;
		}

			private System.Collections.SortedList getHostHeaders()
			{
			int bindningsCount = GetPropertyValueCollectionCount(m_serverBindings);
			// Keys are host headers and values are null, so the list works as a sorted set.
			SortedList hostHeaders = new SortedList(bindningsCount);
			for(int i = 0; i < bindningsCount; i++) 
			{
				string binding = GetPropertyValue(m_serverBindings,i).ToString();
				string [] bindingParse = binding.Split(":".ToCharArray());
				if(bindingParse[2].Length > 0 && !hostHeaders.ContainsKey(bindingParse[2])) 
				{
					hostHeaders.Add(bindingParse[2], null);
				}
			}
			return hostHeaders;
			}

		public  string[] GetDomainAliases (  ) 
		
		 {
		 	int bindningsCount = GetPropertyValueCollectionCount(m_serverBindings);
		 	// Unlike getHostHeaders, this keeps binding order and repeats, and drops only empty
		 	// host headers.
		 	System.Collections.ArrayList hostHeaders = new System.Collections.ArrayList(bindningsCount);
            for (int i = 0; i < bindningsCount; i++)
            {
                string binding = GetPropertyValue(m_serverBindings, i).ToString();
                string[] bindingParse = binding.Split(":".ToCharArray());
                if (bindingParse[2].Length > 0)
                {
                    hostHeaders.Add(bindingParse[2]);
                }
            }
            return (string[])hostHeaders.ToArray(typeof(String));
        }
  }
}
