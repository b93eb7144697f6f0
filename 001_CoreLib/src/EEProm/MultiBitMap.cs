/*
 * Holds bitmaps keyed by IDs from 0 to 63 and picks the active one from the map's CurrentID, or
 * always ID 0 in shared mode. Missing entries are built on demand from one already stored. In
 * shared mode every ID maps to the same bitmap object; otherwise each ID gets its own bitmap with
 * the same size, name, description and address. Dictionary access is locked on the dictionary
 * itself.
 */
using System.Collections.Generic;
using CoreLib.IniMap;
using System.Linq;
using System.Windows.Forms;

namespace CoreLib.EEProm
{
    public class MultiBitMap
    {
        private readonly int MAX_INDEX = 63;
        private List<Control> lstCtrlGui =   new List<Control>();
        private Dictionary<int, BITMAP_N> htBitmap;
        private bool sharedMode;
        private BelmevioMap xmap;

        public MultiBitMap(bool sharedMode, BelmevioMap xmap)
        {
            this.xmap = xmap;
            this.htBitmap = new Dictionary<int, BITMAP_N>();
            this.sharedMode = sharedMode;
        }

        public BITMAP_N Bitmap
        {
            get
            {
                // In shared mode the ID is always 0. Otherwise an unknown ID is created through
                // GetBitMapAt, which returns null for IDs outside 0 to 63.
                int idx = CurrentIndex;
                lock (htBitmap)
                {
                    if (htBitmap.ContainsKey(idx))
                        return htBitmap[idx];
                    else
                        return GetBitMapAt(idx);
                }
            }
            set
            {
                // The setter has no range check and replaces or adds the entry for the current ID.
                int idx = CurrentIndex;
                lock (htBitmap)
                {
                    if (htBitmap.ContainsKey(idx))
                        htBitmap[idx] = value;
                    else
                        htBitmap.Add(idx, value);
                }
            }
        }

        public int[] GetUsedId()
        {
            lock (htBitmap)
            {
                return htBitmap.Keys.ToArray();
            }

        }

        public bool IsUsedID(int id)
        {
            lock (htBitmap)
            {
                return htBitmap.ContainsKey(id);
            }
        }



        public BITMAP_N GetBitMapAt(int idx)
        {
            // Valid IDs run from 0 to MAX_INDEX, 64 in all; any other ID returns null without
            // touching the dictionary.
            if (idx >= 0 && idx <= this.MAX_INDEX)
            {
                lock (htBitmap)
                {
                    if (htBitmap.ContainsKey(idx) == false)
                    {
                        return addNewBitmapAtIndex(idx);
                    }
                    else
                        return htBitmap[idx];
                }
            }
            return null;
        }

        public int CurrentIndex
        {
            get
            {
                if (sharedMode == true)
                    return 0;
                else
                    return xmap.CurrentID;
            }
        }

        private BITMAP_N addNewBitmapAtIndex(int idx)
        {
            if (this.sharedMode == true)
            {
                // Every ID shares the bitmap of index 0. With no bitmap stored there is nothing to
                // share, and First throws as below.
                BITMAP_N shared = idx == 0 ? htBitmap.Values.First() : this.Bitmap;
                this.htBitmap.Add(idx, shared);
                return shared;
            }
            else
            {
                // The template is whichever entry the dictionary enumerates first. Only its size
                // and metadata are copied, not its bit contents.
                BITMAP_N bm = htBitmap.Values.First();
                int bitCount = bm.ByteCount * 8;
                BITMAP_N new_bm = new BITMAP_N(bitCount);
                new_bm.Nome = bm.Nome;
                new_bm.Descrizione = bm.Descrizione;
                new_bm.Address = bm.Address;
                htBitmap.Add(idx, new_bm);
                return new_bm;
            }
        }

        public void RemoveBitamapAtIndex(int idx)
        {
            lock(htBitmap)
            {
                if (htBitmap.ContainsKey(idx))
                {
                    htBitmap.Remove(idx);
                }
            }
        }

        public void AddCtrlGui(Control c)
        {
            lstCtrlGui.Add(c);
        }

        public List<Control> LstCtrlGui
        {
            get
            { 
            // Returns the live list, so changes made by callers alter it.
            return lstCtrlGui;
            }
        }

        public bool SharedMode
        {
            get
            {
                return this.sharedMode;
            }
        }
    }
}
