/*
 * Describes one named section of a memory map and its MapItem entries, and moves raw bytes between
 * byte arrays and the items' MultiBitMap storage. setItemsFromByteArray finds the MultiBitMaps
 * near an address through FindMultibitmapByAddress, which builds a sorted address index on its
 * first call. It then writes the incoming bytes into the bitmap slot chosen by numCentrale.
 * toByteArray goes the other way and joins each distinct bitmap for one id into a single array.
 * The GetItemsBy* methods group Items by repeat, group, code or LogicId; only the LogicId grouping
 * is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreLib.EEProm;

namespace CoreLib.IniMap
{
    public class MapSection : IDisposable
    {
        public enum AccessLevel
        {
            USER = 0x00,
            ADMIN = 0x01
        }

        public enum SectionType
        {
            DATA,
            BIT
        }

        public enum TMode
        {
            NONE,
            PARAMETER,
            VIRTUAL,
            ALIAS
        }

        public enum VType
        {
            SYSTEM,
            COMMON
        }

        public enum SMode
        {
            READONLY,
            READWRITE
        }

        private string name;
        private string description;
        private long address;
        private long len;
        private SectionType type;
        private AccessLevel accLevel;
        private VType viewType;
        private SMode mode;
        private TMode typeMode;
        private int repeated;
        private string crcBlock;
        /// <summary>
        /// Defaults to "_MAIN" until a caller assigns another category.
        /// </summary>
        private String categoryID = "_MAIN";
        public String CategoryID
        {
            get { return categoryID; }
            set { categoryID = value; }
        }
        /// <summary>
        /// Both lists are created with the object and are handed out directly by Groups and Items,
        /// so callers change this section's own state through them.
        /// </summary>
        private List<String> groups = new List<String>();
        private List<MapItem> items = new List<MapItem>();

        /// <summary>
        /// Description starts as a copy of the name, the view is COMMON, the mode is READWRITE and
        /// Repeated starts at 1.
        /// </summary>
        public MapSection(string name)
        {
            this.name = name;
            description = name;
            viewType = VType.COMMON;
            accLevel = AccessLevel.USER;
            // This later assignment wins, so a new section starts at ADMIN.
            accLevel = AccessLevel.ADMIN;
            mode = SMode.READWRITE;
            typeMode = TMode.NONE;
            repeated = 1;
        }

        #region Properties

        public string Name
        {
            get { return name; }
        }

        public long Address
        {
            get { return address; }
            set { address = value; }
        }

        public long Len
        {
            get { return len; }
            set { len = value; }
        }
        public SectionType Type
        {
            get { return type; }
            set { type = value; }
        }

        public AccessLevel AccLevel
        {
            get { return accLevel; }
            set { accLevel = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string CrcBlock
        {
            get { return crcBlock; }
            set { crcBlock = value; }
        }

        public List<MapItem> Items
        {
            get { return items; }
        }

        public List<String> Groups
        {
            get { return groups; }
        }

        public VType ViewType
        {
            get { return viewType; }
            set { viewType = value; }
        }

        public SMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public int Repeated
        {
            get { return repeated; }
            set { repeated = value; }
        }

        public TMode TypeMode
        {
            get { return typeMode; }
            set { typeMode = value; }
        }
        #endregion Properties


        public void addGroup(String name)
        {
            Groups.Add(name);
        }
        public void addItem(MapItem item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// Lazy lookup state owned by FindMultibitmapByAddress: sorted start addresses, the
        /// MultiBitMap at each address, and the items that share each MultiBitMap.
        /// </summary>
        long[] addressArray = null;
        Dictionary<long, MultiBitMap> htMultiBitmapByAddress;
        Dictionary<MultiBitMap, List<MapItem>> htItemByBitmapCache;
        /// <summary>
        /// Returns the MultiBitMaps whose start addresses fall in the index range found for
        /// [startA, endA). The same call fills lstItem with every item that belongs to those
        /// bitmaps.
        /// </summary>
        private MultiBitMap[] FindMultibitmapByAddress(long startA, long endA, out List<MapItem> lstItem)
        {            
            lstItem = new List<MapItem>();

            // The index is built from Items as they stand at the first call and is not rebuilt
            // later.
            if (addressArray == null)
            {
                htMultiBitmapByAddress = new Dictionary<long, MultiBitMap>();
                htItemByBitmapCache = new Dictionary<MultiBitMap, List<MapItem>>();
                Dictionary<MultiBitMap, bool> ht = new Dictionary<MultiBitMap, bool>();

                foreach (MapItem mpItem in Items)
                {
                    MultiBitMap mapb = mpItem.MultiBitmap;
                    // Only the first item seen for each MultiBitMap supplies its address.
                    // Dictionary.Add throws if two different MultiBitMaps report the same address.
                    if (!ht.ContainsKey(mapb))
                    {
                        ht.Add(mapb, true);
                        htMultiBitmapByAddress.Add(mpItem.Bitmap.Address, mapb);
                    }
                    if (!htItemByBitmapCache.ContainsKey(mapb))
                        htItemByBitmapCache.Add(mapb, new List<MapItem>());
                    htItemByBitmapCache[mapb].Add(mpItem);
                }
                addressArray = htMultiBitmapByAddress.Keys.ToArray();
                Array.Sort<Int64>(addressArray);
            }

                int start;
                int end;

                start = Array.BinarySearch<Int64>(addressArray, startA);
                // On a miss, ~start is the insertion point, and one less is the closest lower
                // address. A bitmap that starts before startA but may cover it is then included;
                // for example, addresses [0,100,200] with startA 150 give ~2, so start is 1
                // (address 100).
                if (start < 0) start = ~start - 1;
                if (start < 0) start = 0;
                if (start >= addressArray.Length) start = addressArray.Length - 1;

                end = Array.BinarySearch<Int64>(addressArray, endA);
                // End is exclusive. On a miss it goes one past the insertion point: endA 150 over
                // [0,100,200] gives ~2+1 = 3, which is clamped to the length. On an exact hit, the
                // bitmap that starts at endA is left out.
                if (end < 0) end = ~end + 1;
                if (end < 0) end = 0;
                if (end >= addressArray.Length) end = addressArray.Length;

                List<MultiBitMap> lstMBM = new List<MultiBitMap>();
                for (int i = start; i < end; i++)
                {
                    Int64 key = addressArray[i];
                    MultiBitMap mb = htMultiBitmapByAddress[key];
                    lstMBM.Add(mb);
                    lstItem.AddRange(htItemByBitmapCache[mb]);
                }

                return lstMBM.ToArray();
        }

        /// <summary>
        /// Writes data, which begins at address startA, into the bitmap slot numCentrale of each
        /// nearby MultiBitMap. It returns every item of the candidate bitmaps, including those that
        /// were not changed.
        /// </summary>
        public List<MapItem> setItemsFromByteArray(int startA, int numCentrale, byte[] data)
        {
            List<MultiBitMap> mbtList = new List<MultiBitMap>();
            List<MapItem> lstMapItem;
            // The search window reaches data.Length below and above startA, so bitmaps that start
            // before the data or inside it are both candidates.
            MultiBitMap[] mbtArray = FindMultibitmapByAddress(startA - data.Length, startA + data.Length + 1, out lstMapItem);
            foreach (MultiBitMap mp in mbtArray)
            {
                int start = (int)(startA - mp.Bitmap.Address);
                int end = start + data.Length;
                bool doFrom = false;
                // Case one: the data fits inside this bitmap. For example, a bitmap at 100 with 8
                // bytes and 4 bytes at startA 102 give start 2 and end 6. The current bytes are
                // fetched, those 4 are patched in at offset 2, and the result is loaded back.
                if ((start >= 0) && (end <= mp.Bitmap.ByteCount))
                {
                    mbtList.Add(mp);
                    BITMAP_N bitmapN = mp.GetBitMapAt(numCentrale);
                    byte[] bArray = bitmapN.ToByteArray();
                    Array.Copy(data, 0, bArray, start, data.Length);
                    bitmapN.FromByteArray(bArray, 0);
                    doFrom = true;
                }
                start = (int)(mp.Bitmap.Address - startA);
                end = start + mp.Bitmap.ByteCount;
                // Case two: the whole bitmap lies inside the data. For example, a bitmap at 104
                // with 4 bytes and 10 bytes at startA 100 give start 4 and end 8. The bitmap is
                // then loaded straight from data at that offset. Bitmaps that only partly overlap
                // match neither case and are left as they are.
                if ((!doFrom) && (start >= 0) && (end <= data.Length))
                {
                    mbtList.Add(mp);
                    BITMAP_N bitmapN = mp.GetBitMapAt(numCentrale);
                    bitmapN.FromByteArray(data, start, end - start + 1);
                }
            }
            return lstMapItem;
        }
        /// <summary>
        /// Builds a new dictionary on each call, keyed by GroupId, with items kept in their order
        /// in Items.
        /// </summary>
        public Dictionary<int, List<MapItem>> GetItemsByGroup()
        {
            Dictionary<int, List<MapItem>> groups = new Dictionary<int, List<MapItem>>();
            foreach (MapItem item in Items)
            {
                int _groupId = item.GroupId;
                if (!groups.ContainsKey(_groupId))
                {
                    groups.Add(_groupId, new List<MapItem>());
                }
                groups[_groupId].Add(item);
            }
            return groups;
        }
        public Dictionary<int, List<MapItem>> GetItemsByRepeat()
        {
            Dictionary<int, List<MapItem>> groups = new Dictionary<int, List<MapItem>>();
            foreach (MapItem item in Items)
            {
                int _groupId = item.RepeatId;
                if (!groups.ContainsKey(_groupId))
                {
                    groups.Add(_groupId, new List<MapItem>());
                }
                groups[_groupId].Add(item);
            }
            return groups;
        }
        /// <summary>
        /// Groups by repeat and then by group id.
        /// </summary>
        public Dictionary<int, Dictionary<int, List<MapItem>>> GetItemsByRepeatedGroup()
        {
            // The outer key is RepeatId and the inner key is GroupId. Each item lands in exactly
            // one inner list.
            Dictionary<int, Dictionary<int, List<MapItem>>> groups = new Dictionary<int, Dictionary<int, List<MapItem>>>();
            foreach (MapItem item in Items)
            {
                int _groupRepeatId = item.RepeatId;
                int _parentGroupId = item.GroupId;
                if (!groups.ContainsKey(_groupRepeatId))
                {
                    groups.Add(_groupRepeatId, new Dictionary<int, List<MapItem>>());
                }
                if (!groups[_groupRepeatId].ContainsKey(_parentGroupId))
                {
                    groups[_groupRepeatId].Add(_parentGroupId, new List<MapItem>());
                }
                groups[_groupRepeatId][_parentGroupId].Add(item);
            }
            return groups;
        }
        /// <summary>
        /// Returns null, not an empty list, when the repeat or group is absent. The full grouping
        /// is rebuilt on every call.
        /// </summary>
        public List<MapItem> GetItemsAtRepeatGroup(int nRepeat, int nGroup)
        {
            Dictionary<int, Dictionary<int, List<MapItem>>> dict = GetItemsByRepeatedGroup();
            if (dict.ContainsKey(nRepeat) && dict[nRepeat].ContainsKey(nGroup)) return dict[nRepeat][nGroup];
            return null;
        }
        public List<MapItem> GetItemsAtRepeat(int nRepeat)
        {
            Dictionary<int, List<MapItem>> dict = GetItemsByRepeat();
            if (dict.ContainsKey(nRepeat)) return dict[nRepeat];
            return null;
        }
        /// <summary>
        /// Restores defaults for every item in the repeat whose LogicId is not in excludeParams.
        /// With no exclusions, all of them are reset, and an unknown repeat does nothing.
        /// </summary>
        public void LoadDefaultsItemsAtRepeat(int nRepeat, params string[] excludeParams)
        {
            List<MapItem> lstItems = GetItemsAtRepeat(nRepeat);
            if (lstItems == null) return;
            foreach (MapItem item in lstItems)
            {
                if (!excludeParams.Contains(item.LogicId))
                {
                    item.LoadDefault();
                }
            }
        }
        public Dictionary<int, Dictionary<string, MapItem>> GetItemsByRepeatedCode()
        {
            Dictionary<int, Dictionary<string, MapItem>> groups = new Dictionary<int, Dictionary<string, MapItem>>();
            foreach (MapItem item in Items)
            {
                int _groupRepeatId = item.RepeatId;
                if (!groups.ContainsKey(_groupRepeatId))
                {
                    groups.Add(_groupRepeatId, new Dictionary<string, MapItem>());
                }
                // Within a repeat, the first item with a given Code is kept and later items with
                // the same Code are dropped.
                if (!groups[_groupRepeatId].ContainsKey(item.Code))
                {
                    groups[_groupRepeatId].Add(item.Code, item);
                }
            }
            return groups;
        }

        Dictionary<int, Dictionary<string, MapItem>> _cache_GetItemsByRepeatedParamID;
        public Dictionary<int, Dictionary<string, MapItem>> GetItemsByRepeatedParamID()
        {
            // Built once and then returned as is. Items added later do not appear, and callers
            // share and can change the cached dictionaries.
            if (_cache_GetItemsByRepeatedParamID != null) return _cache_GetItemsByRepeatedParamID;
            Dictionary<int, Dictionary<string, MapItem>> groups = new Dictionary<int, Dictionary<string, MapItem>>();
            foreach (MapItem item in Items)
            {
                int _groupRepeatId = item.RepeatId;
                if (!groups.ContainsKey(_groupRepeatId))
                {
                    groups.Add(_groupRepeatId, new Dictionary<string, MapItem>());
                }
                if (!groups[_groupRepeatId].ContainsKey(item.LogicId))
                {
                    groups[_groupRepeatId].Add(item.LogicId, item);
                }
            }
            _cache_GetItemsByRepeatedParamID = groups;
            return groups;
        }

        /// <summary>
        /// Reads the used ids from the first item's MultiBitmap only, so it returns an empty array
        /// when the section has no items.
        /// </summary>
        public int[] GetUsedID()
        {
            foreach (MapItem item in Items)
            {
                return item.MultiBitmap.GetUsedId();
            }
            return new int[0];
        }

        public int GetCurrentID()
        {
            // First() throws InvalidOperationException when Items is empty.
            return Items.First().MultiBitmap.CurrentIndex;
        }

        public List<MapItem> GetItemsByItemsName(String itemName)
        {
            // Exact, case-sensitive match on Code. The result is an empty list when nothing
            // matches.
            List<MapItem> miList = items.FindAll(mi =>
                                                    {
                                                        if (mi.Code == itemName) 
                                                            return true;
                                                        return false;
                                                    });
            return miList;
        }

        public List<MapItem> GetItemsByItemsParamID(String paramID)
        {
            List<MapItem> miList = items.FindAll(mi =>
            {
                if (mi.LogicId == paramID)
                    return true;
                return false;
            });
            return miList;
        }
        /// <summary>
        /// Joins the bytes of each distinct bitmap for id, in the order each bitmap first appears
        /// among Items. The dictionary stops a bitmap shared by several items from being written
        /// twice, and items whose MultiBitmap does not use id add nothing.
        /// </summary>
        public byte[] toByteArray(int id)
        {
            List<byte> bytes = new List<byte>();
            Dictionary<BITMAP_N, bool> ht = new Dictionary<BITMAP_N, bool>();
            foreach (MapItem item in Items)
            {
                if (item.MultiBitmap.IsUsedID(id))
                {
                    BITMAP_N itemBitMap = item.MultiBitmap.GetBitMapAt(id);
                    if (itemBitMap != null)
                    {
                        if (!ht.ContainsKey(itemBitMap))
                        {
                            bytes.AddRange(itemBitMap.ToByteArray());
                            ht.Add(itemBitMap, true);
                        }
                    }
                }
            }
            return bytes.ToArray();
        }

        public void removeNumeroCentrale(int idx)
        {
            // Runs once per item, so a MultiBitMap shared by several items gets the removal call
            // once for each of those items.
            foreach (MapItem item in items)
            {
                item.MultiBitmap.RemoveBitamapAtIndex(idx);
            }
        }

        public void Dispose()
        {
            // Disposes every item this section holds. The section itself keeps the lists.
            foreach (MapItem item in items)
            {
                item.Dispose();
            }
        }
    }
}
