/*
 * Models one configuration item of a memory map and binds it to its storage in a MultiBitMap.
 * Items are built by parsing a semicolon-separated definition line: parseDataItem gives the item a
 * bitmap sized from its ItemSizeType, while parseBitItem makes several items share one section
 * bitmap and address their bits at offset id. Trailing "KEY=VALUE" attributes are then applied in
 * order, and they can write a default into the bitmap, set a range, combo list, scale factor or
 * flags. The getters and setters then read and write the item's value as an integer, single bits,
 * hex, binary or ASCII text. Cloning re-parses the stored source line rather than copying fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreLib.EEProm;
using CoreLib.IniMap;
using QSoft;
using System.Windows.Forms;
using System.ComponentModel;
using CoreLib.Class;
using static CoreLib.Class.Utils;

namespace CoreLib.IniMap
{
    public class MapItem : IDisposable
    {
        /// <summary>
        /// Holds the item's storage. Bit items built by parseBitItem share this object with the
        /// other items of their section, so writes must touch only the item's own bits.
        /// </summary>
        private MultiBitMap multiBitmap = null;
        /// <summary>
        /// For bit items this is the item's first bit position inside the shared bitmap. Every
        /// bit-level read and write adds it as an offset.
        /// </summary>
        private int id;
        private string code;
        private string name;
        private string udm;
        private int groupId;
        /// <summary>
        /// Number of bits a bit item occupies. A value above zero switches GetItemIntValue and
        /// SetItemIntValue to bit-range access.
        /// </summary>
        private int bitLen;
        private string logicId;
        /// <summary>
        /// Descriptions filled by AddBitDesc, keyed by bit number.
        /// </summary>
        private Dictionary<int, string> htBitDesc;
        private bool hidden = false;
        /// <summary>
        /// Raw DEFAULT attribute text, already upper-cased by ParseOtherAttribute. An empty value
        /// is read as "0" by GetDefaultMapValue.
        /// </summary>
        private string strDefault = "";
        private int repeatId = 0;
        /// <summary>
        /// The definition lines are kept so that cloneDataItem and cloneBitItem can rebuild an item
        /// by parsing again. Only one of the two is set, depending on the parser used.
        /// </summary>
        private string sourceDataString;
        private string sourceBitString;

        private ItemSizeType itemSize;

        private bool rangeMode = false;
        private bool ocStyle = false;
        private long minVal = 0;
        private long maxVal = 0;
        /// <summary>
        /// Scale factor from the KFACT attribute. "M10" gives 10 and "D10" gives 0.1.
        /// </summary>
        public decimal kFact = 1;
        private bool comboMode = false;
        private List<CmbItem> cmbItems;
        
        private bool flagsMode = false;
        /// <summary>
        /// Map and section passed through to clones, and exposed by XMap and SectionID.
        /// </summary>
        private BelmevioMap xmap;
        private string sectionID;

        /// <summary>
        /// Creates an item with its own MultiBitMap. parseDataItem uses this for items that have a
        /// private bitmap.
        /// </summary>
        public MapItem(bool sharedMode, BelmevioMap xmap, string sectionID)
        {
            this.xmap = xmap;
            this.sectionID = sectionID;
            multiBitmap = new MultiBitMap(sharedMode, xmap);
            htBitDesc = new Dictionary<int, string>();
        }

        /// <summary>
        /// Attaches the item to an existing MultiBitMap, so several bit items can read and write
        /// the same storage.
        /// </summary>
        public MapItem(MultiBitMap bitmap, BelmevioMap xmap, string sectionID)
        {
            this.xmap = xmap;
            this.sectionID = sectionID;
            multiBitmap = bitmap;
            htBitDesc = new Dictionary<int, string>();
        }        

        /// <summary>
        /// Field order is code; name; logic id; unit; size type, then optional attributes. Lines
        /// with fewer than five fields return null. Enum.Parse throws on an unknown size name.
        /// </summary>
        public static MapItem parseDataItem(string str, bool sharedMode, BelmevioMap xmap, string sectionID)
        {
            string[] values = str.Split(';');
            MapItem i = null;
            if (values.Length > 4)
            {
                i = new MapItem(sharedMode, xmap, sectionID);
                i.sourceDataString = str;
                i.code = values[0].Trim();
                i.name = values[1].Trim();
                i.logicId = values[2].Trim();
                i.udm = values[3].Trim();
                i.ItemSize = (ItemSizeType)Enum.Parse(typeof(ItemSizeType), values[4].Trim());
                // NIB_PIN, NIB_NUM_TEL and STRING_IP are checked before the byte-count branches.
                // Otherwise NIB_PIN (2 bytes) would get a BITMAP16 and NIB_NUM_TEL (8 bytes) a
                // BITMAP64 instead of a BITMAP_N. "STR" also matches STRING_MAIL. XW_STRING_* are
                // caught by the "STRING_" test, for example XW_STRING_16 gives 128 bits.
                if (i.itemSize == ItemSizeType.NIB_PIN) i.multiBitmap.Bitmap = new BITMAP_N(16,i.code, i.name);
                else if (i.itemSize == ItemSizeType.NIB_NUM_CODE) i.multiBitmap.Bitmap = new BITMAP_N(24, i.code, i.name);
                else if (i.itemSize == ItemSizeType.NIB_NUM_TEL) i.multiBitmap.Bitmap = new BITMAP_N(64, i.code, i.name);
                else if (i.itemSize == ItemSizeType.STRING_IP) i.multiBitmap.Bitmap = new BITMAP32(i.code, i.name);
                else if (i.getByteCount() == 1) i.multiBitmap.Bitmap = new BITMAP8(i.code, i.name);
                else if (i.getByteCount() == 2) i.multiBitmap.Bitmap = new BITMAP16(i.code, i.name);
                else if (i.getByteCount() == 4) i.multiBitmap.Bitmap = new BITMAP32(i.code, i.name);
                else if (i.getByteCount() == 8) i.multiBitmap.Bitmap = new BITMAP64(i.code, i.name);
                else if (i.itemSize.ToString().StartsWith("STR")) i.multiBitmap.Bitmap = new BITMAP_N(i.getByteCount() * 8, i.code, i.name);
                else if (i.itemSize.ToString().Contains("STRING_")) i.multiBitmap.Bitmap = new BITMAP_N(i.getByteCount() * 8, i.code, i.name);
                else throw new Exception("Impossibile determinare la dimensione della bitmap dell'item " + i.code);
                // Attributes are parsed after the bitmap exists, because DEFAULT writes straight
                // into it.
                i.ParseOtherAttribute(values, 5);
                // An implicit range is added only when no attribute chose a display mode. The H
                // and 64-bit types get none.
                if (!i.rangeMode && !i.comboMode && !i.flagsMode)
                {
                    if (i.itemSize == ItemSizeType.S8 || i.itemSize == ItemSizeType.S16 || i.itemSize == ItemSizeType.S32)
                    {
                        i.rangeMode = true;
                        // Integer division on the cast power of two. For S8: 2^8 = 256, so the
                        // minimum is 256 / -2 = -128 and the maximum is 256 / 2 - 1 = 127. S16
                        // gives -32768..32767.
                        i.minVal = (long)Math.Pow(2, i.Bitmap.ByteCount * 8) / -2;
                        i.maxVal = (long)Math.Pow(2, i.Bitmap.ByteCount * 8) / 2 - 1;
                    }
                    else if (i.itemSize == ItemSizeType.U8 || i.itemSize == ItemSizeType.U16 || i.itemSize == ItemSizeType.U32)
                    {
                        i.rangeMode = true;
                        i.minVal = 0;
                        // For U16: 2^16 - 1 = 65535, so the range is 0..65535.
                        i.maxVal = (long)Math.Pow(2, i.Bitmap.ByteCount * 8)-1;
                    }
                }
                    
            }        
            return i;
        }

        /// <summary>
        /// Field 4 is the bit length, not a size type. The item is always typed BIT and its storage
        /// is the section's shared bitmap.
        /// </summary>
        public static MapItem parseBitItem(string str, MultiBitMap sectionBitMap, BelmevioMap xmap, string sectionID)
        {
            string[] values = str.Split(';');
            MapItem i=null;            
            if (values.Length > 4)
            {
                i = new MapItem(sectionBitMap, xmap, sectionID);
                i.sourceBitString = str;
                i.code = values[0].Trim();
                i.name = values[1].Trim();
                i.logicId = values[2].Trim();
                i.udm = values[3].Trim();
                i.bitLen = int.Parse(values[4].Trim());
                i.ItemSize = ItemSizeType.BIT;
                i.ParseOtherAttribute(values, 5);
                // Single-bit items get no range and act as booleans through CurrentBitValue.
                if (!i.flagsMode && !i.rangeMode && !i.comboMode && i.bitLen>1)
                {
                    i.rangeMode = true;
                    i.minVal = 0;
                    // The upper bound is 2^bitLen - 1. For example, bitLen 3 gives 0..7.
                    i.maxVal = (long)Math.Pow(2, i.bitLen) - 1;
                }
            }
            return i;
        }

        /// <summary>
        /// Re-parsing gives the clone a new bitmap with the default re-applied. Fields set only
        /// through properties, such as Id, RepeatId or bit descriptions, are not carried over.
        /// Returns null for items that were not built by parseDataItem.
        /// </summary>
        public static MapItem cloneDataItem(MapItem i)
        {            
            if (i.sourceDataString!=null)
            {                
                return parseDataItem(i.sourceDataString,i.MultiBitmap.SharedMode,i.XMap,i.sectionID);
            }
            return null;            
        }

        /// <summary>
        /// The clone is attached to the supplied bitmap rather than the original's. Returns null
        /// for items not built by parseBitItem.
        /// </summary>
        public static MapItem cloneBitItem(MapItem i, MultiBitMap mbmp) 
        {
            if (i.sourceBitString != null)
            {                
                return parseBitItem(i.sourceBitString, mbmp, i.XMap, i.sectionID);
            }
            return null;
        }

        /// <summary>
        /// Handles data[startIndex] and then recurses to the next index, so attributes are applied
        /// left to right. A later attribute can override an earlier one, for example a second
        /// RANGE.
        /// </summary>
        private void ParseOtherAttribute(string[] data, int startIndex)
        {
            if (startIndex < data.Length)
            {
                string tmp = data[startIndex];
                // A bare flag such as "HIDE" becomes "HIDE=", which splits into the key and an
                // empty value. That way it passes the two-part check below.
                if (!tmp.Contains("="))
                {
                    tmp += "=";
                }
                string[] kv = tmp.Split('=');
                // A value that itself contains '=' splits into more than two parts and is silently
                // skipped.
                if (kv.Length == 2)
                {
                    string[] kvS;
                    string key = kv[0].ToUpper().Trim();
                    // The value is upper-cased along with the key. This affects combo labels
                    // passed to translation, and it is why getLongVal also accepts an upper-case
                    // "0X" prefix.
                    string val = kv[1].ToUpper().Trim();
                    switch (key)
                    {
                        case "G":
                            groupId = int.Parse(val);
                            break;
                        case "FLAGS":
                            flagsMode = true;
                            break;
                        case "HIDE":
                            hidden = true;
                            break;
                        case "DEFAULT":
                            try
                            {
                                strDefault = val;
                                // The default is stored as text and also written into the bitmap
                                // at parse time. Any parse or write failure is rethrown as a plain
                                // Exception that carries the offending value.
                                this.Bitmap.LongValue = getLongVal(val);
                            }
                            catch (Exception)
                            {
                                throw new Exception("Errore parsing attributo DEFAULT:" + val);
                            }
                            break;
                        case "RANGE":
                            // Exactly two comma-separated bounds are required. Otherwise the
                            // attribute is ignored and no range is set.
                            kvS = val.Split(',');
                            if (kvS.Length == 2)
                            {
                                rangeMode = true;
                                OcStyle = false;
                                MinVal = QConvert.GetIntOrZero(kvS[0]);
                                MaxVal = QConvert.GetIntOrZero(kvS[1]);
                            }
                            break;
                        // Same as RANGE but also turns on OcStyle.
                        case "§RANGE":
                            kvS = val.Split(',');
                            if (kvS.Length == 2)
                            {
                                rangeMode = true;
                                OcStyle = true;
                                MinVal = QConvert.GetIntOrZero(kvS[0]);
                                MaxVal = QConvert.GetIntOrZero(kvS[1]);
                            }
                            break;
                        case "VALUES":
                            // Each translated entry must look like "key:label". Entries without
                            // exactly one ':' are skipped. If translation yields no entries, combo
                            // mode stays off.
                            kvS = LanguageManager.GetInstance().TranslateMapItemComboValues(this, val);
                            if (kvS.Length > 0)
                            {
                                ComboMode = true;
                                CmbItems = new List<CmbItem>();
                                for (int ackv = 0; ackv < kvS.Length; ackv++)
                                {
                                    string[] keyVal = kvS[ackv].Split(':');
                                    if (keyVal.Length == 2)
                                    {
                                        CmbItem c = new CmbItem(QConvert.GetIntOrZero(keyVal[0]), keyVal[1]);
                                        CmbItems.Add(c);
                                    }
                                }
                            }
                            break;
                        case "KFACT":
                            // Needs an M or D followed by an integer. "M5" multiplies by 5, and
                            // "D4" gives 1/4 = 0.25. int.Parse throws if the rest is not a number.
                            if (val.Length > 1 && (val.StartsWith("M") || val.StartsWith("D")))
                            {
                                string op = val.Substring(0, 1);
                                int thisKFact = int.Parse(val.Substring(1));
                                if (op == "M") kFact = thisKFact;
                                if (op == "D") kFact = 1m / thisKFact;
                            }
                            break;
                        default:
                            break;
                    }                    
                }
                ParseOtherAttribute(data, startIndex+1);
            }
        }

        [Description("ID dell'item")]
        [Category("Info")]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }        
        [Description("Codice dell'item")]
        [Category("Info")]
        public string Code
        {
            get { return code; }
            set { code = value; }
        }
        [Description("Nome dell'item")]
        [Category("Info")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [Description("Udm dell'item")]
        [Category("Info")]
        public string Udm
        {
            get { return udm; }
            set { udm = value; }
        }
        [Description("ID del gruppo a cui associare l'item")]
        [Category("Info")]
        public int GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }
        [Description("Tipo (dimensione) dell'item")]
        [Category("Info")]
        public ItemSizeType ItemSize
        {
            get { return itemSize; }
            set { itemSize = value; }
        }
        [Description("Indirizzo Item")]
        [Category("Memoria")]
        public string BitmapAddress
        {
            // Six hex digits with zero padding, for example address 26 gives "0x00001A".
            get { return "0x"+multiBitmap.Bitmap.Address.ToString("X6"); } 
        }
        [Description("Dimensione Item (byte)")]
        [Category("Memoria")]
        public int BitmapSize
        {
            get { return multiBitmap.Bitmap.ByteCount; } 
        }
        [Description("Bitmap associata all'item")]
        [Category("Dati")]
        public BITMAP_N Bitmap
        {
            get { return multiBitmap.Bitmap; }
            set
            {
                multiBitmap.Bitmap = value;
            }
        }        
        [Description("Valore Intero della bitmap associata")]
        [Category("Dati")]
        public Int64 BitmapLongValue
        {
            get 
            {
                return multiBitmap.Bitmap.LongValue; 
            } 
            set
            {
                multiBitmap.Bitmap.LongValue = value;                
            }
        }
        [Description("Valore Intero della bitmap associata")]
        [Category("Dati")]
        public int BitmapIntValue
        {
            get
            {
                return multiBitmap.Bitmap.IntValue;
            }
            set
            {
                multiBitmap.Bitmap.IntValue = value;
            }
        }
        [Description("Valore Intero senza segno della bitmap associata")]
        [Category("Dati")]
        public UInt64 BitmapULongValue
        {
            get
            {
                return multiBitmap.Bitmap.ULongValue;
            }
            set
            {
                multiBitmap.Bitmap.ULongValue = value;
            }
        }        
        [Description("Valore Hex della bitmap associata")]
        [Category("Dati")]
        public string BitmapHexValue
        {
            get 
            {
                string val = string.Format("{0:X}", multiBitmap.Bitmap.ULongValue);
                // Pads to two hex digits per byte of the bitmap. For a 2-byte item holding 0x1F
                // this gives "0x001F".
                return "0x" + val.PadLeft(this.BitmapSize * 2, '0');
            }
            set
            {
                // The setter expects base-16 text. Convert.ToInt64 also accepts a leading "0x".
                multiBitmap.Bitmap.LongValue = Convert.ToInt64(value, 16);
            }
        }
        [Description("Valore Binario della bitmap associata")]
        [Category("Dati")]
        public string BitmapBinValue
        {
            get 
            {
                // No padding is added. Going through long means a value with the top bit set
                // prints as the full 64-digit two's-complement string.
                return Convert.ToString((long)multiBitmap.Bitmap.ULongValue, 2); 
            }
            set
            {
                multiBitmap.Bitmap.ULongValue = Convert.ToUInt64(value, 2);
            }
        }

        /// <summary>
        /// For bit items this copies bitLen bits starting at Id into a temporary bitmap, lowest bit
        /// first. For example, with Id 4 and bitLen 3, bits 4, 5 and 6 set to 1, 0, 1 give 5. Other
        /// items read the whole bitmap.
        /// </summary>
        public int GetItemIntValue()
        {
            int val;
            if (bitLen > 0)
            {
                BITMAP_N tBitmap = new BITMAP_N(bitLen);
                for (int i = 0; i < bitLen; i++)
                {
                    tBitmap.SetAt(i, Bitmap.GetAt(Id + i));
                }
                val = tBitmap.IntValue;
            }
            else
            {
                val = Bitmap.IntValue;
            }
            return val;
        }

        public string GetItemStringValue()
        {
            // Converts the raw bitmap bytes to text, for the string-sized items.
            return BITMAP8.GetAsciiString(Bitmap.ToByteArray(), false);
        }

        public void LoadDefault()
        {            
            // Writes the parsed default through SetItemIntValue, so for bit items only the item's
            // own bits change.
            SetItemIntValue(GetDefaultMapValue());             
        }

        public int GetDefaultMapValue()
        {
            string val=strDefault;
            // An empty or missing default becomes 0. The 64-bit result is then cast to int.
            if (val==null || val == "") val = "0";
            return (int)getLongVal(val);
        }

        /// <summary>
        /// For multi-bit BIT items nBit is relative to id. A single-bit item ignores nBit and
        /// writes its one bit. For other items a non-negative nBit addresses the bitmap directly,
        /// and a negative nBit sets the whole value to 1 or 0.
        /// </summary>
        public void SetItemBitValue(int nBit, bool val)
        {
            if (itemSize == ItemSizeType.BIT)
            {
                if (bitLen > 1)
                {
                    multiBitmap.Bitmap.SetAt(id + nBit, val);
                }
                else
                {
                    CurrentBitValue = val;
                }            
            }else{
                if (nBit>=0) Bitmap.SetAt(nBit, val);
                else Bitmap.IntValue = val?1:0;
            }
        }

        /// <summary>
        /// Mirrors SetItemBitValue. With a negative nBit on a non-bit item, the result is true only
        /// when the whole value is exactly 1.
        /// </summary>
        public bool GetItemBitValue(int nBit)
        {
            if (itemSize == ItemSizeType.BIT)
            {
                if (bitLen > 1)
                {
                    return multiBitmap.Bitmap.GetAt(id + nBit);
                }
                else
                {
                    return CurrentBitValue;
                }
            }
            else
            {
                if (nBit>=0) return Bitmap.GetAt(nBit);
                else return Bitmap.IntValue == 1;
            }
        }

        /// <summary>
        /// Returns whether anything changed. For bit items only the bits that differ are written,
        /// each at Id + i, so neighbouring items in the shared bitmap keep their bits. For example,
        /// val 6 with bitLen 3 sets the bits at Id+1 and Id+2 and clears the bit at Id.
        /// </summary>
        public bool SetItemIntValue(int val)
        {
            if (bitLen > 0)
            {
                BITMAP_N tBitmap = new BITMAP_N(bitLen);
                tBitmap.ULongValue = (ulong)val;
                bool changed = false;
                for (int i = 0; i < bitLen; i++)
                {
                    bool iActualVal = Bitmap.GetAt(Id + i);
                    bool iNewVal = tBitmap.GetAt(i);
                    if (iActualVal != iNewVal)
                    {
                        Bitmap.SetAt(Id + i, iNewVal);
                        changed = true;
                    }
                }
                return changed;
            }
            else
            {
                // The value is written only when it differs, so a false return means the bitmap
                // was left untouched.
                if (Bitmap.IntValue != val)
                {
                    Bitmap.IntValue = val;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Matches the current value against each entry's key read as an integer. Returns the first
        /// match, or null when no entry matches.
        /// </summary>
        public CmbItem GetCmbItem()
        {
            int val = GetItemIntValue();
            foreach (CmbItem o in cmbItems)
            {
                if (QConvert.GetIntOrZero(o.chiave) == val)
                {
                    return o;
                }
            }
            return null;
        }       

        public bool GetCurrentBitValueAtCentrale(int nCentrale)
        {
            // Reads bit id from the bitmap at index nCentrale of the MultiBitMap instead of the
            // current bitmap. Always false for non-BIT items.
            return itemSize == ItemSizeType.BIT && multiBitmap.GetBitMapAt(nCentrale).GetAt(id);
        }

        public bool CurrentBitValue
        {
            get 
            {
                // Non-BIT items always read false, and the setter ignores them.
                return (itemSize == ItemSizeType.BIT && multiBitmap.Bitmap.GetAt(id));
            } 
            set
            {
                if (itemSize == ItemSizeType.BIT)
                {
                    multiBitmap.Bitmap.SetAt(id, value);
                }
            }
        }

        public bool OcStyle
        {
            get { return ocStyle; }
            set { ocStyle = value; }
        }

        public long MinVal
        {
            get { return minVal; }
            set { minVal = value; }
        }

        public long MaxVal
        {
            get { return maxVal; }
            set { maxVal = value; }
        }

        public bool RangeMode
        {
            get { return rangeMode; }
            set { rangeMode = value; }
        }

        public bool ComboMode
        {
            get { return comboMode; }
            set { comboMode = value; }
        }        

        public List<CmbItem> CmbItems
        {
            get { return cmbItems; }
            set { cmbItems = value; }
        }

        public int BitLen
        {
            get { return bitLen; }
            set { bitLen = value; }
        }

        public MultiBitMap MultiBitmap
        {
            get { return multiBitmap; }
            set { multiBitmap = value; }
        }

        public bool FlagsMode
        {
            get { return flagsMode; }
            set { flagsMode = value; }
        }

        public bool Hidden
        {
            get { return hidden; }
            set { hidden = value; }
        }

        public int RepeatId
        {
            get { return repeatId; }
            set { repeatId = value; }
        }

        public string LogicId
        {
            get { return logicId; }
            set { logicId = value; }
        }

        public void AddBitDesc(int n, string desc)
        {
            // Dictionary.Add throws on a duplicate bit number.
            htBitDesc.Add(n, desc);
        }

        /// <summary>
        /// Bytes occupied by each size type. It drives the bitmap choice in parseDataItem. BIT
        /// counts as one byte, and any type not listed gives 0.
        /// </summary>
        public int getByteCount()
        {
            switch (itemSize)
            {
                case ItemSizeType.STR21:
                    return 21;
                case ItemSizeType.STR32:
                    return 32;
                case ItemSizeType.STR100:
                    return 100;
                case ItemSizeType.STRING_IP:
                    return 4;
                case ItemSizeType.XW_STRING_16:
                    return 16;
                case ItemSizeType.XW_STRING_32:
                case ItemSizeType.STRING_MAIL:
                    return 32;
                case ItemSizeType.XW_STRING_64:
                    return 64;
                case ItemSizeType.NIB_NUM_CODE:
                    return 3;
                case ItemSizeType.NIB_NUM_TEL:
                    return 8;
                case ItemSizeType.NIB_PIN:
                    return 2;
                case ItemSizeType.U64:
                case ItemSizeType.S64:
                case ItemSizeType.H64:
                    return 8;
                case ItemSizeType.U32:
                case ItemSizeType.S32:
                case ItemSizeType.H32:
                    return 4;
                case ItemSizeType.U16:
                case ItemSizeType.S16:
                case ItemSizeType.H16:
                    return 2;
                case ItemSizeType.U8:
                case ItemSizeType.S8:
                case ItemSizeType.H8:
                    return 1;
                case ItemSizeType.BIT:
                    return 1;
                default:
                    return 0;
            }
        }

        private long getLongVal(string val)
        {
            // Hex is used only with an explicit 0x or 0X prefix, otherwise decimal. Convert throws
            // on bad digits or on overflow.
            if (val.StartsWith("0x") || val.StartsWith("0X")) return Convert.ToInt64(val, 16);
            else return Convert.ToInt64(val, 10);
        }


        /// <summary>
        /// Drops the map and bitmap references. After this, every member that goes through the
        /// bitmap throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            xmap = null;
            multiBitmap = null;
        }

        public BelmevioMap XMap
        {
            get { return xmap; }
        }

        public string SectionID
        {
            get { return sectionID; }
        }

        /// <summary>
        /// The byte sizes of these types are defined by getByteCount, and parseDataItem uses them
        /// to choose the bitmap class.
        /// </summary>
        public enum ItemSizeType
        {
            U64, U32, U16, U8, BIT, S64, S32, S16, S8, H64, H32, H16, H8, STR21, STR32, STR100, XW_STRING_16, XW_STRING_32, XW_STRING_64, STRING_MAIL, STRING_IP, NIB_NUM_CODE, NIB_NUM_TEL, NIB_PIN
        };
    }
}
