/*
 * xUnit tests of how the pay form follows up a sale the pay service has not finished. They cover
 * polling until the buyer confirms or closes, cancelling the wait, reading a trade's state with
 * BarCodeQuery, closing a trade with BarCodeCancel, and resuming from the last-query file an
 * earlier run left. Most drive the form through Till, then check the PayFlag, ReturnMoney and
 * ReturnMemo values read back after the run.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using dorredex;
using Xunit;

namespace dorredex.Tests
{
    public class QueryTests
    {
        [Fact]
        public void Polling_BuyerConfirms_WritesPayFlag1AndRemovesTheLastQueryFile()
        {
            // At 150.00 the sale is left waiting for the buyer, so the form starts polling. The
            // 12.50 sale in SaleTests is paid straight away.
            Till.Start("PayAmt=150.00");
            string code = Till.NewPayCode();
            Till.Run(form =>
            {
                Till.Scan(form, code);
                // The buyer acts only after polling has begun, so the payment reaches the form
                // through a query reply rather than the first order reply.
                Till.WaitForPolling();
                Till.Buyer("Pay", code);
            });
            Assert.Equal("1", Till.Read("PayFlag"));
            Assert.Equal("150.00", Till.Read("ReturnMoney"));
            // The expected memo is the digits 00000001, 0001 and 100001, which StartTests finds as
            // LockNo, BranchNo and FlowNo, run together and followed by five more digits.
            Assert.Matches("^000000010001100001[0-9]{5}$", Till.Read("ReturnMemo"));
            // Once the trade has finished, the last-query file must be gone.
            Assert.False(File.Exists(Till.LastQueryFile));
        }

        [Fact]
        public void Polling_BuyerCloses_ShowsTheTradeClosed()
        {
            Till.Start("PayAmt=150.00");
            string code = Till.NewPayCode();
            Till.Run(form =>
            {
                Till.Scan(form, code);
                Till.WaitForPolling();
                Till.Buyer("Close", code);
                // A closed trade gives a failure message and leaves the form open until Exit is
                // clicked. The run then ends with PayFlag 0.
                Assert.Equal("交易已关闭，支付失败！", Till.Message(form));
                Till.ClickExit(form);
            });
            Assert.Equal("0", Till.Read("PayFlag"));
        }

        [Fact]
        public void Polling_CancelPressedTwice_ClosesTheWaitFormAndEndsWithPayFlag0()
        {
            Till.Start("PayAmt=150.00");
            FrmWait wait = null;
            Till.Run(form =>
            {
                Till.Scan(form, Till.NewPayCode());
                Till.WaitForPolling();
                wait = Till.Get(form, () => Application.OpenForms.OfType<FrmWait>().Single());
                Control cancel = Till.Get(form, () => wait.Controls.Find("btnExit", true)[0]);
                // Waits up to 400 × 100 ms, or 40 s, for the wait form's cancel button to become
                // enabled.
                for (int i = 0; i < 400 && !Till.Get(form, () => cancel.Enabled); i++)
                    Thread.Sleep(100);
                // The test presses cancel twice: once while a query is running, and again after it
                // ends, which closes the wait form.
                Till.Click(form, cancel);
                Thread.Sleep(6000); // the query in flight ends after its 5 s pause and polls no more
                Till.Click(form, cancel);
            });
            // A manual cancel sets ManualCancel and returns no money.
            Assert.True(wait.ManualCancel);
            Assert.Equal("0", Till.Read("PayFlag"));
            Assert.Equal("0.00", Till.Read("ReturnMoney"));
        }

        [Fact]
        public void Polling_TradeFinished_ShowsItCannotBeRefunded()
        {
            Till.StartWith(new[] { "127.0.0.3", Till.Partner, Till.Key, "00000001" });
            using (Till.Fake("http://127.0.0.3:18911/", path => path.EndsWith("CreatAndPay1")
                ? "{\"is_success\":\"T\",\"result_code\":\"ORDER_SUCCESS_PAY_INPROCESS\"}"
                : "{\"is_success\":\"T\",\"result_code\":\"SUCCESS\",\"trade_status\":\"TRADE_FINISHED\"}"))
            {
                Till.Run(form =>
                {
                    Till.Scan(form, Till.PayCode);
                    Assert.Equal("交易结束，不可退款！", Till.Message(form));
                    Till.ClickExit(form);
                });
            }
        }

        [Fact]
        public void BarCodeQuery_IsTrueOnlyForAPaidTrade()
        {
            Till.Start();
            string paid = Till.NewFlowNo(), waiting = Till.NewFlowNo() + "W", closed = Till.NewFlowNo() + "C";
            // The 12.50 trade is paid at once, while the two 150 trades wait, each with its own
            // pay code. The third is then cancelled, so the three cover paid, waiting and closed.
            string tradeNo = Till.Post("CreatAndPay1", Till.Request(paid, 12.50m)).trade_no;
            Till.Post("CreatAndPay1", Till.Request(waiting, 150m, Till.NewPayCode()));
            Till.Post("CreatAndPay1", Till.Request(closed, 150m, Till.NewPayCode()));
            Till.Post("Cancel1", Till.Request(closed, 150m));
            FrmPayBarCode form = Till.OnUi(() => new FrmPayBarCode(GParam.PayAmt, GParam.FlowNo));

            // Only the paid trade gives true, and the call also sets ReturnMemo to the trade_no
            // returned when that trade was created.
            Assert.True(Till.OnUi(() => form.BarCodeQuery(Till.Request(paid, 12.50m))));
            Assert.Equal(tradeNo, form.ReturnMemo);
            Assert.False(Till.OnUi(() => form.BarCodeQuery(Till.Request(waiting, 150m))));
            Assert.False(Till.OnUi(() => form.BarCodeQuery(Till.Request(closed, 150m))));
            // An unknown flow number gives false rather than throwing.
            Assert.False(Till.OnUi(() => form.BarCodeQuery(Till.Request(Till.NewFlowNo(), 1m))));
            GParam.WCFIP = "127.0.0.3";
            using (Till.Fake("http://127.0.0.3:18911/", path => "{\"is_success\":\"T\",\"result_code\":\"SUCCESS\",\"trade_status\":\"TRADE_PENDING\"}"))
            {
                Assert.False(Till.OnUi(() => form.BarCodeQuery(Till.Request(paid, 12.50m))));
            }
        }

        [Fact]
        public void BarCodeCancel_ClosesAWaitingTrade()
        {
            Till.Start();
            string flowNo = Till.NewFlowNo();
            Till.Post("CreatAndPay1", Till.Request(flowNo, 150m, Till.NewPayCode()));
            FrmPayBarCode form = Till.OnUi(() => new FrmPayBarCode(GParam.PayAmt, GParam.FlowNo));
            // BarCodeCancel returns true, and a later PayQuery1 reads the trade as TRADE_CLOSED.
            Assert.True(Till.OnUi(() => form.BarCodeCancel(Till.Request(flowNo, 150m))));
            Assert.Equal("TRADE_CLOSED", Till.Post("PayQuery1", Till.Request(flowNo, 150m)).trade_status);
        }

        [Fact]
        public void Resume_SameFlowNoAndAmount_QueriesTheUnfinishedTradeAndFinishesIt()
        {
            string flowNo = Till.NewFlowNo();
            Till.Post("CreatAndPay1", Till.Request(flowNo, 12.50m));
            Till.Start("PayAmt=12.50");
            // The trade already exists. The file names it with flow_no 100001 and total 12.50,
            // matching the FlowNo that StartTests reads and this run's PayAmt.
            WriteLastQuery(flowNo, "100001", "12.50");
            int boxes;
            // No form action is given. The one expected message box is answered Yes, and the
            // earlier trade is then finished without any scan, leaving its out_trade_no in
            // ReturnMemo.
            Till.Run(null, DialogResult.Yes, out boxes);
            Assert.Equal(1, boxes);
            Assert.Equal("1", Till.Read("PayFlag"));
            Assert.Equal(flowNo, Till.Read("ReturnMemo"));
            Assert.Equal("12.50", Till.Read("ReturnMoney"));
            Assert.False(File.Exists(Till.LastQueryFile));
        }

        [Fact]
        public void Resume_OtherFlowNo_DeletesTheFileAndStartsANewSale()
        {
            Till.Start("PayAmt=12.50");
            // Flow number 999999 differs from this run's 100001. So no box is expected, the file
            // is deleted, and the form opens for a new sale, which Exit then closes.
            WriteLastQuery(Till.NewFlowNo(), "999999", "12.50");
            int boxes;
            Till.Run(form => Till.ClickExit(form), DialogResult.Yes, out boxes);
            Assert.Equal(0, boxes);
            Assert.False(File.Exists(Till.LastQueryFile));
        }

        /// <summary>
        /// Writes out_trade_no, flow_no and total_amount into the DorreDex section of the
        /// last-query file, which the Resume tests expect the form to read at start.
        /// </summary>
        private static void WriteLastQuery(string outTradeNo, string flowNo, string amount)
        {
            AliV2CR.SIIniFile.SetLocalSysParam("DorreDex", "out_trade_no", outTradeNo, Till.LastQueryFile);
            AliV2CR.SIIniFile.SetLocalSysParam("DorreDex", "flow_no", flowNo, Till.LastQueryFile);
            AliV2CR.SIIniFile.SetLocalSysParam("DorreDex", "total_amount", amount, Till.LastQueryFile);
        }
    }
}
