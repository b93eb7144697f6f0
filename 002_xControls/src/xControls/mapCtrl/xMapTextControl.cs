/*
 * Edits one MapItem's bitmap through a single text box whose format follows the item's ItemSize:
 * unsigned, signed or hex integers, several string encodings, or by default a plain ASCII string.
 * InitItem picks an Init method that loads the text, sets MaxLength where the format limits it and
 * attaches the matching TextChanged handler. Refresh reloads the text under disableEvent so its
 * own assignments do not write back. Each handler encodes the typed text into the bitmap, reads it
 * back, turns the box LightCoral when the result differs, and raises OnValueChanged. Click and
 * GotFocus both report the item as selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework;
using MetroFramework.Controls;
using CoreLib;
using CoreLib.EEProm;
using CoreLib.IniMap;

namespace xControls.mapCtrl
{
    public class xMapTextControl : xMapControl
    {
        private MetroFramework.Controls.MetroTextBox txt;
        /// <summary>
        /// True only while Refresh rewrites the box, so the TextChanged handlers skip those
        /// programmatic changes.
        /// </summary>
        private bool disableEvent = false;
        private System.ComponentModel.IContainer components = null;

        public xMapTextControl()
        {
            InitializeComponent();
        }

        public xMapTextControl(MapItem mItem)
            : base()
        {
            this.InitializeComponent();
            this.SetItem(mItem);
        }

        protected override void InitItem()
        {
            // Refresh groups the ItemSize values the same way, so a new format needs a case in
            // both switches.
            switch (this.mItem.ItemSize)
            {
                case MapItem.ItemSizeType.U8:
                case MapItem.ItemSizeType.U16:
                case MapItem.ItemSizeType.U32:
                case MapItem.ItemSizeType.U64:
                    this.InitUIntValue();
                    break;

                case MapItem.ItemSizeType.S8:
                case MapItem.ItemSizeType.S16:
                case MapItem.ItemSizeType.S32:
                case MapItem.ItemSizeType.S64:
                    this.InitSIntValue();
                    break;

                case MapItem.ItemSizeType.H8:
                case MapItem.ItemSizeType.H16:
                case MapItem.ItemSizeType.H32:
                case MapItem.ItemSizeType.H64:
                    this.InitHIntValue();
                    break;

                case MapItem.ItemSizeType.XW_STRING_16:
                case MapItem.ItemSizeType.XW_STRING_32:
                case MapItem.ItemSizeType.XW_STRING_64:
                case MapItem.ItemSizeType.STRING_MAIL:
                    this.InitXWString();
                    break;

                case MapItem.ItemSizeType.STRING_IP:
                    this.InitStringIP();
                    break;

                case MapItem.ItemSizeType.NIB_NUM_TEL:
                    this.InitStringTel();
                    break;

                case MapItem.ItemSizeType.NIB_NUM_CODE:
                case MapItem.ItemSizeType.NIB_PIN:
                    this.InitStringCode();
                    break;

                default:
                    this.InitStringValue();
                    break;
            }

            // Removing the handler before adding it keeps a single Click subscription when
            // InitItem runs again.
            txt.Click -= new EventHandler(Txt_SelectEvent);
            txt.Click += new EventHandler(Txt_SelectEvent);

            this.Refresh();
        }

        /// <summary>
        /// Attached to both Click and GotFocus, so clicking a box that already has focus still
        /// reports the selection.
        /// </summary>
        private void Txt_SelectEvent(object sender, EventArgs e)
        {
            this.OnItemSelected();
        }

        public override void Refresh()
        {
            this.disableEvent = true;

            // Integer formats only rewrite Text. String formats go through their Init methods,
            // which also reset MaxLength and re-attach the same handler, removing it first so it
            // is not doubled.
            switch (this.mItem.ItemSize)
            {
                case MapItem.ItemSizeType.U8:
                case MapItem.ItemSizeType.U16:
                case MapItem.ItemSizeType.U32:
                case MapItem.ItemSizeType.U64:
                    txt.Text = this.mItem.Bitmap.ULongValue.ToString();
                    break;

                case MapItem.ItemSizeType.S8:
                case MapItem.ItemSizeType.S16:
                case MapItem.ItemSizeType.S32:
                case MapItem.ItemSizeType.S64:
                    txt.Text = this.mItem.Bitmap.LongValue.ToString();
                    break;

                case MapItem.ItemSizeType.H8:
                case MapItem.ItemSizeType.H16:
                case MapItem.ItemSizeType.H32:
                case MapItem.ItemSizeType.H64:
                    txt.Text = this.mItem.BitmapHexValue;
                    break;

                case MapItem.ItemSizeType.XW_STRING_16:
                case MapItem.ItemSizeType.XW_STRING_32:
                case MapItem.ItemSizeType.XW_STRING_64:
                case MapItem.ItemSizeType.STRING_MAIL:
                    this.InitXWString();
                    break;

                case MapItem.ItemSizeType.STRING_IP:
                    this.InitStringIP();
                    break;

                case MapItem.ItemSizeType.NIB_NUM_TEL:
                    this.InitStringTel();
                    break;

                case MapItem.ItemSizeType.NIB_NUM_CODE:
                case MapItem.ItemSizeType.NIB_PIN:
                    this.InitStringCode();
                    break;

                default:
                    this.InitStringValue();
                    break;
            }

            this.disableEvent = false;

            base.Refresh();
        }

        /// <summary>
        /// Disables the box rather than making it read-only, and returns this so the call can be
        /// chained.
        /// </summary>
        public override xMapControl SetReadOnly()
        {
            txt.Enabled = false;
            return this;
        }

        private void Txt_TextChangedStringVal(object sender, EventArgs e)
        {
            if (this.disableEvent) return;

            // Encodes into the array from ToByteArray and writes it back whole from offset 0.
            Byte[] d = mItem.Bitmap.ToByteArray();
            BITMAP8.SetAsciiString(d, txt.Text, false);
            this.mItem.Bitmap.FromByteArray(d, 0);

            // Reading the value back from the stored bytes shows whether the text survived the
            // encoding. Trimming both sides means surrounding spaces alone do not flag it.
            // OnValueChanged is raised in both cases, so a flagged value is still stored.
            String val = BITMAP8.GetAsciiString(this.mItem.Bitmap.ToByteArray(), false);
            if (val.Trim() != txt.Text.Trim())
                txt.BackColor = Color.LightCoral;
            else
                txt.BackColor = Color.White;
            this.OnValueChanged();
        }

        private void Txt_TextChangedXWStringVal(object sender, EventArgs e)
        {
            if (this.disableEvent) return;
            // Uses the same round trip as Txt_TextChangedStringVal, with the XW encoding and both
            // flags false for writing and for reading.
            Byte[] d = mItem.Bitmap.ToByteArray();
            BITMAP8.SetXWAsciiString(d, txt.Text, false, false);
            this.mItem.Bitmap.FromByteArray(d, 0);

            String val = BITMAP8.GetXWAsciiString(this.mItem.Bitmap.ToByteArray(), false, false);
            if (val.Trim() != txt.Text.Trim())
                txt.BackColor = Color.LightCoral;
            else
                txt.BackColor = Color.White;
            this.OnValueChanged();
        }

        private void Txt_TextChangedStringIPVal(object sender, EventArgs e)
        {
            if (this.disableEvent) return;
            Byte[] d = mItem.Bitmap.ToByteArray();
            BITMAP8.SetIP4AddressString(d, this.txt.Text);
            this.mItem.Bitmap.FromByteArray(d, 0);

            // On a mismatch this handler also sets CustomBackground before the red colour; the
            // matching branch only resets BackColor.
            String val = BITMAP8.GetIP4AddressString(this.mItem.Bitmap.ToByteArray());
            if (val.Trim() != txt.Text.Trim())
            {
                txt.CustomBackground = true;
                txt.BackColor = Color.LightCoral;
            }
            else
                txt.BackColor = Color.White;
            this.OnValueChanged();
        }

        private void Txt_TextChangedStringTelVal(object sender, EventArgs e)
        {
            if (this.disableEvent) return;
            Byte[] d = mItem.Bitmap.ToByteArray();
            BITMAP8.SetNibbleTelefono(d, this.txt.Text);
            this.mItem.Bitmap.FromByteArray(d, 0);

            String val = BITMAP8.GetNibbleTelefono(this.mItem.Bitmap.ToByteArray());
            if (val.Trim() != txt.Text.Trim())
                txt.BackColor = Color.LightCoral;
            else
                txt.BackColor = Color.White;
            this.OnValueChanged();
        }

        private void Txt_TextChangedStringCodeVal(object sender, EventArgs e)
        {
            if (this.disableEvent) return;
            Byte[] d = mItem.Bitmap.ToByteArray();
            BITMAP8.SetNibbleCode(d, this.txt.Text);
            this.mItem.Bitmap.FromByteArray(d, 0);

            String val = BITMAP8.GetNibbleCode(this.mItem.Bitmap.ToByteArray());
            if (val.Trim() != txt.Text.Trim())
                txt.BackColor = Color.LightCoral;
            else
                txt.BackColor = Color.White;
            this.OnValueChanged();
        }

        private void InitStringValue()
        {
            Byte[] d = mItem.Bitmap.ToByteArray();
            // The text may use one fewer character than the bitmap has bytes, so 8 bytes allow 7
            // characters, while InitXWString allows the full length.
            this.txt.MaxLength = d.Length - 1;
            this.txt.Text = BITMAP8.GetAsciiString(d, false);
            this.txt.TextChanged -= new EventHandler(this.Txt_TextChangedStringVal);
            this.txt.TextChanged += new EventHandler(this.Txt_TextChangedStringVal);
            this.txt.GotFocus -= Txt_SelectEvent;
            this.txt.GotFocus += Txt_SelectEvent;
        }

        private void InitXWString()
        {
            Byte[] d = mItem.Bitmap.ToByteArray();
            this.txt.MaxLength = d.Length;
            this.txt.Text = BITMAP8.GetXWAsciiString(d, false, false);
            this.txt.TextChanged -= new EventHandler(this.Txt_TextChangedXWStringVal);
            this.txt.TextChanged += new EventHandler(this.Txt_TextChangedXWStringVal);
            this.txt.GotFocus -= Txt_SelectEvent;
            this.txt.GotFocus += Txt_SelectEvent;
        }

        private void InitStringIP()
        {
            Byte[] d = mItem.Bitmap.ToByteArray();
            // 15 is the length of the longest dotted IPv4 address, 255.255.255.255.
            this.txt.MaxLength = 15;
            this.txt.Text = BITMAP8.GetIP4AddressString(d);
            this.txt.TextChanged -= new EventHandler(this.Txt_TextChangedStringIPVal);
            this.txt.TextChanged += new EventHandler(this.Txt_TextChangedStringIPVal);
            this.txt.GotFocus -= Txt_SelectEvent;
            this.txt.GotFocus += Txt_SelectEvent;
        }

        private void InitStringTel()
        {
            Byte[] d = mItem.Bitmap.ToByteArray();
            // The limit is two characters per byte, so a 4-byte bitmap allows 8 characters;
            // InitStringCode uses the same limit.
            this.txt.MaxLength = d.Length * 2;
            this.txt.Text = BITMAP8.GetNibbleTelefono(d);
            this.txt.TextChanged -= Txt_TextChangedStringTelVal;
            this.txt.TextChanged += new EventHandler(this.Txt_TextChangedStringTelVal);
            this.txt.GotFocus -= Txt_SelectEvent;
            this.txt.GotFocus += Txt_SelectEvent;
        }
        private void InitStringCode()
        {
            Byte[] d = mItem.Bitmap.ToByteArray();
            this.txt.MaxLength = d.Length * 2;
            this.txt.Text = BITMAP8.GetNibbleCode(d);
            this.txt.TextChanged -= Txt_TextChangedStringCodeVal;
            this.txt.TextChanged += new EventHandler(this.Txt_TextChangedStringCodeVal);
            this.txt.GotFocus -= Txt_SelectEvent;
            this.txt.GotFocus += Txt_SelectEvent;
        }

        /// <summary>
        /// Unlike the string and hex formats, no MaxLength is set here; the range is checked only
        /// when the text is parsed.
        /// </summary>
        private void InitUIntValue()
        {
            this.txt.Text = this.mItem.Bitmap.ULongValue.ToString();
            this.txt.TextChanged -= Txt_TextChangedUIntVal;
            this.txt.TextChanged += new EventHandler(this.Txt_TextChangedUIntVal);
            this.txt.GotFocus -= Txt_SelectEvent;
            this.txt.GotFocus += Txt_SelectEvent;
        }

        private void InitSIntValue()
        {
            this.txt.Text = this.mItem.Bitmap.LongValue.ToString();
            this.txt.TextChanged -= Txt_TextChangedSIntVal;
            this.txt.TextChanged += new EventHandler(this.Txt_TextChangedSIntVal);
            this.txt.GotFocus -= Txt_SelectEvent;
            this.txt.GotFocus += Txt_SelectEvent;
        }

        private void InitHIntValue()
        {
            this.txt.Text = this.mItem.BitmapHexValue;
            // Each hex character stands for 4 bits, so H16 allows 4 characters and H8 allows
            // 2.
            if (this.mItem.ItemSize == MapItem.ItemSizeType.H64) this.txt.MaxLength = 16;
            if (this.mItem.ItemSize == MapItem.ItemSizeType.H32) this.txt.MaxLength = 8;
            if (this.mItem.ItemSize == MapItem.ItemSizeType.H16) this.txt.MaxLength = 4;
            if (this.mItem.ItemSize == MapItem.ItemSizeType.H8) this.txt.MaxLength = 2;
            this.txt.TextChanged -= Txt_TextChangedHIntVal;
            this.txt.TextChanged += new EventHandler(this.Txt_TextChangedHIntVal);
            this.txt.GotFocus -= Txt_SelectEvent;
            this.txt.GotFocus += Txt_SelectEvent;
        }

        private void Txt_TextChangedUIntVal(object sender, EventArgs e)
        {
            if (this.disableEvent) return;

            try
            {
                // Convert.ToUInt64 throws on empty text, non-digits, negative values or values
                // above UInt64.MaxValue. The catch turns all of these into a LightCoral box
                // without touching the bitmap.
                UInt64 v = System.Convert.ToUInt64(this.txt.Text);

                // When the parsed number equals the stored one, nothing is written or raised and
                // the box turns white, so typing "05" over a stored 5 is accepted as is.
                if (v != this.mItem.Bitmap.ULongValue)
                {
                    this.mItem.Bitmap.ULongValue = v;

                    // Comparing the text with the stored value read back flags both values the
                    // bitmap did not keep and non-canonical text. Typing "007" over a stored 5
                    // stores 7, but "7" differs from "007", so the throw skips OnValueChanged and
                    // the box turns LightCoral.
                    if (txt.Text != this.mItem.Bitmap.ULongValue.ToString())
                    {
                        throw new Exception("valore non ammesso");
                    }
                    this.OnValueChanged();
                }

                this.txt.BackColor = Color.White;
            }
            catch (Exception)
            {
                this.txt.BackColor = Color.LightCoral;
            }
        }

        private void Txt_TextChangedSIntVal(object sender, EventArgs e)
        {
            if (this.disableEvent) return;

            try
            {
                // Follows the same flow as the unsigned handler, parsed as Int64 and compared
                // through LongValue.
                Int64 v = System.Convert.ToInt64(this.txt.Text);

                if (v != this.mItem.Bitmap.LongValue)
                {
                    this.mItem.Bitmap.LongValue = v;


                    if (txt.Text != this.mItem.Bitmap.LongValue.ToString())
                    {
                        throw new Exception("valore non ammesso");
                    }
                    this.OnValueChanged();
                }

                this.txt.BackColor = Color.White;
            }
            catch (Exception)
            {
                this.txt.BackColor = Color.LightCoral;
            }
        }

        private void Txt_TextChangedHIntVal(object sender, EventArgs e)
        {
            if (this.disableEvent) return;

            try
            {
                // Radix 16 accepts upper or lower case digits and an optional 0x prefix; empty or
                // invalid text lands in the catch.
                UInt64 v = System.Convert.ToUInt64(this.txt.Text, 16);

                if (v != this.mItem.Bitmap.ULongValue)
                {
                    this.mItem.Bitmap.ULongValue = v;

                    // The read-back is compared as a number, not as text, so "0A" and "a" both
                    // count as 10 and stay white; only a value that changes on storing is flagged.
                    if (v != this.mItem.Bitmap.ULongValue)
                    {
                        throw new Exception("valore non ammesso");
                    }
                    this.OnValueChanged();
                }

                this.txt.BackColor = Color.White;
            }
            catch (Exception)
            {
                this.txt.BackColor = Color.LightCoral;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the single box to fill the inherited pnlContent, so it resizes with the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.txt = new MetroFramework.Controls.MetroTextBox();
            this.pnlContent.SuspendLayout();
            this.SuspendLayout();
            this.pnlContent.Controls.Add(this.txt);
            this.txt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txt.Location = new System.Drawing.Point(1, 1);
            this.txt.Name = "txt";
            this.txt.Size = new System.Drawing.Size(199, 33);
            this.txt.TabIndex = 2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "xMapTextControl";
            this.pnlContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
