namespace Flash
{
    partial class FlashFrm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelAddr0 = new System.Windows.Forms.Label();
            this.textBoxAddr0 = new System.Windows.Forms.TextBox();
            this.labelAddr1 = new System.Windows.Forms.Label();
            this.textBoxAddr1 = new System.Windows.Forms.TextBox();
            this.labelAddr2 = new System.Windows.Forms.Label();
            this.textBoxAddr2 = new System.Windows.Forms.TextBox();
            this.labelAddr3 = new System.Windows.Forms.Label();
            this.textBoxAddr3 = new System.Windows.Forms.TextBox();
            this.labelAddr4 = new System.Windows.Forms.Label();
            this.textBoxAddr4 = new System.Windows.Forms.TextBox();
            this.labelAddr5 = new System.Windows.Forms.Label();
            this.textBoxAddr5 = new System.Windows.Forms.TextBox();
            this.labelAddr6 = new System.Windows.Forms.Label();
            this.textBoxAddr6 = new System.Windows.Forms.TextBox();
            this.labelAddr7 = new System.Windows.Forms.Label();
            this.textBoxAddr7 = new System.Windows.Forms.TextBox();
            this.labelAddr8 = new System.Windows.Forms.Label();
            this.textBoxAddr8 = new System.Windows.Forms.TextBox();
            this.labelBinPath = new System.Windows.Forms.Label();
            this.textBoxBinPath = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            //
            // labelAddr0
            //
            this.labelAddr0.AutoSize = true;
            this.labelAddr0.Location = new System.Drawing.Point(12, 15);
            this.labelAddr0.Name = "labelAddr0";
            this.labelAddr0.Text = "Slot 0";
            //
            // textBoxAddr0
            //
            this.textBoxAddr0.Location = new System.Drawing.Point(90, 12);
            this.textBoxAddr0.Name = "textBoxAddr0";
            this.textBoxAddr0.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr0.TabIndex = 0;
            //
            // labelAddr1
            //
            this.labelAddr1.AutoSize = true;
            this.labelAddr1.Location = new System.Drawing.Point(12, 41);
            this.labelAddr1.Name = "labelAddr1";
            this.labelAddr1.Text = "Slot 1";
            //
            // textBoxAddr1
            //
            this.textBoxAddr1.Location = new System.Drawing.Point(90, 38);
            this.textBoxAddr1.Name = "textBoxAddr1";
            this.textBoxAddr1.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr1.TabIndex = 1;
            //
            // labelAddr2
            //
            this.labelAddr2.AutoSize = true;
            this.labelAddr2.Location = new System.Drawing.Point(12, 67);
            this.labelAddr2.Name = "labelAddr2";
            this.labelAddr2.Text = "Slot 2";
            //
            // textBoxAddr2
            //
            this.textBoxAddr2.Location = new System.Drawing.Point(90, 64);
            this.textBoxAddr2.Name = "textBoxAddr2";
            this.textBoxAddr2.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr2.TabIndex = 2;
            //
            // labelAddr3
            //
            this.labelAddr3.AutoSize = true;
            this.labelAddr3.Location = new System.Drawing.Point(12, 93);
            this.labelAddr3.Name = "labelAddr3";
            this.labelAddr3.Text = "Slot 3";
            //
            // textBoxAddr3
            //
            this.textBoxAddr3.Location = new System.Drawing.Point(90, 90);
            this.textBoxAddr3.Name = "textBoxAddr3";
            this.textBoxAddr3.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr3.TabIndex = 3;
            //
            // labelAddr4
            //
            this.labelAddr4.AutoSize = true;
            this.labelAddr4.Location = new System.Drawing.Point(12, 119);
            this.labelAddr4.Name = "labelAddr4";
            this.labelAddr4.Text = "Slot 4";
            //
            // textBoxAddr4
            //
            this.textBoxAddr4.Location = new System.Drawing.Point(90, 116);
            this.textBoxAddr4.Name = "textBoxAddr4";
            this.textBoxAddr4.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr4.TabIndex = 4;
            //
            // labelAddr5
            //
            this.labelAddr5.AutoSize = true;
            this.labelAddr5.Location = new System.Drawing.Point(12, 145);
            this.labelAddr5.Name = "labelAddr5";
            this.labelAddr5.Text = "Slot 5";
            //
            // textBoxAddr5
            //
            this.textBoxAddr5.Location = new System.Drawing.Point(90, 142);
            this.textBoxAddr5.Name = "textBoxAddr5";
            this.textBoxAddr5.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr5.TabIndex = 5;
            //
            // labelAddr6
            //
            this.labelAddr6.AutoSize = true;
            this.labelAddr6.Location = new System.Drawing.Point(12, 171);
            this.labelAddr6.Name = "labelAddr6";
            this.labelAddr6.Text = "Slot 6";
            //
            // textBoxAddr6
            //
            this.textBoxAddr6.Location = new System.Drawing.Point(90, 168);
            this.textBoxAddr6.Name = "textBoxAddr6";
            this.textBoxAddr6.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr6.TabIndex = 6;
            //
            // labelAddr7
            //
            this.labelAddr7.AutoSize = true;
            this.labelAddr7.Location = new System.Drawing.Point(12, 197);
            this.labelAddr7.Name = "labelAddr7";
            this.labelAddr7.Text = "Slot 7";
            //
            // textBoxAddr7
            //
            this.textBoxAddr7.Location = new System.Drawing.Point(90, 194);
            this.textBoxAddr7.Name = "textBoxAddr7";
            this.textBoxAddr7.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr7.TabIndex = 7;
            //
            // labelAddr8
            //
            this.labelAddr8.AutoSize = true;
            this.labelAddr8.Location = new System.Drawing.Point(12, 223);
            this.labelAddr8.Name = "labelAddr8";
            this.labelAddr8.Text = "Slot 8";
            //
            // textBoxAddr8
            //
            this.textBoxAddr8.Location = new System.Drawing.Point(90, 220);
            this.textBoxAddr8.Name = "textBoxAddr8";
            this.textBoxAddr8.Size = new System.Drawing.Size(280, 20);
            this.textBoxAddr8.TabIndex = 8;
            //
            // labelBinPath
            //
            this.labelBinPath.AutoSize = true;
            this.labelBinPath.Location = new System.Drawing.Point(12, 249);
            this.labelBinPath.Name = "labelBinPath";
            this.labelBinPath.Text = "BIN path";
            //
            // textBoxBinPath
            //
            this.textBoxBinPath.Location = new System.Drawing.Point(90, 246);
            this.textBoxBinPath.Name = "textBoxBinPath";
            this.textBoxBinPath.Size = new System.Drawing.Size(280, 20);
            this.textBoxBinPath.TabIndex = 9;
            //
            // FlashFrm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 278);
            this.Controls.Add(this.labelAddr0);
            this.Controls.Add(this.textBoxAddr0);
            this.Controls.Add(this.labelAddr1);
            this.Controls.Add(this.textBoxAddr1);
            this.Controls.Add(this.labelAddr2);
            this.Controls.Add(this.textBoxAddr2);
            this.Controls.Add(this.labelAddr3);
            this.Controls.Add(this.textBoxAddr3);
            this.Controls.Add(this.labelAddr4);
            this.Controls.Add(this.textBoxAddr4);
            this.Controls.Add(this.labelAddr5);
            this.Controls.Add(this.textBoxAddr5);
            this.Controls.Add(this.labelAddr6);
            this.Controls.Add(this.textBoxAddr6);
            this.Controls.Add(this.labelAddr7);
            this.Controls.Add(this.textBoxAddr7);
            this.Controls.Add(this.labelAddr8);
            this.Controls.Add(this.textBoxAddr8);
            this.Controls.Add(this.labelBinPath);
            this.Controls.Add(this.textBoxBinPath);
            this.Name = "FlashFrm";
            this.Text = "Flash";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FlashFrm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelAddr0;
        private System.Windows.Forms.TextBox textBoxAddr0;
        private System.Windows.Forms.Label labelAddr1;
        private System.Windows.Forms.TextBox textBoxAddr1;
        private System.Windows.Forms.Label labelAddr2;
        private System.Windows.Forms.TextBox textBoxAddr2;
        private System.Windows.Forms.Label labelAddr3;
        private System.Windows.Forms.TextBox textBoxAddr3;
        private System.Windows.Forms.Label labelAddr4;
        private System.Windows.Forms.TextBox textBoxAddr4;
        private System.Windows.Forms.Label labelAddr5;
        private System.Windows.Forms.TextBox textBoxAddr5;
        private System.Windows.Forms.Label labelAddr6;
        private System.Windows.Forms.TextBox textBoxAddr6;
        private System.Windows.Forms.Label labelAddr7;
        private System.Windows.Forms.TextBox textBoxAddr7;
        private System.Windows.Forms.Label labelAddr8;
        private System.Windows.Forms.TextBox textBoxAddr8;
        private System.Windows.Forms.Label labelBinPath;
        private System.Windows.Forms.TextBox textBoxBinPath;
    }
}
