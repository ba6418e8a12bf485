using System;
using System.Threading;

namespace Legacy
{
	/// <summary>
	/// Creates named wait handles that other processes can open (implemented by Legacy11.WaitHandlers).
	/// </summary>
	public interface IWaitHandlers
	{
		System.Threading.Mutex CreateMutex(string mutexName);
		WaitHandle CreateEvent(string eventName, bool manualReset, bool initialState);
	}
}
