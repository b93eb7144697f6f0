// Stand-in for the QSoft library's QLog, which no registry serves: written from this repo's callers.
using System;
using System.IO;

namespace QSoft
{
    /// <summary>
    /// A log file opened by path; each line is appended with a time stamp.
    /// </summary>
    public class QLog
    {
        private readonly string path;

        public QLog(string path)
        {
            this.path = path;
        }

        public void WriteLine(string line)
        {
            File.AppendAllText(path, DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + " - " + line + Environment.NewLine);
        }
    }
}
