/*
 * Edits a MapItem's bitmap as four single-character digit boxes. Refresh copies bytes 3 to 0 of
 * the bitmap into boxes txtC1 to txtC4 while disableEvent is set, so those assignments do not
 * write back. Txt_TextCodeChanged reverses that mapping. It turns each box's first character into
 * a digit value, stores the four bytes, raises OnValueChanged and moves focus to the next box.
 * Focus or a click on any box unmasks all four and reports the item as selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CoreLib.IniMap;

namespace xControls.mapCtrl
{
    public class xMapCodeControl : xMapControl
    {
        private MetroFramework.Controls.MetroTextBox txtC1;
        private MetroFramework.Controls.MetroTextBox txtC4;
        private MetroFramework.Controls.MetroTextBox txtC3;
        private MetroFramework.Controls.MetroTextBox txtC2;
        /// <summary>
        /// Set by Refresh while it fills the boxes, so Txt_TextCodeChanged ignores those
        /// assignments instead of writing them back to the bitmap.
        /// </summary>
        private bool disableEvent = false;
        private System.ComponentModel.IContainer components = null;

        public xMapCodeControl()
        {
            InitializeComponent();
        }

        public xMapCodeControl(MapItem mItem):base()
        {
            this.InitializeComponent();
            this.SetItem(mItem);
        }

        protected override void InitItem()
        {
            InitCode();
            this.Refresh();
        }

        private void InitCode()
        {
            // Each handler is removed before it is added, so calling InitItem more than once
            // leaves one subscription per event, not one per call.
            this.txtC1.TextChanged -= Txt_TextCodeChanged;
            this.txtC1.TextChanged += new EventHandler(this.Txt_TextCodeChanged);
            this.txtC2.TextChanged -= Txt_TextCodeChanged;
            this.txtC2.TextChanged += new EventHandler(this.Txt_TextCodeChanged);
            this.txtC3.TextChanged -= Txt_TextCodeChanged;
            this.txtC3.TextChanged += new EventHandler(this.Txt_TextCodeChanged);
            this.txtC4.TextChanged -= Txt_TextCodeChanged;
            this.txtC4.TextChanged += new EventHandler(this.Txt_TextCodeChanged);

            // Focus and click both go to gotFocus, so clicking a box that already has focus still
            // selects its text and reports the selection.
            this.txtC1.GotFocus -= gotFocus;
            this.txtC1.GotFocus += new EventHandler(this.gotFocus);
            this.txtC2.GotFocus -= gotFocus;
            this.txtC2.GotFocus += new EventHandler(this.gotFocus);
            this.txtC3.GotFocus -= gotFocus;
            this.txtC3.GotFocus += new EventHandler(this.gotFocus);
            this.txtC4.GotFocus -= gotFocus;
            this.txtC4.GotFocus += new EventHandler(this.gotFocus);

            this.txtC1.Click -= gotFocus;
            this.txtC1.Click += new EventHandler(this.gotFocus);
            this.txtC2.Click -= gotFocus;
            this.txtC2.Click += new EventHandler(this.gotFocus);
            this.txtC3.Click -= gotFocus;
            this.txtC3.Click += new EventHandler(this.gotFocus);
            this.txtC4.Click -= gotFocus;
            this.txtC4.Click += new EventHandler(this.gotFocus);

        }

        public override void Refresh()
        {
            this.disableEvent = true;
            // The boxes show the bytes in reverse order: a bitmap of bytes [4,3,2,1] shows 1, 2,
            // 3, 4 in txtC1 to txtC4.
            Byte[] d = mItem.Bitmap.ToByteArray();
            this.txtC1.Text = d[3].ToString();
            this.txtC2.Text = d[2].ToString();
            this.txtC3.Text = d[1].ToString();
            this.txtC4.Text = d[0].ToString();
            this.disableEvent = false;
            base.Refresh();
        }

        private void gotFocus(object sender, EventArgs e)
        {
            // Clearing PasswordChar unmasks all four boxes at once, not just the focused one;
            // nothing in this class sets the '*' mask back.
            txtC1.PasswordChar = (char)0;
            txtC2.PasswordChar = (char)0;
            txtC3.PasswordChar = (char)0;
            txtC4.PasswordChar = (char)0;

            MetroFramework.Controls.MetroTextBox txtC = sender as MetroFramework.Controls.MetroTextBox;
            if (txtC != null) txtC.SelectAll();
            this.OnItemSelected();
        }

        private void Txt_TextCodeChanged(object sender, EventArgs e)
        {
            if (this.disableEvent) return;

            // Assigning "0" to a box that is empty or holds no digit raises TextChanged again for
            // that box while disableEvent is false. The nested call stores the bytes and moves
            // focus on.
            if(txtC1.Text == "" || txtC1.Text[0] < '0' || txtC1.Text[0] > '9') txtC1.Text = "0";
            if (txtC2.Text == "" || txtC2.Text[0] < '0' || txtC2.Text[0] > '9') txtC2.Text = "0";
            if (txtC3.Text == "" || txtC3.Text[0] < '0' || txtC3.Text[0] > '9') txtC3.Text = "0";
            if (txtC4.Text == "" || txtC4.Text[0] < '0' || txtC4.Text[0] > '9') txtC4.Text = "0";

            // Each digit is the character code minus '0', so '7' becomes 7.
            Byte d = (Byte)(txtC1.Text[0] - '0');
            Byte r = (Byte)(txtC2.Text[0] - '0');
            Byte q = (Byte)(txtC3.Text[0] - '0');
            Byte p = (Byte)(txtC4.Text[0] - '0');

            // This mirrors Refresh, so txtC4 lands in byte 0 and txtC1 in byte 3, and the whole
            // array replaces the bitmap from offset 0.
            this.mItem.Bitmap.FromByteArray(new Byte[]{p,q,r,d},0);
            this.OnValueChanged();
            // After a digit in txtC1 to txtC3, focus moves on and the next box's text is selected
            // so typing overwrites it; a digit in txtC4 leaves focus there.
            if (sender == txtC1) { txtC2.SelectNextControl(this.txtC2, true, false, false, false); txtC2.SelectAll(); }
            if (sender == txtC2) { txtC3.SelectNextControl(this.txtC3, true, false, false, false); txtC3.SelectAll(); }
            if (sender == txtC3) { txtC4.SelectNextControl(this.txtC4, true, false, false, false); txtC4.SelectAll(); }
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
        /// Lays the four boxes side by side 34 pixels apart, each limited to one character and
        /// masked with '*' until gotFocus clears the mask.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtC1 = new MetroFramework.Controls.MetroTextBox();
            this.txtC2 = new MetroFramework.Controls.MetroTextBox();
            this.txtC3 = new MetroFramework.Controls.MetroTextBox();
            this.txtC4 = new MetroFramework.Controls.MetroTextBox();
            this.pnlContent.SuspendLayout();
            this.SuspendLayout();
            this.pnlContent.Controls.Add(this.txtC4);
            this.pnlContent.Controls.Add(this.txtC3);
            this.pnlContent.Controls.Add(this.txtC2);
            this.pnlContent.Controls.Add(this.txtC1);
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.txtC1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtC1.Location = new System.Drawing.Point(4, 0);
            this.txtC1.MaxLength = 1;
            this.txtC1.Name = "txtC1";
            this.txtC1.PasswordChar = '*';
            this.txtC1.Size = new System.Drawing.Size(28, 28);
            this.txtC1.TabIndex = 2;
            this.txtC2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtC2.Location = new System.Drawing.Point(38, 0);
            this.txtC2.MaxLength = 1;
            this.txtC2.Name = "txtC2";
            this.txtC2.PasswordChar = '*';
            this.txtC2.Size = new System.Drawing.Size(28, 28);
            this.txtC2.TabIndex = 3;
            this.txtC3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtC3.Location = new System.Drawing.Point(72, 0);
            this.txtC3.MaxLength = 1;
            this.txtC3.Name = "txtC3";
            this.txtC3.PasswordChar = '*';
            this.txtC3.Size = new System.Drawing.Size(28, 28);
            this.txtC3.TabIndex = 4;
            this.txtC4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtC4.Location = new System.Drawing.Point(106, -1);
            this.txtC4.MaxLength = 1;
            this.txtC4.Name = "txtC4";
            this.txtC4.PasswordChar = '*';
            this.txtC4.Size = new System.Drawing.Size(28, 28);
            this.txtC4.TabIndex = 5;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "xMapCodeControl";
            this.pnlContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
