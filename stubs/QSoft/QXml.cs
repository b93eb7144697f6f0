// Stand-in for the QSoft library's QXml, which no registry serves: written from this repo's callers.
using System.Xml;

namespace QSoft
{
    /// <summary>
    /// An XML settings file opened by path.
    /// </summary>
    public class QXml
    {
        private readonly XmlDocument doc = new XmlDocument();

        public QXml(string path)
        {
            doc.Load(path);
        }

        /// <summary>
        /// Inner text of the element reached by a dotted path below the root element, such as
        /// "ModemConnection.atd_cmd"; "" when there is none.
        /// </summary>
        public string GetXmlValue(string path)
        {
            XmlNode node = doc.DocumentElement;
            foreach (string name in path.Split('.'))
                node = node?[name];
            return node?.InnerText ?? "";
        }
    }
}
