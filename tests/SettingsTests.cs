/*
 * Checks the settings and log managers, the translation, help and tooltip lookups, and small
 * helpers for dictionaries, JSON fragments, images, flags and nibbles. Tests that need settings or
 * texts call Env.Init or Env.NewMap first, which loads the text files once for the whole run.
 * ConfigManager and LanguageManager come from GetInstance, so a test that changes a shared setting
 * restores the old value in finally. Controls and menus are built inside Ui.Run, on the single UI
 * thread.
 */
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using belmeVio.Panels.Folders;
using CoreLib.Class;
using CoreLib.IniMap;
using xControls.Class;
using Xunit;
using static CoreLib.Class.Utils;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsLookInTheUserFileThenTheGlobalOneThenTheDefault()
        {
            Env.Init();
            ConfigManager cfg = ConfigManager.GetInstance();
            // The user settings file sits in Config under the parent of the user app-data folder.
            string userFile = Path.Combine(Directory.GetParent(Application.UserAppDataPath).FullName, "Config", "user.xml");
            string old = cfg.GetByTagName("LngDebugMode");
            cfg.SetByTagName("LngDebugMode", "1");
            try
            {
                Assert.True(cfg.LngDebugMode());
                Assert.Contains("<LngDebugMode>1</LngDebugMode>", File.ReadAllText(userFile));
                // With the third argument true, the lookup skips the user file; the global file
                // still holds 0.
                Assert.Equal("0", cfg.GetByTagName("LngDebugMode", "", true));
                Assert.False(cfg.isAbilitaNet());
                cfg.SetByTagName("NoSuchTag", "y");
                // A tag unknown to the settings reads back the given default "x" even after being
                // set.
                Assert.Equal("x", cfg.GetByTagName("NoSuchTag", "x"));
            }
            finally
            {
                // Restores the shared setting so later tests see the old value.
                cfg.SetByTagName("LngDebugMode", old);
            }
        }

        [Fact]
        public void LogsOneFilePerSourceAndDebugOnlyInDebugMode()
        {
            Env.Init();
            LogManager log = new LogManager();
            // Before EnableDebugMode, debug lines are dropped.
            log.logDebug(LogSource.SENSOR, "nascosto");
            // The extra arguments fill the {0} and {1} placeholders.
            log.logInfo(LogSource.SENSOR, "sensore {0} in zona {1}", "PIR", "3");
            // Extra arguments after the message are appended, joined by ';'.
            log.logError(LogSource.SENSOR, "guasti", "a", "b");
            log.EnableDebugMode();
            log.logDebug(LogSource.SENSOR, "visibile");
            // Each source has its own log file; ReadShared opens it with ReadWrite sharing, since
            // the logger may still have it open.
            string text = Env.ReadShared(Path.Combine(Env.LogFolder, "sensor.log"));
            Assert.DoesNotContain("nascosto", text);
            Assert.Contains("INFO - sensore PIR in zona 3", text);
            Assert.Contains("ERROR - guasti a;b", text);
            Assert.Contains("DEBUG - visibile", text);
        }
    }

    public class LanguageTests
    {
        [Fact]
        public void TranslatesTextsControlsMenusMapItemsAndSensors()
        {
            BelmevioMap map = Env.NewMap();
            LanguageManager lng = LanguageManager.GetInstance();
            Assert.Equal(new[] { "it" }, lng.getAvailableLng());
            Assert.Equal("Centrale non collegata", lng.TranslateStatic("NotConnected"));
            // The argument fills the message, giving "(-2)".
            Assert.Equal("Errore di comunicazione (-2)", lng.TranslateStatic("SYNC_ERR", -2));
            Assert.Equal("Sconosciuto", lng.TranslateStatic("Sconosciuto"));
            Assert.Equal("Rivelatore infrarosso", lng.TranslateSensor("SENS_PIR_EXT"));
            Assert.Equal("Comunicatore GSM", lng.TranslateMapItem(XMapUtils.GetCentralFlagByParamID(map, "Cent_Flags0017")));
            // A WIZARD item with no text gives null rather than an empty string.
            Assert.Null(lng.TranslateMapItem(map.GetSectionByName("WIZARD").Items[1]));
            Assert.Equal(new[] { "Normale", "Test" }, XMapUtils.GetCentralParamByParamID(map, "CenParam0008").CmbItems.Select(c => c.valore));

            // Controls and menus are created on the UI thread, as the host program does.
            Ui.Run(() =>
            {
                Panel page = new Panel { Name = "pageCentral" };
                Button read = new Button { Name = "btnRead" };
                Button write = new Button { Name = "btnWrite" };
                page.Controls.Add(read);
                page.Controls.Add(write);
                // TranslateCtrl returns true when it found a text for the control.
                Assert.True(lng.TranslateCtrl(read) && lng.TranslateCtrl(write));
                Assert.Equal("Leggi parametri", read.Text);
                Assert.Equal("Scrivi", write.Text);
                // A control whose name has no text returns false.
                Assert.False(lng.TranslateCtrl(new Label { Name = "lblNone" }));
                TabControl tabs = new TabControl { Name = "tabMain" };
                tabs.TabPages.Add(new TabPage { Name = "pageCentral" });
                // Translating the TabControl also sets the text of its pages.
                Assert.True(lng.TranslateCtrl(tabs));
                Assert.Equal("Centrale", tabs.TabPages[0].Text);

                ContextMenuStrip menu = new ContextMenuStrip();
                ToolStripMenuItem item = new ToolStripMenuItem { Name = "mnuRead" };
                item.DropDownItems.Add(new ToolStripMenuItem { Name = "mnuWrite" });
                menu.Items.Add(item);
                // Items in the nested drop-down are translated as well.
                lng.TranslateContextMenuStrip(menu);
                Assert.Equal("Leggi", item.Text);
                Assert.Equal("Scrivi", item.DropDownItems[0].Text);

            });
            Assert.Equal("Rivelatore infrarosso", lng.TranslateSensorDescription(1, 0));
            // The second argument picks a variant: 0 gives the base text, 2 gives the exterior
            // one.
            Assert.Equal("Rivelatore infrarosso da esterno", lng.TranslateSensorDescription(1, 2));
            // An unknown sensor type gives an empty string.
            Assert.Equal("", lng.TranslateSensorDescription(2, 0));
            Assert.StartsWith("Rivelatore volumetrico", lng.TranslateSensorLongDescription(1));
            Assert.Equal("https://example.invalid/prodotto?id=pir", lng.TranslateSensorProductLink(1));
            Assert.EndsWith("pir.pdf", lng.TranslateSensorManualLink(1));
        }

        [Fact]
        public void PageHelpAndControlTips()
        {
            Env.Init();
            HelpText help = new HelpText();
            Assert.Equal("Parametri centrale", help.GetTitle("central parameters"));
            Assert.StartsWith("Numero di loop", help.GetHelp("CENTRAL PARAMETERS"));
            Assert.Equal("", help.GetHelp("nessuna"));

            LocalToolTipManager tips = new LocalToolTipManager();
            // Another instance is created and disposed; the first one must still answer
            // afterwards.
            new LocalToolTipManager().Dispose();
            Assert.Equal("Secondi prima dell'allarme\ndopo l'ingresso", tips.GetStringByKey("CenParam0024"));
            Assert.Equal("", tips.GetStringByKey("nessuna"));
            // With debugMode on, a missing key returns the key itself. The flag is static, so
            // finally turns it off again.
            LocalToolTipManager.debugMode = true;
            try
            {
                Assert.Equal("nessuna", tips.GetStringByKey("nessuna"));
            }
            finally
            {
                LocalToolTipManager.debugMode = false;
            }
        }
    }

    public class UtilsTests
    {
        [Fact]
        public void DictionariesAndJson()
        {
            var data = new System.Collections.Generic.Dictionary<int, byte[]> { { 1, new byte[] { 1 } }, { 2, new byte[0] } };
            // Each value is Base64 ({1} becomes AQ==), and an empty array becomes nothing. Each
            // entry is key ':' value, and entries are joined by '#'.
            Assert.Equal("1:AQ==#2:", Utils.DictIntByteArrayToString(data));
            Assert.Equal(new byte[] { 1 }, Utils.DictIntByteArrayFromString("1:AQ==#2:")[1]);
            // A single entry with a non-numeric key empties the whole result.
            Assert.Empty(Utils.DictIntByteArrayFromString("1:AQ==#x:AQ=="));
            // The quote in the key is escaped, the brackets are stripped from the value, and a
            // trailing space follows.
            Assert.Equal("\"a\\\"b\": \"c\" ", Utils.ToJSonString("a\"b", "[c]"));
            // An integer value has no quotes and no trailing space.
            Assert.Equal("\"n\": 5", Utils.ToJSonInt("n", 5));
            // The backslash in the value is doubled.
            Assert.Equal("\"path\": \"C:\\\\dati\" ", Utils.ToJSonString("path", @"C:\dati"));
        }

        [Fact]
        public void Images()
        {
            Bitmap image = new Bitmap(4, 2);
            image.SetPixel(1, 1, Color.FromArgb(200, 100, 50));
            Bitmap grey = Utils.ImgToGrayScale(image, false);
            // The expected grey is 124, not the plain mean 350 / 3 ≈ 116.7.
            Assert.Equal(Color.FromArgb(124, 124, 124).ToArgb(), grey.GetPixel(1, 1).ToArgb());
            Assert.Equal(new Size(8, 6), Utils.ResizeBitmap(image, 8, 6).Size);
            Assert.Null(Utils.ImgToGrayScale(null));
        }

        [Fact]
        public void SmallHelpers()
        {
            Assert.Equal("Uno", new CmbItem(1, "Uno").ToString());
            DHash hash = new DHash();
            hash.Add("a", 1, "x");
            hash.Add("a", 1, "y");
            // Adding the same key pair again replaces the earlier value.
            Assert.Equal("y", hash.Get("a", 1));
            Assert.Null(hash.Get("b", 1));

            CoreLib.EEProm.BITMAP8 bits = new CoreLib.EEProm.BITMAP8();
            FlagContainer flag = new FlagContainer(bits, CoreLib.EEProm.BITMAP8_FLAGS._BIT2, "bit 2");
            flag.Set();
            Assert.True(flag.Get());
            // _BIT2 sets the value 4.
            Assert.Equal(4, bits.IntValue);
            flag.UnSet();
            Assert.False(flag.Get());
            CoreLib.EEProm.BITMAP16 register = new CoreLib.EEProm.BITMAP16 { IntValue = 0x1200 };
            new FlagContainer(register, CoreLib.EEProm.BITMAP8_FLAGS._BIT2, "bit 2").Set();
            // On a 16-bit register, setting the flag keeps the upper byte 0x12.
            Assert.Equal(0x1204, register.IntValue);

            byte high, low;
            // SetNibble puts its first argument in the high nibble, so 3 and 10 give 0x3A;
            // GetNibble splits that byte back into 3 and 10.
            NIBBLE.GetNibble(NIBBLE.SetNibble(3, 10), out high, out low);
            Assert.Equal(0x3A, NIBBLE.SetNibble(3, 10));
            Assert.Equal(new byte[] { 3, 10 }, new[] { high, low });
        }
    }
}
