/*
 * Process-wide static settings shared by the forms. They hold the pay server host, from which
 * FrmWait builds its URLs on port 18911, the window title, ini file names and section, and the
 * current order's flow number and amount. Every member is a plain field or property without
 * validation, holding whatever was last assigned.
 */
using System.Runtime.CompilerServices;
namespace dorredex {
	public static class GParam {
		public static string WCFIP {
			get { return _WCFIP; }
			set { _WCFIP = value; }
		}
		private static string _WCFIP = "";
		public static string UserPID {
			get { return _UserPID; }
			set { _UserPID = value; }
		}
		private static string _UserPID = string.Empty;
		public static string MD5Key {
			get { return _MD5Key; }
			set { _MD5Key = value; }
		}
		private static string _MD5Key = string.Empty;
		/// <summary>
		/// Defaults to one "0" entry, so InArgs[0] can be read even if nothing was assigned.
		/// </summary>
		public static string[] InArgs = new string[] { "0" };
		public static string AppName {
			get { return _AppName; }
			set { _AppName = value; }
		}
		static string _AppName = "";
		public static string Cus_Name {
			get { return _cusName; }
			set { _cusName = value; }
		}
		static string _cusName = "";
		public static bool IsDemo {
			get { return _isDemo; }
			set { _isDemo = value; }
		}
		static bool _isDemo = false;
		public static string LockNo {
			get { return _lockNo; }
			set { _lockNo = value; }
		}
		static string _lockNo = string.Empty;
		public static string IniFile {
			get { return _IniFile; }
			set { _IniFile = value; }
		}
		static string _IniFile = "";
		public static string ErrMsg {
			get { return _ErrMsg; }
			set { _ErrMsg = value; }
		}
		static string _ErrMsg = "";
		public static string PosOpStateStr {
			get { return _PosOpStateStr; }
			set { _PosOpStateStr = value; }
		}
		static string _PosOpStateStr = string.Empty;
		public static string BranchNo {
			get { return _BranchNo; }
			set { _BranchNo = value; }
		}
		/// <summary>
		/// FlowNo and PayAmt are written to the last-query ini file as flow_no and total_amount.
		/// </summary>
		public static string FlowNo {
			get { return _FlowNo; }
			set { _FlowNo = value; }
		}
		public static decimal PayAmt {
			get { return _PayAmt; }
			set { _PayAmt = value; }
		}
		public static string AliFlowNo {
			get { return _AliFlowNo; }
			set { _AliFlowNo = value; }
		}
		static string _BranchNo = string.Empty;
		static string _FlowNo = string.Empty;
		static decimal _PayAmt = 0;
		static string _AliFlowNo = string.Empty;
		public static int httpTimeOut = 30;
		/// <summary>
		/// Full path that FrmWait writes and deletes. It has no initializer, so it stays null until
		/// assigned, while LastQueryOrderIni holds only a bare file name.
		/// </summary>
		public static string LastQueryOrderIniFname { get; set; }
		public static string LastQueryOrderIni = "Ali1LastQueryOrder.ini";
		public static string IniSectionName = "DorreDex";
		public static string _payWayName = "支付宝";
		public enum PosOpState {
			PAY,
			RET
		}
		/// <summary>
		///  交易状态枚举型；
		/// WAIT_BUYER_PAY：交易已创建，等待买家来付款；
		///	TRADE_CLOSED：交易已关闭；
		///	TRADE_SUCCESS：交易已支付。
		///	NO_TRADE:未发送到平台
		///	except:请求错误
		///	busy:不可退款状态
		/// </summary>
		public enum TradeStatus {
			/// <summary>
			/// FrmWait's polling maps server trade_status strings onto these values, turning
			/// TRADE_FINISHED and TRADE_PENDING into TRADE_BUSY.
			/// </summary>
			WAIT_BUYER_PAY,
			TRADE_CLOSED,
			TRADE_SUCCESS,
			NO_TRADE,
			TRADE_EXCEPT,
			TRADE_BUSY
		}
	}
}
