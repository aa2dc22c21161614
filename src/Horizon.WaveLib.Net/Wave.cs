using Horizon.Common.TraceLog;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Horizon.WaveLib.Net
{
    /// <summary>
    /// Wave.cs serves as a C# wrapper around the WaveDll library.
    /// This library can be used to collect performance data about
    /// the Blast session, including audio, video, clipboard, etc.
    /// </summary>
    public class Wave
    {
        private IntPtr waveHandle = WaveDll.INVALID_HANDLE_VALUE;

        #region Enum
        // Wave Command ID available
        public enum WaveCommandID
        {
            // Generic command. Should always be there
            GENERIC_GET_STATUS = 0,  // existing command used for getting protocol server status data
            /// <summary>
            /// The numeric values must match the native command IDs, because they are passed to the
            /// native library as ints.
            /// </summary>
            GENERIC_GET_DATA = 1,   // same as above, used to get string data of the sessions like Clipboard, USB and all other future string datas
            GENERIC_SET_DATA = 2,

            // Blast command - command range for Blast commands
            BLAST_CONNECT = 2 << 11, // to explicitly connect agent to the broker
            /// <summary>
            /// Blast commands are numbered upward from 2 &lt;&lt; 11 = 4096, so BLAST_DISCONNECT is
            /// 4100.
            /// </summary>
            BLAST_TOGGLE_WATERMARK = BLAST_CONNECT + 1,
            BLAST_SET_SAFEMODE = BLAST_CONNECT + 2,
            BLAST_RE_ATTACH = BLAST_CONNECT + 3,
            BLAST_DISCONNECT = BLAST_CONNECT + 4,

            // SVGADevTap command - command range for SVGADevTap commands
            SVGADEVTAP_GENERIC = 2 << 12,
        };

        // Wave Component ID available
        public enum WaveComponentID
        {
            // Invalid component. Will not be used but just for referencing
            GENERIC_INVALID = -1,

            // Generic component. Should always be there
            GENERIC_CLIENT_OVERRIDE = 0,

            // Blast components
            BLAST_AGENT_PROVIDER = 2 << 11,
            /// <summary>
            /// Agent component IDs follow 4096 in order. BLAST_AGENT_VNCSESSION is 4100,
            /// BLAST_AGENT_VNCENCODER is 4101, BLAST_AGENT_CONFIG is 4106, BLAST_AGENT_TRANSPORT is
            /// 4107 and BLAST_AGENT_DISPLAY is 4108.
            /// </summary>
            BLAST_AGENT_VIDEOPRODUCER = BLAST_AGENT_PROVIDER + 1,
            BLAST_AGENT_AUDIOPRODUCER = BLAST_AGENT_PROVIDER + 2,
            BLAST_AGENT_INPUTMGR = BLAST_AGENT_PROVIDER + 3,
            BLAST_AGENT_VNCSESSION = BLAST_AGENT_PROVIDER + 4,
            BLAST_AGENT_VNCENCODER = BLAST_AGENT_PROVIDER + 5,
            BLAST_AGENT_GENERAL = BLAST_AGENT_PROVIDER + 6,
            BLAST_AGENT_REGKEY = BLAST_AGENT_PROVIDER + 7,
            BLAST_AGENT_SERVICE = BLAST_AGENT_PROVIDER + 8,
            BLAST_AGENT_WAUTHMANAGER = BLAST_AGENT_PROVIDER + 9,

            // Newly added status
            BLAST_AGENT_CONFIG = BLAST_AGENT_PROVIDER + 10,
            BLAST_AGENT_TRANSPORT = BLAST_AGENT_PROVIDER + 11,
            BLAST_AGENT_DISPLAY = BLAST_AGENT_PROVIDER + 12,

            // Blast client component
            BLAST_CLIENT_WINDOWS = BLAST_AGENT_PROVIDER + (1 << 8),
            /// <summary>
            /// Client components are spaced 256 apart: Windows is 4352, macOS 4608, Android 4864,
            /// iOS 5120 and Linux 5376, all below SVGADEVTAP at 2 &lt;&lt; 12 = 8192.
            /// </summary>
            BLAST_CLIENT_MACOS = BLAST_CLIENT_WINDOWS + (1 << 8),
            BLAST_CLIENT_ANDROID = BLAST_CLIENT_MACOS + (1 << 8),
            BLAST_CLIENT_IOS = BLAST_CLIENT_ANDROID + (1 << 8),
            BLAST_CLIENT_LINUX = BLAST_CLIENT_IOS + (1 << 8),

            // SVGADevTap component
            SVGADEVTAP = 2 << 12,
        };

        /// <summary>
        /// Note:
        /// Some marshaled types, such as Boolean, are treated differently by platform invoke and COM interop.
        /// Platform invoke, by default, marshals a 4-byte Windows BOOL type to .NET Framework type Boolean,
        /// and marshals a 4-byte array as an array of .NET Framework types Boolean. 
        /// However, COM interop marshals a 4-byte Windows BOOL type as a 2-byte VARIANT_BOOL type. 
        /// This means you will need to use the MarshalAs Attribute to specify how the Boolean type is marshaled in structures. 
        /// See System.Boolean Type for info.
        /// </summary>
        #endregion

        #region Structures
        /// <summary>
        /// Performance statistics common to all protocols
        /// 
        /// This structure is fixed design regardless of any supported components
        /// When it is exposed or unexposed, corresponding Wave codes need to be rebuilt
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WaveQueryHeader
        {
            // MarshalAs is needed to maintain cross-version compatibility of Wave structures.
            // LayoutKind.Sequential preserves the structure size at runtime,
            // While the MarshalAs is simply documentation of machine (C++) size of the structure.
            [MarshalAs(UnmanagedType.I4)] public WaveComponentID component;
            /// <summary>
            /// With Pack = 1 and four 4-byte fields the header is 16 bytes. Every status struct
            /// starts with it, so any change here shifts every field that follows.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)] public WaveCommandID command;
            [MarshalAs(UnmanagedType.U4)] public UInt32 size;
            [MarshalAs(UnmanagedType.U4)] public UInt32 session;
        };

        /// <summary>
        /// Header of a data query
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WaveDataQueryHeader
        {
            private WaveQueryHeader header;
            /// <summary>
            /// The native layout is a header, a pointer, then a size. The pointer is 4 or 8 bytes
            /// depending on the process bitness, so the size of this struct changes between x86 and
            /// x64.
            /// </summary>
            [MarshalAs(UnmanagedType.LPArray)] private IntPtr data;
            private UInt32 size;
        };

        /// <summary>
        /// Status of the persistent config data
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BlastPersistentConfigStatus
        {
            public WaveQueryHeader header;
            [MarshalAs(UnmanagedType.U4)] public UInt32 dataSize;
            [MarshalAs(UnmanagedType.U4)] public UInt32 serialNumber;
        };

        /// <summary>
        /// One element of the persistent config data
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BlastPersistentConfigElement
        {
            [MarshalAs(UnmanagedType.U4)] public UInt32 id;
            [MarshalAs(UnmanagedType.U4)] public UInt32 data;
            /// <summary>
            /// LPStr fields are marshaled as pointers to ANSI strings, so the struct holds pointers
            /// and not inline text.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public String key;
            [MarshalAs(UnmanagedType.LPStr)] public String value;
        };

        /// <summary>
        /// Blast session statistics
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BlastVNCSessionStatus
        {
            // Generic component. Should always be there
            public WaveQueryHeader header;
            /// <summary>
            /// With Pack = 1 there is no padding, so the doubles follow the 16-byte header and
            /// 8-byte flags directly.
            /// </summary>
            public UInt64 statusFlags;

            // Bandwidth and capacity
            public double bandwidthBytesPerSecond;

            // Connectivity
            public double rttSeconds;
            public double packetLossPercent;
        };

        /// <summary>
        /// Encoder statistics
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BlastVNCEncoderStatus
        {
            // Generic component. Should always be there
            public WaveQueryHeader header;
            public UInt64 statusFlags;

            /// <summary>
            /// ByValTStr with SizeConst 64 stores the name inline in the struct, as a fixed
            /// 64-character buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String encoderName;
            /// <summary>
            /// This field has to stay even though it is deprecated, because removing it would move
            /// every field after it.
            /// </summary>
            public UInt32 audioOn; // deprecated
            public double rttSeconds;

            // server->client
            public double bandwidth;

            // server -> client sustained proper of bandwidth
            public double throughput;

            // network latency reported by PCoIP in server->client direction
            public double frameInterval;

            // Scrape rate in server->client direction from the Horizon desktop application
            public double frameBufferChangeInterval;

            // Client-requested FB refresh in the client -> server direction
            public double pollInterval;
            /// <summary>
            /// UnmanagedType.Bool marshals as a 4-byte BOOL, which matches the native size.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool audioStarted;
        };

        /// <summary>
        /// Transport status
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BlastTransportStatus
        {
            // Generic component. Should always be there
            public WaveQueryHeader header;
            public UInt64 statusFlags;
            public UInt32 brokerProtocol;
            public UInt32 primaryProtocol;
            public UInt32 secondaryProtocol;
            /// <summary>
            /// The ports are signed while the protocol fields are unsigned, and both must match the
            /// native field types.
            /// </summary>
            public Int32 clientFacingPort;
            public Int32 startPort;
            public Int32 endPort;
        };

        /// <summary>
        /// Display status
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BlastDisplayStatus
        {
            public WaveQueryHeader header;
            public UInt64 statusFlags;

            /// <summary>
            /// Both screen strings are fixed 100-character inline buffers, and each one is followed
            /// by its own count.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public String currentScreens;
            public UInt32 currentNrScreens;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public String requestedScreens;
            public UInt32 requestedNrScreens;
        };
        #endregion

        #region Method
        /// <summary>
        /// Open one session instance to Wave library for getting status or sending commands
        /// !!Need to be called explicitly before other Wave methods, available once per process
        /// <returns>
        /// True if Wave session is opened
        /// Otherwise false
        /// </returns>
        /// Exception:
        /// DllNotFoundException. It is due to some kind of environment setup problem on the machine.
        /// Most likely it is being triggered by test code running in a different folder
        /// which can not locate Wave library in Program Files\EvteTo by default
        /// </summary>
        public bool OpenWave()
        {
            // Initialize log before instantiating WaveDll
            // This allows internal WaveDll logging. 
            // However, the log directory must be resolved at this point.
            var bInitLog = WaveDll.InitLog("horizon-Wave-PerfTracker", TraceLog.GetHorizonUserTempFolder());
            // A logging failure only produces a warning, and opening the session continues.
            if (!bInitLog)
            {
                TraceLog.TraceWarning("Failed to initialize Wave log");
            }

            // The first P/Invoke call runs WaveDll's static constructor, which sets the DLL search
            // directory. A missing DLL surfaces here as DllNotFoundException.
            try
            {
                // Open wave handle first
                waveHandle = WaveDll.Init();

                // Init reports failure as -1, not as zero.
                if (waveHandle != WaveDll.INVALID_HANDLE_VALUE)
                {
                    return true;
                }

                return false;
            }
            catch (DllNotFoundException e)
            {
                // Horizon Agent is not installed, which means wavedll.dll is not found.
                waveHandle = WaveDll.INVALID_HANDLE_VALUE;
                TraceLog.TraceException(e);
            }

            return false;
        }

        /// <summary>
        /// Close Wave library when done
        /// <returns>
        /// True if Wave closed successfully or already closed
        /// Otherwise false
        /// </returns>
        /// </summary>
        public bool CloseWave()
        {
            // Closing when no handle is open counts as success.
            bool bret = true;

            // Only try to close handle if it is valid
            if (waveHandle != WaveDll.INVALID_HANDLE_VALUE)
            {
                bret = WaveDll.Exit(waveHandle);

                TraceLog.TraceDebug("CloseWave: result is {0}, current wave handle is {1}", bret, waveHandle);
                // The handle is cleared only on success, so a failed Exit can be retried with the
                // same handle.
                if (bret)
                {
                    // After this call, handle value will be invalid
                    waveHandle = WaveDll.INVALID_HANDLE_VALUE;
                }
            }

            return bret;
        }

        /// <summary>
        /// Generic method definition to call Wave GetStatus function
        /// It allocates memory for the return struct and then parses 
        /// the outcome into the target struct instance
        /// </summary>
        internal bool GetWaveStatus<T>(WaveComponentID component, ref T data) where T: struct
        {
            // Any exception, including a failure to allocate, is logged and reported as false.
            bool bret = false;
            IntPtr statusPtr = IntPtr.Zero;

            try
            {
                // The buffer size is the managed marshaled size of T, passed by ref so the native
                // side can compare it against its own structure.
                int structureSize = Marshal.SizeOf(typeof(T));

                statusPtr = Marshal.AllocHGlobal(structureSize);

                // Nonzero means success. The struct is read back only in that case; on failure,
                // data is left unchanged.
                if (WaveDll.GetStatus(waveHandle, (int)component, statusPtr, ref structureSize) != WaveDll.FALSE)
                {
                    data = (T)Marshal.PtrToStructure(statusPtr, typeof(T));
                    bret = true;
                }
                else
                {
                    // Works because GetStatus is declared with SetLastError = true.
                    TraceLog.Write("Failed to get wave status for {0}: Last error {1}", typeof(T).Name, Marshal.GetLastWin32Error());
                }
            }
            catch (Exception e)
            {
                TraceLog.TraceException(e);
            }
            finally
            {
                // FreeHGlobal ignores IntPtr.Zero, so this is harmless when allocation never
                // happened.
                Marshal.FreeHGlobal(statusPtr);
            }

            return bret;
        }

        /// <summary>
        /// Generic method definition to call Wave GetData function
        /// </summary>
        public bool GetWaveData(WaveComponentID component, IntPtr data, ref Int32 size)
        {
            bool bret = false;

            try
            {
                // The caller owns the data buffer and its size. Size is passed by ref and may be
                // updated by the native call.
                if (WaveDll.GetData(waveHandle, (int)component, data, ref size) != WaveDll.FALSE)
                {
                    bret = true;
                }
                else
                {
                    TraceLog.Write("Faild to get wave data for {0}: Last error {1}", component.ToString(), Marshal.GetLastWin32Error());
                }
            }
            catch (Exception e)
            {
                TraceLog.TraceException(e);
            }

            return bret;
        }
        #endregion

        #region Wrapper

        /// <summary>
        /// Wrapper to call GetStatus for BlastVNCSessionStatus
        /// </summary>
        public bool GetSessionStatus(ref BlastVNCSessionStatus status)
        {
            // Each wrapper pairs a component ID with its matching struct. A mismatch would give a
            // size that does not fit what the native side returns.
            return GetWaveStatus(WaveComponentID.BLAST_AGENT_VNCSESSION, ref status);
        }

        /// <summary>
        /// Wrapper to call GetStatus for BlastVNCEncoderStatus
        /// </summary>
        public bool GetEncoderStatus(ref BlastVNCEncoderStatus status)
        {
            return GetWaveStatus(WaveComponentID.BLAST_AGENT_VNCENCODER, ref status);
        }

        /// <summary>
        /// Wrapper to call GetStatus for BlastTransportStatus
        /// </summary>
        public bool GetTransportStatus(ref BlastTransportStatus status)
        {
            return GetWaveStatus(WaveComponentID.BLAST_AGENT_TRANSPORT, ref status);
        }

        /// <summary>
        /// Wrapper to call GetStatus for BlastPersistentConfigStatus
        /// </summary>
        public bool GetConfigStatus(ref BlastPersistentConfigStatus status)
        {
            return GetWaveStatus(WaveComponentID.BLAST_AGENT_CONFIG, ref status);
        }

        /// <summary>
        /// Wrapper to call GetStatus for BlastDisplayStatus
        /// </summary>
        public bool GetDisplayStatus(ref BlastDisplayStatus status)
        {
            return GetWaveStatus(WaveComponentID.BLAST_AGENT_DISPLAY, ref status);
        }
        #endregion
    }
}
