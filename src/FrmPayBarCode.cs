/*
 * Drives a point-of-sale barcode payment dialog that takes a sale or refund amount and a scanned
 * phone barcode and sends the request through a modal wait form (FrmWait). It hands its result
 * back by writing flags to an ini file before exiting the application. The constructor fills the
 * amounts and the load handler either starts a refund at once or offers to resume a pending order
 * saved in an ini file. btnOk_Click validates the input and builds two request objects: payinfo
 * holds the plain fields, and _copyPay holds only the fields sent plus the version and the
 * encrypted partner, key, order number and amount. BarCodePay or BarCodeReturn then shows the wait
 * form, and every finished path ends in EnvExit. EnvExit stores PayFlag, ReturnMemo and
 * ReturnMoney from the static result fields and calls Application.Exit, so each dialog run ends
 * the process. The smaller classes at the end are the JSON request and reply shapes used by these
 * calls, plus a transparent label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
using System.Net;
using System.Net.NetworkInformation;

namespace dorredex
{
    /// <summary>
    /// 支付宝条码支付窗体
    /// </summary>
    public class FrmPayBarCode : FrmChild
    {
        /// <summary>
        /// Static, so EnvExit (also static) can read it. It is set from the remark box on confirm,
        /// or from the service's trade number on a successful query.
        /// </summary>
        public static string _returnMemo = "";
        public static string _out_trade_no = "";
        /// <summary>
        /// Amount reported back through the ini file. It is signed as entered on confirm, but set
        /// to the positive pay_amt on a successful query.
        /// </summary>
        public static decimal _returnMoney = 0;
        /// <summary>
        /// Shared request model. The constructor replaces it with a new instance, and btnOk_Click,
        /// the resume path and MakeModel all fill its fields.
        /// </summary>
        public static PayInfo payinfo = null;
        private delegate void RetDelegate();

        /// <summary>
        /// Last trade state decided by BarCodeQuery or BarCodeCancel.
        /// </summary>
        private GParam.TradeStatus _trade_status = GParam.TradeStatus.NO_TRADE;

        /// <summary>
        /// Last user-facing message from a query, cancel or refund failure. QueryProc shows it in
        /// lblMessage.
        /// </summary>
        private String _msgbox = "";
        /// <summary>
        /// Cleared when a query throws, so later prompts and cancel messages can mention the
        /// network problem. QueryProc resets it at the start of each polling run.
        /// </summary>
        private bool _net = true;
        private string _flowNo = string.Empty;
        /// <summary>
        /// Request actually handed to FrmWait: non-secret fields plus version and encrypted
        /// request_data.
        /// </summary>
        private PayInfo _copyPay;

        public string ReturnMemo
        {
            get
            {
                return _returnMemo;
            }
        }

        public decimal ReturnMoney
        {
            get
            {
                return _returnMoney;
            }
        }

        /// <summary>
        /// Guards the Enter key path so a held or repeated Enter does not start a second confirm
        /// while one is running.
        /// </summary>
        bool isBusy = false;
        /// <summary>
        /// Number of "Yes" answers across all polling runs of this form. From the fourth one on,
        /// QueryProc adds escalation advice to the prompt.
        /// </summary>
        private int queryCount = 0;

        #region Windows 窗体设计器生成的代码
        private IContainer components = null;
        private Label label2;
        private Label label3;
        private NumKeyBoard keyBoard1;
        private Label label1;
        private PanelFrameEx panelFrameEx1;
        private TextBoxEx txtRemark;
        private TextBoxEx txtAmount;
        private TextBoxEx txtBarCode;
        private TextBoxEx txtPayMoney;
        private Label label4;
        private Label lblMessage;
        private PictureBox pictureBox1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// label3 and txtRemark sit at x 373 and 468, outside the 362-pixel client width, and are
        /// hidden, so the remark can only be reached with F3. This method also wires the Load,
        /// Shown, FormClosing and KeyDown handlers that drive the flow.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPayBarCode));
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.keyBoard1 = new NumKeyBoard();
            this.panelFrameEx1 = new PanelFrameEx(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblMessage = new System.Windows.Forms.Label();
            this.txtPayMoney = new TextBoxEx(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.txtAmount = new TextBoxEx(this.components);
            this.txtBarCode = new TextBoxEx(this.components);
            this.txtRemark = new TextBoxEx(this.components);
            this.plBottom.SuspendLayout();
            this.plMain.SuspendLayout();
            this.panelFrameEx1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.Size = new System.Drawing.Size(362, 35);
            // 
            // btnEsc
            // 
            this.btnEsc.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnEsc.Location = new System.Drawing.Point(263, 15);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(170, 15);
            // 
            // plBottom
            // 
            this.plBottom.Location = new System.Drawing.Point(0, 369);
            this.plBottom.Size = new System.Drawing.Size(362, 0);
            // 
            // plMain
            // 
            this.plMain.Controls.Add(this.panelFrameEx1);
            this.plMain.Size = new System.Drawing.Size(362, 334);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 12);
            this.label2.TabIndex = 8;
            this.label2.Text = "金    额(F1)：";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(373, 323);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(89, 12);
            this.label3.TabIndex = 10;
            this.label3.Text = "备注信息(F3)：";
            this.label3.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 89);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 12);
            this.label1.TabIndex = 14;
            this.label1.Text = "手机条码(F2)：";
            // 
            // keyBoard1
            // 
            this.keyBoard1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(227)))), ((int)(((byte)(232)))));
            this.keyBoard1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("keyBoard1.BackgroundImage")));
            this.keyBoard1.Location = new System.Drawing.Point(29, 160);
            this.keyBoard1.Name = "keyBoard1";
            this.keyBoard1.Size = new System.Drawing.Size(305, 164);
            this.keyBoard1.TabIndex = 12;
            // 
            // panelFrameEx1
            // 
            this.panelFrameEx1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(237)))), ((int)(((byte)(241)))));
            this.panelFrameEx1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(165)))), ((int)(((byte)(172)))), ((int)(((byte)(181)))));
            this.panelFrameEx1.BorderColorAss = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(229)))), ((int)(((byte)(233)))));
            this.panelFrameEx1.Controls.Add(this.pictureBox1);
            this.panelFrameEx1.Controls.Add(this.lblMessage);
            this.panelFrameEx1.Controls.Add(this.txtPayMoney);
            this.panelFrameEx1.Controls.Add(this.label4);
            this.panelFrameEx1.Controls.Add(this.txtAmount);
            this.panelFrameEx1.Controls.Add(this.txtBarCode);
            this.panelFrameEx1.Controls.Add(this.txtRemark);
            this.panelFrameEx1.Controls.Add(this.keyBoard1);
            this.panelFrameEx1.Controls.Add(this.label2);
            this.panelFrameEx1.Controls.Add(this.label1);
            this.panelFrameEx1.Controls.Add(this.label3);
            this.panelFrameEx1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFrameEx1.Location = new System.Drawing.Point(0, 0);
            this.panelFrameEx1.Margin = new System.Windows.Forms.Padding(1);
            this.panelFrameEx1.Name = "panelFrameEx1";
            this.panelFrameEx1.Padding = new System.Windows.Forms.Padding(1);
            this.panelFrameEx1.ShowBorder = true;
            this.panelFrameEx1.Size = new System.Drawing.Size(362, 334);
            this.panelFrameEx1.TabIndex = 2;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(272, 214);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(59, 53);
            this.pictureBox1.TabIndex = 24;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.ForeColor = System.Drawing.Color.Red;
            this.lblMessage.Location = new System.Drawing.Point(12, 120);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(326, 39);
            this.lblMessage.TabIndex = 17;
            this.lblMessage.Visible = false;
            // 
            // txtPayMoney
            // 
            this.txtPayMoney.Enabled = false;
            this.txtPayMoney.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtPayMoney.Location = new System.Drawing.Point(104, 9);
            this.txtPayMoney.Name = "txtPayMoney";
            this.txtPayMoney.Size = new System.Drawing.Size(234, 26);
            this.txtPayMoney.TabIndex = 15;
            this.txtPayMoney.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtPayMoney.TextType = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(89, 12);
            this.label4.TabIndex = 16;
            this.label4.Text = "应 付  金 额：";
            // 
            // txtAmount
            // 
            this.txtAmount.Enabled = false;
            this.txtAmount.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtAmount.Location = new System.Drawing.Point(104, 45);
            this.txtAmount.Name = "txtAmount";
            this.txtAmount.ReadOnly = true;
            this.txtAmount.Size = new System.Drawing.Size(234, 26);
            this.txtAmount.TabIndex = 2;
            this.txtAmount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtAmount.TextType = 2;
            this.txtAmount.Click += new System.EventHandler(this.txtAmount_Click);
            // 
            // txtBarCode
            // 
            this.txtBarCode.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtBarCode.Location = new System.Drawing.Point(104, 82);
            this.txtBarCode.Name = "txtBarCode";
            this.txtBarCode.Size = new System.Drawing.Size(234, 26);
            this.txtBarCode.TabIndex = 1;
            // 
            // txtRemark
            // 
            this.txtRemark.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtRemark.Location = new System.Drawing.Point(468, 316);
            this.txtRemark.Name = "txtRemark";
            this.txtRemark.Size = new System.Drawing.Size(234, 26);
            this.txtRemark.TabIndex = 2;
            this.txtRemark.Visible = false;
            // 
            // FrmPayBarCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnEsc;
            this.ClientSize = new System.Drawing.Size(362, 369);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmPayBarCode";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FixedDialog";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmPayBarCode_FormClosing);
            this.Load += new System.EventHandler(this.FrmTextInput_Load);
            this.Shown += new System.EventHandler(this.FrmPayBarCode_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmPayWay_KeyDown);
            this.plBottom.ResumeLayout(false);
            this.plMain.ResumeLayout(false);
            this.panelFrameEx1.ResumeLayout(false);
            this.panelFrameEx1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// payAmt is the amount due. In refund mode (PosOpStateStr "0") both boxes show it negated,
        /// e.g. 12.5 becomes "-12.50", and barcode entry is disabled because the refund uses the
        /// stored trade number instead.
        /// </summary>
        public FrmPayBarCode(decimal payAmt, string flowNo)
        {
            InitializeComponent();
            payinfo = new PayInfo();
            this.Text = "支付宝条码支付";
            lbTitle.Text = "支付宝条码支付";
            if (GParam.PosOpStateStr == "0")//退货
            {
                txtBarCode.Enabled = false;
                txtPayMoney.Text = (-1 * payAmt).ToString("0.00");
                txtAmount.Text = (-1 * payAmt).ToString("0.00");
            }
            else
            {
                txtPayMoney.Text = payAmt.ToString("0.00");
                txtAmount.Text = payAmt.ToString("0.00");
            }
            _flowNo = flowNo;

            // Path of the ini file that records an order still awaiting a final status. The load
            // handler reads it and may delete it.
            GParam.LastQueryOrderIniFname = Path.Combine(Application.StartupPath, GParam.LastQueryOrderIni);
            GLog.WLog("构造,this.Text:" + this.Text);
            //默认启动时窗体位于桌面正中心
            StartPosition = FormStartPosition.Manual;
            // Centers the form on the primary working area by hand. For example, a width of 1024
            // and a form width of 362 give Left = 662 / 2 = 331; odd differences are rounded to a
            // whole number by ToString("0").
            this.Left = int.Parse(((decimal)(Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2).ToString("0"));
            this.Top = int.Parse(((decimal)(Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2).ToString("0"));
        }

        #region 页面载入设置当前值
        /// <summary>
        /// Runs before the form is shown. Refund mode goes straight to btnOk_Click; otherwise the
        /// pending-order file decides whether to resume a query or start fresh.
        /// </summary>
        private void FrmTextInput_Load(object sender, EventArgs e)
        {
            this.Text = "支付宝1.0" + "  [程序:" + GetAppVer() + "]";
            GLog.WLog("load PosOpStateStr:" + GParam.PosOpStateStr + " this.Text:" + this.Text);
            // Lets FrmPayWay_KeyDown see F1–F3, Enter and Escape before the focused text box does,
            // which is how a scanner's trailing Enter triggers the confirm.
            KeyPreview = true;
            if (GParam.PosOpStateStr == "0")//退货
            {
                //没必要输入手机编码，默认通过
                btnOk_Click(sender, e);
                return;
            }

            //判断进入前有没有未完成的交易（如果ini中有记录则判断，并询问收银员要不要继续上次的中断交易）
            if (File.Exists(GParam.LastQueryOrderIniFname))//上次收银未完成的交易信息
            {
                //取值，比对，判定有值且收银员没选择“当新交易操作”才转入查询逻辑
                var o_trade_no = AliV2CR.SIIniFile.GetLocalSysParam(GParam.IniSectionName, "out_trade_no", "", GParam.LastQueryOrderIniFname);
                // A missing key yields "", which then fails the flow number comparison below.
                var flow_no = AliV2CR.SIIniFile.GetLocalSysParam(GParam.IniSectionName, "flow_no", "", GParam.LastQueryOrderIniFname);
                var total_amount = AliV2CR.SIIniFile.GetLocalSysParam(GParam.IniSectionName, "total_amount", "", GParam.LastQueryOrderIniFname);
                GLog.WLog("有未完成的查询单据:flow_no:" + flow_no + " 金额：" + total_amount);
                // A resume is offered only when the saved flow number matches the current one
                // (trimmed, case-insensitive) and the saved amount equals GParam.PayAmt. Any
                // mismatch deletes the file, so a stale order is never resumed.
                if (flow_no.Trim().ToLower() == GParam.FlowNo.Trim().ToLower()//商户没变
                    && SIString.TryDec(total_amount) == GParam.PayAmt)//金额也没变（比如相同商户单，可能操作员另扫另单的情况）
                {
                    GLog.WLog("当前传入的flow_no和金额与最后的查询单据匹配");
                    var tContent = string.Format("有一笔未完成的{0}交易，商户单号{1},流水号{2},金额{3},是否继续查询交易状态来完成此单？\r\n是：继续查询交易状态，完成此单（建议）。\r\n否：进行新的{0}交易。", GParam._payWayName, o_trade_no, flow_no, total_amount);
                    var tMemo = MU.ShowYNtop(tContent);
                    GLog.WLog(string.Format("当前对话内容是：\r\n{0} \r\n收银员的选择是：{1}", tContent, tMemo.ToString()));
                    // On "No" the file is kept and the form continues as a new trade. On "Yes" the
                    // saved order number becomes payinfo.flow_no, so MakeModel encrypts that
                    // number into the status query.
                    if (tMemo == DialogResult.Yes)
                    {
                        GLog.WLog("转入查询逻辑");
                        payinfo.flow_no = o_trade_no;
                        _copyPay = MakeModel();
                        // The form drops its own TopMost while the modal wait form is open, so the
                        // wait form (also TopMost) stays in front; the flag is restored
                        // afterwards.
                        TopMost = false;
                        FrmWait fwTemp = new FrmWait(_copyPay, MyTradeType.payquery);
                        fwTemp.TopMost = true;
                        fwTemp.ShowDialog();
                        TopMost = true;
                        // Success finishes as paid. A returned message is shown, a manual cancel
                        // finishes as cancelled, and anything else leaves this form open for a
                        // normal scan.
                        if (fwTemp.trade_status == GParam.TradeStatus.TRADE_SUCCESS)
                        {
                            _isCancel = false;
                            EnvExit();
                            return;
                        }

                        if (!string.IsNullOrEmpty(fwTemp.LabelReturnMsg))
                        {
                            lblMessage.Visible = true;
                            lblMessage.Text = fwTemp.LabelReturnMsg;
                        }
                        if (fwTemp.ManualCancel)
                        {
                            FrmChild._isCancel = true;
                            EnvExit();
                            return;
                        }
                    }
                }
                else
                {
                    GLog.WLog("传入的flow_no和金额与最后的查询单据对不上，准备删除：" + GParam.LastQueryOrderIniFname);
                    File.Delete(GParam.LastQueryOrderIniFname);//删除上次收银未完成的交易信息
                }
            }
        }
        #endregion

        #region 确定按钮
        /// <summary>
        /// Validates the amounts, builds payinfo and the encrypted _copyPay, then sends a sale or a
        /// refund. Sale mode is PosOpStateStr "1"; any other value is treated as a refund here.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {

            isBusy = true;
            lblMessage.Visible = false;
            // isBusy is set before validation and is only cleared by the Enter key handler after
            // this method returns.
            bool isPay = GParam.PosOpStateStr == "1";
            //支持手工输入条码
            var barCode = txtBarCode.Text.Trim();
            if (isPay && string.IsNullOrEmpty(barCode))
            {
                lblMessage.Text = "手机条码不能为空！";
                lblMessage.Visible = true;
                txtBarCode.Focus();
                txtBarCode.SelectAll();
                return;
            }
            _returnMemo = txtRemark.Text.ToString();
            _returnMoney = SIString.TryDec(txtAmount.Text.Trim());
            // Sales must be positive and refunds negative, matching the signs the constructor put
            // in the boxes.
            if (isPay && _returnMoney <= 0)
            {
                lblMessage.Text = "销售支付宝付款金额不能小于等于0";
                lblMessage.Visible = true;
                txtAmount.Focus();
                txtAmount.SelectAll();
                return;
            }
            if (!isPay && _returnMoney >= 0)
            {
                lblMessage.Text = "退货支付宝付款金额不能大于等于0";
                lblMessage.Visible = true;
                txtAmount.Focus();
                txtAmount.SelectAll();
                return;
            }
            // Compares magnitudes so the same rule works for negative refunds. For example,
            // payable 100.00 and entered 120.00 is rejected, while entered 80.00 passes.
            if (Math.Abs(SIString.TryDec(txtPayMoney.Text.Trim())) < Math.Abs(_returnMoney))
            {
                lblMessage.Text = "支付宝付款金额不能大于应付金额" + txtPayMoney.Text.Trim() + "！";
                lblMessage.Visible = true;
                txtAmount.Focus();
                txtAmount.SelectAll();
                return;
            }

            try
            {
                var softdog_id = GParam.LockNo;
                // A blank or whitespace lock number is replaced with a fixed default so the order
                // number still has a prefix.
                if (string.IsNullOrEmpty(softdog_id) || string.IsNullOrEmpty(softdog_id.Trim()))
                    softdog_id = "00000000";
                var flow_no = GParam.FlowNo;
                Random ran = new Random();
                string resTemp = string.Empty;
                // Appends five random digits, each 0 to 8 because Next(9) excludes 9.
                for (int i = 1; i <= 5; i++)
                {
                    resTemp += ran.Next(9);
                }
                // New order number = lock number + branch + POS flow number + the five digits. For
                // example, "L7" + "03" + "0042" + "51830" gives "L703004251830". Sales send it as
                // flow_no, while refunds send it as out_request_no and keep the stored trade
                // number as flow_no.
                var _flowNoAli = softdog_id + GParam.BranchNo + flow_no + resTemp;//当扫码付款后，每次生成一个支付宝那边用的单号
                //取值
                payinfo.app_name = GParam.AppName;
                payinfo.bar_code = barCode;
                //销售
                if (isPay)
                {
                    payinfo.flow_no = _flowNoAli;
                }
                else
                {
                    payinfo.flow_no = GParam.AliFlowNo;//退货使用交易流水
                }

                payinfo.order_title = "条码支付-" + GParam.Cus_Name;
                payinfo.pay_amt = Math.Abs(_returnMoney);
                payinfo.partner = GParam.UserPID;
                payinfo.md5key = GParam.MD5Key;
                payinfo.softdog_id = softdog_id;//硬件加密用
                if (isPay)
                {
                    payinfo.out_request_no = string.Empty;//销售由支付宝生成（同一终端号下的订单号一天内不可重复）
                }
                else
                {
                    payinfo.out_request_no = _flowNoAli;//退货由本系统生成
                }

                // The copy sent to FrmWait deliberately omits partner, md5key, flow_no and
                // pay_amt; those reach the server only inside request_data.
                _copyPay = new PayInfo();
                _copyPay.softdog_id = payinfo.softdog_id;
                _copyPay.order_title = payinfo.order_title;
                _copyPay.bar_code = payinfo.bar_code;
                _copyPay.app_name = payinfo.app_name;
                _copyPay.out_request_no = payinfo.out_request_no;
                //第二个参数是缓冲区的大小 2048是为了能完整的把加密后的字符串返回，返回加密保护整合包后的版本，用于在返回结果时判定返回结果时用当前版本是否加密判定
                StringBuilder g_Version = new StringBuilder(2048);
                // The version text is copied out of the buffer before the same buffer is reused as
                // the output of RsaEncrypt.
                GInit.LibVersion(g_Version, 2048);
                _copyPay.version = g_Version.ToString();

                var v_hh1 = "\n";
                // Plain text for encryption: partner, key, order number and amount joined by "\n",
                // e.g. "P\nK\nF\n12.50" (the amount uses the decimal's default text).
                string tstr = payinfo.partner + v_hh1 + payinfo.md5key + v_hh1 + payinfo.flow_no + v_hh1 + (payinfo.pay_amt).ToString();
                GInit.RsaEncrypt(tstr, g_Version, 2048);
                _copyPay.request_data = g_Version.ToString();


                // Only false is passed for issale here, so refund errors are reported in a message
                // box.
                if (isPay)
                {
                    BarCodePay(payinfo, _copyPay);
                }
                else
                {
                    BarCodeReturn(payinfo, _copyPay, false);
                }
            }
            catch (Exception ex)
            {
                MU.ShowOK_top(ex.Message);
            }
        }
        #endregion

        #region 支持快捷键操作
        /// <summary>
        /// F1–F3 move focus to the amount, barcode and remark boxes. Escape goes through the same
        /// cancel path as the picture box.
        /// </summary>
        private void FrmPayWay_KeyDown(object sender, KeyEventArgs e)
        {

            switch (e.KeyCode)
            {
                case Keys.F1:
                    txtAmount.Focus();
                    txtAmount.SelectAll();
                    break;
                case Keys.F2:
                    txtBarCode.Focus();
                    txtBarCode.SelectAll();
                    break;
                case Keys.F3:
                    txtRemark.Focus();
                    txtRemark.SelectAll();
                    break;
                // A scanner usually ends a scan with Enter. When the amount box has focus and a
                // barcode is still expected, Enter only moves focus to the barcode box; otherwise
                // it confirms.
                case Keys.Enter://扫描条码的处理逻辑
                    if (txtAmount.Focused && txtBarCode.Enabled)
                    {
                        txtBarCode.Focus();
                        break;
                    }
                    // Skips a nested confirm; isBusy is cleared once btnOk_Click returns.
                    if (isBusy) return;
                    btnOk_Click(sender, e);
                    isBusy = false;
                    break;
                case Keys.Escape:
                    btnEsc_Click(sender, e);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 支付
        /// <summary>
        /// 支付
        /// </summary>
        /// <returns></returns>
        public void BarCodePay(PayInfo payinfo, PayInfo copyPay)
        {
            try
            {
                if (payinfo != null && !string.IsNullOrEmpty(payinfo.flow_no))
                {
                    GLog.WLog("创建交易开始,商户单号:" + payinfo.flow_no);
                }
                TopMost = false;
                FrmWait fwTemp = new FrmWait(_copyPay, MyTradeType.pay);
                fwTemp.TopMost = true;
                fwTemp.ShowDialog();
                TopMost = true;
                if (fwTemp.trade_status == GParam.TradeStatus.TRADE_SUCCESS)
                {
                    _isCancel = false;
                    EnvExit();
                    return;
                }

                if (!string.IsNullOrEmpty(fwTemp.LabelReturnMsg))
                {
                    lblMessage.Visible = true;
                    lblMessage.Text = fwTemp.LabelReturnMsg;
                }
                if (fwTemp.ManualCancel)
                {
                    FrmChild._isCancel = true;
                    EnvExit();
                    return;
                }
            }
            catch (Exception e1)
            {
                // Exceptions from the wait form leave this form open with the error text and the
                // barcode selected for another scan.
                lblMessage.Text = "支付失败"+e1.Message;
                lblMessage.Visible = true;
                txtBarCode.Focus();
                txtBarCode.SelectAll();
                GLog.WLog("创建交易时：" + e1.Message);

                if (e1.InnerException != null)
                {
                    GLog.WLog(e1.InnerException.Message);
                }
            }
        }
        #endregion

        #region 退款
        /// <summary>
        /// 退款
        /// </summary>
        /// <returns></returns>
        public void BarCodeReturn(PayInfo payinfo, PayInfo copyPay, bool issale)
        {
            try
            {
                if (payinfo != null && !string.IsNullOrEmpty(payinfo.flow_no))
                {
                    GLog.WLog("退款开始,商户退款单号:" + payinfo.flow_no);
                }
                TopMost = false;
                FrmWait fwTemp = new FrmWait(_copyPay, MyTradeType.refund);
                fwTemp.TopMost = true;
                fwTemp.ShowDialog();
                TopMost = true;
                if (fwTemp.trade_status == GParam.TradeStatus.TRADE_SUCCESS)
                {
                    _isCancel = false;
                    EnvExit();
                    return;
                }

                if (!string.IsNullOrEmpty(fwTemp.LabelReturnMsg))
                {
                    lblMessage.Visible = true;
                    lblMessage.Text = fwTemp.LabelReturnMsg;
                }
                if (fwTemp.ManualCancel)
                {
                    FrmChild._isCancel = true;
                    EnvExit();
                    return;
                }
                FrmChild._isCancel = true;
                EnvExit();
            }
            catch (Exception e1)
            {
                GLog.WLog("退款时：" + e1.Message);
                // When issale is false the error is shown in a top-most message box. Otherwise it
                // goes to the label and _msgbox.
                if (!issale)
                {
                    MU.ShowOK_top(e1.Message);
                }
                else
                {
                    lblMessage.Text = "网络异常！";
                    _msgbox = lblMessage.Text;
                    lblMessage.Visible = true;
                }
            }
        }
        #endregion

        private void txtAmount_Click(object sender, EventArgs e)
        {
            txtAmount.SelectAll();
        }

        /// <summary>
        /// EnvExit itself calls Application.Exit, which closes this form with ApplicationExitCall.
        /// Skipping that reason stops EnvExit from running twice and overwriting the ini result.
        /// Any other close, such as the window's close box, writes the result from the current
        /// _isCancel.
        /// </summary>
        private void FrmPayBarCode_FormClosing(object sender, FormClosingEventArgs e)
        {
            GLog.WLog("FormClosing");
            if (e.CloseReason != CloseReason.ApplicationExitCall)
            {
                EnvExit();
            }
        }
        #region 查询状态
        /// <summary>
        /// 查询状态
        /// </summary>
        /// <returns></returns>
        public bool BarCodeQuery(PayInfo payinfo)
        { 
            bool o_Result = false;
            try
            {
                if (payinfo != null && !string.IsNullOrEmpty(payinfo.flow_no))
                {
                    GLog.WLog("交易状态查询开始,单号:" + payinfo.flow_no);
                }
                {
                    String payinfoJson = JsonConvert.SerializeObject(payinfo);
                    var iIp = GParam.WCFIP;
                    var tUrl = "http://"+iIp+":18911/PayServer/PayQuery1";
                    GLog.WLog("交易状态查询开始,准备发送");
                    var mRetStr = MU.HttpReq(tUrl, payinfoJson);
                    GLog.WLog("交易状态,收到数据=>" + mRetStr);
                    ReturnQueryInfo rpInfo = JsonConvert.DeserializeObject<ReturnQueryInfo>(mRetStr); 
                    // A null reply, a failed reply or an unlisted trade_status leaves
                    // _trade_status and _msgbox unchanged and returns false.
                    if (rpInfo != null && rpInfo.is_success == "T" && rpInfo.result_code == "SUCCESS")
                    {
                        if (rpInfo.trade_status == "TRADE_CLOSED")
                        {
                            _trade_status = GParam.TradeStatus.TRADE_CLOSED;
                            _msgbox = "交易已关闭，支付失败！";
                        }
                        else if (rpInfo.trade_status == "TRADE_FINISHED"
                            || rpInfo.trade_status == "TRADE_PENDING")
                        {
                            _trade_status = GParam.TradeStatus.TRADE_BUSY;
                            _msgbox = "交易正在处理！";
                        }
                        else if (rpInfo.trade_status == "TRADE_SUCCESS")
                        {
                            // On success the results come from the request amount and the reply's
                            // trade numbers; EnvExit later writes them to the ini file.
                            _returnMoney = payinfo.pay_amt;
                            _returnMemo = rpInfo.trade_no;
                            _out_trade_no = rpInfo.out_trade_no;
                            _trade_status = GParam.TradeStatus.TRADE_SUCCESS;
                            o_Result = true;
                            
                        }
                    }
                    
                }
            }
            catch (Exception e1)
            {
                GLog.WLog("查询交易状态时：" + e1.Message);
                _msgbox = "网络异常！";
                // Clears _net so the next QueryProc prompt and BarCodeCancel's message mention the
                // network problem.
                _net = false;

            }
            return o_Result;
        }
        #endregion
        #region 撤销订单
        /// <summary>
        /// 撤销订单
        /// </summary>
        /// <returns></returns>
        public bool BarCodeCancel(PayInfo payinfo)
        {
            bool tResult = false;
            try
            {
                using (System.Net.WebClient Client1 = new System.Net.WebClient())
                {
                    Client1.Headers["Content-Type"] = "application/json";
                    Client1.Encoding = Encoding.UTF8;
                    String payinfoJson = JsonConvert.SerializeObject(payinfo);
                    var iIp = GParam.WCFIP;
                    string strJson = Client1.UploadString("http://" + iIp + ":18911/PayServer/Cancel1", "POST", payinfoJson);
                    ReturnCancelInfo returnInfo = JsonConvert.DeserializeObject<ReturnCancelInfo>(strJson);
                    if (returnInfo != null && returnInfo.is_success == "T" && returnInfo.result_code == "SUCCESS")
                    {
                        _trade_status = GParam.TradeStatus.TRADE_CLOSED;
                        if(!_net)
                        {
                            _msgbox = "检测到网络异常，交易撤销已经成功，请重新交易！";
                        }
                        else
                        {
                            _msgbox = "交易撤销成功";
                        }                        
                        tResult = true;
                    }
                }
            }
            catch (Exception e1)
            {
                GLog.WLog("撤销订单时：" + e1.Message);
                _msgbox = "网络异常！";
            }
            return tResult;
        }
        #endregion

        /// <summary>
        /// 窗口已经完全打开
        /// </summary>
        private void FrmPayBarCode_Shown(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The picture box acts as a second cancel button.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            btnEsc_Click(sender, e);
        }

        /// <summary>
        /// 退出环境
        /// </summary>
        public static void EnvExit()
        {
            try
            {
                if (_isCancel)
                {
                    GInit.SetLocalSysParam("DorreDex", "PayFlag", "0", GParam.IniFile);
                    GInit.SetLocalSysParam("DorreDex", "ReturnMemo", "", GParam.IniFile);
                    GInit.SetLocalSysParam("DorreDex", "ReturnMoney", "0.00", GParam.IniFile);
                }
                else
                {
                    GInit.SetLocalSysParam("DorreDex", "PayFlag", "1", GParam.IniFile);
                    GInit.SetLocalSysParam("DorreDex", "ReturnMemo", _returnMemo, GParam.IniFile);
                    // The amount uses the decimal's default culture-dependent text, e.g. 12.50 is
                    // written as "12.50" under a culture that uses a period.
                    GInit.SetLocalSysParam("DorreDex", "ReturnMoney", _returnMoney.ToString(), GParam.IniFile);
                }
            }
            finally
            {
                GLog.WLog("程序退出");
                Application.Exit();
            }
        }

        #region 查询交易状态
        /// <summary>
        /// Asks the cashier again and again whether to query: "No" exits as cancelled, and "Yes"
        /// calls BarCodeQuery with copyPay until it succeeds. Any other dialog result just asks
        /// again.
        /// </summary>
        private void QueryProc(PayInfo payinfo, PayInfo copyPay)
        {
            _returnMoney = 0;
            _returnMemo = "";
            bool tCancelOk = false;
            _net = true;
            while (true)//此处为不断轮询，检测到客户支付结果后，循环中断。
            {
                var tContent = "需要等待客户在手机上输入密码并确认付款!"
                        + Environment.NewLine + "(在客户手机付款成功前请点[是]。如果多次出现此对话框，请主动查看客户手机是否付款成功！)"
                        + Environment.NewLine + "是：查询交易状态，确认客户是否已付款。"
                        + Environment.NewLine + "否：取消付款。";
                if (!_net)
                {
                    tContent += Environment.NewLine + "(检测到网络异常)";
                }
                // queryCount keeps counting across runs, so from the fourth "Yes" onward the
                // prompt adds handling advice showing the order number.
                if (queryCount >= 4)
                {
                    var err_content = string.Format("(如果客户手机付款成功,仍多次出现此对话框,处理建议:\r\n1.请记录本单商户单号：{0} \r\n2.保存客户支付订单详情的截屏(有条码)，并将信息反馈给系统管理员。\r\n3.本单可点[是]多重试几次，若仍不通过，\r\n建议向上司请示操作方式或先选[否]使用其它付款方式完成结算。\r\n4.若要退款给顾客，请将上述单号反馈给公司内部负责人，申请退款。)\r\n", payinfo.flow_no);
                    tContent += Environment.NewLine + err_content;
                }
                var ret1 = MU.ShowYNtop(tContent);//收银员操作按钮
                if (ret1 == DialogResult.No)//收银员选否，认为终止交易
                {
                    FrmChild._isCancel = true;
                    EnvExit();
                    return;
                }
                else if (ret1 == DialogResult.Yes)//收银员选是
                {
                    queryCount++;
                    {
                        if (BarCodeQuery(copyPay))
                        {
                            break;
                        }
                    }
                }
            }
            // These overwrite the trade number and amount BarCodeQuery stored, so the memo becomes
            // the merchant order number in payinfo.flow_no.
            _returnMoney = payinfo.pay_amt;
            _returnMemo = payinfo.flow_no;
            // tCancelOk chooses between showing _msgbox for another attempt and finishing as paid
            // through EnvExit.
            if (tCancelOk)
            {
                lblMessage.Text = _msgbox;
                lblMessage.Visible = true;
                txtBarCode.Focus();
                txtBarCode.SelectAll();
            }
            else
            {
                FrmChild._isCancel = false;
                EnvExit();
            }
        }
        #endregion

        public static string GetAppVer()
        {
            string ver = "1.0.0.0";
            try
            {
                object[] attrs = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
                if (attrs.Length > 0)
                    ver = ((System.Reflection.AssemblyFileVersionAttribute)attrs[0]).Version;
            }
            catch { }
            return ver;
        }

        /// <summary>
        /// Rebuilds the request from the current boxes for the resume path. It keeps the flow_no
        /// the caller already set, while btnOk_Click makes a new one, and it encrypts the same
        /// fields in the same order. It passes LockNo unchanged, without the blank default
        /// btnOk_Click applies. In refund mode out_request_no is the stored trade number.
        /// </summary>
        private PayInfo MakeModel()
        {
            bool isPay = true;
            if (GParam.PosOpStateStr == "0")
                isPay = false;
            payinfo.app_name = GParam.AppName;
            payinfo.bar_code = txtBarCode.Text;
            payinfo.order_title = "条码支付-" + GParam.Cus_Name;
            // The absolute value is used, so a negative refund amount is sent as a positive
            // pay_amt.
            payinfo.pay_amt = Math.Abs(SIString.TryDec(txtAmount.Text.Trim()));
            payinfo.partner = GParam.UserPID;
            payinfo.md5key = GParam.MD5Key;
            payinfo.softdog_id = GParam.LockNo;//硬件加密用
            if (isPay)
            {
                payinfo.out_request_no = string.Empty;//销售由支付宝生成（同一终端号下的订单号一天内不可重复）
            }
            else
            {
                payinfo.out_request_no = GParam.AliFlowNo;
            }
            _copyPay = new PayInfo();
            _copyPay.softdog_id = payinfo.softdog_id;
            _copyPay.order_title = payinfo.order_title;
            _copyPay.bar_code = payinfo.bar_code;
            _copyPay.app_name = payinfo.app_name;
            _copyPay.out_request_no = payinfo.out_request_no;
            //第二个参数是缓冲区的大小 2048是为了能完整的把加密后的字符串返回，返回加密保护整合包后的版本，用于在返回结果时判定返回结果时用当前版本是否加密判定
            StringBuilder g_Version = new StringBuilder(2048);
            GInit.LibVersion(g_Version, 2048);
            _copyPay.version = g_Version.ToString();

            var v_hh1 = "\n";
            string tstr = payinfo.partner + v_hh1 + payinfo.md5key + v_hh1 + payinfo.flow_no + v_hh1 + (payinfo.pay_amt).ToString();
            GInit.RsaEncrypt(tstr, g_Version, 2048);
            _copyPay.request_data = g_Version.ToString();
            return _copyPay;
        }
    }



    /// <summary>
    /// Label with a transparent background when created without a container, plus a free-form
    /// string property for callers.
    /// </summary>
    public class LabelEx : Label
    {
        private IContainer components = null;
        private string _userProperty = "";

        public LabelEx()
        {
            InitializeComponent();
            this.BackColor = System.Drawing.Color.Transparent;
        }

        /// <summary>
        /// This overload adds the label to the given container so the container disposes it, and it
        /// keeps the default background.
        /// </summary>
        public LabelEx(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        public string UserProperty
        {
            get
            {
                return _userProperty;
            }
            set
            {
                _userProperty = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }

    /// <summary>
    /// 支付、退款应答
    /// </summary>
    public class ReturnPayInfo
    {
        /// <summary>
        /// 请求是否成功 T/F
        /// </summary>
        public string is_success { get; set; }

        /// <summary>
        /// 业务结果码
        /// </summary>
        public string result_code { get; set; }

        /// <summary>
        /// 业务失败原因
        /// </summary>
        public string detail_error_des { get; set; }

        /// <summary>
        /// 请求失败原因
        /// </summary>
        public string error { get; set; }
    }

    /// <summary>
    /// 查询应答
    /// </summary>
    public class ReturnQueryInfo : ReturnPayInfo
    {
        /// <summary>
        /// Compared by BarCodeQuery with TRADE_CLOSED, TRADE_FINISHED, TRADE_PENDING and
        /// TRADE_SUCCESS.
        /// </summary>
        public string trade_status { get; set; }

        /// <summary>
        /// Stored as the return memo when the query reports success.
        /// </summary>
        public string trade_no { get; set; }

        public string out_trade_no { get; set; }
    }

    /// <summary>
    /// Reply to Cancel1; BarCodeCancel only checks the inherited is_success and result_code.
    /// </summary>
    public class ReturnCancelInfo : ReturnPayInfo
    {
        /// <summary>
        /// 重入标记
        /// N：代表支付宝未处理该退款申请；
        /// 二次重试时，若请求退款传入的outBizNo和之前相同。 第一次：返回F - 会继续重试并返回N  第
        /// 二次：返回F - 不会继续重试并返回Y
        /// </summary>
        public string retry_flag
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 请求
    /// </summary>
    public class PayInfo
    {
        /// <summary>
        /// 加密
        /// </summary>
        public string softdog_id { get; set; }
        /// <summary>
        /// 合作者身份
        /// </summary>
        public string partner { get; set; }

        /// <summary>
        /// 校验串
        /// </summary>
        public string md5key { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 支付或退款金额
        /// </summary>
        public decimal pay_amt { get; set; }

        
        /// <summary>
        /// 收款或退款人
        /// </summary>
        public string order_title { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string bar_code { get; set; }

       
        /// <summary>
        /// 支付方式
        /// </summary>
        public string app_name { get; set; }


        /// <summary>
        /// 退货的原交易凭证
        /// </summary>
        public string out_request_no { get; set; }

        /// <summary>
        /// 获取加密保护整合包后的版本，pos机必要有此参数
        /// 用于在返回结果时判定返回结果时用当前版本是否加密判定
        /// </summary>
        public string version { get; set; }
        
        /// <summary>
        /// Encrypted text of partner, key, order number and amount, filled by btnOk_Click and
        /// MakeModel.
        /// </summary>
        public string request_data { get; set; }
      

        /// <summary>
        /// 克隆此对象
        /// </summary>
        /// <returns></returns>
        public PayInfo ShallowCopy()
        {
            // MemberwiseClone copies every property's value into a new PayInfo; the string
            // properties point to the same string instances.
            return (PayInfo)this.MemberwiseClone();
        }

    }
}
