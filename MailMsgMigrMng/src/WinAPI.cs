using System;
using System.IO;
using System.Threading;

namespace MailMsgMigrMng
{
	/// <summary>
	/// Named events another process can set. On Windows the event is a kernel event that everyone
	/// may open (Legacy11.WaitHandlers). Mono's named events do not cross processes, so there a
	/// flag file of the same name in the temporary directory stands for it: the event counts as set
	/// when the file was written after this process started (in any of its application domains).
	/// </summary>
	public class WinAPI
	{
		private static readonly DateTime m_processStarted = System.Diagnostics.Process.GetCurrentProcess().StartTime.ToUniversalTime();

		public static bool IsWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		public static ManualResetEvent CreateManualResetEvent(string name, bool initialState)
		{
			if (IsWindows)
				return (ManualResetEvent)new Legacy11.WaitHandlers().CreateEvent(name, true, initialState);
			return new ManualResetEvent(initialState);
		}

		public static bool IsEventFileSet(string name)
		{
			string file = Path.Combine(Path.GetTempPath(), name);
			return !IsWindows && File.Exists(file) && File.GetLastWriteTimeUtc(file) >= m_processStarted;
		}

		public static void SetEventFile(string name)
		{
			if (!IsWindows)
				File.WriteAllText(Path.Combine(Path.GetTempPath(), name), DateTime.UtcNow.ToString("o"));
		}
	}
}
