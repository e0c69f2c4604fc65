namespace dorredex {
	partial class FrmChild {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows 窗体设计器生成的代码
		private void InitializeComponent() {
			this.lbTitle = new System.Windows.Forms.Label();
			this.plMain = new dorredex.PanelEx();
			this.plBottom = new dorredex.PanelEx();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnEsc = new System.Windows.Forms.Button();
			this.plBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbTitle
			// 
			this.lbTitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(54)))), ((int)(((byte)(127)))), ((int)(((byte)(199)))));
			this.lbTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.lbTitle.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.lbTitle.ForeColor = System.Drawing.Color.White;
			this.lbTitle.Location = new System.Drawing.Point(0, 0);
			this.lbTitle.Name = "lbTitle";
			this.lbTitle.Size = new System.Drawing.Size(292, 35);
			this.lbTitle.TabIndex = 0;
			this.lbTitle.Text = "标题";
			this.lbTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// plMain
			// 
			this.plMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.plMain.Location = new System.Drawing.Point(0, 35);
			this.plMain.Name = "plMain";
			this.plMain.Size = new System.Drawing.Size(292, 181);
			this.plMain.TabIndex = 1;
			// 
			// plBottom
			// 
			this.plBottom.BorderType = System.Windows.Forms.DockStyle.Top;
			this.plBottom.Controls.Add(this.btnOK);
			this.plBottom.Controls.Add(this.btnEsc);
			this.plBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.plBottom.Location = new System.Drawing.Point(0, 216);
			this.plBottom.Name = "plBottom";
			this.plBottom.Size = new System.Drawing.Size(292, 50);
			this.plBottom.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(110, 10);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 30);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "确定(&Y)";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// btnEsc
			// 
			this.btnEsc.Location = new System.Drawing.Point(200, 10);
			this.btnEsc.Name = "btnEsc";
			this.btnEsc.Size = new System.Drawing.Size(80, 30);
			this.btnEsc.TabIndex = 1;
			this.btnEsc.Text = "取消(&N)";
			this.btnEsc.UseVisualStyleBackColor = true;
			this.btnEsc.Click += new System.EventHandler(this.btnEsc_Click);
			// 
			// FrmChild
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.plMain);
			this.Controls.Add(this.plBottom);
			this.Controls.Add(this.lbTitle);
			this.Name = "FrmChild";
			this.Text = "FrmChild";
			this.plBottom.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		protected System.Windows.Forms.Label lbTitle;
		protected PanelEx plMain;
		protected PanelEx plBottom;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnEsc;
	}
}
