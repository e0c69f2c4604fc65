/*
 * Refund tests. With PosOpState=0 and AliFlowNo naming an earlier sale, the run refunds PayAmt
 * with no scan. It ends with PayFlag 1, or with one failure box and PayFlag 0.
 */
using System.Windows.Forms;
using dorredex;
using Xunit;

namespace dorredex.Tests
{
    public class RefundTests
    {
        [Fact]
        public void Refund_OfASale_WritesPayFlag1AndTheStandInRecordsIt()
        {
            string flowNo = Till.NewFlowNo();
            Till.Post("CreatAndPay1", Till.Request(flowNo, 12.50m));
            Till.Start("PosOpState=0", "AliFlowNo=" + flowNo, "PayAmt=12.50");
            Till.Run(null);
            Assert.Equal("1", Till.Read("PayFlag"));
            Assert.Equal("12.50", Till.Read("ReturnMoney"));
            // A further 0.01 refund is refused as exceeding the refundable amount, which shows the
            // whole 12.50 was refunded.
            Assert.Equal("REFUND_AMT_ERROR", Till.Post("Refund1", Till.Request(flowNo, 0.01m)).result_code);
        }

        [Theory]
        [InlineData("127.0.0.1", Till.Key, false, "12.50", "退款失败，失败原因:交易不存在")]
        [InlineData("127.0.0.1", Till.Key, true, "20.00", "退款失败，失败原因:退款金额超过可退金额")]
        [InlineData("127.0.0.1", "wrongkey", true, "12.50", "退款失败，失败原因:商户ID或安全校验码错误")]
        [InlineData("127.0.0.2", Till.Key, true, "12.50", "退款失败:")]
        public void Refund_Failure_ShowsTheReasonAndWritesPayFlag0(string server, string key, bool sold, string amount, string message)
        {
            string flowNo = Till.NewFlowNo();
            if (sold)
                Till.Post("CreatAndPay1", Till.Request(flowNo, 12.50m));
            Till.StartWith(new[] { server, Till.Partner, key, "00000001" }, "PosOpState=0", "AliFlowNo=" + flowNo, "PayAmt=" + amount);
            int boxes;
            string log = Till.Run(null, DialogResult.OK, out boxes);
            Assert.Equal(1, boxes);
            Assert.Contains(message, log);
            Assert.Equal("0", Till.Read("PayFlag"));
        }
    }
}
