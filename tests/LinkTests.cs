/*
 * Runs reads, writes, CRC comparisons and commands against a panel through the fixture's
 * connection, mostly via Sync helpers that return a SyncResult. xUnit builds one LinkFixture for
 * the "link" collection and runs its tests one at a time, so panel state may carry over between
 * tests. ErrType −1 covers not connected, a refused write and a panel lost mid-link. A delayed
 * reply that never comes gives −2, and a cancelled read gives −3.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MetroFramework.Controls;
using CoreLib.Class;
using CoreLib.Connections;
using CoreLib.IniMap;
using Xunit;

namespace Tests
{
    [Collection("link")]
    public class LinkTests
    {
        private readonly LinkFixture link;

        public LinkTests(LinkFixture link)
        {
            this.link = link;
        }

        private static MapItem[] Items(BelmevioMap map, string section)
        {
            return map.GetSectionByName(section).Items.ToArray();
        }

        [Fact]
        public void ReadGivesThePanelsValuesOnTheUiThread()
        {
            BelmevioMap map = Env.NewMap();
            // Reads SYSTEM_INFO of panel 0 into the map. The result records that callbacks ran on
            // the UI thread and that progress 0 was reported.
            SyncResult r = Sync.Read(link.Conn, Items(map, "SYSTEM_INFO"), 0, map);
            Assert.Null(r.ErrMessage);
            Assert.True(r.OnUiThread);
            Assert.Equal(1000, XMapUtils.GetSystemInfoByParamID(map, "Identify0002").GetItemIntValue());
            Assert.Contains(r.Items, i => i.LogicId == "Identify0002");
            Assert.Contains(0, r.Progress);

            // Reads queued together are all served.
            var all = new CountdownEvent(3);
            // Three reads are queued in one UI callback, and each completion signals the
            // countdown; all must finish within 20 seconds.
            Ui.Run(() => { for (int i = 0; i < 3; i++) link.Conn.RequestRead(Items(map, "SYSTEM_INFO"), 0, map, (t, m) => { }, res => all.Signal()); });
            Assert.True(all.Wait(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void WriteStoresTheItemsInThePanel()
        {
            BelmevioMap map = Env.NewMap();
            XMapUtils.SetCentralStringAsString(map, 0, "MAGAZZINO NORD");
            XMapUtils.GetCentralParamByParamID(map, "CenParam0048").BitmapULongValue = 0x0102030405060708;
            SyncResult w = Sync.Write(link.Conn, Items(map, "STRINGS_CENTRAL").Concat(Items(map, "CENTRAL PARAMETERS")).ToArray(), 0);
            Assert.True(w.Done, w.ErrMessage);

            BelmevioMap fresh = Env.NewMap();
            // Reading into a fresh map proves the panel stored the values, since the written map
            // already held them locally.
            Sync.Read(link.Conn, Items(fresh, "STRINGS_CENTRAL").Concat(Items(fresh, "CENTRAL PARAMETERS")).ToArray(), 0, fresh);
            Assert.Equal("MAGAZZINO NORD", XMapUtils.GetCentralStringAsString(fresh, 0));
            Assert.Equal(0x0102030405060708UL, XMapUtils.GetCentralParamByParamID(fresh, "CenParam0048").BitmapULongValue);

            // A chunked first item followed by a distant one sends no empty packet.
            MapItem host = XMapUtils.GetCommunicatorParamByParamID(map, 3, "Communicator3_0054");
            MapItem ip = XMapUtils.GetCommunicatorParamByParamID(map, 3, "Communicator3_0000");
            Assert.True(Sync.Write(link.Conn, new[] { host, ip }, 0).Done);
            // The panel's log lines sent to it start with "<< ". No frame to panel 0 with length
            // byte 04 may appear.
            Assert.DoesNotContain(link.Panel.Lines, l => l.StartsWith("<< 00-16-64-04-"));
        }

        [Fact]
        public void RefusedWriteIsRetriedOnceThenReported()
        {
            BelmevioMap map = Env.NewMap();
            map.CurrentID = 9;
            // Panel 9 refuses this write. The error is −1, and the panel logs the same frame
            // twice: the first try and one retry.
            SyncResult w = Sync.Write(link.Conn, Items(map, "COMMAND"), 9);
            Assert.Equal(-1, w.ErrType);
            Assert.Contains("TIMEOUT/NACK WRITE", w.ErrMessage);
            link.Panel.WaitFor(l => l.StartsWith("<< 09-16-64-07-08-00-0F-00"), 5, 2);
            Assert.Equal(2, link.Panel.Lines.Count(l => l.StartsWith("<< 09-16-64-07-08-00-0F-00")));
        }

        [Fact]
        public void CrcDiffGivesTheSectionsChangedOnEitherSide()
        {
            BelmevioMap map = Env.NewMap();
            // Writing every PARAMETER section makes the panel match the map, so the diff starts
            // empty.
            MapItem[] parameters = map.GetRealSections().Where(s => s.TypeMode == MapSection.TMode.PARAMETER).SelectMany(s => s.Items).ToArray();
            Assert.True(Sync.Write(link.Conn, parameters, 0).Done);
            Assert.Empty(Diff(map));

            XMapUtils.SetActiveZone(map, 12, 1, true);
            // Activating zone 12 locally changes ZONE and its name section STRINGS_ZONE.
            Assert.Equal(new[] { "STRINGS_ZONE", "ZONE" }, Diff(map).Select(i => i.SectionID).Distinct().OrderBy(n => n));

            BelmevioMap other = Env.NewMap();
            XMapUtils.SetCentralStringAsString(other, 0, "ALTRA");
            // Another map changes the panel's central string, so STRINGS_CENTRAL differs even
            // though this map never changed.
            Assert.True(Sync.Write(link.Conn, Items(other, "STRINGS_CENTRAL"), 0).Done);
            Assert.Contains("STRINGS_CENTRAL", Diff(map).Select(i => i.SectionID));

            // Another panel's CRCs are compared with that panel's copy, whatever CurrentID is.
            BelmevioMap fifth = Env.NewMap();
            parameters = fifth.GetRealSections().Where(s => s.TypeMode == MapSection.TMode.PARAMETER).SelectMany(s => s.Items).ToArray();
            // CurrentID is set to 5 only while editing, so the zone change lands in panel 5's
            // copy.
            fifth.CurrentID = 5;
            XMapUtils.SetActiveZone(fifth, 12, 1, true);
            fifth.CurrentID = 0;
            Assert.True(Sync.Write(link.Conn, parameters, 5).Done);
            XMapUtils.SetCentralStringAsString(fifth, 5, "QUINTA");
            Assert.Equal(new[] { "CENTRAL PARAMETERS", "CENTRAL PARAMETERS FLG", "STRINGS_CENTRAL" }, Diff(fifth, 5).Select(i => i.SectionID).Distinct().OrderBy(n => n));
        }

        private MapItem[] Diff(BelmevioMap map, int panel = 0)
        {
            // The message callback also ends the wait and leaves diff null, so a failed diff makes
            // the caller's assertion fail. Up to 60 seconds are allowed.
            MapItem[] diff = null;
            var done = new ManualResetEventSlim();
            Ui.Run(() => link.Conn.GetCRCDiffItem(map, panel, (t, m) => done.Set(), items => { diff = items; done.Set(); }));
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
            return diff;
        }

        [Fact]
        public void NetworkedPanelAnswersThroughTicketAndSlot()
        {
            BelmevioMap map = Env.NewMap();
            SyncResult r = Sync.Read(link.Conn, Items(map, "SYSTEM_INFO").Concat(Items(map, "STRINGS_CENTRAL")).ToArray(), 5, map);
            Assert.Null(r.ErrMessage);
            map.CurrentID = 5;
            // CurrentID must be 5 to read panel 5's copy, which holds 1005.
            Assert.Equal(1005, XMapUtils.GetSystemInfoByParamID(map, "Identify0002").GetItemIntValue());
            link.Panel.WaitFor(l => l.StartsWith("<< 00-16-64-08-08-04-15-10"), 5);
        }

        [Fact]
        public void DelayedReplyThatNeverComesTimesOut()
        {
            BelmevioMap map = Env.NewMap();
            SyncResult r = Sync.Read(link.Conn, Items(map, "SYSTEM_INFO"), 9, map, null, 90);
            // This panel never sends the delayed reply, giving −2.
            Assert.Equal(-2, r.ErrType);
        }

        [Fact]
        public void SystemCommandWaitsForItsAcknowledge()
        {
            BelmevioMap map = Env.NewMap();
            MapItem[] command = XMapUtils.GetComandItem(map, XMapUtils.ComandType.LOOP_LEARN);
            Assert.True(Sync.Write(link.Conn, command, 0).Done);
            DateTime written = DateTime.Now;
            MapItem[] result = null;
            var done = new ManualResetEventSlim();
            Ui.Run(() => link.Conn.WaitAckCommand(map, XMapUtils.ComandType.LOOP_LEARN, new CancelSyncOperation(), (t, m) => done.Set(), items => { result = items; done.Set(); }));
            // Waiting for the acknowledge must clear modbus0011 and take over 2.5 seconds from the
            // write.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(result.Single(i => i.LogicId == "modbus0011").CurrentBitValue);
            Assert.True(DateTime.Now - written > TimeSpan.FromSeconds(2.5));
        }

        [Fact]
        public void CancelledReadGivesMinusThree()
        {
            BelmevioMap map = Env.NewMap();
            // Cancelling from the callback gives −3.
            SyncResult r = Sync.Read(link.Conn, Items(map, "STRINGS_ZONE"), 0, map, op => op.Cancel());
            Assert.Equal(-3, r.ErrType);
        }

        [Fact]
        public void NoPanelGivesNotConnected()
        {
            // Disconnecting and disposing the panel gives −1 with "NotConnected".
            link.Conn.doDisconnect();
            link.Panel.Dispose();
            try
            {
                BelmevioMap map = Env.NewMap();
                SyncResult r = Sync.Read(link.Conn, Items(map, "SYSTEM_INFO"), 0, map);
                Assert.Equal(-1, r.ErrType);
                Assert.Equal("NotConnected", r.ErrMessage);
            }
            finally
            {
                // Replacing link.Panel in finally keeps a panel for the tests that follow, even
                // when an assertion fails.
                link.Panel = new StandIn("COM9", "--offline", "9");
            }

            // A panel that goes away while linked fails the read and the write, reported as errors.
            Assert.Null(Sync.Read(link.Conn, Items(Env.NewMap(), "SYSTEM_INFO"), 0, Env.NewMap()).ErrMessage);
            link.Panel.Dispose();
            try
            {
                BelmevioMap map = Env.NewMap();
                Assert.Equal(-1, Sync.Read(link.Conn, Items(map, "SYSTEM_INFO"), 0, map).ErrType);
                SyncResult w = Sync.Write(link.Conn, Items(map, "STRINGS_CENTRAL"), 0);
                Assert.False(w.Done);
                Assert.Equal(-1, w.ErrType);
            }
            finally
            {
                link.Conn.doDisconnect();
                link.Panel = new StandIn("COM9", "--offline", "9");
            }
        }

        [Fact]
        public void ExampleReadsIntoItsEditorsAndWritesFromThem()
        {
            BelmevioMap map = Env.NewMap();
            TabControl tabs = Ui.Run(() =>
            {
                Example.MainForm form = new Example.MainForm(map);
                form.Show();
                return Ui.Find<TabControl>(form);
            });
            Ui.Run(() => Ui.Find<Button>(tabs.TabPages[0], "btnRead").PerformClick());
            // The serial number is the second MetroNumericUpDown on the first tab. The read is
            // polled up to 100 times at 100 ms until it shows 1000.
            Func<decimal> serial = () => Ui.Run(() => Ui.All(tabs.TabPages[0]).OfType<MetroNumericUpDown>().ElementAt(1).Value);
            for (int i = 0; i < 100 && serial() != 1000; i++) Thread.Sleep(100);
            Assert.Equal(1000, serial());

            TabPage names = Ui.Run(() => tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Nome centrale"));
            Ui.Run(() =>
            {
                tabs.SelectedTab = names;
                Ui.Find<MetroTextBox>(names).Text = "ESEMPIO";
                Ui.Find<Button>(names, "btnWrite").PerformClick();
            });
            BelmevioMap fresh = Env.NewMap();
            // The write from the button is asynchronous, so the panel is re-read up to 50 times
            // until it holds the new name.
            for (int i = 0; i < 50 && XMapUtils.GetCentralStringAsString(fresh, 0) != "ESEMPIO"; i++)
                Sync.Read(link.Conn, Items(fresh, "STRINGS_CENTRAL"), 0, fresh);
            Assert.Equal("ESEMPIO", XMapUtils.GetCentralStringAsString(fresh, 0));
            Ui.Run(() => tabs.FindForm().Hide());
        }

        /// <summary>
        /// An empty subclass lets the test create a connection of its own.
        /// </summary>
        private class DemoConnection : BelmeVioConnection
        {
        }

        [Fact]
        public void DemoModeAnswersWithoutAPanel()
        {
            // The connection_debug file exists only while the connection is being constructed, so
            // only construction sees it.
            File.WriteAllText("connection_debug", "");
            BelmeVioConnection demo = Ui.Run(() => new DemoConnection());
            File.Delete("connection_debug");
            try
            {
                BelmevioMap map = Env.NewMap();
                XMapUtils.SetCentralStringAsString(map, 0, "DEMO");
                Assert.True(Sync.Write(demo, Items(map, "STRINGS_CENTRAL"), 0).Done);
                SyncResult r = Sync.Read(demo, Items(map, "STRINGS_CENTRAL"), 0, map);
                Assert.Null(r.ErrMessage);
                Assert.Equal("DEMO", XMapUtils.GetCentralStringAsString(map, 0));
                // Only the written item comes back in Items.
                Assert.Single(r.Items);
            }
            finally
            {
                // The connection layer is closed even when an assertion fails.
                demo.CloseConnectionLayer();
            }
        }
    }
}
