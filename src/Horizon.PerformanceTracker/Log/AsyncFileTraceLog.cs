/*
 * Writes trace messages to a rolling log file through a background thread. OnWrite escapes and
 * timestamps each message, queues it under a lock and signals an event. WriteLog waits for that
 * event or an exit event, drains the queue and writes each line through an auto-flushed
 * StreamWriter, moving to the next numbered file once the current one exceeds MaximumFileSize.
 * Dispose signals exit and joins the thread, after which messages, like all messages when the log
 * folder is unusable, go to Trace. FileSystemUtility checks or creates that folder.
 */
using Horizon.Common.TraceLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace Horizon.PerformanceTracker.Log
{
    /// <summary>
    /// A TraceLog implementation using asynchronous I/O and file as its underlying output.
    /// </summary>
    public class AsyncFileTraceLog : TraceLog, IDisposable
    {
        /// <summary>
        /// Runs WriteLog. It is created only when the log folder is usable and is cleared by
        /// Dispose.
        /// </summary>
        private Thread logThread;

        public string ApplicationName { get; private set; }
        public string LogFileBaseName { get; private set; }
        public string LogDirectory { get; private set; }

        /// <summary>
        /// GetLogFileName clears and recomputes this path once the file on disk exceeds
        /// MaximumFileSize.
        /// </summary>
        public string CurrentLogFile { get; private set; }

        /// <summary>
        /// The maximum file size in bytes.
        /// </summary>
        public long MaximumFileSize
        {
            get
            {
                return maximumFileSize;
            }

            set
            {
                // Zero or negative values are ignored and the previous limit stays.
                if (value > 0)
                {
                    maximumFileSize = value;
                }
            }
        }

        /// <summary>
        /// Guards logQueue and the IsDisposed check and set shared by callers of OnWrite, the
        /// writer thread and Dispose.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// This is index 0 in WriteLog's WaitAny array, so it wins when both events are set.
        /// </summary>
        private AutoResetEvent logExitEvent = new AutoResetEvent(false);
        private AutoResetEvent logArrivedEvent = new AutoResetEvent(false);
        private Queue<string> logQueue = new Queue<string>();
        /// <summary>
        /// With long.MaxValue the size check never triggers, so every line goes to one file.
        /// </summary>
        private long maximumFileSize = long.MaxValue;

        /// <summary>
        /// Create AsyncFileTraceLog instance.
        /// </summary>
        /// <param name="appName">Application name</param>
        public AsyncFileTraceLog(string appName)
        {
            // Backslashes are stripped so the name cannot add a folder level to the file name; for
            // example "A\B" with pid 1234 gives the base name "horizon-AB-1234".
            this.ApplicationName = appName.Replace(@"\", "");
            Process currentProcess = Process.GetCurrentProcess();
            
            this.LogFileBaseName = string.Format( "horizon-{0}-{1}",
                this.ApplicationName,
                currentProcess.Id);

            string logFolder = GetHorizonUserTempFolder();

            // If the folder cannot be created or modified, no thread is started and LogDirectory
            // stays null. OnWrite then sends lines to Trace.
            if (FileSystemUtility.TryCreateDirectory(logFolder))
            {
                // This is set before the header lines are written, so OnWrite queues them instead
                // of sending them to Trace, and the thread started below writes them first.
                this.LogDirectory = logFolder;

                DateTime now = DateTime.Now;
                string assemblyFullName = Assembly.GetEntryAssembly()?.FullName;
                this.OnWrite(now, string.Format("Log for {0} pid={1} assembly={2} commandLine={3}",
                    this.ApplicationName, currentProcess.Id, assemblyFullName, Environment.CommandLine));

                this.OnWrite(now, string.Format("OS={0} 64BitOS={1} User={2} Domain={3}",
                    Environment.OSVersion.ToString(), Environment.Is64BitOperatingSystem, Environment.UserName, Environment.UserDomainName));

                this.OnWrite(now, string.Format("Log Level: {0} (read from {1}\\{2})",
                    LogLevels.ToString(), perfTrackerKey, logLevelSubKey));

                // Start logging thread
                logThread = new Thread(new ThreadStart(WriteLog));
                logThread.Start();
            }
        }

        protected override void OnExit()
        {
            this.Dispose();
        }

        /// <summary>
        /// While the queue has entries, the loop dequeues and writes one at a time, opening or
        /// rolling the file as needed. Only when the queue is empty does it block until a message
        /// arrives or exit is signalled.
        /// </summary>
        private void WriteLog()
        {
            StreamWriter currentLogFile = null;
            WaitHandle[] listenHandles = new WaitHandle[]
            {
                logExitEvent,
                logArrivedEvent,
            };

            while (true)
            {
                try
                {
                    if (logQueue.Count > 0)
                    {
                        string log = null;
                        lock (locker)
                        {
                            log = this.logQueue.Dequeue();
                        }

                        if (log != null)
                        {
                            if (GetCurrentLogFile(ref currentLogFile))
                            {
                                currentLogFile.WriteLine(log);
                            }
                        }
                    }
                    else
                    {
                        int index = WaitHandle.WaitAny(listenHandles);
                        
                        // Exit is checked only with an empty queue, so everything queued before
                        // Dispose is written first. WaitAny returns the lowest signalled index, so
                        // exit beats a pending arrival.
                        if (index == 0)
                        {
                            // logExitEvent signalled, exit.
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure while writing one entry is reported to Trace, and the loop keeps
                    // running.
                    Trace.WriteLine(e.Message);
                }
            }

            // Reached only after exit, so the file is closed on the writer thread before Dispose's
            // Join returns.
            if (currentLogFile != null)
            {
                currentLogFile.Close();
            }

            Trace.WriteLine("AsyncFileTraceLog Exit.");
        }


        /// <summary>
        /// Get the FileStream object. 
        /// </summary>
        private bool GetCurrentLogFile(ref StreamWriter currentLogFile)
        {
            // With a limit of 1000 bytes, a stream at 1001 bytes is closed here, and a writer is
            // opened below on the name GetLogFileName picks.
            if (currentLogFile != null && currentLogFile.BaseStream.Length > MaximumFileSize)
            {
                currentLogFile.Close();
                currentLogFile = null;
            }

            if (currentLogFile == null)
            {
                // Append reopens an existing file of the same name, ReadWrite sharing lets others
                // read it while open, and AutoFlush writes each line through at once.
                currentLogFile = new StreamWriter(new FileStream(GetLogFileName(), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    AutoFlush = true
                };
            }
            return currentLogFile != null;
        }

        /// <summary>
        /// Gets new file No.
        /// </summary>
        private int GetNewFileNo()
        {
            // Returns one more than the highest number among this base name's files, where a name
            // without a number counts as 0.
            int maxFileNo = -1;
            Regex regex = new Regex(string.Format(@"({0}[-]?)(?<no>\d*).log", LogFileBaseName), RegexOptions.IgnoreCase);
           
            foreach (var file in Directory.GetFiles(LogDirectory, this.LogFileBaseName+"*.log"))
            {
                int  existingFileNo = 0;
                Match match = regex.Match(new FileInfo(file).Name);

                if (match.Success)
                {
                    // For example, files "horizon-App-1234.log" and "horizon-App-1234-2.log" give
                    // 0 and 2, so 3 is returned; with no matching file the result is 0.
                    string num = match.Groups["no"].Value;
                    if (num != string.Empty && 
                        !int.TryParse(num, out existingFileNo))
                        continue;

                    if (maxFileNo < existingFileNo)
                    {
                        maxFileNo = existingFileNo;
                    }
                }
            }

            return maxFileNo + 1;
        }

        private string GetLogFileName()
        {
            // The size is read from disk; an oversize file clears the name so that a new number is
            // chosen.
            if (!String.IsNullOrEmpty(CurrentLogFile) &&
                File.Exists(CurrentLogFile) &&
                new FileInfo(CurrentLogFile).Length > MaximumFileSize)
            {
                CurrentLogFile = null;
            }

            if (String.IsNullOrEmpty(CurrentLogFile))
            {
                int nextFileNo = GetNewFileNo();
                // Number 0 gets no suffix, so the first file is "horizon-App-1234.log" and the
                // next one is "horizon-App-1234-1.log".
                CurrentLogFile = Path.Combine(LogDirectory,
                    string.Format("{0}{1}.log",
                    LogFileBaseName,
                    nextFileNo == 0 ? "" : "-" + nextFileNo.ToString("D")));
            }
            return CurrentLogFile;
        }

        protected override void OnWrite(DateTime time, string message)
        {
            // Backslashes are doubled first so the escapes added next are not doubled again. A
            // line break between "a" and "b" is stored as a backslash and "n", which keeps each
            // entry on one line.
            string log = string.Format("{0} {1}",
                time.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                message.Replace("\\", "\\\\")
                    .Replace("\r", "\\r")
                    .Replace("\n", "\\n")
                    .Replace("\t", "\\t"));

            lock (locker)
            {
                // Once disposed, or without a log folder, messages go to Trace instead of the
                // queue, because no writer thread runs. The lock keeps Dispose from closing the
                // events between this check and the Set.
                if (IsDisposed || LogDirectory == null)
                {
                    Trace.WriteLine(log);
                    return;
                }

                this.logQueue.Enqueue(log);
                logArrivedEvent.Set();
            }
        }

        #region IDisposable Support
        public bool IsDisposed { get; private set; } = false;

        /// <summary>
        /// IsDisposed is set under the lock so OnWrite stops queuing and never sets an event that
        /// has been closed. Exit is then signalled, and Join waits for the queue to drain and the
        /// file to close before the events are closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                lock (locker)
                {
                    IsDisposed = true;
                }
                if (disposing)
                {
                    logExitEvent?.Set();
                    logThread?.Join();

                    logArrivedEvent?.Close();
                    logExitEvent?.Close();
                }

                logExitEvent = null;
                logArrivedEvent = null;
                logThread = null;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Some file system operation tools.
    /// </summary>
    static class FileSystemUtility
    {
        /// <summary>
        /// Determines whether the specified folder has specified permission.
        /// </summary>
        internal static bool HasDirectoryPermission(string path, System.Security.AccessControl.FileSystemRights rights)
        {
            // Returns false for a missing path, a file, or missing ACL data. Otherwise it reads
            // the folder's explicit and inherited rules with security identifiers.
            if (!Directory.Exists(path)) return false;

            if ((File.GetAttributes(path) & FileAttributes.Directory) == 0) return false;

            var directory = Directory.GetAccessControl(path);
            if (directory == null) return false;

            var rules = directory.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
            if (rules == null) return false;

            bool result = false;
            // Only rules that grant every requested right count, and each one overwrites the
            // result, Allow with true and Deny with false. The last matching rule therefore
            // decides, and no match gives false.
            foreach (System.Security.AccessControl.FileSystemAccessRule rule in rules)
            {
                if ((rights & rule.FileSystemRights) != rights)
                    continue;

                if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Deny)
                    result = false;
                else if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Try to create specified directory.
        /// </summary>
        internal static bool TryCreateDirectory(string path)
        {
            // An existing folder must grant Modify through its rules. A created folder counts as
            // usable with no permission check.
            if (Directory.Exists(path))
            {
                if (HasDirectoryPermission(path, System.Security.AccessControl.FileSystemRights.Modify))
                {
                    return true;
                }
            }
            else
            {
                if (Directory.CreateDirectory(path) != null)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
