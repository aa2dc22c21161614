/*
 * Checks how Session.Load fills protocol, client and broker data from the per-user key, falling
 * back to the machine key. It also checks how the text values turn into enums, numbers and
 * booleans. Dispose deletes both keys after each test, so no values carry over.
 */
using System;
using Horizon.Agent.Performance;
using Microsoft.Win32;
using Xunit;

namespace Horizon.Tests
{
    public class SessionTests : IDisposable
    {
        private const string UserKey = @"Volatile Environment\0";
        private const string MachineKey = @"SOFTWARE\Renvivan\Horizon\SessionData\0";

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(UserKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(MachineKey, false);
        }

        [Fact]
        public void LoadPrefersTheUserKeyAndConvertsEnumKeysBooleansAndNumbers()
        {
            // Both keys are written with different values, and every asserted value comes from the
            // user key.
            TestSetup.WriteKey(Registry.LocalMachine, MachineKey,
                "ViewClient_Protocol", "PCOIP", "ViewClient_Type", "Windows", "ViewClient_Broker_DNS_Name", "machine");
            TestSetup.WriteKey(Registry.CurrentUser, UserKey,
                "ViewClient_Protocol", "BLAST",
                "ViewClient_Type", "Chrome Native",
                "ViewClient_Launch_SessionType", "application",
                "ViewClient_Displays.Number", "2",
                "ViewClient_Broker_Tunneled", "1",
                "ViewClient_Broker_GatewayLocation", "External",
                "ViewClient_Broker_DNS_Name", "broker.example");

            var session = new Session();
            session.Load();

            // Enum names match regardless of case and with spaces removed: "BLAST" and "blast"
            // give Blast, and "Chrome Native" gives ChromeNative.
            Assert.Equal(ProtocolTypes.Blast, session.Protocol);
            Assert.Equal(ClientTypes.ChromeNative, session.Client.Type);
            Assert.Equal(SessionTypes.Application, session.Client.SessionType);
            Assert.Equal(2, session.Client.DisplaysNumber);
            // LaunchID is never written and reads as "N/A".
            Assert.Equal("N/A", session.Client.LaunchID);
            Assert.True(session.Broker.Tunneled);
            Assert.Equal(GatewayLocationTypes.External, session.Broker.GatewayLocation);
            Assert.Equal("broker.example", session.Broker.DNS);
        }

        [Fact]
        public void LoadFallsBackToTheMachineKeyAndResetsValuesThatDoNotConvert()
        {
            TestSetup.WriteKey(Registry.LocalMachine, MachineKey,
                "ViewClient_Protocol", "blast",
                "ViewClient_Type", "a toaster",
                "ViewClient_Displays.Number", "2 displays",
                "ViewClient_Broker_Tunneled", "yes");

            var session = new Session();
            session.Load();

            Assert.Equal(ProtocolTypes.Blast, session.Protocol);
            // Values that fail to convert reset to None, 0 and false, and a display count of 0
            // shows as "-".
            Assert.Equal(ClientTypes.None, session.Client.Type);
            Assert.Equal(0, session.Client.DisplaysNumber);
            Assert.Equal("-", session.Client.DisplaysNumberToString);
            Assert.False(session.Broker.Tunneled);
        }

        [Fact]
        public void LoadWithoutAnyKeyGivesNoProtocol()
        {
            // Protocol is preset to Blast to show that Load resets it to None when neither key
            // exists, while Client.ID stays null.
            var session = new Session { Protocol = ProtocolTypes.Blast };
            session.Load();

            Assert.Equal(ProtocolTypes.None, session.Protocol);
            Assert.Null(session.Client.ID);
        }
    }
}
