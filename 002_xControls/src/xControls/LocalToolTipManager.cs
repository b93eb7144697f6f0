/*
 * Loads tooltip texts from an ini file into one static key-to-text table shared by every instance,
 * and each instance's own ToolTip then attaches or pops up those texts on controls by key. Loading
 * should run before lookups, since keys missing from the table give empty text. A "debug=true"
 * line under [config] switches on debugMode, after which missing keys show the key itself instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CoreLib.Class;

namespace xControls {
    namespace Class {

        public class LocalToolTipManager : IDisposable {
            private ToolTip toolTip = new ToolTip();

            /// <summary>
            /// 从ini文件中加载控件提示文字
            /// </summary>
            public static void InitTextFromIniFile() {
                string lngId = LanguageManager.GetInstance().GetLngID();
                // The path is relative to the working directory: a language id "en" gives
                // .\languages\help\en_ctrl_help.ini.
                InitTextFromIniFile(@".\languages\help\" + lngId + "_ctrl_help.ini");
            }

            /// <summary>
            /// 从ini文件中加载控件提示文字
            /// </summary>
            public static void InitTextFromIniFile(string fileName) {
                // A missing or unreadable file ends loading silently and keeps whatever entries
                // were read before the failure.
                try {
                    string line;
                    string group = "";
                    using(StreamReader streamReader = new StreamReader(fileName)) {
                        while((line = streamReader.ReadLine()) != null) {
                            // Only a ';' in the very first column marks a comment, because this
                            // test runs on the untrimmed line; whitespace-only lines are skipped
                            // too.
                            if(line.StartsWith(";") || line.Trim() == "") {
                                continue;
                            } else if(line.Trim().StartsWith("[") && line.Trim().EndsWith("]")) {
                                // Brackets are stripped, so "[tooltip]" gives "tooltip"; the match
                                // below is case-sensitive, so lines under "[ToolTip]" fall into no
                                // section and are ignored.
                                group = line.Trim().Replace("[", "").Replace("]", "");
                            } else if(group.Equals("tooltip")) {
                                // Values may contain '=': the parts after the key are joined
                                // again with their '=' signs, so "a=b=c" gives value "b=c".
                                string[] cfg = line.Trim().Split('=');
                                if(cfg.Length > 1) {
                                    string tKey = cfg[0];
                                    string tValue = "";
                                    for(int j = 1; j < cfg.Length; ++j) {
                                        tValue += (j > 1 ? "=" : "") + cfg[j];
                                    }
                                    tKey = tKey.Trim();
                                    tValue = tValue.Trim();
                                    // A literal backslash-n in the file becomes a real line break,
                                    // letting a multi-line tip stay on one ini line.
                                    tValue = tValue.Replace("\\n", "\n");
                                    // The first text for a key wins: later duplicates, even from a
                                    // second load, never replace it, and empty keys are dropped.
                                    if(tKey != "" && !htText.ContainsKey(tKey)) {
                                        htText.Add(tKey, tValue);
                                    }
                                }
                            } else if(group.Equals("config")) {
                                string[] cfg = line.Trim().Split('=');
                                if(cfg.Length > 1) {
                                    string tKey = cfg[0].Trim();
                                    // Unlike tooltip values, only the part before a second '=' is
                                    // kept, and nothing here ever sets debugMode back to false.
                                    string tValue = cfg[1].Trim();
                                    if(tKey == "debug" && tValue == "true") {
                                        debugMode = true;
                                    }
                                }
                            }
                        }
                    }
                } catch(Exception) {

                }
            }

            public void SetToolTip(Control c, string tipKey) {
                toolTip.ShowAlways = true;
                string tip = GetStringByKey(tipKey);
                // When the lookup gives empty text, no call is made, so a tip set on the control
                // earlier stays in place.
                if(tip != "" && toolTip != null) {
                    toolTip.SetToolTip(c, tip);
                }
            }

            public void SetToolTipNoTranslate(Control c, string str) {
                toolTip.ShowAlways = true;
                if(str != "" && toolTip != null) {
                    toolTip.SetToolTip(c, str);
                }
            }

            public void ShowToolTip(Control c, string tipKey) {
                string tip = GetStringByKey(tipKey);
                if(tip != "") {
                    toolTip.ShowAlways = true;
                    toolTip.IsBalloon = true;
                    toolTip.UseAnimation = false;
                    // The offsets are relative to the control: for a control 20 px high the
                    // balloon goes at (50, -35), above its top edge.
                    toolTip.Show(tip, c, 50, -c.Height - 15);
                }
            }

            /// <summary>
            /// Shows the key text as given, without the table lookup or the debugMode check.
            /// </summary>
            public void ShowDebugToolTip(Control c, string tipKey) {
                toolTip.ShowAlways = true;
                toolTip.IsBalloon = true;
                toolTip.UseAnimation = false;
                toolTip.Show(tipKey, c, 50, -c.Height - 15);
            }

            public void HideToolTip(Control c) {
                toolTip.Hide(c);
            }

            /// <summary>
            /// Looks in the table first, then falls back to the key when debugMode is on, else
            /// returns "".
            /// </summary>
            public string GetStringByKey(string tipKey) {
                if(tipKey != "" && htText != null && htText.ContainsKey(tipKey)) {
                    return htText[tipKey];
                } else if(debugMode == true) {
                    return tipKey;
                } else return "";
            }

            private static Dictionary<string, string> htText = new Dictionary<string, string>();
            public static bool debugMode = false;

            public void Dispose() {
                // Detaches the texts from every control this instance set before the ToolTip
                // itself is released.
                toolTip.RemoveAll();
                // The shared table stays: other instances still show its texts.
                toolTip.Dispose();
            }
        }

    }
}
