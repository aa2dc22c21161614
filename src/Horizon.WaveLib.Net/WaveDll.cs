using Horizon.Common.TraceLog;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace Horizon.WaveLib.Net
{
    /// <summary>
    /// Wrapper of WaveDll API
    /// </summary>
    public class WaveDll
    {
        /// <summary>
        /// Returned by Wave.Init on error.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE;

        /// <summary>
        /// Set the value of GetStatus.
        /// </summary>
        public static readonly int TRUE;

        /// <summary>
        /// Set the value of GetStatus
        /// </summary>
        public static readonly int FALSE;

        /// <summary>
        /// Resolved through the Windows DLL search path, which the static constructor adjusts
        /// before the first call.
        /// </summary>
        internal const string WaveDllName = @"wavedll.dll";

        /// <summary>
        /// Useful for testing and debugging. Some test cases use this.
        /// </summary>
        /// <param name="logName">The name of the log which is the prefix of all log entries. Cannot be null.</param>
        /// <param name="logDir">The directory to store the log.</param>
        /// <returns>true if it successfully opens log session.</returns>
        [DllImport(WaveDllName, EntryPoint = "WaveDll_InitLog", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InitLog(string logName, string logDir);

        /// <summary>
        /// Call to setup for all queries. Call before anything else.
        /// </summary>
        /// <returns>Test Wave.INVALID_HANDLE_VALUE for valid handle.</returns>
        [DllImport(WaveDllName, EntryPoint = "WaveDll_Init", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern IntPtr Init();

        /// <summary>
        /// Call to cleanup. No queries will be possible afterward.
        /// </summary>
        /// <param name="waveHandle">Handle</param>
        /// <returns>true if it is successful</returns>
        [DllImport(WaveDllName, EntryPoint = "WaveDll_Exit", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern bool Exit(IntPtr waveHandle);

        /// <summary>
        /// Gets status of a component.
        /// Call Wave.Init first or this does nothing.
        /// </summary>
        /// <param name="waveHandle">Handle</param>
        /// <param name="componentId">ComponentID can be PCoIP, RDP, Blast, or ML.</param>
        /// <param name="buffer">Pointer to buffer of status. Status is defined in PCoIPStatusQuery.h/BlastStatusQuery.h.</param>
        /// <param name="size">Size of status.</param>
        /// <returns>Wave.TRUE or Wave.FALSE</returns>
        [DllImport(WaveDllName, EntryPoint = "WaveDll_GetStatus", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern int GetStatus(IntPtr waveHandle, int componentId, IntPtr buffer, ref int size);

        /// <summary>
        /// Gets data based on request header and data.
        /// Call Wave.Init first or this does nothing.
        /// </summary>
        /// <param name="waveHandle">Handle</param>
        /// <param name="componentId">ComponentID can be PCoIP, RDP, Blast, or ML.</param>
        /// <param name="buffer">Pointer to buffer of data. Data is defined in PCoIPDataQuery.h/BlastDataQuery.h.</param>
        /// <param name="size">Size of data.</param>
        /// <returns>Wave.TRUE or Wave.FALSE</returns>
        [DllImport(WaveDllName, EntryPoint = "WaveDll_GetData", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern int GetData(IntPtr waveHandle, int componentId, IntPtr buffer, ref Int32 size);

        static WaveDll()
        {
            // These are assigned in the static constructor instead of as field initializers, so
            // they are set in the same step that configures the DLL directory.
            INVALID_HANDLE_VALUE = new IntPtr(-1);
            TRUE = 1;
            FALSE = 0;

            // This runs before any extern call in this class binds the DLL, because static
            // initialization happens before the first static method call. If it throws, the type
            // becomes unusable for the rest of the AppDomain, because a failed type initializer is
            // never retried.
            WaveEnvironment.SetDllDirectory();
        }
    }
}
