using System;
using System.Management;
using System.Security.Principal;

using Microsoft.Win32;
using Horizon.Common.TraceLog;

namespace Horizon.Agent.Performance.Utility
{
    /// <summary>
    /// RegistryKeyChangedEventArgs
    /// </summary>
    internal class RegistryKeyChangedEventArgs : EventArgs
    {
        public enum RegistryAction
        {
            Created,
            Modified,
            Deleted,
        }

        /// <summary>
        /// Gets is action on the event.
        /// </summary>
        public RegistryAction Action { get; private set; }

        /// <summary>
        /// Gets the hive.
        /// </summary>
        public string Hive { get; private set; }

        /// <summary>
        /// Gets the monitored key path.
        /// </summary>
        public string KeyPath { get; private set; }

        /// <summary>
        /// Gets the the time created.
        /// </summary>
        public DateTime TimeCreated { get; private set; }

        /// <summary>
        /// Constructor of RegistryKeyChangedEventArgs.
        /// </summary>
        /// <param name="e">the registry event.</param>
        /// <param name="action">the action.</param>
        public RegistryKeyChangedEventArgs(ManagementBaseObject e, RegistryAction action)
        {
            Action = action;
            Hive = e.Properties["Hive"].Value as string;
            KeyPath = e.Properties["KeyPath"].Value as string;
            // TIME_CREATED counts 100 ns ticks from 1601, while DateTime ticks start at year 1.
            // Adding 1600 years shifts the value onto the right epoch.
            TimeCreated = new DateTime((long)(ulong) e.Properties["TIME_CREATED"].Value, DateTimeKind.Utc).AddYears(1600);
        }
    }

    /// <summary>
    /// RegistryEventWatcher
    /// </summary>
    internal class RegistryEventWatcher : ManagementEventWatcher
    {
        private string currentKeyPath;

        /// <summary>
        /// Gets the registry hive.
        /// </summary>
        public RegistryKey Hive { get; private set; }

        /// <summary>
        /// Gets the monitored key path.
        /// </summary>
        public string KeyPath { get; private set; }

        /// <summary>
        /// Gets the registry key.
        /// </summary>
        public RegistryKey Key { get; private set; }

        /// <summary>
        /// Fires when the monitored key is changed.
        /// </summary>
        public event EventHandler<RegistryKeyChangedEventArgs> RegistryKeyChangedEvent;

        /// <summary>
        /// Constructs a RegistryEventWatcher.
        /// </summary>
        /// <param name="hive">the registry hive.</param>
        /// <param name="keyPath">the registry key path.</param>
        public RegistryEventWatcher(RegistryKey hive, string keyPath)
        {
            // WMI registry events do not accept HKEY_CURRENT_USER. The same key is watched as
            // HKEY_USERS\<user SID>\keyPath instead.
            if (hive == Registry.CurrentUser)
            {
                Hive = Registry.Users;
                KeyPath = WindowsIdentity.GetCurrent().User.Value + @"\" + keyPath;
            }
            else
            {
                Hive = hive;
                KeyPath = keyPath;
            }

            EventArrived += new EventArrivedEventHandler(RegistryEventArrived);
        }

        private void RegistryEventArrived(object sender, EventArrivedEventArgs e)
        {
            bool keyFailed = true;
            // currentKeyPath may be the target key or the nearest existing ancestor. Whether it
            // still opens decides deleted versus modified.
            RegistryKey parentKey = Hive?.OpenSubKey(currentKeyPath);
            if (parentKey != null)
            {
                keyFailed = false;
                parentKey.Close();
            }

            // When the monitored key is the first accessable parent key:
            if (string.Compare(KeyPath, currentKeyPath, true) != 0)
            {
                if (keyFailed)
                {
                    // The first accessable parent is now inaccessable or deleted.
                    TraceLog.TraceInformation("The current registry key '{0}' was deleted or can't read.", currentKeyPath);
                    // Restarting walks up again to the nearest ancestor that still exists, so
                    // watching continues.
                    Restart();
                }
                else
                {
                    // Is the monitored key accessable now.
                    RegistryKey monitoredKey = Hive.OpenSubKey(KeyPath);
                    if (monitoredKey != null)
                    {
                        monitoredKey.Close();
                        TraceLog.TraceInformation("The registry key '{0}' was created.", KeyPath);

                        // Restart moves the watch from the ancestor down to the target key itself
                        // before Created is raised.
                        Restart();

                        RegistryKeyChangedEvent?.Invoke(
                            this, new RegistryKeyChangedEventArgs(
                                e.NewEvent, RegistryKeyChangedEventArgs.RegistryAction.Created));
                    }
                    else
                    {
                        // A key between the ancestor and the target may have been created:
                        // restarting moves the watch down to the nearest existing key.
                        Restart();
                    }
                }
            }
            else
            {
                if (keyFailed)
                {
                    TraceLog.TraceInformation("The registry key '{0}' was deleted or can't read.", KeyPath);
                    // The watch drops to the nearest surviving ancestor, so the key being created
                    // again is noticed.
                    Restart();

                    RegistryKeyChangedEvent?.Invoke(
                        this, new RegistryKeyChangedEventArgs(
                            e.NewEvent, RegistryKeyChangedEventArgs.RegistryAction.Deleted));
                }
                else
                {
                    TraceLog.TraceInformation("The registry key '{0}' was modified.", KeyPath);

                    RegistryKeyChangedEvent?.Invoke(
                        this, new RegistryKeyChangedEventArgs(
                            e.NewEvent, RegistryKeyChangedEventArgs.RegistryAction.Modified));
                }
            }
        }

        /// <summary>
        /// Start to watch the registry key.
        /// </summary>
        public void Start()
        {
            Start(KeyPath);
        }

        public new void Stop()
        {
            // The held key is closed before the WMI subscription stops, and it is reopened by the
            // next Start.
            if (Key != null)
            {
                Key.Close();
                Key = null;
            }

            base.Stop();
        }

        private void Restart()
        {
            try
            {
                // Failures here are only logged. If no part of the path can be opened, the watcher
                // stays stopped.
                Stop();
                Start();
            }
            catch (Exception ex)
            {
                TraceLog.TraceException(ex);
            }
        }

        private void Start(string keyPath)
        {
            // If the key does not exist yet, its closest existing ancestor is watched, and
            // currentKeyPath records which one.
            Key = TryOpenParentKey(keyPath, out currentKeyPath);

            if (Key != null)
            {
                TraceLog.TraceInformation("Starting: {0}", currentKeyPath);
                // Backslashes and single quotes are escaped so the path stays a single WQL string
                // literal.
                var query = $"SELECT * FROM RegistryKeyChangeEvent WHERE Hive='{Hive.Name}' AND KeyPath='{currentKeyPath.Replace(@"\", @"\\").Replace("'", @"\'")}'";
                // RegistryKeyChangeEvent is a class in the root\default namespace.
                Scope = new ManagementScope("\\\\.\\root\\default");
                Query = new WqlEventQuery(query);

                base.Start();
                return;
            }

            // Reached only when no part of the path, down to its first segment, can be opened.
            var ex = new ArgumentException($"Failed to open registry key {Hive.Name}\\{KeyPath} or its parent.");
            TraceLog.TraceError("Failed to start registry watcher for {0}: {1}", KeyPath, ex.ToString());
            throw ex;
        }

        private RegistryKey TryOpenParentKey(string keyPath, out string keyPathToMonitor)
        {
            keyPathToMonitor = keyPath;

            if (Hive == null)
            {
                throw new ArgumentException("Invalid argument 'Hive'");
            }

            RegistryKey key = null;
            // Removes one trailing segment per pass, for example A\B\C, then A\B, then A, then
            // empty. An empty path ends the loop with a null key.
            while (!string.IsNullOrEmpty(keyPathToMonitor))
            {
                key = Hive.OpenSubKey(keyPathToMonitor);
                if (key != null)
                {
                    break;
                }

                int separatorIndex = keyPathToMonitor.LastIndexOf('\\');
                keyPathToMonitor = separatorIndex >= 0 ? keyPathToMonitor.Substring(0, separatorIndex) : string.Empty;
            }

            return key;
        }

        /// <summary>
        ///     Disposes the RegistryEventWatcher and its registry key.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            if (Key != null)
            {
                Key.Dispose();
                Key = null;
            }
        }
    }
}
