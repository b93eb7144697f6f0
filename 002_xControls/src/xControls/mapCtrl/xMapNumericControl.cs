/*
 * Edits a map item's number in an up-down box that shows the stored integer multiplied by the
 * item's kFact. InitItem sets the range, precision and step from the item, shows the value and
 * attaches the change handler. Refresh reads the raw value, applies the OcStyle offset and
 * scaling, and clamps it. The handler reverses this and writes the raw value back, raising
 * ValueChanged only when it differs.
 */
using CoreLib.EEProm;
using CoreLib.IniMap;
using QSoft;
using System;

namespace xControls.mapCtrl
{
    public partial class xMapNumericControl : xMapControl
    {
        /// <summary>
        /// Raised while code sets numUD.Value, so the handler does not write the value back to the
        /// item.
        /// </summary>
        private bool disableEvent = false;

        /// <summary>
        /// Shifts 50 pixels from the panel to the label. With the base layout, the panel moves from
        /// x 173, width 147 to x 223, width 97, and the label grows from 167 to 217.
        /// </summary>
        public xMapNumericControl()
        {
            InitializeComponent();
            //Larghezza label
            pnlContent.Left += 50;
            pnlContent.Width -= 50;

            label.Width += 50;
        }

        public xMapNumericControl(MapItem mItem)
        {
            InitializeComponent();
            //Larghezza label
            pnlContent.Left += 50;
            pnlContent.Width -= 50;

            label.Width += 50;
            SetItem(mItem);
        }

        /// <summary>
        /// Assigning a value outside Minimum..Maximum throws. With an item bound, the handler
        /// writes this value into the item before the editor is disabled.
        /// </summary>
        public void setConstantValue(int n)
        {
            numUD.Value = n;
            SetReadOnly();
        }
        public void SetMaxValue(int maxV)
        {
            numUD.Maximum = maxV;
        }

        protected override void InitItem()
        {
            InitNumValue();
            Refresh();
            numUD.ValueChanged -= numUD_ValueChanged;
            numUD.ValueChanged += numUD_ValueChanged;


        }

        private void InitNumValue()
        {
            numUD.Minimum = mItem.MinVal * mItem.kFact;
            numUD.Maximum = mItem.MaxVal * mItem.kFact;
            // A previous item's precision and step do not carry over.
            numUD.DecimalPlaces = 0;
            numUD.Increment = decimal.One;

            if (mItem.kFact < decimal.One)
            {
                // The range is in display units. A fractional factor sets the decimals, so kFact
                // 0.1 gives Log10(10) = 1. A factor above one becomes the step, so kFact 5 moves
                // by 5.
                numUD.DecimalPlaces = (int)Math.Log10(1d / (double)mItem.kFact);
            }
            else if (mItem.kFact > decimal.One)
            {
                numUD.Increment = mItem.kFact;
            }

            // Removing before adding keeps a single handler if SetItem runs again.
            numUD.GotFocus -= NumUD_GotFocus;
            numUD.GotFocus += NumUD_GotFocus;
        }

        private void NumUD_GotFocus(object sender, EventArgs e)
        {
            OnItemSelected();
        }

        public override xMapControl SetReadOnly()
        {
            numUD.Enabled = false;
            return this;
        }

        public override void Refresh()
        {
            disableEvent = true;

            decimal val;
            if (mItem.BitLen > 0)
            {
                BITMAP_N bitN = new BITMAP_N(mItem.BitLen);
                for (int k = 0; k < mItem.BitLen; ++k)
                {
                    bitN.SetAt(k, mItem.Bitmap.GetAt(mItem.Id + k));
                }
                val = bitN.ULongValue;
                // In OcStyle, a field whose GetNOT reads 0 is shown as 0; any other raw value is
                // shown one higher, so raw 4 appears as 5 before scaling.
                if (mItem.OcStyle)
                {
                    if (bitN.GetNOT().IntValue == 0)
                        val = 0;
                    else
                        val++;
                }
            }
            else
            {
                val = mItem.Bitmap.ULongValue;
                if (numUD.Minimum < 0)
                {
                    val = mItem.Bitmap.LongValue;
                }
            }
            decimal uiVal = val * mItem.kFact;

            // An out-of-range value is clamped for display and flagged in coral, but it is not
            // written back, because disableEvent is still raised. For example, raw 300 with kFact
            // 1 and maximum 255 shows 255.
            if (uiVal < numUD.Minimum)
            {
                uiVal = numUD.Minimum;
                numUD.BackColor = System.Drawing.Color.LightCoral;
            }
            else if (uiVal > numUD.Maximum)
            {
                uiVal = numUD.Maximum;
                numUD.BackColor = System.Drawing.Color.LightCoral;
            }
            else
            {
                numUD.BackColor = System.Drawing.Color.White;
            }

            numUD.Value = uiVal;

            disableEvent = false;
            base.Refresh();
        }

        private void numUD_ValueChanged(object sender, EventArgs e)
        {
            if (!disableEvent)
            {
                // Casting to long truncates toward zero and snaps the entry to a multiple of
                // kFact. With kFact 5, 12 gives newVal 2 and newDec 10. If the snapped value
                // leaves the range, as 4 snapping to 0 with minimum 3 does, nothing is written and
                // the box turns coral.
                long newVal = (long)(numUD.Value / mItem.kFact);
                decimal newDec = newVal * mItem.kFact;

                if (newDec >= numUD.Minimum && newDec <= numUD.Maximum)
                {
                    // Undoes the OcStyle offset. A shown 0 becomes -1, and casting -1 to ulong
                    // sets every bit.
                    if (mItem.OcStyle) newVal--;
                    if (mItem.BitLen > 0)
                    {
                        BITMAP_N bitN = new BITMAP_N(mItem.BitLen);
                        bitN.ULongValue = (ulong)newVal;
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
                        if (mItem.BitmapLongValue != newVal)
                        {
                            mItem.BitmapLongValue = newVal;
                            OnValueChanged();
                        }
                    }

                    bool old = disableEvent;
                    disableEvent = true;
                    numUD.Value = newDec;
                    disableEvent = old;
                    numUD.BackColor = System.Drawing.Color.White;
                }
                else
                {
                    numUD.BackColor = System.Drawing.Color.LightCoral;
                }
            }
        }
    }
}
