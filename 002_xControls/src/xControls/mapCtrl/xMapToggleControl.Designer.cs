namespace xControls.mapCtrl
{
    partial class xMapToggleControl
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
            this.toggle = new MetroFramework.Controls.MetroToggle();
            this.pnlContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Controls.Add(this.toggle);
            this.pnlContent.Size = new System.Drawing.Size(147, 20);
            // 
            // toggle
            // 
            this.toggle.AutoSize = true;
            this.toggle.Dock = System.Windows.Forms.DockStyle.Right;
            this.toggle.Location = new System.Drawing.Point(66, 1);
            this.toggle.Name = "toggle";
            this.toggle.Size = new System.Drawing.Size(80, 18);
            this.toggle.TabIndex = 2;
            this.toggle.Text = "Off";
            this.toggle.UseVisualStyleBackColor = true;
            // 
            // xMapToggleControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "xMapToggleControl";
            this.Size = new System.Drawing.Size(320, 20);
            this.pnlContent.ResumeLayout(false);
            this.pnlContent.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

    }
}
