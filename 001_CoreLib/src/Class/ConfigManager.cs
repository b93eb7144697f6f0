/*
 * Reads settings from two XML documents: a global one under the working directory and a per-user
 * copy kept beside the user's application data. The private constructor loads both, creating the
 * user file by copying the global one when it is missing, and GetInstance builds that single
 * instance on first use. Lookups try the user document, then the global one, then a caller
 * default. Writes change only the user document and save it at once.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace CoreLib.Class
{
    public class ConfigManager
    {

        private static ConfigManager _instance;
        /// <summary>
        /// These are static but filled by the instance constructor; if loading fails they stay
        /// null, the lookups throw, and callers get the fallback values.
        /// </summary>
        private static XmlDocument xmlGlobal, xmlUser;
        private string globalConfigPath, userConfigPath;

        public static ConfigManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ConfigManager();
            }

            return _instance;
        }

        private ConfigManager()
        {
            try
            {
                // The path is relative, so it is resolved against the current working directory,
                // not the executable's folder.
                globalConfigPath = Path.Combine(".", "Config", "init.xml");

                xmlGlobal = new XmlDocument();
                xmlGlobal.Load(globalConfigPath);

                /*
                 *  Inizializzo le configurazioni USER (quelle modificabili in runtime)
                 *  se il file di configurazione non esiste viene creato per copia di quelle globali
                 */
                string parentPath = Directory.GetParent(Application.UserAppDataPath).FullName;
                // Taking the parent of UserAppDataPath drops its last folder (in WinForms the
                // version folder), so the user file is shared across versions.
                string configPath = Path.Combine(parentPath, "Config");
                if (!Directory.Exists(configPath)) Directory.CreateDirectory(configPath);
                
                userConfigPath = Path.Combine(parentPath, "Config", "user.xml");
                // The file is copied only once. Later edits to init.xml never reach an existing
                // user.xml, except for tags user.xml lacks, which GetByTagName then reads from the
                // global file.
                if (!File.Exists(userConfigPath))
                {
                    File.Copy(globalConfigPath, userConfigPath);
                }

                xmlUser = new XmlDocument();
                xmlUser.Load(userConfigPath);

            }
            catch(Exception e)
            {
                // Errors are only printed. Whatever loaded before the failure stays, and later
                // lookups fall through to the next source or to the default.
                Console.WriteLine("Errore load config: " + e.Message);
            }
        }

        public bool DebugMode()
        {
            string enDbg = this.GetByTagName("DebugMode");
            // Only the exact text "1" counts as enabled; "true" or " 1" read as false.
            return enDbg == "1" ? true : false;
        }

        public bool LngDebugMode()
        {
            string enDbg = this.GetByTagName("LngDebugMode");
            return enDbg == "1" ? true : false;
        }

        public bool LngMiddleClickMode()
        {
            string enDbg = this.GetByTagName("LngMiddleClickMode");
            return enDbg == "1" ? true : false;
        }

        /// <summary>
        /// Takes the first element with that tag anywhere in the document. A missing tag yields a
        /// null node, so reading InnerText throws and control moves on to the next source.
        /// </summary>
        public String GetByTagName(String tag, string defaultTxt="", Boolean globalValues=false)
        {
            try
            {
                // Throwing here is how globalValues skips the user document and goes straight to
                // the global lookup.
                if (globalValues)
                    throw new Exception("ecludo ricerca da user locale per via del parametro globalValues");

                return xmlUser.GetElementsByTagName(tag)[0].InnerText;
            }catch(Exception)
            {
                try
                {
                    return xmlGlobal.GetElementsByTagName(tag)[0].InnerText;
                }catch(Exception e)
                {
                    Console.WriteLine("Chiave CONFIG non trovata:" + e);
                    return defaultTxt;
                }
            }
        }
        /// <summary>
        /// Only replaces the text of a tag already present in user.xml. A missing tag is reported
        /// on the console, and nothing is created or saved.
        /// </summary>
        public void SetByTagName(String tag, string val)
        {
            try
            {
                xmlUser.GetElementsByTagName(tag)[0].InnerText = val;
                xmlUser.Save(userConfigPath);
                
            }
            catch (Exception e)
            {
                Console.WriteLine("Chiave CONFIG non trovata:" + e);
            }
        }

        public Boolean isAbilitaNet()
        {
            // Read from init.xml only, so a value changed through SetByTagName has no effect here.
            string enDbg = this.GetByTagName("AbilitaNet", "0", true);
            return enDbg == "1" ? true : false;
        }


    }
}
