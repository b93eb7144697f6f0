/*
 * Drives ModemConnection and TcpConnection against a StandIn process that plays the panel. The
 * tests check the AT commands it prints, the A4 request and reply carried over each link, and the
 * events each connection reports. ModemTests gathers SetEvent callbacks into one list, locked
 * because the callbacks can come from the connection's threads. Each modem test opens its StandIn
 * in a using block, so that process is killed before the next one starts. TcpTests also checks how
 * timeouts, ending the protocol and a peer that drops the link affect later Connect calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CoreLib.CentraleLIB;
using CoreLib.Connections;
using Xunit;
using static CoreLib.Connections.IConnectable;

namespace Tests
{
    /// <summary>
    /// ModemConnection against the stand-in's modem on the link COM7: the panel answers on 100,
    /// 200 is busy.
    /// </summary>
    public class ModemTests
    {
        /// <summary>
        /// Filled from connection callbacks and read by the test thread, so every write and count
        /// takes the lock.
        /// </summary>
        private readonly List<TipoEvento> events = new List<TipoEvento>();

        private ModemConnection Watch(ModemConnection modem)
        {
            modem.SetEvent(t => { lock (events) events.Add(t); });
            return modem;
        }

        private static Thread Listener(ModemConnection modem)
        {
            // Reads the private waiting thread by reflection, so tests can join it or check
            // IsBackground after StartCallListener.
            return (Thread)typeof(ModemConnection).GetField("th_wait_call", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(modem);
        }

        [Fact]
        public void DialsWithTheConfiguredCommandAndHangsUp()
        {
            string settings = Path.GetTempFileName();
            // Sets the dial command to ATDT; the StandIn line "AT> ATDT100" then shows both this
            // command and the number were used.
            File.WriteAllText(settings, "<main><ModemConnection><atd_cmd>ATDT</atd_cmd><sleep_after_connect>100</sleep_after_connect></ModemConnection></main>");
            using (StandIn modemPanel = new StandIn("COM7", "--modem", "--number", "100", "--busy", "200"))
            {
                ModemConnection modem = Watch(new ModemConnection("COM7", 9600, "100"));
                modem.MainParameters = new MainParameters(0, 0, 0, null, new QSoft.QXml(settings), null, "");
                Assert.True(modem.Connect());
                // WaitFor fails the test if the line has not appeared after 5 seconds.
                modemPanel.WaitFor(l => l == "AT> ATDT100", 5);
                ProtocolloA4 a4 = new ProtocolloA4(modem, 170);
                Assert.Equal(SendStatus.OK, a4.InviaPacchettoBelmeVio(new PacchettoBelmeVio(170, 0x0002, (byte)4)));
                ReciveStatus st;
                // Bytes 0xE8, 0x03 are 1000 in little-endian order, the same value the TCP test
                // reads as an Int32.
                Assert.Equal(new byte[] { 0, 0, 2, 0xE8, 0x03, 0, 0 }, a4.RiceviPacchettoBelmeVio(out st).Data);
                Assert.True(modem.Disconnect());
                // An outgoing call reports exactly CALL and then DISCONNECT, in that order.
                Assert.Equal(new[] { TipoEvento.CALL, TipoEvento.DISCONNECT }, events.ToArray());
                modemPanel.WaitFor(l => l == "AT> ATH", 5);

                ModemConnection busy = Watch(new ModemConnection("COM7", 9600, "200"));
                // Number 200 is set busy in the StandIn and gives BUSY; 300 is unknown to it and
                // gives NO_CARRIER.
                Assert.False(busy.Connect());
                Assert.False(busy.IsConnected);
                Assert.False(Watch(new ModemConnection("COM7", 9600, "300")).Connect());
                Assert.Contains(TipoEvento.BUSY, events.ToArray());
                Assert.Contains(TipoEvento.NO_CARRIER, events.ToArray());
            }
        }

        [Fact]
        public void SkipsTheAnsweringMachine()
        {
            using (StandIn modemPanel = new StandIn("COM7", "--modem", "--number", "100", "--answering-machine"))
            {
                // With the fifth argument true, the connection hangs up after the first call and
                // dials again, reporting RECALL.
                ModemConnection modem = Watch(new ModemConnection("COM7", 9600, "100", false, true));
                Assert.True(modem.Connect());
                Assert.Equal(new[] { TipoEvento.CALL, TipoEvento.DISCONNECT, TipoEvento.RECALL }, events.ToArray());
                // No settings are passed here, so the dial command is ATD, and it is expected
                // twice.
                modemPanel.WaitFor(l => l == "AT> ATD100", 5, 2);
                Assert.Equal(2, modemPanel.Lines.Count(l => l == "AT> ATD100"));
                modem.Disconnect();
            }
        }

        [Fact]
        public void AsksForTheCallBackAndTakesIt()
        {
            using (StandIn modemPanel = new StandIn("COM7", "--modem", "--number", "100"))
            {
                // With the fourth argument true, the connection asks the panel to call back, then
                // answers that call with ATA.
                ModemConnection modem = Watch(new ModemConnection("COM7", 9600, "100", true, false));
                Assert.True(modem.Connect());
                Assert.Contains(TipoEvento.WAIT_RECALL, events.ToArray());
                modemPanel.WaitFor(l => l.StartsWith("<< AA-16-30-01-03"), 5);
                modemPanel.WaitFor(l => l == "AT> ATA", 5);
                Assert.True(modem.IsConnected);
                modem.Disconnect();
            }

            // A refused call-back hangs up and closes the port.
            using (StandIn modemPanel = new StandIn("COM7", "--modem", "--number", "100", "--offline", "0"))
            {
                ModemConnection modem = new ModemConnection("COM7", 9600, "100", true, false);
                // With panel 0 offline, the call-back request fails: Connect returns false and the
                // modem sends ATH.
                Assert.False(modem.Connect());
                Assert.False(modem.IsConnected);
                modemPanel.WaitFor(l => l == "AT> ATH", 5);
            }
        }

        [Fact]
        public void WaitsForThePanelsCall()
        {
            using (StandIn modemPanel = new StandIn("COM7", "--modem", "--number", "100", "--incoming-call"))
            {
                ModemConnection modem = Watch(new ModemConnection("COM7", 9600, "100"));
                modem.StartCallListener();
                // Polls for up to 10 seconds (100 × 100 ms) for the incoming call to connect.
                for (int i = 0; i < 100 && !events.Contains(TipoEvento.CONNECT); i++) Thread.Sleep(100);
                modem.EndWaitCall();
                // DISCONNECT comes last, caused by EndWaitCall.
                Assert.Equal(new[] { TipoEvento.WAIT_CALL, TipoEvento.CALL_FOUND, TipoEvento.CONNECT, TipoEvento.DISCONNECT }, events.ToArray());
            }

            // With no call coming, ending the wait ends the listener too.
            using (new StandIn("COM7", "--modem", "--number", "100"))
            {
                ModemConnection idle = new ModemConnection("COM7", 9600, "100");
                bool waiting = false;
                idle.SetEvent(t => waiting |= t == TipoEvento.WAIT_CALL);
                idle.StartCallListener();
                Thread listener = Listener(idle);
                for (int i = 0; i < 50 && !waiting; i++) Thread.Sleep(100);
                idle.EndWaitCall();
                // The listener thread must exit within 2 seconds of EndWaitCall.
                Assert.True(listener.Join(2000));
            }

            // On a port that cannot be opened it tries again every 500 ms, and keeps no program alive.
            ModemConnection nowhere = Watch(new ModemConnection("COM0", 9600, "100"));
            nowhere.StartCallListener();
            Thread.Sleep(1200);
            // A background thread does not keep the test process alive.
            Assert.True(Listener(nowhere).IsBackground);
            nowhere.EndWaitCall();
            lock (events) Assert.InRange(events.Count(t => t == TipoEvento.ERROR), 1, 4);
        }
    }

    public class TcpTests
    {
        [Fact]
        public void TalksA4OverTcp()
        {
            using (new StandIn("--tcp", "47611"))
            {
                // The last two arguments become SendTimeout 2000 and ReciveTimeout 300.
                TcpConnection tcp = new TcpConnection("127.0.0.1", 47611, 2000, 300);
                Assert.True(tcp.Connect());
                Assert.Equal(2000, tcp.SendTimeout);
                ProtocolloA4 a4 = new ProtocolloA4(tcp);
                Assert.Equal(SendStatus.OK, a4.InviaPacchettoBelmeVio(new PacchettoBelmeVio(0, 0x0002, (byte)4)));
                ReciveStatus st;
                PacchettoBelmeVio reply = new PacchettoBelmeVio(a4.RiceviPacchettoBelmeVio(out st));
                Assert.Equal(ReciveStatus.OK, st);
                Assert.Equal(0x0002, reply.StartAddress);
                Assert.Equal(1000, System.BitConverter.ToInt32(reply.Data, 0));

                // Nothing asked, nothing comes: the link's receive timeout passes.
                Assert.Equal(300, tcp.ReciveTimeout);
                // With no request sent, the receive waits the 300 ms timeout and returns a NULL
                // command.
                Assert.Equal(PacchettoA4.CmdCode.NULL, a4.RiceviPacchettoBelmeVio(out st).Cmd);
                Assert.Equal(ReciveStatus.RECIVE_TIMEOUT, st);
                a4.EndConnection();
                Assert.False(a4.isConnected());
                // After EndConnection, sending returns NOT_CONNECTED.
                Assert.Equal(SendStatus.NOT_CONNECTED, a4.InviaPacchettoBelmeVio(new PacchettoBelmeVio(0, 0, (byte)1)));
                Assert.True(tcp.Connect());
                // Reconnecting keeps the receive timeout given at construction.
                Assert.Equal(300, tcp.ReciveTimeout);
                tcp.Disconnect();
            }

            // After the peer dropped the link, Disconnect lets the next Connect succeed.
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            TcpConnection dropped = new TcpConnection("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port, 2000, 300);
            Assert.True(dropped.Connect());
            // Accepting and closing at once makes the peer drop the link right after the client
            // connected.
            peer.AcceptTcpClient().Close();
            ProtocolloA4 link = new ProtocolloA4(dropped);
            // The test keeps sending because IsConnected turns false only once a send meets the
            // closed link; it tries for at most 2 seconds.
            for (int i = 0; i < 20 && dropped.IsConnected; i++)
            {
                link.InviaPacchettoBelmeVio(new PacchettoBelmeVio(0, 0, (byte)1));
                Thread.Sleep(100);
            }
            Assert.False(dropped.IsConnected);
            // Disconnect is called before Connect, which the test expects to succeed afterwards.
            dropped.Disconnect();
            Assert.True(dropped.Connect());
            dropped.Disconnect();
            peer.Stop();
        }
    }
}
