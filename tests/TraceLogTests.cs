/*
 * Captures TraceLog output through its static NewLogEvent and checks level gating, exception
 * tracing and object tracing. Because TraceLog is static, each test subscribes in the constructor.
 * Dispose then unsubscribes, restores the saved LogLevels and deletes the level key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Horizon.Common.TraceLog;
using Microsoft.Win32;
using Xunit;

namespace Horizon.Tests
{
    public class TraceLogTests : IDisposable
    {
        private readonly List<string> lines = new List<string>();
        private readonly LogLevelsType level = TraceLog.LogLevels;

        public TraceLogTests()
        {
            TraceLog.NewLogEvent += OnNewLog;
        }

        public void Dispose()
        {
            TraceLog.NewLogEvent -= OnNewLog;
            TraceLog.LogLevels = level;
            Registry.LocalMachine.DeleteSubKeyTree(TraceLog.perfTrackerKey, false);
        }

        private void OnNewLog(object sender, TraceLogEventArgs e)
        {
            lines.Add(e.Message);
        }

        private static LogLevelsType ReadLogLevel()
        {
            // The static constructor reads the level once; this runs the same read again.
            return (LogLevelsType)typeof(TraceLog).GetMethod("GetViewAgentLogLevels", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void TheRegistryLogLevelGatesDebugLines()
        {
            // "VERBOSE" lets debug lines through. The unrecognized "loud" blocks them while info
            // lines still pass. The format arguments are filled into each message.
            TestSetup.WriteKey(Registry.LocalMachine, TraceLog.perfTrackerKey, TraceLog.logLevelSubKey, "VERBOSE");
            TraceLog.LogLevels = ReadLogLevel();
            TraceLog.TraceDebug("shown {0}", 1);

            TestSetup.WriteKey(Registry.LocalMachine, TraceLog.perfTrackerKey, TraceLog.logLevelSubKey, "loud");
            TraceLog.LogLevels = ReadLogLevel();
            TraceLog.TraceDebug("hidden {0}", 2);
            TraceLog.TraceInformation("info {0}", 3);

            Assert.Equal(new[] { "[Debug] shown 1", "[Info] info 3" }, lines);
        }

        [Fact]
        public void TraceExceptionWalksTheInnerExceptions()
        {
            // The outer message, an InnerException marker and the inner message take indexes 0, 2
            // and 3 of five captured lines.
            TraceLog.TraceException(new InvalidOperationException("outer", new ArgumentException("inner")));

            Assert.Equal("[Warning] outer", lines[0]);
            Assert.Equal("InnerException:", lines[2]);
            Assert.Equal("[Warning] inner", lines[3]);
            Assert.Equal(5, lines.Count);
        }

        [Fact]
        public void TraceObjectListsThePropertiesButNotTheIndexers()
        {
            // String has Length and the Chars indexer, but only Length is listed, in the form
            // Type: {'Name': 'value', }.
            TraceLog.TraceObject("abc");

            Assert.Equal(new[] { "String: {'Length': '3', }" }, lines);
        }
    }
}
