/*
 * Base child dialog whose Cancel button sets the static trade-cancelled flag, which every form
 * shares, and then closes the dialog.
 */
using System;
using System.Windows.Forms;

namespace dorredex {
	public partial class FrmChild : FrmBase {
		/// <summary>
		/// 交易是否取消，交易成功前一直为true
		/// </summary>
		public static bool _isCancel = true;

		public FrmChild() {
			InitializeComponent();
		}

		protected void btnEsc_Click(object sender, EventArgs e) {
			_isCancel = true;
			this.Close();
		}
	}
}
