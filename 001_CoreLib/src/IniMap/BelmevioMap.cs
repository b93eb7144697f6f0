using System.Collections.Generic;
using System.Linq;

namespace CoreLib.IniMap
{
    /// <summary>
    /// A panel memory map read from its .ini file. Items show and edit the copy of the panel chosen
    /// by CurrentID.
    /// </summary>
    public class BelmevioMap
    {
        private List<MapSection> sections;

        public BelmevioMap(string fileName)
        {
            MapReader = new MapReader(fileName, this);
            sections = new List<MapSection>(MapReader.read());
        }

        /// <summary>
        /// The reader that loaded the map; its toXml and fromXml work on this map's sections.
        /// </summary>
        public MapReader MapReader { get; private set; }

        /// <summary>
        /// Panel (0..63) whose copy of the values the items show and edit.
        /// </summary>
        public int CurrentID { get; set; }

        public bool Modified { get; set; }

        public MapSection GetSectionByName(string name)
        {
            return sections.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// The sections that map panel memory: all but the VIRTUAL ones.
        /// </summary>
        public List<MapSection> GetRealSections()
        {
            return sections.Where(s => s.TypeMode != MapSection.TMode.VIRTUAL).ToList();
        }

        /// <summary>
        /// For each CRC_BLOCK code, the CRC of the bytes of panel nCentrale's copy of every real
        /// section with that code, joined in map order.
        /// </summary>
        public Dictionary<string, ushort> GetLocalCrcByBlock(int nCentrale)
        {
            Dictionary<string, ushort> crcByBlock = new Dictionary<string, ushort>();
            foreach (var block in GetRealSections().Where(s => s.CrcBlock != null).GroupBy(s => s.CrcBlock))
            {
                byte[] bytes = block.SelectMany(s => s.toByteArray(nCentrale)).ToArray();
                crcByBlock.Add(block.Key, EEProm.EEProm.GetCRC(bytes, 0, bytes.Length));
            }
            return crcByBlock;
        }
    }
}
