/*
 * Holds the current Windows session's protocol, client and broker details, read from registry
 * values named by SessionData attributes. Each group is read first from the per-session key under
 * HKCU. Only if none of its values is found there is it read from the per-session key under HKLM.
 * Properties are filled by reflection, converting registry text to enum, bool or int as the
 * property type requires. StartWatcher watches the HKCU key and, on each change, reloads
 * everything and then raises SessionChanged; Dispose stops the watcher.
 */
using Horizon.Agent.Performance.Utility;
using HorizonTraceLog = Horizon.Common.TraceLog.TraceLog;
using Microsoft.Win32;
using System;
using System.Linq;

namespace Horizon.Agent.Performance
{
    public class Session : IDisposable
    {
        /// <summary>
        /// Null until StartWatcher creates it; disposed only by Dispose, not by the finalizer.
        /// </summary>
        private RegistryEventWatcher sessionDataWatcher = null;
        private bool disposed;

        /// <summary>
        /// Filled by LoadProtocolType, which passes this Session to LoadSessionData; it is the only
        /// Session property with a SessionData attribute, so it alone decides whether the HKCU read
        /// counts as found.
        /// </summary>
        [SessionData(RegKey.SessionDataProtocolKey)]
        public ProtocolTypes Protocol { get; set; }

        /// <summary>
        /// Read from the current process on each access; the constructor uses it once to build both
        /// key paths.
        /// </summary>
        public int SessionId => System.Diagnostics.Process.GetCurrentProcess().SessionId;

        public ClientInfo Client { get; set; }

        public BrokerInfo Broker { get; set; }

        public string LocalMachineKey { get; set; }

        public string CurrentUserKey { get; set; }

        /// <summary>
        /// For session 2, CurrentUserKey becomes "Volatile Environment\2" under HKCU and
        /// LocalMachineKey the SessionData key with "\2" appended.
        /// </summary>
        public Session()
        {
            LocalMachineKey = $@"{RegKey.SessionDataKey}\{SessionId}";
            CurrentUserKey = $@"{RegKey.HKCU_SessionDataKey}\{SessionId}";
        }

        /// <summary>
        /// Client and Broker are replaced with new objects on each call, so references taken before
        /// a reload keep the old values.
        /// </summary>
        public void Load()
        {
            LoadProtocolType();
            LoadClientProperties();
            LoadBrokerProperties();
        }

        /// <summary>
        /// Only the HKCU key is watched, so changes under HKLM do not trigger a reload; failures
        /// are logged and swallowed, leaving no change notifications.
        /// </summary>
        public void StartWatcher()
        {
            try
            {
                sessionDataWatcher = new RegistryEventWatcher(Registry.CurrentUser, CurrentUserKey);
                sessionDataWatcher.RegistryKeyChangedEvent += SessionDataRegistryChanged;
                sessionDataWatcher.Start();
            }
            catch (Exception ex)
            {
                HorizonTraceLog.TraceException(ex);
            }
        }

        /// <summary>
        /// Passes false so the finalizer only marks the object disposed and does not touch the
        /// managed watcher.
        /// </summary>
        ~Session() { Dispose(false); }

        /// <summary>
        /// Load runs before SessionChanged is raised, so handlers see the reloaded values.
        /// </summary>
        private void SessionDataRegistryChanged(object sender, RegistryKeyChangedEventArgs e)
        {
            HorizonTraceLog.TraceInformation("SessionDataRegistryChanged: {0} was {1}", e.KeyPath, e.Action.ToString());
            Load();
            SessionChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SessionChanged;

        #region --- Private ---
        /// <summary>
        /// Holds the registry key paths and the value names that SessionData attributes refer to.
        /// </summary>
        private class RegKey
        {
            internal const string SessionDataProtocolKey = @"ViewClient_Protocol";

            internal const string HKCU_SessionDataKey = @"Volatile Environment";

            internal const string SessionDataKey = @"SOFTWARE\Renvivan\Horizon\SessionData";

            internal class SessionDataBrokerProperties
            {
                internal const string DNSName = @"ViewClient_Broker_DNS_Name";
                internal const string Domain = @"ViewClient_Broker_DomainName";
                internal const string Gateway = @"ViewClient_Broker_GatewayType";
                internal const string GatewayLocation = @"ViewClient_Broker_GatewayLocation";
                internal const string RemoteIPAddress = @"ViewClient_Broker_Remote_IP_Address";
                internal const string Tunneled = @"ViewClient_Broker_Tunneled";
                internal const string URL = @"ViewClient_Broker_URL";
                internal const string User = @"ViewClient_Broker_UserName";
            }

            internal class SessionDataClientProperties
            {
                internal const string ID = @"ViewClient_Client_ID";
                internal const string DisplaysNumber = @"ViewClient_Displays.Number";
                internal const string DisplaysTopology = @"ViewClient_Displays.Topology";
                internal const string DisplaysTopologyV2 = @"ViewClient_Displays.TopologyV2";
                internal const string IPAddress = @"ViewClient_IP_Address";
                internal const string Language = @"ViewClient_Language";
                internal const string MACAddress = @"ViewClient_MAC_Address";
                internal const string Machine = @"ViewClient_Machine_Name";
                internal const string Type = @"ViewClient_Type";
                internal const string User = @"ViewClient_LoggedOn_Username";
                internal const string SessionType = @"ViewClient_Launch_SessionType";
                internal const string TZID = @"ViewClient_TZID";
                internal const string MouseNumberButtons = @"ViewClient_Mouse.NumButtons";
                internal const string KeyboardScanCodeMode = @"ViewClient_Keyboard.ScanCodeMode";
                internal const string MouseSampleRate = @"ViewClient_Mouse.SampleRate";
                internal const string KeyboardLayout = @"ViewClient_Keyboard.Layout";
                internal const string MouseIdentifier = @"ViewClient_Mouse.Identifier";
                internal const string KeyboardNumberKeys = @"ViewClient_Keyboard.NumKeys";
                internal const string LoggedOnDomainName = @"ViewClient_LoggedOn_Domainname";
                internal const string KeyboardNumberFunctionKeys = @"ViewClient_Keyboard.NumFuncKeys";
                internal const string KeyDelayToRepeat = @"ViewClient_Keyboard.KeyDelayToRepeat";
                internal const string MachineDomain = @"ViewClient_Machine_Domain";
                internal const string KeyboardSubType = @"ViewClient_Keyboard.SubType";
                internal const string MachineFQDN = @"ViewClient_Machine_FQDN";
                internal const string KeyboardType = @"ViewClient_Keyboard.Type";
                internal const string WindowsTimezone = @"ViewClient_Windows_Timezone";
                internal const string KeyboardKeyRepeatRate = @"ViewClient_Keyboard.KeyRepeatRate";
                internal const string KeyboardLanguage = @"ViewClient_Keyboard.Language";
                internal const string KeyboardNumberIndicators = @"ViewClient_Keyboard.NumIndicators";
                internal const string LoggedOnFQDN = @"ViewClient_LoggedOn_FQDN";
                internal const string DisplaysSystemDpi = @"ViewClient_Displays.SystemDpi";
                internal const string LaunchID = @"ViewClient_Launch_ID";
            }
        }

        /// <summary>
        /// The lock on this serializes protocol reads, e.g. a watcher-triggered reload and a
        /// caller's Load; when neither hive has the value, Protocol falls back to None.
        /// </summary>
        private void LoadProtocolType()
        {
            lock (this)
            {
                if (!LoadSessionData(Registry.CurrentUser, CurrentUserKey, this) &&
                    !LoadSessionData(Registry.LocalMachine, LocalMachineKey, this))
                {
                    Protocol = ProtocolTypes.None;
                }

                HorizonTraceLog.TraceInformation("Session protocol is {0}", Protocol.ToString());
            }
        }

        /// <summary>
        /// The HKLM key is read only if HKCU yielded no broker value at all; values missing from
        /// the chosen key keep their defaults.
        /// </summary>
        private void LoadBrokerProperties()
        {
            Broker = new BrokerInfo();
            if (!LoadSessionData(Registry.CurrentUser, CurrentUserKey, Broker))
            {
                LoadSessionData(Registry.LocalMachine, LocalMachineKey, Broker);
            }
        }

        private void LoadClientProperties()
        {
            // Same fallback as for the broker; LaunchID keeps its "N/A" default when no value for
            // it is loaded.
            Client = new ClientInfo();
            if (!LoadSessionData(Registry.CurrentUser, CurrentUserKey, Client))
            {
                LoadSessionData(Registry.LocalMachine, LocalMachineKey, Client);
            }
        }

        /// <summary>
        /// Get property live the Protocol, Client or Broker, from registry
        /// </summary>
        /// <returns>true, if any property was loaded; otherwise, false</returns>
        public bool LoadSessionData(RegistryKey hiveKey, string subkey, object obj)
        {
            // A missing key gives false, which makes the callers fall back to the other hive; the
            // opened key is disposed after reading.
            using (var sessionKey = hiveKey.OpenSubKey(subkey))
            {
                if (sessionKey == null)
                {
                    return false;
                }

                return LoadSessionData(sessionKey, obj);
            }
        }

        /// <summary>
        /// Walks the public instance properties of obj and copies each one whose SessionData
        /// attribute names an existing registry value; only the first attribute on a property is
        /// used. Returns true if any value was present, even when its conversion failed.
        /// </summary>
        private bool LoadSessionData(RegistryKey sessionKey, object obj)
        {
            var properties = obj.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            var result = false;

            foreach (var property in properties)
            {
                var sessionDatas = property.GetCustomAttributes(typeof(SessionDataAttribute), false) as SessionDataAttribute[];
                if (sessionDatas.Any())
                {
                    var value = sessionKey.GetValue(sessionDatas[0].Key);
                    if (value != null)
                    {
                        try
                        {
                            // Enums go through ToEnumValue (EnumKey match or field name), bool is
                            // true only for "true" or "1" ignoring case, int is parsed from the
                            // value's text, and any other type receives the raw registry value;
                            // e.g. a stored "1" for a bool property becomes true.
                            if (property.PropertyType.IsEnum)
                            {
                                value = value.ToString().ToEnumValue(property.PropertyType);
                            }
                            else if (property.PropertyType == typeof(bool))
                            {
                                value = string.Compare(value.ToString(), "true", true) == 0 ||
                                        string.Compare(value.ToString(), "1", true) == 0;
                            }
                            else if (property.PropertyType == typeof(int))
                            {
                                value = int.Parse(value.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            HorizonTraceLog.TraceException(e);
                            // A failed conversion stores null, which reflection writes as the
                            // default for value-type properties, e.g. 0 for an int.
                            value = null;
                        }

                        
                        property.SetValue(obj, value, null);
                        result = true;
                    }
                }
            }

            return result;
        }
        #endregion

        #region IDisposable Member
        /// <summary>
        /// The disposed flag makes repeated calls harmless; the watcher is disposed only on the
        /// explicit path, not from the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.sessionDataWatcher?.Dispose();
                }
                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer would only repeat what has just been done, so it is skipped.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region --- Public ---
        /// <summary>
        /// Broker details filled by LoadSessionData from the values named in
        /// RegKey.SessionDataBrokerProperties.
        /// </summary>
        public class BrokerInfo
        {
            [SessionData(RegKey.SessionDataBrokerProperties.DNSName)]
            public string DNS { get; set; }

            [SessionData(RegKey.SessionDataBrokerProperties.Domain)]
             public string Domain { get; set; }

            [SessionData(RegKey.SessionDataBrokerProperties.Gateway)]
            public string Gateway { get; set; }

            [SessionData(RegKey.SessionDataBrokerProperties.GatewayLocation)]
            public GatewayLocationTypes GatewayLocation { get; set; }

            [SessionData(RegKey.SessionDataBrokerProperties.RemoteIPAddress)]
            public string RemoteIPAddress { get; set; }

            /// <summary>
            /// Stored as text; "true" or "1" in any case reads as true, anything else as false.
            /// </summary>
            [SessionData(RegKey.SessionDataBrokerProperties.Tunneled)]
            public bool Tunneled { get; set; }

            [SessionData(RegKey.SessionDataBrokerProperties.URL)]
            public string URL { get; set; }

            [SessionData(RegKey.SessionDataBrokerProperties.User)]
            public string User { get; set; }
        }

        /// <summary>
        /// Client details filled by LoadSessionData; properties without a registry value keep their
        /// initial values.
        /// </summary>
        public class ClientInfo
        {
            [SessionData(RegKey.SessionDataClientProperties.ID)]
            public string ID { get; set; }

            /// <summary>
            /// Parsed from the value's text; a non-numeric value leaves 0.
            /// </summary>
            [SessionData(RegKey.SessionDataClientProperties.DisplaysNumber)]
            public int DisplaysNumber { get; set; }

            /// <summary>
            /// Shows "-" for 0, which also covers a missing or unparseable value.
            /// </summary>
            public string DisplaysNumberToString => DisplaysNumber != 0 ? DisplaysNumber.ToString() : "-";

            [SessionData(RegKey.SessionDataClientProperties.DisplaysTopology)]
            public string DisplaysTopology { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.DisplaysTopologyV2)]
            public string DisplaysTopologyV2 { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.IPAddress)]
            public string IPAddress { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.Language)]
            public string Language { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.MACAddress)]
            public string MACAddress { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.Machine)]
            public string Machine { get; set; }

            /// <summary>
            /// Converted with ToEnumValue, which matches an EnumKey string first and then the field
            /// name.
            /// </summary>
            [SessionData(RegKey.SessionDataClientProperties.Type)]
            public ClientTypes Type { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.User)]
            public string User { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.SessionType)]
            public SessionTypes SessionType { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.TZID)]
            public string TZID { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.MouseNumberButtons)]
            public string MouseNumberButtons { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardScanCodeMode)]
            public string KeyboardScanCodeMode { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.MouseSampleRate)]
            public string MouseSampleRate { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardLayout)]
            public string KeyboardLayout { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.MouseIdentifier)]
            public string MouseIdentifier { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardNumberKeys)]
            public string KeyboardNumberKeys { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.LoggedOnDomainName)]
            public string LoggedOnDomainName { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardNumberFunctionKeys)]
            public string KeyboardNumberFunctionKeys { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyDelayToRepeat)]
            public string KeyDelayToRepeat { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.MachineDomain)]
            public string MachineDomain { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardSubType)]
            public string KeyboardSubType { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.MachineFQDN)]
            public string MachineFQDN { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardType)]
            public string KeyboardType { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.WindowsTimezone)]
            public string WindowsTimezone {  get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardKeyRepeatRate)]
            public string KeyboardKeyRepeatRate { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardLanguage)]
            public string KeyboardLanguage { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.KeyboardNumberIndicators)]
            public string KeyboardNumberIndicators { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.LoggedOnFQDN)]
            public string LoggedOnFQDN { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.DisplaysSystemDpi)]
            public string DisplaysSystemDpi { get; set; }

            [SessionData(RegKey.SessionDataClientProperties.LaunchID)]
            public string LaunchID { get; set; } = "N/A";
        }

        #endregion
    }
}
