/*
 * Creates named mutexes and events through native kernel calls, using a security attribute from
 * SecurityAttribute.Everyone. Each native handle is then wrapped in a managed WaitHandle: the
 * handle the managed object created on construction is disposed and the native one is assigned in
 * its place.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Legacy.Kernel;
using Legacy.WinAPI;

namespace Legacy11
{
    public class WaitHandlers : Legacy.IWaitHandlers
    {
        public System.Threading.Mutex CreateMutex(string mutexName)
        {
            if (mutexName == null || mutexName == string.Empty)
            {
                throw new ArgumentException("mutexName");
            }

            var securityAttr = SecurityAttribute.Everyone();
            var handle = Legacy.Kernel.Mutex.CreateMutex(securityAttr.Handle, false, mutexName);
            // Read right after the native call and before Dispose runs, so the attribute cleanup
            // cannot overwrite the error code.
            var error = Marshal.GetLastWin32Error();
            securityAttr.Dispose();
            // Any error other than 183 yields a wrapped mutex, while 183 closes the native handle
            // and returns null.
            if (error != 183)
            {
                var mutex = new System.Threading.Mutex();
                // Dispose the reserved WaitHandle
                var reservedHandle = mutex.Handle;
                if (reservedHandle != IntPtr.Zero)
                {
                    // Releases the handle the constructor made, so it is not leaked when replaced
                    // below.
                    mutex.SafeWaitHandle.Dispose();
                }
                mutex.Handle = handle;
                return mutex;
            }
            Handle.CloseHandle(handle);
            return null;
        }

        public WaitHandle CreateEvent(string eventName, bool manualReset, bool initialState)
        {
            if (eventName == null || eventName == string.Empty)
            {
                throw new ArgumentException("eventName");
            }

            var securityAttr = SecurityAttribute.Everyone();
            try
            {
                WaitHandle waitHandle;
                if (!manualReset)
                {
                    waitHandle = new AutoResetEvent(initialState);
                }
                else
                {
                    waitHandle = new ManualResetEvent(initialState);
                }
                // Dispose the reserved WaitHandle
                var reservedHandle = waitHandle.Handle;
                if (reservedHandle != IntPtr.Zero)
                {
                    waitHandle.SafeWaitHandle.Dispose();
                }

                var handle = Event.CreateEvent(
                    securityAttr.Handle, manualReset, initialState, eventName);
                waitHandle.Handle = handle;
                return waitHandle;
            }
            finally
            {
                // Freed on every path, including when event construction throws.
                securityAttr.Dispose();
            }
        }
    }
}
