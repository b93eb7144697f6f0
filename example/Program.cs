/*
 * Starts the example: the optional serial port is stored as a setting, the text files and the map
 * are loaded, and MainForm runs. The form has one tab per real section. Each tab's read and write
 * requests go through BelmeVioConnection for the panel in map.CurrentID. A button reads the items
 * whose CRC differs. The connection is taken on Load and closed on FormClosed.
 */
using System;
using System.Windows.Forms;
using belmeVio.Controls.Containers;
using belmeVio.Panels.Folders;
using CoreLib.Class;
using CoreLib.Connections;
using CoreLib.IniMap;
using xControls.Class;
using xControls.mapCtrl;

namespace Example
{
    /// <summary>
    /// A short caller of both libraries: a tab per real section of the map, read and written through
    /// BelmeVioConnection for the map's CurrentID.
    ///   Example.exe [map file] [serial port, kept in the user settings as USB_BELMEVIO]
    /// </summary>
    public class MainForm : Form
    {
        private readonly BelmevioMap map;
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Set only in the Load handler, so it is still null while the constructor runs.
        /// </summary>
        private BelmeVioConnection conn;

        public MainForm(BelmevioMap map)
        {
            this.map = map;
            Text = "Centrale";
            Width = 700;
            Height = 500;
            foreach (MapSection section in map.GetRealSections())
            {
                ctrlMapContainer container = new ctrlMapContainer(section) { Dock = DockStyle.Fill };
                // The sender is the array of items the container wants read.
                container.RequestRead += (sender, e) => Read((MapItem[])sender);
                // The completion callback does nothing, so the editors are not refreshed after a
                // write.
                container.RequestWrite += (sender, e) => conn.RequestWrite((MapItem[])sender, (byte)map.CurrentID, ShowError, () => { });
                TabPage page = new TabPage(section.Description);
                page.Controls.Add(container);
                tabs.TabPages.Add(page);
            }
            Button readDiff = new Button { Name = "btnReadDiff", Dock = DockStyle.Top };
            // Read is the callback, so the items found this way are then read like a container's
            // request.
            readDiff.Click += (sender, e) => conn.GetCRCDiffItem(map, map.CurrentID, ShowError, Read);
            LanguageManager.GetInstance().TranslateCtrl(readDiff);
            // The tabs are added before the button, so the Top button is docked first and the Fill
            // tabs take the space below it.
            Controls.Add(tabs);
            Controls.Add(readDiff);
            // The connection posts its callbacks to the thread that makes it: this one.
            Load += (sender, e) => conn = BelmeVioConnection.GetInstance();
            FormClosed += (sender, e) => conn.CloseConnectionLayer();
        }

        private void Read(MapItem[] items)
        {
            // The result is not used; every editor in every tab is repainted instead.
            conn.RequestRead(items, (byte)map.CurrentID, map, ShowError, result => RefreshEditors(tabs));
        }

        private static void RefreshEditors(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                // The walk stops at an xMapControl and goes down into any other container.
                if (c is xMapControl) c.Refresh();
                else RefreshEditors(c);
            }
        }

        private void ShowError(int errorType, string errMessage)
        {
            LanguageManager.GetInstance().ShowErrorOkMessageBox(errMessage);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // The port is stored before any other setup; with fewer than two arguments the stored
            // setting is left as it was.
            if (args.Length > 1) ConfigManager.GetInstance().SetByTagName("USB_BELMEVIO", args[1]);
            LanguageManager.InitTextFromIniFile();
            HelpText.InitTextFromIniFile();
            LocalToolTipManager.InitTextFromIniFile();
            BelmevioMap map = new BelmevioMap(args.Length > 0 ? args[0] : "maps/sample_map.ini");
            Application.Run(new MainForm(map));
        }
    }
}
