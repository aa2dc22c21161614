using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Horizon.Common.TraceLog;
using Microsoft.Win32;

namespace Horizon.Agent.Performance.Utility
{
    /// <summary>
    /// PCoIPPipe connects to required pipe and gets the latest values.
    /// </summary>
    public class PCoIPPipe
    {
        private const int PERF_DATA_REQUEST = 5;
        private bool DEBUG = false;

        /// <summary>
        /// Estimated Bandwidth (Kilobits per second).
        /// </summary>
        public double? EstimatedBandwidth { get; private set; }

        /// <summary>
        /// RX(received) in kilobits per second.
        /// </summary>
        public long? RX { get; private set; }

        /// <summary>
        /// TX(sent) in kilobits per second.
        /// </summary>
        public long? TX { get; private set; }

        /// <summary>
        /// PacketLoss (%).
        /// </summary>
        public double? PacketLoss { get; private set; }

        /// <summary>
        /// RoundTrip (ms).
        /// </summary>
        public double? RoundTrip { get; private set; }

        /// <summary>
        /// Frame per second.
        /// </summary>
        public double? FramesPerSecond { get; private set; }

        /// <summary>
        /// Bytes Received at last interval
        /// </summary>
        private ulong LastBytesReceived { get; set; }

        /// <summary>
        /// Bytes Sent at last interval
        /// </summary>
        private ulong LastBytesSent { get; set; }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_AUDIO_CATEGORY_COUNTER_DATA
        {
            /// <summary>
            /// bytes_received
            /// </summary>
            public UInt64 bytes_received;

            /// <summary>
            /// bytes_sent
            /// </summary>
            public UInt64 bytes_sent;

            /// <summary>
            /// rx_bw_kbitps
            /// </summary>
            public UInt64 rx_bw_kbitps;

            /// <summary>
            /// tx_bw_kbitps
            /// </summary>
            public UInt64 tx_bw_kbitps;

            /// <summary>
            /// tx_bw_limit_kbitps
            /// </summary>
            public UInt64 tx_bw_limit_kbitps;
        }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_DATA
        {
            /// <summary>
            /// general_data
            /// </summary>
            public sTERA_MGMT_PERF_MON_GENERAL_CATEGORY_COUNTER_DATA general_data;

            /// <summary>
            /// network_data
            /// </summary>
            public sTERA_MGMT_PERF_MON_NETWORK_CATEGORY_COUNTER_DATA network_data;

            /// <summary>
            /// audio_data
            /// </summary>
            public sTERA_MGMT_PERF_MON_AUDIO_CATEGORY_COUNTER_DATA audio_data;

            /// <summary>
            /// imaging_data
            /// </summary>
            public sTERA_MGMT_PERF_MON_IMAGING_CATEGORY_COUNTER_DATA imaging_data;

            /// <summary>
            /// usb_data
            /// </summary>
            public sTERA_MGMT_PERF_MON_USB_CATEGORY_COUNTER_DATA usb_data;
        }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_DATA_INTERNAL
        {
            /// <summary>
            /// descriptor_data
            /// </summary>
            public sTERA_MGMT_PERF_MON_DESCRIPTOR_MANAGEMENT_CATEGORY_COUNTER_DATA descriptor_data;

            /// <summary>
            /// frontend_data
            /// </summary>
            public sTERA_MGMT_PERF_MON_FRONTEND_PERFORMANCE_CATEGORY_COUNTER_DATA frontend_data;
        }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_DESCRIPTOR_MANAGEMENT_CATEGORY_COUNTER_DATA
        {
            /// <summary>
            /// free_large_descriptor
            /// </summary>
            public uint free_large_descriptor;

            /// <summary>
            /// free_small_descriptor
            /// </summary>
            public uint free_small_descriptor;
        }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_FRONTEND_PERFORMANCE_CATEGORY_COUNTER_DATA
        {
            /// <summary>
            /// motion_hits
            /// </summary>
            public uint motion_hits;

            /// <summary>
            /// flip_time
            /// </summary>
            public uint flip_time;

            /// <summary>
            /// changed_blocks
            /// </summary>
            public uint changed_blocks;

            /// <summary>
            /// fliptime_per_changed_block_ratio
            /// </summary>
            public uint fliptime_per_changed_block_ratio;

            /// <summary>
            /// frame_time
            /// </summary>
            public uint frame_time;

            /// <summary>
            /// filtered_pixels_per_sec
            /// </summary>
            public uint filtered_pixels_per_sec;
        }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_GENERAL_CATEGORY_COUNTER_DATA
        {
            /// <summary>
            /// session_duration_sec
            /// </summary>
            public UInt64 session_duration_sec;

            /// <summary>
            /// bytes_received
            /// </summary>
            public UInt64 bytes_received;

            /// <summary>
            /// bytes_sent
            /// </summary>
            public UInt64 bytes_sent;

            /// <summary>
            /// packets_received
            /// </summary>
            public UInt64 packets_received;

            /// <summary>
            /// packets_sent
            /// </summary>
            public UInt64 packets_sent;

            /// <summary>
            /// rx_packets_lost
            /// </summary>
            public UInt64 rx_packets_lost;

            /// <summary>
            /// tx_packets_lost
            /// </summary>
            public UInt64 tx_packets_lost;
        }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_IMAGING_CATEGORY_COUNTER_DATA
        {
            /// <summary>
            /// bytes_received
            /// </summary>
            public UInt64 bytes_received;

            /// <summary>
            /// bytes_sent
            /// </summary>
            public UInt64 bytes_sent;

            /// <summary>
            /// rx_bw_kbitps
            /// </summary>
            public UInt64 rx_bw_kbitps;

            /// <summary>
            /// tx_bw_kbitps
            /// </summary>
            public UInt64 tx_bw_kbitps;

            /// <summary>
            /// encoded_frames_per_sec
            /// </summary>
            public uint encoded_frames_per_sec;

            /// <summary>
            /// active_minimum_quality
            /// </summary>
            public uint active_minimum_quality;

            /// <summary>
            /// decoder_capability_kbitps
            /// </summary>
            public uint decoder_capability_kbitps;

            /// <summary>
            /// mpps
            /// </summary>
            public uint mpps;

            /// <summary>
            /// svgadevtap_fps
            /// </summary>
            public uint svgadevtap_fps;

            /// <summary>
            /// nak
            /// </summary>
            public uint nak;

            /// <summary>
            /// apex2800_offload
            /// </summary>
            public uint apex2800_offload;
        }
        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_NETWORK_CATEGORY_COUNTER_DATA
        {
            /// <summary>
            /// round_trip_latency_ms
            /// </summary>
            public uint round_trip_latency_ms;

            /// <summary>
            /// rx_bw_kbitps
            /// </summary>
            public uint rx_bw_kbitps;

            /// <summary>
            /// rx_bw_peak_kbitps
            /// </summary>
            public uint rx_bw_peak_kbitps;

            /// <summary>
            /// rx_packet_loss
            /// </summary>
            public uint rx_packet_loss;

            /// <summary>
            /// tx_bw_kbitps
            /// </summary>
            public uint tx_bw_kbitps;

            /// <summary>
            /// tx_bw_active_limit_kbitps
            /// </summary>
            public uint tx_bw_active_limit_kbitps;

            /// <summary>
            /// tx_bw_limit_kbitps
            /// </summary>
            public uint tx_bw_limit_kbitps;

            /// <summary>
            /// tx_packet_loss
            /// </summary>
            public uint tx_packet_loss;
        }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_SHARED_MEMORY_COUNTER_DATA
        {
            /// <summary>
            /// version_id
            /// </summary>
            public uint version_id;

            /// <summary>
            /// pid
            /// </summary>
            public uint pid;

            /// <summary>
            /// counter_data
            /// </summary>
            public sTERA_MGMT_PERF_MON_DATA counter_data;

            /// <summary>
            /// counter_data_internal
            /// </summary>
            public sTERA_MGMT_PERF_MON_DATA_INTERNAL counter_data_internal;

            /// <summary>
            /// session_id
            /// </summary>
            public uint session_id;
        }

        /// <summary>
        /// This struct share the same memory layout with the PcoIP structure.
        /// </summary>
        private struct sTERA_MGMT_PERF_MON_USB_CATEGORY_COUNTER_DATA
        {
            /// <summary>
            /// bytes_received
            /// </summary>
            public UInt64 bytes_received;

            /// <summary>
            /// bytes_sent
            /// </summary>
            public UInt64 bytes_sent;

            /// <summary>
            /// rx_bw_kbitps
            /// </summary>
            public UInt64 rx_bw_kbitps;

            /// <summary>
            /// tx_bw_kbitps
            /// </summary>
            public UInt64 tx_bw_kbitps;
        }

        /// <summary>
        /// Connect the the performance pipe server.
        /// </summary>
        /// <param name="PCoIPClientPipe">The client pipe stream.</param>
        /// <returns>if the PCoIPClientPipe is connected.</returns>
        private bool Connect(NamedPipeClientStream PCoIPClientPipe)
        {
            // Tries to connect up to six times: conn_timeout counts down from 5, and the loop
            // keeps going while it is 0 or more. Only an IOException uses up a retry. A timeout
            // gives up at once, and an InvalidOperationException counts as success.
            TraceLog.TraceDebug("Connect: Attempting to connect to pipe ({0}) ...", PCoIPClientPipe.IsConnected);
            bool bReturnValue = false;
            int conn_timeout = 5;  // retry 5 times

            do
            {
                try
                {
                    if (!PCoIPClientPipe.IsConnected)
                    {
                        // Each wait lasts half the collection interval, in milliseconds. For
                        // example, a frequency of 10 gives 10 * 1000 / 2 = 5000 ms.
                        PCoIPClientPipe.Connect(PerformanceConfiguration.Current.DataCollectionFrequency * 1000 / 2);
                        if (PCoIPClientPipe.IsConnected)
                        {
                            // Leaving by break keeps conn_timeout at 0 or more, so the result
                            // below is true.
                            break;
                        }
                    }
                }
                catch (IOException e1)
                {
                    TraceLog.TraceError("Connect: The server is connected to another client and the time-out period has expired., wait 10ms and try again ({0})...", conn_timeout);
                    TraceLog.TraceException(e1);

                    Thread.Sleep(10);
                    conn_timeout--;
                }
                catch (InvalidOperationException e2)
                {
                    TraceLog.TraceInformation("Connect: The client is already connected");
                    TraceLog.TraceException(e2);

                    return true;
                }
                catch (TimeoutException e3)
                {
                    TraceLog.TraceError("Connect: Could not connect to the server within the specified timeout period.");
                    TraceLog.TraceException(e3);

                    return false;
                }
            } while (conn_timeout >= 0);

            // After six IOExceptions conn_timeout is -1, which reports failure.
            bReturnValue = (conn_timeout >= 0) ? true : false;
            TraceLog.TraceDebug("Connect: pipe connect {0}", bReturnValue? "successfully": "failed");

            return bReturnValue;
        }

        /// <summary>
        /// Write performance data request to the host
        /// </summary>
        /// <param name="PCoIPClientPipe">The client pipe stream.</param>
        private void WritePerfDataRequest(NamedPipeClientStream PCoIPClientPipe)
        {
            TraceLog.TraceDebug("WritePerfDataRequest: Start to write to pipe ({0}) ...", PCoIPClientPipe.IsConnected);
            // The writer is not disposed, because disposing a StreamWriter also closes the pipe it
            // wraps, and the reply still has to be read from that pipe.
            StreamWriter sw = new StreamWriter(PCoIPClientPipe, Encoding.ASCII);
            // The request is a single character with code 5. Under ASCII encoding it goes out as
            // exactly one byte.
            char CharPerfDataRequest = Convert.ToChar(PERF_DATA_REQUEST);
            sw.Write(CharPerfDataRequest);
            sw.Flush();
            TraceLog.TraceDebug("WritePerfDataRequest: write performance data request to pipe successfully");
        }

        /// <summary>
        /// If debug is enables then log the Buffer
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="size">Buffer Size</param>
        private void LogPipeBuffer(byte[] buffer, int size)
        {
            // Hex dumping only runs when DEBUG is set, and each byte becomes two hex characters.
            if (DEBUG)
            {
                StringBuilder HexValue = new StringBuilder(size * 2);
                foreach (byte b in buffer)
                {
                    HexValue.AppendFormat("{0:x2}", b);
                }

                TraceLog.TraceDebug("LogPipeBuffer: buffer read is:\n{0}", HexValue.ToString());
            }

        }

        /// <summary>
        /// Calculates the difference per second.
        /// </summary>
        /// <param name="currentValue">Current counter value in bytes.</param>
        /// <param name="lastValue">Previous counter value in bytes.</param>
        /// <param name="elapsedMilliseconds">Elapsed time between the two readings.</param>
        /// <returns>The rate in kilobits per second.</returns>
        private long CalulateDifferenceRate(ulong currentValue, ulong lastValue, ulong elapsedMilliseconds)
        {
            long bytesValue = 0;
            // A zero interval, such as on the first read before the stopwatch has run, gives a
            // rate of 0 instead of a division by zero.
            if (elapsedMilliseconds != 0)
            {
                //This converts bytes to kilobits.
                bytesValue = (long)(((currentValue > lastValue ? currentValue - lastValue : lastValue - currentValue) >> 7) * 1000 / elapsedMilliseconds);
            }

            return bytesValue;
        }

        /// <summary>
        /// Converts byte array to structure.
        /// </summary>
        /// <param name="buffer">Bye array.</param>
        /// <param name="size">Buffer size.</param>
        /// <returns>Returns the structure containing the PCoIP performance counter data.</returns>
        private sTERA_MGMT_PERF_MON_SHARED_MEMORY_COUNTER_DATA MarshalToPerfData(byte[] buffer, int size)
        {
            //AllocHGlobal method allocate memory bytes from process's unmanaged memory to pass buffer byte data to unmanaged code.
            IntPtr unmanagedPerfData = Marshal.AllocHGlobal(size);

            //Copy buffer byte data into native memory for marshaling to avoid marshal errors
            Marshal.Copy(buffer, 0, unmanagedPerfData, size);

            // size must equal Marshal.SizeOf of this struct. Its fields, and the nested structs'
            // fields, must stay in the same order and types as the native layout, or every later
            // field is read at the wrong offset.
            Type structureType = typeof(sTERA_MGMT_PERF_MON_SHARED_MEMORY_COUNTER_DATA);

            //Convert bytes array to structure
            sTERA_MGMT_PERF_MON_SHARED_MEMORY_COUNTER_DATA perf_data = (sTERA_MGMT_PERF_MON_SHARED_MEMORY_COUNTER_DATA)Marshal.PtrToStructure(unmanagedPerfData, structureType);

            //Release unmanaged memory.
            if (unmanagedPerfData != IntPtr.Zero)
            {
                // PtrToStructure has already copied the data into the returned struct, so the
                // native block can be freed here.
                Marshal.FreeHGlobal(unmanagedPerfData);
                unmanagedPerfData = IntPtr.Zero;
            }
            return perf_data;
        }

        /// <summary>
        /// Read data from the pipe.
        /// </summary>
        /// <param name="PCoIPClientPipe">The client pipe stream.</param>
        private void ReadPerfData(NamedPipeClientStream PCoIPClientPipe)
        {
            // The reply is expected as one message exactly the size of the shared-memory struct.
            int size = Marshal.SizeOf(typeof(sTERA_MGMT_PERF_MON_SHARED_MEMORY_COUNTER_DATA));
            TraceLog.TraceDebug("ReadPerfData: Start to read buffer of size {0}, ({1})", size, PCoIPClientPipe.IsConnected);
            byte[] buffer = new byte[size];
            BinaryReader reader = new BinaryReader(PCoIPClientPipe);
            reader.Read(buffer, 0, size);
            // Elapsed time covers the whole span from the previous read to this one. On the first
            // call the stopwatch has never run, so both rates come out as 0.
            stopwatch.Stop();

            LogPipeBuffer(buffer, size);

            sTERA_MGMT_PERF_MON_SHARED_MEMORY_COUNTER_DATA perfData = MarshalToPerfData(buffer, size);

            RX = CalulateDifferenceRate(perfData.counter_data.general_data.bytes_received, LastBytesReceived, (ulong)stopwatch.ElapsedMilliseconds);
            TX = CalulateDifferenceRate(perfData.counter_data.general_data.bytes_sent, LastBytesSent, (ulong)stopwatch.ElapsedMilliseconds);
            EstimatedBandwidth = perfData.counter_data.network_data.tx_bw_active_limit_kbitps;
            PacketLoss = perfData.counter_data.network_data.rx_packet_loss;
            RoundTrip = perfData.counter_data.network_data.round_trip_latency_ms;
            FramesPerSecond = perfData.counter_data.imaging_data.encoded_frames_per_sec;

            // The previous byte totals are stored only after the rates are computed, because the
            // next call takes its difference from them.
            LastBytesReceived = perfData.counter_data.general_data.bytes_received;
            LastBytesSent = perfData.counter_data.general_data.bytes_sent;
            //Restart the stopwatch
            stopwatch.Restart();
            TraceLog.TraceDebug("ReadPerfData: Values get from pipe: {0} {1} {2} {3} {4} {5}", EstimatedBandwidth, RX, TX, PacketLoss, RoundTrip, FramesPerSecond);
        }

        /// <summary>
        /// The timer to calculate the bits/sec (The elapsed time between the last reading and current reading)
        /// </summary>
        Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Sessionid.
        /// </summary>
        static int sid = Process.GetCurrentProcess().SessionId;

        /// <summary>
        /// Collect Session performance
        /// </summary>
        /// <returns>True if the data was collected.</returns>
        public bool CollectSessionPerfData()
        {
            // Returns false without connecting when this session has no server process.
            bool bReturnValue = false;
            string pipeName = GetPCoIPPerfPipeName();

            if (pipeName == null)
            {
                return bReturnValue;
            }

            // The pipe lives only for this one request and reply, and a new connection is opened
            // on every collection.
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                try
                {
                    // Message read mode can only be set after the pipe is connected. Setting it on
                    // an unconnected pipe throws InvalidOperationException.
                    if (!Connect(pipeClient))
                    {
                        return bReturnValue;
                    }

                    //Set the read mode and the blocking mode of the named pipe
                    pipeClient.ReadMode = PipeTransmissionMode.Message;
                    WritePerfDataRequest(pipeClient);
                    ReadPerfData(pipeClient);
                    bReturnValue = true;
                }
                catch (Exception e)
                {
                    // Any failure during the exchange is logged and reported as false. Properties
                    // keep the values from the last successful read.
                    TraceLog.TraceException(e);
                }
            }
            return bReturnValue;
        }

        /// <summary>
        /// Find out the service pipe name (pcoip_perf_[SvcPID]) for the current session.
        /// </summary>
        private string GetPCoIPPerfPipeName()
        {
            // Only the first server process found in this process's session is used. If there is
            // none, the result is null.
            var pCoIPProcesses = Process.GetProcessesByName("pcoip_server_win32");
            string pipeName = null;

            foreach (var pCoIPProcess in pCoIPProcesses)
            {
                // only consider pcoip_servers in the same session
                if (pCoIPProcess.SessionId == sid)
                {
                    // The pipe name carries the server's process id, so it changes whenever the
                    // server restarts.
                    pipeName = string.Format("pcoip_perf_{0}", pCoIPProcess.Id);
                    break;
                }
            }
            TraceLog.TraceDebug("GetPCoIPPerfPipeName: pipeName is {0}", pipeName);
            return pipeName;
        }
    }
}
