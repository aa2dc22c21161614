/*
 * A static facade sends every log message to one replaceable sink, held in Instance, and to
 * subscribers of NewLogEvent. The static constructor installs the Trace-based sink and reads the
 * log level from the local machine registry once. Each formatting helper funnels into Write, which
 * stamps the time once and hands it to both the sink and the event. Exit lets the sink finish and
 * then clears Instance, so later writes reach only event subscribers until a new sink is assigned.
 * A dbghelp import also writes minidumps of a given process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Horizon.Common.TraceLog
{
   /// <summary>
   /// Carries the same timestamp that the sink received, so subscribers and the sink agree on when
   /// a message was written.
   /// </summary>
   public class TraceLogEventArgs : EventArgs
   {
      public DateTime Time { get; private set; }
      public string Message { get; private set; }
      public TraceLogEventArgs(DateTime time, string message) { Time = time; Message = message; }
   }

   public enum LogLevelsType
   {
      Info,
      Debug,
      Trace,
      Verbose
   };

   /// <summary>
   /// Subclasses supply the output target through OnWrite and OnExit.
   /// </summary>
   public abstract class TraceLog
   {
      public static readonly string perfTrackerKey = @"SOFTWARE\Renvivan\Horizon\PerfTracker";
      public static readonly string logLevelSubKey = @"LogLevel";

      private enum MINIDUMP_TYPE
      {
         MiniDumpNormal = 0x00000000,
         MiniDumpWithDataSegs = 0x00000001,
         MiniDumpWithFullAuxiliaryState = 0x00008000
      }

      public static event EventHandler<TraceLogEventArgs> NewLogEvent;

      public static TraceLog Instance { get; set; }

      static TraceLog()
      {
         if (Instance == null)
         {
            Instance = new DebugTraceLog();
            // The level is read only at type initialization, so later registry changes take effect
            // only if LogLevels is set directly.
            LogLevels = GetViewAgentLogLevels();
         }
      }

      public static LogLevelsType LogLevels { get; set; }

      private static LogLevelsType GetViewAgentLogLevels()
      {
         var logLevel = LogLevelsType.Info;
         using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TraceLog.perfTrackerKey))
         {
            if (key != null)
            {
               // Matching is case-insensitive through ToLower; a missing key or value yields null,
               // matches no case, and leaves Info.
               switch (((string)key.GetValue(TraceLog.logLevelSubKey))?.ToLower())
               {
                  case "info":
                     logLevel = LogLevelsType.Info;
                     break;
                  case "debug":
                     logLevel = LogLevelsType.Debug;
                     break;
                  case "trace":
                     logLevel = LogLevelsType.Trace;
                     break;                  
                  case "verbose":
                     logLevel = LogLevelsType.Verbose;
                     break;
               }
            }
         }
         
         return logLevel;
      }

      public static string GetHorizonUserTempFolder()
      {
          // TrimEnd strips any trailing run of digits and backslashes, so a temp path ending in
          // "\Temp\2\" becomes "...\Temp", and the result is "...\Temp\horizon-<user>".
          string tempPath = Path.GetTempPath().TrimEnd("0123456789\\".ToCharArray());
          return Path.Combine(tempPath, string.Format("horizon-{0}", Environment.UserName));
      }
      public static void Write(string message)
      {
         // Taken once so the sink and the event receive an identical time.
         DateTime time = DateTime.Now;

         if (Instance != null)
         {
            Instance.OnWrite(time, message);
         }

         if (NewLogEvent != null)
         {
            // The sender is Instance, which is null after Exit.
            NewLogEvent(Instance, new TraceLogEventArgs(time, message));
         }
      }

      public static void Write(string format, params object[] args)
      {
         Write(string.Format(format, args));
      }

      public static void WriteIf(bool condition, string message)
      {
         if (condition)
         {
            Write(message);
         }
      }

      public static void WriteIf(bool condition, string format, params object[] args)
      {
         WriteIf(condition, string.Format(format, args));
      }

      public static void TraceError(string format, params object[] args)
      {
         Write(string.Format("[Error] {0}", string.Format(format, args)));      
      }

      public static void TraceInformation(string format, params object[] args)
      {
         Write(string.Format("[Info] {0}", string.Format(format, args)));      
      }

      public static void TraceDebug(string format, params object[] args)
      {
         // Only debug messages are gated; with the enum order Info < Debug < Trace < Verbose, a
         // level of Debug, Trace or Verbose lets them through, while the other helpers write at
         // every level.
         if (LogLevelsType.Debug <= LogLevels)
         {
            Write(string.Format("[Debug] {0}", string.Format(format, args)));
         }         
      }

      public static void TraceWarning(string format, params object[] args)
      {
         Write(string.Format("[Warning] {0}", string.Format(format, args)));         
      }

      public static void TraceStack()
      {
         // Skipping one frame leaves TraceStack itself out; true requests file and line details,
         // which come back empty or zero when symbols are unavailable.
         var stackFrameInfo = new StackTrace(1, true);

         foreach (var frame in stackFrameInfo.GetFrames())
         {
            Write("File: {0} Method: {1} Line: {2} Column: {3}",
               frame.GetFileName(), frame.GetMethod(), frame.GetFileLineNumber(), frame.GetFileColumnNumber());
         }
      }

      public static void TraceException(Exception exception)
      {
         TraceWarning("{0}", exception.Message);
         // Inner exceptions are handled recursively, each chain step introduced by an
         // "InnerException:" line.
         TraceWarning("{0}", exception.StackTrace);

         if (exception.InnerException != null)
         {
            Write("InnerException:");
            TraceException(exception.InnerException);
         }
      }

      public static void TraceObject(object v)
      {
         // Produces text like "Point: {'X': '1', 'Y': '2', }", keeping the final separator.
         var sb = new StringBuilder(v.GetType().Name + ": {");

         // Indexers are left out: they cannot be read without index arguments.
         foreach (var prop in v.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
         {
            sb.AppendFormat("'{0}': '{1}', ", prop.Name, prop.GetValue(v, null));
         }

         sb.Append("}");

         Write(sb.ToString());
      }

      public static void WriteDumpFile(Process process, string path)
      {
         using (FileStream fs = File.Create(path))
         {
            // The exception, user stream and callback arguments are passed as null pointers.
            if (!MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle, MINIDUMP_TYPE.MiniDumpWithFullAuxiliaryState, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
            {
               // The Win32 error code captured through SetLastError is logged as warnings; the
               // created dump file is left in place.
               TraceException(new Win32Exception(Marshal.GetLastWin32Error()));
            }
         }
      }

      public static void Exit()
      {
         if (Instance != null)
         {
            Instance.OnExit();
            // Clearing Instance makes later writes skip the sink; a new sink can be assigned
            // through the public setter.
            Instance = null;
         }
      }

      protected abstract void OnWrite(DateTime time, string message);
      protected abstract void OnExit();

      protected TraceLog()
      {
      }

      [DllImport("dbghelp.dll", SetLastError = true)]
      private static extern bool MiniDumpWriteDump(IntPtr processHandle, int processId,
         SafeHandle fileHandle, MINIDUMP_TYPE dumpType,
         IntPtr exceptionParam, IntPtr userStreamParam,
         IntPtr callbackParam);
   }
}
