/*
 * Default sink that sends each message to System.Diagnostics.Trace, prefixed by a millisecond
 * timestamp; exiting releases nothing.
 */
using System;

namespace Horizon.Common.TraceLog
{
   internal class DebugTraceLog : TraceLog
   {
      protected override void OnWrite(DateTime time, string message)
      {
         System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}", time.ToString("yy/MM/dd HH:mm:ss.fff"), message));
      }

      protected override void OnExit()
      {         
      }
   }
}
