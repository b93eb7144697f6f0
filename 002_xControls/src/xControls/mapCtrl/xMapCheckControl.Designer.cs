namespace xControls.mapCtrl
{
    partial class xMapCheckControl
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
            this.chk = new MetroFramework.Controls.MetroCheckBox();
            this.pnlContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Controls.Add(this.chk);
            this.pnlContent.Size = new System.Drawing.Size(146, 20);
            // 
            // chk
            // 
            this.chk.AutoSize = true;
            this.chk.Dock = System.Windows.Forms.DockStyle.Right;
            this.chk.Location = new System.Drawing.Point(129, 1);
            this.chk.Name = "chk";
            this.chk.Size = new System.Drawing.Size(16, 18);
            this.chk.TabIndex = 2;
            this.chk.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chk.UseVisualStyleBackColor = true;
            // 
            // xMapCheckControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "xMapCheckControl";
            this.Size = new System.Drawing.Size(320, 20);
            this.pnlContent.ResumeLayout(false);
            this.pnlContent.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion


    }
}
