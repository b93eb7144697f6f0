namespace xControls.mapCtrl
{
    partial class xMapTimeCtrl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.numH = new MetroFramework.Controls.MetroNumericUpDown();
            this.numM = new MetroFramework.Controls.MetroNumericUpDown();
            this.lblH = new xControls.ctrl.xLabel();
            this.xlblMin = new xControls.ctrl.xLabel();
            this.pnlContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numH)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numM)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Controls.Add(this.xlblMin);
            this.pnlContent.Controls.Add(this.lblH);
            this.pnlContent.Controls.Add(this.numM);
            this.pnlContent.Controls.Add(this.numH);
            // 
            // label
            // 
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numH
            // 
            this.numH.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numH.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.numH.CustomDrawButtons = false;
            this.numH.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.numH.FontSize = MetroFramework.MetroLabelSize.Small;
            this.numH.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.numH.Location = new System.Drawing.Point(44, 3);
            this.numH.Maximum = new decimal(new int[] { 23, 0, 0, 0 });
            this.numH.Name = "numH";
            this.numH.Size = new System.Drawing.Size(37, 23);
            this.numH.Style = MetroFramework.MetroColorStyle.Silver;
            this.numH.StyleManager = null;
            this.numH.TabIndex = 2;
            this.numH.Theme = MetroFramework.MetroThemeStyle.Light;
            this.numH.UseAlternateColors = false;
            this.numH.UseStyleColors = false;
            // 
            // numM
            // 
            this.numM.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numM.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.numM.CustomDrawButtons = false;
            this.numM.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.numM.FontSize = MetroFramework.MetroLabelSize.Small;
            this.numM.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.numM.Location = new System.Drawing.Point(107, 3);
            this.numM.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            this.numM.Name = "numM";
            this.numM.Size = new System.Drawing.Size(37, 23);
            this.numM.Style = MetroFramework.MetroColorStyle.Silver;
            this.numM.StyleManager = null;
            this.numM.TabIndex = 3;
            this.numM.Theme = MetroFramework.MetroThemeStyle.Light;
            this.numM.UseAlternateColors = false;
            this.numM.UseStyleColors = false;
            // 
            // lblH
            // 
            this.lblH.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblH.AutoSize = true;
            this.lblH.FontSize = MetroFramework.MetroLabelSize.Small;
            this.lblH.Location = new System.Drawing.Point(31, 5);
            this.lblH.Name = "lblH";
            this.lblH.Size = new System.Drawing.Size(13, 15);
            this.lblH.TabIndex = 4;
            this.lblH.Text = "h";
            // 
            // xlblMin
            // 
            this.xlblMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.xlblMin.AutoSize = true;
            this.xlblMin.FontSize = MetroFramework.MetroLabelSize.Small;
            this.xlblMin.Location = new System.Drawing.Point(82, 5);
            this.xlblMin.Name = "xlblMin";
            this.xlblMin.Size = new System.Drawing.Size(25, 15);
            this.xlblMin.TabIndex = 5;
            this.xlblMin.Text = "min";
            // 
            // xMapTimeCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "xMapTimeCtrl";
            this.pnlContent.ResumeLayout(false);
            this.pnlContent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numH)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numM)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
