/*
 * Chooses and wires the editor control for one MapItem; AddMapItem calls it for every visible
 * item.
 */
using CoreLib.IniMap;
using xControls.mapCtrl;

namespace belmeVio.Controls.Containers
{
    partial class ctrlMapContainer
    {
        /// <summary>
        /// Flags are tested in order and the first match wins: RangeMode gives a numeric editor,
        /// then FlagsMode a toggle, ComboMode a combo, a BIT-sized item a toggle, anything else a
        /// text box. Needs mapSection set, since READONLY sections make every editor read-only.
        /// </summary>
        protected xMapControl getCtrlFromItem(MapItem mItem)
        {
            xMapControl c;
            if (mItem.RangeMode)
            {
                c = new xMapNumericControl(mItem);
            }
            else if (mItem.FlagsMode)
            {
                c = new xMapToggleControl(mItem);
            }
            else if (mItem.ComboMode)
            {
                c = new xMapComboControl(mItem);
            }
            else if (mItem.ItemSize == MapItem.ItemSizeType.BIT)
            {
                c = new xMapToggleControl(mItem);
            }
            else
            {
                c = new xMapTextControl(mItem);
            }
            c.ItemSelected += CtrlInt_ItemSelected;
            c.ValueChanged += CtrlInt_ValueChanged;
            if (mapSection.Mode == MapSection.SMode.READONLY)
            {
                c.SetReadOnly();
            }
            return c;
        }


        
    }
}
