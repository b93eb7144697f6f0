/*
 * Writes log entries to one file per log source in a "log" folder beside the user's application
 * data. Each file's writer is opened on its first entry, kept in a dictionary with AutoFlush on,
 * and reused. Every entry is stamped with local time and level and goes to both the file and the
 * console. DEBUG entries are dropped until EnableDebugMode is called. Dispose closes the writers
 * and clears the singleton, so the next GetInstance builds a fresh logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace CoreLib.Class
{
    public class LogManager : IDisposable
    {
        private static LogManager _instance;
        /// <summary>
        /// Keyed by log file name, so sources that map to the same file share one writer.
        /// </summary>
        private Dictionary<string, StreamWriter> htLogWriter;
        public static LogManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LogManager();
            }

            return _instance;
        }

        /// <summary>
        /// This default is replaced by the constructor. It remains only if building the folder path
        /// fails.
        /// </summary>
        private String LogPath = ".\\log\\";
        private Boolean debugMode = false;

        /// <summary>
        /// Abilita modalità debug del manager dei log (mantiene su file tutte le tracce di debug)
        /// </summary>
        public void EnableDebugMode()
        {
            debugMode = true;
        }

        public bool IsDebugMode()
        {
            return debugMode;
        }

        /// <summary>
        /// The constructor is public, so instances other than the singleton can be made. If setup
        /// fails, htLogWriter stays null, and each later log call throws inside its try and only
        /// prints to the console.
        /// </summary>
        public LogManager()
        {
            try
            {
                String parentPath = Directory.GetParent(Application.UserAppDataPath).FullName;
                LogPath = Path.Combine(parentPath, "log");

                if (!Directory.Exists(LogPath)) Directory.CreateDirectory(LogPath);

                htLogWriter = new Dictionary<string, StreamWriter>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

        }

        public void logDebug(LogSource source, String msg, params string[] p)
        {
            log(source, LogLevel.DEBUG, msg, p);
        }

        public void logInfo(LogSource source, String msg, params string[] p)
        {
            log(source, LogLevel.INFO, msg, p);
        }

        public void logError(LogSource source, String msg, params string[] p)
        {
            log(source, LogLevel.ERROR, msg, p);
        }

        public void log(LogSource source, LogLevel level, String msg, params string[] p)
        {

            try
            {
                // DEBUG entries pass only in debug mode; INFO and ERROR are always written.
                if (debugMode || level != LogLevel.DEBUG)
                {
                    string fileName = getLogFileName(source);
                    StreamWriter writer;
                    if (htLogWriter.ContainsKey(fileName))
                    {
                        writer = htLogWriter[fileName];
                    }
                    else
                    {
                        // This StreamWriter constructor overwrites an existing file, so each run
                        // starts every log file empty.
                        writer = new StreamWriter(LogPath + "\\" + fileName);
                        writer.AutoFlush = true;
                        htLogWriter.Add(fileName, writer);
                    }

                    /*
                     *  Test for args numbers
                     */
                    string message = msg;
                    // Parameters fill placeholders when the message holds "{". Otherwise they are
                    // appended joined by ";", so "x" with {"a","b"} becomes "x a;b". A bad
                    // placeholder makes Format throw, and the entry is lost apart from the console
                    // error.
                    if (p.Length>0 && msg.Contains("{"))
                        message = String.Format(msg, (object[])p); //seghettato il cast per far fare il listone
                    else if (p.Length > 0)
                        message = message + " " + String.Join(";", p);

                    message = String.Format("{0} - {1} - {2}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), level.ToString(), message);
                    writer.WriteLine(message);
                    Console.WriteLine(message);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Errore su funzine log: " + e.Message);
            }
        }

        private string getLogFileName(LogSource source)
        {
            switch (source)
            {
                case LogSource.APP:
                    return "application.log";
                case LogSource.MAPREADER:
                    return "mapreader.log";
                case LogSource.SENSOR:
                    return "sensor.log";
                case LogSource.CONNECTION:
                    return "connection.log";
                default:
                    // Any source without its own case shares default.log.
                    return "default.log";
            }
        }

        public void Dispose()
        {
            foreach(StreamWriter sw in htLogWriter.Values)
            {
                sw.Close();
            }

            htLogWriter.Clear();

            // Clearing the singleton makes GetInstance build a new logger, which reopens and
            // therefore empties the files.
            _instance = null;
        }
    }
}
