using System;
using System.ComponentModel;

namespace Horizon.Agent.Performance
{
    using Horizon.Agent.Performance.Utility;

    /// <summary>
    /// Application session type (pcoip_app mode).
    /// </summary>
    public enum SessionTypes
    {
        /// <summary>
        /// No Type.
        /// </summary>
        [Description("Unknown")]
        None,

        /// <summary>
        /// Desktop:pcoip_desktop mode.
        /// </summary>
        [Description("Desktop")]
        [EnumKey("DESKTOP", IgnoreCase = true)]
        Desktop,

        /// <summary>
        /// Application:pcoip_app mode.
        /// </summary>
        [Description("Application")]
        [EnumKey("APPLICATION", IgnoreCase = true)]
        Application,
    }

    /// <summary>
    /// ClientTypes
    /// </summary>
    public enum ClientTypes
    {
        /// <summary>
        /// None.
        /// </summary>
        [Description("Unknown")]
        None,

        /// <summary>
        /// Windows.
        /// </summary>
        [Description("Windows")]
        [EnumKey("Windows", IgnoreCase = true)]
        Windows,

        /// <summary>
        /// Mac OSX.
        /// </summary>
        [Description("Macos")]
        [EnumKey("Mac", IgnoreCase = true)]
        Macos,

        /// <summary>
        /// Linux.
        /// </summary>
        [Description("Linux")]
        [EnumKey("Linux", IgnoreCase = true)]
        Linux,

        /// <summary>
        /// Android.
        /// </summary>
        [Description("Android")]
        [EnumKey("Android", IgnoreCase = true)]
        Android,

        /// <summary>
        /// iOS [NOT USED]
        /// </summary>
        [Description("iOS")]
        [EnumKey("iOS", IgnoreCase = true)]
        iOS,

        /// <summary>
        /// Web Client [LEGACY] [Blast client]
        /// </summary>
        [Description("Web Client")]
        [EnumKey("webclient", IgnoreCase = true)]
        WebClient,

        /// <summary>
        /// HTML Access [Blast client]
        /// </summary>
        [Description("HTML Access")]
        [EnumKey("htmlaccess", IgnoreCase = true)]
        HtmlAccess,

        /// <summary>
        /// Chrome ARC++ [Blast client]
        /// </summary>
        [Description("Chrome ARC++")]
        [EnumKey("Chrome ARC++", IgnoreCase = true)]
        ChromeARC,

        /// <summary>
        /// Chrome Native [Blast client]
        /// </summary>
        [Description("Chrome Native")]
        [EnumKey("Chrome Native", IgnoreCase = true)]
        ChromeNative,
    }

    /// <summary>
    /// GatewayLocationTypes
    /// </summary>
    public enum GatewayLocationTypes
    {
        /// <summary>
        /// Has no Description or EnumKey, unlike the None value of the other enums.
        /// </summary>
        None,

        /// <summary>
        /// internal
        /// </summary>
        [Description("Internal")]
        [EnumKey("Internal", IgnoreCase = true)]
        Internal,
        
        /// <summary>
        /// external
        /// </summary>
        [Description("External")]
        [EnumKey("External", IgnoreCase = true)]
        External,
    }

    /// <summary>
    /// TransportTypes
    /// </summary>
    public enum TransportTypes
    {
        /// <summary>
        /// None.
        /// </summary>
        [Description("Unknown")]
        None,

        /// <summary>
        /// TCP.
        /// </summary>
        [Description("TCP")]
        [EnumKey("TCP", IgnoreCase = true)]
        TCP,

        /// <summary>
        /// UDP.
        /// </summary>
        [Description("UDP")]
        [EnumKey("UDP", IgnoreCase = true)]
        UDP,

        /// <summary>
        /// TCP + UDP.
        /// </summary>
        [Description("TCP + UDP")]
        [EnumKey("TCPUDP", IgnoreCase = true)]
        TCPUDP,
    }

    /// <summary>
    /// Protocol types.
    /// </summary>
    public enum ProtocolTypes
    {
        /// <summary>
        /// Unkown
        /// </summary>
        [Description("Not Supported")]
        None = 0,

        /// <summary>
        /// PCoIP remote display protocol.
        /// </summary>
        [Description("PCoIP")]
        [EnumKey("PCOIP", IgnoreCase = true)]
        PCoIP,

        /// <summary>
        /// Blast remote display protocol.
        /// </summary>
        [Description("Blast")]
        [EnumKey("BLAST", IgnoreCase = true)]
        Blast,

        /// <summary>
        /// RDP remote display protocol.
        /// </summary>
        [Description("RDP")]
        [EnumKey("RDP", IgnoreCase = true)]
        RDP,

        /// <summary>
        /// Mockup
        /// </summary>
        [Description("Blast Mockup")]
        Mockup = int.MaxValue,
    }

    /// <summary>
    /// Performance collecting session.
    /// </summary>
    public interface IPerformanceProvider
    {
        /// <summary>
        /// Gets the protocol type. 
        /// </summary>
        ProtocolTypes Protocol { get; }

        /// <summary>
        /// Gets value indicating whether the provider can collect the performance data.
        /// </summary>
        bool Available { get; }

        /// <summary>
        /// Open the provider.
        /// </summary>
        /// <returns>True if succeeded.</returns>
        bool Open();

        /// <summary>
        /// Close the provider.
        /// </summary>
        void Close();

        /// <summary>
        /// Collect the performance data.
        /// </summary>
        /// <param name="rawData">Performance cell.</param>
        /// <returns>True if succeeded.</returns>
        bool CollectPerformanceData(ref PerformanceRawData rawData);
    }

    /// <summary>
    /// Specifies the flags of performance items.
    /// </summary>
    [Flags]
    public enum PerformanceItem : ulong
    {
        /// <summary>
        /// These are bit flags and can be combined, for example Bandwidth | RoundTrip = 0x0005.
        /// </summary>
        None       = 0x0000,
        Bandwidth  = 0x0001,
        PacketLoss = 0x0002,
        RoundTrip  = 0x0004,
        EncoderCPU = 0x0008,
        SystemCPU  = 0x0010,
    }

    /// <summary>
    /// Specifies the category of performance items.
    /// </summary>
    public enum PerformanceCagetories
    {
        None,
        Networking,
        EncoderCPU,
    }

    /// <summary>
    /// Specifies the level of performance data.
    /// </summary>
    public enum PerformanceLevel
    {
        Unknown,
        Good,
        Warning,
        Error,
    }
}
