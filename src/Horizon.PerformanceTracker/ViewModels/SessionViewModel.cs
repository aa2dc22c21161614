/*
 * Turns a Session's client and broker details into an ordered list of name and text rows for
 * display. The list is built once in the constructor, then built again as a new list each time the
 * session raises SessionChanged. Row renders every value to text by the same rules. A null session
 * still yields the full set of rows, read from newly made ClientInfo and BrokerInfo, and that list
 * is never rebuilt.
 */
using System;
using System.Collections.Generic;
using Horizon.Agent.Performance;
using Horizon.Common.MVVM;
using Horizon.PerformanceTracker.Properties;

namespace Horizon.PerformanceTracker.ViewModels
{
    /// <summary>
    /// The session details as rows of property name and value, rebuilt when the session changes.
    /// </summary>
    public class SessionViewModel : ObservableObject
    {
        private readonly Session session;
        private IList<KeyValuePair<string, string>> properties;

        public SessionViewModel(Session session)
        {
            this.session = session;
            // The list is set on the field, not through Properties, because nothing can be
            // listening yet during construction.
            this.properties = CreateProperties();
            if (session != null)
            {
                // The whole list is replaced rather than edited, so the Properties change
                // notification is what makes bindings read it again.
                session.SessionChanged += (s, e) => this.Properties = CreateProperties();
            }
        }

        public IList<KeyValuePair<string, string>> Properties
        {
            get { return properties; }
            // Private, so that only the SessionChanged handler replaces the list.
            private set { SetProperty(ref properties, value, () => Properties); }
        }

        private IList<KeyValuePair<string, string>> CreateProperties()
        {
            // With no session, or a session without client or broker data, the rows read from
            // fresh info objects. The list thus keeps the same rows in the same order.
            var client = session?.Client ?? new Session.ClientInfo();
            var broker = session?.Broker ?? new Session.BrokerInfo();

            return new List<KeyValuePair<string, string>>
            {
                Row(Resources.Session_Client_Type, client.Type),
                Row(Resources.Session_Client_SessionType, client.SessionType),
                Row(Resources.Session_Client_Machine, client.Machine),
                Row(Resources.Session_Client_MachineDomain, client.MachineDomain),
                Row(Resources.Session_Client_MachineFQDN, client.MachineFQDN),
                Row(Resources.Session_Client_IPAddress, client.IPAddress),
                Row(Resources.Session_Client_MACAddress, client.MACAddress),
                Row(Resources.Session_Client_LoggedOnDomainName, client.LoggedOnDomainName),
                Row(Resources.Session_Client_LoggedOnFQDN, client.LoggedOnFQDN),
                Row(Resources.Session_Client_Language, client.Language),
                Row(Resources.Session_Client_TZID, client.TZID),
                Row(Resources.Session_Client_WindowsTimezone, client.WindowsTimezone),
                Row(Resources.Session_Client_DisplayNumber, client.DisplaysNumberToString),
                Row(Resources.Session_Client_DisplaysSystemDpi, client.DisplaysSystemDpi),
                Row(Resources.Session_Client_KeyboardType, client.KeyboardType),
                Row(Resources.Session_Client_KeyboardSubType, client.KeyboardSubType),
                Row(Resources.Session_Client_KeyboardLayout, client.KeyboardLayout),
                Row(Resources.Session_Client_KeyboardLanguage, client.KeyboardLanguage),
                Row(Resources.Session_Client_KeyboardNumberKeys, client.KeyboardNumberKeys),
                Row(Resources.Session_Client_KeyboardNumberFunctionKeys, client.KeyboardNumberFunctionKeys),
                Row(Resources.Session_Client_KeyboardNumberIndicators, client.KeyboardNumberIndicators),
                Row(Resources.Session_Client_KeyboardScanCodeMode, client.KeyboardScanCodeMode),
                Row(Resources.Session_Client_KeyboardKeyRepeatRate, client.KeyboardKeyRepeatRate),
                Row(Resources.Session_Client_KeyDelayToRepeat, client.KeyDelayToRepeat),
                Row(Resources.Session_Client_MouseIdentifier, client.MouseIdentifier),
                Row(Resources.Session_Client_MouseNumberButtons, client.MouseNumberButtons),
                Row(Resources.Session_Client_MouseSampleRate, client.MouseSampleRate),
                Row(Resources.Session_Broker_DNS, broker.DNS),
                Row(Resources.Session_Broker_Domain, broker.Domain),
                Row(Resources.Session_Broker_URL, broker.URL),
                Row(Resources.Session_Broker_User, broker.User),
                Row(Resources.Session_Broker_RemoteIPAddress, broker.RemoteIPAddress),
                Row(Resources.Session_Broker_GatewayType, broker.Gateway),
                Row(Resources.Session_Broker_GatewayLocation, broker.GatewayLocation),
                Row(Resources.Session_Broker_Tunneled, broker.Tunneled),
            };
        }

        /// <summary>
        /// Booleans read Yes or No, enums their description, and a missing value N/A.
        /// </summary>
        private static KeyValuePair<string, string> Row(string name, object value)
        {
            string text;
            // bool is tested before Enum and the general case, because its ToString would give
            // True or False instead of the localized texts; for example, Tunneled true reads as
            // Resources.Boolean_True.
            if (value is bool flag)
            {
                text = flag ? Resources.Boolean_True : Resources.Boolean_False;
            }
            else if (value is Enum item)
            {
                // GetDescription gives the Description attribute, else the member name, else the
                // number of an undefined value, as MvvmTests shows with (Sample)5 giving 5.
                text = item.GetDescription();
            }
            else
            {
                text = value?.ToString();
            }

            // A null value and a value whose text is empty, such as an empty string, both end as
            // Resources.NotAvailable, so no row is left blank.
            return new KeyValuePair<string, string>(name, string.IsNullOrEmpty(text) ? Resources.NotAvailable : text);
        }
    }
}
