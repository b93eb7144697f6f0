/*
 * Provides numeric entry through a text box with up and down buttons, placed in front of a
 * NumericUpDown that is never added to the control. That hidden control keeps the value, range,
 * step and decimal places. Typed text, the buttons and the Value setter all write into it, and its
 * ValueChanged is passed on with this control as sender.
 */
using MetroFramework.Controls;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using xControls.mapCtrl;

namespace xControls.ctrl
{
    public class xNumericUD : MetroUserControl
    {
        private MetroTextBox txt;
        private MetroButton btnUp;
        private MetroButton btnDown;
        private IContainer components = null;

        [Category("Action"), Description("Fires when the value is changed")]
        public event ValueChangedEventHandler ValueChanged;
        public delegate void ValueChangedEventHandler(Object sender, EventArgs e);
        public decimal Minimum { get => nud.Minimum; set => nud.Minimum = value; }
        public decimal Maximum { get => nud.Maximum; set => nud.Maximum = value; }
        public decimal Increment { get => nud.Increment; set => nud.Increment = value; }
        public int DecimalPlaces { get => nud.DecimalPlaces; set => nud.DecimalPlaces = value; }
        public decimal Value
        {
            get => nud.Value;
            set
            {
                // A value outside Minimum..Maximum makes NumericUpDown throw before the text is
                // touched; setting the text then re-enters txt_TextChanged with the same number.
                nud.Value = value;
                txt.Text = nud.Value.ToString();
            }
        }
        public xNumericUD()
        {
            InitializeComponent();
            // The handler is attached to this instance, which replaces the one made by the field
            // initializer, since initializers run before the constructor body.
            nud = new NumericUpDown();
            nud.ValueChanged += (s, e) => { if (ValueChanged != null) ValueChanged(this, e); };
        }
        protected NumericUpDown nud = new NumericUpDown();

        /// <summary>
        /// Every key char outside '0'..'9' is swallowed, so signs and decimal separators cannot be
        /// typed.
        /// </summary>
        private void txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < '0' || e.KeyChar > '9')
                e.Handled = true;
        }

        private void txt_TextChanged(object sender, EventArgs e)
        {
            // Text that is a number within Minimum..Maximum becomes the value; other text is left.
            decimal v;
            if (decimal.TryParse(txt.Text, out v) && v >= Minimum && v <= Maximum)
                nud.Value = v;
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            // Clamped step: Value 9, Increment 2 and Maximum 10 give Math.Min(10, 11) = 10.
            Value = Math.Min(Maximum, Value + Increment);
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            Value = Math.Max(Minimum, Value - Increment);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txt = new MetroFramework.Controls.MetroTextBox();
            this.btnUp = new MetroFramework.Controls.MetroButton();
            this.btnDown = new MetroFramework.Controls.MetroButton();
            this.SuspendLayout();
            // 
            // txt
            // 
            this.txt.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txt.Location = new System.Drawing.Point(0, 0);
            this.txt.Name = "txt";
            this.txt.Size = new System.Drawing.Size(201, 29);
            this.txt.TabIndex = 0;
            this.txt.Text = "metroTextBox1";
            this.txt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_KeyPress);
            this.txt.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // btnUp
            // 
            this.btnUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUp.Location = new System.Drawing.Point(207, 0);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(21, 14);
            this.btnUp.TabIndex = 1;
            this.btnUp.Text = "↑";
            this.btnUp.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            this.btnDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDown.Location = new System.Drawing.Point(207, 16);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(21, 14);
            this.btnDown.TabIndex = 2;
            this.btnDown.Text = "↓";
            this.btnDown.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // xNumericUD
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.txt);
            this.MinimumSize = new System.Drawing.Size(100, 30);
            this.Name = "xNumericUD";
            this.Size = new System.Drawing.Size(231, 30);
            this.ResumeLayout(false);
        }
    }
}
