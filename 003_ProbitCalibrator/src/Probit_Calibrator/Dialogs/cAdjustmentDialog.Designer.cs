namespace Probit_Calibrator.Dialogs
{
    partial class cAdjustmentDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.InstructionLbl = new System.Windows.Forms.Label();
            this.DecrementSmallBtn = new System.Windows.Forms.Button();
            this.DecrementBigBtn = new System.Windows.Forms.Button();
            this.IncrementBigBtn = new System.Windows.Forms.Button();
            this.IncrementSmallBtn = new System.Windows.Forms.Button();
            this.ValueBox = new System.Windows.Forms.TextBox();
            this.ResetBtn = new System.Windows.Forms.Button();
            this.ApplyBtn = new System.Windows.Forms.Button();
            this.OKBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // InstructionLbl
            // 
            this.InstructionLbl.AutoSize = true;
            this.InstructionLbl.Location = new System.Drawing.Point(13, 13);
            this.InstructionLbl.MaximumSize = new System.Drawing.Size(360, 116);
            this.InstructionLbl.Name = "InstructionLbl";
            this.InstructionLbl.Size = new System.Drawing.Size(61, 13);
            this.InstructionLbl.TabIndex = 0;
            this.InstructionLbl.Text = "Instructions";
            // 
            // DecrementSmallBtn
            // 
            this.DecrementSmallBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.DecrementSmallBtn.Location = new System.Drawing.Point(72, 158);
            this.DecrementSmallBtn.Name = "DecrementSmallBtn";
            this.DecrementSmallBtn.Size = new System.Drawing.Size(50, 23);
            this.DecrementSmallBtn.TabIndex = 1;
            this.DecrementSmallBtn.Text = "-1";
            this.DecrementSmallBtn.UseVisualStyleBackColor = true;
            this.DecrementSmallBtn.Click += new System.EventHandler(this.DecrementSmallBtn_Click);
            // 
            // DecrementBigBtn
            // 
            this.DecrementBigBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.DecrementBigBtn.Location = new System.Drawing.Point(16, 158);
            this.DecrementBigBtn.Name = "DecrementBigBtn";
            this.DecrementBigBtn.Size = new System.Drawing.Size(50, 23);
            this.DecrementBigBtn.TabIndex = 1;
            this.DecrementBigBtn.Text = "-10";
            this.DecrementBigBtn.UseVisualStyleBackColor = true;
            this.DecrementBigBtn.Click += new System.EventHandler(this.DecrementBigBtn_Click);
            // 
            // IncrementBigBtn
            // 
            this.IncrementBigBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.IncrementBigBtn.Location = new System.Drawing.Point(322, 158);
            this.IncrementBigBtn.Name = "IncrementBigBtn";
            this.IncrementBigBtn.Size = new System.Drawing.Size(50, 23);
            this.IncrementBigBtn.TabIndex = 1;
            this.IncrementBigBtn.Text = "+10";
            this.IncrementBigBtn.UseVisualStyleBackColor = true;
            this.IncrementBigBtn.Click += new System.EventHandler(this.IncrementBigBtn_Click);
            // 
            // IncrementSmallBtn
            // 
            this.IncrementSmallBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.IncrementSmallBtn.Location = new System.Drawing.Point(266, 158);
            this.IncrementSmallBtn.Name = "IncrementSmallBtn";
            this.IncrementSmallBtn.Size = new System.Drawing.Size(50, 23);
            this.IncrementSmallBtn.TabIndex = 1;
            this.IncrementSmallBtn.Text = "+1";
            this.IncrementSmallBtn.UseVisualStyleBackColor = true;
            this.IncrementSmallBtn.Click += new System.EventHandler(this.IncrementSmallBtn_Click);
            // 
            // ValueBox
            // 
            this.ValueBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ValueBox.Location = new System.Drawing.Point(129, 158);
            this.ValueBox.Name = "ValueBox";
            this.ValueBox.ReadOnly = true;
            this.ValueBox.Size = new System.Drawing.Size(131, 20);
            this.ValueBox.TabIndex = 2;
            // 
            // ResetBtn
            // 
            this.ResetBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ResetBtn.Location = new System.Drawing.Point(129, 129);
            this.ResetBtn.Name = "ResetBtn";
            this.ResetBtn.Size = new System.Drawing.Size(131, 23);
            this.ResetBtn.TabIndex = 1;
            this.ResetBtn.Text = "Reset";
            this.ResetBtn.UseVisualStyleBackColor = true;
            this.ResetBtn.Click += new System.EventHandler(this.ResetBtn_Click);
            // 
            // ApplyBtn
            // 
            this.ApplyBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ApplyBtn.Location = new System.Drawing.Point(129, 184);
            this.ApplyBtn.Name = "ApplyBtn";
            this.ApplyBtn.Size = new System.Drawing.Size(131, 23);
            this.ApplyBtn.TabIndex = 1;
            this.ApplyBtn.Text = "Apply";
            this.ApplyBtn.UseVisualStyleBackColor = true;
            this.ApplyBtn.Visible = false;
            // 
            // OKBtn
            // 
            this.OKBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.OKBtn.Location = new System.Drawing.Point(16, 226);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new System.Drawing.Size(356, 23);
            this.OKBtn.TabIndex = 1;
            this.OKBtn.Text = "OK";
            this.OKBtn.UseVisualStyleBackColor = true;
            this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // cAdjustmentDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 261);
            this.ControlBox = false;
            this.Controls.Add(this.ValueBox);
            this.Controls.Add(this.ResetBtn);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.ApplyBtn);
            this.Controls.Add(this.IncrementSmallBtn);
            this.Controls.Add(this.DecrementBigBtn);
            this.Controls.Add(this.IncrementBigBtn);
            this.Controls.Add(this.DecrementSmallBtn);
            this.Controls.Add(this.InstructionLbl);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(400, 300);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "cAdjustmentDialog";
            this.Text = "AdjustmentDialog";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.cAdjustmentDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label InstructionLbl;
        private System.Windows.Forms.Button DecrementSmallBtn;
        private System.Windows.Forms.Button DecrementBigBtn;
        private System.Windows.Forms.Button IncrementBigBtn;
        private System.Windows.Forms.Button IncrementSmallBtn;
        private System.Windows.Forms.TextBox ValueBox;
        private System.Windows.Forms.Button ResetBtn;
        private System.Windows.Forms.Button ApplyBtn;
        private System.Windows.Forms.Button OKBtn;
    }
}
