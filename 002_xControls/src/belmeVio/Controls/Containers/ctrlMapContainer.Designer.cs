namespace belmeVio.Controls.Containers
{
    partial class ctrlMapContainer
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
            this.components = new System.ComponentModel.Container();
            this.btnRead = new System.Windows.Forms.Button();
            this.btnWrite = new System.Windows.Forms.Button();
            this.numRepeat = new System.Windows.Forms.NumericUpDown();
            this.chkAutoRead = new System.Windows.Forms.CheckBox();
            this.tmrAutoRefresh = new System.Windows.Forms.Timer(this.components);
            this.pnlBaseContainer = new MetroFramework.Controls.MetroPanel();
            ((System.ComponentModel.ISupportInitialize)(this.numRepeat)).BeginInit();
            this.SuspendLayout();
            // 
            // btnRead
            // 
            this.btnRead.Location = new System.Drawing.Point(0, 0);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(75, 23);
            this.btnRead.TabIndex = 0;
            this.btnRead.Text = "Read";
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Visible = false;
            // 
            // btnWrite
            // 
            this.btnWrite.BackColor = System.Drawing.Color.White;
            this.btnWrite.ForeColor = System.Drawing.Color.Black;
            this.btnWrite.Location = new System.Drawing.Point(81, 0);
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.Size = new System.Drawing.Size(75, 23);
            this.btnWrite.TabIndex = 1;
            this.btnWrite.Text = "Write";
            this.btnWrite.UseVisualStyleBackColor = false;
            this.btnWrite.Visible = false;
            // 
            // numRepeat
            // 
            this.numRepeat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numRepeat.Location = new System.Drawing.Point(347, 3);
            this.numRepeat.Name = "numRepeat";
            this.numRepeat.Size = new System.Drawing.Size(51, 20);
            this.numRepeat.TabIndex = 3;
            this.numRepeat.Visible = false;
            // 
            // chkAutoRead
            // 
            this.chkAutoRead.AutoSize = true;
            this.chkAutoRead.Location = new System.Drawing.Point(162, 6);
            this.chkAutoRead.Name = "chkAutoRead";
            this.chkAutoRead.Size = new System.Drawing.Size(74, 17);
            this.chkAutoRead.TabIndex = 4;
            this.chkAutoRead.Text = "AutoRead";
            this.chkAutoRead.UseVisualStyleBackColor = true;
            this.chkAutoRead.Visible = false;
            this.chkAutoRead.CheckedChanged += new System.EventHandler(this.chkAutoRead_CheckedChanged);
            // 
            // tmrAutoRefresh
            // 
            this.tmrAutoRefresh.Interval = 2000;
            this.tmrAutoRefresh.Tick += new System.EventHandler(this.tmrAutoRefresh_Tick);
            // 
            // pnlBaseContainer
            // 
            this.pnlBaseContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlBaseContainer.HorizontalScrollbarBarColor = true;
            this.pnlBaseContainer.HorizontalScrollbarHighlightOnWheel = false;
            this.pnlBaseContainer.HorizontalScrollbarSize = 10;
            this.pnlBaseContainer.Location = new System.Drawing.Point(3, 29);
            this.pnlBaseContainer.Name = "pnlBaseContainer";
            this.pnlBaseContainer.Padding = new System.Windows.Forms.Padding(3);
            this.pnlBaseContainer.Size = new System.Drawing.Size(395, 238);
            this.pnlBaseContainer.TabIndex = 5;
            this.pnlBaseContainer.VerticalScrollbarBarColor = true;
            this.pnlBaseContainer.VerticalScrollbarHighlightOnWheel = false;
            this.pnlBaseContainer.VerticalScrollbarSize = 10;
            // 
            // ctrlMapContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlBaseContainer);
            this.Controls.Add(this.chkAutoRead);
            this.Controls.Add(this.numRepeat);
            this.Controls.Add(this.btnWrite);
            this.Controls.Add(this.btnRead);
            this.Name = "ctrlMapContainer";
            this.Size = new System.Drawing.Size(401, 270);
            ((System.ComponentModel.ISupportInitialize)(this.numRepeat)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnRead;
        private System.Windows.Forms.Button btnWrite;
        private System.Windows.Forms.NumericUpDown numRepeat;
        private System.Windows.Forms.CheckBox chkAutoRead;
        private System.Windows.Forms.Timer tmrAutoRefresh;
        private MetroFramework.Controls.MetroPanel pnlBaseContainer;
    }
}
