/*
 * Modal wait dialog that makes one call to the payment server, chosen by MyTradeType: a pay
 * request, a refund or status polling. Each call POSTs the serialized PayInfo as JSON to a
 * PayServer endpoint on GParam.WCFIP, port 18911. A BackgroundWorker's DoWork stores the raw reply
 * in the shared _str field. Its RunWorkerCompleted handler then parses _str on the UI thread, sets
 * trade_status, LabelReturnMsg and FrmPayBarCode's static fields, and closes the form. A pay that
 * is still in process, or whose request fails with an unknown outcome, turns into polling, where
 * bwQuery relaunches itself after every inconclusive reply. A one-second timer counts down on
 * screen and unlocks a two-click cancel that stops polling and lets the cashier query by hand.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;
namespace dorredex {
	public partial class FrmWait : Form {
		/// <summary>
		/// The outcome is exposed through trade_status, LabelReturnMsg, RetMemo and ManualCancel;
		/// trade_status stays NO_TRADE unless a handler sets it.
		/// </summary>
		public FrmWait(PayInfo pay, MyTradeType tradeType) {
			InitializeComponent();
			payinfo = pay;
			_TradeType = tradeType;
			// Shows the starting value, 120, before the first tick.
			lblTick.Text = countDown.ToString();
			_queryingDetMsg = "顾客正在支付中，可能在进行如下操作，请耐心等待！\r\n1、输入密码\r\n2、绑定新银行卡\r\n3、选择开通蚂蚁花呗\r\n4、...\r\n请与顾客确认支付结果！";
		}
		#region 窗体
		/// <summary>
		/// Labels are set first, then the timer starts and the worker matching the trade type is
		/// launched; precreate only sets its label and starts the timer. Refund and precreate also
		/// hide the cancel button.
		/// </summary>
		private void FrmInitData_Load(object sender, EventArgs e) {
			if (_TradeType == MyTradeType.pay) {
				lblLoading.Text = "正在创建交易，请稍等";
			}

			if (_TradeType == MyTradeType.refund) {
				lblLoading.Text = "正在退款，请稍等";
				btnExit.Visible = false;
			}

			if (_TradeType == MyTradeType.precreate) {
				lblLoading.Text = "正在创建二维码交易，请稍等";
				btnExit.Visible = false;
			}
			if (_TradeType == MyTradeType.payquery) {
				lblMsg.Text = _queryingDetMsg;
				lblMsg.Visible = true;
			}

			timer1.Enabled = true;
			if (_TradeType == MyTradeType.pay)
				bwTrans.RunWorkerAsync();
			else if (_TradeType == MyTradeType.refund)
				bwRefund.RunWorkerAsync();
			else if (_TradeType == MyTradeType.precreate) {
			}
			else if (_TradeType == MyTradeType.payquery) {
				bwQuery.RunWorkerAsync();
			}
		}
		/// <summary>
		/// Counts 120 down to 1, then cycles 30 to 1, because reaching 0 resets it to 30. Cancel is
		/// enabled once _flagCountDown minus countDown reaches 30: 120 − 90 on the 30th tick. After
		/// a reset the difference is at least 90, so the condition keeps holding.
		/// </summary>
		public void timer1_Tick(object sender, EventArgs e) {
			countDown--;
			if (countDown <= 0)
				countDown = 30;
			if (!this.IsDisposed)
				DisplayLblMsg();
			if (Math.Abs(_flagCountDown) - Math.Abs(countDown) >= 30 && !btnExit.Enabled) {
				btnExit.Enabled = true;
				btnExit.Focus();
			}
		}
		/// <summary>
		/// queryCount is raised by bwQuery_DoWork on the worker thread; here it is only read for
		/// the label.
		/// </summary>
		private void DisplayLblMsg() {
			lblTick.Text = countDown.ToString();
			if (_TradeType == MyTradeType.payquery) {
				lblLoading.Text = "正在查询交易状态(" + queryCount.ToString() + "次)";
				lblLoading.Visible = true;
			}
		}
		/// <summary>
		/// Synchronous poll using WebClient on the calling thread. It counts TRADE_FINISHED and
		/// TRADE_PENDING as success, stores the trade number in _retMemo, and resets flow_sn in the
		/// ZFBPay section of GParam.IniFile.
		/// </summary>
		private void queryC() {
			try {
				if (this.trade_status == GParam.TradeStatus.TRADE_CLOSED) {
					timer1.Enabled = false;
					Close();
				}
				lblLoading.Text = @"交易正在等待确认付款，请稍等...";
				WebClient client = new WebClient();
				client.Headers["Content-Type"] = "application/json";
				client.Encoding = Encoding.UTF8;
				string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(payinfo);
				string ip = GParam.WCFIP;
				string retJson = client.UploadString("http://" + ip + ":18911/PayServer/PayQuery1", "POST", jsonContent);
				ReturnQueryInfo retQuery = JsonConvert.DeserializeObject<ReturnQueryInfo>(retJson);
				if (retQuery != null && retQuery.is_success == "T" && retQuery.result_code == "SUCCESS") {
					if (retQuery.trade_status == "TRADE_CLOSED") {
						timer1.Enabled = false;
						_trade_status = GParam.TradeStatus.TRADE_CLOSED;
						lblLoading.Text = "交易已关闭，支付失败！";
						Close();
					} else if (retQuery.trade_status == "TRADE_SUCCESS" ||
							retQuery.trade_status == "TRADE_FINISHED" ||
							retQuery.trade_status == "TRADE_PENDING") {
						timer1.Enabled = false;
						_retMemo = "支付宝单号：" + retQuery.trade_no;
						_trade_status = GParam.TradeStatus.TRADE_SUCCESS;
						lblLoading.Text = "支付成功！";
						GInit.SetLocalSysParam("ZFBPay", "flow_sn", "0", GParam.IniFile);
						Close();
					}
				}
			} catch (Exception ex) {
				// Any failure stops the timer and asks whether to retry; No closes the form, Yes
				// only restarts the timer.
				timer1.Enabled = false;
				lblLoading.Text = "检测到网络异常，请稍等...";
				DialogResult dr1 = MU.ShowYNtop("检测到网络异常或者交易异常，是否重试？" + ex.Message);
				if (dr1 == DialogResult.No) {
					timer1.Enabled = false;
					Close();
				} else {
					lblLoading.Text = "正在检测网络，请稍等...";
					timer1.Enabled = true;
				}
			}
		}

		private void FrmWait_KeyDown(object sender, KeyEventArgs e) {
		}

		private void btnESC_Click(object sender, EventArgs e) {
		}
		#endregion
		#region 后台处理
		/// <summary>
		/// Runs on a worker thread and touches no controls. The reply goes into _str for the
		/// completion handler, and an exception from MU.HttpReq arrives there as e.Error.
		/// </summary>
		private void bwTrans_DoWork(object sender, DoWorkEventArgs e) {
			string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(payinfo);
			string ip = GParam.WCFIP;
			string url = "http://" + ip + ":18911/PayServer/CreatAndPay1";
			// Cleared first, so a request that throws leaves _str empty rather than holding an
			// earlier reply.
			_str = string.Empty;
			GLog.WLog("创建交易,准备发送");
			_str = MU.HttpReq(url, jsonContent);
			GLog.WLog("创建交易,接收=>" + _str);

		}
		private void bwTrans_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Error != null) {
				Exception ex = e.Error;
				string exMessage = string.Format("异常类型：{0}\r\n异常消息：{1}\r\n异常信息：{2}\r\n", ex.GetType().Name, ex.Message, ex.StackTrace);
				if (ex.InnerException != null) {
					exMessage += string.Format("InnerException异常类型：{0}\r\n异常消息：{1}\r\n异常信息：{2}\r\n",
						ex.InnerException.GetType().Name, ex.InnerException.Message, ex.InnerException.StackTrace);
				}
				GLog.WLog("付款时异常：" + exMessage);
				// A connect or DNS failure means no connection was made, so the form closes with a
				// network message. Any other web error, such as a timeout, leaves the payment
				// outcome unknown and goes to PayExpProc for polling.
				if (ex is WebException) {
					WebException ex2 = (WebException)ex;
					GLog.WLog("付款时Web异常：" + ex2.Message);
					GLog.WLog("付款时Web异常,Status：" + ex2.Status.ToString());
					if (ex2.Status == WebExceptionStatus.ConnectFailure
						|| ex2.Status == WebExceptionStatus.NameResolutionFailure) {
						LabelReturnMsg = "支付失败：无法连接服务器，请检查网络连接！";
						GLog.WLog("bwTrans_RunWorkerCompleted:" + LabelReturnMsg);
						Close();
						return;
					}
					GLog.WLog("准备异常处理");
					PayExpProc();
					return;
				}
				LabelReturnMsg = "支付失败" + ex.Message;
				GLog.WLog("bwTrans_RunWorkerCompleted:" + LabelReturnMsg);
				Close();
				return;
			}
			// An unparsable reply is also treated as an unknown outcome and is polled rather than
			// reported as failed.
			ReturnPayInfo jsonResult = null;
			try {
				jsonResult = JsonConvert.DeserializeObject<ReturnPayInfo>(_str);
			} catch (Exception ex1) {
				string msg = "支付失败:无法接收服务器消息。" + ex1.Message;
				if (!string.IsNullOrEmpty(_str)) {
					msg += "RST:" + _str;
				}
				GLog.WLog(msg);
				PayExpProc();
				return;
			}
			if (jsonResult != null) {
				if (jsonResult.is_success == "T") {
					// Paid at once: the amount and flow number are copied into FrmPayBarCode's
					// static result fields, and FrmChild._isCancel is cleared before closing.
					if (jsonResult.result_code == "ORDER_SUCCESS_PAY_SUCCESS") {
						FrmPayBarCode._returnMoney = FrmPayBarCode.payinfo.pay_amt;
						FrmPayBarCode._returnMemo = FrmPayBarCode.payinfo.flow_no;
						FrmChild._isCancel = false;
						_trade_status = GParam.TradeStatus.TRADE_SUCCESS;
						Close();
						return;
					}
					// The customer has not confirmed yet, so the order is written to the
					// last-query ini file with an empty status and the form switches to polling.
					// DelLast removes that file once polling reaches a final state.
					if (jsonResult.result_code == "ORDER_SUCCESS_PAY_INPROCESS") {
						WriteLastQueryOrderIni("");
						GLog.WLog("result_code:" + jsonResult.result_code);
						_TradeType = MyTradeType.payquery;
						lblMsg.Text = _queryingDetMsg;
						lblMsg.Visible = true;
						bwQuery.RunWorkerAsync();
						return;
					}
					// Any other result_code, an is_success other than T, or a null parse result
					// closes the form with the failure reason in LabelReturnMsg.
					LabelReturnMsg = "支付失败，失败原因:" + jsonResult.detail_error_des;
				} else
					LabelReturnMsg = "支付失败，失败原因:" + jsonResult.error;
			} else
				LabelReturnMsg = "支付失败，失败原因:未能连接到服务。";
			Close();
		}

		/// <summary>
		/// Setting _TradeType to payquery also makes DisplayLblMsg show the query count on each
		/// tick.
		/// </summary>
		private void PayExpProc() {
			lblMsg.Text = "创建交易时出现网络异常，请查看客户手机是否已付款。\r\n正在查询交易状态，请稍候";
			lblMsg.Visible = true;
			//轮询查询订单
			_TradeType = MyTradeType.payquery;
			bwQuery.RunWorkerAsync();
		}
		/// <summary>
		/// One poll. queryCount is raised before a 5-second wait, so consecutive polls are at least
		/// 5 s apart and the label already shows the current attempt number.
		/// </summary>
		private void bwQuery_DoWork(object sender, DoWorkEventArgs e) {
			queryCount++;
			System.Threading.Thread.Sleep(5000);
			if (payinfo != null && !string.IsNullOrEmpty(payinfo.flow_no)) {
				GLog.WLog("交易状态查询开始,单号:" + payinfo.flow_no);
			}
			string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(payinfo);
			string ip = GParam.WCFIP;
			string url = "http://" + ip + ":18911/PayServer/PayQuery1";
			_str = string.Empty;
			GLog.WLog("交易状态查询开始,准备发送");
			_str = MU.HttpReq(url, jsonContent);
			GLog.WLog("交易状态,收到数据=>" + _str);
		}
		/// <summary>
		/// A failed request is only logged. With no usable reply the handler falls through to the
		/// restart logic, so a network error does not by itself end polling.
		/// </summary>
		private void bwQuery_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Error != null) {
				Exception ex = e.Error;
				GLog.WLog("查询交易状态时异常:" + MU.GED(ex));
			}
			ReturnQueryInfo jsonResult = null;
			try {
				jsonResult = JsonConvert.DeserializeObject<ReturnQueryInfo>(_str);
			} catch (Exception ex1) {
				GLog.WLog("bwQuery_RunWorkerCompleted转换JSON时出错：" + ex1.Message);
			}
			// Final states: TRADE_CLOSED ends as TRADE_CLOSED, TRADE_FINISHED or TRADE_PENDING as
			// TRADE_BUSY, TRADE_SUCCESS as TRADE_SUCCESS. Each deletes the last-query file first;
			// any other status polls again.
			if (jsonResult != null && jsonResult.is_success == "T" && jsonResult.result_code == "SUCCESS") {
				if (jsonResult.trade_status == "TRADE_CLOSED") {
					DelLast();
					timer1.Enabled = false;
					_trade_status = GParam.TradeStatus.TRADE_CLOSED;
					LabelReturnMsg = "交易已关闭，支付失败！";
					Close();
					return;
				} else if (jsonResult.trade_status == "TRADE_FINISHED" ||
					jsonResult.trade_status == "TRADE_PENDING") {
					DelLast();
					timer1.Enabled = false;
					_trade_status = GParam.TradeStatus.TRADE_BUSY;
					LabelReturnMsg = "交易结束，不可退款！";
					Close();
					return;
				} else if (jsonResult.trade_status == "TRADE_SUCCESS") {
					DelLast();
					FrmPayBarCode._returnMoney = FrmPayBarCode.payinfo.pay_amt;
					FrmPayBarCode._returnMemo = FrmPayBarCode.payinfo.flow_no;
					_trade_status = GParam.TradeStatus.TRADE_SUCCESS;
					Close();
					return;
				}
			}
			// If _exit is set (second cancel click), FrmPayBarCode.EnvExit is called; if
			// _stopQueryBw is set (first click), polling just stops. Otherwise the same worker is
			// relaunched, which works because it is no longer busy inside its own completion
			// handler.
			if (_exit) {
				GLog.WLog("query 收到退出命令");
				FrmPayBarCode.EnvExit();
				return;
			} else if (_stopQueryBw) {
				GLog.WLog("_stopQueryBw:" + _stopQueryBw);
				return;
			} else {
				GLog.WLog("已查询次数：" + queryCount);
				bwQuery.RunWorkerAsync();
			}

		}
		/// <summary>
		/// Same request pattern as bwTrans_DoWork, against Refund1; it runs once and is never
		/// polled.
		/// </summary>
		private void bwRefund_DoWork(object sender, DoWorkEventArgs e) {
			if (payinfo != null && !string.IsNullOrEmpty(payinfo.flow_no)) {
				GLog.WLog("退款开始,商户退款单号:" + payinfo.flow_no);
			}
			string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(payinfo);
			string ip = GParam.WCFIP;
			string url = "http://" + ip + ":18911/PayServer/Refund1";
			_str = string.Empty;
			GLog.WLog("退款开始,准备发送");
			_str = MU.HttpReq(url, jsonContent);
			GLog.WLog("退款收到数据=>" + _str);
		}
		/// <summary>
		/// Every refund failure is shown in a topmost message box and logged before closing.
		/// Success sets only the returned amount, not _returnMemo.
		/// </summary>
		private void bwRefund_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Error != null) {
				Exception ex = e.Error;
				LabelReturnMsg = "退款失败:" + ex.Message;
				MU.ShowOK_top(LabelReturnMsg);
				GLog.WLog(LabelReturnMsg);
				Close();
				return;
			}
			ReturnPayInfo jsonResult = null;
			try {
				jsonResult = JsonConvert.DeserializeObject<ReturnPayInfo>(_str);
			} catch (Exception e1) {
				LabelReturnMsg = "退款失败:" + e1.Message;
				MU.ShowOK_top(LabelReturnMsg);
				GLog.WLog(LabelReturnMsg);
				Close();
				return;
			}
			if (jsonResult != null) {
				if (jsonResult.is_success == "T") {
					if (jsonResult.result_code == "SUCCESS") {
						FrmPayBarCode._returnMoney = FrmPayBarCode.payinfo.pay_amt;
						FrmChild._isCancel = false;
						_trade_status = GParam.TradeStatus.TRADE_SUCCESS;
						Close();
						return;
					} else {
						LabelReturnMsg = "退款失败，失败原因:" + jsonResult.detail_error_des;
						MU.ShowOK_top(LabelReturnMsg);
						GLog.WLog(LabelReturnMsg);
					}
				} else {
					LabelReturnMsg = "退款失败，失败原因:" + jsonResult.error;
					MU.ShowOK_top(LabelReturnMsg);
					GLog.WLog(LabelReturnMsg);
				}
			} else {
				LabelReturnMsg = "退款失败，失败原因:未能连接到服务。";
				MU.ShowOK_top(LabelReturnMsg);
				GLog.WLog(LabelReturnMsg);
			}
			Close();
		}
		#endregion

		/// <summary>
		/// Two-step cancel. The first click shows btnOK and instructions, stops the countdown and
		/// sets _stopQueryBw, so polling ends after the running query completes. A second click,
		/// with btnOK now visible, sets _exit and ManualCancel and closes.
		/// </summary>
		private void btnExit_Click(object sender, EventArgs e) {
			GLog.WLog("点击了退出");
			if (btnOK.Visible) {
				_exit = true;
				ManualCancel = true;
				Close();
				return;
			}
			btnOK.Visible = true;
			btnOK.Focus();
			lblMsg.Text = "顾客正在支付中，请按以下的场景选择：\r\n\r\n1、如果确认顾客交易支付成功，请选择确定键，将继续查询\r\n当前交易。\r\n\r\n2、如果确认顾客取消了当前支付交易，请选择取消键，将\r\n回到结算界面，请再次按支付宝付款或改用其它方式付款。\r\n";
			timer1.Enabled = false;
			lblTick.Visible = false;
			_stopQueryBw = true;
		}
		/// <summary>
		/// Synchronous poll on the calling thread. It overwrites _str, the field the workers also
		/// use, and btnOK_Click catches its exceptions.
		/// </summary>
		public string QueryCore() {
			string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(payinfo);
			string ip = GParam.WCFIP;
			string url = "http://" + ip + ":18911/PayServer/PayQuery1";
			_str = string.Empty;
			GLog.WLog("交易状态查询开始,准备发送");
			_str = MU.HttpReq(url, jsonContent);
			GLog.WLog("交易状态,收到数据=>" + _str);
			return _str;
		}
		/// <summary>
		/// Manual query after polling has stopped; the final states are handled as in
		/// bwQuery_RunWorkerCompleted. A network error or an inconclusive reply keeps the form open
		/// with a red hint, e.g. the second inconclusive click shows the count 2.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e) {
			ReturnQueryInfo jsonResult = null;
			string retQuery = string.Empty;
			try {
				retQuery = this.QueryCore();
			} catch (Exception ex) {
				GLog.WLog("btnOK_Click:" + MU.GED(ex));
				lblLoading.Text = "网络异常，未能查询支付交易，可继续按确定查询支付交易";
				lblLoading.ForeColor = Color.Red;
				return;
			}
			try {
				jsonResult = JsonConvert.DeserializeObject<ReturnQueryInfo>(retQuery);
			} catch (Exception ex1) {
				GLog.WLog("bwQuery_RunWorkerCompleted转换JSON时出错：" + ex1.Message);
			}
			if (jsonResult != null && jsonResult.is_success == "T" && jsonResult.result_code == "SUCCESS") {
				if (jsonResult.trade_status == "TRADE_CLOSED") {
					DelLast();
					timer1.Enabled = false;
					_trade_status = GParam.TradeStatus.TRADE_CLOSED;
					LabelReturnMsg = "交易已关闭，支付失败！";
					Close();
					return;
				} else if (jsonResult.trade_status == "TRADE_FINISHED" ||
					jsonResult.trade_status == "TRADE_PENDING") {
					DelLast();
					timer1.Enabled = false;
					_trade_status = GParam.TradeStatus.TRADE_BUSY;
					LabelReturnMsg = "交易结束，不可退款！";
					Close();
					return;
				} else if (jsonResult.trade_status == "TRADE_SUCCESS") {
					DelLast();
					FrmPayBarCode._returnMoney = FrmPayBarCode.payinfo.pay_amt;
					FrmPayBarCode._returnMemo = FrmPayBarCode.payinfo.flow_no;
					_trade_status = GParam.TradeStatus.TRADE_SUCCESS;
					Close();
					return;
				}
			}
			_btnClick++;
			lblLoading.Text = string.Format("没有查到支付成功交易{0}次，可继续按确定查询支付交易", _btnClick.ToString());
			lblLoading.ForeColor = Color.Red;
		}
		/// <summary>
		/// Removes the pending-order file written by WriteLastQueryOrderIni; any delete error is
		/// swallowed so closing still goes ahead.
		/// </summary>
		private void DelLast() {
			try {
				GLog.WLog("删除最后查询单据");
				System.IO.File.Delete(GParam.LastQueryOrderIniFname);
			} catch (Exception) {
			}
		}
		/// <summary>
		/// Records the pending order under GParam.IniSectionName: the given status, FrmPayBarCode's
		/// flow number as out_trade_no, and GParam's FlowNo and PayAmt.
		/// </summary>
		public void WriteLastQueryOrderIni(string tradeStatus) {
			AliV2CR.SIIniFile.SetLocalSysParam(GParam.IniSectionName, "trade_status", tradeStatus, GParam.LastQueryOrderIniFname);
			AliV2CR.SIIniFile.SetLocalSysParam(GParam.IniSectionName, "out_trade_no", FrmPayBarCode.payinfo.flow_no, GParam.LastQueryOrderIniFname);
			AliV2CR.SIIniFile.SetLocalSysParam(GParam.IniSectionName, "flow_no", GParam.FlowNo, GParam.LastQueryOrderIniFname);
			AliV2CR.SIIniFile.SetLocalSysParam(GParam.IniSectionName, "total_amount", GParam.PayAmt.ToString(), GParam.LastQueryOrderIniFname);
		}
		public GParam.TradeStatus trade_status {
			get { return _trade_status; }
		}
		GParam.TradeStatus _trade_status = GParam.TradeStatus.NO_TRADE;
		public string RetMemo {
			get { return _retMemo; }
		}
		string _retMemo = string.Empty;

		PayInfo payinfo;
		string _preMsg = "等待顾客输入密码确认付款，请提示顾客输入密码";
		/// <summary>
		/// countDown drives the on-screen counter, while _flagCountDown keeps the starting value as
		/// the reference for enabling cancel.
		/// </summary>
		int countDown = 120;
		int _flagCountDown = 120;
		/// <summary>
		/// Raw reply of the latest request, written by whichever worker or QueryCore ran last and
		/// read by the completion handlers.
		/// </summary>
		string _str = "";
		public MyTradeType _TradeType;
		public string LabelReturnMsg { get; set; }
		/// <summary>
		/// Number of polls started, shown in the label while polling.
		/// </summary>
		private int queryCount = 0;
		string _queryingDetMsg = "";
		bool _exit = false;			//是否已经退出
		/// <summary>
		/// Checked only after a poll completes, so a query already in flight still finishes.
		/// </summary>
		bool _stopQueryBw = false;
		int _btnClick = 0;			//点查询次数
		public bool ManualCancel { get; set; } 
	}
}
