using System;
using System.Management;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ForeignMigratorCore
{
	/// <summary>
	/// This class only for Windows OS
	/// </summary>
	public class RemoteWinConnection: IDisposable
	{
    // From wnet.h
    const int RESOURCETYPE_DISK       = 0x00000001;
    const int CONNECT_UPDATE_PROFILE  = 0x00000001;
    const int RESOURCE_GLOBALNET      = 0x00000002;
    const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;
    const int NO_ERROR         = 0;
    const int FALSE = 0;

    // From winnetwk.h 
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
        internal struct NETRESOURCE
    {
      public uint dwScope;
      public uint dwType;
      public uint dwDisplayType;
      public uint dwUsage;
      public string lpLocalName;
      public string lpRemoteName;
      public string lpComment;
      public string lpProvider;
    };

	// From winnetwk.h
	[DllImport("Mpr.dll", EntryPoint="WNetAddConnection2A", 
		CallingConvention=CallingConvention.Winapi, SetLastError=true, 
		CharSet=CharSet.Ansi, ExactSpelling=true)]
	internal static extern uint WNetAddConnection2A (ref NETRESOURCE lpNetResource,
		string lpPassword, string lpUserName, int dwFlags);

	// From winnetwk.h
	[DllImport("Mpr.dll", EntryPoint="WNetCancelConnection2A", 
		CallingConvention=CallingConvention.Winapi, SetLastError=true, 
		CharSet=CharSet.Ansi, ExactSpelling=true)]
	internal static extern uint WNetCancelConnection2A (string lpName,
		uint dwFlags, int fForce);

	private ConnectionParameters m_connParams = null;
	private string m_resourceName = null;

	/// <summary>
	/// Connect to target hosts file system
	/// </summary>
	/// <param name="connParams">Conection parameters</param>
		public void ConnectToNetworkResource(ConnectionParameters connParams)
		{
			ConnectToNetworkResource (connParams, null);
		}

	/// <summary>
	/// Connect to target host file system (or in case of defined resource - to
	/// resource)
	/// </summary>
	/// <param name="connParams">Conection parameters</param>
	/// <param name="resourceName">Local resource name</param>
	public void ConnectToNetworkResource(ConnectionParameters connParams, string resourceName)
	{
		if (connParams == null)
			throw new ArgumentNullException ("connParams");

		// With no local name, no drive letter is mapped. The remote name is "\\host" or
		// "\\host\resource", e.g. host "srv" and resource "c$" give "\\srv\c$".
		NETRESOURCE nr = new NETRESOURCE();
		nr.dwType = RESOURCETYPE_DISK;
		nr.lpLocalName = null;
		nr.lpRemoteName = @"\\" + connParams.m_HostName + 
				(resourceName != null ? @"\" + resourceName : "");
		nr.lpProvider = null;
		uint err = 0;
		// A session-credential conflict counts as connected, so state is recorded and a later
		// cancel will also try to remove this name.
		if ((err = WNetAddConnection2A (ref nr, 
				connParams.m_AdminPassword, 
				connParams.m_AdminLogin, 
				CONNECT_UPDATE_PROFILE)) == NO_ERROR ||
			err == ERROR_SESSION_CREDENTIAL_CONFLICT)
		{
			// State is stored only after success. Connected, RemoteName and cancel all depend on
			// it.
			m_connParams = connParams;
			m_resourceName = resourceName;
		}
		else
			throw new Win32Exception ();
	}

	/// <summary>
	/// Disconnect network resource
	/// </summary>
	public void CancelNetworkConnection()
	{
		// Does nothing when not connected, so calling it twice is harmless.
		if (m_connParams == null)
			return;
		// Built exactly as at connect time so the same resource is cancelled.
		string remoteName = @"\\" + m_connParams.m_HostName + 
			(m_resourceName != null ? @"\" + m_resourceName : "");
		uint err = WNetCancelConnection2A (remoteName, 
				CONNECT_UPDATE_PROFILE, FALSE);
		// On failure the state is kept, so Connected stays true and the cancel can be retried.
		if (err != NO_ERROR)
			throw new Win32Exception ();
		m_connParams = null;
		m_resourceName = null;
	}

	/// <summary>
	/// Check whether connection is active
	/// </summary>
	public bool Connected
	{
		get { return m_connParams == null ? false : true; }
	}

	/// <summary>
	/// Get remote connected resource's name
	/// </summary>
	public string RemoteName
	{
		get
		{
			return m_connParams == null ? null : @"\\" + m_connParams.m_HostName + 
				(m_resourceName != null ? @"\" + m_resourceName : "");
		}
	}

	/// <summary>
	/// Disconnect network resource
	/// </summary>
	public void Dispose()
	{
		// Failures are swallowed so Dispose never throws, and the connection may then stay open.
		try { CancelNetworkConnection (); } 
		catch {}
	}
	};
}
