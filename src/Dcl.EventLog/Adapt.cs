/*
 * Declares P/Invoke bindings to a native event log library and to the system tick counter. A
 * caller connects to get a client handle, passes that handle to the size, clear, timeout, read and
 * error calls, and releases native strings and event blocks through the matching free functions.
 * GetLastError turns a failed return code into a readable message, falling back to the bare code.
 */
using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Only static members are declared, so the class is used through its type and never
	/// instantiated.
	/// </summary>
	abstract internal class Adapt
	{
        [DllImport("AdaptEventLog.dll", EntryPoint = "Connect", CharSet = CharSet.Unicode)]
        internal static extern int Connect(string Url, UInt32 clientID, ref System.Int32 client);

        [DllImport("AdaptEventLog.dll", EntryPoint = "Disconnect")]
        internal static extern void Disconnect(Int32 client);

        [DllImport("AdaptEventLog.dll", EntryPoint = "Size")]
        internal static extern int LogSize(Int32 client, out Int32 size);

        [DllImport("AdaptEventLog.dll", EntryPoint = "MaxSize")]
        internal static extern int MaxLogSize(Int32 client, out Int32 size);

        [DllImport("AdaptEventLog.dll", EntryPoint = "Clear")]
        internal static extern int ClearLog(Int32 client);

        [DllImport("AdaptEventLog.dll", EntryPoint = "ClearAll")]
        internal static extern int ClearAll(Int32 client);

        [DllImport("AdaptEventLog.dll", EntryPoint = "FreeString")]
        internal static extern void FreeString([In] IntPtr refStr);

        [DllImport("AdaptEventLog.dll", EntryPoint = "GetEvents")]
        internal static extern int GetEvents(Int32 client, ReadMode mode, ref UInt32 seqNo, out IntPtr refData, ref UInt32 count, ref Int32 size);

        [DllImport("AdaptEventLog.dll", EntryPoint = "SetTimeout")]
        internal static extern int SetTimeout(Int32 client, UInt32 time);

        [DllImport("AdaptEventLog.dll", EntryPoint = "FreeEvents")]
        internal static extern void FreeEvents([In] IntPtr refObj, UInt32 count);

        [DllImport("AdaptEventLog.dll", EntryPoint = "FreeEvent")]
        internal static extern void FreeEvent([In] IntPtr refObj);

        [DllImport("AdaptEventLog.dll", EntryPoint = "GetFloat")]
        internal static extern int GetFloat([In] IntPtr refData, out float result);

        [DllImport("AdaptEventLog.dll", EntryPoint = "GetLastErrorInfo")]
        internal static extern int GetLastErrorInfo(Int32 client, ref IntPtr refName);

        [DllImport("AdaptEventLog.dll", EntryPoint = "GetAttribute", CharSet = CharSet.Unicode)]
        internal static extern int GetAttribute(string url, string name, ref IntPtr refValue);


        /// <summary>
        /// GetTickCount returns milliseconds as a UInt32, so it wraps to zero after about 49.7
        /// days.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetTickCount")]
        private static extern UInt32 GetTickCount();


        /// <summary>
        /// Picks up the last error code and associated RobAPI error string
        /// </summary>
        /// <param name="client">
        /// The ID number of the client
        /// </param>
        /// <param name="hRes">
        /// The RobAPI error code
        /// </param>
        /// <returns>
        /// An end-user readable English language error message embedding
        /// the associated error code
        /// </returns>
        internal static string GetLastError(System.Int32 client, System.Int32 hRes)
        {
            // Fallback text, for example hRes -5 gives "RobAPI return code: -5", returned if the
            // native lookup fails or throws.
            string ret = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                IntPtr hString = new System.IntPtr(0);
                int hResult = GetLastErrorInfo(client, ref hString);
                if (hResult >= 0)
                {
					// The text is copied before FreeString runs, because the pointer is invalid
					// once freed.
					ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(hString);                    
					FreeString(hString);
                }
            }
            catch (System.Exception)
            {}
            return ret;
        }


        /*=========================
         * Internal Adapt properties
         */

        /// <summary>
        /// Gets the number of milliseconds elapsed since the system was started,
        /// from the .NET Compact API
        /// </summary>
        internal static UInt32 TickCount
        {
            get
            {
                return GetTickCount();
            }
        }
    }
}
