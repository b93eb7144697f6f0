/*
 * Shows a map item's value as a choice among its CmbItems entries, optionally narrowed by a filter
 * of integer keys. InitItem fills the list, selects the entry matching the stored value and
 * attaches the selection handler. Refresh selects with disableEvent raised, so nothing is written
 * back. A user selection runs the reverse path: it writes the entry's key into the item's bitmap
 * and raises ValueChanged only when something differs.
 */
using static CoreLib.Class.Utils;
using CoreLib.EEProm;
using CoreLib.IniMap;
using QSoft;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace xControls.mapCtrl
{
    public partial class xMapComboControl : xMapControl
    {
        /// <summary>
        /// Raised during Refresh so that its own selection is not written back as an edit.
        /// </summary>
        private bool disableEvent = false;

        /// <summary>
        /// Lista dei valori di filtro per selezionare le entry da mostrare nel combobox.
        /// i valori sono gli eventuali identificativi dello stile utilizzato 
        /// Se null vengono visualizzate tutte le entry.
        /// </summary>
        private int[] filters_value = null;

        public xMapComboControl()
        {
            InitializeComponent();
        }

        public xMapComboControl(MapItem mItem)
        {
            InitializeComponent();
            SetItem(mItem);
        }

        /// <summary>
        /// The filters are stored before SetItem, so the first fill already applies them.
        /// </summary>
        public xMapComboControl(MapItem mItem, params int[] filters_value)
        {
            InitializeComponent();
            this.filters_value = filters_value;
            SetItem(mItem);
        }

        /// <summary>
        /// The check compares array references, so passing the same array after changing its
        /// contents does not rebuild the list. An item must already be set, because the rebuild
        /// reads mItem.CmbItems.
        /// </summary>
        public void SetFilterValues(int[] filters_value)
        {
            if (this.filters_value != filters_value)
            {
                this.filters_value = filters_value;
                InitComboValue();
            }
        }

        protected override void InitItem()
        {
            InitComboValue();
            Refresh();
            // Detaching first keeps a single handler when SetItem runs again with another item.
            cmb.SelectedIndexChanged -= cmb_SelectedIndexChanged;
            cmb.SelectedIndexChanged += cmb_SelectedIndexChanged;
        }

        /// <summary>
        /// A null filter shows every entry. Otherwise the list keeps only entries whose key parses
        /// as an int found in filters_value, so non-numeric keys drop out and an empty array
        /// empties the list. For example, the filter {1, 3} keeps keys 1 and 3 out of 1, 2, 3.
        /// </summary>
        private void InitComboValue()
        {
            cmb.Items.Clear();
            if (filters_value == null)
            {
                cmb.Items.AddRange(mItem.CmbItems.ToArray());
            }
            else
            {
                foreach (CmbItem i in mItem.CmbItems)
                {
                    int intVal;
                    if (int.TryParse(i.chiave.ToString(), out intVal))
                    {
                        if (filters_value.Contains(intVal))
                        {
                            cmb.Items.Add(i);
                        }
                    }
                }
            }
        }

        public override xMapControl SetReadOnly()
        {
            cmb.Enabled = false;
            return this;
        }

        public override void Refresh()
        {
            disableEvent = true;
            int val;
            // A positive BitLen reads a field of that many bits starting at bit Id. For example,
            // Id 8 with BitLen 3 copies bits 8 to 10 into positions 0 to 2. Otherwise the whole
            // bitmap is the value.
            if (mItem.BitLen > 0)
            {
                BITMAP_N bitN = new BITMAP_N(mItem.BitLen);
                for (int k = 0; k < mItem.BitLen; ++k)
                {
                    bitN.SetAt(k, mItem.Bitmap.GetAt(mItem.Id + k));
                }
                val = bitN.IntValue;
            }
            else
            {
                val = mItem.Bitmap.IntValue;
            }
            // Cleared first so that nothing stays selected when no key matches; the first match
            // wins.
            cmb.SelectedItem = null;
            foreach (CmbItem aKey in mItem.CmbItems)
            {
                if (QConvert.GetIntOrZero(aKey.chiave) == val)
                {
                    cmb.SelectedItem = aKey;
                    break;
                }
            }
            disableEvent = false;
            base.Refresh();
        }

        private void cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!disableEvent)
            {
                int val = QConvert.GetIntOrZero(((CmbItem)cmb.SelectedItem).chiave);

                if (mItem.BitLen > 0)
                {
                    BITMAP_N bitN = new BITMAP_N(mItem.BitLen);
                    bitN.ULongValue = (ulong)val;
                    bool isChanged = false;
                    for (int i = 0; i < mItem.BitLen; i++)
                    {
                        bool bRef = mItem.Bitmap.GetAt(mItem.Id + i);
                        bool bThis = bitN.GetAt(i);
                        if (bRef != bThis)
                        {
                            mItem.Bitmap.SetAt(mItem.Id + i, bThis);
                            isChanged = true;
                        }
                    }
                    if (isChanged)
                    {
                        OnValueChanged();
                    }
                }
                else
                {
                    if (mItem.Bitmap.IntValue != val)
                    {
                        mItem.Bitmap.IntValue = val;
                        OnValueChanged();
                    }
                }
            }
        }
    }
}
