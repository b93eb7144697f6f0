namespace xControls.mapCtrl
{
    partial class xMapControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && toolTip != null)
            {
                toolTip.Dispose();
                toolTip = null;
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label = new MetroFramework.Controls.MetroLabel();
            this.pnlContent = new MetroFramework.Controls.MetroPanel();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.label.Cursor = System.Windows.Forms.Cursors.Help;
            this.label.Location = new System.Drawing.Point(0, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(167, 30);
            this.label.TabIndex = 0;
            this.label.Text = "label";
            this.label.Click += new System.EventHandler(this.lblText_Click);
            this.label.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label_MouseDown);
            this.label.MouseLeave += new System.EventHandler(this.lblText_MouseLeave);
            // 
            // pnlContent
            // 
            this.pnlContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlContent.HorizontalScrollbarBarColor = true;
            this.pnlContent.HorizontalScrollbarHighlightOnWheel = false;
            this.pnlContent.HorizontalScrollbarSize = 10;
            this.pnlContent.Location = new System.Drawing.Point(173, 0);
            this.pnlContent.Margin = new System.Windows.Forms.Padding(1);
            this.pnlContent.Name = "pnlContent";
            this.pnlContent.Padding = new System.Windows.Forms.Padding(1);
            this.pnlContent.Size = new System.Drawing.Size(147, 30);
            this.pnlContent.TabIndex = 1;
            this.pnlContent.VerticalScrollbarBarColor = true;
            this.pnlContent.VerticalScrollbarHighlightOnWheel = false;
            this.pnlContent.VerticalScrollbarSize = 10;
            // 
            // xMapControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlContent);
            this.Controls.Add(this.label);
            this.Name = "xMapControl";
            this.Size = new System.Drawing.Size(320, 30);
            this.ResumeLayout(false);

        }

        #endregion

        protected MetroFramework.Controls.MetroLabel label;
        public MetroFramework.Controls.MetroPanel pnlContent;
    }
}
