/*
 * Holds translated UI text in string tables filled from ini-style files in the languages folder,
 * keyed by section and by control, menu or item names. The single instance reads its language ID
 * from config when it is built. The static InitTextFromIniFile must then run to load
 * "<id>_string.ini" and "<id>_sensori.lang" and to read the debug flags; until then every lookup
 * misses and callers get their fallbacks. The Translate methods read the tables, and in debug mode
 * they append the key in brackets. The loaders only add keys and never remove any, so the first
 * definition of a key wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using CoreLib.IniMap;

namespace CoreLib.Class
{
    /// <summary>
    /// Dove possibile ho tolto lo static alla MainForm per renderla utilizzabili da più progetti contemporaneamente
    /// nel caso di lingue considerandolo singleton riabilito l'approccio statico come pattern
    /// </summary>
    public class LanguageManager
    {
        private static LanguageManager _instance;

        /// <summary>
        /// The logger is fetched when the instance is built and is used for format errors in the
        /// Translate methods.
        /// </summary>
        protected LogManager log = LogManager.GetInstance();

        /// <summary>
        /// Filled from the [static] section. It serves TranslateStatic and every message box
        /// helper, and is the table that "$" references in that section resolve against.
        /// </summary>
        protected Dictionary<string, string> htStatic = new Dictionary<string, string>();
        /// <summary>
        /// Filled from [controls]. Keys are a control name, "Parent.Control", or either form
        /// followed by ".TabPageName" for tab pages.
        /// </summary>
        protected Dictionary<string, string> htCtrl = new Dictionary<string, string>();
        /// <summary>
        /// Filled from [menu] and keyed by the ToolStripMenuItem name alone, with no parent prefix.
        /// </summary>
        protected Dictionary<string, string> htMnu = new Dictionary<string, string>();
        /// <summary>
        /// Filled from [map] and keyed by MapItem.LogicId. A "&lt;LogicId&gt;_VALUES" entry holds a
        /// comma list of combo choices.
        /// </summary>
        protected Dictionary<string, string> htMap = new Dictionary<string, string>();
        /// <summary>
        /// Filled from the [sensor] section of the string file. TranslateSensor reads it, and "$"
        /// references in the sensori.lang file resolve against it.
        /// </summary>
        protected Dictionary<string, string> htMapSensor = new Dictionary<string, string>();
        /// <summary>
        /// Filled from the sensori.lang file whatever its sections are, with keys such as
        /// Description_&lt;id&gt;, LongDescription_&lt;id&gt; or ProductLink_&lt;id&gt;.
        /// </summary>
        protected Dictionary<string, string> htSensor = new Dictionary<string, string>();

        /// <summary>
        /// When set, translated text gets "[key]" appended so that missing or wrong keys can be
        /// spotted on screen. It is refreshed by InitTextFromIniFile.
        /// </summary>
        protected Boolean debugMode = false;
        /// <summary>
        /// When set, TranslateCtrlText hooks a middle-click handler that shows the lookup keys and
        /// copies the parent-qualified key to the clipboard.
        /// </summary>
        protected Boolean middleClickMode = false;
        protected ToolTip tooltipDebug;
        /// <summary>
        /// File name prefix for the language files; for example "it" selects it_string.ini and
        /// it_sensori.lang.
        /// </summary>
        protected String lngID;

        public enum LngSectionType
        {
            STATIC = 0,
            CTRL = 1,
            MENU = 2,
            MAP = 3,
            MAPVAL = 4,
            SENSOR = 5,
        }

        public static LanguageManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LanguageManager();
            }
            return _instance;
        }

        private LanguageManager()
        {
            LoadLngIDFromConfig();
        }

        /// <summary>
        /// The trailing separator lets callers append file names directly. The path is relative to
        /// the working directory.
        /// </summary>
        public static string getLanguagePath()
        {
            return ".\\languages\\";
        }

        /// <summary>
        /// Each ID is the text before the first underscore, so "en_string.ini" gives "en". In debug
        /// mode a file such as "en_old_string.ini" also gives "en", so the list can repeat an ID.
        /// </summary>
        public String[] getAvailableLng()
        {
            List<string> lst = new List<string>();
            string direct = getLanguagePath();

            // In a Directory.GetFiles pattern "?" matches zero or one character, so outside debug
            // mode only prefixes of up to two characters are listed.
            string stringType = "??_string.ini";
            if (ConfigManager.GetInstance().DebugMode())
                stringType = "*_string.ini";

            String[] allFiles = Directory.GetFiles(direct, stringType);
            foreach (String file in allFiles)
            {
                String justFileName = Path.GetFileName(file);
                int nInd = justFileName.IndexOf("_");
                lst.Add(justFileName.Substring(0, nInd));
            }
            return lst.ToArray();
        }

        /// <summary>
        /// The string file must load first, because "$" references in the sensori.lang file look up
        /// htMapSensor, which only the [sensor] section of the string file fills.
        /// </summary>
        public static void InitTextFromIniFile()
        {
            string direct = getLanguagePath();
            LanguageManager lManager = LanguageManager.GetInstance();
            InitTextFromIniFile(direct+lManager.lngID+"_string.ini");
            InitSensorLabel(direct + lManager.lngID + "_sensori.lang");

            // Both flags are read from ConfigManager after the tables are loaded. They only change
            // later Translate calls, not the parsing.
            lManager.debugMode = ConfigManager.GetInstance().LngDebugMode();
            lManager.middleClickMode = ConfigManager.GetInstance().LngMiddleClickMode();
                      
        }

        public string GetLngID()
        {
            return lngID;
        }
        /// <summary>
        /// Changing the language and loading again merges the new files into the tables already
        /// filled. Keys already present keep their old text, because the loaders never overwrite a
        /// key.
        /// </summary>
        public void LoadLngIDFromConfig()
        {
            lngID = ConfigManager.GetInstance().GetByTagName("LngID", "it");
        }

        /// <summary>
        /// Lines are read as "[section]" headers or "key=value" pairs. Only the sections static,
        /// controls, menu, map and sensor are stored, and the names are compared case-sensitively.
        /// Pairs before the first header or under any other section are dropped.
        /// </summary>
        public static void InitTextFromIniFile(String fileName)
        {
            LanguageManager lManager = LanguageManager.GetInstance();
            try
            {
                string line;
                string section = "";

                using (StreamReader file = new StreamReader(fileName))
                {
                    while ((line = file.ReadLine()) != null)
                    {
                        // The ";" test runs on the untrimmed line, so only a semicolon in the
                        // first column marks a comment. An indented ";x=y" is parsed as a pair.
                        if (line.StartsWith(";") || line.Trim() == "")
                            continue; //commento o vuoto, skip

                        if (line.Trim().StartsWith("[") && line.Trim().EndsWith("]"))
                        {
                            section = line.Trim().Replace("[", "").Replace("]", "");
                            continue;
                        }

                        // Everything after the first '=' is the value, later '=' signs included,
                        // so "a=b=c" stores "b=c".
                        string[] tmp = line.Trim().Split('=');
                        // A line with no "=" yields one part and is ignored.
                        if (tmp.Length > 1)
                        {
                            string key = tmp[0];
                            string rest = "";
                            for (int i = 1; i < tmp.Length; i++)
                            {
                                rest = rest + (i > 1 ? "=" : "") + tmp[i];
                            }

                            key = key.Trim();
                            rest = rest.Trim();

                            //Se il value inizia con $ allora significa che c'è un richiamo ad altro value
                            //lo recupero.
                            if (rest.StartsWith("$") && section == "static" && lManager.htStatic.ContainsKey(rest.Substring(1)))
                                rest = lManager.htStatic[rest.Substring(1)];
                            // A "$name" value is replaced only if name is already in the same
                            // section's table, so forward references stay as literal "$name".
                            // Since earlier values were already resolved, chains work: "a=Hi",
                            // "b=$a", "c=$b" stores "Hi" for c.
                            if (rest.StartsWith("$") && section == "controls" && lManager.htCtrl.ContainsKey(rest.Substring(1)))
                                rest = lManager.htCtrl[rest.Substring(1)];
                            if (rest.StartsWith("$") && section == "menu" && lManager.htMnu.ContainsKey(rest.Substring(1)))
                                rest= lManager.htMnu[rest.Substring(1)];
                            if (rest.StartsWith("$") && section == "map" && lManager.htMap.ContainsKey(rest.Substring(1)))
                                rest = lManager.htMap[rest.Substring(1)];
                            if (rest.StartsWith("$") && section == "sensor" && lManager.htMapSensor.ContainsKey(rest.Substring(1)))
                                rest = lManager.htMapSensor[rest.Substring(1)];

                            // An existing key is never overwritten, so a later duplicate in the
                            // file, or in a second load, is silently dropped.
                            if (section == "static" && !lManager.htStatic.ContainsKey(key))
                            {
                                lManager.htStatic.Add(key, rest);
                            }
                            else if (section == "controls" && !lManager.htCtrl.ContainsKey(key))
                            {
                                lManager.htCtrl.Add(key, rest);
                            }
                            else if (section == "menu" && !lManager.htMnu.ContainsKey(key))
                            {
                                lManager.htMnu.Add(key, rest);
                            }
                            else if (section == "map" && !lManager.htMap.ContainsKey(key))
                            {
                                lManager.htMap.Add(key, rest);
                            }
                            else if (section == "sensor" && !lManager.htMapSensor.ContainsKey(key))
                            {
                                lManager.htMapSensor.Add(key, rest);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable file is only logged. Pairs read before the error stay in
                // the tables.
                LogManager.GetInstance().logError(LogSource.APP, "Errore parsing file di lingua " + fileName + ":" + ex.Message);
            }
        }

        /// <summary>
        /// For a control "btnOk" inside "pnlMain", keyA is "btnOk" and keyB is "pnlMain.btnOk". A
        /// control with no parent gets keyB ".btnOk". The method returns true when the text was
        /// changed.
        /// </summary>
        public bool TranslateCtrl(Control ctrl)
        {
            String nomeCtrl = ctrl.Name;
            String parentNomeCtrl = ctrl.Parent?.Name;

            if (nomeCtrl == null) nomeCtrl = "";
            if (parentNomeCtrl == null) parentNomeCtrl = "";

            string keyA = $"{nomeCtrl}";
            string keyB = $"{parentNomeCtrl}.{nomeCtrl}";

            // A TabControl's own text is left alone; each of its pages is translated instead.
            if (ctrl is TabControl)
                return this.TranslateTabPage(keyA, keyB, (TabControl)ctrl);
            else
                return this.TranslateCtrlText(keyA, keyB, ctrl);
        }

        /// <summary>
        /// The more specific keyB is tried before keyA.
        /// </summary>
        private bool TranslateCtrlText(string keyA, string keyB, Control ctrl)
        {
            if (middleClickMode)
            {
                // A new handler is attached on every call, so translating the same control twice
                // shows two message boxes per middle click.
                ctrl.MouseDown += (sender, e) =>
                {
                    if (e.Button == MouseButtons.Middle)
                    {
                        MessageBox.Show("KeyA:\t" + keyA + "\nKeyB:\t" + keyB, "Lable Key");
                        Clipboard.SetText(keyB);
                    }
                };
            }

            if (htCtrl.ContainsKey(keyB))
            {
                ctrl.Text = htCtrl[keyB];
                if (debugMode)
                {
                    ctrl.Text = ctrl.Text + "[" + keyB + "]";

                }

                return true;
            }
            else if (htCtrl.ContainsKey(keyA))
            {
                ctrl.Text = htCtrl[keyA];
                if (debugMode)
                {
                    ctrl.Text = ctrl.Text + "[" + keyA + "]";
                }
                return true;
            } else if (debugMode)
            {
                // An untranslated control keeps its current text plus "[keyA]" and still reports
                // true.
                ctrl.Text = ctrl.Text + "[" + keyA + "]";
                return true;
            }

            return false;
        }


        private void Ctrl_MouseClick(object sender, MouseEventArgs e)
        {
            Control ctrl = (Control)sender;
            if (e.Button == MouseButtons.Middle)
            {
                MessageBox.Show(ctrl.Text, "label key");
            }
        }

        /// <summary>
        /// Page keys extend the control keys. A page "tpNet" in "tabMain" inside "frmSetup" is
        /// looked up as "frmSetup.tabMain.tpNet", then "tabMain.tpNet".
        /// </summary>
        private bool TranslateTabPage(String keyA, String keyB, TabControl ctrl)
        {
            bool ret = false;
            foreach (TabPage tp in ctrl.TabPages)
            {
                // The non-short-circuit "|" makes every page get translated even after one has
                // already returned true.
                ret = ret | TranslateCtrlText(keyA + "." + tp.Name, keyB + "." + tp.Name, tp);
            }
            return ret;
        }

        /// <summary>
        /// Unlike the string parser, this trims each line first, so indented ";" lines are
        /// comments, and section headers are skipped rather than used to route keys into tables.
        /// </summary>
        private static void InitSensorLabel(String fileName)
        {
            LanguageManager lManager = LanguageManager.GetInstance();
            try
            {
                string line;

                using (StreamReader file = new StreamReader(fileName))
                {
                    while ((line = file.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.StartsWith(";"))
                        {
                            continue; //commento
                        }

                        if (line.StartsWith("[")) continue; // sezione
                        if (line == "") continue; //vuoto

                        string[] tmp = line.Trim().Split('=');
                        if (tmp.Length > 1)
                        {
                            string key = tmp[0];
                            string rest = "";
                            for (int i = 1; i < tmp.Length; i++)
                            {
                                rest = rest + (i > 1 ? "=" : "") + tmp[i];
                            }

                            key = key.Trim();
                            rest = rest.Trim();

                            //Se il value inizia con $ allora significa che si richiama altro value
                            //lo recupero.
                            if (rest.StartsWith("$") && lManager.htMapSensor.ContainsKey(rest.Substring(1)))
                                rest = lManager.htMapSensor[rest.Substring(1)];

                            // The first definition of a key wins, as in the string parser.
                            if (!lManager.htSensor.ContainsKey(key))
                            {
                                lManager.htSensor.Add(key, rest);
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().logError(LogSource.APP, "Errore parsing file di lingua " + fileName + ":" + ex.Message);
            }
        }

        #region translate funzioni handy

        #region getter

        public Boolean GetDebugMode()
        {
            return debugMode;
        }

        /// <summary>
        /// Unlike TranslateStatic, a missing key returns null instead of the ID, so callers must
        /// keep their own text. The two-character sequence \n in the file becomes a real line
        /// break. A format error is logged, and the unformatted text is returned.
        /// </summary>
        public String TranslateMapItem(MapItem mapID, params Object[] param)
        {
            string retval = null;

            if (htMap.ContainsKey(mapID.LogicId))
                retval = htMap[mapID.LogicId];

            if (retval == null)
                return null;

            retval = retval.Replace("\\n", "\n");

            if (param.Length > 0)
            {
                try
                {
                    retval = String.Format(retval, param);
                }
                catch (Exception e)
                {
                    log.logError(LogSource.APP, "Errore nella stringa MAPITEM {0}, numero parametri errato: {1}", new string[]
                    {
                        mapID.LogicId,
                        e.Message
                    });
                }
            }

            if (debugMode)
            {
                retval = retval + "[" + mapID.LogicId + "]";
            }

            return retval;
        }

        /// <summary>
        /// A "&lt;LogicId&gt;_VALUES" entry such as "NO,SI" gives {"NO","SI"}. Without an entry,
        /// valuestring is split instead, so it must not be null then. Parts are not trimmed, so "A,
        /// B" gives " B".
        /// </summary>
        public string[] TranslateMapItemComboValues(MapItem mapID, string valuestring)
        {
            string retval = valuestring;
            string sMapId = mapID.LogicId + "_VALUES";

            if (htMap.ContainsKey(sMapId))
                retval = htMap[sMapId];

            return retval.Split(',');
        }

        /// <summary>
        /// A missing key falls back to strID itself, which still goes through the newline and
        /// format steps. The debug marker is appended after formatting, so it never holds
        /// placeholders.
        /// </summary>
        public string TranslateStatic(String strID, params Object[] param)
        {

            string retVal = strID;

            if (htStatic.ContainsKey(strID))
                retVal = htStatic[strID];

            retVal = retVal.Replace("\\n", "\n");

            if (param.Length > 0)
            {
                try
                {
                    retVal = String.Format(retVal, param);
                }
                catch (Exception e)
                {
                    log.logError(LogSource.APP, "Errore nella stringa {0}, numero parametri errato: {1}", new string[]
                    {
                        strID,
                        e.Message
                    });
                }
            }


            if (debugMode)
            {
                retVal = retVal + "[" + strID + "]";
            }

            return retVal;
        }

        /// <summary>
        /// Reads htMapSensor (the [sensor] section of the string file), not the sensori.lang
        /// entries in htSensor.
        /// </summary>
        public string TranslateSensor(String strID, params Object[] param)
        {
            string retVal = strID;

            if (htMapSensor.ContainsKey(strID))
                retVal = htMapSensor[strID];

            retVal = retVal.Replace("\\n", "\n");

            if (param.Length > 0)
            {
                try
                {
                    retVal = String.Format(retVal, param);
                }
                catch (Exception e)
                {
                    log.logError(LogSource.APP, "Errore nella stringa {0}, numero parametri errato: {1}", new string[]
                    {
                        strID,
                        e.Message
                    });
                }
            }


            if (debugMode)
            {
                retVal = retVal + "[" + strID + "]";
            }

            return retVal;
        }


        /// <summary>
        /// legge nel file languages/xx_sensori.lang
        /// </summary>
        /// <param name="sensorID"></param>
        /// <returns></returns>
        public string TranslateSensorDescription(int sensorID, int subCodeId)
        {
            String key = "Description_" + sensorID + "_" + subCodeId ;
            if (htSensor.ContainsKey(key))
                return htSensor[key];
            else
            {
                key = "Description_" + sensorID;
                if (htSensor.ContainsKey(key))
                    return htSensor[key];
                else
                    return "";
            }
        }

        /// <summary>
        /// legge nel file languages/xx_sensori.lang
        /// </summary>
        /// <param name="sensorID"></param>
        /// <returns></returns>
        public string TranslateSensorLongDescription(int sensorID)
        {
            String key = "LongDescription_" + sensorID;
            if (htSensor.ContainsKey(key))
                return htSensor[key];
            else
                return "";
        }



        /// <summary>
        /// legge nel file languages/xx_sensori.lang
        /// </summary>
        /// <param name="sensorID"></param>
        /// <returns></returns>
        public string TranslateSensorProductLink(int sensorID)
        {
            String key = "ProductLink_" + sensorID;
            if (htSensor.ContainsKey(key))
                return htSensor[key];
            else
                return "";
        }

        public string TranslateSensorManualLink(int sensorID)
        {
            String key = "ProductManual_" + sensorID ;
            if (htSensor.ContainsKey(key))
                return htSensor[key];
            else
                return "";
        }



        #endregion



        /// <summary>
        /// Walks the items recursively. Entries that are not ToolStripMenuItem, such as separators,
        /// are skipped along with anything under them. A missing key leaves the text unchanged,
        /// with no debug marker.
        /// </summary>
        public void TranslateContextMenuStrip(ContextMenuStrip mnu)
        {
            TranslateContextMenuStripItems(mnu.Items);
        }

        private void TranslateContextMenuStripItems(ToolStripItemCollection itms)
        {
            foreach (ToolStripItem stripItem in itms)
            {
                ToolStripMenuItem itm = stripItem as ToolStripMenuItem;
                if (itm == null)
                    continue;

                string keyA = itm.Name;
                if (htMnu.ContainsKey(keyA))
                {
                    itm.Text = htMnu[keyA];
                }

                if (itm.DropDownItems.Count > 0)
                {
                    this.TranslateContextMenuStripItems(itm.DropDownItems);
                }
            }
        }

        /// <summary>
        /// Only the message gets the format arguments; the title is translated without them.
        /// </summary>
        public void ShowInfoOkMessageBox(String titleID, String msgId, params Object[] msgParam)
        {
            String title = TranslateStatic(titleID);
            String msg = TranslateStatic(msgId, msgParam);

            MessageBox.Show(msg, title
                                            , MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowWarningOkMessageBox(String msgId, params Object[] msgParam)
        {
            // The fixed key "WARNING!" falls back to itself when the [static] section lacks it,
            // which is also true for "ERROR!" below.
            String title = TranslateStatic("WARNING!");
            String msg = TranslateStatic(msgId, msgParam);

            MessageBox.Show(msg, title
                                            , MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void ShowErrorOkMessageBox(String msgId, params Object[] msgParam)
        {
            String title = TranslateStatic("ERROR!");
            String msg = TranslateStatic(msgId, msgParam);

            MessageBox.Show(msg, title
                                            , MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public DialogResult ShowInfoYesNoMessageBox(String titleID, String msgId, params Object[] msgParam)
        {
            String title = TranslateStatic(titleID);
            String msg = TranslateStatic(msgId, msgParam);

            DialogResult rslt = MessageBox.Show(msg, title
                                            , MessageBoxButtons.YesNo, MessageBoxIcon.Information);

            return rslt;
        }

        public DialogResult ShowWarningYesNoMessageBox(String msgId, params Object[] msgParam)
        {
            string title = TranslateStatic("WARNING!");
            string msg = TranslateStatic(msgId, msgParam);

            DialogResult rslt = MessageBox.Show(msg, title
                                            , MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            return rslt;
        }

        #endregion
    }


    public class SensorLangauge
    {
        public string Descrizione { get; set; }
        public string DescrizioneLong { get; set; }
        public String LinkProdotto { get; set; }
    }
}
