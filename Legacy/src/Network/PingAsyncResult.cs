/*
 * Runs one asynchronous ICMP echo behind IAsyncResult. The constructor sends the echo with
 * IcmpSendEcho2, which signals a manual-reset event when done. A one-shot thread-pool wait on that
 * event then unregisters itself and calls the caller's callback. PingResult parses the reply from
 * an unmanaged buffer, and Close frees that buffer, so read the result before calling Close.
 */
using System;
using System.Threading;
using System.Net;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

namespace Legacy.Network
{
	internal class PingAsyncResult : IAsyncResult
	{
		IntPtr m_icmpHandle;
		ICMP_ECHO_REPLY m_icmpReply;
		IntPtr m_replyBuffer;
		ICMP_OPTIONS m_icmpOptions;
		RegisteredWaitHandle m_regHandle = null;
		AsyncCallback m_requestCallback;
		ManualResetEvent m_event = null;
		object m_state = null;

		public PingAsyncResult(IPAddress IP, AsyncCallback requestCallback, object AsyncState, uint TimeOut)
		{
			m_state = AsyncState;
			m_requestCallback = requestCallback;

			beginPing(IP, TimeOut);
		}


		public object AsyncState
		{
			get { return m_state; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return m_event; }
		}

		public bool CompletedSynchronously
		{
			get { return false; }
		}

		public bool IsCompleted
		{
			// Polls the event with a zero timeout, without blocking.
			get { return m_event.WaitOne(0, false); }
		}

		private void beginPing(IPAddress IP, uint TimeOut)
		{
			if (IP == null)
				throw new ArgumentNullException("IP");

			// Frees any earlier handle, event and buffer; because Close zeroes m_replyBuffer, the
			// check below always allocates a new one.
			Close();

			m_event = new ManualResetEvent(false);
			m_icmpReply = new ICMP_ECHO_REPLY();
			// This status is nonzero, so PingResult reports failure unless a reply overwrites the
			// buffer.
			m_icmpReply.Status = 11050;

			m_icmpOptions = new ICMP_OPTIONS();

			m_icmpHandle = IpHlpApi.IcmpCreateFile();
			Winbase.IsValidHandle(m_icmpHandle, true);

			// Reads the four address bytes in machine order, so the network-order bytes reach the
			// API unchanged.
			int intAddress = BitConverter.ToInt32(IP.GetAddressBytes(), 0);
						
			string Data = "x";
			m_icmpOptions.Ttl = 255;

			if (m_replyBuffer == IntPtr.Zero)
				m_replyBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(m_icmpReply));

			Marshal.StructureToPtr(m_icmpReply, m_replyBuffer, false);

			int Result = (int)IpHlpApi.IcmpSendEcho2(
				m_icmpHandle,
				m_event.Handle,
				IntPtr.Zero,
				IntPtr.Zero,
				intAddress,
				Data,
				(short)Data.Length,
				ref m_icmpOptions,
				m_replyBuffer,
				(uint)Marshal.SizeOf(m_icmpReply),
				TimeOut);

			// 997 (ERROR_IO_PENDING) is expected for an asynchronous request
			if (Result == 0)
			{
				int LastError = Marshal.GetLastWin32Error();

				if (LastError != 997)
				{
					Close();
					throw new Win32Exception(LastError);
				}
			}

			// RegisterWaitForSingleObject() also checks if WaitHandle != null. If
			// it is not, then an exception will be thrown.
			m_regHandle = ThreadPool.RegisterWaitForSingleObject(this.m_event, new WaitOrTimerCallback(this.waitProc), null, -1, true);
		}

		public bool PingResult(out int IpStatus)
		{
			// Parse ICMP_ECHO_REPLY
			IpHlpApi.IcmpParseReplies(m_replyBuffer, (uint)Marshal.SizeOf(m_icmpReply));
			// Reads the reply back from the buffer so that Status holds the value the API wrote.
			m_icmpReply = (ICMP_ECHO_REPLY)Marshal.PtrToStructure(m_replyBuffer, typeof(ICMP_ECHO_REPLY));

			IpStatus = m_icmpReply.Status;

			return IpStatus == 0;
		}

		/// <summary>
		/// Runs on a thread-pool thread once the event is signaled; the wait has no timeout, so
		/// timedOut stays false.
		/// </summary>
		private void waitProc(Object state, bool timedOut)
		{
			if (m_regHandle != null)
				m_regHandle.Unregister(m_event);

			m_regHandle = null;
			
			if (m_requestCallback != null)
				m_requestCallback(this);
		}

		public void Close()
		{
			if (Winbase.IsValidHandle(m_icmpHandle))
				IpHlpApi.IcmpCloseHandle(m_icmpHandle);

			m_icmpHandle = IntPtr.Zero;

			if (m_event != null)
				m_event.Close();

			m_event = null;

			if (m_replyBuffer != IntPtr.Zero)
				Marshal.FreeHGlobal(m_replyBuffer);

			m_replyBuffer = IntPtr.Zero;
		}
	}
}
