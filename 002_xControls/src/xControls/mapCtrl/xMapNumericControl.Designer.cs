namespace xControls.mapCtrl
{
    partial class xMapNumericControl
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
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.numUD = new MetroFramework.Controls.MetroNumericUpDown();
            this.pnlContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUD)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Controls.Add(this.numUD);
            // 
            // numUD
            // 
            this.numUD.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.numUD.CustomDrawButtons = false;
            this.numUD.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numUD.Font = new System.Drawing.Font("Segoe UI Light", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.numUD.FontSize = MetroFramework.MetroLabelSize.Medium;
            this.numUD.FontWeight = MetroFramework.MetroLabelWeight.Light;
            this.numUD.Location = new System.Drawing.Point(1, 1);
            this.numUD.Name = "numUD";
            this.numUD.Size = new System.Drawing.Size(145, 26);
            this.numUD.Style = MetroFramework.MetroColorStyle.Silver;
            this.numUD.StyleManager = null;
            this.numUD.TabIndex = 2;
            this.numUD.Theme = MetroFramework.MetroThemeStyle.Light;
            this.numUD.UseAlternateColors = false;
            this.numUD.UseStyleColors = false;
            // 
            // xMapNumericControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "xMapNumericControl";
            this.pnlContent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numUD)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private MetroFramework.Controls.MetroNumericUpDown numUD;
    }
}
