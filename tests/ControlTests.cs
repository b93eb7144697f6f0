/*
 * Drives the map editors, the section and item containers, the grid and the themed controls inside
 * real forms, with every step run through Ui.Run so controls are created and their events handled
 * on the UI thread. Most tests build a fresh map with Env.NewMap, bind an editor to one MapItem,
 * find its inner Metro or WinForms control with Ui.Find, set that control's value and then assert
 * on the item, the map's Modified flag and the events raised. The grid and themed-control tests
 * need no map and call only Env.Init. Raise fires protected Control event methods through
 * reflection, so clicks and mouse entries happen without real input, and Border reads the painted
 * border colour from a rendered pixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using belmeVio.Controls.Containers;
using CoreLib.IniMap;
using MetroFramework;
using MetroFramework.Controls;
using xControls.Class;
using xControls.ctrl;
using xControls.mapCtrl;
using xControls.mapCtrl.Containers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The editors in forms on the UI thread, under Xvfb.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Looks up a non-public instance method by name, such as OnClick or OnMouseEnter, and
        /// calls it with EventArgs.Empty. Handlers then run just as they would for a real click or
        /// mouse entry. The name must match exactly one such method reachable from Control, or the
        /// reflection lookup fails.
        /// </summary>
        private static void Raise(Control c, string method)
        {
            // GetMethod returns null for a misspelled name, so the Invoke that follows would throw
            // NullReferenceException.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Each block sets an editor's inner control and then checks three things: the value
        /// written back to the MapItem, map.Modified, and the sender of ValueChanged or
        /// ItemSelected, which is the MapItem itself.
        /// </summary>
        [Fact]
        public void ItemEditorsShowWriteBackAndReport()
        {
            BelmevioMap map = Env.NewMap();
            Ui.Run(() =>
            {
                MapItem key = XMapUtils.GetCentralParamByParamID(map, "CenParam0040");
                // The value is set before the editor exists, so the first assertion checks the
                // initial display: hex with a 0x prefix, padded to the 8 digits that MaxLength
                // allows.
                key.BitmapULongValue = 0xBEEF;
                xMapTextControl text = new xMapTextControl(key);
                Form form = Ui.Show(text);
                MetroTextBox txt = Ui.Find<MetroTextBox>(text);
                Assert.Equal("0x0000BEEF", txt.Text);
                Assert.Equal(8, txt.MaxLength);
                Assert.Equal("Chiave impianto", text.MapLabel);
                object changedItem = null, selectedItem = null;
                text.ValueChanged += (s, e) => changedItem = s;
                text.ItemSelected += (s, e) => selectedItem = s;
                // Typed text without a prefix is still read as hex, so "CAFE" stores 0xCAFE
                // (51966).
                txt.Text = "CAFE";
                Assert.Equal(0xCAFEUL, key.BitmapULongValue);
                Assert.True(map.Modified);
                Assert.Same(key, changedItem);
                // A simulated click on the inner box raises ItemSelected with the item as sender.
                Raise(txt, "OnClick");
                Assert.Same(key, selectedItem);
                // Read-only mode disables the inner box rather than hiding it.
                text.SetReadOnly();
                Assert.False(txt.Enabled);
                text.SetGridMode(true);
                Assert.True(text.ViewModeGrid);
                text.SetGridMode(false);
                Assert.False(text.ViewModeGrid);

                MapItem entry = XMapUtils.GetCentralParamByParamID(map, "CenParam0024");
                xMapNumericControl numeric = new xMapNumericControl(entry);
                form.Controls.Add(numeric);
                MetroNumericUpDown num = Ui.Find<MetroNumericUpDown>(numeric);
                // A Maximum of 60 with one decimal place means the stored integer is the shown
                // value times ten, so 12.5 is stored as 125.
                Assert.Equal(60m, num.Maximum);
                Assert.Equal(1, num.DecimalPlaces);
                num.Value = 12.5m;
                Assert.Equal(125, entry.GetItemIntValue());

                MapItem mode = XMapUtils.GetCentralParamByParamID(map, "CenParam0008");
                xMapComboControl combo = new xMapComboControl(mode);
                form.Controls.Add(combo);
                ComboBox cmb = Ui.Find<ComboBox>(combo);
                Assert.Equal("Normale", cmb.Text);
                // The combo stores the selected index, so index 1 becomes the item's int value 1.
                cmb.SelectedIndex = 1;
                Assert.Equal(1, mode.GetItemIntValue());

                MapItem gsm = XMapUtils.GetCommunicatorParamByParamID(map, 1, "Communicator0002");
                xMapToggleControl toggle = new xMapToggleControl(gsm);
                xMapCheckControl check = new xMapCheckControl(XMapUtils.GetCommunicatorParamByParamID(map, 1, "Communicator0001"));
                form.Controls.Add(toggle);
                form.Controls.Add(check);
                // Turning on the toggle for Communicator0002 and the check box for
                // Communicator0001 sets both flags that GetXGSM485Comm and GetEwebComm report.
                Ui.Find<MetroToggle>(toggle).Checked = true;
                Ui.Find<MetroCheckBox>(check).Checked = true;
                Assert.True(XMapUtils.GetXGSM485Comm(map) && XMapUtils.GetEwebComm(map));

                MapItem start = XMapUtils.GetTimerParamByParamID(map, 0, "Timers0000");
                // 135 minutes is shown as 2 in numH. Changing numM to 30 then stores 2 × 60 + 30 =
                // 150.
                start.SetItemIntValue(135);
                xMapTimeCtrl time = new xMapTimeCtrl(start);
                form.Controls.Add(time);
                Assert.Equal(2m, Ui.Find<MetroNumericUpDown>(time, "numH").Value);
                time.ValueChanged += (s, e) => changedItem = s;
                // Modified is cleared first, so the assertion below proves that this edit alone
                // set it again.
                map.Modified = false;
                Ui.Find<MetroNumericUpDown>(time, "numM").Value = 30;
                Assert.Equal(150, start.GetItemIntValue());
                Assert.Same(start, changedItem);
                Assert.True(map.Modified);

                MapItem serial = XMapUtils.GetSystemInfoByParamID(map, "Identify0002");
                // The code editor shows the bytes in reverse order. With bytes 4,3,2,1, txtC1
                // shows the last byte (1) and txtC4 edits byte 0.
                serial.Bitmap.FromByteArray(new byte[] { 4, 3, 2, 1 }, 0);
                xMapCodeControl code = new xMapCodeControl(serial);
                form.Controls.Add(code);
                Assert.Equal("1", Ui.Find<MetroTextBox>(code, "txtC1").Text);
                code.ValueChanged += (s, e) => changedItem = s;
                Ui.Find<MetroTextBox>(code, "txtC4").Text = "9";
                Assert.Equal(new byte[] { 9, 3, 2, 1 }, serial.Bitmap.ToByteArray());
                Assert.Same(serial, changedItem);
                // Text that is not a number stores 0 in its byte: "x" in txtC3 zeroes byte 1.
                Ui.Find<MetroTextBox>(code, "txtC3").Text = "x";
                Assert.Equal(new byte[] { 9, 0, 2, 1 }, serial.Bitmap.ToByteArray());

                // MapLabel is read here through the base xMapControl type, for an item of the
                // WIZARD section.
                xMapControl untranslated = new xMapComboControl(map.GetSectionByName("WIZARD").Items[1]);
                Assert.Equal("Tipo di impianto", untranslated.MapLabel);
                form.Close();
            });
        }

        /// <summary>
        /// Input that does not fit the item paints the box LightCoral, and valid input paints it
        /// White again.
        /// </summary>
        [Fact]
        public void TextEditorMarksAValueThatDoesNotFit()
        {
            BelmevioMap map = Env.NewMap();
            Ui.Run(() =>
            {
                MapItem ip = XMapUtils.GetCommunicatorParamByParamID(map, 3, "Communicator3_0000");
                MetroTextBox txt = Ui.Find<MetroTextBox>(new xMapTextControl(ip));
                txt.Text = "300.1.1.1";
                Assert.Equal(Color.LightCoral, txt.BackColor);
                // 300 does not fit an IP octet: the box is marked, yet the stored first octet
                // becomes 300 − 256 = 44.
                Assert.Equal("44.1.1.1", CoreLib.EEProm.BITMAP8.GetIP4AddressString(ip.Bitmap.ToByteArray()));
                txt.Text = "10.0.0.1";
                Assert.Equal(Color.White, txt.BackColor);

                MapItem offset = XMapUtils.GetCentralParamByParamID(map, "CenParam0056");
                MetroTextBox signed = Ui.Find<MetroTextBox>(new xMapTextControl(offset));
                // A signed item accepts a minus sign and stores −12 in BitmapLongValue.
                signed.Text = "-12";
                Assert.Equal(-12, offset.BitmapLongValue);
                // Non-numeric text is marked and the earlier −12 is kept.
                signed.Text = "dodici";
                Assert.Equal(Color.LightCoral, signed.BackColor);
                Assert.Equal(-12, offset.BitmapLongValue);
            });
        }

        /// <summary>
        /// Covers grouping into tabs, repeated blocks, single-group views, stacking, and the
        /// read-only SYSTEM_INFO view with auto-read.
        /// </summary>
        [Fact]
        public void SectionViewLaysOutGroupsAndRepeatsAndRaisesRequests()
        {
            BelmevioMap map = Env.NewMap();
            var autoRead = new ManualResetEventSlim();
            ctrlMapContainer info = null;
            Ui.Run(() =>
            {
                ctrlMapContainer central = new ctrlMapContainer(map.GetSectionByName("CENTRAL PARAMETERS"));
                Form form = Ui.Show(central);
                // The tab titles come from the section's groups.
                Assert.Equal(new[] { "Generale", "Codici" }, Ui.Find<MetroTabControl>(central).TabPages.Cast<TabPage>().Select(p => p.Text));
                MapItem[] requested = null;
                // Both request events pass the MapItem[] to send as their sender.
                central.RequestRead += (s, e) => requested = (MapItem[])s;
                central.RequestWrite += (s, e) => requested = (MapItem[])s;
                Ui.Find<Button>(central, "btnRead").PerformClick();
                Assert.Equal(8, requested.Length);

                ctrlMapContainer phones = new ctrlMapContainer(map.GetSectionByName("COMMUNICATOR2"));
                form.Controls.Add(phones);
                phones.RequestWrite += (s, e) => requested = (MapItem[])s;
                // A repeated section shows numRepeat, capped at 3. The items sent on Write all
                // carry the chosen block (2) as RepeatId.
                NumericUpDown numRepeat = Ui.Find<NumericUpDown>(phones, "numRepeat");
                Assert.True(numRepeat.Visible);
                Assert.Equal(3m, numRepeat.Maximum);
                numRepeat.Value = 2;
                Ui.Find<Button>(phones, "btnWrite").PerformClick();
                Assert.Equal(3, requested.Length);
                Assert.All(requested, i => Assert.Equal(2, i.RepeatId));

                // One group of a repeated section, block by block.
                ctrlMapContainer options = new ctrlMapContainer(map.GetSectionByName("COMMUNICATOR2"), 1);
                // Passing group 1 as the second constructor argument limits the view to that
                // group's two editors. The read then asks for Communicator2_0008 and
                // Communicator2_0009 of block 1.
                form.Controls.Add(options);
                options.RequestRead += (s, e) => requested = (MapItem[])s;
                NumericUpDown optionRepeat = Ui.Find<NumericUpDown>(options, "numRepeat");
                Assert.Equal(3m, optionRepeat.Maximum);
                optionRepeat.Value = 1;
                Assert.True(Ui.Find<Button>(options, "btnRead").Visible && Ui.Find<Button>(options, "btnWrite").Visible);
                Assert.Equal(2, Ui.All(options).OfType<xMapControl>().Count());
                Ui.Find<Button>(options, "btnRead").PerformClick();
                Assert.Equal(new[] { "Communicator2_0008", "Communicator2_0009" }, requested.Select(i => i.LogicId));
                Assert.All(requested, i => Assert.Equal(1, i.RepeatId));

                // Items with G= and no group names: each block's editors once, stacked.
                string file = Path.GetTempFileName();
                // The section repeats twice and holds items A and B, tagged G=0 and G=1 with no
                // group names.
                File.WriteAllText(file, string.Join("\n", "[PAIRS]", "TYPE=DATA", "ADDR_BASE=0x10", "FRAME_LEN=4", "REPEATED=2", "ITEM_0=A;a;PairA;;U8;G=0", "ITEM_1=B;b;PairB;;U8;G=1"));
                ctrlMapContainer pairs = new ctrlMapContainer(new BelmevioMap(file).GetSectionByName("PAIRS"));
                form.Controls.Add(pairs);
                xMapControl[] editors = Ui.All(pairs).OfType<xMapControl>().ToArray();
                // Two editors result: A at Top 0 and B directly under it, at editors[0].Height.
                Assert.Equal(new[] { 0, editors[0].Height }, editors.Select(c => c.Top));

                info = new ctrlMapContainer(map.GetSectionByName("SYSTEM_INFO"));
                form.Controls.Add(info);
                // SYSTEM_INFO hides Write and disables its text boxes.
                Assert.False(Ui.Find<Button>(info, "btnWrite").Visible);
                Assert.False(Ui.Find<MetroTextBox>(info).Enabled);
                info.RequestRead += (s, e) => autoRead.Set();
                // Checking chkAutoRead must eventually raise RequestRead, which sets autoRead.
                Ui.Find<CheckBox>(info, "chkAutoRead").Checked = true;
            });
            // The wait runs after Ui.Run returns, so an auto-read raised later is also seen. Up to
            // 10 seconds are allowed.
            Assert.True(autoRead.Wait(TimeSpan.FromSeconds(10)));
            // Resources are released on the UI thread once the auto-read has been observed.
            Ui.Run(() => info.releaseResource());
        }

        [Fact]
        public void ItemListStacksEditorsAndRefreshesThem()
        {
            BelmevioMap map = Env.NewMap();
            Ui.Run(() =>
            {
                // COMMUNICATOR1's four items give toggle, toggle, numeric and combo editors,
                // stacked so each one starts where the one before it ends.
                xMapItemContainer list = new xMapItemContainer(map.GetSectionByName("COMMUNICATOR1").Items.ToArray());
                Ui.Show(list);
                xMapControl[] editors = list.Controls.Cast<xMapControl>().ToArray();
                Assert.Equal(new[] { typeof(xMapToggleControl), typeof(xMapToggleControl), typeof(xMapNumericControl), typeof(xMapComboControl) }, editors.Select(e => e.GetType()));
                Assert.Equal(editors[0].Height, editors[1].Top);
                // The map is changed behind the editors, so the toggle only shows the new eweb
                // flag after RefreshAll reloads every editor.
                XMapUtils.SetEwebComm(map, true);
                list.RefreshAll();
                Assert.True(Ui.Find<MetroToggle>(editors[0]).Checked);
            });
        }

        /// <summary>
        /// Header captions come from the keys given to xGridField. A positive ColWidth gives an
        /// absolute column, a negative one a percent column, and Hide drops the column. ACTIVE has
        /// no attribute and still shows, as "Attivo".
        /// </summary>
        public class Row
        {
            [xGridField("GRID_Name", ColWidth = 120)]
            public string Name { get; set; }
            [xGridField("GRID_Zone", ColWidth = -25)]
            public int Zone { get; set; }
            [xGridField("GRID_Secret", Hide = true)]
            public string Secret { get; set; }
            public bool ACTIVE { get; set; }
        }

        [Fact]
        public void GridShowsObjectsAndSelectsRows()
        {
            Env.Init();
            Ui.Run(() =>
            {
                xGrid grid = new xGrid();
                Ui.Show(grid);
                List<Row> rows = new List<Row> { new Row { Name = "Ingresso", Zone = 1 }, new Row { Name = "Garage", Zone = 2, ACTIVE = true } };
                grid.setData(rows);
                TableLayoutPanel tbl = Ui.Find<TableLayoutPanel>(grid);
                // Row 0 holds the headers, and data rows start at row 1.
                Assert.Equal(new[] { "Nome", "Zona", "Attivo" }, Enumerable.Range(0, 3).Select(c => tbl.GetControlFromPosition(c, 0).Text));
                Assert.Equal(SizeType.Absolute, tbl.ColumnStyles[0].SizeType);
                Assert.Equal(SizeType.Percent, tbl.ColumnStyles[1].SizeType);
                // The bool of the second data row (Garage) is shown as "True".
                Assert.Equal("True", tbl.GetControlFromPosition(2, 2).Text);

                object clicked = null;
                grid.cellClickEvent += (s, e) => clicked = s;
                // Clicking any cell reports that row's object as sender and shades the whole row
                // LightGray. Clicking another row clears the shade.
                Raise(tbl.GetControlFromPosition(1, 2), "OnClick");
                Assert.Same(rows[1], clicked);
                Assert.Equal(Color.LightGray, tbl.GetControlFromPosition(0, 2).BackColor);
                Raise(tbl.GetControlFromPosition(0, 1), "OnClick");
                Assert.Same(rows[0], clicked);
                Assert.NotEqual(Color.LightGray, tbl.GetControlFromPosition(0, 2).BackColor);

                // Loading again starts under the header and releases the grid's own cells; a row
                // added later lines up with the header.
                Control oldHeader = tbl.GetControlFromPosition(0, 0);
                // Calling setData again disposes the old header and rebuilds it from row 0, so
                // Garage is still in row 2.
                grid.setData(rows);
                Assert.True(oldHeader.IsDisposed);
                Assert.Equal("Garage", tbl.GetControlFromPosition(0, 2).Text);
                // AddRow appends under the last data row, at row 3.
                grid.AddRow(new Row { Name = "Cantina", Zone = 3 });
                Assert.Equal("Cantina", tbl.GetControlFromPosition(0, 3).Text);

                // A first row on a fresh grid takes the header's columns only.
                xGrid fresh = new xGrid();
                Ui.Show(fresh);
                fresh.cellClickEvent += (s, e) => clicked = s;
                // On a grid that has no data yet, the first AddRow builds the header: three
                // columns, with Secret hidden.
                fresh.AddRow(rows[0]);
                TableLayoutPanel freshTbl = Ui.Find<TableLayoutPanel>(fresh);
                Assert.Equal(3, freshTbl.ColumnStyles.Count);
                Raise(freshTbl.GetControlFromPosition(1, 1), "OnClick");
                Assert.Same(rows[0], clicked);
            });
        }

        [Fact]
        public void ThemedControls()
        {
            Env.Init();
            Ui.Run(() =>
            {
                xButton button = new xButton();
                // Every ImageType value must give a 16×16 image.
                foreach (xButton.ImageType image in Enum.GetValues(typeof(xButton.ImageType)))
                {
                    button.SetImage(image);
                    Assert.Equal(new Size(16, 16), button.Image.Size);
                }
                // A button named btnWrite takes its caption from the name. The Text set afterwards
                // is replaced, so it reads "Scrivi".
                button.Name = "btnWrite";
                button.Text = "altro";
                Assert.Equal("Scrivi", button.Text);
                // xLabel, xTile and xGroupBox follow the same rule when named btnRead, btnReadDiff
                // or chkAutoRead.
                Assert.Equal("Leggi", new xLabel("btnRead").Text);
                Assert.Equal("Leggi differenze", new xLabel("btnReadDiff").Text);
                Assert.Equal("Leggi", new xTile { Name = "btnRead" }.Text);
                xGroupBox group = new xGroupBox { Text = "Zone" };
                group.Name = "chkAutoRead";
                group.Text = "altro";
                Assert.Equal("Lettura automatica", group.Text);

                xNumericUD numeric = new xNumericUD { Maximum = 10 };
                int changes = 0;
                numeric.ValueChanged += (s, e) => changes++;
                numeric.Value = 5;
                MetroTextBox typed = Ui.Find<MetroTextBox>(numeric);
                Assert.Equal("5", typed.Text);
                // A value above Maximum throws rather than being clamped.
                Assert.Throws<ArgumentOutOfRangeException>(() => numeric.Value = 11);
                Raise(Ui.Find<MetroButton>(numeric, "btnUp"), "OnClick");
                Assert.Equal("6", typed.Text);
                Raise(Ui.Find<MetroButton>(numeric, "btnDown"), "OnClick");
                typed.Text = "10";
                Raise(Ui.Find<MetroButton>(numeric, "btnUp"), "OnClick");
                Assert.Equal(10m, numeric.Value);
                // Four changes are counted: 0→5, up to 6, down to 5, and the move to 10. Pressing
                // up at Maximum leaves 10.
                Assert.Equal(4, changes);

                MetroNumericUpDown metro = new MetroNumericUpDown();
                // The colours follow theme, alternate and enabled state as given by
                // MetroPaintNumericUpDown.
                Assert.Equal(MetroPaintNumericUpDown.BackColorNormal(MetroThemeStyle.Light), metro.BackColor);
                metro.Theme = MetroThemeStyle.Dark;
                metro.UseAlternateColors = true;
                Assert.Equal(MetroPaintNumericUpDown.BackColorAlternate(MetroThemeStyle.Dark), metro.BackColor);
                metro.Enabled = false;
                Assert.Equal(MetroPaintNumericUpDown.ForeColorDisabled(MetroThemeStyle.Dark), metro.ForeColor);
                metro.Enabled = true;
                // The control is hosted in a shown form so that it can be drawn for Border.
                Form form = Ui.Show(new Panel());
                form.Controls.Add(metro);
                Assert.Equal(MetroPaintNumericUpDown.BorderColorNormal(MetroThemeStyle.Dark).ToArgb(), Border(metro));
                // Mouse enter switches the border to the hot colour.
                Raise(metro, "OnMouseEnter");
                Assert.Equal(MetroPaintNumericUpDown.BorderColorHot(MetroThemeStyle.Dark).ToArgb(), Border(metro));
                form.Close();
            });
        }

        /// <summary>
        /// Draws the control into a bitmap and samples the pixel at the left edge, half-way down;
        /// for a height of 23 that is (0, 11). ARGB ints are returned because Color equality also
        /// compares names.
        /// </summary>
        private static int Border(Control c)
        {
            using (Bitmap shot = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(shot, new Rectangle(0, 0, c.Width, c.Height));
                return shot.GetPixel(0, c.Height / 2).ToArgb();
            }
        }
    }
}
