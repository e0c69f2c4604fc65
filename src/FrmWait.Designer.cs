namespace dorredex {
	partial class FrmWait {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows 窗体设计器生成的代码
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmWait));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.bwTrans = new System.ComponentModel.BackgroundWorker();
			this.bwQuery = new System.ComponentModel.BackgroundWorker();
			this.bwRefund = new System.ComponentModel.BackgroundWorker();
			this.lblTick = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnExit = new System.Windows.Forms.Button();
			this.lblMsg = new LabelEx(this.components);
			this.lblLoading = new LabelEx(this.components);
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// bwTrans
			// 
			this.bwTrans.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwTrans_DoWork);
			this.bwTrans.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwTrans_RunWorkerCompleted);
			// 
			// bwQuery
			// 
			this.bwQuery.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwQuery_DoWork);
			this.bwQuery.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwQuery_RunWorkerCompleted);
			// 
			// bwRefund
			// 
			this.bwRefund.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwRefund_DoWork);
			this.bwRefund.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwRefund_RunWorkerCompleted);
			// 
			// lblTick
			// 
			this.lblTick.AutoSize = true;
			this.lblTick.BackColor = System.Drawing.Color.Transparent;
			this.lblTick.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.lblTick.Location = new System.Drawing.Point(261, 55);
			this.lblTick.Name = "lblTick";
			this.lblTick.Size = new System.Drawing.Size(32, 16);
			this.lblTick.TabIndex = 101;
			this.lblTick.Text = "...";
			// 
			// btnOK
			// 
			this.btnOK.BackColor = System.Drawing.SystemColors.Control;
			this.btnOK.ForeColor = System.Drawing.Color.Black;
			this.btnOK.Location = new System.Drawing.Point(213, 304);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(90, 35);
			this.btnOK.TabIndex = 103;
			this.btnOK.Text = "确定(&Y)";
			this.btnOK.UseVisualStyleBackColor = false;
			this.btnOK.Visible = false;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnExit
			// 
			this.btnExit.BackColor = System.Drawing.SystemColors.Control;
			this.btnExit.Enabled = false;
			this.btnExit.ForeColor = System.Drawing.Color.Black;
			this.btnExit.Location = new System.Drawing.Point(309, 304);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(90, 35);
			this.btnExit.TabIndex = 102;
			this.btnExit.Text = "取消(&N)";
			this.btnExit.UseVisualStyleBackColor = false;
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// lblMsg
			// 
			this.lblMsg.AutoSize = true;
			this.lblMsg.BackColor = System.Drawing.Color.Transparent;
			this.lblMsg.Font = new System.Drawing.Font("宋体", 12F);
			this.lblMsg.Location = new System.Drawing.Point(11, 130);
			this.lblMsg.Name = "lblMsg";
			this.lblMsg.Size = new System.Drawing.Size(256, 16);
			this.lblMsg.TabIndex = 100;
			this.lblMsg.Text = "交易正在等待确认付款，请稍等...";
			this.lblMsg.UserProperty = "";
			this.lblMsg.Visible = false;
			// 
			// lblLoading
			// 
			this.lblLoading.AutoSize = true;
			this.lblLoading.BackColor = System.Drawing.Color.Transparent;
			this.lblLoading.Font = new System.Drawing.Font("宋体", 12F);
			this.lblLoading.Location = new System.Drawing.Point(12, 55);
			this.lblLoading.Name = "lblLoading";
			this.lblLoading.Size = new System.Drawing.Size(128, 16);
			this.lblLoading.TabIndex = 1;
			this.lblLoading.Text = "正在创建交易...";
			this.lblLoading.UserProperty = "";
			// 
			// FrmWait
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
			this.ClientSize = new System.Drawing.Size(460, 384);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.lblTick);
			this.Controls.Add(this.lblMsg);
			this.Controls.Add(this.lblLoading);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmWait";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "等待交互";
			this.Load += new System.EventHandler(this.FrmInitData_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmWait_KeyDown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private LabelEx lblLoading;
		private System.Windows.Forms.Timer timer1;
		private LabelEx lblMsg;
		private System.ComponentModel.BackgroundWorker bwTrans;
		private System.ComponentModel.BackgroundWorker bwQuery;
		private System.ComponentModel.BackgroundWorker bwRefund;
		private System.Windows.Forms.Label lblTick;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnExit;
	}
}
