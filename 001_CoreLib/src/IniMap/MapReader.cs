/*
 * Reads an INI-style map file line by line and turns it into a list of MapSection objects, each
 * holding the MapItem entries parsed from its ITEM_ lines. A "[name]" header opens a section. Key
 * lines then set its properties and add groups and items. The next header or the end of the file
 * closes it. After the whole file is read, sections with REPEATED above 1 are expanded by cloning
 * their items at later addresses. A section whose ADDR_BASE repeats an earlier one becomes an
 * ALIAS and reuses the bit map of that master. toXml, fromXml and GetMapSectionByName walk the
 * list that read builds, so read has to run first.
 */
namespace CoreLib.IniMap
{
    using CoreLib.Class;
    using CoreLib.EEProm;
    /*importing usefull library*/
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using QSoft;

    /// <summary>
    /// Parser for one map file. All fields below are working state for a single pass of read,
    /// shared by the private helpers it calls.
    /// </summary>
    public class MapReader
    {
        /// <summary>
        /// Sentinel returned by getLongVal when a number cannot be parsed. Callers compare against
        /// it and treat a match as "ignore this key line", so a real value of -999999 is
        /// indistinguishable from a parse failure.
        /// </summary>
        private const long BAD_LONG = -999999L;

        /// <summary>
        /// Shared logger instance; logErr and the ALIAS checks write to it under
        /// LogSource.MAPREADER.
        /// </summary>
        public LogManager logM = LogManager.GetInstance();

        private string fileName;

        /// <summary>
        /// Physical line number, counted for every line read, including blank and ';' lines, so
        /// messages built by getRowLog point at the real file line.
        /// </summary>
        private int rowCount = 0;
        private string currentLine;
        /// <summary>
        /// Index the next GROUP_ line must carry; groups are accepted only as 0, 1, 2 and so on
        /// within a section.
        /// </summary>
        private int nextGroup = 0;
        private MapItem lastItem = null;
        /// <summary>
        /// Expected id of the next ITEM_ line. For DATA sections it advances by the item's byte
        /// count and for BIT sections by its bit length, so an ID is an offset within the section.
        /// </summary>
        private int nextItemId = 0;
        private MapSection currentMapSection = null;
        /// <summary>
        /// MultiBitMap shared by every bit item of the current section. It is created on that
        /// section's first ITEM_ line and cleared to null by resetSectionCounter.
        /// </summary>
        private MultiBitMap bitSectionMap = null;
        private List<MapSection> mapSections = new List<MapSection>();
        /// <summary>
        /// Set when an item id is out of range or out of order. The remaining key lines of the
        /// section are then ignored, and the section is left out of mapSections when it closes.
        /// </summary>
        private bool skipSection = false;
        /// <summary>
        /// Maps each ADDR_BASE value to the first non-virtual section that used it; a later section
        /// with the same address is turned into an ALIAS.
        /// </summary>
        private Dictionary<long, string> htSectionAddress = new Dictionary<long, string>();
        /// <summary>
        /// Raw ITEM_ value text collected per repeated section, keyed by the section instance.
        /// </summary>
        private Dictionary<MapSection, List<string>> itemToRepeat = new Dictionary<MapSection, List<string>>();
        /// <summary>
        /// Passed on to every MultiBitMap and to the item parse and clone helpers.
        /// </summary>
        private BelmevioMap xmap;

        /*contructor methods*/

        public MapReader(string fileName, BelmevioMap xmap)
        {
            // Only stores the path; the file is opened by read.
            this.fileName = fileName;
            this.xmap = xmap;
        }

        /*public methods*/

        public MapSection[] read()
        {
            // The using block closes the file even when the DATA-alias exception thrown from
            // parseKeyVal escapes read, because that path has no catch.
            using (StreamReader sr = new StreamReader(this.fileName))
            {
                while (true)
                {
                    this.currentLine = sr.ReadLine();
                    if (this.currentLine == null)
                    {
                        break;
                    }

                    // Counted before the comment check so row numbers match the file.
                    ++this.rowCount;
                    // Trimming lets indented lines still match the header and key prefixes. Those
                    // prefix checks compare the raw line, so "item_0=..." is not an item line and
                    // falls through to parseKeyVal, where it is ignored.
                    this.currentLine = this.currentLine.Trim();
                    if (!this.isCommentLine())
                    {
                        this.processCurrenteLine();
                    }
                }
                // The last section has no following "[" line to close it, so it is added here,
                // unless skipSection dropped it.
                if (this.currentMapSection != null && !this.skipSection)
                {
                    this.mapSections.Add(this.currentMapSection);
                }
            }
            // Expansion runs only after all sections are parsed. An ALIAS section comes after its
            // master in this list, so the master has already been expanded when the alias is
            // reached.
            foreach (MapSection mapSection in this.mapSections)
            {
                // items is a snapshot taken before cloning, so the clones added to
                // mapSection.Items are not cloned again.
                if (mapSection.Repeated > 1 && mapSection.Items.Count > 0)
                {
                    MapItem[] items = mapSection.Items.ToArray();
                    MapItem lastMapItem = items[items.Length - 1];
                    long address = lastMapItem.Bitmap.Address;
                    if (mapSection.Type == MapSection.SectionType.DATA)
                    {
                        // Clones are laid out right after the last original item. Example: base
                        // 100 with ITEM_0 of 2 bytes and ITEM_2 of 3 bytes puts the last item at
                        // 102, so copy 1 starts at 105 and its clones sit at 105 and 107.
                        long dataAddress = address + lastMapItem.getByteCount();
                        for (int i = 1; i < mapSection.Repeated; i++)
                        {
                            for (int j = 0; j < items.Length; j++)
                            {
                                MapItem sourceItem = items[j];
                                MapItem clonedItem = MapItem.cloneDataItem(sourceItem);
                                clonedItem.RepeatId = i;
                                // Clones keep the source Id; RepeatId alone tells the copies
                                // apart.
                                clonedItem.Id = sourceItem.Id;
                                clonedItem.Bitmap.Address = dataAddress;
                                dataAddress += clonedItem.getByteCount();
                                mapSection.Items.Add(clonedItem);
                            }
                        }
                        // A DATA section is done here, so the BIT branch below is not evaluated
                        // for it.
                        continue;
                    }
                    if (mapSection.Type == MapSection.SectionType.BIT)
                    {
                        for (int k = 1; k < mapSection.Repeated; k++)
                        {
                            // For bit sections, every clone of one copy shares a single address,
                            // which moves forward by the last item's bitmap ByteCount for each
                            // copy.
                            address += lastMapItem.Bitmap.ByteCount;
                            MultiBitMap multiBitMap;
                            if (mapSection.TypeMode == MapSection.TMode.ALIAS)
                            {
                                // An alias copy reuses the MultiBitmap that the master's k-th
                                // repeat already uses, so both sections refer to the same bit
                                // storage.
                                MapItem[] masterItems = this.GetMapSectionMaster(mapSection.Address, mapSection.Len).GetItemsByRepeat()[k].ToArray();
                                multiBitMap = masterItems[0].MultiBitmap;
                            }
                            else
                            {
                                // Each copy gets a bitmap of Len*8/Repeated bits; for example, Len
                                // 4 and Repeated 2 give 16 bits per copy.
                                BITMAP_N bitmap = new BITMAP_N((int)(mapSection.Len * 8L) / mapSection.Repeated, mapSection.Description);
                                // The shared-memory flag comes from the SYSTEM view, the same rule
                                // parseItem applies.
                                multiBitMap = new MultiBitMap(mapSection.ViewType == MapSection.VType.SYSTEM, this.xmap);
                                multiBitMap.Bitmap = bitmap;
                            }
                            for (int j = 0; j < items.Length; j++)
                            {
                                MapItem sourceItem = items[j];
                                MapItem clonedItem = MapItem.cloneBitItem(sourceItem, multiBitMap);
                                clonedItem.RepeatId = k;
                                clonedItem.Id = sourceItem.Id;
                                clonedItem.Bitmap.Address = address;
                                mapSection.Items.Add(clonedItem);
                            }
                        }
                    }
                }
            }
            // Returns every section that was not skipped, including its repeated clones.
            return this.mapSections.ToArray();
        }

        /*methods*/

        private void processCurrenteLine()
        {
            // A key line before any header is logged and left.
            if (this.currentMapSection == null && !this.isSectionLine())
            {
                this.logErr(this.getRowLog("Sezione non definita per il parametro"));
                return;
            }

            // While a section is being skipped, only a new header ends the skip.
            if (!this.isSectionLine() && this.skipSection)
            {
                return;
            }

            if (this.isSectionLine())
            {
                // A new header closes the previous section: it is kept unless skipped, and the
                // per-section counters are reset.
                if (this.currentMapSection != null)
                {
                    if (!this.skipSection)
                    {
                        mapSections.Add(currentMapSection);
                    }

                    this.resetSectionCounter();
                }

                // The new section starts with MapSection's own defaults. TYPE, FRAME_LEN, REPEATED
                // and ADDR_BASE must come before its ITEM_ lines, because parseItem reads them.
                this.currentMapSection = new MapSection(this.getSectionName());
                this.skipSection = false;
                return;
            }

            string key;
            string val;
            if (this.isCategoryLine())
            {
                try
                {
                    // A CATEGORY line without '=' is ignored without a message.
                    if (this.splitKeyVal(out key, out val))
                    {
                        this.currentMapSection.CategoryID = val;
                    }
                }
                catch (Exception ex)
                {
                    this.logErr(this.getRowLog("Errore parsing CATEGORY: " + ex.Message));
                }

                return;
            }

            // handle GROUP >----------------------------------
            if (this.isGroupLine())
            {
                try
                {
                    if (this.splitKeyVal(out key, out val))
                    {
                        // "GROUP_2" gives 2. A non-numeric suffix makes int.Parse throw, and the
                        // catch below logs it.
                        int groupId = int.Parse(key.Replace("GROUP_", ""));
                        // An out-of-order group is logged and dropped, but unlike a bad item it
                        // does not skip the section.
                        if (groupId == this.nextGroup)
                        {
                            this.currentMapSection.addGroup(val);
                            ++this.nextGroup;
                        }
                        else
                        {
                            this.logErr(this.getRowLog("Group " + groupId + " non atteso. Atteso = " + this.nextGroup));
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logErr(this.getRowLog("Errore parsing GROUP: " + ex.Message));
                }

                return;
            }

            // handle ITEM >-----------------------------------
            if (this.isItemLine())
            {
                try
                {
                    if (this.splitKeyVal(out key, out val))
                    {
                        int itemId = int.Parse(key.Replace("ITEM_", ""));
                        // Items of a SYSTEM-view section are parsed as shared memory.
                        bool sharedMem = this.currentMapSection.ViewType == MapSection.VType.SYSTEM;
                        this.parseItem(itemId, val, sharedMem);
                        // Section with repeat
                        if (this.currentMapSection.Repeated > 1)
                        {
                            if (!this.itemToRepeat.ContainsKey(this.currentMapSection))
                                this.itemToRepeat.Add(this.currentMapSection, new List<string>());
                            this.itemToRepeat[this.currentMapSection].Add(val);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logErr(this.getRowLog("Errore parsing ITEM: " + ex.Message));
                }

                return;
            }

            // handle other Key/Val -----------------------------------------
            if (this.splitKeyVal(out key, out val))
            {
                this.parseKeyVal(key, val);
            }
            else
            {
                // Reached for a line with no '=' that is not a header, comment, category, group or
                // item.
                this.logErr(this.getRowLog("Linea non gestita"));
            }
        }

        /// <summary>
        /// Checks an item id against the section size and the expected next offset, then builds and
        /// adds the item. Any rejection sets skipSection.
        /// </summary>
        private void parseItem(int id, string strItem, bool sharedMem)
        {
            // Bytes per copy. Example: Len 10 with Repeated 2 gives 5, so valid DATA ids run from
            // 0 to 4.
            int maxDataId = (int)(this.currentMapSection.Len / this.currentMapSection.Repeated);
            if (this.currentMapSection.Type == MapSection.SectionType.DATA)
            {
                if (id >= maxDataId)
                {
                    this.logErr(this.getRowLog("Item " + id + " fuori range. Atteso max " + maxDataId));
                    this.skipSection = true;
                    this.logErr(this.getRowLog("ignoro ulteriori errori su sezione " + this.currentMapSection.Name));
                    return;
                }
                // Items must be contiguous. After ITEM_0 of 2 bytes only ITEM_2 is accepted; a gap
                // or overlap skips the section.
                if (this.nextItemId == id)
                {
                    MapItem mapItem = MapItem.parseDataItem(strItem, sharedMem, this.xmap, this.currentMapSection.Name);
                    this.lastItem = mapItem;
                    mapItem.Id = id;
                    // A DATA item's address is the section base plus its byte offset.
                    mapItem.Bitmap.Address = this.currentMapSection.Address + id;
                    this.nextItemId += mapItem.getByteCount();
                    this.currentMapSection.addItem(mapItem);
                }
                else
                {
                    this.logErr(this.getRowLog("Item " + id + " non atteso. Atteso = " + this.nextItemId));
                    this.skipSection = true;
                    this.logErr(this.getRowLog("ignoro ulteriori errori su sezione " + this.currentMapSection.Name));
                }
                return;
            }
            // Types other than DATA and BIT leave the item unparsed, with no message.
            if (this.currentMapSection.Type != MapSection.SectionType.BIT)
            {
                return;
            }
            // Bits per copy. Example: Len 4 with Repeated 1 allows ids 0 to 31.
            int maxBitId = (int)(this.currentMapSection.Len * 8L) / this.currentMapSection.Repeated;
            if (this.bitSectionMap == null)
            {
                if (this.currentMapSection.TypeMode == MapSection.TMode.ALIAS)
                {
                    // The master is looked up among the sections closed so far, so it must appear
                    // earlier in the file with the same ADDR_BASE and FRAME_LEN.
                    MapSection mapSectionMaster = GetMapSectionMaster(this.currentMapSection.Address, this.currentMapSection.Len);
                    if (mapSectionMaster==null) { 
                        logM.logError(LogSource.MAPREADER, "Non trovo la sezione master della sezione ALIAS {0}, forse ha una lunghezza errata?", currentMapSection.Name);
                        // The ITEM_ handler in processCurrenteLine catches this exception and logs
                        // it, so reading continues.
                        throw new Exception("Non trovo la sezione master della sezione ALIAS - vedi log MAPREADER");
                    }
                    // The alias takes the same MultiBitMap instance as the master's first item, so
                    // the master needs at least one item.
                    this.bitSectionMap = mapSectionMaster.Items[0].MultiBitmap;
                }
                else
                {
                    this.bitSectionMap = new MultiBitMap(sharedMem, xmap);
                    this.bitSectionMap.Bitmap = new BITMAP_N(maxBitId, this.currentMapSection.Name);
                    // The bitmap starts at the section base address.
                    this.bitSectionMap.Bitmap.Address = this.currentMapSection.Address;
                }
            }
            if (id >= maxBitId)
            {
                this.logErr(this.getRowLog("Item " + id + " fuori range. Atteso max " + maxBitId));
                this.skipSection = true;
                this.logErr(this.getRowLog("ignoro ulteriori errori su sezione " + this.currentMapSection.Name));
                return;
            }
            if (this.nextItemId == id)
            {
                MapItem mapItem = MapItem.parseBitItem(strItem, this.bitSectionMap, xmap,this.currentMapSection.Name);
                this.lastItem = mapItem;
                mapItem.Id = id;
                // Example: ITEM_0 spanning 3 bits makes ITEM_3 the next accepted id.
                this.nextItemId += mapItem.BitLen;
                this.currentMapSection.addItem(mapItem);
            }
            else
            {
                this.logErr(this.getRowLog("Item " + id + " non atteso. Atteso = "+ this.nextItemId));
                this.skipSection = true;
                this.logErr(this.getRowLog("ignoro ulteriori errori su sezione " + this.currentMapSection.Name));
            }
        }

        /// <summary>
        /// Called only when a header closes an open section; before the first header these fields
        /// still hold their initial values.
        /// </summary>
        private void resetSectionCounter()
        {
            this.lastItem = null;
            this.nextGroup = 0;
            this.nextItemId = 0;
            this.bitSectionMap = null;
        }

        /// <summary>
        /// Splits at every '=' and joins everything after the first back together, so values may
        /// contain '='. For example, "DESCRIPTION = a=b" gives key "DESCRIPTION" and value "a=b".
        /// Without '=' it returns false and both outputs are "".
        /// </summary>
        private bool splitKeyVal(out string key, out string val)
        {
            key = "";
            val = "";
            if (this.currentLine.Contains("="))
            {
                string[] array = this.currentLine.Split('=');
                key = array[0].Trim().ToUpper();
                for (int i = 1; i < array.Length; i++)
                {
                    if (i > 1)
                    {
                        val += "=";
                    }
                    val += array[i];
                }
                val = val.Trim();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies one section property. Unrecognised keys are ignored. For VIEW, MODE and ACCLEV,
        /// any value other than the one checked selects the other option.
        /// </summary>
        private void parseKeyVal(string key, string val)
        {
            switch (key)
            {
                case "VIEW":
                    if (val.ToUpper() == "SYSTEM")
                    {
                        this.currentMapSection.ViewType = MapSection.VType.SYSTEM;
                        return;
                    }
                    this.currentMapSection.ViewType = MapSection.VType.COMMON;
                    return;

                case "MODE":
                    if (val.ToUpper() == "RO")
                    {
                        this.currentMapSection.Mode = MapSection.SMode.READONLY;
                        return;
                    }
                    this.currentMapSection.Mode = MapSection.SMode.READWRITE;
                    return;

                case "ACCLEV":
                    if (val.ToUpper() == "ADMIN")
                    {
                        this.currentMapSection.AccLevel = MapSection.AccessLevel.ADMIN;
                        return;
                    }
                    this.currentMapSection.AccLevel = MapSection.AccessLevel.USER;
                    return;

                case "DESCRIPTION":
                    this.currentMapSection.Description = val;
                    return;

                // Which address counts as shared depends on key order: TYPE_BLOCK=VIRTUAL and TYPE
                // must appear before ADDR_BASE to take part in the checks below. A TYPE_BLOCK line
                // after ADDR_BASE overwrites the ALIAS mode.
                case "ADDR_BASE":
                    {
                        long longVal = this.getLongVal(val);
                        if (longVal == BAD_LONG)
                        {
                            return;
                        }

                        if (this.currentMapSection.TypeMode != MapSection.TMode.VIRTUAL)
                        {
                            if (this.htSectionAddress.ContainsKey(longVal))
                            {
                                if (this.currentMapSection.Type == MapSection.SectionType.DATA)
                                {
                                    this.logM.logError(LogSource.MAPREADER, "La sezione ALIAS {0} non può essere di tipo DATA (solo FLG è gestito)", this.currentMapSection.Name);
                                    // Nothing in processCurrenteLine catches this exception, so it
                                    // ends read.
                                    throw new Exception("La sezione ALIAS non può essere di tipo DATA - vedi log MAPREADER");
                                }
                                this.currentMapSection.TypeMode = MapSection.TMode.ALIAS;
                                this.logM.logDebug(LogSource.MAPREADER, "La sezione {0} è stata impostata come ALIAS", this.currentMapSection.Name);
                            }
                            else
                            {
                                this.htSectionAddress.Add(longVal, this.currentMapSection.Name);
                            }
                        }
                        currentMapSection.Address = longVal;
                        return;
                    }
                case "FRAME_LEN":
                    {
                        long longVal = this.getLongVal(val);
                        if (longVal == BAD_LONG)
                        {
                            return;
                        }

                        this.currentMapSection.Len = longVal;
                        return;
                    }
                case "TYPE":
                    // The DATA branch falls through to the BIT test, which cannot match, and
                    // returns. A value other than DATA, FLG or BIT leaves Type unchanged.
                    if (val.ToUpper() == "DATA")
                    {
                        this.currentMapSection.Type = MapSection.SectionType.DATA;
                    }
                    if (val.ToUpper() == "FLG" || val.ToUpper() == "BIT")
                    {
                        this.currentMapSection.Type = MapSection.SectionType.BIT;
                        return;
                    }
                    return;

                case "TYPE_BLOCK":
                    // PARAMETER and VIRTUAL are the only values recognised; any other value leaves
                    // TypeMode unchanged.
                    if (val.ToUpper() == "PARAMETER")
                    {
                        this.currentMapSection.TypeMode = MapSection.TMode.PARAMETER;
                    }

                    if (val.ToUpper() == "VIRTUAL")
                    {
                        this.currentMapSection.TypeMode = MapSection.TMode.VIRTUAL;
                        return;
                    }
                    return;

                case "REPEATED":
                    {
                        long longVal = this.getLongVal(val);
                        if (longVal == BAD_LONG)
                        {
                            return;
                        }

                        // The long is cast to int for Repeated.
                        this.currentMapSection.Repeated = (int)longVal;
                        return;
                    }
                case "CRC_BLOCK":
                    this.currentMapSection.CrcBlock = val;
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// Parses a decimal value, or a hex value with a "0x" or "0X" prefix; for example, "0x1F"
        /// gives 31. Any conversion failure is logged with the row and returns BAD_LONG.
        /// </summary>
        private long getLongVal(string val)
        {
            long result;
            try
            {
                if (val.StartsWith("0x") || val.StartsWith("0X"))
                {
                    result = Convert.ToInt64(val, 16);
                }
                else
                {
                    result = Convert.ToInt64(val, 10);
                }
            }
            catch (Exception)
            {
                this.logErr(this.getRowLog("Valore LONG non riconosciuto"));
                result = BAD_LONG;
            }
            return result;
        }

        private bool isSectionLine()
        {
            // These prefix tests are case-sensitive and run on the trimmed line.
            return this.currentLine != null && this.currentLine.StartsWith("[");
        }

        private bool isGroupLine()
        {
            return this.currentLine != null && this.currentLine.StartsWith("GROUP_");
        }

        private bool isCategoryLine()
        {
            return this.currentLine != null && this.currentLine.StartsWith("CATEGORY");
        }

        private bool isItemLine()
        {
            return this.currentLine != null && this.currentLine.StartsWith("ITEM_");
        }

        private bool isCommentLine()
        {
            // Blank lines and lines starting with ';' are comments.
            return this.currentLine != null && (this.currentLine.StartsWith(";") || this.currentLine == "");
        }

        private string getSectionName()
        {
            // Removes every bracket and upper-cases the name, so "[sec1]" gives "SEC1".
            return this.currentLine.Replace("[", "").Replace("]", "").ToUpper();
        }

        private string getRowLog(string err)
        {
            // Produces "row: message line", for example "12: Linea non gestita FOO".
            return this.rowCount + ": " + err + " " + this.currentLine;
        }

        /// <summary>
        /// The master is the first non-virtual, non-alias section closed so far whose address and
        /// length both match; null if there is none.
        /// </summary>
        private MapSection GetMapSectionMaster(long addr, long len)
        {
            foreach (MapSection current in this.mapSections)
            {
                if (current.TypeMode != MapSection.TMode.VIRTUAL && current.TypeMode != MapSection.TMode.ALIAS && current.Len == len && current.Address == addr)
                {
                    return current;
                }
            }
            return null;
        }


        public void logErr(string strLog)
        {
            this.logM.logError(LogSource.MAPREADER, strLog, new string[0]);
        }

        /// <summary>
        /// Matches on Description rather than Name and returns the first match; fromXml relies on
        /// this lookup.
        /// </summary>
        public MapSection GetMapSectionByName(string name)
        {
            foreach (MapSection current in this.mapSections)
            {
                if (current.Description == name)
                {
                    return current;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a sections_parameter root with a version attribute. It holds one section element
        /// per PARAMETER section, or per section when only_parameters is false, each listing its
        /// used ids as base64-encoded bitmap values.
        /// </summary>
        public XmlDocument toXml(bool only_parameters=true)
        {
            // Create the new document:
            XmlDocument doc = new XmlDocument();
            // add node:
            XmlNode xParams = doc.CreateElement("sections_parameter");
            XmlAttribute attribute = doc.CreateAttribute("version");
            attribute.Value = "2.0.0";
            xParams.Attributes.Append(attribute);
            doc.AppendChild(xParams);
            foreach (MapSection current in this.mapSections)
            {
                if (!only_parameters || current.TypeMode == MapSection.TMode.PARAMETER)
                {
                    XmlNode xSection = doc.CreateElement("section");
                    xParams.AppendChild(xSection);
                    attribute = doc.CreateAttribute("description");
                    attribute.Value = current.Description;
                    xSection.Attributes.Append(attribute);
                    attribute = doc.CreateAttribute("type");
                    attribute.Value = current.Type.ToString();
                    xSection.Attributes.Append(attribute);
                    // One bitmap child per id from GetUsedID, each holding the bytes from
                    // toByteArray for that id.
                    foreach (int bmp_id in current.GetUsedID())
                    {
                        XmlNode xBmp = doc.CreateElement("bitmap");
                        xSection.AppendChild(xBmp);
                        attribute = doc.CreateAttribute("bmp_id");
                        attribute.Value = bmp_id.ToString();
                        xBmp.Attributes.Append(attribute);
                        attribute = doc.CreateAttribute("bmp_val");
                        attribute.Value = Convert.ToBase64String(current.toByteArray(bmp_id));
                        xBmp.Attributes.Append(attribute);
                        if (current.ViewType == MapSection.VType.SYSTEM)
                        {
                            break; // secton system = system+user mapped
                        }
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Reverses toXml: each section element is matched to a section by description, and each
        /// bitmap value is base64-decoded and written back together with the section address.
        /// Elements naming no known section are skipped.
        /// </summary>
        public void fromXml(XmlDocument xml)
        {
            foreach (XmlNode xParams in xml.GetElementsByTagName("sections_parameter"))
            {
                foreach (XmlNode xSection in xParams.ChildNodes)
                {
                    string description = xSection.Attributes["description"].Value;
                    var mapSection = this.GetMapSectionByName(description);
                    if (mapSection != null)
                    {
                        foreach (XmlNode xBmp in xSection.ChildNodes)
                        {
                            int bmp_id = QConvert.GetIntOrZero(xBmp.Attributes["bmp_id"].Value);
                            string bmp_base64 = xBmp.Attributes["bmp_val"].Value;
                            byte[] bmp_array = Convert.FromBase64String(bmp_base64);
                            // The section address is cast to int for setItemsFromByteArray.
                            mapSection.setItemsFromByteArray((int)mapSection.Address, bmp_id, bmp_array);
                        }
                    }
                }
            }
        }



    }
}
