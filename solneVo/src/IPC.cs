using System;
using System.Runtime.InteropServices;

namespace solneVo
{
	/// <summary>
	/// Event IPC
	/// </summary>
	public class IPC
    {
		/// <summary>
		/// Results of waiting for an object
		/// </summary>
		public enum Wait
        {
            /// <summary>
            /// Return values of WaitForSingleObject; Failed is 0xFFFFFFFF read as a signed int.
            /// </summary>
            Object      =    (int)0x00000000L,
            Abandoned   =   (int)0x00000080L,
            Failed      =   -1
        }
		/// <summary>
		/// Event modifications
		/// </summary>
		public enum EVENT
        { 
            /// <summary>
            /// Action codes passed to the EventModify call in coredll.
            /// </summary>
            PULSE       = 1,
            RESET       = 2,
            SET         = 3
        }
		public const uint INFINITE = 0xFFFFFFFF;

		/// <summary>
		/// Signals the named event
		/// </summary>
		/// <param name="EventName">Name of the event</param>
		public static void RaiseEvent (string EventName)
		{
			// Opens the named event or creates it as manual-reset and unsignalled; SET leaves it
			// signalled until a waiter resets it.
			IntPtr evH = ShellApi.CreateEvent(IntPtr.Zero, 1/*Manual*/, 0, EventName);
			IPC_Native.EventModify(evH, IPC.EVENT.SET);
			ShellApi.CloseHandle(evH);
		}
		/// <summary>
		/// Waits for the named event without time-out
		/// </summary>
		/// <param name="EventName">Name of the event</param>
		/// <returns>true if the event was signaled</returns>
		public static bool WaitForEvent (string EventName) { return WaitForEvent(EventName, INFINITE); }
		/// <summary>
		/// Waits for the named event
		/// </summary>
		/// <param name="EventName">Name of the event</param>
		/// <param name="msTimeOut">Time-out in milliseconds, 0 waits without time-out</param>
		/// <returns>true if the event was signaled</returns>
		public static bool WaitForEvent (string EventName, uint msTimeOut)
		{
			try
			{
				IntPtr evH = ShellApi.CreateEvent(IntPtr.Zero, 1/*Manual*/, 0, EventName);
				// A time-out of zero is taken as infinite, so there is no way to poll without
				// waiting.
				if (msTimeOut == 0) msTimeOut = INFINITE;
				if (IPC_Native.WaitForSingleObject(evH,msTimeOut) == IPC.Wait.Object)					
				{
					// A manual-reset event stays signalled, so it is reset here or the next wait
					// would return at once.
					IPC_Native.EventModify(evH, IPC.EVENT.RESET);
					return true;
				}
				return false;
			}
			catch(Exception e)
			{
				throw e;
			}
		}
    }

	/// <summary>
	/// Impport functions from native dlls
	/// </summary>
	class IPC_Native
	{
		//Sets the state of an event object to signaled or nonsignaled. It then resets --PULSE
		[DllImport("coredll.dll", SetLastError=true)]
		internal extern static bool EventModify(IntPtr hEvent, solneVo.IPC.EVENT ef);
		//Waits until the specified object is in the signaled state or the time-out interval elapses.
		[DllImport("coredll.dll", SetLastError=true)]
		internal extern static solneVo.IPC.Wait WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);
	}
}
