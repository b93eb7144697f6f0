using System;
using System.IO;
using System.Collections.Generic;
using CoreLib.Class;

namespace belmeVio.Panels.Folders
{
    public class HelpText
    {

        private class HelpInfo
        {
            public string title { get; set; }
            public string help { get; set; }
        }

        private static bool debugMode = false;

        private static Dictionary<string, HelpInfo> htInfo = new Dictionary<string, HelpInfo>();

        public static void InitTextFromIniFile()
        {
            string lngId = LanguageManager.GetInstance().GetLngID();
            InitTextFromIniFile(@".\languages\help\" + lngId + "_page_help.ini");
        }

        public static void InitTextFromIniFile(string fileName)
        {
            try
            {
                string line;
                string group = "";

                using (StreamReader file = new StreamReader(fileName))
                {
                    while ((line = file.ReadLine()) != null)
                    {
                        if (line.StartsWith(";") || line.Trim() == "")
                            continue;

                        if (line.Trim().StartsWith("[") && line.Trim().EndsWith("]"))
                        {
                            group = line.Trim().Replace("[", "").Replace("]", "");
                            // A reload or a repeated section keeps the entry and sets its texts again.
                            if (!htInfo.ContainsKey(group.ToLower())) htInfo.Add(group.ToLower(), new HelpInfo());
                            continue;
                        }

                        if (group == "config")
                        {
                            string[] items = line.Trim().Split('=');
                            if (items.Length > 1)
                            {
                                string key = items[0].Trim();
                                string value = items[1].Trim();

                                if (key == "debug" && value == "true")
                                {
                                    debugMode = true;
                                    continue;
                                }
                            }
                        }

                        if (group != "" && htInfo.ContainsKey(group.ToLower()))
                        {
                            string[] items = line.Trim().Split('=');
                            if (items.Length > 1)
                            {
                                string key = items[0];
                                string value = "";
                                for (int i = 1; i < items.Length; i++)
                                {
                                    value += (i > 1 ? "=" : "") + items[i];
                                }

                                key = key.Trim();
                                value = value.Trim();

                                if (key == "title")
                                    htInfo[group.ToLower()].title = value;
                                if (key == "help")
                                    htInfo[group.ToLower()].help = value;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetHelp(string key)
        {
            if (htInfo.ContainsKey(key.ToLower()))
                return htInfo[key.ToLower()].help;

            else if (debugMode)
                return key + ".help";
            
            else
                return "";
        }

        public string GetTitle(string key)
        {
            if (htInfo.ContainsKey(key.ToLower()))
                return htInfo[key.ToLower()].title;
            else if (debugMode)
                return key + ".title";
            else
                return "";
        }
    }
}
