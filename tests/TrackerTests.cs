/*
 * Covers how AsyncFileTraceLog escapes and rolls over. It also covers the rows SessionViewModel
 * builds from a loaded Session and rebuilds on SessionChanged, and FloatingBarViewModel taking the
 * Performance a monitor raises.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Horizon.Agent.Performance;
using Horizon.Common.TraceLog;
using Horizon.PerformanceTracker.Log;
using Horizon.PerformanceTracker.ViewModels;
using Microsoft.Win32;
using Xunit;

namespace Horizon.Tests
{
    /// <summary>
    /// The tracker's parts that load without WPF.
    /// </summary>
    public class TrackerTests
    {
        [Fact]
        public void TheLogWritesEscapedLinesAndRollsOverPastItsSize()
        {
            // The user temp folder is deleted first, so file names and sizes start from nothing.
            var folder = TraceLog.GetHorizonUserTempFolder();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            var previous = TraceLog.Instance;
            var log = new AsyncFileTraceLog("Tests") { MaximumFileSize = 400 };
            var baseName = Path.Combine(folder, $"horizon-Tests-{System.Diagnostics.Process.GetCurrentProcess().Id}");
            try
            {
                TraceLog.Instance = log;
                TraceLog.Write("one\ttwo\\three\r\nfour");
                // Writes 100-character filler lines up to 20 times, 50 ms apart, until the -1 file
                // appears. The last sleep gives the asynchronous writer time to finish.
                for (int i = 0; i < 20 && !File.Exists(baseName + "-1.log"); i++)
                {
                    TraceLog.Write(new string('x', 100));
                    Thread.Sleep(50);
                }
                Thread.Sleep(100);
            }
            finally
            {
                TraceLog.Instance = previous;
                log.Dispose();
            }

            var first = File.ReadAllLines(baseName + ".log");
            var next = File.ReadAllLines(baseName + "-1.log");
            // After its first 24 characters, the header line names the log and the process id.
            Assert.StartsWith("Log for Tests pid=", first[0].Substring(24));
            // The first file grows past 400 before the log rolls over to the -1 file.
            Assert.True(new FileInfo(baseName + ".log").Length > 400);
            // Tab, backslash, carriage return and line feed are written as backslash escapes, so
            // the message stays on one line in either file.
            Assert.Contains(first.Concat(next), line => line.EndsWith(" one\\ttwo\\\\three\\r\\nfour"));
            Assert.Contains(next, line => line.EndsWith(new string('x', 100)));
        }

        [Fact]
        public void SessionRowsNameEachValueAndFollowTheSession()
        {
            const string userKey = @"Volatile Environment\0";
            TestSetup.WriteKey(Registry.CurrentUser, userKey,
                "ViewClient_Type", "Chrome Native",
                "ViewClient_Broker_Tunneled", "true",
                "ViewClient_Broker_DNS_Name", "broker.example");
            try
            {
                var session = new Session();
                session.Load();
                var viewModel = new SessionViewModel(session);

                // Unset session and client types show "Unknown", an unset machine shows "N/A", a
                // missing display count shows "-", and "true" shows as "Yes".
                var rows = viewModel.Properties.ToDictionary(row => row.Key, row => row.Value);
                Assert.Equal("Chrome Native", rows["Client Type"]);
                Assert.Equal("Unknown", rows["Session Type"]);
                Assert.Equal("Yes", rows["Tunneled"]);
                Assert.Equal("broker.example", rows["DNS Name"]);
                Assert.Equal("N/A", rows["Machine"]);
                Assert.Equal("-", rows["Display Number"]);

                // The rewritten key holds only Tunneled, so after Load the client type resets too.
                TestSetup.WriteKey(Registry.CurrentUser, userKey, "ViewClient_Broker_Tunneled", "0");
                session.Load();
                // An event can be raised only by its declaring class, so the private
                // SessionChanged delegate is read by reflection and invoked. The view model,
                // subscribed to it, then rebuilds its rows.
                var changed = (EventHandler)typeof(Session).GetField("SessionChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
                changed(session, EventArgs.Empty);

                rows = viewModel.Properties.ToDictionary(row => row.Key, row => row.Value);
                Assert.Equal("No", rows["Tunneled"]);
                Assert.Equal("Unknown", rows["Client Type"]);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(userKey, false);
            }
        }

        [Fact]
        public void TheFloatingBarFollowsTheMonitor()
        {
            using (var monitor = new PerformanceMonitor(new Session { Protocol = ProtocolTypes.Mockup }))
            {
                var viewModel = new FloatingBarViewModel(monitor);
                // Start samples once before returning, so calling Stop right after it still leaves
                // the view model holding a Performance with emulated encoder data.
                Assert.Null(viewModel.Performance);

                monitor.Start();
                monitor.Stop();

                Assert.NotNull(viewModel.Performance);
                Assert.NotNull(viewModel.Performance.Data.Encoder.FramesPerSecond);
            }
        }
    }
}
